/*
 * Drives a FarPoint Spread declaration of six sheets: sheet 0 holds the main form, and sheets 1 to
 * 5 are appendices named by the idx fields and sheetIdxPL_MGT. AutoBindData_N prepares sheet N,
 * CellChange_N recalculates after an edit, FinishImportXML and FinishImportExcel redo derived
 * values after a file load, and isValidDuLieuTK marks bad cells pink or yellow and colours the
 * tabs. Per-province totals on sheets 2 to 4 are rebuilt through
 * GeneralFunctions.CopyTableToTable2, after UpdateAllChoTongTheoTinhDuLieuCu stores a snapshot of
 * row keys in the list fields. AutoBindData_0 must run before ClearData_5 or Refresh_5, because
 * both use the declaration info it saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Diagnostics;
using System.Linq;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Instance state is limited to _ToKhaiInfo and the six list caches. Every other field is a
    /// fixed cell id or column number, worked out once when the object is built.
    /// </summary>
    public class VatDeclarationForm01
    {
        #region Function Global Quan Tri

        /// <summary>
        /// Appendix sheet indices, used for both winFpSpread.Sheets and ToKhaiInfo.SheetInfos. A
        /// null SheetInfos entry means the appendix is not in the declaration. Several routines
        /// below return or skip that appendix when they meet it, and SetCoPhuLucHayKhong writes it
        /// as a 0 flag.
        /// </summary>
        private int idx01_2_GTGT = 1;
        private int idx01_3_GTGT = 2;
        private int idx01_6_CSSX_GTGT = 3;
        private int idx01_6_VT_GTGT = 4;

        /// <summary>
        /// Positions passed, in this order, to ThayDoiTinhTheoCQT in AutoBindData_0 and to
        /// CheckTinhTheoCQT in checkTKChinh. As everywhere in this class, element [1] of an
        /// ArrayCellId result is used as the row index and element [0] as the column index.
        /// </summary>
        private int[] cell11c = GeneralFunctions.ArrayCellId("D_22");
        private int[] cell11cMa = GeneralFunctions.ArrayCellId("P_22");
        private int[] cell11b = GeneralFunctions.ArrayCellId("D_24");
        private int[] cell11bMa = GeneralFunctions.ArrayCellId("P_24");
        private int[] cell11a = GeneralFunctions.ArrayCellId("D_26");
        private int[] cell11aMa = GeneralFunctions.ArrayCellId("P_26");
        private int[] cell09 = GeneralFunctions.ArrayCellId("B_16");
        private int[] cell10 = GeneralFunctions.ArrayCellId("H_18");

        /// <summary>
        /// Index of the appendix whose column E FinishImportXML fills from the rate-name catalogue,
        /// and whose rows checkPL_MGT_ND43 validates. It also supplies the fifth appendix flag in
        /// SetCoPhuLucHayKhong.
        /// </summary>
        private int sheetIdxPL_MGT = 5;

        /// <summary>
        /// Row-key caches, one pair per appendix. The RowAndKeyOld list of each pair receives the
        /// snapshot from GetRowOnSViewCreateDictionary. Refresh_N and ClearData_N, for N from 2 to
        /// 4, empty both lists of their pair. The Pl01_2 pair holds the snapshot of the sheet at
        /// idx01_3_GTGT, not idx01_2_GTGT.
        /// </summary>
        List<string> _listKeyAndRowTo_Pl01_2 = new List<string>();
        List<string> _listRowAndKeyOld_Pl01_2 = new List<string>();

        List<string> _listKeyAndRowTo_Pl_01_6CSSX = new List<string>();
        List<string> _listRowAndKeyOld_Pl_01_6CSSX = new List<string>();

        List<string> _listKeyAndRowTo_Pl_01_6DVVT = new List<string>();
        List<string> _listRowAndKeyOld_Pl_01_6DVVT = new List<string>();

        #region Khai bao cac vi tri de bind XML

        /// <summary>
        /// Cell ids in column_row form; the properties below convert them with ArrayCellId when
        /// they are read.
        /// </summary>
        string cellId_maNNKD = "P_4";
        string cellId_tenNNKD = "Q_4";
        string cellId_maTieuMuc = "L_27";

        string cellId_ckbGiaHan = "B_18";

        /// <summary>
        /// Each read calls ArrayCellId again, so changing one of the string fields moves every use
        /// of its property with it.
        /// </summary>
        private int[] CellId_maNNKD { get { return GeneralFunctions.ArrayCellId(cellId_maNNKD); } }
        private int[] CellId_tenNNKD { get { return GeneralFunctions.ArrayCellId(cellId_tenNNKD); } }
        private int[] CellId_maTieuMuc { get { return GeneralFunctions.ArrayCellId(cellId_maTieuMuc); } }
        private int[] CellId_ckbGiaHan { get { return GeneralFunctions.ArrayCellId(cellId_ckbGiaHan); } }

        string strCellId_01_5_tong6 = "M54";

        /// <summary>
        /// Main-sheet cells. ct21 is the checkbox that XuLyCheckboxCt21 uses to lock or unlock
        /// value cells, and that the VerifyAddAppendix methods use to refuse new appendices. ct22,
        /// ct30, ct31 and ct32 are handled in CellChange_0.
        /// </summary>
        string cellId_ct21 = "I_36";
        string cellId_ct22 = "L_37";
        string cellId_ct26 = "J_44";
        string cellId_ct29 = "J_46";
        string cellId_ct30 = "J_47";
        string cellId_ct31 = "L_47";
        string cellId_ct32 = "J_48";
        string cellId_ct33 = "L_48";
        string cellId_ct32a = "J_49";
        string cellId_ct34 = "J_50";

        private int[] CellId_ct21 { get { return GeneralFunctions.ArrayCellId(cellId_ct21); } }
        private int[] CellId_ct22 { get { return GeneralFunctions.ArrayCellId(cellId_ct22); } }
        private int[] CellId_ct26 { get { return GeneralFunctions.ArrayCellId(cellId_ct26); } }
        private int[] CellId_ct29 { get { return GeneralFunctions.ArrayCellId(cellId_ct29); } }
        private int[] CellId_ct30 { get { return GeneralFunctions.ArrayCellId(cellId_ct30); } }
        private int[] CellId_ct31 { get { return GeneralFunctions.ArrayCellId(cellId_ct31); } }
        private int[] CellId_ct32 { get { return GeneralFunctions.ArrayCellId(cellId_ct32); } }
        private int[] CellId_ct33 { get { return GeneralFunctions.ArrayCellId(cellId_ct33); } }
        private int[] CellId_ct32a { get { return GeneralFunctions.ArrayCellId(cellId_ct32a); } }
        private int[] CellId_ct34 { get { return GeneralFunctions.ArrayCellId(cellId_ct34); } }
        #endregion

        #endregion

        #region Check Valid to Save and Submit

        public string CheckPeriod(HTKKPeriodInfo PeriodInfo, XmlNode TTinChungNode)
        {
            string result = String.Empty;
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                result = string.Empty;
            }
            return result;
        }

        #endregion

        #region Auto Insert load LoadInlineCombobox

        /// <summary>
        /// One-based column numbers: AutoBindData_0 and checkPL_MGT_ND43 subtract 1 before indexing
        /// Cells. FinishImportXML and checkTKChinh declare locals with the same names that already
        /// hold the zero-based value, and those locals hide these fields inside them.
        /// </summary>
        int odrColC = HTKKFile.ColumnLettersToIndex("C");
        int odrColD = HTKKFile.ColumnLettersToIndex("D");
        int odrColE = HTKKFile.ColumnLettersToIndex("E");
        int odrColF = HTKKFile.ColumnLettersToIndex("F");
        int odrColL = HTKKFile.ColumnLettersToIndex("L");
        int odrColG = HTKKFile.ColumnLettersToIndex("G");
        int odrColH = HTKKFile.ColumnLettersToIndex("H");
        int odrColI = HTKKFile.ColumnLettersToIndex("I");
        int odrColJ = HTKKFile.ColumnLettersToIndex("J");
        int odrColK = HTKKFile.ColumnLettersToIndex("K");
        int odrColM = HTKKFile.ColumnLettersToIndex("M");
        int odrColP = HTKKFile.ColumnLettersToIndex("P");

        /// <summary>
        /// Receives the sub-item name that AutoBindData_0 looks up for the code it wrote to L_27.
        /// </summary>
        private int[] cellTenTieuMuc = GeneralFunctions.ArrayCellId("L_28");

        /// <summary>
        /// Declaration info saved by AutoBindData_0. ClearData_5 and Refresh_5 read it because they
        /// are not passed one. It stays null until AutoBindData_0 has run.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// <summary>
        /// Prepares the main sheet in one pass. It writes the period flag, the business-line code
        /// and name, the sub-item code and name, and the prior-period carry-over in row 37. It then
        /// sets the lock state of the ct21 cells and of the XuLyChiTieu40 pair, fills the
        /// tax-office cells and writes the appendix flags. Any exception is logged and the
        /// remaining steps are skipped.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Stored first, so the appendix refresh methods still get it even if a later step
                // throws.
                _ToKhaiInfo = ToKhaiInfo;

                // 1 when LoaiToKhai is "C", 0 for any other type, including "B".
                sView.Cells[GeneralFunctions.ArrayCellId("K_27")[1], GeneralFunctions.ArrayCellId("K_27")[0]].Value = PeriodInfo.LoaiToKhai == "C" ? 1 : 0; // NamQuy

                //MaNNKD
                sView.Cells[CellId_maNNKD[1], CellId_maNNKD[0]].Text = PeriodInfo.TieuMucHachToanVal;
                //TenNNKD
                sView.Cells[CellId_tenNNKD[1], CellId_tenNNKD[0]].Text = getTenNNKD(PeriodInfo.TieuMucHachToanVal);
                //MaTieuMuc
                if (PeriodInfo.TieuMucHachToanVal.Equals("01"))
                {
                    // Sub-item code chosen from TieuMucHachToanVal: "01" yields "1705", "05"
                    // yields "1704", and any other value, empty included, yields "1701".
                    sView.Cells[CellId_maTieuMuc[1], CellId_maTieuMuc[0]].Text = "1705";
                }
                else if (PeriodInfo.TieuMucHachToanVal.Equals("05"))
                {
                    sView.Cells[CellId_maTieuMuc[1], CellId_maTieuMuc[0]].Text = "1704";
                }
                else
                {
                    sView.Cells[CellId_maTieuMuc[1], CellId_maTieuMuc[0]].Text = "1701";
                }

                // The code is read back from L_27 and trimmed. Its name is then looked up with the
                // first day of the declaration period as a second key and written to L_28.
                DateTime ngayDauKyKeKhai = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
                string maTm = sView.Cells[CellId_maTieuMuc[1], CellId_maTieuMuc[0]].Text.Trim();
                string tenTM = GeneralFunctions.GetTenTmByMaTm(maTm, ngayDauKyKeKhai);
                sView.Cells[cellTenTieuMuc[1], cellTenTieuMuc[0]].Value = tenTM;

                // Bind mode shows no prompt. If ct21 is already ticked, its twelve cells are
                // locked and zeroed; otherwise they are unlocked. The return value is not needed
                // here.
                XuLyCheckboxCt21(sView.FpSpread, true, ToKhaiInfo, TTinChung.mst, DicSheet);

                // Zero-based row 36 is sheet row 37, which matches the "P37" formula set below.
                int rowTableIndex = 36;

                int colIndexL = odrColL - 1;
                int colIndexP = odrColP - 1;

                // Value read from the matching earlier declaration file, or null when none
                // applies; null is written as 0.
                double? colP = GetPreperiod_CT43Value(PeriodInfo, ToKhaiInfo, HeaderInfo);
                sView.Cells[rowTableIndex, colIndexP].Value = colP.GetValueOrDefault(0);

                // L37 keeps its own value when the sheet data came from a file or the declaration
                // type is "B". Otherwise a formula makes it mirror P37, so 1500000 carried into
                // P37 also shows in L37.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[rowTableIndex, colIndexL].ResetFormula();
                }
                else
                {
                    sView.Cells[rowTableIndex, colIndexL].Formula = "P37";
                }

                // 14/09/2024: Thay đổi tính toán chỉ tiêu [40]
                XuLyChiTieu40(sView, ToKhaiInfo.SheetInfos[0], true);

                // Header details are fetched again by MST. Their two tax-office codes decide how
                // ThayDoiTinhTheoCQT fills the cells named by the cell09 to cell11aMa fields.
                HTKKCMCTTinChungInfo HeaderInfoTTC = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                GeneralFunctions.ThayDoiTinhTheoCQT(HeaderInfoTTC.maCQTCapCuc, HeaderInfoTTC.maCQTNoiNop, sView, PeriodInfo, cell11c, cell11cMa,
                cell11b, cell11bMa, cell11a, cell11aMa, null, cell09, cell10, true);

                // Done last, so the 0/1 appendix flags reflect the appendices present at bind
                // time.
                SetCoPhuLucHayKhong(sView, ToKhaiInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Rebuilds the per-province cache of the appendix at idx01_3_GTGT.
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // For this appendix the snapshot is keyed by columns M and AI of table 0.
                UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_3_GTGT);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Takes the row-key snapshot for idx01_6_CSSX_GTGT, keyed by columns F and R. There is no
        /// try block here; the called method logs its own exceptions.
        /// </summary>
        public void AutoBindData_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_6_CSSX_GTGT);
        }

        /// <summary>
        /// Same as AutoBindData_3, but for idx01_6_VT_GTGT, whose key columns are F and Q.
        /// </summary>
        public void AutoBindData_4(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_6_VT_GTGT);
        }
        /// <summary>
        /// Turns cell C_1 of the bound sheet into a push button labelled for the list template;
        /// ButtonClick_5 opens the template when row 0, column 2 is clicked.
        /// </summary>
        public void AutoBindData_5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int[] btnBangKe = GeneralFunctions.ArrayCellId("C_1");
                //Chi thay doi o lan tai du lieu dau va taos button cho cells
                if (sView.Cells[btnBangKe[1], btnBangKe[0]].CellType.ToString() != "ButtonCellType")
                {
                    ButtonCellType b = new ButtonCellType();
                    // TwoState false makes it a plain push button rather than a toggle; ShadowSize
                    // 0 and blue text give it a flat, link-like look.
                    b.TwoState = false;
                    b.Text = "Mẫu tải bảng kê";
                    b.ShadowSize = 0;
                    b.TextColor = System.Drawing.Color.Blue;
                    sView.Cells[btnBangKe[1], btnBangKe[0]].CellType = b;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Runs after an XML declaration is loaded. It first fills rate names on sheet 5. Then, for
        /// each appendix 1 to 4 that is present, it resets line ids, pushes cell values back into
        /// the table model, takes the row-key snapshot and rebuilds totals and tax-office columns.
        /// An appendix whose SheetInfos entry is null is skipped. Any exception is logged and stops
        /// the remaining steps.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                SheetView sView = winFpSpread.Sheets[sheetIdxPL_MGT];

                //Chi thay doi o PL tien thue MGT
                if (sInfo != null)
                {
                    List<HTKKCMCTableInfo> tables = sInfo.Tables;
                    // These locals hide the odrCol fields and already hold zero-based column
                    // indices.
                    int odrColC = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int odrColD = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int odrColE = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int odrColI = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int startRowI = 0;
                    for (int itable = 0; itable < tables.Count; itable++)
                    {
                        // Template row starts are one-based, hence the -1 for direct cell access;
                        // row j of RowsValues sits j rows below that start.
                        startRowI = tables[itable].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo rowInfoCopy = tables[itable].RowsInfo;
                        List<HTKKCMCRowValue> listRV = tables[itable].RowsValues;
                        for (int j = 0; j < listRV.Count; j++)
                        {
                            string ma = sView.Cells[startRowI + j, odrColC].Text;
                            string maThueSuat = sView.Cells[startRowI + j, odrColI].Text;
                            // Column E receives the name matched to the code in column I.
                            // getTenThueSuat reopens and scans the catalogue file for every row,
                            // and an unknown code sets E to an empty string.
                            sView.Cells[startRowI + j, odrColE].Text = getTenThueSuat(maThueSuat);
                        }
                    }
                }

                //Sau khi tai file lam cac cong viec sau:
                HTKKCMCTableInfo data;
                // Appendix 1 steps: line ids are reset for the two column pairs, every data row is
                // copied from the sheet into the table model, and then TinhLaiTongCot10_12_PL01_2
                // sums columns T and X.
                if (ToKhaiInfo.SheetInfos[idx01_2_GTGT] != null)
                {
                    // The variable names do not match the letters they hold. In SetLaiDongCon, T
                    // is paired with AO and J is paired with AP, which matches the pairs used in
                    // CellChange_1.
                    int col_COL_T = HTKKFile.ColumnLettersToIndex("J");
                    int col_COL_X = HTKKFile.ColumnLettersToIndex("T");
                    int col_COL_AP = HTKKFile.ColumnLettersToIndex("AO");
                    int col_COL_AQ = HTKKFile.ColumnLettersToIndex("AP");

                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_2_GTGT], ToKhaiInfo.SheetInfos[idx01_2_GTGT], -1, -1, col_COL_X, col_COL_AP, 0);
                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_2_GTGT], ToKhaiInfo.SheetInfos[idx01_2_GTGT], -1, -1, col_COL_T, col_COL_AQ, 0);

                    foreach (HTKKCMCTableInfo item in ToKhaiInfo.SheetInfos[idx01_2_GTGT].Tables)
                    {
                        data = item;
                        int rowIndDl_2 = data.Location.DataLocationTemplateRowStart;
                        // Each data row i of every table is pushed from the view into the model,
                        // so the model matches the sheet after the id reset above.
                        for (int i = 0; i < data.RowsValues.Count; i++) GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[idx01_2_GTGT], rowIndDl_2 + i, -1, data.RowsInfo, data);
                    }

                    TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);
                }

                if (ToKhaiInfo.SheetInfos[idx01_3_GTGT] != null)
                {
                    // The snapshot is taken before TongTheoTungTinhPL_01_2 rebuilds table 1, so it
                    // records the rows as loaded; the -1 argument asks for the full rebuild.
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_3_GTGT);
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);

                    // On this appendix, line ids are reset across columns J to AQ in a single
                    // call.
                    int colEditable = HTKKFile.ColumnLettersToIndex("J");
                    int colLastEditable = HTKKFile.ColumnLettersToIndex("AQ");
                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_3_GTGT], ToKhaiInfo.SheetInfos[idx01_3_GTGT], -1, -1, colEditable, colLastEditable, 0);
                    foreach (HTKKCMCTableInfo item in ToKhaiInfo.SheetInfos[idx01_3_GTGT].Tables)
                    {
                        data = item;
                        int rowIndDl_3 = data.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < data.RowsValues.Count; i++) GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[idx01_3_GTGT], rowIndDl_3 + i, -1, data.RowsInfo, data);
                    }
                }

                if (ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT] != null)
                {
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_6_CSSX_GTGT);
                    // Order matters here: province totals first, then columns N and P/Q from the
                    // sign of the path_22 cell, then table 1 is reindexed. CellChange_3 and
                    // UpdateFormula_3 use the same order.
                    TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);
                    TinhCot_17_21_Pl_01_6CSSX(winFpSpread.Sheets[idx01_6_CSSX_GTGT], ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT]);
                    GeneralFunctions.fpSpReindexingTableTemplate(winFpSpread.Sheets[idx01_6_CSSX_GTGT], ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT].Tables[1]);

                    data = ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT].Tables[0];
                    int indColU = HTKKFile.ColumnLettersToIndex("U") - 1;
                    int indColT = HTKKFile.ColumnLettersToIndex("T") - 1;
                    int indColH = HTKKFile.ColumnLettersToIndex("H") - 1;
                    // Columns U, T and H of table 0, already zero-based, go to BindDataCQTInTable.
                    // The next appendix passes T, S and H, because its layout sits one column to
                    // the left.
                    GeneralFunctions.BindDataCQTInTable(winFpSpread.Sheets[idx01_6_CSSX_GTGT], data, indColU, indColT, indColH);

                }

                if (ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT] != null)
                {
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_6_VT_GTGT);
                    // Same flow as the previous appendix, but without TinhCot_17_21_Pl_01_6CSSX;
                    // TinhTongTheoTinhPl01_4 reindexes its own table 1.
                    TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);

                    data = ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT].Tables[0];
                    int indColT = HTKKFile.ColumnLettersToIndex("T") - 1;
                    int indColS = HTKKFile.ColumnLettersToIndex("S") - 1;
                    int indColH = HTKKFile.ColumnLettersToIndex("H") - 1;
                    GeneralFunctions.BindDataCQTInTable(winFpSpread.Sheets[idx01_6_VT_GTGT], data, indColT, indColS, indColH);

                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Lấy tên thuế suất từ mã thuế suất
        /// </summary>
        /// <param name="maThueSuat"></param>
        /// <returns></returns>
        private string getTenThueSuat(string maThueSuat)
        {
            string tenThueSuat = "";
            XmlDataDocument xmldoc = new XmlDataDocument();
            // A null resolver keeps the document from fetching external DTDs or entities while it
            // loads.
            xmldoc.XmlResolver = null;
            // The stream is closed once the document is loaded.
            using (FileStream fs = new FileStream(HTKKConfig.INTERFACE_INI + "\\DM_thue_suat_01_GTGT.xml", FileMode.Open, FileAccess.Read))
                xmldoc.Load(fs);
            XmlNodeList xmlnode = xmldoc.GetElementsByTagName("Item");
            Dictionary<string, string> dicPage = new Dictionary<string, string>();
            foreach (XmlNode xmlNode in xmlnode)
            {
                string temp = xmlNode.Attributes["Value"].Value;
                // Example: a Value of "A###B" splits into "A" and "B", so code "A" returns "B"; a
                // Value with no "###" gives one part and is skipped.
                string[] pageTemp = Regex.Split(temp, "###");
                if (pageTemp.Length >= 2)
                {
                    if (maThueSuat == pageTemp[0])
                    {
                        tenThueSuat = pageTemp[1];
                        break;
                    }
                }
            }
            return tenThueSuat;
        }

        #endregion

        #region Global Function called after online-shown with data from DB
        /// <summary>
        /// Runs the six sheet checks in a fixed order; each marks cells and sets its own tab
        /// colour. The result is true whatever the checks find, so findings show only as colours.
        /// levelWarning supplies each check's starting level, keyed by sheet index: 0 white, 1
        /// yellow, 2 pink.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL1_2(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_3(winFpSpread.Sheets[2], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_6(winFpSpread.Sheets[3], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning, 3);
            checkPL1_6(winFpSpread.Sheets[4], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning, 4);
            checkPL_MGT_ND43(winFpSpread.Sheets[sheetIdxPL_MGT], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            return true;
        }

        /// <summary>
        /// Main-sheet check. The only rule that can raise the level is CheckTinhTheoCQT returning
        /// true, which sets it to 2. Otherwise the tab takes the level passed in levelWarning[0].
        /// </summary>
        void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelCheck = 0;
                // TryGetValue yields 0 when the key is missing, so an absent entry starts the
                // check at white.
                levelWarning.TryGetValue(0, out levelCheck);
                string msg1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string msg2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string msg3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                string msg5 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40"));

                int odrColI = HTKKFile.ColumnLettersToIndex("I") - 1;
                int odrColJ = HTKKFile.ColumnLettersToIndex("J") - 1;
                int odrColL = HTKKFile.ColumnLettersToIndex("L") - 1;
                int odrColK = HTKKFile.ColumnLettersToIndex("K") - 1;
                int odrColH = HTKKFile.ColumnLettersToIndex("H") - 1;

                int rowlblCQT = 17;
                int rowlbl_39_CQT = 36;
                int rowlbl40_tongso = 46;
                int rowlbl40b = 46;
                int rowlbl41_tongso = 47;
                int rowlbl41b = 47;

                int rowCueCuoi = 65;

                string colH = sView.Cells[rowlblCQT, odrColH].Text;
                double colJ = Convert.ToDouble(sView.Cells[rowlbl40_tongso, odrColJ].Value);
                double colL = Convert.ToDouble(sView.Cells[rowlbl40b, odrColL].Value);
                double col41J = Convert.ToDouble(sView.Cells[rowlbl41_tongso, odrColJ].Value);
                double col41L = Convert.ToDouble(sView.Cells[rowlbl41b, odrColL].Value);
                string colK = sView.Cells[rowCueCuoi, odrColK].Text;


                HTKKCMCTTinChungInfo HeaderInfoTTC = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

                if (GeneralFunctions.CheckTinhTheoCQT(HeaderInfoTTC.maCQTCapCuc, HeaderInfoTTC.maCQTNoiNop, sView, PeriodInfo, cell11c, cell11cMa,
                    cell11b, cell11bMa, cell11a, cell11aMa, null, cell09, cell10, true, false)) levelCheck = 2;

                // Tab colour from the level: 2 pink, 1 yellow, anything else white. The same
                // mapping ends each check method, except where a check returns early.
                if (levelCheck == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelCheck == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks appendix idx01_2_GTGT (sheet 1) table by table. It covers the header MST, the
        /// header percentage cell, a minimum of two rows, required cells in each row and a repeated
        /// AG code "01". Marks use messages from the last sheet or from E cells of this sheet, and
        /// most of them set the level to 2.
        /// </summary>
        void checkPL1_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelCheck = 0;
                levelWarning.TryGetValue(1, out levelCheck);
                HTKKCMCSheetInfo sInfo01_2_GTGT = ToKhaiInfo.SheetInfos[1];

                // With no appendix there is nothing to check, and the tab colour is left as it
                // was.
                if (sInfo01_2_GTGT == null) return;

                int odrIndCol_C = 1;//
                int odrIndCol_E = 2;//

                // The last sheet of the workbook holds message texts in column E; zero-based rows
                // 21, 22 and 24 give the required, invalid-MST and MST-length texts.
                SheetView sViewMsg = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1];
                string msgBatBuoc = sViewMsg.Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgMstKhongHopLe = sViewMsg.Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgDoDaiMst = sViewMsg.Cells[24, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_45"));
                string msg3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                string msg4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47"));
                string msg5 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msg6 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                string msg7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));
                string msg8 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49"));
                string msg9 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50"));
                string msg10 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51"));

                int[] RowIndexIfCheckHang = GeneralFunctions.ArrayCellId("AG_7");
                int[] RowIndexIfNotCheckHang = GeneralFunctions.ArrayCellId("AG_9");

                // row_ttDN holds the one-based number of column C and is used as a column
                // throughout; every one of these numbers gets -1 at use.
                int row_ttDN = HTKKFile.ColumnLettersToIndex("C");//
                int col_maSoThueDn = HTKKFile.ColumnLettersToIndex("E");//
                int col_maSoThueGtDl = HTKKFile.ColumnLettersToIndex("J");
                int col_tenGtdl = HTKKFile.ColumnLettersToIndex("M");//
                int col_ChungTuSo = HTKKFile.ColumnLettersToIndex("AH");//
                int col_ChungTuNgay = HTKKFile.ColumnLettersToIndex("P");
                int col_doanhSo = HTKKFile.ColumnLettersToIndex("R");
                int col_thueGtgtDl = HTKKFile.ColumnLettersToIndex("T");
                int col_thueGtgtDlHangNhap = HTKKFile.ColumnLettersToIndex("U");
                int col_maCQT = HTKKFile.ColumnLettersToIndex("X");
                int col_maChungTu = HTKKFile.ColumnLettersToIndex("AG");

                if (sInfo01_2_GTGT != null)
                {
                    foreach (HTKKCMCTableInfo itable in sInfo01_2_GTGT.Tables)
                    {
                        int rowIndDl_9 = itable.Location.DataLocationTemplateRowStart - 1;
                        string[] listCell_9 = new string[itable.RowsInfo.Cells.Count];

                        #region muc B
                        // The first static header cell gives the header row. Earlier marks on its
                        // U and E cells are cleared, so only this pass's results remain.
                        int rowIndHeader_9_B_0 = itable.Header.StaticCells[0].CellTemplate.RowIndex;
                        HTKKFile.RemoveValidate(sView, rowIndHeader_9_B_0 - 1, col_thueGtgtDlHangNhap - 1, false);
                        HTKKFile.RemoveValidate(sView, rowIndHeader_9_B_0 - 1, col_maSoThueDn - 1, false);
                        #endregion

                        #region C
                        int rowIndHeader_9_C = itable.Header.StaticCells[odrIndCol_C].CellTemplate.RowIndex;
                        int colIndHeader_9_C = itable.Header.StaticCells[odrIndCol_C].CellTemplate.ColIndex;
                        int rowIndHeader_9_E = itable.Header.StaticCells[odrIndCol_E].CellTemplate.RowIndex;
                        int colIndHeader_9_E = itable.Header.StaticCells[odrIndCol_E].CellTemplate.ColIndex;

                        HTKKCMCTableInfo itable_9 = itable;
                        // Header MST, read at the position of the static header cell at index
                        // odrIndCol_E, with its one-based template coordinates reduced by 1.
                        string maSoThueDn = sView.Cells[rowIndHeader_9_E - 1, colIndHeader_9_E - 1].Text;
                        HTKKFile.RemoveValidate(sView, rowIndHeader_9_E - 1, colIndHeader_9_E - 1, false);
                        if (string.IsNullOrEmpty(maSoThueDn))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndHeader_9_E - 1, colIndHeader_9_E - 1, msgBatBuoc, 0);
                            levelCheck = 2;
                        }
                        else
                        {
                            // Lengths 5, 13 and 14 pass the length rule, and only 13 and 14 also
                            // go through ValidateBase.CheckMaSoThue. Example: a 10-character value
                            // gets msgDoDaiMst, while a 5-character value is accepted as it is.
                            if (maSoThueDn.Length != 5 && maSoThueDn.Length != 13 && maSoThueDn.Length != 14)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowIndHeader_9_E - 1, colIndHeader_9_E - 1, msgDoDaiMst, 0);
                                levelCheck = 2;
                            }
                            else if (maSoThueDn.Length == 13 || maSoThueDn.Length == 14)
                            {
                                if (!ValidateBase.CheckMaSoThue(maSoThueDn))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowIndHeader_9_E - 1, colIndHeader_9_E - 1, msgMstKhongHopLe, 0);
                                    levelCheck = 2;
                                }
                            }
                        }

                        // The header row's U cell must equal exactly 100. Anything else is marked
                        // with msg8; an empty cell converts to 0 and so is marked too.
                        double chiTieuA = Convert.ToDouble(sView.Cells[rowIndHeader_9_B_0 - 1, col_thueGtgtDlHangNhap - 1].Value);
                        if (chiTieuA != 100)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndHeader_9_B_0 - 1, col_thueGtgtDlHangNhap - 1, msg8, 0);
                            levelCheck = 2;
                        }

                        // A table with fewer than two data rows gets msg9 on the header row's E
                        // cell.
                        if (itable_9.RowsValues.Count < 2)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndHeader_9_B_0 - 1, col_maSoThueDn - 1, msg9, 0);
                            levelCheck = 2;
                        }
                        #endregion

                        for (int ndl = 0; ndl < itable_9.RowsValues.Count; ndl++)
                        {
                            // Old marks on C, M and P are cleared before the row is checked
                            // again, so a cell filled since then does not stay pink.
                            HTKKFile.RemoveValidate(sView, rowIndDl_9 + ndl, row_ttDN - 1, false);
                            HTKKFile.RemoveValidate(sView, rowIndDl_9 + ndl, col_tenGtdl - 1, false);
                            HTKKFile.RemoveValidate(sView, rowIndDl_9 + ndl, col_ChungTuNgay - 1, false);

                            string maChungTu = sView.Cells[rowIndDl_9 + ndl, col_maChungTu - 1].Text;
                            string ttDN = sView.Cells[rowIndDl_9 + ndl, row_ttDN - 1].Text;
                            string mstDong = sView.Cells[rowIndDl_9 + ndl, col_maSoThueDn - 1].Text;
                            string maSoThueGtDl = sView.Cells[rowIndDl_9 + ndl, col_maSoThueGtDl - 1].Text;
                            string tenGtdl = sView.Cells[rowIndDl_9 + ndl, col_tenGtdl - 1].Text;
                            string chungTuSo = sView.Cells[rowIndDl_9 + ndl, col_ChungTuSo - 1].Text;
                            string chungTuNgay = sView.Cells[rowIndDl_9 + ndl, col_ChungTuNgay - 1].Text;
                            string doanhSo = sView.Cells[rowIndDl_9 + ndl, col_doanhSo - 1].Text;
                            double thueGtgtDl = ConvertHelpers.ConvertToDouble(sView.Cells[rowIndDl_9 + ndl, col_thueGtgtDl - 1].Value);
                            double thueGtgtDlHangNhap = ConvertHelpers.ConvertToDouble(sView.Cells[rowIndDl_9 + ndl, col_thueGtgtDlHangNhap - 1].Value);

                            bool isCheckEmpty = true;

                            // A row counts as filled when any of the text cells C, E, J, M, P or R
                            // is non-empty, or when either amount in T or U is nonzero. The AH and
                            // AG cells play no part in this test.
                            if (!string.IsNullOrEmpty(ttDN)
                                || !string.IsNullOrEmpty(mstDong)
                                || !string.IsNullOrEmpty(maSoThueGtDl)
                                || !string.IsNullOrEmpty(tenGtdl)
                                || !string.IsNullOrEmpty(chungTuNgay)
                                || !string.IsNullOrEmpty(doanhSo)
                                || thueGtgtDl != 0
                                || thueGtgtDlHangNhap != 0)
                                isCheckEmpty = false;

                            if (!isCheckEmpty)
                            {
                                // In a filled row, C is required.
                                if (string.IsNullOrEmpty(ttDN))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowIndDl_9 + ndl, row_ttDN - 1, msgBatBuoc, 0);
                                    levelCheck = 2;
                                }
                            }

                            // Rows with code "01" in AG also require M and P, whether or not the
                            // row counted as filled.
                            if (maChungTu == "01")
                            {
                                if (string.IsNullOrEmpty(tenGtdl))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowIndDl_9 + ndl, col_tenGtdl - 1, msgBatBuoc, 0);
                                    levelCheck = 2;
                                }
                                if (string.IsNullOrEmpty(chungTuNgay))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowIndDl_9 + ndl, col_ChungTuNgay - 1, msgBatBuoc, 0);
                                    levelCheck = 2;
                                }
                            }

                            // Collects the rows of this table whose AG cell equals "01"; with more
                            // than one, the C cell of the row being visited gets msg10.
                            List<int> listRowIndexDup = GeneralFunctions.GetRowIndexInSViewByCompare(sView, itable_9, col_maChungTu, "01");
                            #region Kiểm tra dữ liệu trùng
                            if (listRowIndexDup.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowIndDl_9 + ndl, row_ttDN - 1, msg10, 0);
                            }
                            #endregion
                        }
                    }
                }

                if (levelCheck == 2)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (levelCheck == 1)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks table 0 of appendix idx01_3_GTGT (sheet 2). The code in AP decides how the J
        /// value is validated, and repeated J values and repeated AI values are marked. When the
        /// sheet is hidden the check is skipped and the tab colour is left untouched.
        /// </summary>
        void checkPL1_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int col_Q = HTKKFile.ColumnLettersToIndex("AP");//

                int row_ttDN = HTKKFile.ColumnLettersToIndex("J");//
                int col_maSoThueDn = HTKKFile.ColumnLettersToIndex("M");//
                int col_maTtnDn = HTKKFile.ColumnLettersToIndex("AI");
                int levelCheck = 0;
                levelWarning.TryGetValue(2, out levelCheck);
                if (!sView.FpSpread.Sheets[2].Visible)
                    return;
                string msg2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_45"));
                string msg3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                string msg4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47"));
                string msg5 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msg6 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                string msg7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));
                HTKKCMCSheetInfo sInfo01_3_GTGT = ToKhaiInfo.SheetInfos[2];

                HTKKCMCTableInfo itable = sInfo01_3_GTGT.Tables[0];
                // Here the one-based start is kept and -1 is applied at each access, so rowIndDl_9
                // + ndl - 1 is the zero-based row of data row ndl.
                int rowIndDl_9 = itable.Location.DataLocationTemplateRowStart;
                string[] listCell_9 = new string[11];
                for (int ndl = 0; ndl < itable.RowsValues.Count; ndl++)
                {

                    HTKKFile.RemoveValidate(sView, rowIndDl_9 + ndl - 1, row_ttDN - 1, false);

                    string maTtN = sView.Cells[rowIndDl_9 + ndl - 1, col_Q - 1].Text.Trim();
                    string maSoThueNgDl = sView.Cells[rowIndDl_9 + ndl - 1, row_ttDN - 1].Text.Trim();
                    // Code "01" requires J to pass CheckMaSoThue and to be unique in the table;
                    // code "02" requires CheckMaSoThue5So to pass; any other code leaves J
                    // unchecked. An empty J skips the format checks.
                    if (maTtN == "01")
                    {
                        if (!string.IsNullOrEmpty(maSoThueNgDl) && !ValidateBase.CheckMaSoThue(maSoThueNgDl))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndDl_9 + ndl - 1, row_ttDN - 1, msg5, 0);
                            levelCheck = 2;
                        }

                        // Lists the rows that hold the same J value as this one; more than one
                        // means a repeat, marked with msg6.
                        List<int> listRowIndexDup = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sInfo01_3_GTGT.Tables[0], row_ttDN, maSoThueNgDl);
                        if (listRowIndexDup.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndDl_9 + ndl - 1, row_ttDN - 1, msg6, 0);
                            levelCheck = 2;
                        }
                    }
                    if (maTtN == "02")
                    {
                        if (!string.IsNullOrEmpty(maSoThueNgDl) && !ValidateBase.CheckMaSoThue5So(maSoThueNgDl))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndDl_9 + ndl - 1, row_ttDN - 1, msg7, 0);
                            levelCheck = 2;
                        }
                    }

                    // A repeated AI value marks this row's M cell with msg4, not the AI cell.
                    string value = sView.Cells[rowIndDl_9 + ndl - 1, col_maTtnDn - 1].Text.Trim();
                    List<int> listRowIndexDup_1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sInfo01_3_GTGT.Tables[0], col_maTtnDn, value);
                    if (listRowIndexDup_1.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndDl_9 + ndl - 1, col_maSoThueDn - 1, msg4, 0);
                        levelCheck = 2;
                    }
                }
                if (levelCheck == 2)
                    sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (levelCheck == 1)
                    sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Shared check for the appendices at sheets 3 and 4. sheetIdx selects the sheet, the
        /// levelWarning entry and the tab to colour. Each row's MST in column E is checked by
        /// length, compared with the first ten characters of F13 and tested for repeats.
        /// </summary>
        void checkPL1_6(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning, int sheetIdx)
        {
            try
            {
                int[] cell_F13 = GeneralFunctions.ArrayCellId("F_13");//

                int odrIndCol_E = HTKKFile.ColumnLettersToIndex("E");//
                int odrIndCol_F = HTKKFile.ColumnLettersToIndex("F");
                int odrIndCol_R = HTKKFile.ColumnLettersToIndex("R");


                int levelCheck = 0;
                levelWarning.TryGetValue(sheetIdx, out levelCheck);

                if (!sView.FpSpread.Sheets[sheetIdx].Visible)
                    return;
                string msg2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_45"));
                string msg3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                string msg5 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_78"));
                string msg6 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string msg7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                string msg8 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));

                string msg11 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_53"));

                HTKKCMCSheetInfo sInfoTo = ToKhaiInfo.SheetInfos[sheetIdx];

                HTKKCMCTableInfo itable = sInfoTo.Tables[0];
                int indDl = itable.Location.DataLocationTemplateRowStart;

                HTKKCMCTTinChungInfo HeaderInfoTTC = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

                for (int ndl = 0; ndl < itable.RowsValues.Count; ndl++)
                {
                    HTKKFile.RemoveValidate(sView, indDl + ndl - 1, odrIndCol_E - 1, false);
                    HTKKFile.RemoveValidate(sView, indDl + ndl - 1, odrIndCol_F - 1, false);

                    // F13 is the same cell for every row, so every row is compared with one
                    // reference value.
                    string ttn = sView.Cells[cell_F13[1], cell_F13[0]].Text.Trim();
                    string maSoThueNntru = sView.Cells[indDl + ndl - 1, odrIndCol_E - 1].Text.Trim();
                    // A 5-character MST goes to CheckMaSoThue5So and fails with msg8; any other
                    // non-empty length goes to CheckMaSoThue and fails with msg6. An empty value
                    // skips all three rules.
                    if (!string.IsNullOrEmpty(maSoThueNntru) && maSoThueNntru.Length != 5 && !ValidateBase.CheckMaSoThue(maSoThueNntru))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, indDl + ndl - 1, odrIndCol_E - 1, msg6, 0);
                        levelCheck = 2;
                    }
                    if (!string.IsNullOrEmpty(maSoThueNntru) && maSoThueNntru.Length == 5 && !ValidateBase.CheckMaSoThue5So(maSoThueNntru))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, indDl + ndl - 1, odrIndCol_E - 1, msg8, 0);
                        levelCheck = 2;
                    }
                    // When both values have at least ten characters, their first ten must match.
                    // Example: E = "ABCDEFGHIJ-001" against F13 = "ABCDEFGHIJ" passes; changing
                    // the tenth character of either fails with msg11.
                    if (!string.IsNullOrEmpty(maSoThueNntru) && maSoThueNntru.Length >= 10 && ttn.Length >= 10
                        && maSoThueNntru.Substring(0, 10) != ttn.Substring(0, 10))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, indDl + ndl - 1, odrIndCol_E - 1, msg11, 0);
                        levelCheck = 2;
                    }

                    // A value that appears in more than one row gets msg7 on each such row as the
                    // loop reaches it.
                    List<int> listRowIndexDup = GeneralFunctions.GetRowIndexInSViewByCompare(sView, itable, odrIndCol_E, maSoThueNntru);
                    if (listRowIndexDup.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, indDl + ndl - 1, odrIndCol_E - 1, msg7, 0);
                        levelCheck = 2;
                    }
                }

                if (levelCheck == 2)
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Pink;
                else if (levelCheck == 1)
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks appendix sheet 5. C, D and E are required in every row, and D must convert to a
        /// nonzero number. Then main-sheet L_47 is compared with a value built from J_47 and from
        /// the rows whose rate cell reads "5". A mismatch only turns L_47 yellow, and only if it is
        /// not already pink.
        /// </summary>
        void checkPL_MGT_ND43(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelCheck = 0;
                levelWarning.TryGetValue(sheetIdxPL_MGT, out levelCheck);

                if (!sView.FpSpread.Sheets[sheetIdxPL_MGT].Visible)
                    return;
                HTKKCMCSheetInfo sInfo01_MGT_ND43 = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];

                HTKKCMCTableInfo itableData = sInfo01_MGT_ND43.Tables[0];
                int rowIndDl = itableData.Location.DataLocationTemplateRowStart - 1;
                string[] listCell = new string[7];


                double sum10 = 0;
                double sum9 = 0;
                for (int ndl = 0; ndl < itableData.RowsValues.Count; ndl++)
                {
                    listCell[0] = sView.Cells[rowIndDl + ndl, odrColC - 1].Text; // Ten Hàng hóa
                    listCell[1] = sView.Cells[rowIndDl + ndl, odrColD - 1].Value + ""; // MA_NGTE
                    listCell[2] = sView.Cells[rowIndDl + ndl, odrColE - 1].Text; //TSGG
                    listCell[3] = sView.Cells[rowIndDl + ndl, odrColF - 1].Value + ""; // Ty_Gia
                    listCell[4] = sView.Cells[rowIndDl + ndl, odrColG - 1].Value + ""; // Trị giá tính thuế
                    listCell[6] = sView.Cells[rowIndDl + ndl, odrColI - 1].Text; // Thuế suất


                    HTKKFile.RemoveValidate(sView, rowIndDl + ndl, odrColC - 1, false);
                    HTKKFile.RemoveValidate(sView, rowIndDl + ndl, odrColD - 1, false);
                    HTKKFile.RemoveValidate(sView, rowIndDl + ndl, odrColE - 1, false);

                    if (listCell[6] == "5")
                    {
                        sum9 = sum9 + ConvertHelpers.ConvertToDouble(listCell[4]);
                    }
                    if (listCell[6] == "10")
                    {
                        sum10 = sum10 + ConvertHelpers.ConvertToDouble(listCell[4]);
                    }
                    // Each empty required cell is marked pink with the text held in this sheet's
                    // E_32 cell.
                    if (string.IsNullOrEmpty(listCell[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndDl + ndl, odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")), 0);
                        levelCheck = 2;
                    }
                    if (ConvertHelpers.ConvertToDouble(listCell[1]) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndDl + ndl, odrColD - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")), 0);
                        levelCheck = 2;
                    }
                    if (string.IsNullOrEmpty(listCell[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndDl + ndl, odrColE - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")), 0);
                        levelCheck = 2;
                    }
                }
                double cbt = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_47")[1], GeneralFunctions.ArrayCellId("L_47")[0]].Value);
                double cbtgia5 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_48")[1], GeneralFunctions.ArrayCellId("L_48")[0]].Value);


                double tsgt5 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("J_47")[1], GeneralFunctions.ArrayCellId("J_47")[0]].Value);
                double tsgt10 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("J_48")[1], GeneralFunctions.ArrayCellId("J_48")[0]].Value);

                // L_47 must equal J_47 * 0.05 minus the "5" total. Example: J_47 = 2000000 and a
                // "5" total of 40000 give 100000 - 40000 = 60000, so an L_47 of 60000 clears its
                // mark.
                if (cbt == (tsgt5 * 0.05 - sum9))
                {
                    HTKKFile.RemoveValidate(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_47")[1], GeneralFunctions.ArrayCellId("L_47")[0], false);
                }
                else
                {
                    // A cell already pink from another check stays pink instead of being
                    // downgraded to yellow; the yellow mark does not change this sheet's level.
                    if (sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_47")[1], GeneralFunctions.ArrayCellId("L_47")[0]].BackColor != System.Drawing.Color.Pink
                        )
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_47")[1], GeneralFunctions.ArrayCellId("L_47")[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33")));
                    }
                }

                if (levelCheck == 2)
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = System.Drawing.Color.Pink;
                else if (levelCheck == 1)
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refuses to add appendix 1 while main-sheet ct21 is ticked: it shows message 01GTGT0009
        /// and returns false. If the cell does not hold a bool, the cast throws, and the exception
        /// is logged and rethrown.
        /// </summary>
        public bool VerifyAddAppendix1(FpSpread winFpSpread, SheetView sView)
        {
            try
            {
                bool iCheck_I36 = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (iCheck_I36)
                {
                    frmMessage frmMessage = new frmMessage("01GTGT0009", "", "3", "Cảnh báo");
                    frmMessage.ShowDialog();
                    return false;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same rule and same message for appendix 2.
        /// </summary>
        public bool VerifyAddAppendix2(FpSpread winFpSpread, SheetView sView)
        {
            try
            {
                bool iCheck_I36 = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (iCheck_I36)
                {
                    frmMessage frmMessage = new frmMessage("01GTGT0009", "", "3", "Cảnh báo");
                    frmMessage.ShowDialog();
                    return false;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same rule for appendix 3, but with message 01GTGT0010.
        /// </summary>
        public bool VerifyAddAppendix3(FpSpread winFpSpread, SheetView sView)
        {
            try
            {
                bool iCheck_I36 = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (iCheck_I36)
                {
                    frmMessage frmMessage = new frmMessage("01GTGT0010", "", "3", "Cảnh báo");
                    frmMessage.ShowDialog();
                    return false;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Appendix 4 uses message 01GTGT0009 again.
        /// </summary>
        public bool VerifyAddAppendix4(FpSpread winFpSpread, SheetView sView)
        {
            try
            {
                bool iCheck_I36 = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (iCheck_I36)
                {
                    frmMessage frmMessage = new frmMessage("01GTGT0009", "", "3", "Cảnh báo");
                    frmMessage.ShowDialog();
                    return false;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Clear Data, Refresh tool event

        /// <summary>
        /// For the main sheet, refresh and clear only rewrite the appendix flags.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_1(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Empties both Pl01_2 lists, which hold the idx01_3_GTGT snapshot, then rewrites the
        /// appendix flags; ClearData_2 does the same.
        /// </summary>
        public void Refresh_2(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl01_2.Clear();
                _listKeyAndRowTo_Pl01_2.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_2(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl01_2.Clear();
                _listKeyAndRowTo_Pl01_2.Clear();

                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same as Refresh_2, but for the idx01_6_CSSX_GTGT lists; ClearData_3 matches it.
        /// </summary>
        public void Refresh_3(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6CSSX.Clear();
                _listKeyAndRowTo_Pl_01_6CSSX.Clear();

                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_3(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6CSSX.Clear();
                _listKeyAndRowTo_Pl_01_6CSSX.Clear();

                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same again for the idx01_6_VT_GTGT lists; ClearData_4 matches it.
        /// </summary>
        public void Refresh_4(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6DVVT.Clear();
                _listKeyAndRowTo_Pl_01_6DVVT.Clear();

                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_4(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6DVVT.Clear();
                _listKeyAndRowTo_Pl_01_6DVVT.Clear();

                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Clear data ở trường hợp thêm phụ lục hoặc Thêm thuế GTGT khấu trừ hàng nhập khẩu 
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void ClearData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // This uses the instance saved by AutoBindData_0, not the parameter, so
                // AutoBindData_0 must have run first.
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Like ClearData_5, this uses the stored _ToKhaiInfo. If AutoBindData_0 has not run,
        /// SetCoPhuLucHayKhong meets null and the exception is logged.
        /// </summary>
        public void Refresh_5(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Local Function called when Action Click

        /// <summary>
        /// Acts only when the active cell is the ct21 checkbox. Obj is true only when the box is
        /// ticked and the user confirms the prompt in XuLyCheckboxCt21; it is false for every other
        /// click and on error.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet, out bool Obj)
        {
            Obj = false;
            try
            {
                int cellIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;// 
                int rowStart = winFpSpread.ActiveSheet.ActiveRowIndex; //
                if ((cellIndex == CellId_ct21[0])
                    && (rowStart == CellId_ct21[1]))
                {
                    Obj = XuLyCheckboxCt21(winFpSpread, false, ToKhaiInfo, TTinChung.mst, DicSheet);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Row 0 and column 2 are zero-based indices, i.e. cell C1, the id AutoBindData_5
                // gives its button.
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_ND15_GTGT_TT80.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies the named template from the excel folder under INTERFACE_TEMPLATES into the
        /// user's temp folder, then opens the copy with the program associated with its extension.
        /// Overwrite is true, so a copy left by an earlier click is replaced. Any failure is logged
        /// and message 0433 is shown.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string tempFolder = System.IO.Path.GetTempPath() + sFileName;
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, tempFolder, true);
                // open the file in teh software associated
                Process.Start(tempFolder);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Main-sheet edit handler. iRow and iCol arrive one-based, which is why each test adds 1
        /// to the zero-based ArrayCellId values or subtracts 1 from the incoming ones.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int[] p47 = GeneralFunctions.ArrayCellId("P_47");

                // Runs before the active-sheet test, so the row-58/row-60 lock rule is applied on
                // every call.
                XuLyChiTieu40(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], false);

                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    if (iRow - 1 == CellId_ct22[1] & iCol - 1 == CellId_ct22[0])
                    {
                        // An emptied ct22 cell is set back to 0 rather than left blank.
                        if (winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Text == "")
                            winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Value = 0;
                    }

                    // Editing ct30 (J_47) copies the P_47 value into ct31 (L_47).
                    if (iRow == CellId_ct30[1] + 1 && iCol == CellId_ct30[0] + 1)
                        winFpSpread.Sheets[0].Cells[CellId_ct31[1], CellId_ct31[0]].Value = winFpSpread.Sheets[0].Cells[p47[1], p47[0]].Value;
                    // The idx01_3_GTGT province totals are rebuilt in full after every main-sheet
                    // edit, whichever cell changed.
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);


                    // Editing ct32 (J_48) refreshes ct33 from P_48.
                    if (iRow == CellId_ct32[1] + 1 && iCol == CellId_ct32[0] + 1) TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Edit handler for appendix idx01_2_GTGT (sheet 1). One-based iRow and iCol are compared
        /// against the one-based column numbers below.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sView_4 = ToKhaiInfo.SheetInfos[1];
                SheetView fpSpread = winFpSpread.Sheets[1];

                int col_C = HTKKFile.ColumnLettersToIndex("C");//
                int col_E = HTKKFile.ColumnLettersToIndex("E");//
                int col_J = HTKKFile.ColumnLettersToIndex("J");
                int col_M = HTKKFile.ColumnLettersToIndex("M");
                int col_AH = HTKKFile.ColumnLettersToIndex("AH");
                int col_P = HTKKFile.ColumnLettersToIndex("P");
                int col_R = HTKKFile.ColumnLettersToIndex("R");
                int row_AJ = HTKKFile.ColumnLettersToIndex("AJ");
                int col_S = HTKKFile.ColumnLettersToIndex("S");
                int row_AK = HTKKFile.ColumnLettersToIndex("AK");
                int col_T = HTKKFile.ColumnLettersToIndex("T");
                int col_U = HTKKFile.ColumnLettersToIndex("U");
                int col_X = HTKKFile.ColumnLettersToIndex("X");
                int col_AG = HTKKFile.ColumnLettersToIndex("AG");

                int col_AO = HTKKFile.ColumnLettersToIndex("AO");
                int col_AP = HTKKFile.ColumnLettersToIndex("AP");


                int col_AM = HTKKFile.ColumnLettersToIndex("AM");
                int col_AN = HTKKFile.ColumnLettersToIndex("AN");

                int[] RowIndexIfCheckHang = GeneralFunctions.ArrayCellId("AG_7");
                int[] RowIndexIfNotCheckHang = GeneralFunctions.ArrayCellId("AG_9");

                // Message text for the duplicate-code mark, taken from zero-based row 50, column E
                // of the last sheet.
                string msgCKH = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[50, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // Changes in C or T reset line ids over T and AO, and changes in C or J reset them
                // over J and AP, so an edit in C triggers both.
                if (iCol == col_C || iCol == col_T)
                {
                    GeneralFunctions.SetLaiDongCon(fpSpread, sView_4, -1, -1, col_T, col_AO, 0);

                }
                if (iCol == col_C || iCol == col_J)
                {
                    GeneralFunctions.SetLaiDongCon(fpSpread, sView_4, -1, -1, col_J, col_AP, 0);

                }

                // For the table named "01_2_GTGT", column U is summed and the sum written one row
                // above the data. Example: a one-based data start of 12 puts the sum at zero-based
                // row 10, which is sheet row 11.
                if (iCol == col_T || iCol == col_U)
                {

                    foreach (HTKKCMCTableInfo itable_ in sView_4.Tables)
                    {
                        {
                            if (itable_.TableName == "01_2_GTGT")
                            {
                                int indrowheader = itable_.Header.StaticCells[0].CellTemplate.RowIndex;
                                int indrowdl = itable_.Location.DataLocationTemplateRowStart;
                                double sum = GeneralFunctions.CalculateColSumTable(fpSpread, itable_, col_U);

                                fpSpread.Cells[indrowdl - 2, col_U - 1].Value = sum;
                            }
                        }
                    }

                }

                // Editing M re-derives the tax-office cells of that row from the code in AH, using
                // columns R, AJ, S and AK.
                if (iCol == col_M)
                {
                    string ma = fpSpread.Cells[(int)iRow - 1, col_AH - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(fpSpread, ma, (int)iRow, col_R, row_AJ, col_S, row_AK, false);

                }
                // Finds the table that contains the edited row first. A negative index means the
                // row lies outside every table, and no duplicate test runs.
                int indexOfTable = GeneralFunctions.DetectIndexOfTable(sView_4, (int)iRow);
                List<int> listRowDup = new List<int>();
                if (!(indexOfTable < 0)) listRowDup = GeneralFunctions.GetRowIndexInSViewByCompare(fpSpread, sView_4.Tables[indexOfTable], col_AG, "01");
                if (iCol == col_C)
                {
                    if (listRowDup.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSpread, (int)iRow - 1, col_C - 1, msgCKH, 0);
                    }
                }

                // T and U edits also refresh the two appendix totals, after the U sum above has
                // been written.
                if (iCol == col_T || iCol == col_U) TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Edit handler for appendix idx01_3_GTGT (sheet 2). Edits on the row of J_16 rebuild all
        /// province totals with -1. Other edits pass their column, so only the work tied to M or U
        /// runs.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView fpSpread = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sView_5 = ToKhaiInfo.SheetInfos[2];
                int col_C = HTKKFile.ColumnLettersToIndex("C");//
                int col_J = HTKKFile.ColumnLettersToIndex("J");//
                // col_Q holds the number of column AQ; line ids are reset over J to AQ when C or J
                // changes.
                int col_Q = HTKKFile.ColumnLettersToIndex("AQ");//
                int col_M = HTKKFile.ColumnLettersToIndex("M");//
                int col_AI = HTKKFile.ColumnLettersToIndex("AI");
                int col_R = HTKKFile.ColumnLettersToIndex("R");
                int col_AK = HTKKFile.ColumnLettersToIndex("AK");
                int col_T = HTKKFile.ColumnLettersToIndex("T");
                int col_AL = HTKKFile.ColumnLettersToIndex("AL");
                int[] CellId_maSo_9 = GeneralFunctions.ArrayCellId("J_16");
                //cap nhat id dogn 01_2_GTGT
                if (iCol == col_C || iCol == col_J)
                {
                    GeneralFunctions.SetLaiDongCon(fpSpread, sView_5, -1, -1, col_J, col_Q, 0);

                }
                //thay doi cqt
                if (iCol == col_M)
                {
                    string ma = fpSpread.Cells[(int)iRow - 1, col_AI - 1].Text.Trim();
                    // Editing M re-derives that row's tax-office cells from the AI code, writing
                    // into R, AK, T and AL.
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(fpSpread, ma, (int)iRow, col_R, col_AK, col_T, col_AL, false);
                }

                //thay doi tong o ptu
                if (iRow == CellId_maSo_9[1] + 1) TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);
                else TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, (int)iCol);

                // After the totals, a C edit runs GeneralFunctions.checkLockUnLockCells with both
                // position arguments set to -1.
                if (iCol == col_C) GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sView_6 = ToKhaiInfo.SheetInfos[3];
                SheetView fpSpread = winFpSpread.Sheets[3];
                int[] CellId_ct19 = GeneralFunctions.ArrayCellId("O_15");
                int[] CellId_ct23 = GeneralFunctions.ArrayCellId("O_16");
                int col_F = HTKKFile.ColumnLettersToIndex("F");//
                int col_R = HTKKFile.ColumnLettersToIndex("R");//
                int row_H = HTKKFile.ColumnLettersToIndex("H");
                int row_T = HTKKFile.ColumnLettersToIndex("T");
                int row_I = HTKKFile.ColumnLettersToIndex("I");
                int row_U = HTKKFile.ColumnLettersToIndex("U");
                int col_N = HTKKFile.ColumnLettersToIndex("N");
                int col_P = HTKKFile.ColumnLettersToIndex("P");

                int indTable = HTKKFile.ColumnLettersToIndex("Z");
                int indSum = HTKKFile.ColumnLettersToIndex("AA");

                int col_D = HTKKFile.ColumnLettersToIndex("D");
                int col_Z = HTKKFile.ColumnLettersToIndex("R");

                //thay doi cqt
                if (iCol == col_F)
                {
                    string ma = fpSpread.Cells[(int)iRow - 1, col_R - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(fpSpread, ma, (int)iRow, row_H, row_T, row_I, row_U, false);
                }

                //thay doi tong o ptu
                if (iRow == CellId_ct19[1] + 1 || iRow == CellId_ct23[1] + 1) TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);
                else TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, (int)iCol);
                // Run after every edit, in the same order as in FinishImportXML: columns N and P/Q
                // first, then table 1 is reindexed.
                TinhCot_17_21_Pl_01_6CSSX(fpSpread, sView_6);
                GeneralFunctions.fpSpReindexingTableTemplate(fpSpread, sView_6.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sView_7 = ToKhaiInfo.SheetInfos[4];
                SheetView fpSpread = winFpSpread.Sheets[4];
                int[] CellId_ct26 = GeneralFunctions.ArrayCellId("N_15");
                int col_F = HTKKFile.ColumnLettersToIndex("F");//
                int col_R = HTKKFile.ColumnLettersToIndex("Q");//
                int row_H = HTKKFile.ColumnLettersToIndex("H");
                int row_T = HTKKFile.ColumnLettersToIndex("S");
                int row_I = HTKKFile.ColumnLettersToIndex("I");
                int row_U = HTKKFile.ColumnLettersToIndex("T");
                int col_N = HTKKFile.ColumnLettersToIndex("N");
                int col_P = HTKKFile.ColumnLettersToIndex("P");

                int col_D = HTKKFile.ColumnLettersToIndex("D");
                int col_Z = HTKKFile.ColumnLettersToIndex("Q");

                //thay doi cqt
                if (iCol == col_F)
                {
                    string ma = fpSpread.Cells[(int)iRow - 1, col_R - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(fpSpread, ma, (int)iRow, row_H, row_T, row_I, row_U, false);
                }

                //thay doi tong o ptu
                if (iRow == CellId_ct26[1] + 1) TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);
                else TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, (int)iCol);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Any edit passed here refreshes ct33 on the main sheet from P_48.
        /// </summary>
        public void CellChange_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Full rebuild of the idx01_6_VT_GTGT province totals.
        /// </summary>
        public void UpdateFormula_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Local Function Detail

        /// <summary>
        /// Applies the ct21 checkbox rule to twelve main-sheet cells. When ticked in edit mode, the
        /// user is asked first. On Yes, which bind mode assumes, each cell is locked and set to 0,
        /// and edit mode returns true. On No the box is unticked and false is returned. When
        /// unticked, the cells are unlocked but keep their values. Exceptions go back to the
        /// caller.
        /// </summary>
        private bool XuLyCheckboxCt21(FpSpread winFpSpread, bool isBindData, HTKKCMCToKhaiInfo ToKhaiInfo, string mstNNT, Dictionary<string, int> DicSheet)
        {
            try
            {
                int odrColI = HTKKFile.ColumnLettersToIndex("I") - 1;
                bool iCheck_I36 = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value);
                string strCellId_01_4_ControlValue = "J_40###L_40###J_41###L_41###L_42###J_44###J_46###J_47###L_47###J_48###L_48###J_49";
                string delimStr = "###";
                // Splitting on "###" gives the twelve ids, from J_40 through J_49, listed in the
                // string above.
                string[] listCellId_01_4_ControlValue = strCellId_01_4_ControlValue.Split(new string[] { delimStr }, StringSplitOptions.None);
                SheetView iView4 = winFpSpread.Sheets[0];
                // Locked only takes effect on a protected sheet, so protection is switched on
                // before cells are locked or unlocked.
                winFpSpread.Sheets[0].Protect = true;
                if (bool.Parse(iCheck_I36.ToString()))
                {
                    // Bind mode starts from Yes, so it never shows the prompt.
                    DialogResult result = System.Windows.Forms.DialogResult.Yes;
                    if (!isBindData) result = MessageBox.Show("NNT chỉ được kê khai các chỉ tiêu: [22], [37], [38], [39a], [40b], [42]. Các chỉ tiêu còn lại khóa không cho kê khai. Bạn có tiếp tục thực hiện không?", "Thong bao", System.Windows.Forms.MessageBoxButtons.YesNo);
                    if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        for (int pCnt = 0; pCnt < listCellId_01_4_ControlValue.Length; pCnt++)
                        {
                            int[] intItemCellId = GeneralFunctions.ArrayCellId(listCellId_01_4_ControlValue[pCnt]);
                            iView4.Cells[intItemCellId[1], intItemCellId[0]].Locked = true;
                            // Values are zeroed as well as locked, so figures entered before
                            // ticking are discarded.
                            iView4.Cells[intItemCellId[1], intItemCellId[0]].Value = 0;
                        }
                        if (!isBindData)
                        {
                            return true;
                        }
                    }
                    else
                        winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value = false;
                }
                else
                {
                    // Unticking only unlocks the cells; the zeros written when the box was ticked
                    // stay.
                    for (int pCnt = 0; pCnt < listCellId_01_4_ControlValue.Length; pCnt++)
                    {
                        int[] intItemCellId = GeneralFunctions.ArrayCellId(listCellId_01_4_ControlValue[pCnt]);
                        iView4.Cells[intItemCellId[1], intItemCellId[0]].Locked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Reached in bind mode and on every path except an interactive Yes.
            return false;
        }

        /// <summary>
        /// 14/09/2023: Thay đổi tính toán chỉ tiêu [40]
        /// </summary>
        private void XuLyChiTieu40(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfoTK, bool isBindData)
        {
            try
            {
                double ct40 = 0;
                int rowIndex_ct40 = 58;
                int rowIndex_ct41 = 60;
                int colIndex_ct40b = HTKKFile.ColumnLettersToIndex("L") - 1;

                ct40 = ConvertHelpers.ConvertToDouble(sView.Cells[rowIndex_ct40, colIndex_ct40b].Value);
                if (ct40 != 0)
                {
                    sView.Cells[rowIndex_ct41, colIndex_ct40b].Value = 0;
                    sView.Cells[rowIndex_ct41, colIndex_ct40b].Locked = true;
                }
                else
                    sView.Cells[rowIndex_ct41, colIndex_ct40b].Locked = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Function Get Value in ppd or preperiod to fill in current period for table 01/GTGT 
        /// </summary>
        /// <param name="periodInfo"></param>
        /// <param name="toKhaiInfo"></param>
        /// <param name="headerInfo"></param>
        /// <returns></returns>
        private double? GetPreperiod_CT43Value(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                double? ct43Value = null;
                List<string> fileNamePPD = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);

                string path = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo dinfo = new DirectoryInfo(path);

                bool isToKhaiChinhThuc = periodInfo.LoaiToKhai.Equals("C");

                if (dinfo.Exists && isToKhaiChinhThuc && fileNamePPD.Count > 0)
                {
                    FileInfo[] fInfos = dinfo.GetFiles();
                    if (fInfos.Length > 0)
                    {
                        bool isMactch = false;
                        // Candidates are tried in list order, and for each candidate the files are
                        // tried in directory order; the first match ends both loops.
                        foreach (string item in fileNamePPD)
                        {
                            foreach (FileInfo finfo_1 in fInfos)
                            {
                                if (finfo_1.Name.Contains(item))
                                {
                                    string valueInXml = GeneralFunctions.GetValueInXml(path + "\\" + finfo_1.Name, "L_62");
                                    if (!string.IsNullOrEmpty(valueInXml))
                                    {
                                        ct43Value = Convert.ToDouble(valueInXml);
                                    }
                                    // A match ends the search even when L_62 is empty, so no later
                                    // candidate file is consulted.
                                    isMactch = true;
                                    break;
                                }
                            }
                            if (isMactch)
                            {
                                break;
                            }
                        }
                    }
                }

                return ct43Value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Current year, taken from the local clock.
        /// </summary>
        public int GetDefaultYear()
        {
            int defaultYear = DateTime.Now.Year;
            return defaultYear;
        }

        #region Ten cac nghanh KD

        /// <summary>
        /// Reads Catalogue_DM_NNKD.xml and returns the name for a business-line code. Each Item's
        /// Value splits on "###" into a form id, a code and a name, and only items whose form id is
        /// "01_GTGT_TT80" count. No match returns an empty string.
        /// </summary>
        private string getTenNNKD(string maNNKD)
        {
            string tenNNKD = "";
            XmlDataDocument xmldoc = new XmlDataDocument();
            xmldoc.XmlResolver = null;
            FileStream fs = new FileStream(HTKKConfig.INTERFACE_INI + "\\Catalogue_DM_NNKD.xml", FileMode.Open, FileAccess.Read);
            xmldoc.Load(fs);
            XmlNodeList xmlnode = xmldoc.GetElementsByTagName("Item");
            Dictionary<string, string> dicPage = new Dictionary<string, string>();
            foreach (XmlNode xmlNode in xmlnode)
            {
                string temp = xmlNode.Attributes["Value"].Value;
                string[] pageTemp = Regex.Split(temp, "###");
                if (pageTemp.Length >= 3)
                {
                    if (maNNKD == pageTemp[1] && pageTemp[0] == "01_GTGT_TT80")
                    {
                        tenNNKD = pageTemp[2];
                        break;
                    }
                }
            }
            return tenNNKD;
        }

        #endregion

        #endregion





        /// <summary>
        /// Recomputes the two appendix-1 totals; it returns true in every case, and errors are only
        /// logged.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }


        /// <summary>
        /// Full rebuild of the idx01_3_GTGT province totals; it also returns true in every case.
        /// </summary>
        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        /// <summary>
        /// The same three steps, in the same order, as the idx01_6_CSSX_GTGT branch of
        /// FinishImportXML.
        /// </summary>
        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            {
                try
                {
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT];

                    SheetView sView = winFpSpread.Sheets[idx01_6_CSSX_GTGT];

                    TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);
                    TinhCot_17_21_Pl_01_6CSSX(sView, sInfo);
                    GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);


                }
                catch (Exception ex)
                {
                    HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                }
                return true;
            }
        }


        /// <summary>
        /// Province totals for idx01_6_CSSX_GTGT. If iCol is below 0 or equals F, CopyTableToTable2
        /// runs over table 0 with the column map. If K or L was edited,
        /// TinhLaiCacGiaTriKhiThayDoiTuBangSangBang instead runs from "01_6_GTGT_1" to
        /// "01_6_GTGT_2", keyed on R, for columns Z and AA. It returns at once when the appendix or
        /// its sheet is missing.
        /// </summary>
        public void TinhTongTheoTinhPl01_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT];
                SheetView sView = winFpSpread.Sheets[idx01_6_CSSX_GTGT];
                if (sInfo == null || sView == null) return;

                int col_F = HTKKFile.ColumnLettersToIndex("F");//
                int col_R = HTKKFile.ColumnLettersToIndex("R");//
                int col_K = HTKKFile.ColumnLettersToIndex("K");
                int col_L = HTKKFile.ColumnLettersToIndex("L");
                int col_N = HTKKFile.ColumnLettersToIndex("N");
                int col_P = HTKKFile.ColumnLettersToIndex("P");

                int indTable = HTKKFile.ColumnLettersToIndex("Z");
                int indSum = HTKKFile.ColumnLettersToIndex("AA");

                int col_D = HTKKFile.ColumnLettersToIndex("D");
                int col_Z = HTKKFile.ColumnLettersToIndex("R");
                // Column map: F to D, R to R (col_Z holds R), and Z and AA each to itself.
                Dictionary<int, int> dicIndexInDile = new Dictionary<int, int>();
                dicIndexInDile.Add(col_F, col_D);
                dicIndexInDile.Add(col_R, col_Z);
                dicIndexInDile.Add(indTable, indTable);
                dicIndexInDile.Add(indSum, indSum);

                if (iCol < 0 || iCol == col_F)
                {
                    Dictionary<string, int> group1 = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1
                                                     , dicIndexInDile
                                                     , true
                                                     , ref group1
                                                     , true);
                }

                if (iCol == col_K || iCol == col_L)
                {
                    List<int> collIndex = new List<int>();
                    collIndex.Add(indTable);
                    collIndex.Add(indSum);
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sView, sInfo, "01_6_GTGT_1", "01_6_GTGT_2", col_R, col_Z, collIndex);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Province totals for the appendix at idx01_3_GTGT, on the same pattern. A full copy runs
        /// when iCol is below 0 or is M. A U edit recalculates column Y from "01_3_GTGT_1" to
        /// "01_3_GTGT_2", keyed on AI and AL. Table 1 is reindexed on every call, even when the
        /// column matches neither case.
        /// </summary>
        public void TongTheoTungTinhPL_01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idx01_3_GTGT];
                SheetView sView = winFpSpread.Sheets[idx01_3_GTGT];
                if (sInfo == null || sView == null) return;

                int col_M = HTKKFile.ColumnLettersToIndex("M");
                int col_AI = HTKKFile.ColumnLettersToIndex("AI");
                int col_U = HTKKFile.ColumnLettersToIndex("U");
                int col_Y = HTKKFile.ColumnLettersToIndex("Y");
                int col_C = HTKKFile.ColumnLettersToIndex("C");
                int col_AL = HTKKFile.ColumnLettersToIndex("AL");
                // Column map: M to C, AI to AL, and Y to itself.
                Dictionary<int, int> dicIndexInDile = new Dictionary<int, int>();
                dicIndexInDile.Add(col_M, col_C);
                dicIndexInDile.Add(col_AI, col_AL);
                dicIndexInDile.Add(col_Y, col_Y);
                if (iCol < 0 || iCol == col_M)
                {
                    Dictionary<string, int> group1 = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1
                                                     , dicIndexInDile
                                                     , true
                                                     , ref group1
                                                     , true);
                }

                if (iCol == col_U)
                {
                    List<int> collIndex = new List<int>();
                    collIndex.Add(col_Y);
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sView, sInfo, "01_3_GTGT_1", "01_3_GTGT_2", col_AI, col_AL, collIndex);

                }

                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Province totals for idx01_6_VT_GTGT. A full copy runs when iCol is below 0 or is F. An L
        /// edit recalculates N, keyed on Q. Table 1 is then reindexed on every call.
        /// </summary>
        public void TinhTongTheoTinhPl01_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT];
                SheetView sView = winFpSpread.Sheets[idx01_6_VT_GTGT];
                if (sInfo == null || sView == null) return;

                int col_F = HTKKFile.ColumnLettersToIndex("F");//
                int col_R = HTKKFile.ColumnLettersToIndex("Q");//
                int col_K = HTKKFile.ColumnLettersToIndex("K");
                int col_L = HTKKFile.ColumnLettersToIndex("L");
                int col_N = HTKKFile.ColumnLettersToIndex("N");
                int col_P = HTKKFile.ColumnLettersToIndex("P");
                int col_D = HTKKFile.ColumnLettersToIndex("D");
                int col_Z = HTKKFile.ColumnLettersToIndex("Q");
                // Column map: F to D, Q to Q (col_R and col_Z both hold Q), and N to itself.
                Dictionary<int, int> dicIndexInDile = new Dictionary<int, int>();
                dicIndexInDile.Add(col_F, col_D);
                dicIndexInDile.Add(col_R, col_Z);
                dicIndexInDile.Add(col_N, col_N);
                if (iCol < 0 || iCol == col_F)
                {
                    Dictionary<string, int> group1 = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1
                                                     , dicIndexInDile
                                                     , true
                                                     , ref group1
                                                     , true);
                }

                if (iCol == col_L)
                {
                    List<int> collIndex = new List<int>();
                    collIndex.Add(col_N);
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sView, sInfo, "01_6_GTGT_1", "01_6_GTGT_2", col_R, col_Z, collIndex);
                }
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes a 0/1 presence flag for each of the five appendices into P, Q, R, S and T of the
        /// main sheet's row 9; the P_19 to T_19 locals hold row-9 ids. 1 means the SheetInfos entry
        /// is not null. There is no try block, so a null ToKhaiInfo throws to the caller.
        /// </summary>
        public void SetCoPhuLucHayKhong(SheetView sViewToKhai, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int[] P_19 = GeneralFunctions.ArrayCellId("P_9");
            int[] Q_19 = GeneralFunctions.ArrayCellId("Q_9");
            int[] R_19 = GeneralFunctions.ArrayCellId("R_9");
            int[] S_19 = GeneralFunctions.ArrayCellId("S_9");
            int[] T_19 = GeneralFunctions.ArrayCellId("T_9");

            sViewToKhai.Cells[P_19[1], P_19[0]].Value = ToKhaiInfo.SheetInfos[idx01_2_GTGT] == null ? 0 : 1;
            sViewToKhai.Cells[Q_19[1], Q_19[0]].Value = ToKhaiInfo.SheetInfos[idx01_3_GTGT] == null ? 0 : 1;
            sViewToKhai.Cells[R_19[1], R_19[0]].Value = ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT] == null ? 0 : 1;
            sViewToKhai.Cells[S_19[1], S_19[0]].Value = ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT] == null ? 0 : 1;
            sViewToKhai.Cells[T_19[1], T_19[0]].Value = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT] == null ? 0 : 1;
        }

        /// <summary>
        /// Fills columns N and P of every data row, and four total cells, from the sign of the
        /// value in the static cell with path "path_22". If that value is 0 or more, N copies Z and
        /// P becomes 0. If it is below 0, N becomes 0 and P copies AA. Example: -5000 moves each
        /// row's AA into P and clears N.
        /// </summary>
        public void TinhCot_17_21_Pl_01_6CSSX(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sView == null || sInfo == null) return;
                int col_17a = HTKKFile.ColumnLettersToIndex("N");
                int col_21 = HTKKFile.ColumnLettersToIndex("Z");
                int col_18 = HTKKFile.ColumnLettersToIndex("P");
                int col_19 = HTKKFile.ColumnLettersToIndex("Q");
                int col_22 = HTKKFile.ColumnLettersToIndex("AA");
                // Total rows come from static cells found by path; only their row is used, and the
                // column written is N or Q. A path that is not found gives null, and the resulting
                // exception is logged.
                HTKKCMCCellInfo cell_Cot_Tong = sInfo.StaticCells.Find(cell => cell.Path.Equals("Pluc_01_6_GTGT_CSSX/CongCacTinh/ct19"));
                HTKKCMCCellInfo cell_Cot_Tong_21 = sInfo.StaticCells.Find(cell => cell.Path.Equals("Pluc_01_6_GTGT_CSSX/SoThuePhaiNop/ct20"));
                HTKKCMCCellInfo cell_Cot_Tong_18 = sInfo.StaticCells.Find(cell => cell.Path.Equals("Pluc_01_6_GTGT_CSSX/CongCacTinh/ct23"));
                HTKKCMCCellInfo cell_Cot_Tong_24 = sInfo.StaticCells.Find(cell => cell.Path.Equals("Pluc_01_6_GTGT_CSSX/SoThuePhaiNop/ct24"));
                HTKKCMCCellInfo cell_Cot_21 = sInfo.StaticCells.Find(cell => cell.Path.Equals("path_22"));
                double sum = Convert.ToDouble(sView.Cells[cell_Cot_21.CellTemplate.RowIndex - 1, cell_Cot_21.CellTemplate.ColIndex - 1].Value);
                foreach (HTKKCMCTableInfo item in sInfo.Tables)
                {
                    int indexOfStartDataRowOnsheetView = item.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < item.RowsValues.Count; i++)
                    {
                        sView.Cells[indexOfStartDataRowOnsheetView + i - 1, col_17a - 1].Value = sum < 0 ? 0 : sView.Cells[indexOfStartDataRowOnsheetView + i - 1, col_21 - 1].Value;
                        sView.Cells[indexOfStartDataRowOnsheetView + i - 1, col_18 - 1].Value = sum < 0 ? sView.Cells[indexOfStartDataRowOnsheetView + i - 1, col_22 - 1].Value : 0;
                    }
                }
                // Total cells follow the same sign rule, except that the negative case writes into
                // Q rather than P for the ct23 and ct24 rows.
                sView.Cells[cell_Cot_Tong.CellTemplate.RowIndex - 1, col_17a - 1].Value = sum < 0 ? 0 : sView.Cells[cell_Cot_Tong.CellTemplate.RowIndex - 1, col_21 - 1].Value;
                sView.Cells[cell_Cot_Tong_21.CellTemplate.RowIndex - 1, col_17a - 1].Value = sum < 0 ? 0 : sView.Cells[cell_Cot_Tong_21.CellTemplate.RowIndex - 1, col_21 - 1].Value;
                sView.Cells[cell_Cot_Tong_18.CellTemplate.RowIndex - 1, col_19 - 1].Value = sum < 0 ? sView.Cells[cell_Cot_Tong_18.CellTemplate.RowIndex - 1, col_22 - 1].Value : 0;
                sView.Cells[cell_Cot_Tong_24.CellTemplate.RowIndex - 1, col_19 - 1].Value = sum < 0 ? sView.Cells[cell_Cot_Tong_24.CellTemplate.RowIndex - 1, col_22 - 1].Value : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies the main sheet's P_48 value into L_48, the ct33 cell.
        /// </summary>
        public void TinhCt33TrenToKhai(SheetView sViewTK)
        {
            try
            {
                int[] CT33_ToKhai = GeneralFunctions.ArrayCellId("L_48");
                int[] CT33 = GeneralFunctions.ArrayCellId("P_48");
                sViewTK.Cells[CT33_ToKhai[1], CT33_ToKhai[0]].Value = sViewTK.Cells[CT33[1], CT33[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thực hiện kích hoạt ngay sau khi thực hiện mở tệp từ thanh công cụ.
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only the L_48 refresh is done, and only when sheet 5's appendix is present.
                SheetView sView = winFpSpread.Sheets[sheetIdxPL_MGT];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                if (sInfo != null)
                {
                    TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Stores a row-key snapshot of one appendix's table 0 in its RowAndKeyOld list, via
        /// GetRowOnSViewCreateDictionary. The key columns are M and AI for idx01_3_GTGT, F and R
        /// for idx01_6_CSSX_GTGT, and F and Q for idx01_6_VT_GTGT. Any other index does nothing.
        /// The list is replaced each time, not appended to.
        /// </summary>
        public void UpdateAllChoTongTheoTinhDuLieuCu(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int sheetIndex)
        {
            try
            {
                if (sheetIndex == idx01_3_GTGT)
                {
                    List<int> collIndex = new List<int>();
                    int col_M = HTKKFile.ColumnLettersToIndex("M");
                    int col_AI = HTKKFile.ColumnLettersToIndex("AI");
                    collIndex.Add(col_M);
                    collIndex.Add(col_AI);
                    _listRowAndKeyOld_Pl01_2 = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[idx01_3_GTGT], ToKhaiInfo.SheetInfos[idx01_3_GTGT].Tables[0], collIndex);
                }

                if (sheetIndex == idx01_6_CSSX_GTGT)
                {

                    List<int> collIndex = new List<int>();
                    int col_F = HTKKFile.ColumnLettersToIndex("F");
                    int col_R = HTKKFile.ColumnLettersToIndex("R");
                    collIndex.Add(col_F);
                    collIndex.Add(col_R);
                    _listRowAndKeyOld_Pl_01_6CSSX = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[idx01_6_CSSX_GTGT], ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT].Tables[0], collIndex);

                }

                if (sheetIndex == idx01_6_VT_GTGT)
                {

                    List<int> collIndex = new List<int>();
                    int col_F = HTKKFile.ColumnLettersToIndex("F");
                    int col_R = HTKKFile.ColumnLettersToIndex("Q");
                    collIndex.Add(col_F);
                    collIndex.Add(col_R);
                    _listRowAndKeyOld_Pl_01_6DVVT = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[idx01_6_VT_GTGT], ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT].Tables[0], collIndex);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Writes the two appendix-1 totals into the static cells at paths PLuc_01_2_GTGT/ct13 and
        /// PLuc_01_2_GTGT/ct14: CalculateSumHeaderByGroup over column T and CalculateSumByGroup
        /// over X. It returns when the appendix is absent. There is no try block, so a missing
        /// static cell throws to the caller, whose handler logs it.
        /// </summary>
        public void TinhLaiTongCot10_12_PL01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idx01_2_GTGT];
            if (sInfo == null) return;

            SheetView sView = winFpSpread.Sheets[idx01_2_GTGT];
            int col_T = HTKKFile.ColumnLettersToIndex("T");
            int col_X = HTKKFile.ColumnLettersToIndex("X");

            HTKKCMCCellInfo cell_Cot_Tong_10 = sInfo.StaticCells.FirstOrDefault(x => x.Path == "PLuc_01_2_GTGT/ct13");
            HTKKCMCCellInfo cell_Cot_Tong_12 = sInfo.StaticCells.FirstOrDefault(x => x.Path == "PLuc_01_2_GTGT/ct14");

            double cot_Tong_10 = GeneralFunctions.CalculateSumHeaderByGroup(sView, sInfo.Tables, col_T);
            double cot_Tong_12 = GeneralFunctions.CalculateSumByGroup(sView, sInfo.Tables, col_X, false);

            sView.Cells[cell_Cot_Tong_10.CellTemplate.RowIndex - 1, cell_Cot_Tong_10.CellTemplate.ColIndex - 1].Value = cot_Tong_10;
            sView.Cells[cell_Cot_Tong_12.CellTemplate.RowIndex - 1, cell_Cot_Tong_12.CellTemplate.ColIndex - 1].Value = cot_Tong_12;
        }
    }

}
