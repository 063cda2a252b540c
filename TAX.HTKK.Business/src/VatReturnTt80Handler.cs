/*
 * Drives a FarPoint Spread workbook whose sheet 0 is the main form and sheets 1 to 7 are optional
 * appendices, each present only when its ToKhaiInfo.SheetInfos entry is non-null. AutoBindData_N
 * prepares a sheet when it is bound, CellChange_N reacts to edits, Refresh_N and ClearData_N
 * rebuild the appendix flags, FinishImportXML and FinishImportExcel recompute after an import,
 * UpdateFormula_N recomputes on request, and isValidDuLieuTK marks cells and colors tabs. Values
 * cross sheets: J48 takes J9 from sheet 6 or 7, and L48 is copied from P48, Q48 or R48 according
 * to the flags SetCoPhuLucHayKhong writes.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Diagnostics;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The same integer indexes both winFpSpread.Sheets and ToKhaiInfo.SheetInfos. A null
    /// SheetInfos entry stands for an absent appendix, and several methods return early or skip
    /// that sheet when they find one.
    /// </summary>
    public class VatReturnTt80Handler
    {
        /// <summary>
        /// Sheet indices of appendices 1 to 4. Literal indices 0, 5, 6 and 7 are also used directly
        /// throughout the class, so reordering sheets means changing these fields and those
        /// literals together.
        /// </summary>
        private int idx01_2_GTGT = 1;
        private int idx01_3_GTGT = 2;
        private int idx01_6_CSSX_GTGT = 3;
        private int idx01_6_VT_GTGT = 4;
        /// <summary>
        /// ArrayCellId returns a pair that is used as [column, row] with zero-based values, as
        /// every Cells[x[1], x[0]] access shows. These eight pairs (D22, P22, D24, P24, D26, P26,
        /// B16, H18) go in the same order to ThayDoiTinhTheoCQT in AutoBindData_0 and to
        /// CheckTinhTheoCQT in checkTKChinh, so binding and checking work on the same cells.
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
        /// Index of the sheet whose column E is filled from getTenThueSuat in FinishImportXML and
        /// whose rows are checked by checkPL_MGT_ND43.
        /// </summary>
        private int sheetIdxPL_MGT = 5;

        /// <summary>
        /// The ..._RowAndKeyOld_... lists receive the snapshot that GetRowOnSViewCreateDictionary
        /// returns in UpdateAllChoTongTheoTinhDuLieuCu. _listRowAndKeyOld_Pl01_2 is taken from
        /// sheet idx01_3_GTGT (index 2), the CSSX list from index 3 and the DVVT list from index 4.
        /// Refresh_2 and ClearData_2 through Refresh_4 and ClearData_4 empty the matching pair of
        /// lists.
        /// </summary>
        private List<string> _listKeyAndRowTo_Pl01_2 = new List<string>();
        private List<string> _listRowAndKeyOld_Pl01_2 = new List<string>();
        private List<string> _listKeyAndRowTo_Pl_01_6CSSX = new List<string>();
        private List<string> _listRowAndKeyOld_Pl_01_6CSSX = new List<string>();
        private List<string> _listKeyAndRowTo_Pl_01_6DVVT = new List<string>();
        private List<string> _listRowAndKeyOld_Pl_01_6DVVT = new List<string>();

        /// <summary>
        /// Last return passed to AutoBindData_0. The ...Indicator33... handlers use this field
        /// and ignore their own ToKhaiInfo parameter, so binding must happen first.
        /// </summary>
        private TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        public string CheckPeriod(HTKKPeriodInfo PeriodInfo, System.Xml.XmlNode TTinChungNode)
        {
            string messReturn = string.Empty;
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                messReturn = string.Empty;
            }
            return messReturn;
        }

        /// <summary>
        /// Main-sheet cells used by the handlers. CellId_ct21 is I36, the checkbox that
        /// XuLyCheckboxCt21 and the CanAddAppendix methods read. CellId_ct22 is L37, the same cell
        /// that AutoBindData_0 links to P37 through a formula.
        /// </summary>
        private int[] CellId_maNNKD = GeneralFunctions.ArrayCellId("P_4");
        private int[] CellId_tenNNKD = GeneralFunctions.ArrayCellId("Q_4");
        private int[] CellId_maTieuMuc = GeneralFunctions.ArrayCellId("L_27");
        private int[] CellId_ckbGiaHan = GeneralFunctions.ArrayCellId("B_18");
        private int[] CellId_ct21 = GeneralFunctions.ArrayCellId("I_36");
        private int[] CellId_ct22 = GeneralFunctions.ArrayCellId("L_37");
        private int[] CellId_ct26 = GeneralFunctions.ArrayCellId("J_44");
        private int[] CellId_ct29 = GeneralFunctions.ArrayCellId("J_46");
        private int[] CellId_ct30 = GeneralFunctions.ArrayCellId("J_47");
        private int[] CellId_ct31 = GeneralFunctions.ArrayCellId("L_47");
        private int[] CellId_ct32 = GeneralFunctions.ArrayCellId("J_48");
        private int[] CellId_ct33 = GeneralFunctions.ArrayCellId("L_48");
        private int[] CellId_ct32a = GeneralFunctions.ArrayCellId("J_49");
        private int[] CellId_ct34 = GeneralFunctions.ArrayCellId("J_50");

        private string strCellId_01_5_tong6 = "M54";
        /// <summary>
        /// ColumnLettersToIndex returns one-based column numbers. Code that indexes Cells subtracts
        /// 1: for example, odrColL - 1 is the zero-based index of column L. Event handlers compare
        /// their one-based iCol with these numbers directly.
        /// </summary>
        private int odrColC = HTKKFile.ColumnLettersToIndex("C");
        private int odrColD = HTKKFile.ColumnLettersToIndex("D");
        private int odrColE = HTKKFile.ColumnLettersToIndex("E");
        private int odrColF = HTKKFile.ColumnLettersToIndex("F");
        private int odrColL = HTKKFile.ColumnLettersToIndex("L");
        private int odrColG = HTKKFile.ColumnLettersToIndex("G");
        private int odrColH = HTKKFile.ColumnLettersToIndex("H");
        private int odrColI = HTKKFile.ColumnLettersToIndex("I");
        private int odrColJ = HTKKFile.ColumnLettersToIndex("J");
        private int odrColK = HTKKFile.ColumnLettersToIndex("K");
        private int odrColM = HTKKFile.ColumnLettersToIndex("M");
        private int odrColP = HTKKFile.ColumnLettersToIndex("P");

        /// <summary>
        /// L28 receives the name that GetTenTmByMaTm finds for the code written to L27.
        /// </summary>
        private int[] cellTenTieuMuc = GeneralFunctions.ArrayCellId("L_28");

        /// <summary>
        /// The steps run in a fixed order. The method stores the return, writes the codes and names
        /// in K27, P4, Q4, L27 and L28, and applies the I36 lock state. It then fills P37 with the
        /// previous-period value and links L37 to it. Next it applies the L59/L61 rule, refreshes
        /// the authority cells, and finally writes the appendix flags. Any exception stops the
        /// remaining steps and is only logged.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                            TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                            TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                //  K_27 : Có phát sinh bổ sung khi thay đổi chính sách
                sView.Cells[GeneralFunctions.ArrayCellId("K_27")[1], GeneralFunctions.ArrayCellId("K_27")[0]].Value = PeriodInfo.LoaiToKhai == "C" ? 1 : 0;

                //Thông tin activeX-mã ngành kinh doanh
                sView.Cells[CellId_maNNKD[1], CellId_maNNKD[0]].Text = PeriodInfo.TieuMucHachToanVal;
                // getTenNNKD opens its catalogue file on each call. A code that is not in the
                // catalogue leaves Q4 empty.
                sView.Cells[CellId_tenNNKD[1], CellId_tenNNKD[0]].Text = getTenNNKD(PeriodInfo.TieuMucHachToanVal);

                // The code written to L27 depends on the code in P4. "01" gives "1705", "05" gives
                // "1704", and any other value, an empty string included, gives "1701". Equals is
                // called on TieuMucHachToanVal, so a null value throws; the catch then logs it and
                // the later steps are skipped.
                if (PeriodInfo.TieuMucHachToanVal.Equals("01"))
                {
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
                DateTime ngayDauKyKeKhai = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
                // The L27 text just written is read back, so the name written to L28 matches the
                // chosen code. That name is looked up as of the first day of the period, which
                // GetNgayDauKyKeKhai computes.
                string tieuMuc = sView.Cells[CellId_maTieuMuc[1], CellId_maTieuMuc[0]].Text.Trim();
                string tenTieuMuc = GeneralFunctions.GetTenTmByMaTm(tieuMuc, ngayDauKyKeKhai);
                sView.Cells[cellTenTieuMuc[1], cellTenTieuMuc[0]].Value = tenTieuMuc;

                bool flg = false;
                // In bind mode XuLyCheckboxCt21 never asks the user. If I36 is already checked, it
                // locks and zeroes its cell list; otherwise it unlocks that list. In this mode it
                // returns false, and flg is not read afterwards.
                flg = XuLyCheckboxCt21(sView.FpSpread, true, ToKhaiInfo, TTinChung.mst, DicSheet);

                // Row 36 is zero-based and both columns come from one-based letters minus 1, so
                // the two cells are L37 and P37. colIdxK is computed from odrColL and therefore
                // points at column L.
                int rowIndex36 = 36;
                int colIdxK = odrColL - 1;
                int colIdxP = odrColP - 1;
                // P37 receives the previous period's value, or 0 when GetPreperiod_CT43Value
                // returns null. It returns null unless the return type is "C" and a matching
                // earlier file with a non-empty value exists.
                double? val = GetPreperiod_CT43Value(PeriodInfo, ToKhaiInfo, HeaderInfo);
                sView.Cells[rowIndex36, colIdxP].Value = val ?? 0;
                // When the sheet was read from a data file, or the return type is "B", L37 keeps
                // its own stored value and its formula is removed. Otherwise L37 shows P37.
                // Example: for a new type "C" form, P37 = 5,000,000 from the earlier file makes
                // L37 display 5,000,000.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[rowIndex36, colIdxK].ResetFormula();
                }
                else
                {
                    sView.Cells[rowIndex36, colIdxK].Formula = "P37";
                }

                // The L59/L61 rule is applied once at bind time; CellChange_0 applies it again on
                // every edit.
                XuLyChiTieu40(sView, ToKhaiInfo.SheetInfos[0], true);

                // The header is reloaded by tax code to get the two authority codes, maCQTCapCuc
                // and maCQTNoiNop. ThayDoiTinhTheoCQT needs both to fill the D22 through H18 cell
                // group.
                TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo info = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                GeneralFunctions.ThayDoiTinhTheoCQT(info.maCQTCapCuc, info.maCQTNoiNop, sView, PeriodInfo, cell11c, cell11cMa, cell11b, cell11bMa, cell11a, cell11aMa, null, cell09, cell10, true);
                // This runs last, so P9 through V9 reflect which appendix entries are non-null
                // once binding is complete.
                SetCoPhuLucHayKhong(sView, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// When sheet idx01_3_GTGT is bound, only its key snapshot is taken. That snapshot is keyed
        /// on columns M and AI of its first table.
        /// </summary>
        public void AutoBindData_2(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                             TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                            TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_3_GTGT);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_3(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                             TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                             TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            // Takes the same kind of snapshot for sheet 3, keyed on columns F and R.
            // UpdateAllChoTongTheoTinhDuLieuCu logs its own errors, so this method needs no try
            // block.
            UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_6_CSSX_GTGT);
        }

        public void AutoBindData_4(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                             TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                             TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            // Takes the snapshot for sheet 4, keyed on columns F and Q.
            UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_6_VT_GTGT);
        }

        /// <summary>
        /// Turns cell C1 into the link button for the sample statement. ButtonClick_5
        /// and the other click handlers react to row 0, column 2, which is this cell.
        /// </summary>
        public void AutoBindData_5(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                            TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                             TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int[] B_2_1 = GeneralFunctions.ArrayCellId("C_1");
                // The cell type is replaced only when C1 is not already a button, so binding again
                // keeps the existing button instead of rebuilding it.
                if (sView.Cells[B_2_1[1], B_2_1[0]].CellType.ToString() != "ButtonCellType")
                {
                    // With TwoState off the cell acts as a push button rather than a toggle. Zero
                    // shadow and blue text make it look like a link.
                    ButtonCellType button1 = new ButtonCellType();
                    button1.TwoState = false;
                    button1.Text = "Mẫu tải bảng kê";
                    button1.ShadowSize = 0;
                    button1.TextColor = Color.Blue;
                    sView.Cells[B_2_1[1], B_2_1[0]].CellType = button1;
                }
            }
            catch(Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void AutoBindData_6(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                            TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                             TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int[] cell_B_2 = GeneralFunctions.ArrayCellId("B_2");
                string textTitle = "";
                // The B2 title depends on the period type and on string comparisons of year, month
                // or quarter. The second if runs after the first, so the later text would win if
                // both matched. A period that matches neither gets an empty string, which clears
                // B2. Example: month 7 of the first tested year takes the first text, while month
                // 7 of the second tested year falls outside its 1 to 6 range and leaves B2 empty.
                // A non-numeric Thang converts to 0 and fails both ranges.
                if (PeriodInfo.KieuKy == "M")
                {
                    if (PeriodInfo.Nam.Equals("2023") && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 6 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 12)
                    {
                        textTitle = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    if (PeriodInfo.Nam.Equals("2024") && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 1 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6)
                    {
                        textTitle = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                } else if (PeriodInfo.KieuKy == "Q")
                {
                    // For quarterly periods, every quarter string except "1" matches in the first
                    // tested year, including unexpected text. In the second year only "1" and "2"
                    // match. A null Quy throws at the Equals calls, and the catch below logs it.
                    if (PeriodInfo.Nam.Equals("2023") && PeriodInfo.Quy != "1")
                    {
                        textTitle = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    if (PeriodInfo.Nam.Equals("2024") && (PeriodInfo.Quy.Equals("1") || PeriodInfo.Quy.Equals("2")))
                    {
                        textTitle = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                sView.Cells[cell_B_2[1], cell_B_2[0]].Text = textTitle;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_7(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                            TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                             TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int[] cell_B_2 = GeneralFunctions.ArrayCellId("B_2");
                string textTitle = "";
                // Monthly periods match on the year alone, so any month of either tested year gets
                // a title. Quarterly periods need quarter "3" or "4" of the first year, or "1" or
                // "2" of the second. Any other period clears B2.
                if (PeriodInfo.KieuKy == "M")
                {
                    if (PeriodInfo.Nam.Equals("2024"))
                    {
                        textTitle = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                    }
                    if (PeriodInfo.Nam.Equals("2025"))
                    {
                        textTitle = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    if (PeriodInfo.Nam.Equals("2024") && (PeriodInfo.Quy.Equals("3") || PeriodInfo.Quy.Equals("4")))
                    {
                        textTitle = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                    }
                    if (PeriodInfo.Nam.Equals("2025") && (PeriodInfo.Quy.Equals("1") || PeriodInfo.Quy.Equals("2")))
                    {
                        textTitle = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                    }
                }
                sView.Cells[cell_B_2[1], cell_B_2[0]].Text = textTitle;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes the sheets after an XML import. Sheet 5 gets its column E names first. Sheet
        /// 1 then has SetLaiDongCon applied, is copied back into its table info, and gets its
        /// totals recomputed. Sheets 2, 3 and 4 are each snapshotted before being regrouped. Each
        /// step is guarded by a null check on its SheetInfos entry. One try block covers
        /// everything, so a failure on one sheet skips all the sheets after it.
        /// </summary>
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // SheetInfos and Sheets are indexed before the null test, so both lists need at
                // least six entries. A null entry only skips the name fill.
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfoPLMGT = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                FarPoint.Win.Spread.SheetView sViewPLMGT = winFpSpread.Sheets[sheetIdxPL_MGT];

                if (sInfoPLMGT != null)
                {
                    List<HTKKCMCTableInfo> tables = sInfoPLMGT.Tables;

                    int colIdxC = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int colIdxD = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int colIdxE = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int colIdxI = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int templateRowStart = 0;
                    for (int tableIdx = 0; tableIdx < tables.Count; tableIdx++)
                    {
                        // DataLocationTemplateRowStart is one-based. Subtracting 1 gives the
                        // zero-based first data row, and row j of RowsValues sits j rows below it.
                        templateRowStart = tables[tableIdx].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo rowInfos = tables[tableIdx].RowsInfo;
                        List<HTKKCMCRowValue> rowValues = tables[tableIdx].RowsValues;

                        for (int j = 0; j < rowValues.Count; j++)
                        {
                            string text = sViewPLMGT.Cells[templateRowStart + j, colIdxC].Text;
                            string groupNumber = sViewPLMGT.Cells[templateRowStart + j, colIdxI].Text;
                            // Column E receives the name that getTenThueSuat finds for the code in
                            // column I. A code missing from the catalogue writes an empty string,
                            // and the catalogue file is opened again for every row.
                            sViewPLMGT.Cells[templateRowStart + j, colIdxE].Text = getTenThueSuat(groupNumber);
                        }
                    }
                }

                if (ToKhaiInfo.SheetInfos[idx01_2_GTGT] != null)
                {
                    int colIdxJ = HTKKFile.ColumnLettersToIndex("J");
                    int colIdxT = HTKKFile.ColumnLettersToIndex("T");
                    int colIdxAO = HTKKFile.ColumnLettersToIndex("AO");
                    int colIdxAP = HTKKFile.ColumnLettersToIndex("AP");
                    // SetLaiDongCon runs for the column pairs T/AO and J/AP first. Each stored row
                    // is then copied from the sheet into its table info with
                    // UpdateFromSViewToSInfo, so the info reflects those updates. The ct13 and
                    // ct14 totals are recomputed last.
                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_2_GTGT], ToKhaiInfo.SheetInfos[idx01_2_GTGT], -1, -1, colIdxT, colIdxAO, 0);
                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_2_GTGT], ToKhaiInfo.SheetInfos[idx01_2_GTGT], -1, -1, colIdxJ, colIdxAP, 0);


                    foreach (HTKKCMCTableInfo t in ToKhaiInfo.SheetInfos[idx01_2_GTGT].Tables)
                    {
                        HTKKCMCTableInfo TmpTableInfo = t;
                        int templateRowIdx = TmpTableInfo.Location.DataLocationTemplateRowStart;

                        for (int i = 0; i < TmpTableInfo.RowsValues.Count; i++)
                            GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[idx01_2_GTGT], templateRowIdx + i, -1, TmpTableInfo.RowsInfo, TmpTableInfo);
                    }
                    TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);
                }
                if (ToKhaiInfo.SheetInfos[idx01_3_GTGT] != null)
                {
                    //Tính công thức theo dữ liệu file
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_3_GTGT);

                    // The snapshot above is taken before TongTheoTungTinhPL_01_2 changes the
                    // sheet. An iCol of -1 makes it rebuild from the first table instead of
                    // reacting to a single column.
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);

                    int colIdxJ = HTKKFile.ColumnLettersToIndex("J");
                    int colIdxAQ = HTKKFile.ColumnLettersToIndex("AQ");
                    // On this sheet only the J/AQ pair goes through SetLaiDongCon before the rows
                    // are copied back into the table info.
                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_3_GTGT], ToKhaiInfo.SheetInfos[idx01_3_GTGT], -1, -1, colIdxJ, colIdxAQ, 0);
                    foreach (HTKKCMCTableInfo t in ToKhaiInfo.SheetInfos[idx01_3_GTGT].Tables)
                    {
                        HTKKCMCTableInfo TmpTableInfo = t;
                        int templateRowIdx = TmpTableInfo.Location.DataLocationTemplateRowStart;

                        for (int i = 0; i < TmpTableInfo.RowsValues.Count; i++)
                            GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[idx01_3_GTGT], templateRowIdx + i, -1, TmpTableInfo.RowsInfo, TmpTableInfo);
                    }
                }

                if (ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT] != null)
                {
                    //Tính công thức theo dữ liệu file
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_6_CSSX_GTGT);

                    TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);
                    // After regrouping, TinhCot_17_21_Pl_01_6CSSX fills columns N, P and Q
                    // according to the sign of the path_22 cell. fpSpReindexingTableTemplate then
                    // runs on the second table.
                    TinhCot_17_21_Pl_01_6CSSX(winFpSpread.Sheets[idx01_6_CSSX_GTGT], ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT]);

                    GeneralFunctions.fpSpReindexingTableTemplate(winFpSpread.Sheets[idx01_6_CSSX_GTGT], ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT].Tables[1]);

                    TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo tb = ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT].Tables[0];
                    int colIndex = HTKKFile.ColumnLettersToIndex("U") - 1;
                    int colIndex1 = HTKKFile.ColumnLettersToIndex("T") - 1;
                    int colIndex2 = HTKKFile.ColumnLettersToIndex("H") - 1;
                    // BindDataCQTInTable receives the zero-based columns U, T and H for the first
                    // table of sheet 3.
                    GeneralFunctions.BindDataCQTInTable(winFpSpread.Sheets[idx01_6_CSSX_GTGT], tb, colIndex, colIndex1, colIndex2);
                }
                if (ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT] != null)
                {
                    //Tính công thức theo dữ liệu file
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_6_VT_GTGT);

                    // The rebuild uses iCol -1, like the other sheets. Sheet 4 has no N/P step
                    // after it.
                    TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);

                    TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo tb = ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT].Tables[0];
                    int colIndex = HTKKFile.ColumnLettersToIndex("T") - 1;
                    int colIndex1 = HTKKFile.ColumnLettersToIndex("S") - 1;
                    int colIndex2 = HTKKFile.ColumnLettersToIndex("H") - 1;
                    // Sheet 4 passes columns T, S and H, one column to the left of sheet 3's U, T
                    // and H.
                    GeneralFunctions.BindDataCQTInTable(winFpSpread.Sheets[idx01_6_VT_GTGT], tb, colIndex, colIndex1, colIndex2);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Looks up a name by code in DM_thue_suat_01_GTGT.xml under INTERFACE_INI. Each Item's
        /// Value attribute is split on "###". Entries with fewer than two parts are skipped; part 0
        /// is the code and part 1 the name. Example: Value "A###B" returns "B" for code "A". The
        /// first match wins and no match returns an empty string. An Item without a Value attribute
        /// throws, and the exception reaches the caller.
        /// </summary>
        private string getTenThueSuat(string maThueSuat)
        {
            string tenThueSuat = "";
            XmlDataDocument xDoc = new XmlDataDocument();
            // With XmlResolver set to null, loading does not fetch any external resource the file
            // refers to.
            xDoc.XmlResolver = null;
            using (System.IO.FileStream fileIniStd = new System.IO.FileStream(HTKKConfig.INTERFACE_INI + "\\DM_thue_suat_01_GTGT.xml", FileMode.Open, FileAccess.Read))
                xDoc.Load(fileIniStd);
            XmlNodeList nodes = xDoc.GetElementsByTagName("Item");
            Dictionary<string, string> dicItemsOutput = new Dictionary<string, string>();
            foreach (XmlNode node in nodes)
            {
                string ddlValue = node.Attributes["Value"].Value;
                // '#' has no special meaning in a regular expression under default options, so
                // "###" splits on the literal text.
                string[] ss = System.Text.RegularExpressions.Regex.Split(ddlValue, "###");
                if (ss.Length < 2)
                    continue;
                if (maThueSuat == ss[0])
                {
                    tenThueSuat = ss[1];
                    break;
                }
            }
            return tenThueSuat;
        }

        /// <summary>
        /// Runs the checks for sheets 0 to 5 in a fixed order and returns true whatever they find.
        /// Results appear only as pink or yellow cells and tab colors. Each check reads its
        /// starting level from levelWarning under its own sheet index and logs its own exceptions,
        /// so one failing check does not stop the next.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                                                            TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung,
                                                            TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                                                            TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo,
                                                            Dictionary<int, int> levelWarning)
        {

            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL1_2(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_3(winFpSpread.Sheets[2], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL1_6(winFpSpread.Sheets[3], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning, 3);
            checkPL1_6(winFpSpread.Sheets[4], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning, 4);
            checkPL_MGT_ND43(winFpSpread.Sheets[sheetIdxPL_MGT], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

        private void checkTKChinh(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                                                           TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung,
                                                           TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                                                           TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo,
                                                           Dictionary<int, int> levelWarning)
        {
            try
            {
                // TryGetValue sets levelErr to 0 when key 0 is missing.
                int levelErr = 0;
                levelWarning.TryGetValue(0, out levelErr);
                string messQuantity = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string messAccount = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string messMover = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                string messAmount = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40"));

                int colIdxJ = odrColJ - 1;
                int colIdxL = odrColL - 1;
                int colIdxK = odrColK - 1;
                int colIdxH = odrColH - 1;
                int rowIdx18 = 17;
                int rowIdx47 = 46;
                int rowIdx48 = 47;
                int rowIdx66 = 65;
                string message18 = sView.Cells[rowIdx18, colIdxH].Text;
                double ct30 = Convert.ToDouble(sView.Cells[rowIdx47, colIdxJ].Value);
                double ct31 = Convert.ToDouble(sView.Cells[rowIdx47, colIdxL].Value);
                double ct32 = Convert.ToDouble(sView.Cells[rowIdx48, colIdxJ].Value);
                double ct33 = Convert.ToDouble(sView.Cells[rowIdx48, colIdxL].Value);
                string misMatchMess = sView.Cells[rowIdx66, colIdxK].Text;

                HTKKCMCTTinChungInfo info = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // A true result from CheckTinhTheoCQT forces level 2 no matter what levelWarning
                // held. The values read into locals above do not affect the tab color.
                if (GeneralFunctions.CheckTinhTheoCQT(info.maCQTCapCuc, info.maCQTNoiNop, sView, PeriodInfo, cell11c, cell11cMa, cell11b, cell11bMa, cell11a, cell11aMa, null, cell09, cell10, true, false))
                    levelErr = 2;

                // Tab colors follow the same rule in every check method: level 2 is pink, 1 is
                // yellow, and any other value is white.
                if (levelErr == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelErr == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL1_2(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                                                                   TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung,
                                                                   TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                                                                   Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelErr = 0;
                // Key 1 holds this sheet's starting level. The level is not written back into
                // levelWarning.
                levelWarning.TryGetValue(1, out levelErr);
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                // When sheet 1 has no info, the method returns before any coloring, so tab 1 keeps
                // its previous color.
                if (sInfo == null)
                    return;
                int indexStatic1 = 1;
                int indexStatic2 = 2;
                // These three texts come from column E, rows 22, 23 and 25, of the last sheet in
                // the workbook. The other messages come from GetMessage on this sheet.
                string mesCheckPL1_01 = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mesCheckPL1_02 = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mesCheckPL1_04 = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[24, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string messCheckPL1_01 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_45"));
                string messCheckPL1_02 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                string messCheckPL1_03 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47"));
                string messCheckPL1_04 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string messCheckPL1_05 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                string mesCheckPL1_06 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));
                string messCheckPL1_07 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49"));
                string messCheckPL1_08 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50"));
                string messCheckPL1_09 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51"));
                int[] AG7 = GeneralFunctions.ArrayCellId("AG_7");
                int[] AG9 = GeneralFunctions.ArrayCellId("AG_9");
                int colIdx_1_4 = HTKKFile.ColumnLettersToIndex("C");
                int colIdx_5 = HTKKFile.ColumnLettersToIndex("E");
                int colIdx_6 = HTKKFile.ColumnLettersToIndex("J");
                int colIdx_7 = HTKKFile.ColumnLettersToIndex("M");
                int colIdx_9 = HTKKFile.ColumnLettersToIndex("AH");
                int colIdx_11 = HTKKFile.ColumnLettersToIndex("P");
                int colIdx_12 = HTKKFile.ColumnLettersToIndex("R");
                int colIdx_13 = HTKKFile.ColumnLettersToIndex("T");
                int colIdx_14 = HTKKFile.ColumnLettersToIndex("U"); 
                int colIdx_16 = HTKKFile.ColumnLettersToIndex("X");
                int colIdx_19 = HTKKFile.ColumnLettersToIndex("AG");
                if (sInfo != null)
                {
                    for (int j = 0; j < sInfo.Tables.Count; j++)
                    {
                        HTKKCMCTableInfo TmpTableInfo = sInfo.Tables[j];

                        int templateRowIdx = TmpTableInfo.Location.DataLocationTemplateRowStart - 1;

                        string[] dataRow = new string[TmpTableInfo.RowsInfo.Cells.Count];
                        // The first header static cell gives the one-based row of the table's
                        // total line. The U cell in that row holds the total checked against 100,
                        // and the E cell in that row carries the row-count error.
                        int tbRowIdx_H_8 = TmpTableInfo.Header.StaticCells[0].CellTemplate.RowIndex;
                        HTKKFile.RemoveValidate(sView, tbRowIdx_H_8 - 1, colIdx_14 - 1, false);
                        HTKKFile.RemoveValidate(sView, tbRowIdx_H_8 - 1, colIdx_5 - 1, false);
                        {
                            int rowIndexStatic1 = TmpTableInfo.Header.StaticCells[indexStatic1].CellTemplate.RowIndex;
                            int colIndexStatic1 = TmpTableInfo.Header.StaticCells[indexStatic1].CellTemplate.ColIndex;
                            int rowIndexStatic2 = TmpTableInfo.Header.StaticCells[indexStatic2].CellTemplate.RowIndex;
                            int colIndexStatic2 = TmpTableInfo.Header.StaticCells[indexStatic2].CellTemplate.ColIndex;
                            string message1 = sView.Cells[rowIndexStatic1 - 1, colIndexStatic1 - 1].Text;
                            string message2 = sView.Cells[rowIndexStatic2 - 1, colIndexStatic2 - 1].Text;
                            // Only the mark on static cell 2 is removed before its code is
                            // checked; static cell 1 is read but never marked.
                            HTKKFile.RemoveValidate(sView, rowIndexStatic2 - 1, colIndexStatic2 - 1, false);


                            //check not blank
                            if (string.IsNullOrEmpty(message2))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowIndexStatic2 - 1, colIndexStatic2 - 1, mesCheckPL1_01, 0);
                                levelErr = 2;
                            }
                            else
                            {
                                // Code length rule: length 5 passes without further checks, length
                                // 13 or 14 must pass CheckMaSoThue, and any other length gets the
                                // length message. Example: a 10-character code is flagged for
                                // length, while a 14-character code with a bad check is flagged
                                // with message E_46's neighbor text from the last sheet.
                                if (message2.Length != 5 && message2.Length != 13 && message2.Length != 14 )
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowIndexStatic2 - 1, colIndexStatic2 - 1, mesCheckPL1_04, 0);
                                    levelErr = 2;
                                }
                                else if(message2.Length == 13 || message2.Length == 14){
                                    if (!ValidateBase.CheckMaSoThue(message2))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowIndexStatic2 - 1, colIndexStatic2 - 1, mesCheckPL1_02, 0);
                                        levelErr = 2;
                                    }
                                }
                            }
                        }
                        //check value Total Cell
                        double ndTotalTable = System.Convert.ToDouble(sView.Cells[tbRowIdx_H_8 - 1, colIdx_14 - 1].Value);
                        if (ndTotalTable != 100)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, tbRowIdx_H_8 - 1, colIdx_14 - 1, messCheckPL1_07, 0);
                            levelErr = 2;
                        }
                        // A table with zero or one data row is flagged on the total line's E cell.
                        if (TmpTableInfo.RowsValues.Count < 2)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, tbRowIdx_H_8 - 1, colIdx_5 - 1, messCheckPL1_08, 0);
                            levelErr = 2;
                        }
                        for (int ndl = 0; ndl < TmpTableInfo.RowsValues.Count; ndl++)
                        {
                            // Old marks on C, M and P are removed before the row is checked
                            // again, so a cell filled since then does not stay pink.
                            HTKKFile.RemoveValidate(sView, templateRowIdx + ndl, colIdx_1_4 - 1, false);
                            HTKKFile.RemoveValidate(sView, templateRowIdx + ndl, colIdx_7 - 1, false);
                            HTKKFile.RemoveValidate(sView, templateRowIdx + ndl, colIdx_11 - 1, false);
                            string ndGroup = sView.Cells[templateRowIdx + ndl, colIdx_19-1].Text;
                            string ndColC = sView.Cells[templateRowIdx + ndl, colIdx_1_4 - 1].Text;
                            string ndColE = sView.Cells[templateRowIdx + ndl, colIdx_5 - 1].Text;
                            string ndColJ = sView.Cells[templateRowIdx + ndl, colIdx_6 - 1].Text;
                            string ndColMa = sView.Cells[templateRowIdx + ndl, colIdx_7 - 1].Text;
                            string ndColAH = sView.Cells[templateRowIdx + ndl, colIdx_9 - 1].Text;
                            string ndColP = sView.Cells[templateRowIdx + ndl, colIdx_11 - 1].Text;
                            string ndColR = sView.Cells[templateRowIdx + ndl, colIdx_12 - 1].Text;
                            double ndColT = ConvertHelpers.ConvertToDouble(sView.Cells[templateRowIdx + ndl, colIdx_13 - 1].Value);
                            double ndColU = ConvertHelpers.ConvertToDouble(sView.Cells[templateRowIdx + ndl, colIdx_14 - 1].Value);

                            bool checkBlank = true;
                            // A row counts as used when any of columns C, E, J, M, P or R has
                            // text, or T or U is non-zero. A used row must have text in column C.
                            if (!string.IsNullOrEmpty(ndColC) || !string.IsNullOrEmpty(ndColE) || !string.IsNullOrEmpty(ndColJ) || !string.IsNullOrEmpty(ndColMa) || !string.IsNullOrEmpty(ndColP) || !string.IsNullOrEmpty(ndColR) || ndColT != 0 || ndColU != 0)
                                checkBlank = false;
                            if (!checkBlank)
                            {
                                if (string.IsNullOrEmpty(ndColC))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, templateRowIdx + ndl, colIdx_1_4 - 1, mesCheckPL1_01, 0);
                                    levelErr = 2;
                                }
                            }
                            // Rows whose AG group is "01" need both M and P filled, whether or not
                            // the row counted as used above.
                            if (ndGroup == "01")
                            {
                                if (string.IsNullOrEmpty(ndColMa))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, templateRowIdx + ndl, colIdx_7 - 1, mesCheckPL1_01, 0);
                                    levelErr = 2;
                                }
                                if (string.IsNullOrEmpty(ndColP))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, templateRowIdx + ndl, colIdx_11 - 1, mesCheckPL1_01, 0);
                                    levelErr = 2;
                                }
                            }
                            // GetRowIndexInSViewByCompare is called with the same arguments for
                            // every row. Whenever it returns more than one index, each row of the
                            // table gets the messCheckPL1_09 mark in column C as the loop passes
                            // it. This mark leaves levelErr unchanged, so by itself it does not
                            // turn the tab pink.
                            List<int> checkRowIndex1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, TmpTableInfo, colIdx_19, "01");
                            if (checkRowIndex1.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView,templateRowIdx + ndl, colIdx_1_4-1, messCheckPL1_09, 0);
                            }
                        }

                    }
                }
                if (levelErr == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (levelErr == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL1_3(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                                                                   TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung,
                                                                   TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                                                                   Dictionary<int, int> levelWarning)
        {
            try
            {
                int colIndexTable = HTKKFile.ColumnLettersToIndex("AP");
                int colIdx_4 = HTKKFile.ColumnLettersToIndex("J");
                int colIdx_5 = HTKKFile.ColumnLettersToIndex("M");
                int colIdx_9 = HTKKFile.ColumnLettersToIndex("AI");
                int levelErr = 0;
                levelWarning.TryGetValue(2, out levelErr);

                // The starting level is read before this test. A hidden sheet 2 returns without
                // marking anything and keeps its tab color.
                if (!sView.FpSpread.Sheets[2].Visible)
                    return;

                string messCheckPL1_02_01 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_45"));
                string messCheckPL1_02_02 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                string messCheckPL1_02_03 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47"));
                string messCheckPL1_02_04 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string messCheckPL1_02_05 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                string messCheckPL1_02_06 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));

                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo t = sInfo.Tables[0];
                // DataLocationTemplateRowStart stays one-based here, so every cell access
                // subtracts 1 along with adding the row offset j.
                int templateRowIdx = t.Location.DataLocationTemplateRowStart;
                string[] dataRow = new string[11];
                for (int j = 0; j < t.RowsValues.Count; j++)
                {
                    HTKKFile.RemoveValidate(sView, templateRowIdx + j - 1, colIdx_4 - 1, false);
                    string group = sView.Cells[templateRowIdx + j - 1, colIndexTable - 1].Text.Trim();
                    string col12 = sView.Cells[templateRowIdx + j - 1, colIdx_4 - 1].Text.Trim();

                    // The group comes from column AP. In group "01", a non-empty J must pass
                    // CheckMaSoThue and may not repeat within the first table. In group "02", a
                    // non-empty J must pass CheckMaSoThue5So. Other groups get no J checks, and an
                    // empty J passes both format tests.
                    if (group == "01")
                    {
                        if (!string.IsNullOrEmpty(col12) && !ValidateBase.CheckMaSoThue(col12))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, templateRowIdx + j - 1, colIdx_4 - 1, messCheckPL1_02_04, 0);
                            levelErr = 2;
                        }
                        // This counts the rows of Tables[0] that GetRowIndexInSViewByCompare
                        // matches on this row's J value. A count above 1 flags this row, and any
                        // other matching row is flagged when the loop reaches it.
                        List<int> checkRowIndex1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, ToKhaiInfo.SheetInfos[2].Tables[0], colIdx_4, col12);
                        if (checkRowIndex1.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, templateRowIdx + j - 1, colIdx_4 - 1, messCheckPL1_02_05, 0);
                            levelErr = 2;
                        }
                    }
                    if (group == "02")
                    {
                        if (!string.IsNullOrEmpty(col12) && !ValidateBase.CheckMaSoThue5So(col12))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, templateRowIdx + j - 1, colIdx_4 - 1, messCheckPL1_02_06, 0);
                            levelErr = 2;
                        }
                    }
                    // Column AI values may not repeat across the table. A repeat marks column M of
                    // the current row with the E_47 message and raises the level to 2.
                    string message_9 = sView.Cells[templateRowIdx + j - 1, colIdx_9 - 1].Text.Trim();
                    string message_9_1 = message_9 + "00";
                    List<int> checkRowIndex2 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, ToKhaiInfo.SheetInfos[2].Tables[0], colIdx_9, message_9);
                    if (checkRowIndex2.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, templateRowIdx + j - 1, colIdx_5 - 1, messCheckPL1_02_03, 0);
                        levelErr = 2;
                    }
                }
                if (levelErr == 2)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (levelErr == 1)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL1_6(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                                                                   TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung,
                                                                   TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                                                                   Dictionary<int, int> levelWarning, int sheetIdx)
        {
            try
            {
                int[] Cell_F_13 = GeneralFunctions.ArrayCellId("F_13");
                int colIdx_5 = HTKKFile.ColumnLettersToIndex("E");
                int colIdx_5a5 = HTKKFile.ColumnLettersToIndex("F");
                int colIdx_7 = HTKKFile.ColumnLettersToIndex("R");
                int levelErr = 0;
                // The key is sheetIdx, so sheets 3 and 4 each use their own levelWarning entry and
                // color their own tab.
                levelWarning.TryGetValue(sheetIdx, out levelErr);

                if (!sView.FpSpread.Sheets[sheetIdx].Visible)
                    return;

                string messCheckPL1_02_01 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_45"));
                string messCheckPL1_02_02 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                string messCheckPL1_02_03 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_78"));
                string messCheckPL1_02_04 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string messCheckPL1_02_05 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                string messCheckPL1_02_06 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));
                string messCheckPL1_02_07 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_53"));

                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIdx];
                TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo t = sInfo.Tables[0];
                int templateRowIdx = t.Location.DataLocationTemplateRowStart;
                HTKKCMCTTinChungInfo info = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                for (int j = 0; j < t.RowsValues.Count; j++)
                {
                    HTKKFile.RemoveValidate(sView, templateRowIdx + j - 1, colIdx_5 - 1, false);
                    HTKKFile.RemoveValidate(sView, templateRowIdx + j - 1, colIdx_5a5 - 1, false);
                    // The reference code is F13 on this sheet. It is read again on every row but
                    // is the same cell each time.
                    string group = sView.Cells[Cell_F_13[1], Cell_F_13[0]].Text.Trim();
                    string message_5 = sView.Cells[templateRowIdx + j - 1, colIdx_5 - 1].Text.Trim();

                    // Column E codes are checked by length: exactly 5 characters must pass
                    // CheckMaSoThue5So, and any other non-empty length must pass CheckMaSoThue. An
                    // empty code skips both tests. Example: "12345" goes only to the 5-character
                    // test, and a 10-character code only to the full test.
                    if(!string.IsNullOrEmpty(message_5) && message_5.Length != 5  && !ValidateBase.CheckMaSoThue(message_5))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, templateRowIdx + j - 1, colIdx_5 - 1, messCheckPL1_02_04, 0);
                        levelErr = 2;
                    }
                   
                    if (!string.IsNullOrEmpty(message_5) && message_5.Length == 5 && !ValidateBase.CheckMaSoThue5So(message_5))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, templateRowIdx + j - 1, colIdx_5 - 1, messCheckPL1_02_06, 0);
                        levelErr = 2;
                    }

                    // The first 10 characters of a row's code must equal the first 10 of F13.
                    // Codes shorter than 10 characters, such as a 5-character code, are not compared.
                    if (!string.IsNullOrEmpty(message_5) && message_5.Length >= 10 && group.Length >= 10 && message_5.Substring(0, 10) != group.Substring(0, 10))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, templateRowIdx + j - 1, colIdx_5 - 1, messCheckPL1_02_07, 0);
                        levelErr = 2;
                    }

                    // A code that appears on more than one row of the first table flags this row.
                    // An empty code is also passed to the comparison.
                    List<int> checkRowIndex1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, ToKhaiInfo.SheetInfos[sheetIdx].Tables[0], colIdx_5, message_5);
                    if (checkRowIndex1.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, templateRowIdx + j - 1, colIdx_5 - 1, messCheckPL1_02_05, 0);
                        levelErr = 2;
                    }
                    string message_7 = sView.Cells[templateRowIdx + j - 1, colIdx_7 - 1].Text.Trim();
                    string message_7_1 = message_7 + "00";
                }
                if (levelErr == 2)
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = Color.Pink;
                else if (levelErr == 1)
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        private void checkPL_MGT_ND43(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                                                                   TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung,
                                                                   TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                                                                   Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelErr = 0;
                levelWarning.TryGetValue(sheetIdxPL_MGT, out levelErr);
                if (!sView.FpSpread.Sheets[sheetIdxPL_MGT].Visible)
                    return;

                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo t = sInfo.Tables[0];
                // The one-based template start minus 1 gives the zero-based first data row, so the
                // loop adds idx_row without any further adjustment.
                int templateRowIdx = t.Location.DataLocationTemplateRowStart - 1;
                string[] dataRow = new string[7];

                double col_5 = 0;
                double col_10 = 0;

                for (int idx_row = 0; idx_row < t.RowsValues.Count; idx_row++)
                {
                    // Slots 0 to 4 and 6 of dataRow are filled from columns C, D, E, F, G and I.
                    // Slot 5 is left unset.
                    dataRow[0] = sView.Cells[templateRowIdx + idx_row, odrColC - 1].Text;
                    dataRow[1] = Convert.ToString(sView.Cells[templateRowIdx + idx_row, odrColD - 1].Value);
                    dataRow[2] = sView.Cells[templateRowIdx + idx_row, odrColE - 1].Text;
                    dataRow[3] = Convert.ToString(sView.Cells[templateRowIdx + idx_row, odrColF - 1].Value);
                    dataRow[4] = Convert.ToString(sView.Cells[templateRowIdx + idx_row, odrColG - 1].Value);
                    dataRow[6] = sView.Cells[templateRowIdx + idx_row, odrColI - 1].Text;

                    HTKKFile.RemoveValidate(sView, templateRowIdx + idx_row, odrColC - 1, false);
                    HTKKFile.RemoveValidate(sView, templateRowIdx + idx_row, odrColD - 1, false);
                    HTKKFile.RemoveValidate(sView, templateRowIdx + idx_row, odrColE - 1, false);
                   
                    // Column G amounts are summed according to the exact text in column I. Rows
                    // with "5" add to col_5, rows with "10" add to col_10, and any other text,
                    // such as " 5" or "5.0", adds to neither.
                    if(dataRow[6] == "5")
                    {
                        col_5 += ConvertHelpers.ConvertToDouble(dataRow[4]);
                    }

                    if (dataRow[6] == "10")
                    {
                        col_10 += ConvertHelpers.ConvertToDouble(dataRow[4]);
                    }

                    // Column C and column E need text, and column D needs a non-zero number. Each
                    // failure uses the E_32 message and raises the level to 2.
                    if (string.IsNullOrEmpty(dataRow[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, templateRowIdx + idx_row, odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")), 0);
                        levelErr = 2;
                    }

                    if (ConvertHelpers.ConvertToDouble(dataRow[1]) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, templateRowIdx + idx_row, odrColD - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")), 0);
                        levelErr = 2;
                    }

                    if (string.IsNullOrEmpty(dataRow[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, templateRowIdx + idx_row, odrColE - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")), 0);
                        levelErr = 2;
                    }
                }

                // These four values are read from the main sheet at L47, L48, J47 and J48.
                double ctTongThue01KhaiThem = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_47")[1], GeneralFunctions.ArrayCellId("L_47")[0]].Value);
                double ctTongThue0110 = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_48")[1], GeneralFunctions.ArrayCellId("L_48")[0]].Value);
                double ctDoanhThuHHDV = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("J_47")[1], GeneralFunctions.ArrayCellId("J_47")[0]].Value);
                double ctDoanhThuGTGT = ConvertHelpers.ConvertToDouble(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("J_48")[1], GeneralFunctions.ArrayCellId("J_48")[0]].Value);


                // L47 must equal J47 × 0.05 minus col_5, compared exactly as doubles. Example: J47
                // = 1,000,000 and rows with I = "5" whose G values sum to 20,000 give 50,000 −
                // 20,000 = 30,000. An L47 of 30,000 clears its mark; any other value turns it
                // yellow with the E_33 message, unless it is already pink. This warning does not
                // change levelErr.
                if(ctTongThue01KhaiThem == (ctDoanhThuHHDV * 0.05 - col_5))
                {
                    HTKKFile.RemoveValidate(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_47")[1], GeneralFunctions.ArrayCellId("L_47")[0], false);
                } else
                {
                    if(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_47")[1], GeneralFunctions.ArrayCellId("L_47")[0]].BackColor != Color.Pink)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView.FpSpread.Sheets[0], GeneralFunctions.ArrayCellId("L_47")[1], GeneralFunctions.ArrayCellId("L_47")[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33")));
                    }
                }

                if (levelErr == 2)
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = Color.Pink;
                else if (levelErr == 1)
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refuses to add an appendix while I36 is checked, showing message 01GTGT0009 and
        /// returning false. The cell value is unboxed by a direct cast, so a value that is not a
        /// bool, including null, throws. That exception is logged and rethrown to the caller.
        /// </summary>
        public bool CanAddAppendix1(FarPoint.Win.Spread.FpSpread winFpSpread, FarPoint.Win.Spread.SheetView sView)
        {
            try
            {

                bool ct21 = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (ct21)
                {
                    frmMessage frm = new frmMessage("01GTGT0009", "", "3", "Cảnh báo");
                    frm.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public bool CanAddAppendix2(FarPoint.Win.Spread.FpSpread winFpSpread, FarPoint.Win.Spread.SheetView sView)
        {
            try
            {
                bool ct21 = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (ct21)
                {
                    frmMessage frm = new frmMessage("01GTGT0009", "", "3", "Cảnh báo");
                    frm.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same I36 rule as the other CanAddAppendix methods but shows message
        /// 01GTGT0010.
        /// </summary>
        public bool CanAddAppendix3(FarPoint.Win.Spread.FpSpread winFpSpread, FarPoint.Win.Spread.SheetView sView)
        {
            try
            {
                bool ct21 = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (ct21)
                {
                    frmMessage frm = new frmMessage("01GTGT0010", "", "3", "Cảnh báo");
                    frm.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public bool CanAddAppendix4(FarPoint.Win.Spread.FpSpread winFpSpread, FarPoint.Win.Spread.SheetView sView)
        {
            try
            {
                bool ct21 = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (ct21)
                {
                    frmMessage frm = new frmMessage("01GTGT0009", "", "3", "Cảnh báo");
                    frm.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Refresh_1(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_1(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Empties both sheet-2 lists named Pl01_2 before rebuilding the flags, so no snapshot
        /// taken before the refresh remains.
        /// </summary>
        public void Refresh_2(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl01_2.Clear();
                _listKeyAndRowTo_Pl01_2.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_2(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl01_2.Clear();
                _listKeyAndRowTo_Pl01_2.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same as Refresh_2, but for the two CSSX lists that belong to sheet 3.
        /// </summary>
        public void Refresh_3(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6CSSX.Clear();
                _listKeyAndRowTo_Pl_01_6CSSX.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_3(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6CSSX.Clear();
                _listKeyAndRowTo_Pl_01_6CSSX.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same as Refresh_2, but for the two DVVT lists that belong to sheet 4.
        /// </summary>
        public void Refresh_4(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6DVVT.Clear();
                _listKeyAndRowTo_Pl_01_6DVVT.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_4(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                _listRowAndKeyOld_Pl_01_6DVVT.Clear();
                _listKeyAndRowTo_Pl_01_6DVVT.Clear();
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The flags are rebuilt first and L48 is chosen afterwards. If SheetInfos[5] is null by
        /// then, T9 becomes 0 and TinhCt33TrenToKhai moves on to U9, V9 or the Q48 fallback.
        /// </summary>
        public void ClearData_5(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the same two steps as ClearData_5 after a refresh: the flags first, then the choice
        /// of L48.
        /// </summary>
        public void Refresh_5(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles sheet 6 the same way. A null SheetInfos[6] clears U9, so L48 can then only come
        /// from P48 (when T9 is set) or from R48 or Q48.
        /// </summary>
        public void ClearData_6(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_6(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_7(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Nhấn nút [Làm mới] refresh
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void Refresh_7(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Sự kiện nhấn nút command
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="DicSheet"></param>
        /// <param name="Obj"></param>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread,
                                            TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                                            TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung,
                                            TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                                            Dictionary<string, int> DicSheet,
                                            out bool Obj)
        {
            // Obj starts false and becomes true only when the active cell is I36 and the user
            // answers Yes in XuLyCheckboxCt21. ActiveColumnIndex and ActiveRowIndex are
            // zero-based, which matches the pair in CellId_ct21.
            Obj = false;
            try
            {
                int columnIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;

                if (columnIndex == CellId_ct21[0] & rowIndex == CellId_ct21[1])

                {
                    Obj = XuLyCheckboxCt21(winFpSpread, false, ToKhaiInfo, TTinChung.mst, DicSheet);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_5(FarPoint.Win.Spread.FpSpread winFpSpread,
                                    TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                                    TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung,
                                    TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Row 0, column 2 is cell C1, which AutoBindData_5 turns into a button.
                if (idxRow == 0 && idxCol == 2)
                {
                    // Each sheet's button opens its own sample file through ShowBangKe, which
                    // handles file errors itself.
                    ShowBangKe("Bang_Ke_01_ND15_GTGT_TT80.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_6(FarPoint.Win.Spread.FpSpread winFpSpread,
                                    TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                                    TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung,
                                    TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Uses the same row 0, column 2 test as ButtonClick_5 but opens a different
                // template.
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_23_24_GTGT_TT80.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_7(FarPoint.Win.Spread.FpSpread winFpSpread,
                                    TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                                    TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung,
                                    TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_NQ142_GTGT_TT80.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template is copied from INTERFACE_TEMPLATES\excel into the temp folder,
                // overwriting any earlier copy, and the copy is opened with Process.Start, which
                // passes the path to the shell's associated program. The template itself is never
                // opened. A missing template, a temp copy still open elsewhere, or a missing file
                // association is logged and shown as message 0433 instead of propagating.
                string sPath = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, sPath, true);
                Process.Start(sPath);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }

        // <summary>
        // Sự kiện thay đổi giá trị ô nhập liệu
        // </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread,
                                            TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                                            TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung,
                                            TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                                            long iRow,
                                            long iCol)
        {
            try
            {
                // Cell_L_33 holds the position of P47. Edits to J47 copy P47's value into L47
                // further down.
                int[] Cell_L_33 = GeneralFunctions.ArrayCellId("P_47");
                // XuLyChiTieu40 runs on every change, whatever sheet is active, so L61 is locked
                // as soon as L59 becomes non-zero.
                XuLyChiTieu40(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], false);
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // iRow and iCol are one-based, which is why 1 is subtracted before comparing
                    // them with ArrayCellId's zero-based pair. Clearing L37 writes 0 back into it.
                    if (iRow - 1 == CellId_ct22[1] & iCol - 1 == CellId_ct22[0])
                    {
                        if (winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Text == "")
                            winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Value = 0;
                    }

                    //[31]
                    if (iRow == CellId_ct30[1] + 1 && iCol == CellId_ct30[0] + 1)
                        winFpSpread.Sheets[0].Cells[CellId_ct31[1], CellId_ct31[0]].Value = winFpSpread.Sheets[0].Cells[Cell_L_33[1], Cell_L_33[0]].Value;
                    // TongTheoTungTinhPL_01_2 regroups sheet idx01_3_GTGT on every main-sheet
                    // edit, not only after J47 changes. After that, an edit to J48 reselects L48
                    // through TinhCt33TrenToKhai.
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);

                    //[33]
                    if (iRow == CellId_ct32[1] + 1 && iCol == CellId_ct32[0] + 1)
                        TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idx01_2_GTGT];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[idx01_2_GTGT];

                // colIdxD holds the one-based number of column C, so every iCol == colIdxD test
                // below reacts to edits in column C.
                int colIdxD = HTKKFile.ColumnLettersToIndex("C");
                int colIdxE = HTKKFile.ColumnLettersToIndex("E");
                int colIdxJ = HTKKFile.ColumnLettersToIndex("J");
                int colIdxM = HTKKFile.ColumnLettersToIndex("M");
                int colIdxAH = HTKKFile.ColumnLettersToIndex("AH");
                int colIdxP = HTKKFile.ColumnLettersToIndex("P");
                int colIdxR = HTKKFile.ColumnLettersToIndex("R");
                int colIdxAJ = HTKKFile.ColumnLettersToIndex("AJ");
                int colIdxS = HTKKFile.ColumnLettersToIndex("S");
                int colIdxAK = HTKKFile.ColumnLettersToIndex("AK");
                int colIdxT = HTKKFile.ColumnLettersToIndex("T");
                int colIdxU = HTKKFile.ColumnLettersToIndex("U");
                int colIdxX = HTKKFile.ColumnLettersToIndex("X");
                int colIdxAG = HTKKFile.ColumnLettersToIndex("AG");
                int colIdxAO = HTKKFile.ColumnLettersToIndex("AO");
                int colIdxAP = HTKKFile.ColumnLettersToIndex("AP");
                int colIdxAM = HTKKFile.ColumnLettersToIndex("AM");
                int colIdxAN = HTKKFile.ColumnLettersToIndex("AN");

                int[] AG7 = GeneralFunctions.ArrayCellId("AG_7");
                int[] AG9 = GeneralFunctions.ArrayCellId("AG_9");

                // This is the message for a repeated group-"01" row, read from column E, row 51,
                // of the last sheet.
                string message_NotRepeat = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[50, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // Edits to column C or column T rerun SetLaiDongCon for the T/AO pair. Edits to
                // column C or column J rerun it for J/AP.
                if (iCol == colIdxD || iCol == colIdxT)
                {
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, -1, -1, colIdxT, colIdxAO, 0);
                }
                if (iCol == colIdxD || iCol == colIdxJ)
                {
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, -1, -1, colIdxJ, colIdxAP, 0);
                }
                // Editing T or U writes the column U total of table "01_2_GTGT" into zero-based
                // row templateRowIdx − 2, the row just above the first data row. Example: a table
                // starting at sheet row 12 writes its U sum to U11.
                if (iCol == colIdxT || iCol == colIdxU)
                {
                    foreach (HTKKCMCTableInfo t in sInfo.Tables)
                    {
                        if (t.TableName == "01_2_GTGT")
                        {
                            int tbRowIdx_Index = t.Header.StaticCells[0].CellTemplate.RowIndex;
                            int templateRowIdx = t.Location.DataLocationTemplateRowStart;
                            double col6Sum = GeneralFunctions.CalculateColSumTable(sView, t, colIdxU);
                            sView.Cells[templateRowIdx - 2, colIdxU - 1].Value = col6Sum;
                        }

                    }
                }
                // A column M edit passes that row's column AH text to ThayDoiCQTTheoTinhDynamic,
                // together with the column pairs R/AJ and S/AK.
                if (iCol == colIdxM)
                {
                    string groupCQT = sView.Cells[(int)iRow - 1, colIdxAH - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, groupCQT, (int)iRow, colIdxR, colIdxAJ, colIdxS, colIdxAK, false);
                }

                // templateRowIdx2 holds a table index, as its use with sInfo.Tables shows. The
                // duplicate count is computed only when that index is not negative.
                int templateRowIdx2 = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                List<int> checkRowIndex1 = new List<int>();
                if (templateRowIdx2 >= 0)
                    checkRowIndex1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sInfo.Tables[templateRowIdx2], colIdxAG, "01");

                // Only column C edits mark the edited row pink when more than one row in its table
                // has AG "01". No level is recorded at this point.
                if (iCol == colIdxD)
                {
                    if (checkRowIndex1.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, colIdxD - 1, message_NotRepeat, 0);
                    }
                }
                // The ct13 and ct14 totals depend on columns T and X, so they are recomputed after
                // edits to T or U.
                if (iCol == colIdxT || iCol == colIdxU)
                    TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        public void CellChange_2(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[idx01_3_GTGT];
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idx01_3_GTGT];

                int colIdxD = HTKKFile.ColumnLettersToIndex("C");
                int colIdxJ = HTKKFile.ColumnLettersToIndex("J");
                int colIdxAQ = HTKKFile.ColumnLettersToIndex("AQ");
                int colIdxM = HTKKFile.ColumnLettersToIndex("M");
                int colIdxAI = HTKKFile.ColumnLettersToIndex("AI");
                int colIdxR = HTKKFile.ColumnLettersToIndex("R");
                int colIdxAK = HTKKFile.ColumnLettersToIndex("AK");
                int colIdxT = HTKKFile.ColumnLettersToIndex("T");
                int colIdxAL = HTKKFile.ColumnLettersToIndex("AL");

                // J_16's zero-based row is 15, so the test below matches an edit on one-based row
                // 16.
                int[] J_16 = GeneralFunctions.ArrayCellId("J_16");

                if (iCol == colIdxD || iCol == colIdxJ)
                {
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, -1, -1, colIdxJ, colIdxAQ, 0);
                }
                if (iCol == colIdxM)
                {
                    string tmp = sView.Cells[(int)iRow - 1, colIdxAI - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, tmp, (int)iRow, colIdxR, colIdxAK, colIdxT, colIdxAL, false);
                }
                // An edit on row 16 rebuilds the whole grouping. Other edits pass their column, so
                // only an M edit copies data and only a U edit recalculates; every call still
                // reindexes the second table.
                if (iRow == J_16[1] + 1)
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);
                else
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, (int)iCol);

                // After a column C edit, checkLockUnLockCells refreshes the locked state across
                // the workbook.
                if (iCol == colIdxD)
                {
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_3(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[idx01_6_CSSX_GTGT];

                int[] O_15 = GeneralFunctions.ArrayCellId("O_15");
                int[] O_16 = GeneralFunctions.ArrayCellId("O_16");
                int colIdxF = HTKKFile.ColumnLettersToIndex("F");
                int colIdxR = HTKKFile.ColumnLettersToIndex("R");
                int colIdxH = HTKKFile.ColumnLettersToIndex("H");
                int colIdxT = HTKKFile.ColumnLettersToIndex("T");
                int colIdxI = HTKKFile.ColumnLettersToIndex("I");
                int colIdxU = HTKKFile.ColumnLettersToIndex("U");
                int colIdxN = HTKKFile.ColumnLettersToIndex("N");
                int colIdxP = HTKKFile.ColumnLettersToIndex("P");
                int colIdxZ = HTKKFile.ColumnLettersToIndex("Z");
                int colIdxAA = HTKKFile.ColumnLettersToIndex("AA");
                int colIdxD = HTKKFile.ColumnLettersToIndex("D");
                int colIdxQ = HTKKFile.ColumnLettersToIndex("R");

                if (iCol == colIdxF)
                {
                    string tmpF = sView.Cells[(int)iRow - 1, colIdxR - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, tmpF, (int)iRow, colIdxH, colIdxT, colIdxI, colIdxU, false);
                }

                // Rows 15 and 16 (O_15 and O_16) trigger a full rebuild. Other rows pass their
                // column, so only edits to F, K or L change data.
                if (iRow == O_15[1] + 1 || iRow == O_16[1] + 1)
                    TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);
                else
                {
                    TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, (int)iCol);
                }
                // Columns N and P and the reindex of the second table are refreshed after every
                // edit on this sheet, whatever column changed.
                TinhCot_17_21_Pl_01_6CSSX(sView, sInfo);

                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sự kiện thay đổi giá trị ô nhập liệu của phú lục 01-6/GTGT - Dịch vụ, vận tải
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_4(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[idx01_6_VT_GTGT];

                int[] N_15 = GeneralFunctions.ArrayCellId("N_15");

                int colIdxF = HTKKFile.ColumnLettersToIndex("F");
                int colIdxQ = HTKKFile.ColumnLettersToIndex("Q");
                int colIdxH = HTKKFile.ColumnLettersToIndex("H");
                int colIdxS = HTKKFile.ColumnLettersToIndex("S");
                int colIdxI = HTKKFile.ColumnLettersToIndex("I");
                int colIdxT = HTKKFile.ColumnLettersToIndex("T");
                int colIdxN = HTKKFile.ColumnLettersToIndex("N");
                int colIdxP = HTKKFile.ColumnLettersToIndex("P");
                int colIdxD = HTKKFile.ColumnLettersToIndex("D");
                int colIdxNP = HTKKFile.ColumnLettersToIndex("Q");

                if (iCol == colIdxF)
                {
                    string tmpF = sView.Cells[(int)iRow - 1, colIdxQ - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, tmpF, (int)iRow, colIdxH, colIdxS, colIdxI, colIdxT, false);
                }

                // Row 15 (N_15) triggers a full rebuild. Other rows pass their column, so only
                // edits to F or L change data.
                if (iRow == N_15[1] + 1)
                    TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);
                else
                {
                    TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, (int)iCol);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Any edit passed to this handler reselects L48 on the main sheet.
        /// </summary>
        public void CellChange_5(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_6(FarPoint.Win.Spread.FpSpread winFpSpread,
                                            TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                                            TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung,
                                            TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                                            long iRow,
                                            long iCol)
        {
            try
            {
                int colIdxD = HTKKFile.ColumnLettersToIndex("D");
                // Only column D edits refresh J48 from sheets 6 and 7 and then reselect L48.
                if (iCol == colIdxD)
                {
                    TinhLaiChiTieu32_TK(winFpSpread, ToKhaiInfo);
                    TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_7(FarPoint.Win.Spread.FpSpread winFpSpread,
                                            TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
                                            TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung,
                                            TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo,
                                            long iRow,
                                            long iCol)
        {
            try
            {
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[7];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[7];
                int colIdxD = HTKKFile.ColumnLettersToIndex("D");
                if (iCol == colIdxD)
                {
                    if (sInfo != null)
                    {
                        // The row range runs from DataLocationTemplateRowStart to the start plus
                        // RowsValues.Count inclusive, in one-based rows. For example, a start of
                        // 12 with 3 rows accepts rows 12 to 15. Column F of the accepted row gets
                        // ROUND(Dn*8/100,0): D = 1,234,567 gives 98,765.36, which rounds to
                        // 98,765.
                        if (iRow >= sInfo.Tables[0].Location.DataLocationTemplateRowStart && iRow <= sInfo.Tables[0].Location.DataLocationTemplateRowStart + sInfo.Tables[0].RowsValues.Count)
                        {
                            sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("F") - 1].Formula = "ROUND(D" + iRow + "*8/100,0)";
                        }
                    }

                    // J48 is refreshed from sheet 6 and then sheet 7, so sheet 7's J9 wins when
                    // both exist. L48 is reselected afterwards.
                    TinhLaiChiTieu32_TK(winFpSpread, ToKhaiInfo);
                    TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Always does a full rebuild of sheet 4, iCol -1.
        /// </summary>
        public void UpdateFormula_4(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        private bool XuLyCheckboxCt21(FarPoint.Win.Spread.FpSpread winFpSpread, bool isBindData, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, string mstNNT, Dictionary<string, int> DicSheet)
        {
            try
            {
                int colIndex21 = HTKKFile.ColumnLettersToIndex("I") - 1;
                // ConvertHelpers.ConvertToBool reads I36. How it treats null or text values is
                // decided inside that helper.
                bool checkBox21 = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value);
                // The cells to lock and zero are listed as "###"-separated ArrayCellId names:
                // twelve cells in rows 40 to 49 of columns J and L.
                string cellsWhenCheckCt21 = "J_40###L_40###J_41###L_41###L_42###J_44###J_46###J_47###L_47###J_48###L_48###J_49";
                string[] arCellsWhenCheckCt21 = cellsWhenCheckCt21.Split(new string[] { "###" }, StringSplitOptions.None);
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                // Sheet protection is turned on so that the Locked flags set below take effect.
                winFpSpread.Sheets[0].Protect = true;
                DialogResult dr = DialogResult.Yes;
                if (bool.Parse(checkBox21.ToString()))
                {
                    dr = DialogResult.Yes;
                    // Bind mode skips the question, so a saved form reopened with I36 checked is
                    // locked again without asking. Interactive mode asks Yes/No.
                    if (!isBindData)
                        dr = MessageBox.Show("NNT chỉ được kê khai các chỉ tiêu: [22], [37], [38], [39a], [40b], [42]. Các chỉ tiêu còn lại khóa không cho kê khai. Bạn có tiếp tục thực hiện không?", "Thong bao", MessageBoxButtons.YesNo);
                    if (dr == DialogResult.Yes)
                    {
                        for (int j = 0; j < arCellsWhenCheckCt21.Length; j++)
                        {
                            int[] cell = GeneralFunctions.ArrayCellId(arCellsWhenCheckCt21[j]);
                            sView.Cells[cell[1], cell[0]].Locked = true;
                            // Writing 0 discards whatever was entered in each locked cell.
                            sView.Cells[cell[1], cell[0]].Value = 0;
                        }
                        // Only an interactive Yes returns true. Bind mode falls through to the
                        // final false.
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
                    // Unchecking I36 unlocks the cells but leaves the zeros written earlier.
                    for (int j = 0; j < arCellsWhenCheckCt21.Length; j++)
                    {
                        int[] cell = GeneralFunctions.ArrayCellId(arCellsWhenCheckCt21[j]);
                        sView.Cells[cell[1], cell[0]].Locked = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            return false;
        }

        private void XuLyChiTieu40(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfoTK, bool isBindData)
        {
            try
            {
                // Rows 58 and 60 are zero-based, so the cells involved are L59 and L61. A non-zero
                // L59 forces L61 to 0 and locks it. A zero or empty L59 unlocks L61 and leaves its
                // value unchanged. Example: L59 = 2,000 makes L61 equal 0 and read-only.
                double val1 = 0;
                int rowIdx = 58;
                int rowIdx2 = 60;
                int colIdx = HTKKFile.ColumnLettersToIndex("L") - 1;
                val1 = ConvertHelpers.ConvertToDouble(sView.Cells[rowIdx, colIdx].Value);
                if (val1 != 0)
                {
                    sView.Cells[rowIdx2, colIdx].Value = 0;
                    sView.Cells[rowIdx2, colIdx].Locked = true;
                }
                else
                    sView.Cells[rowIdx2, colIdx].Locked = false;

            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lấy chỉ tiêu [43] kỳ trước chuyển sang
        /// </summary>
        /// <param name="periodInfo"></param>
        /// <param name="toKhaiInfo"></param>
        /// <param name="headerInfo"></param>
        /// <returns></returns>
        private double? GetPreperiod_CT43Value(TAX.HTKK.Utilities.Entity.HTKKPeriodInfo periodInfo, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo toKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKHeaderInfo headerInfo)
        {
            try
            {
                double? resultVal = null;
                // GetPreperiodFileName_ThangQuy supplies candidate name fragments. The folder
                // searched is DATAFILES plus headerInfo.mst.
                var fileName = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                string prePathConfig = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo prePathConfigInfo = new DirectoryInfo(prePathConfig);

                // isB is true only when LoaiToKhai is "C". For any other type the method returns
                // null without reading the disk.
                bool isB = periodInfo.LoaiToKhai.Equals("C");

                if (prePathConfigInfo.Exists && isB && fileName.Count > 0)
                {
                    FileInfo[] gtgt01s = prePathConfigInfo.GetFiles();
                    if (gtgt01s.Length > 0)
                    {
                        bool isFindFile = false;
                        // Fragments are tried in list order and files in GetFiles order. Contains
                        // is a case-sensitive substring test, so a fragment found inside a longer
                        // name also matches. The first matching file ends both loops, even when
                        // its value turns out empty.
                        foreach (string item in fileName)
                        {
                            foreach (FileInfo file in gtgt01s)
                            {
                                if (file.Name.Contains(item))
                                {
                                    // GetValueInXml reads cell L_62 from that earlier file.
                                    string prePeriodVal = GeneralFunctions.GetValueInXml(prePathConfig + "\\" + file.Name, "L_62");
                                    // An empty value leaves the result null, which the caller
                                    // writes as 0. A non-numeric string throws, and the exception
                                    // is rethrown to AutoBindData_0, which logs it.
                                    if (!string.IsNullOrEmpty(prePeriodVal))
                                    {
                                        resultVal = Convert.ToDouble(prePeriodVal);
                                    }
                                    isFindFile = true;
                                    break;
                                }
                            }

                            if (isFindFile)
                            {
                                break;
                            }
                        }

                    }
                }

                return resultVal;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        public int GetDefaultYear()
        {
            // The year comes from the local clock at the moment of the call.
            return DateTime.Now.Year;
        }

        //Get Tên NNKD
        private string getTenNNKD(string maNNKD)
        {
            // Reads Catalogue_DM_NNKD.xml and splits each Item's Value on "###". Only entries with
            // at least three parts whose part 0 is "01_GTGT_TT80" are considered, and the first
            // one whose part 1 equals maNNKD supplies part 2. Example: "01_GTGT_TT80###X###Y"
            // returns "Y" for code "X". No match gives an empty string.
            string tenNNKD = "";
            XmlDataDocument xDoc = new XmlDataDocument();
            xDoc.XmlResolver = null;
            System.IO.FileStream fileIniStd = new System.IO.FileStream(HTKKConfig.INTERFACE_INI + "\\Catalogue_DM_NNKD.xml", FileMode.Open, FileAccess.Read);
            xDoc.Load(fileIniStd);
            XmlNodeList nodes = xDoc.GetElementsByTagName("Item");
            Dictionary<string, string> dicItemsOutput = new Dictionary<string, string>();
            foreach (XmlNode node in nodes)
            {
                string ddlValue = node.Attributes["Value"].Value;
                string[] ss = System.Text.RegularExpressions.Regex.Split(ddlValue, "###");
                if (ss.Length < 3)
                    continue;
                if (maNNKD == ss[1] && ss[0] == "01_GTGT_TT80")
                {
                    tenNNKD = ss[2];
                    break;
                }
            }
            return tenNNKD;
        }

        /// <summary>
        /// Recomputes the ct13 and ct14 totals of sheet 1. It returns true even after an error has
        /// been logged.
        /// </summary>
        public bool UpdateFormula_1(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        /// <summary>
        /// Does a full rebuild of sheet idx01_3_GTGT and returns true whatever happens.
        /// </summary>
        public bool UpdateFormula_2(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        /// <summary>
        /// Runs the same three steps FinishImportXML applies to sheet 3: full rebuild, then columns
        /// N and P, then the reindex of the second table.
        /// </summary>
        public bool UpdateFormula_3(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[idx01_6_CSSX_GTGT];

                TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);
                TinhCot_17_21_Pl_01_6CSSX(sView, sInfo);

                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        /// <summary>
        /// Sự kiện khi lưu tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public bool UpdateFormula_6(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // J48 is refreshed from sheets 6 and 7 before L48 is reselected from P48, Q48 or
                // R48.
                TinhLaiChiTieu32_TK(winFpSpread, ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        public void TinhTongTheoTinhPl01_3(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[idx01_6_CSSX_GTGT];

                if (sInfo == null || sView == null)
                    return;

                int colIdxF = HTKKFile.ColumnLettersToIndex("F");
                int colIdxR = HTKKFile.ColumnLettersToIndex("R");
                int colIdxK = HTKKFile.ColumnLettersToIndex("K");
                int colIdxL = HTKKFile.ColumnLettersToIndex("L");
                int colIdxN = HTKKFile.ColumnLettersToIndex("N");
                int colIdxP = HTKKFile.ColumnLettersToIndex("P");
                int colIdxZ = HTKKFile.ColumnLettersToIndex("Z");
                int colIdxAA = HTKKFile.ColumnLettersToIndex("AA");

                int colIdxD = HTKKFile.ColumnLettersToIndex("D");
                int colIdxQ = HTKKFile.ColumnLettersToIndex("R");
                // Column map passed to CopyTableToTable2: F to D, R to R (colIdxQ also holds
                // column R), Z to Z and AA to AA. Dictionary.Add throws on a repeated key and the
                // catch only logs it, so the keys must stay distinct.
                Dictionary<int, int> dicColPLIndex = new Dictionary<int, int>();
                dicColPLIndex.Add(colIdxF, colIdxD);
                dicColPLIndex.Add(colIdxR, colIdxQ);
                dicColPLIndex.Add(colIdxZ, colIdxZ);
                dicColPLIndex.Add(colIdxAA, colIdxAA);

                // A negative iCol, or an edit in column F, rebuilds from the first table.
                if (iCol < 0 || iCol == colIdxF)
                {
                    Dictionary<string, int> dicUpdate = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1, dicColPLIndex, true, ref dicUpdate, true);
                }
                // Edits to K or L recalculate between tables "01_6_GTGT_1" and "01_6_GTGT_2", with
                // Z and AA in the clear list. Edits to any other column change nothing here.
                if (iCol == colIdxK || iCol == colIdxL)
                {
                    List<int> listColClear = new List<int>();
                    listColClear.Add(colIdxZ);
                    listColClear.Add(colIdxAA);
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sView, sInfo, "01_6_GTGT_1", "01_6_GTGT_2", colIdxR, colIdxQ, listColClear);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void TongTheoTungTinhPL_01_2(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                // Although its name differs, this method works on sheet idx01_3_GTGT, index 2.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idx01_3_GTGT];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[idx01_3_GTGT];

                if (sInfo == null || sView == null)
                    return;

                int colIdxM = HTKKFile.ColumnLettersToIndex("M");
                int colIdxAI = HTKKFile.ColumnLettersToIndex("AI");
                int colIdxU = HTKKFile.ColumnLettersToIndex("U");
                int colIdxY = HTKKFile.ColumnLettersToIndex("Y");
                int colIdxC = HTKKFile.ColumnLettersToIndex("C");
                int colIdxAL = HTKKFile.ColumnLettersToIndex("AL");

                // Column map: M to C, AI to AL and Y to Y.
                Dictionary<int, int> dicColPLIndex = new Dictionary<int, int>();
                dicColPLIndex.Add(colIdxM, colIdxC);
                dicColPLIndex.Add(colIdxAI, colIdxAL);
                dicColPLIndex.Add(colIdxY, colIdxY);

                if (iCol < 0 || iCol == colIdxM)
                {
                    Dictionary<string, int> dicUpdate = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1, dicColPLIndex, true, ref dicUpdate, true);
                }
                // A column U edit recalculates between tables "01_3_GTGT_1" and "01_3_GTGT_2"
                // using columns AI and AL, with Y in the clear list.
                if (iCol == colIdxU)
                {
                    List<int> listColClear = new List<int>();
                    listColClear.Add(colIdxY);

                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sView, sInfo, "01_3_GTGT_1", "01_3_GTGT_2", colIdxAI, colIdxAL, listColClear);
                }

                // The reindex runs on every call, including for edits to columns that change no
                // data.
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void TinhTongTheoTinhPl01_4(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[idx01_6_VT_GTGT];

                if (sInfo == null || sView == null)
                    return;

                int colIdxF = HTKKFile.ColumnLettersToIndex("F");
                int colIdxQ = HTKKFile.ColumnLettersToIndex("Q");
                int colIdxK = HTKKFile.ColumnLettersToIndex("K");
                int colIdxL = HTKKFile.ColumnLettersToIndex("L");
                int colIdxN = HTKKFile.ColumnLettersToIndex("N");
                int colIdxP = HTKKFile.ColumnLettersToIndex("P");

                int colIdxD = HTKKFile.ColumnLettersToIndex("D");

                // Column map for sheet 4: F to D, Q to Q and N to N.
                Dictionary<int, int> dicColPLIndex = new Dictionary<int, int>();
                dicColPLIndex.Add(colIdxF, colIdxD);
                dicColPLIndex.Add(colIdxQ, colIdxQ);
                dicColPLIndex.Add(colIdxN, colIdxN);

                if (iCol < 0 || iCol == colIdxF)
                {
                    Dictionary<string, int> dicUpdate = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1, dicColPLIndex, true, ref dicUpdate, true);
                }

                // Only column L edits recalculate here. Q is passed as both the source and the
                // target column, and N is cleared.
                if (iCol == colIdxL)
                {
                    List<int> listColClear = new List<int>();
                    listColClear.Add(colIdxN);
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sView, sInfo, "01_6_GTGT_1", "01_6_GTGT_2", colIdxQ, colIdxQ, listColClear);
                }

                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes 1 into P9 through V9 when SheetInfos[1] through SheetInfos[7] are non-null, and 0
        /// when they are null: P9 for entry 1 up to V9 for entry 7. TinhCt33TrenToKhai reads T9, U9
        /// and V9, which are the flags for entries 5, 6 and 7, so this method must run first. There
        /// is no try block, so a list with fewer than eight entries throws to the caller.
        /// </summary>
        public void SetCoPhuLucHayKhong(FarPoint.Win.Spread.SheetView sViewToKhai, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int[] colCPLDT = GeneralFunctions.ArrayCellId("P_9");
            int[] colCPLDVHHBB = GeneralFunctions.ArrayCellId("Q_9");
            int[] colCPLBKDVHHBB = GeneralFunctions.ArrayCellId("R_9");
            int[] colCPLTSCD = GeneralFunctions.ArrayCellId("S_9");
            int[] colCPLBKHD = GeneralFunctions.ArrayCellId("T_9");
            int[] colCPLHDCSKD_DT = GeneralFunctions.ArrayCellId("U_9");
            int[] colCPLHDCSKD_DT_NQ174 = GeneralFunctions.ArrayCellId("V_9");

            sViewToKhai.Cells[colCPLDT[1], colCPLDT[0]].Value = ((ToKhaiInfo.SheetInfos[1] == null) ? 0 : 1);
            sViewToKhai.Cells[colCPLDVHHBB[1], colCPLDVHHBB[0]].Value = ((ToKhaiInfo.SheetInfos[2] == null) ? 0 : 1);
            sViewToKhai.Cells[colCPLBKDVHHBB[1], colCPLBKDVHHBB[0]].Value = ((ToKhaiInfo.SheetInfos[3] == null) ? 0 : 1);
            sViewToKhai.Cells[colCPLTSCD[1], colCPLTSCD[0]].Value = ((ToKhaiInfo.SheetInfos[4] == null) ? 0 : 1);
            sViewToKhai.Cells[colCPLBKHD[1], colCPLBKHD[0]].Value = ((ToKhaiInfo.SheetInfos[5] == null) ? 0 : 1);
            sViewToKhai.Cells[colCPLHDCSKD_DT[1], colCPLHDCSKD_DT[0]].Value = ((ToKhaiInfo.SheetInfos[6] == null) ? 0 : 1);
            sViewToKhai.Cells[colCPLHDCSKD_DT_NQ174[1], colCPLHDCSKD_DT_NQ174[0]].Value = ((ToKhaiInfo.SheetInfos[7] == null) ? 0 : 1);
        }

        public void TinhCot_17_21_Pl_01_6CSSX(FarPoint.Win.Spread.SheetView sView, TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sView == null || sInfo == null)
                    return;

                int colIdxN = HTKKFile.ColumnLettersToIndex("N");
                int colIdxZ = HTKKFile.ColumnLettersToIndex("Z");
                int colIdxP = HTKKFile.ColumnLettersToIndex("P");
                int colIdxQ = HTKKFile.ColumnLettersToIndex("Q");
                int colIdxAA = HTKKFile.ColumnLettersToIndex("AA");

                string pathCell19 = "Pluc_01_6_GTGT_CSSX/CongCacTinh/ct19";
                string pathCell20 = "Pluc_01_6_GTGT_CSSX/SoThuePhaiNop/ct20";
                string pathCell20Formular = "path_22";
                string pathCell23 = "Pluc_01_6_GTGT_CSSX/CongCacTinh/ct23";
                string pathCell24 = "Pluc_01_6_GTGT_CSSX/SoThuePhaiNop/ct24";

                // ct20Val comes from the static cell with path "path_22". The other four cells are
                // found by their full paths. A path missing from StaticCells gives null, the first
                // use of it throws, and the catch logs the error while keeping any writes already
                // made.
                HTKKCMCCellInfo cell20 = sInfo.StaticCells.FirstOrDefault(cell => cell.Path.Equals(pathCell20Formular));

                HTKKCMCCellInfo cell19 = sInfo.StaticCells.FirstOrDefault(cell => cell.Path.Equals(pathCell19));
                HTKKCMCCellInfo cell20_2 = sInfo.StaticCells.FirstOrDefault(cell => cell.Path.Equals(pathCell20));

                HTKKCMCCellInfo cell23 = sInfo.StaticCells.FirstOrDefault(cell => cell.Path.Equals(pathCell23));
                HTKKCMCCellInfo cell24 = sInfo.StaticCells.FirstOrDefault(cell => cell.Path.Equals(pathCell24));

                double ct20Val = Convert.ToDouble(sView.Cells[cell20.CellTemplate.RowIndex - 1, cell20.CellTemplate.ColIndex - 1].Value);

                // For every row of every table, a negative ct20Val writes 0 to N and the AA value
                // to P; otherwise N gets Z and P gets 0. Example: ct20Val = −300 with Z = 50 and
                // AA = 120 gives N = 0 and P = 120, while ct20Val = 0 gives N = 50 and P = 0.
                foreach (HTKKCMCTableInfo item in sInfo.Tables)
                {
                    int templateRowIdx = item.Location.DataLocationTemplateRowStart;

                    for (int i = 0; i < item.RowsValues.Count; i++)
                    {
                        sView.Cells[templateRowIdx + i - 1, colIdxN - 1].Value = (ct20Val < 0) ? 0 : sView.Cells[templateRowIdx + i - 1, colIdxZ - 1].Value;
                        sView.Cells[templateRowIdx + i - 1, colIdxP - 1].Value = (ct20Val < 0) ? sView.Cells[templateRowIdx + i - 1, colIdxAA - 1].Value : 0;
                    }
                }

                // The summary rows follow the same sign rule. The ct19 and ct20 rows copy Z into
                // N, and the ct23 and ct24 rows copy AA into column Q.
                sView.Cells[cell19.CellTemplate.RowIndex - 1, colIdxN - 1].Value = (ct20Val < 0) ? 0 : sView.Cells[cell19.CellTemplate.RowIndex - 1, colIdxZ - 1].Value;
                sView.Cells[cell20_2.CellTemplate.RowIndex - 1, colIdxN - 1].Value = (ct20Val < 0) ? 0 : sView.Cells[cell20_2.CellTemplate.RowIndex - 1, colIdxZ - 1].Value;

                sView.Cells[cell23.CellTemplate.RowIndex - 1, colIdxQ - 1].Value = (ct20Val < 0) ? sView.Cells[cell23.CellTemplate.RowIndex - 1, colIdxAA - 1].Value : 0;
                sView.Cells[cell24.CellTemplate.RowIndex - 1, colIdxQ - 1].Value = (ct20Val < 0) ? sView.Cells[cell24.CellTemplate.RowIndex - 1, colIdxAA - 1].Value : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void TinhCt33TrenToKhai(FarPoint.Win.Spread.SheetView sViewTK)
        {
            try
            {
                int[] cellIdxCt33 = GeneralFunctions.ArrayCellId("L_48");

                int[] cellIdxCt31 = GeneralFunctions.ArrayCellId("P_48");
                int[] cellIdxCt31a = GeneralFunctions.ArrayCellId("Q_48");
                int[] cellIdxCt31b = GeneralFunctions.ArrayCellId("R_48");

                int[] CellCoPLDT = GeneralFunctions.ArrayCellId("T_9");
                int[] CellCoPLDVHHBB = GeneralFunctions.ArrayCellId("U_9");
                int[] CellCoPLBKDVHHBB = GeneralFunctions.ArrayCellId("V_9");

                // The flags are compared as text, so only the exact text "1" counts. The first set
                // flag, in the order T9, U9, V9, selects P48, Q48 or R48. With no flag set, L48
                // takes Q48, the same as in the U9 case. Example: T9 = 0, U9 = 1 and V9 = 1 give
                // L48 = Q48.
                string ckbCoPLDT = sViewTK.Cells[CellCoPLDT[1], CellCoPLDT[0]].Text.Trim();
                string ckbCoPLDVHHBB = sViewTK.Cells[CellCoPLDVHHBB[1], CellCoPLDVHHBB[0]].Text.Trim();
                string ckbCoPLBKDVHHBB = sViewTK.Cells[CellCoPLBKDVHHBB[1], CellCoPLBKDVHHBB[0]].Text.Trim();

                if (ckbCoPLDT == "1")
                    sViewTK.Cells[cellIdxCt33[1], cellIdxCt33[0]].Value = sViewTK.Cells[cellIdxCt31[1], cellIdxCt31[0]].Value;
                else if (ckbCoPLDVHHBB == "1")
                    sViewTK.Cells[cellIdxCt33[1], cellIdxCt33[0]].Value = sViewTK.Cells[cellIdxCt31a[1], cellIdxCt31a[0]].Value;
                else if (ckbCoPLBKDVHHBB == "1")
                    sViewTK.Cells[cellIdxCt33[1], cellIdxCt33[0]].Value = sViewTK.Cells[cellIdxCt31b[1], cellIdxCt31b[0]].Value;
                else
                    sViewTK.Cells[cellIdxCt33[1], cellIdxCt33[0]].Value = sViewTK.Cells[cellIdxCt31a[1], cellIdxCt31a[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportExcel(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[5];
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[5];
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo2 = ToKhaiInfo.SheetInfos[6];
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo3 = ToKhaiInfo.SheetInfos[7];
                // J48 is refreshed only when sheet 6 or 7 exists, so with only sheet 5 the
                // imported J48 stays as it is. L48 is reselected when any of sheets 5 to 7 exists.
                if (sInfo2 != null || sInfo3 != null)
                {
                    TinhLaiChiTieu32_TK(winFpSpread, ToKhaiInfo);
                }
                if (sInfo != null || sInfo2 != null || sInfo3 != null)
                    TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Hàm cập nhật lại giá trị không thay đổi trong bảng sau khi từ bảng sang Infor khi vào form
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="sheetIndex"></param>
        public void UpdateAllChoTongTheoTinhDuLieuCu(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, int sheetIndex)
        {
            try
            {
                // Each branch snapshots the first table of one sheet, keyed on two one-based
                // columns: M and AI for index 2, F and R for index 3, F and Q for index 4. Any
                // other index does nothing. The result replaces the stored list rather than adding
                // to it.
                if (sheetIndex == idx01_3_GTGT)
                {
                    List<int> lstColIndex = new List<int>();
                    int colIdxM = HTKKFile.ColumnLettersToIndex("M");
                    int colIdxAI = HTKKFile.ColumnLettersToIndex("AI");
                    lstColIndex.Add(colIdxM);
                    lstColIndex.Add(colIdxAI);
                    _listRowAndKeyOld_Pl01_2 = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[idx01_3_GTGT], ToKhaiInfo.SheetInfos[idx01_3_GTGT].Tables[0], lstColIndex);
                }

                if (sheetIndex == idx01_6_CSSX_GTGT)
                {
                    List<int> lstColIndex = new List<int>();
                    int colIdxF = HTKKFile.ColumnLettersToIndex("F");
                    int colIdxR = HTKKFile.ColumnLettersToIndex("R");
                    lstColIndex.Add(colIdxF);
                    lstColIndex.Add(colIdxR);
                    _listRowAndKeyOld_Pl_01_6CSSX = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[idx01_6_CSSX_GTGT], ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT].Tables[0], lstColIndex);
                }

                if (sheetIndex == idx01_6_VT_GTGT)
                {
                    List<int> lstColIndex = new List<int>();
                    int colIdxF = HTKKFile.ColumnLettersToIndex("F");
                    int colIdxQ = HTKKFile.ColumnLettersToIndex("Q");
                    lstColIndex.Add(colIdxF);
                    lstColIndex.Add(colIdxQ);
                    _listRowAndKeyOld_Pl_01_6DVVT = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[idx01_6_VT_GTGT], ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT].Tables[0], lstColIndex);
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void TinhLaiTongCot10_12_PL01_2(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            //PL 01-2 GTGT
            TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idx01_2_GTGT];
            // There is no try block here. A missing ct13 or ct14 static cell throws
            // NullReferenceException to the caller, and each caller in this class wraps the call
            // in try.
            if (sInfo == null) return;
            FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[idx01_2_GTGT];
            int colIdxT = HTKKFile.ColumnLettersToIndex("T");
            int colIdxX = HTKKFile.ColumnLettersToIndex("X");
            string pathSum10 = "PLuc_01_2_GTGT/ct13";
            string pathSum12 = "PLuc_01_2_GTGT/ct14";

            HTKKCMCCellInfo cPathSum10 = sInfo.StaticCells.FirstOrDefault(x => x.Path == pathSum10);
            HTKKCMCCellInfo cPathSum12 = sInfo.StaticCells.FirstOrDefault(x => x.Path == pathSum12);

            // ct13 gets CalculateSumHeaderByGroup over column T, and ct14 gets CalculateSumByGroup
            // over column X, both across every table of sheet 1.
            double sumTable = GeneralFunctions.CalculateSumHeaderByGroup(sView, sInfo.Tables, colIdxT);
            double sumTable2 = GeneralFunctions.CalculateSumByGroup(sView, sInfo.Tables, colIdxX, false);

            sView.Cells[cPathSum10.CellTemplate.RowIndex - 1, cPathSum10.CellTemplate.ColIndex - 1].Value = sumTable;
            sView.Cells[cPathSum12.CellTemplate.RowIndex - 1, cPathSum12.CellTemplate.ColIndex - 1].Value = sumTable2;
        }

        public void TinhLaiChiTieu32_TK(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            //TK
            int[] cellIdxCt32 = GeneralFunctions.ArrayCellId("J_48");

            // Both sources are cell J9, one on sheet 6 and one on sheet 7. Sheet 7 is written
            // second, so when both appendices exist J48 ends up with sheet 7's J9; when neither
            // exists J48 keeps its value. Example: J9 = 400 on sheet 6 and 900 on sheet 7 leave
            // J48 = 900.
            int[] cellIdxCtSum_PL02 = GeneralFunctions.ArrayCellId("J_9");
            int[] cellIdxCtSum_PL03 = GeneralFunctions.ArrayCellId("J_9");

            FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
            TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo2 = ToKhaiInfo.SheetInfos[6];
            TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sInfo3 = ToKhaiInfo.SheetInfos[7];
            if (sInfo2 != null)
            {
                FarPoint.Win.Spread.SheetView sView2 = winFpSpread.Sheets[6];
                sView.Cells[cellIdxCt32[1], cellIdxCt32[0]].Value = sView2.Cells[cellIdxCtSum_PL02[1], cellIdxCtSum_PL02[0]].Value;
            }
            if (sInfo3 != null)
            {
                FarPoint.Win.Spread.SheetView sView3 = winFpSpread.Sheets[7];
                sView.Cells[cellIdxCt32[1], cellIdxCt32[0]].Value = sView3.Cells[cellIdxCtSum_PL03[1], cellIdxCtSum_PL03[0]].Value;
            }
        }
    }
}
