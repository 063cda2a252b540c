/*
 * Computes, cross-fills and checks a VAT declaration laid out in a FarPoint spread. Sheet 0 is the
 * main form, sheets 1 to 4 are appendix tables, sheet 5 is a tax-reduction list and sheet 6 feeds
 * one main-form amount. Public methods named after an event and a sheet number (AutoBindData_n,
 * CellChange_n, ButtonClick_n, Refresh_n, ClearData_n, UpdateFormula_n, FinishImport*) hand their
 * work to shared helpers, which read cells, recompute derived values and write them back; the same
 * helper therefore runs after binding, after an edit and after an import. Views index rows and
 * columns from zero, while sheet-metadata locations and the ordinals from
 * HTKKFile.ColumnLettersToIndex are used as one-based, so most cell accesses subtract one.
 * Validation only colours cells and sheet tabs, and AutoBindData_0 must run before the sheet 5 and
 * 6 Refresh and ClearData hooks because it stores the ToKhaiInfo they read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using System.IO;
using System.Xml;
using FarPoint.Win.Spread.CellType;
using System.Text.RegularExpressions;
using TAX.HTKK.Utilities.Control;
using FarPoint.Win.Spread.Model;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;


namespace TAX.HTKK.Business
{
    /// <summary>
    /// Instances keep state between calls: six row/key lists for sheets 2, 3 and 4, and the
    /// ToKhaiInfo saved by AutoBindData_0. One instance therefore belongs to one open declaration.
    /// Refresh_n and ClearData_n empty the lists of their sheet whenever that data is reset.
    /// </summary>
    public class VatDeclarationTt80
    {
        /// <summary>
        /// Kiểu xác định danh sách các row tt80_2025, mỗi phần tử có [0] là key để xác định row, [1] là row index (của row bên tt80_2025)
        /// </summary>
        private List<string> _listKeyAndRowTo_Pl01_2 = new List<String>();
        /// <summary>
        /// Kiểu xác định danh sách các row tt80_2025, mỗi phần tử có [0] là key để xác định row, [1] là row index (của row bên dữ liệu cũ)
        /// </summary>
        private List<string> _listRowAndKeyOld_Pl01_2 = new List<String>();

        /// <summary>
        /// Kiểu xác định danh sách các row tt80_2025, mỗi phần tử có [0] là key để xác định row, [1] là row index (của row bên tt80_2025)
        /// </summary>
        private List<string> _listKeyAndRowTo_Pl_01_6CSSX = new List<String>();
        /// <summary>
        /// Kiểu xác định danh sách các row tt80_2025, mỗi phần tử có [0] là key để xác định row, [1] là row index (của row bên dữ liệu cũ)
        /// </summary>
        private List<string> _listRowAndKeyOld_Pl_01_6CSSX = new List<String>();

        /// <summary>
        /// Kiểu xác định danh sách các row nd40, mỗi phần tử có [0] là key để xác định row, [1] là row index (của row bên nd40)
        /// </summary>
        private List<string> _listKeyAndRowTo_Pl_01_6DVVT = new List<String>();
        /// <summary>
        /// Kiểu xác định danh sách các row nd40, mỗi phần tử có [0] là key để xác định row, [1] là row index (của row bên dữ liệu cũ)
        /// </summary>
        private List<string> _listRowAndKeyOld_Pl_01_6DVVT = new List<String>();



        /// <summary>
        /// Each string names a main-sheet cell as column letters, an underscore and a row number.
        /// The CellId_ properties below turn these strings into index pairs, and the handlers use
        /// those pairs to test which cell changed or was clicked.
        /// </summary>
        String cellId_maNNKD = "P_4";
        string cellId_tenNNKD = "Q_4";
        string cellId_maTieuMuc = "L_27";
        string cellId_ckbGiaHan = "B_18";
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
        string strCellId_01_5_tong6 = "M54";

        /// <summary>
        /// Each property parses its string again on every access. The result is used as
        /// Cells[id[1], id[0]], so element 1 is the row and element 0 the column. ButtonClick_0
        /// compares element 0 with ActiveColumnIndex, so both elements are zero-based, and
        /// CellChange_0 adds one before comparing them with its one-based iRow and iCol.
        /// </summary>
        private int[] CellId_maNNKD { get { return GeneralFunctions.ArrayCellId(cellId_maNNKD); } }
        private int[] CellId_tenNNKD { get { return GeneralFunctions.ArrayCellId(cellId_tenNNKD); } }
        private int[] CellId_maTieuMuc { get { return GeneralFunctions.ArrayCellId(cellId_maTieuMuc); } }
        private int[] CellId_ckbGiaHan { get { return GeneralFunctions.ArrayCellId(cellId_ckbGiaHan); } }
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

        /// <summary>
        /// Positions of the appendix sheets in winFpSpread.Sheets and in ToKhaiInfo.SheetInfos.
        /// Both collections use the same index for a sheet throughout this class.
        /// UpdateAllChoTongTheoTinhDuLieuCu picks its work by comparing its sheetIndex with these
        /// values, and elsewhere the same numbers also appear as literals.
        /// </summary>
        int idx01_2_GTGT = 1;
        int idx01_3_GTGT = 2;
        int idx01_6_CSSX_GTGT = 3;
        int idx01_6_VT_GTGT = 4;

        #region Chi số cột dùng chung
        /// <summary>
        /// These ordinals are one-based: the code subtracts one before indexing Cells and compares
        /// them unchanged with the one-based iCol that the CellChange handlers receive. Methods
        /// that declare a local with the same name hide these fields and use their own value.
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
        #endregion

        /// <summary>
        /// Cột số 11
        /// </summary>
        int[] cell11c = GeneralFunctions.ArrayCellId("D_22");
        /// <summary>
        /// Value and code cell pairs on the main sheet. The same set goes to both
        /// GeneralFunctions.ThayDoiTinhTheoCQT during binding and GeneralFunctions.CheckTinhTheoCQT
        /// during validation, so the layout written and the layout checked always refer to the same
        /// cells.
        /// </summary>
        int[] cell11cMa = GeneralFunctions.ArrayCellId("P_22");
        int[] cell11b = GeneralFunctions.ArrayCellId("D_24");
        int[] cell11bMa = GeneralFunctions.ArrayCellId("P_24");
        int[] cell11a = GeneralFunctions.ArrayCellId("D_26");
        int[] cell11aMa = GeneralFunctions.ArrayCellId("P_26");
        /// <summary>
        /// Cột số 9 và 10
        /// </summary>
        int[] cell09 = GeneralFunctions.ArrayCellId("B_16"), cell10 = GeneralFunctions.ArrayCellId("H_18");

        /// <summary>
        /// Cột chỉ tiêu Tiểu mục
        /// </summary>
        int[] cellTenTieuMuc = GeneralFunctions.ArrayCellId("L_28");


        /// <summary>
        /// se spread để xử lý phần phụ lục tính giảm thuế gz
        /// </summary>
        int sheetIdxPL_MGT = 5;

        /// <summary>
        /// Thông tin tờ khai
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// <summary>
        /// Check kỳ dự liệu trước khi generate XML
        /// </summary>
        public string CheckPeriod(HTKKPeriodInfo PeriodInfo, XmlNode TTinChungNode)
        {
            String sReturn = string.Empty;
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                sReturn = "";
            }
            return sReturn;
        }

        #region Các sự kiện bắt của fpspread

        /// <summary>
        /// Tính ô chỉ tiêu 8
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            // The ToKhaiInfo saved at the start of this method is the one later read by
            // ClearData_5, Refresh_5, ClearData_6 and Refresh_6. Any exception inside the try
            // skips the remaining binding steps, logs the error, and leaves the steps already done
            // in place.
            try
            {
                //Lưu tờ khai info
                _ToKhaiInfo = ToKhaiInfo;

                //Lần bổ sung của tờ khai điện tử: 0: Lân đầu; 1: Lần bổ sung
                sView.Cells[GeneralFunctions.ArrayCellId("K_27")[1], GeneralFunctions.ArrayCellId("K_27")[0]].Value = PeriodInfo.LoaiToKhai == "C" ? 1 : 0;

                #region Tiểu mục hạch toán

                //Mã ngành nghề kinh doanh
                sView.Cells[CellId_maNNKD[1], CellId_maNNKD[0]].Text = PeriodInfo.TieuMucHachToanVal;
                //Tên ngành nghề kinh doanh
                sView.Cells[CellId_tenNNKD[1], CellId_tenNNKD[0]].Text = getTenNNKD(PeriodInfo.TieuMucHachToanVal);

                //Mã tiểu mục
                if (PeriodInfo.TieuMucHachToanVal.Equals("01"))
                {
                    // The subsection code depends only on the business-line code: "01" gives
                    // "1705", "05" gives "1704", and any other value, including an empty one,
                    // gives "1701".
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

                // The subsection name is looked up from the code that was just written into the
                // cell, using the first day of the declaration period. The name therefore always
                // matches the branch chosen above.
                DateTime dDauKyKeKhai = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
                string maTm = sView.Cells[CellId_maTieuMuc[1], CellId_maTieuMuc[0]].Text.Trim();
                String sTenTieuMuc = GeneralFunctions.GetTenTmByMaTm(maTm, dDauKyKeKhai);
                sView.Cells[cellTenTieuMuc[1], cellTenTieuMuc[0]].Value = sTenTieuMuc;
                #endregion

                bool isCheckCt21 = false;
                // In bind mode the CT21 handler shows no dialog. If the box is already ticked, it
                // locks its twelve dependent cells and sets them to zero at once; otherwise it
                // unlocks them. The value it returns is not used afterwards.
                isCheckCt21 = XuLyCheckboxCt21(sView.FpSpread, true, ToKhaiInfo, TTinChung.mst, DicSheet);

                //Tính chỉ tiêu 01 - bổ sung
                int iRow37 = 36;
                // Row index 36 is spreadsheet row 37. Together with the zero-based L and P columns
                // it addresses cells L37 and P37, the same cells named in the formula text below.
                int idxColL = odrColL - 1;
                int idxColP = odrColP - 1;
                // P37 receives the amount carried over from the previous period's saved file, or 0
                // when none is found. GetPreperiod_CT43Value returns null for every declaration
                // type other than "C", so other types always get 0 here.
                double? valCT43 = GetPreperiod_CT43Value(PeriodInfo, ToKhaiInfo, HeaderInfo);
                sView.Cells[iRow37, idxColP].Value = valCT43.GetValueOrDefault(0);
                // When the data came from a saved file or the declaration type is "B", L37 has no
                // formula and keeps its own value. Otherwise L37 shows P37. Example: a new type
                // "C" declaration with 1500 read into P37 shows 1500 in L37.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[iRow37, idxColL].ResetFormula();
                }
                else
                {
                    sView.Cells[iRow37, idxColL].Formula = "P37";
                }

                //Xử lý chỉ tiêu 40
                XuLyChiTieu40(sView, ToKhaiInfo.SheetInfos[0], true);


                //Thay đổi tọa độ địa chỉ trả hồ sơ 
                HTKKCMCTTinChungInfo hearderForm = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // The tax-office address cells of the main sheet are rearranged from the header
                // fetched again for this taxpayer code, not from the TTinChung passed in.
                GeneralFunctions.ThayDoiTinhTheoCQT(hearderForm.maCQTCapCuc, hearderForm.maCQTNoiNop, sView, PeriodInfo, cell11c, cell11cMa, cell11b, cell11bMa, cell11a, cell11aMa, null, cell09, cell10, true);

                // The appendix flags P9 to U9 are written last, after all other main-sheet values
                // are in place.
                SetCoPhuLucHayKhong(sView, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tính ô trên PL 01-2
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Replaces the saved row/key list of sheet 2 with one built from its current rows.
                // No cell values are recalculated here.
                UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_3_GTGT);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return;
        }

        /// <summary>
        /// Tính ô trên PL 01-3
        /// </summary>
        public void AutoBindData_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            // Rebuilds the saved row/key list of sheet 3. Unlike the neighbouring hooks this one
            // has no try/catch, but UpdateAllChoTongTheoTinhDuLieuCu logs its own errors.
            UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_6_CSSX_GTGT);
        }

        /// <summary>
        /// Tính ô trên PL 01-6 NN,CTRÊN ĐỊA BÀN,CTXÂY DỰNG,BÁN NHÀ...
        /// </summary>
        public void AutoBindData_4(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            // Rebuilds the saved row/key list of sheet 4 from the current rows of its table 0.
            UpdateAllChoTongTheoTinhDuLieuCu(sView.FpSpread, ToKhaiInfo, idx01_6_VT_GTGT);
        }

        /// <summary>
        /// Tính ô trên PL 01-6_NN_DVHC_XDBH_GTGT
        /// </summary>
        public void AutoBindData_5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                //Tạo button bảng kê phụ lục
                int[] buttonC1 = GeneralFunctions.ArrayCellId("C_1");
                // The button is created only when the cell type's string is not already
                // "ButtonCellType", so binding again keeps the existing button. ButtonClick_5 and
                // ButtonClick_6 respond only to row 0, column 2.
                if (sView.Cells[buttonC1[1], buttonC1[0]].CellType.ToString() != "ButtonCellType")
                {
                    ButtonCellType btnCellType = new ButtonCellType();
                    btnCellType.TwoState = false;
                    btnCellType.Text = "Mẫu tải bảng kê";
                    btnCellType.ShadowSize = 0;
                    btnCellType.TextColor = Color.Blue;
                    sView.Cells[buttonC1[1], buttonC1[0]].CellType = btnCellType;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return;
        }

        /// <summary>
        /// Sự kiên xử lý tiêu đề phụ lục 01-1,3,6 
        /// </summary>
        public void AutoBindData_6(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // The appendix heading goes into B2 of the sheet being bound, and it is written
                // even when empty.
                int[] pl_giuaTrang = GeneralFunctions.ArrayCellId("B_2");
                string tieuDePhuLuc = "";
                // The heading depends on the period kind. Monthly periods test the year and a
                // month range; quarterly periods test the year and the quarter. A month that is
                // not a number converts to 0 and matches no range. Any period outside the listed
                // ranges leaves tieuDePhuLuc empty, which clears the cell.
                if (PeriodInfo.KieuKy == "M")
                {
                    if (PeriodInfo.Nam.Equals("2023") && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 6 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 12)
                    {
                        tieuDePhuLuc = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 1 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6)
                    {
                        tieuDePhuLuc = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // For the first year tested, every quarter except "1" matches; for the second
                    // year, only quarters "1" and "2" match.
                    if (PeriodInfo.Nam.Equals("2023") && PeriodInfo.Quy != "1")
                    {
                        tieuDePhuLuc = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && (PeriodInfo.Quy == "1" || PeriodInfo.Quy == "2"))
                    {
                        tieuDePhuLuc = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }

                sView.Cells[pl_giuaTrang[1], pl_giuaTrang[0]].Text = tieuDePhuLuc;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return;
        }

        /// <summary>
        /// Bind sự kiện sau khi import xong file XML
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Steps run sheet by sheet: rate names on sheet 5, then sheets 1, 2, 3 and 4, each
            // only when its metadata exists. All steps share one try, so an exception in any
            // sheet's step skips the steps of the later sheets.
            try
            {
                //Tab phụ lục mẫu giảm thuế
                HTKKCMCSheetInfo sInfoPl_mgt = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                // The view and the metadata of sheet 5 are taken by the same index. Only the
                // metadata is checked for null before the rows are read.
                SheetView sViewPl_mgt = winFpSpread.Sheets[sheetIdxPL_MGT];
                int startRow = 0;
                if (sInfoPl_mgt != null)
                {
                    //Duyệt từng bảng
                    List<HTKKCMCTableInfo> listTable_pl_mgt = sInfoPl_mgt.Tables;
                    int idxCol_C = HTKKFile.ColumnLettersToIndex("C") - 1, idxCol_D = HTKKFile.ColumnLettersToIndex("D") - 1, idxCol_E = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int idxCol_I = HTKKFile.ColumnLettersToIndex("I") - 1;
                    for (int idxTable = 0; idxTable < listTable_pl_mgt.Count; idxTable++)
                    {
                        //Lấy vị trí dòng đầu tiên load dữ liệu của bảng để tính vòng lặp duyệt qua từng dòng
                        startRow = listTable_pl_mgt[idxTable].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo row = listTable_pl_mgt[idxTable].RowsInfo;
                        List<HTKKCMCRowValue> listGiaTriRow = listTable_pl_mgt[idxTable].RowsValues;
                        //Duyệt qua từng dòng của bảng
                        for (int idxRowValue = 0; idxRowValue < listGiaTriRow.Count; idxRowValue++)
                        {
                            string maThueSuat = sViewPl_mgt.Cells[startRow + idxRowValue, idxCol_C].Text;
                            string maTS = sViewPl_mgt.Cells[startRow + idxRowValue, idxCol_I].Text;
                            // Column E is filled with the rate name found for the code in column
                            // I, and a code not in the catalogue gives an empty name.
                            // getTenThueSuat opens and parses the catalogue file on every call, so
                            // this loop reads the file once per row.
                            sViewPl_mgt.Cells[startRow + idxRowValue, idxCol_E].Text = getTenThueSuat(maTS);
                        }
                    }

                }

                //Nếu tờ khai 01 lần đầu thì tính toán để cập nhật lại giá trị 
                HTKKCMCSheetInfo sInfoTkc = ToKhaiInfo.SheetInfos[idx01_2_GTGT];
                if (sInfoTkc != null)
                {
                    int idxStartM = HTKKFile.ColumnLettersToIndex("J"), idxEndM = HTKKFile.ColumnLettersToIndex("T"), idxStartAQ = HTKKFile.ColumnLettersToIndex("AO"), idxEndAQ = HTKKFile.ColumnLettersToIndex("AP");
                    // Recomputes the child rows of sheet 1 for two column pairs, T with AO and J
                    // with AP. These are the same pairs that CellChange_1 recomputes when C, T or
                    // J changes.
                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_2_GTGT], ToKhaiInfo.SheetInfos[idx01_2_GTGT], -1, -1, idxEndM, idxStartAQ, 0);
                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_2_GTGT], ToKhaiInfo.SheetInfos[idx01_2_GTGT], -1, -1, idxStartM, idxEndAQ, 0);

                    //fix bug mất dữ liệu của cột D tại phụ lục 01/2
                    foreach (HTKKCMCTableInfo table in sInfoTkc.Tables)
                    {
                        HTKKCMCTableInfo bang = table;
                        // Here the start row goes to the helper as stored, without the minus one
                        // used above for direct Cells access. Each data row's view values are
                        // copied back into the table metadata, and only then are the [13] and [14]
                        // totals rewritten.
                        startRow = bang.Location.DataLocationTemplateRowStart;
                        for (int idxRow = 0; idxRow < bang.RowsValues.Count; idxRow++)
                        {
                            GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[idx01_2_GTGT], startRow + idxRow, -1, bang.RowsInfo, bang);
                        }
                    }

                    //Tổng cột 10, 12 của phụ lục 1.2
                    TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);
                }
                // Sheet 2 is handled in a fixed order: save its row/key list, rebuild its grouped
                // table from table 0, recompute the J/AQ child values, then copy each row back
                // into the metadata. The index is written here as a literal 2; the calls inside
                // use idx01_3_GTGT, which holds the same value.
                if (ToKhaiInfo.SheetInfos[2] != null)
                {
                    //Phụ lục 1.3
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_3_GTGT);
                    //Tính tổng
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);

                    //Update ct 12 (cột AQ) to chính xác
                    int idx_iCol_start = HTKKFile.ColumnLettersToIndex("J"), idx_iCol_end = HTKKFile.ColumnLettersToIndex("AQ");
                    // Child rows of sheet 2 are recomputed from J into AQ across all of its
                    // tables.
                    GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[idx01_3_GTGT], ToKhaiInfo.SheetInfos[idx01_3_GTGT], -1, -1, idx_iCol_start, idx_iCol_end, 0);

                    //fix bug mất dữ liệu của cột D tại phụ lục 01/3
                    foreach (HTKKCMCTableInfo table in ToKhaiInfo.SheetInfos[idx01_3_GTGT].Tables)
                    {
                        HTKKCMCTableInfo bang = table;
                        startRow = bang.Location.DataLocationTemplateRowStart;
                        for (int idxRow = 0; idxRow < bang.RowsValues.Count; idxRow++)
                        {
                            GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[idx01_3_GTGT], startRow + idxRow, -1, bang.RowsInfo, bang);
                        }
                    }
                }

                // Sheet 3 goes through the same steps, then moves the Z and AA amounts into N, P
                // and Q by the sign of the sheet's [22] value and renumbers table 1.
                if (ToKhaiInfo.SheetInfos[3] != null)
                {
                    //Tiếp tục lấy lại giá trị của các cột 17,21 của phụ lục 01 - 6
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_6_CSSX_GTGT);
                    //Tổng theo từng tỉnh
                    TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);
                    // The sign-based placement runs after the grouped rebuild, so it reads the
                    // rebuilt Z and AA values.
                    TinhCot_17_21_Pl_01_6CSSX(winFpSpread.Sheets[idx01_6_CSSX_GTGT], ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT]);
                    //Cập nhật lại giá trị số thứ tự
                    GeneralFunctions.fpSpReindexingTableTemplate(winFpSpread.Sheets[idx01_6_CSSX_GTGT], ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT].Tables[1]);

                    //Binding cho bảng phụ lục 5 và 6 (Phần số lượng cơ sở kinh doanh)
                    HTKKCMCTableInfo table_pl_1_6_nnrdd = ToKhaiInfo.SheetInfos[idx01_6_CSSX_GTGT].Tables[0];
                    // For table 0 of sheet 3, zero-based columns U and T and column H go to
                    // BindDataCQTInTable. Sheet 4 below passes T and S instead, one column further
                    // left.
                    int idx_maxCol = HTKKFile.ColumnLettersToIndex("U") - 1;
                    int idx_minCol = HTKKFile.ColumnLettersToIndex("T") - 1;
                    int iCol_mstCol = HTKKFile.ColumnLettersToIndex("H") - 1;
                    GeneralFunctions.BindDataCQTInTable(winFpSpread.Sheets[idx01_6_CSSX_GTGT], table_pl_1_6_nnrdd, idx_maxCol, idx_minCol, iCol_mstCol);
                }

                // Sheet 4 has no sign-based placement step; it only saves its key list, rebuilds
                // its grouped tables and binds tax offices into table 0.
                if (ToKhaiInfo.SheetInfos[4] != null)
                {
                    //Tiếp tục lấy lại giá trị của các cột 20 của phụ lục 01 - 6 NN,CTRÊN ĐỊA BÀN,CTXÂY DỰNG,BÁN NHÀ..(DVVT)
                    UpdateAllChoTongTheoTinhDuLieuCu(winFpSpread, ToKhaiInfo, idx01_6_VT_GTGT);
                    // A negative column requests a full rebuild of sheet 4, not the work tied to
                    // one changed column.
                    TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);
                    //Binding cho bảng phụ lục 5 và 6 (Phần số lượng cơ sở kinh doanh)
                    HTKKCMCTableInfo table_pl_1_6_sdd = ToKhaiInfo.SheetInfos[idx01_6_VT_GTGT].Tables[0];
                    int idx_maxCol = HTKKFile.ColumnLettersToIndex("T") - 1;
                    int idx_minCol = HTKKFile.ColumnLettersToIndex("S") - 1;
                    int iCol_mstCol = HTKKFile.ColumnLettersToIndex("H") - 1;
                    GeneralFunctions.BindDataCQTInTable(winFpSpread.Sheets[idx01_6_VT_GTGT], table_pl_1_6_sdd, idx_maxCol, idx_minCol, iCol_mstCol);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Looks up a tax-rate name in DM_thue_suat_01_GTGT.xml under the interface folder. Each
        /// Item's Value attribute is split on "###"; the first part is compared with the code and
        /// the second part returned. Items with fewer than two parts are skipped, the first match
        /// wins, and no match gives an empty string. Example: an Item "X###Name" looked up with "X"
        /// returns "Name". A missing file, or an Item without a Value attribute, throws to the
        /// caller.
        /// </summary>
        private string getTenThueSuat(string maThueSuat)
        {
            string tenThueSuat = "";
            XmlDataDocument xmldoc = new XmlDataDocument();
            // With XmlResolver set to null, the document does not fetch external resources
            // referenced by the file while loading.
            xmldoc.XmlResolver = null;
            using (FileStream fs = new FileStream(HTKKConfig.INTERFACE_INI + @"\DM_thue_suat_01_GTGT.xml", FileMode.Open, FileAccess.Read))
                xmldoc.Load(fs);
            XmlNodeList xmlnode = xmldoc.GetElementsByTagName("Item");
            Dictionary<string, string> DicNganhNghe = new Dictionary<string, string>();
            foreach (XmlNode xn in xmlnode)
            {
                string Value = xn.Attributes["Value"].Value;
                string[] dulieu = Regex.Split(Value, "###");
                if (dulieu.Length < 2)
                {
                    //Skip
                }
                else
                {
                    if (maThueSuat == dulieu[0])
                    {
                        tenThueSuat = dulieu[1];
                        break;
                    }
                }
            }
            return tenThueSuat;
        }

        /// <summary>
        /// Kiểm tra dữ liệu trên tờ khai
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            //Tờ khai
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);

            //Phụ lục 01-1
            checkPL1_2(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            //Phụ lục 01-3
            checkPL1_3(winFpSpread.Sheets[2], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            //Phụ lục 1.6 NN,CTRÊN ĐỊA BÀN,CTXÂY DỰNG,BÁN NHÀ
            checkPL1_6(winFpSpread.Sheets[3], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning, 3);
            //Phụ lục 1.6 ĐVVT
            checkPL1_6(winFpSpread.Sheets[4], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning, 4);

            //Phụ lục 08/mgt
            checkPL_MGT_ND43(winFpSpread.Sheets[sheetIdxPL_MGT], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            // The result is always true. Problems show only as pink or yellow cells and tab
            // colours set by the checks above, which run in this order. Sheets 3 and 4 share
            // checkPL1_6, each with its own index. levelWarning supplies a starting level for each
            // sheet and is never written back.
            return true;
        }

        /// <summary>
        /// Check dữ liệu phụ lục tờ khai chính
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int intCheck = 0;
                // The starting level comes from levelWarning under key 0, or 0 when the key is
                // absent. Level 2 turns the tab pink, 1 yellow and anything else white.
                levelWarning.TryGetValue(0, out intCheck);
                //[25]: Kính gửi
                string strTen_25 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                //[23]: Người nộp thuế
                string strTen_23 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                //[28]: Mã số thuế
                string strTen_28 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                //[40b]: Giá trị 40b
                string strTen_40 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40"));
                //Tính theo CQT check mã số thuế
                int idxColI = odrColI - 1;
                int idxColJ = odrColJ - 1;
                int idxColL = odrColL - 1;
                int idxColK = odrColK - 1;
                int idxColH = odrColH - 1;
                int iRow_pl01_6_ro = 17;
                int iRowct30 = 46;
                int iRowct31 = 47;
                int iRowct34_40b = 65;
                string strGiaTri = sView.Cells[iRow_pl01_6_ro, idxColH].Text;
                double dSoThuePhatSinhTrongKeThuNop = Convert.ToDouble(sView.Cells[iRowct30, idxColJ].Value);
                double dSoThuePhatNopTrongKy = Convert.ToDouble(sView.Cells[iRowct30, idxColL].Value);
                double dSoThueKBXDuocKhauTru = Convert.ToDouble(sView.Cells[iRowct31, idxColJ].Value);
                double dSoThueKBXDuocHoanSoVoi = Convert.ToDouble(sView.Cells[iRowct31, idxColL].Value);
                string strChecked = sView.Cells[iRowct34_40b, idxColK].Text;
                HTKKCMCTTinChungInfo hedearForm = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // The level rises to 2 only when CheckTinhTheoCQT returns true for the offices in
                // the header fetched for this taxpayer. It uses the same cell pairs that
                // AutoBindData_0 passes to ThayDoiTinhTheoCQT.
                if (GeneralFunctions.CheckTinhTheoCQT(hedearForm.maCQTCapCuc, hedearForm.maCQTNoiNop, sView, PeriodInfo, cell11c, cell11cMa, cell11b, cell11bMa, cell11a, cell11aMa, null, cell09, cell10, true, false))
                    intCheck = 2;
                //Check bôi hồng-vàng tab bảng kê
                if (intCheck == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (intCheck == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Check dữ liệu phụ lục 01-2
        /// </summary>
        private void checkPL1_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int intCheck = 0;
                // The starting level comes from key 1. Every failure below sets it to 2, and
                // nothing in this method sets it to 1.
                levelWarning.TryGetValue(1, out intCheck);
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                // Without sheet 1 metadata the method returns before touching the tab colour, so
                // the tab keeps whatever colour it already had.
                if (sInfo == null) return;
                int iTable = 1;
                int iColM_start = 2;
                //Lấy địa chỉ chính
                String sDiaChiHoSo = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String sDiaChiCucThue = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string sText = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[24, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_45"));
                string strNamDuongLich = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                string strNamAmLich = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47"));
                string str5So = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string strChiTiet = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                string strDauSo = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));
                string strTong = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49"));
                string strTyLe = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50"));
                string strTrungMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51"));
                int[] cellZ = GeneralFunctions.ArrayCellId("AG_7");
                int[] cellAA = GeneralFunctions.ArrayCellId("AG_9");
                int iColC = HTKKFile.ColumnLettersToIndex("C");
                int iColE = HTKKFile.ColumnLettersToIndex("E");
                int iColJ = HTKKFile.ColumnLettersToIndex("J");
                int iColM = HTKKFile.ColumnLettersToIndex("M");
                int iColAH = HTKKFile.ColumnLettersToIndex("AH");
                int iColP = HTKKFile.ColumnLettersToIndex("P");
                int iColR = HTKKFile.ColumnLettersToIndex("R");
                int iColT = HTKKFile.ColumnLettersToIndex("T");
                int iColU = HTKKFile.ColumnLettersToIndex("U");
                int iColX = HTKKFile.ColumnLettersToIndex("X");
                int iColAG = HTKKFile.ColumnLettersToIndex("AG");
                if (sInfo != null)
                {
                    //Table 1
                    for (int iBang = 0; iBang < sInfo.Tables.Count; iBang++)
                    {
                        HTKKCMCTableInfo bang = sInfo.Tables[iBang];
                        //Tìm index dòng đầu tiên của phần dữ liệu
                        int idxStartRow = bang.Location.DataLocationTemplateRowStart - 1;
                        String[] listMaTinhCuc = new string[bang.RowsInfo.Cells.Count];

                        //Tìm index dòng chia phần
                        int rowIdxCheckTotal = bang.Header.StaticCells[iTable - 1].CellTemplate.RowIndex;
                        // Header static cell 0 gives the total row, and static cells 1 and 2 give
                        // two header value cells. Their locations are one-based, hence the minus
                        // one. Old marks are removed before testing, so only current failures
                        // remain marked.
                        HTKKFile.RemoveValidate(sView, rowIdxCheckTotal - 1, iColU - 1, false);
                        HTKKFile.RemoveValidate(sView, rowIdxCheckTotal - 1, iColE - 1, false);

                        //Tìm các dòng chia nhỏ
                        int iDienThoai_dong = bang.Header.StaticCells[iTable].CellTemplate.RowIndex, iDienThoai_cot = bang.Header.StaticCells[iTable].CellTemplate.ColIndex;
                        int iPhone_dong = bang.Header.StaticCells[iColM_start].CellTemplate.RowIndex, iPhone_cot = bang.Header.StaticCells[iColM_start].CellTemplate.ColIndex;
                        String sDienThoai = sView.Cells[iDienThoai_dong - 1, iDienThoai_cot - 1].Text;
                        // The code in static cell 2 is required and must be 5, 13 or 14 characters
                        // long. A 13- or 14-character code must also pass
                        // ValidateBase.CheckMaSoThue, while a 5-character code is accepted here
                        // without further test. Each of the three failures uses a different
                        // message text.
                        String sMst = sView.Cells[iPhone_dong - 1, iPhone_cot - 1].Text;

                        //xóa màu Check
                        HTKKFile.RemoveValidate(sView, iPhone_dong - 1, iPhone_cot - 1, false);
                        //Loại bỏ màu của điều kiện bắt buộc nhập
                        if (string.IsNullOrEmpty(sMst))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iPhone_dong - 1, iPhone_cot - 1, sDiaChiHoSo, 0);
                            intCheck = 2;
                        }
                        else
                        {
                            if (sMst.Length != 5 && sMst.Length != 13 && sMst.Length != 14)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iPhone_dong - 1, iPhone_cot - 1, sText, 0);
                                intCheck = 2;
                            }
                            else if (sMst.Length == 13 || sMst.Length == 14)
                            {
                                bool returnChkMst = ValidateBase.CheckMaSoThue(sMst);
                                if (!returnChkMst)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iPhone_dong - 1, iPhone_cot - 1, sDiaChiCucThue, 0);
                                    intCheck = 2;
                                }
                            }
                        }

                        // Column U on the total row must equal exactly 100, compared as a double.
                        // A total of 100 passes, and 99.5 or 100.5 marks the cell.
                        double dTong = Convert.ToDouble(sView.Cells[rowIdxCheckTotal - 1, iColU - 1].Value);
                        if (dTong != 100)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIdxCheckTotal - 1, iColU - 1, strTong, 0);
                            intCheck = 2;
                        }

                        // A table with fewer than two data rows is marked at column E of its total
                        // row.
                        if (bang.RowsValues.Count < 2)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIdxCheckTotal - 1, iColE - 1, strTyLe, 0);
                            intCheck = 2;
                        }

                        //Table 2
                        for (int ndl = 0; ndl < bang.RowsValues.Count; ndl++)
                        {
                            //Xóa các mẫu kiểm tra trên dòng
                            HTKKFile.RemoveValidate(sView, idxStartRow + ndl, iColC - 1, false);
                            HTKKFile.RemoveValidate(sView, idxStartRow + ndl, iColM - 1, false);
                            HTKKFile.RemoveValidate(sView, idxStartRow + ndl, iColP - 1, false);
                            //Lấy các giá trị trên các dòng
                            string sGiaTri_cot_Z = sView.Cells[idxStartRow + ndl, iColAG - 1].Text;
                            string sMaTinh = sView.Cells[idxStartRow + ndl, iColC - 1].Text;
                            string sGiaTri_cot_E = sView.Cells[idxStartRow + ndl, iColE - 1].Text;
                            string sGiaTri_cot_J = sView.Cells[idxStartRow + ndl, iColJ - 1].Text;
                            string sGiaTri_cot_M = sView.Cells[idxStartRow + ndl, iColM - 1].Text;
                            string sGiaTri_cot_AH = sView.Cells[idxStartRow + ndl, iColAH - 1].Text;
                            string sGiaTri_cot_P = sView.Cells[idxStartRow + ndl, iColP - 1].Text;
                            string sGiaTri_cot_R = sView.Cells[idxStartRow + ndl, iColR - 1].Text;
                            double dGiaTri_cot_T = ConvertHelpers.ConvertToDouble(sView.Cells[idxStartRow + ndl, iColT - 1].Value);
                            double dGiaTri_cot_U = ConvertHelpers.ConvertToDouble(sView.Cells[idxStartRow + ndl, iColU - 1].Value);
                            // A row counts as filled when any of C, E, J, M, P or R holds text, or
                            // T or U is nonzero. Only a filled row must have a value in C.
                            bool isEmpty = true;
                            if (!string.IsNullOrEmpty(sMaTinh) || !string.IsNullOrEmpty(sGiaTri_cot_E) || !string.IsNullOrEmpty(sGiaTri_cot_J) || !string.IsNullOrEmpty(sGiaTri_cot_M) || !string.IsNullOrEmpty(sGiaTri_cot_P) || !string.IsNullOrEmpty(sGiaTri_cot_R) || dGiaTri_cot_T != 0 || dGiaTri_cot_U != 0)
                                isEmpty = false;
                            if (!isEmpty)
                            {
                                //Cột C bắt buộc nhập
                                if (string.IsNullOrEmpty(sMaTinh))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxStartRow + ndl, iColC - 1, sDiaChiHoSo, 0);
                                    intCheck = 2;
                                }
                            }

                            // A row with "01" in column AG must also fill M and P, whether or not
                            // it counts as filled above.
                            if (sGiaTri_cot_Z == "01")
                            {
                                if (string.IsNullOrEmpty(sGiaTri_cot_M))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxStartRow + ndl, iColM - 1, sDiaChiHoSo, 0);
                                    intCheck = 2;
                                }
                                if (string.IsNullOrEmpty(sGiaTri_cot_P))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxStartRow + ndl, iColP - 1, sDiaChiHoSo, 0);
                                    intCheck = 2;
                                }
                            }

                            // The count compares column AG with "01" across the whole table, so it
                            // is the same for every row. When two or more rows carry "01", column
                            // C of each row is marked with the duplicate message. This mark does
                            // not raise the tab level.
                            List<Int32> listRow = GeneralFunctions.GetRowIndexInSViewByCompare(sView, bang, iColAG, "01");
                            if (listRow.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxStartRow + ndl, iColC - 1, strTrungMst, 0);
                            }
                        }
                    }
                }
                // Same colour mapping as the other checks, applied to the tab with this sheet's
                // index: 2 pink, 1 yellow, anything else white.
                if (intCheck == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (intCheck == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Check dữ liệu phụ lục 01-3
        /// </summary>
        private void checkPL1_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int odrColAP = HTKKFile.ColumnLettersToIndex("AP");
                int odrColJ = HTKKFile.ColumnLettersToIndex("J");
                int odrColM_pl_1_4 = HTKKFile.ColumnLettersToIndex("M");
                int odrColAI_pl_1_4 = HTKKFile.ColumnLettersToIndex("AI");
                int intCheck = 0;
                levelWarning.TryGetValue(2, out intCheck);
                // A hidden sheet 2 is skipped before its tab colour is touched. The starting level
                // comes from key 2.
                if (!sView.FpSpread.Sheets[2].Visible) return;
                string strMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_45"));
                string strNamDuongLich = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                string strNamAmLich = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47"));
                string str5So = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string strChiTiet = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                string strDauSo = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                HTKKCMCTableInfo bang = sInfo.Tables[0];
                // startRow stays one-based here, and every view access below subtracts one.
                int startRow = bang.Location.DataLocationTemplateRowStart;
                String[] rWord = new string[11];
                for (int ndx = 0; ndx < bang.RowsValues.Count; ndx++)
                {
                    HTKKFile.RemoveValidate(sView, startRow + ndx - 1, odrColJ - 1, false);
                    // Column AP selects the code rule. On a "01" row, a filled J must pass the
                    // tax-code check and must not repeat in table 0. On a "02" row, a filled J
                    // must pass the 5-digit check. Rows with any other AP value skip both rules.
                    string strCheck = sView.Cells[startRow + ndx - 1, odrColAP - 1].Text.Trim();
                    string sMst = sView.Cells[startRow + ndx - 1, odrColJ - 1].Text.Trim();
                    if (strCheck == "01")
                    {
                        if (!string.IsNullOrEmpty(sMst))
                        {
                            bool returnChkMst = ValidateBase.CheckMaSoThue(sMst);
                            if (!returnChkMst)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + ndx - 1, odrColJ - 1, str5So, 0);
                                intCheck = 2;
                            }
                        }
                        // More than one row of table 0 holding this J value marks J on this row.
                        List<Int32> listRow = GeneralFunctions.GetRowIndexInSViewByCompare(sView, ToKhaiInfo.SheetInfos[2].Tables[0], odrColJ, sMst);
                        if (listRow.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow + ndx - 1, odrColJ - 1, strChiTiet, 0);
                            intCheck = 2;
                        }
                    }
                    if (strCheck == "02")
                    {
                        if (!string.IsNullOrEmpty(sMst))
                        {
                            bool isMaNganHangValid = ValidateBase.CheckMaSoThue5So(sMst);
                            if (!isMaNganHangValid)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + ndx - 1, odrColJ - 1, strDauSo, 0);
                                intCheck = 2;
                            }
                        }
                    }
                    // Column AI is compared across table 0 for every row, whatever AP holds. A
                    // repeated AI value marks column M of this row, not column AI.
                    string sMaTinh = sView.Cells[startRow + ndx - 1, odrColAI_pl_1_4 - 1].Text.Trim();
                    string sMDH = sMaTinh + "00";
                    List<Int32> listRow1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, ToKhaiInfo.SheetInfos[2].Tables[0], odrColAI_pl_1_4, sMaTinh);
                    if (listRow1.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + ndx - 1, odrColM_pl_1_4 - 1, strNamAmLich, 0);
                        intCheck = 2;
                    }
                }
                if (intCheck == 2)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (intCheck == 1)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Check dữ liệu phụ lục số 01-6
        /// </summary>
        private void checkPL1_6(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning, int sheetIdx)
        {
            try
            {
                int[] cellF13 = GeneralFunctions.ArrayCellId("F_13");
                int iCol_E_start = HTKKFile.ColumnLettersToIndex("E");
                int iCol_F_end = HTKKFile.ColumnLettersToIndex("F");
                int iCol_R = HTKKFile.ColumnLettersToIndex("R");
                int intCheck = 0;
                levelWarning.TryGetValue(sheetIdx, out intCheck);
                // A hidden sheet is skipped before its tab colour is touched. The starting level
                // comes from the key equal to sheetIdx.
                if (!sView.FpSpread.Sheets[sheetIdx].Visible) return;
                string strMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_45"));
                string strNamDuongLich = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46"));
                string strNamAmLich = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_78"));
                string str5So = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string strChiTiet = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
                string strDauSo = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));
                string strMstSai = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_53"));
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIdx];
                HTKKCMCTableInfo bang = sInfo.Tables[0];
                int startRow = bang.Location.DataLocationTemplateRowStart;
                //Lấy thông tin CQT
                HTKKCMCTTinChungInfo hearderForm = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                for (int ndx = 0; ndx < bang.RowsValues.Count; ndx++)
                {
                    HTKKFile.RemoveValidate(sView, startRow + ndx - 1, iCol_E_start - 1, false);
                    HTKKFile.RemoveValidate(sView, startRow + ndx - 1, iCol_F_end - 1, false);
                    // F13 is read again on every row. It holds the reference code for the
                    // ten-character prefix rule below.
                    string maTinhThanh = sView.Cells[cellF13[1], cellF13[0]].Text.Trim();
                    string sMst = sView.Cells[startRow + ndx - 1, iCol_E_start - 1].Text.Trim();
                    // Codes of any length other than 5 go through the full tax-code check, and
                    // codes of exactly 5 characters go through the 5-digit check. An empty code
                    // skips both checks.
                    if (!string.IsNullOrEmpty(sMst) && sMst.Length != 5)
                    {
                        bool returnChkMst = ValidateBase.CheckMaSoThue(sMst);
                        if (!returnChkMst)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow + ndx - 1, iCol_E_start - 1, str5So, 0);
                            intCheck = 2;
                        }
                    }
                    if (!string.IsNullOrEmpty(sMst) && sMst.Length == 5)
                    {
                        bool isMaNganHangValid = ValidateBase.CheckMaSoThue5So(sMst);
                        if (!isMaNganHangValid)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow + ndx - 1, iCol_E_start - 1, strDauSo, 0);
                            intCheck = 2;
                        }
                    }
                    // The first 10 characters of each code of 10 or more characters must match F13
                    // when F13 has 10 or more characters too.
                    if (!string.IsNullOrEmpty(sMst) && sMst.Length >= 10 && maTinhThanh.Length >= 10 && sMst.Substring(0, 10) != maTinhThanh.Substring(0, 10))
                    {
                        // Example: with F13 "1234567890", a row code "1234567890123" passes the
                        // prefix rule and "9876543210123" is marked. A code of 9 characters skips
                        // the rule.
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + ndx - 1, iCol_E_start - 1, strMstSai, 0);
                        intCheck = 2;
                    }
                    // A value repeated in column E of table 0 marks this row with the duplicate
                    // message and sets the level to 2.
                    List<Int32> listRow = GeneralFunctions.GetRowIndexInSViewByCompare(sView, ToKhaiInfo.SheetInfos[sheetIdx].Tables[0], iCol_E_start, sMst);
                    if (listRow.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + ndx - 1, iCol_E_start - 1, strChiTiet, 0);
                        intCheck = 2;
                    }
                    string sMaTinh = sView.Cells[startRow + ndx - 1, iCol_R - 1].Text.Trim();
                    string sMDH = sMaTinh + "00";
                }
                if (intCheck == 2)
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = Color.Pink;
                else if (intCheck == 1)
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[sheetIdx].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Check dữ liệu phụ lục số 08/mgt
        /// </summary>
        private void checkPL_MGT_ND43(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int intCheck = 0;
                // The starting level comes from key 5, the reduction sheet's index.
                levelWarning.TryGetValue(sheetIdxPL_MGT, out intCheck);
                if (!sView.FpSpread.Sheets[sheetIdxPL_MGT].Visible) return;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetIdxPL_MGT];
                HTKKCMCTableInfo bang = sInfo.Tables[0];
                // startRow_pl is already zero-based, so the accesses below add only the row
                // offset.
                int startRow_pl = bang.Location.DataLocationTemplateRowStart - 1;
                String[] rWord = new string[7];
                double _tongSoTienThueGTGTThueSuat5 = 0;
                double _tongSoTienThueGTGTThueSuat10 = 0;
                //Load dữ liệu bảng 1
                for (int ndx_pl = 0; ndx_pl < bang.RowsValues.Count; ndx_pl++)
                {
                    rWord[0] = sView.Cells[startRow_pl + ndx_pl, odrColC - 1].Text;
                    // D, F and G are read through Convert.ToString, which gives an empty string
                    // for an empty cell.
                    rWord[1] = Convert.ToString(sView.Cells[startRow_pl + ndx_pl, odrColD - 1].Value);
                    rWord[2] = sView.Cells[startRow_pl + ndx_pl, odrColE - 1].Text;
                    rWord[3] = Convert.ToString(sView.Cells[startRow_pl + ndx_pl, odrColF - 1].Value);
                    rWord[4] = Convert.ToString(sView.Cells[startRow_pl + ndx_pl, odrColG - 1].Value);
                    rWord[6] = sView.Cells[startRow_pl + ndx_pl, odrColI - 1].Text;
                    HTKKFile.RemoveValidate(sView, startRow_pl + ndx_pl, odrColC - 1, false);
                    HTKKFile.RemoveValidate(sView, startRow_pl + ndx_pl, odrColD - 1, false);
                    HTKKFile.RemoveValidate(sView, startRow_pl + ndx_pl, odrColE - 1, false);

                    // Column I's text picks the rate. Rows reading "5" add column G to the 5
                    // total, and rows reading "10" add it to the 10 total. Any other text, such as
                    // "5.0", adds to neither total.
                    if (rWord[6] == "5")
                    {
                        _tongSoTienThueGTGTThueSuat5 += ConvertHelpers.ConvertToDouble(rWord[4]);
                    }
                    if (rWord[6] == "10")
                    {
                        _tongSoTienThueGTGTThueSuat10 += ConvertHelpers.ConvertToDouble(rWord[4]);
                    }
                    //Tên hàng hóa - dịch vụ bán ra(TH3.3((in) * 3 %))
                    if (string.IsNullOrEmpty(rWord[0]))
                    {
                        // Column C must hold text; the message comes from E32 of this sheet.
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_pl + ndx_pl, odrColC - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")), 0);
                        intCheck = 2;
                    }
                    //Số lượng thuế GTGT(TH3.2((in) * 0 %))
                    if (ConvertHelpers.ConvertToDouble(rWord[1]) == 0)
                    {
                        // Column D must convert to a nonzero number, so an empty D and a D of 0
                        // are marked the same way.
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_pl + ndx_pl, odrColD - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")), 0);
                        intCheck = 2;
                    }
                    //Số tiền thuế GTGT(TH3.2 ((in) * 1 %))
                    if (string.IsNullOrEmpty(rWord[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow_pl + ndx_pl, odrColE - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")), 0);
                        intCheck = 2;
                    }
                }
                // check
                SheetView sViewToKhai = sView.FpSpread.Sheets[0];
                int[] cellL47 = GeneralFunctions.ArrayCellId("L_47");
                int[] cellL48 = GeneralFunctions.ArrayCellId("L_48");
                int[] cellJ47 = GeneralFunctions.ArrayCellId("J_47");
                int[] cellJ48 = GeneralFunctions.ArrayCellId("J_48");
                double _tongCongGiamThueGTGT = ConvertHelpers.ConvertToDouble(sViewToKhai.Cells[cellL47[1], cellL47[0]].Value);
                double _tongSoPhaiNopSauGiam = ConvertHelpers.ConvertToDouble(sViewToKhai.Cells[cellL48[1], cellL48[0]].Value);
                double _tongThueGTGTThueSuat5 = ConvertHelpers.ConvertToDouble(sViewToKhai.Cells[cellJ47[1], cellJ47[0]].Value);
                double _tongThueGTGTThueSuat10 = ConvertHelpers.ConvertToDouble(sViewToKhai.Cells[cellJ48[1], cellJ48[0]].Value);
                // L47 on the main sheet must equal five percent of J47 minus this sheet's 5-rate
                // total, compared exactly. Example: J47 = 1,000,000 and a 5-rate total of 20,000
                // require L47 = 50,000 - 20,000 = 30,000. A match removes any mark on L47.
                if (_tongCongGiamThueGTGT == (_tongThueGTGTThueSuat5 * 0.05 - _tongSoTienThueGTGTThueSuat5))
                {
                    HTKKFile.RemoveValidate(sViewToKhai, cellL47[1], cellL47[0], false);
                }
                else
                {
                    // A mismatch adds a yellow warning unless L47 is already pink, so an earlier
                    // error mark is not replaced. This warning does not change the tab level of
                    // sheet 5.
                    if (sViewToKhai.Cells[cellL47[1], cellL47[0]].BackColor != Color.Pink)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewToKhai, cellL47[1], cellL47[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33")));
                    }
                }

                if (intCheck == 2)
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = Color.Pink;
                else if (intCheck == 1)
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[sheetIdxPL_MGT].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Các sự kiện bắt ở FormClick
        /// <summary>
        /// Kiểm tra table 01-2_GTGT, khi thêm bảng phụ lục sẽ có lưu ý đối với số thông báo 0009
        /// </summary>
        public bool CheckAddAppendix1(FpSpread winFpSpread, SheetView sView)
        {
            //Nếu CT21 được chọn thì hiển thị cảnh báo và không cho thêm phụ lục
            try
            {
                // CT21 on the main sheet decides the result. When it is ticked, message 01GTGT0009
                // is shown and false is returned, so the caller should not add the table. The
                // value is cast straight to bool; anything that is not a bool throws, and the
                // exception is logged and rethrown to the caller.
                var obj = winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if ((bool)obj)
                {
                    frmMessage frmMsg = new frmMessage("01GTGT0009"
                              , ""
                              , "3"
                              , "Cảnh báo");
                    frmMsg.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Kiểm tra table 01-2_GTGT, khi thêm bảng phụ lục sẽ có lưu ý đối với số thông báo 0009
        /// </summary>
        public bool CheckAddAppendix2(FpSpread winFpSpread, SheetView sView)
        {
            //Nếu CT21 được chọn thì hiển thị cảnh báo và không cho thêm phụ lục
            try
            {
                // Same test and same message as CheckAddAppendix1.
                var obj = winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if ((bool)obj)
                {
                    frmMessage frmMsg = new frmMessage("01GTGT0009"
                              , ""
                              , "3"
                              , "Cảnh báo");
                    frmMsg.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Kiểm tra table 01-3_GTGT, khi thêm bảng phụ lục sẽ có lưu ý đối với số thông báo 0010
        /// </summary>
        public bool CheckAddAppendix3(FpSpread winFpSpread, SheetView sView)
        {
            //Nếu CT21 được chọn thì hiển thị cảnh báo và không cho thêm phụ lục
            try
            {
                // Same CT21 test, but a ticked box shows message 01GTGT0010.
                var obj = winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if ((bool)obj)
                {
                    frmMessage frmMsg = new frmMessage("01GTGT0010"
                              , ""
                              , "3"
                              , "Cảnh báo");
                    frmMsg.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Kiểm tra table 01-6_GTGT, khi thêm bảng phụ lục sẽ có lưu ý đối với số thông báo 0009
        /// </summary>
        public bool CheckAddAppendix4(FpSpread winFpSpread, SheetView sView)
        {
            //Nếu CT21 được chọn thì hiển thị cảnh báo và không cho thêm phụ lục
            try
            {
                // Same test and same message as CheckAddAppendix1.
                var obj = winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if ((bool)obj)
                {
                    frmMessage frmMsg = new frmMessage("01GTGT0009"
                              , ""
                              , "3"
                              , "Cảnh báo");
                    frmMsg.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Các sự kiện bắt ở Refresh - Clear Data
        /// <summary>
        /// Hàm reset lại dữ liệu sau khi upto date chương trình
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // No key lists are kept for sheet 1, so only the appendix flags are refreshed.
            try
            {
                //Xác định xem có dữ liệu phụ lục không để set giá trị vào một số ô
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm clear data
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                //Xác định xem có dữ liệu phụ lục không để set giá trị vào một số ô
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm reset lại dữ liệu sau khi upto date chương trình
        /// </summary>
        public void Refresh_2(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Both key lists of sheet 2 are emptied before the flags are set.
            // UpdateAllChoTongTheoTinhDuLieuCu is the method that fills the old-row list again.
            try
            {
                //Xác định xem có dữ liệu phụ lục không để set giá trị vào một số ô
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
        /// Hàm clear data
        /// </summary>
        public void ClearData_2(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Same clearing as Refresh_2: both sheet 2 lists, then the flags.
            try
            {
                //Xác định xem có dữ liệu phụ lục không để set giá trị vào một số ô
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
        /// Hàm reset lại dữ liệu sau khi upto date chương trình
        /// </summary>
        public void Refresh_3(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Both key lists of sheet 3 are emptied before the flags are set.
            try
            {
                //Xác định xem có dữ liệu phụ lục không để set giá trị vào một số ô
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
        /// Hàm clear data
        /// </summary>
        public void ClearData_3(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Same clearing as Refresh_3.
            try
            {
                //Xác định xem có dữ liệu phụ lục không để set giá trị vào một số ô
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
        /// Hàm reset lại dữ liệu sau khi upto date chương trình
        /// </summary>
        public void Refresh_4(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Both key lists of sheet 4 are emptied before the flags are set.
            try
            {
                //Xác định xem có dữ liệu phụ lục không để set giá trị vào một số ô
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
        /// Hàm clear data
        /// </summary>
        public void ClearData_4(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Same clearing as Refresh_4.
            try
            {
                //Xác định xem có dữ liệu phụ lục không để set giá trị vào một số ô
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
        /// ClearData Phụ lục 5
        /// </summary>
        public void ClearData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // This uses the ToKhaiInfo saved in AutoBindData_0, not the parameter.
                // AutoBindData_0 must have run before this.
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refresh Phụ lục 5
        /// </summary>
        public void Refresh_5(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // The flags come first and L48 second, because TinhCt33TrenToKhai decides from T9,
                // which SetCoPhuLucHayKhong has just written. In the reverse order L48 would
                // follow the previous flags. The saved ToKhaiInfo is used here, as in ClearData_5.
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// ClearData Phụ lục 6
        /// </summary>
        public void ClearData_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Same order and same saved ToKhaiInfo as Refresh_5.
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refresh Phụ lục 6
        /// </summary>
        public void Refresh_6(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Same order and same saved ToKhaiInfo as Refresh_5.
                SetCoPhuLucHayKhong(winFpSpread.Sheets[0], _ToKhaiInfo);
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Các sự kiện bắt ButtonClick
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet, out bool Obj)
        {
            // Obj is assigned first, so the out parameter holds false even when an exception is
            // caught.
            Obj = false;

            try
            {
                int col = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int row = winFpSpread.ActiveSheet.ActiveRowIndex;

                // Only the CT21 position is acted on, tested on whichever sheet is active. Obj
                // becomes true only when the user confirmed ticking CT21; unticking, declining and
                // clicks elsewhere all leave it false.
                if (col == CellId_ct21[0] & row == CellId_ct21[1])
                {
                    Obj = XuLyCheckboxCt21(winFpSpread, false, ToKhaiInfo, TTinChung.mst, DicSheet);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        #endregion

        #region Các sự kiện bắt ButtonClick phụ lục 
        /// <summary>
        /// Các sự kiện bắt ButtonClick cho phụ lục 5-6
        /// </summary>
        public void ButtonClick_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                //Bảng kê phụ lục BLuat_doanh_thu_gtgt
                if (idxRow == 0 && idxCol == 2)
                {
                    // Row 0, column 2 is the button cell; a click anywhere else on this sheet does
                    // nothing.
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
        /// Các sự kiện bắt ButtonClick cho phụ lục 5-6
        /// </summary>
        public void ButtonClick_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                //Bảng kê phụ lục BLuat_doanh_thu_gtgt
                if (idxRow == 0 && idxCol == 2)
                {
                    // Same button cell as ButtonClick_5, but a different workbook template is
                    // opened.
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_23_24_GTGT_TT80.xls");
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
        /// Hiển thị Bảng kê lên client
        /// </summary>
        /// <param name="sFileName">Tên file cần show</param>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template is copied from the excel subfolder of the templates folder into the
                // user's temp folder, overwriting any earlier copy. The copy is then opened with
                // the program the system associates with its extension, so edits affect only the
                // copy. Any failure is logged, and message 0433 is shown instead of being
                // rethrown.
                string sTempPath = (System.IO.Path.GetTempPath() + sFileName);
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, (System.IO.Path.GetTempPath() + sFileName), true);
                Process.Start(sTempPath);//Open dialog windown
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage frmMsg = new frmMessage("0433"
                                                , "3"
                                                , ""
                                                , "Thông báo");

                frmMsg.ShowDialog();
            }
        }
        #endregion

        #region Các sự kiện bắt CellChange
        /// <summary>
        /// Các sự kiện bắt CellChange
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // P47 supplies the value copied into CT31 when CT30 changes.
                int[] pl03_ctMax = GeneralFunctions.ArrayCellId("P_47");

                //Xử lý chỉ tiêu 40
                XuLyChiTieu40(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], false);

                // Rule 40 is applied again on every change, before this sheet test. iRow and iCol
                // are one-based, so they are compared with the zero-based CellId_ pairs through a
                // difference of one.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    ////Chú thích: Kiểm tra dòng có bằng ct22 và cột có bằng ct22
                    if (iRow - 1 == CellId_ct22[1] & iCol - 1 == CellId_ct22[0])
                    {
                        ////Kiểm tra giá trị cell
                        if (winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Text == "")
                            winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Value = 0;
                    }
                    ////Chú thích: Nếu tổng cột của ct30 thay đổi, set giá trị của ct31 cũng thay đổi
                    if (iRow == CellId_ct30[1] + 1 && iCol == CellId_ct30[0] + 1)
                        winFpSpread.Sheets[0].Cells[CellId_ct31[1], CellId_ct31[0]].Value = winFpSpread.Sheets[0].Cells[pl03_ctMax[1], pl03_ctMax[0]].Value;
                    // The grouped tables of sheet 2 are rebuilt in full after every main-sheet
                    // edit, whichever cell changed.
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);
                    // A change at CT32 (J48) recomputes L48 from the appendix flags.
                    if (iRow == CellId_ct32[1] + 1 && iCol == CellId_ct32[0] + 1)
                        TinhCt33TrenToKhai(winFpSpread.Sheets[0]);

                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Các sự kiện bắt CellChange
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                SheetView sView = winFpSpread.Sheets[1];
                int odrColC = HTKKFile.ColumnLettersToIndex("C");
                int odrColE = HTKKFile.ColumnLettersToIndex("E");
                int odrColJ = HTKKFile.ColumnLettersToIndex("J");
                int odrColM = HTKKFile.ColumnLettersToIndex("M");
                int odrColAH = HTKKFile.ColumnLettersToIndex("AH");
                int odrColP = HTKKFile.ColumnLettersToIndex("P");
                int odrColR = HTKKFile.ColumnLettersToIndex("R");
                int odrColAJ = HTKKFile.ColumnLettersToIndex("AJ");
                int odrColS = HTKKFile.ColumnLettersToIndex("S");
                int odrColAK = HTKKFile.ColumnLettersToIndex("AK");
                int odrColT = HTKKFile.ColumnLettersToIndex("T");
                int odrColU = HTKKFile.ColumnLettersToIndex("U");
                int odrColX = HTKKFile.ColumnLettersToIndex("X");
                int odrColAG = HTKKFile.ColumnLettersToIndex("AG");
                int odrColAO = HTKKFile.ColumnLettersToIndex("AO");
                int odrColAP = HTKKFile.ColumnLettersToIndex("AP");
                int odrColAM = HTKKFile.ColumnLettersToIndex("AM");
                int odrColAN = HTKKFile.ColumnLettersToIndex("AN");
                int[] cellZ = GeneralFunctions.ArrayCellId("AG_7");
                int[] cellAA = GeneralFunctions.ArrayCellId("AG_9");
                // The message for a duplicate code comes from column E, zero-based row 50, of the
                // last sheet.
                string sDdVanBan = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[50, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                //Update tổng cột 10, 12
                if (iCol == odrColC || iCol == odrColT)
                {
                    // A change in C or T recomputes child rows from T into AO, and a change in C
                    // or J recomputes them from J into AP, so a change in C triggers both.
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, -1, -1, odrColT, odrColAO, 0);
                }

                if (iCol == odrColC || iCol == odrColJ)
                {
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, -1, -1, odrColJ, odrColAP, 0);
                }

                //Update tổng cột 12, 14
                if (iCol == odrColT || iCol == odrColU)
                {
                    foreach (var table in sInfo.Tables)
                    {
                        if (table.TableName == "01_2_GTGT")
                        {
                            int row_cop = table.Header.StaticCells[0].CellTemplate.RowIndex;
                            int sTableStartRow = table.Location.DataLocationTemplateRowStart;
                            double sum_diff = GeneralFunctions.CalculateColSumTable(sView, table, odrColU);
                            // The U total of the table named "01_2_GTGT" is written at zero-based
                            // row DataLocationTemplateRowStart - 2, the row just above the first
                            // data row. Example: data starting at spreadsheet row 12 puts the
                            // total in row 11.
                            sView.Cells[sTableStartRow - 2, odrColU - 1].Value = sum_diff;
                        }
                    }
                }

                //Lấy cqt trên table tương ứng
                if (iCol == odrColM)
                {
                    // A change in M looks up tax offices from the province code in AH of the same
                    // row and writes them into R/AJ and S/AK. iRow is passed still one-based.
                    string msg1 = sView.Cells[(int)iRow - 1, odrColAH - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, msg1, (int)iRow, odrColR, odrColAJ, odrColS, odrColAK, false);
                }

                //Check mst trùng
                int idxTableI = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                List<Int32> listRow1 = new List<int>();
                // A row outside every table leaves the list empty, so no duplicate mark can
                // follow.
                if (idxTableI >= 0)
                    listRow1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sInfo.Tables[idxTableI], odrColAG, "01");
                if (iCol == odrColC)
                {
                    if (listRow1.Count > 1)
                    {
                        // This mark changes no tab colour; tab colours are set only during
                        // validation.
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, odrColC - 1, sDdVanBan, 0);
                    }
                }

                //Tổng cột 10, 12 của phụ lục 1.2
                if (iCol == odrColT || iCol == odrColU)
                    TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Các sự kiện bắt CellChange
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                int odrColC = HTKKFile.ColumnLettersToIndex("C");
                int odrColJ = HTKKFile.ColumnLettersToIndex("J");
                int odrColAQ = HTKKFile.ColumnLettersToIndex("AQ");
                int odrColM = HTKKFile.ColumnLettersToIndex("M");
                int odrColAI = HTKKFile.ColumnLettersToIndex("AI");
                int odrColR = HTKKFile.ColumnLettersToIndex("R");
                int odrColAK = HTKKFile.ColumnLettersToIndex("AK");
                int odrColT = HTKKFile.ColumnLettersToIndex("T");
                int odrColAL = HTKKFile.ColumnLettersToIndex("AL");
                int[] cel16 = GeneralFunctions.ArrayCellId("J_16");

                // A change in C or J recomputes child rows from J into AQ.
                if (iCol == odrColC || iCol == odrColJ)
                {
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, -1, -1, odrColJ, odrColAQ, 0);
                }

                if (iCol == odrColM)
                {
                    // A change in M looks up offices from the province code in AI and writes them
                    // into R/AK and T/AL.
                    string msg1 = sView.Cells[(int)iRow - 1, odrColAI - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, msg1, (int)iRow, odrColR, odrColAK, odrColT, odrColAL, false);
                }

                #region Cập nhật công thức bên sheet 01
                // An edit on the row of J16 rebuilds sheet 2 in full; anywhere else, only the work
                // tied to the changed column runs.
                if (iRow == (cel16[1] + 1))
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);
                else
                    TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, (int)iCol);
                #endregion

                if (iCol == odrColC)
                {
                    // A new value in C makes the helper re-evaluate which cells of the declaration
                    // are locked and unlocked.
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Các sự kiện bắt CellChange
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[3];
                SheetView sView = winFpSpread.Sheets[3];
                int[] pl03_ct1 = GeneralFunctions.ArrayCellId("O_15");
                int[] pl03_ct2 = GeneralFunctions.ArrayCellId("O_16");
                int odrColF = HTKKFile.ColumnLettersToIndex("F"); //Tỉnh thành phố;
                int odrColR = HTKKFile.ColumnLettersToIndex("R"); //Mã số thuế;
                int odrColH = HTKKFile.ColumnLettersToIndex("H"); //Cột số 7 Mã cqt nội tỉnh;
                int odrColT = HTKKFile.ColumnLettersToIndex("T");
                int odrColI = HTKKFile.ColumnLettersToIndex("I"); //Cột số 9 Mã cqt ngoài tỉnh;
                int odrColU = HTKKFile.ColumnLettersToIndex("U"); //Cột số T17;
                int odrColN = HTKKFile.ColumnLettersToIndex("N"); //Cột số 13 (Cột số 19);
                int odrColP = HTKKFile.ColumnLettersToIndex("P"); //Cột số 15 (Cột số 21);
                int odrColZ = HTKKFile.ColumnLettersToIndex("Z"); //Cột số 19 (Cột số 20);
                int odrColAA = HTKKFile.ColumnLettersToIndex("AA"); //Cột số 21 (Cột số 23);

                int odrColD = HTKKFile.ColumnLettersToIndex("D");
                int odrColRidx = HTKKFile.ColumnLettersToIndex("R");

                if (iCol == odrColF)
                {
                    // A change in F reads the province code from R and writes the matching offices
                    // into H/T and I/U.
                    string sMaTinh = sView.Cells[(int)iRow - 1, odrColR - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, sMaTinh, (int)iRow, odrColH, odrColT, odrColI, odrColU, false);
                }
                // An edit on the rows of O15 or O16 forces a full rebuild of sheet 3.
                if (iRow == (pl03_ct1[1] + 1) || iRow == (pl03_ct2[1] + 1))
                    TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);
                else
                    TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, (int)iCol);

                // Sign-based placement and renumbering of table 1 run after every edit of this
                // sheet, because TinhTongTheoTinhPl01_3 does not renumber.
                TinhCot_17_21_Pl_01_6CSSX(sView, sInfo);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Các sự kiện bắt CellChange
        /// </summary>
        public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[4];
                SheetView sView = winFpSpread.Sheets[4];
                int[] pl03_ct1 = GeneralFunctions.ArrayCellId("N_15");
                int odrColF = HTKKFile.ColumnLettersToIndex("F");
                int odrColRidx = HTKKFile.ColumnLettersToIndex("Q");
                int odrColH = HTKKFile.ColumnLettersToIndex("H");
                int odrColS = HTKKFile.ColumnLettersToIndex("S");
                int odrColI = HTKKFile.ColumnLettersToIndex("I");
                int odrColT = HTKKFile.ColumnLettersToIndex("T");
                int sColN = HTKKFile.ColumnLettersToIndex("N");
                int odrColP = HTKKFile.ColumnLettersToIndex("P");
                int odrColD = HTKKFile.ColumnLettersToIndex("D");
                int odrColQ = HTKKFile.ColumnLettersToIndex("Q");

                if (iCol == odrColF)
                {
                    // A change in F reads the province code from Q and writes the matching offices
                    // into H/S and I/T.
                    string sMaTinh = sView.Cells[(int)iRow - 1, odrColRidx - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, sMaTinh, (int)iRow, odrColH, odrColS, odrColI, odrColT, false);
                }

                // An edit on the row of N15 forces a full rebuild of sheet 4.
                if (iRow == (pl03_ct1[1] + 1))
                    TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);
                else
                    TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, (int)iCol);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Các sự kiện bắt CellChange
        /// </summary>
        public void CellChange_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Any edit on sheet 5 recomputes L48. The flags are not refreshed here, so T9 must
                // already be current.
                TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Các sự kiện bắt CellChange phụ lục 01/4
        /// </summary>
        public void CellChange_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int odrColD = HTKKFile.ColumnLettersToIndex("D");
                // Only edits in column D copy J9 of sheet 6 into J48 of the main sheet. J48 is
                // updated before L48 is recalculated.
                if (iCol == odrColD)
                {
                    TinhLaiChiTieu32_TK(winFpSpread, ToKhaiInfo);
                    TinhCt33TrenToKhai(winFpSpread.Sheets[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Full rebuild of the grouped tables of sheet 4, with renumbering of table 1; errors are
        /// logged.
        /// </summary>
        public void UpdateFormula_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                //Tổng theo từng tỉnh của PL 01-6 DVVT
                TinhTongTheoTinhPl01_4(winFpSpread, ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region Phần xử lý hàm
        /// <summary>
        /// Xử lý Ck Cit21
        /// </summary>
        /// <param name="isBindData">false nếu bắn sự kiện click, true nếu bind dữ liệu</param>
        private bool XuLyCheckboxCt21(FpSpread winFpSpread, bool isBindData, HTKKCMCToKhaiInfo ToKhaiInfo, string mstNNT, Dictionary<string, int> DicSheet)
        {
            try
            {
                int iColI = HTKKFile.ColumnLettersToIndex("I") - 1;
                // An empty CT21 cell counts as unticked.
                bool obj = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value);
                // The twelve main-sheet cells governed by CT21, joined by "###" and split below.
                string sArrCellId = "J_40###L_40###J_41###L_41###L_42###J_44###J_46###J_47###L_47###J_48###L_48###J_49";
                string delimiters = "###";
                string[] arrCellId = sArrCellId.Split(new string[] { delimiters }, StringSplitOptions.None);

                SheetView sView = winFpSpread.Sheets[0];

                // FarPoint enforces Locked only while the sheet is protected, so protection is
                // switched on before any lock is set.
                winFpSpread.Sheets[0].Protect = true;

                #region Hỏi xác nhận
                // obj is already a bool, and parsing its string gives back the same value.
                if (bool.Parse(obj.ToString()))
                {
                    DialogResult result = DialogResult.Yes;
                    // The confirmation appears only for clicks. In bind mode result stays Yes, so
                    // a ticked CT21 loaded from data locks its cells without asking.
                    if (!isBindData) //Chỉ in ra thông báo khi click checkbox, bind dữ liệu lên sẽ không hiển thị
                        result = MessageBox.Show("NNT chỉ được kê khai các chỉ tiêu: [22], [37], [38], [39a], [40b], [42]. Các chỉ tiêu còn lại khóa không cho kê khai. Bạn có tiếp tục thực hiện không?", "Thong bao", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        for (int i = 0; i < arrCellId.Length; i++)
                        {
                            int[] id = GeneralFunctions.ArrayCellId(arrCellId[i]);
                            // Each locked cell is also set to 0, so no earlier amount remains in a
                            // field the user can no longer edit.
                            sView.Cells[id[1], id[0]].Locked = true;
                            sView.Cells[id[1], id[0]].Value = 0;
                        }
                        // Only a confirmed click returns true. Bind mode falls through to false
                        // even after locking, and declining unticks CT21 and also returns false.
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
                    // Unticking only unlocks the twelve cells. The zeros written when CT21 was
                    // ticked stay in place.
                    for (int i = 0; i < arrCellId.Length; i++)
                    {
                        int[] id = GeneralFunctions.ArrayCellId(arrCellId[i]);
                        sView.Cells[id[1], id[0]].Locked = false;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors go to the caller: AutoBindData_0 and ButtonClick_0 both log them.
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// Hàm xử lý chỉ tiêu 40a
        /// </summary>
        private void XuLyChiTieu40(SheetView sView, HTKKCMCSheetInfo sInfoTK, bool isBindData)
        {
            try
            {
                double fVal = 0;
                // Zero-based rows 58 and 60 are spreadsheet rows 59 and 61 in column L. A nonzero
                // L59 forces L61 to 0 and locks it; an L59 of 0 or empty unlocks L61 and keeps its
                // value. Example: L59 = 200 sets L61 to 0 and locks it.
                int hang = 58;
                int odrCol40 = HTKKFile.ColumnLettersToIndex("L") - 1;

                fVal = ConvertHelpers.ConvertToDouble(sView.Cells[hang, odrCol40].Value);
                int hang_40b = 60;
                if (fVal != 0)
                {
                    sView.Cells[hang_40b, odrCol40].Value = 0;
                    sView.Cells[hang_40b, odrCol40].Locked = true;
                }
                else
                {
                    sView.Cells[hang_40b, odrCol40].Locked = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Hàm xử lý lấy Số thuế còn được khấu trừ kỳ trước chuyển sang
        /// </summary>
        private double? GetPreperiod_CT43Value(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                double? val = null;

                //Lấy tên file kỳ trước
                List<string> lstFiles = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                // Saved declarations are searched for in the taxpayer's own folder under the
                // data-files directory.
                string pathData = HTKKConfig.DATAFILES + @"\" + headerInfo.mst;
                DirectoryInfo dir = new DirectoryInfo(pathData);

                // Only type "C" declarations look for a carried-over value. Any other type, a
                // missing folder, an empty candidate list or an empty folder returns null.
                bool isCheckToKhaiBoSung = periodInfo.LoaiToKhai.Equals("C");
                if (!dir.Exists || isCheckToKhaiBoSung == false)
                {
                    /*chua có thư mục dữ liệu*/
                }
                else if (lstFiles.Count > 0)
                {
                    FileInfo[] files = dir.GetFiles();
                    if (files.Length > 0)
                    {
                        bool found = false;
                        string sVal;
                        // Candidate names are tried in the order GetPreperiodFileName_ThangQuy
                        // returns them. The first folder file whose name contains a candidate ends
                        // the search, even when its L_62 value is empty, in which case null is
                        // returned. Example: with candidates a and b and a folder holding only a b
                        // file, L_62 is read from the b file.
                        foreach (string tfile in lstFiles)
                        {
                            foreach (FileInfo fileInfo in files)
                            {
                                if (fileInfo.Name.Contains(tfile))
                                {
                                    sVal = GeneralFunctions.GetValueInXml(pathData + "\\" + fileInfo.Name, "L_62");
                                    if (!string.IsNullOrEmpty(sVal))
                                    {
                                        val = Convert.ToDouble(sVal);
                                    }
                                    found = true;
                                    break;
                                }
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                    }
                }

                return val;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lay nam hien thoi
        /// </summary>
        public int GetDefaultYear()
        {
            // Year of the local machine clock.
            return DateTime.Now.Year;
        }

        /// <summary>
        /// Tim kiem tieu muc hach toan
        /// </summary>
        private string getTenNNKD(string maNNKD)
        {
            // Looks up the business-line name in Catalogue_DM_NNKD.xml. An Item whose Value splits
            // on "###" into at least three parts, with "01_GTGT_TT80" first and the code second,
            // gives the third part. Example: "01_GTGT_TT80###05###Name" looked up with code "05"
            // returns "Name". No match returns an empty string.
            string tenNnkd = "";
            XmlDataDocument xmldoc = new XmlDataDocument();
            xmldoc.XmlResolver = null;
            FileStream fs = new FileStream(HTKKConfig.INTERFACE_INI + @"\Catalogue_DM_NNKD.xml", FileMode.Open, FileAccess.Read);
            //Sửa dùng cả cho lá + nhánh
            xmldoc.Load(fs);
            XmlNodeList xmlnode = xmldoc.GetElementsByTagName("Item");

            Dictionary<string, string> DicNganhNghe = new Dictionary<string, string>();
            foreach (XmlNode xn in xmlnode)
            {
                string Value = xn.Attributes["Value"].Value;
                string[] dulieu = Regex.Split(Value, "###");
                if (dulieu.Length < 3)
                {
                    //Skip
                }
                else
                {
                    if (maNNKD == dulieu[1] && dulieu[0] == "01_GTGT_TT80")
                    {
                        tenNnkd = dulieu[2];
                        break;
                    }
                }
            }
            return tenNnkd;
        }
        #endregion

        #region Phần hàm lưu dữ liệu và in ToKhaiInfo 01-1/GTGT

        /// <summary>
        /// Rewrites totals [13] and [14] of sheet 1. It always returns true; errors are logged.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Tổng cột 10, 12 của phụ lục 1.2
                TinhLaiTongCot10_12_PL01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the grouped tables of sheet 2 in full and renumbers table 1. It always returns
        /// true.
        /// </summary>
        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Tổng phần tiêu chí chính
                TongTheoTungTinhPL_01_2(winFpSpread, ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        /// <summary>
        /// Runs the same steps for sheet 3 that CellChange_3 runs after an edit: full rebuild,
        /// sign-based placement, then renumbering. It always returns true.
        /// </summary>
        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[3];
                SheetView sView = winFpSpread.Sheets[3];
                TinhTongTheoTinhPl01_3(winFpSpread, ToKhaiInfo, -1);

                TinhCot_17_21_Pl_01_6CSSX(sView, sInfo);
                //Cập nhật lại giá trị số thứ tự
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        /// <summary>
        /// Hàm tính tổng phần tiêu chí chính của PL 01-3
        /// </summary>
        public void TinhTongTheoTinhPl01_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfoTkc = ToKhaiInfo.SheetInfos[3];
                SheetView sViewTkc = winFpSpread.Sheets[3];

                // iCol is the one-based changed column, or a negative value for a full rebuild.
                // Missing metadata or view returns at once.
                if (sInfoTkc == null || sViewTkc == null)
                    return;
                int odrColF = HTKKFile.ColumnLettersToIndex("F");
                int odrColR = HTKKFile.ColumnLettersToIndex("R");
                int odrColK = HTKKFile.ColumnLettersToIndex("K");
                int odrColL = HTKKFile.ColumnLettersToIndex("L");
                int odrColN = HTKKFile.ColumnLettersToIndex("N");
                int odrColP = HTKKFile.ColumnLettersToIndex("P");
                int odrColZ = HTKKFile.ColumnLettersToIndex("Z");
                int odrColAA = HTKKFile.ColumnLettersToIndex("AA");
                int odrColD = HTKKFile.ColumnLettersToIndex("D");
                int odrColRidx = HTKKFile.ColumnLettersToIndex("R");

                //Tên table cần tính
                Dictionary<int, int> listTableKey = new Dictionary<int, int>();
                // Column pairs handed to CopyTableToTable2. Dictionary.Add throws on a repeated
                // first column, so each of F, R, Z and AA appears once as a key.
                listTableKey.Add(odrColF, odrColD);
                listTableKey.Add(odrColR, odrColRidx);
                listTableKey.Add(odrColZ, odrColZ);
                listTableKey.Add(odrColAA, odrColAA);

                // A full rebuild or a change in F copies table 0 into the grouped form with a
                // fresh index map. A change in K or L only recomputes Z and AA between the tables
                // named 01_6_GTGT_1 and 01_6_GTGT_2, matched on R. Renumbering is left to the
                // callers.
                if (iCol < 0 || iCol == odrColF)
                {
                    Dictionary<string, int> mapIndex = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sViewTkc, sInfoTkc, sInfoTkc.Tables[0], 1, listTableKey, true, ref mapIndex, true);
                }

                if (iCol == odrColK || iCol == odrColL)
                {
                    List<Int32> listCol = new List<int>();
                    listCol.Add(odrColZ);
                    listCol.Add(odrColAA);

                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sViewTkc, sInfoTkc, "01_6_GTGT_1", "01_6_GTGT_2", odrColR, odrColRidx, listCol);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm tính tổng phần tiêu chí chính của PL 01-2
        /// </summary>
        public void TongTheoTungTinhPL_01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfoTkc = ToKhaiInfo.SheetInfos[2];
                SheetView sViewTkc = winFpSpread.Sheets[2];

                // Works on sheet 2. Missing metadata or view returns before any change.
                if (sInfoTkc == null || sViewTkc == null)
                    return;
                int odrColM = HTKKFile.ColumnLettersToIndex("M");
                int odrColAI = HTKKFile.ColumnLettersToIndex("AI");
                int odrColU = HTKKFile.ColumnLettersToIndex("U");
                int odrColY = HTKKFile.ColumnLettersToIndex("Y");
                int odrColC = HTKKFile.ColumnLettersToIndex("C");
                int odrColAL = HTKKFile.ColumnLettersToIndex("AL");

                //Tên table cần tính
                Dictionary<int, int> listTableKey = new Dictionary<int, int>();
                // Pairs are M with C, AI with AL and Y with itself. A full rebuild or a change in
                // M copies table 0; a change in U recomputes Y between 01_3_GTGT_1 and
                // 01_3_GTGT_2, matched on AI and AL.
                listTableKey.Add(odrColM, odrColC);
                listTableKey.Add(odrColAI, odrColAL);
                listTableKey.Add(odrColY, odrColY);

                if (iCol < 0 || iCol == odrColM)
                {
                    Dictionary<string, int> mapIndex = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sViewTkc, sInfoTkc, sInfoTkc.Tables[0], 1, listTableKey, true, ref mapIndex, true);
                }

                if (iCol == odrColU)
                {
                    List<Int32> listCol = new List<int>();
                    listCol.Add(odrColY);
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sViewTkc, sInfoTkc, "01_3_GTGT_1", "01_3_GTGT_2", odrColAI, odrColAL, listCol);
                }

                // Table 1 is renumbered on every call, including calls for columns that trigger
                // nothing above.
                GeneralFunctions.fpSpReindexingTableTemplate(sViewTkc, sInfoTkc.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm tính tổng phần tiêu chí chính của PL 01-4
        /// </summary>
        public void TinhTongTheoTinhPl01_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfoTkc = ToKhaiInfo.SheetInfos[4];
                SheetView sViewTkc = winFpSpread.Sheets[4];

                // Works on sheet 4 with the pairs F with D, Q with Q and N with N.
                if (sInfoTkc == null || sViewTkc == null)
                    return;
                int odrColF = HTKKFile.ColumnLettersToIndex("F");
                int odrColQ = HTKKFile.ColumnLettersToIndex("Q");
                int odrColK = HTKKFile.ColumnLettersToIndex("K");
                int odrColL = HTKKFile.ColumnLettersToIndex("L");
                int odrColN = HTKKFile.ColumnLettersToIndex("N");
                int odrColP = HTKKFile.ColumnLettersToIndex("P");
                int odrColD = HTKKFile.ColumnLettersToIndex("D");
                int odrColRidx = HTKKFile.ColumnLettersToIndex("Q");

                //Tên table cần tính
                Dictionary<int, int> listTableKey = new Dictionary<int, int>();
                listTableKey.Add(odrColF, odrColD);
                listTableKey.Add(odrColQ, odrColRidx);
                listTableKey.Add(odrColN, odrColN);

                if (iCol < 0 || iCol == odrColF)
                {
                    Dictionary<string, int> mapIndex = new Dictionary<string, int>();
                    GeneralFunctions.CopyTableToTable2(sViewTkc, sInfoTkc, sInfoTkc.Tables[0], 1, listTableKey, true, ref mapIndex, true);

                }
                // Only a change in L recomputes N between the two tables, matched on Q. A change
                // in K triggers nothing here, unlike sheet 3.
                if (iCol == odrColL)
                {
                    List<Int32> listCol = new List<int>();
                    listCol.Add(odrColN);
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sViewTkc, sInfoTkc, "01_6_GTGT_1", "01_6_GTGT_2", odrColQ, odrColRidx, listCol);
                }


                // Table 1 is renumbered on every call.
                GeneralFunctions.fpSpReindexingTableTemplate(sViewTkc, sInfoTkc.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Phần hàm in PL 02/KPP 03/KPP khi import từ excel

        /// <summary>
        /// Writes 1 or 0 into P9 to U9 of the main sheet, one flag for each of sheets 1 to 6,
        /// depending on whether that sheet's metadata exists. Example: with only sheets 1 and 5
        /// present, P9 = 1, T9 = 1 and the other four flags are 0. SheetInfos must reach index 6.
        /// Errors are not caught here, and every caller logs them.
        /// </summary>
        public void SetCoPhuLucHayKhong(SheetView sViewToKhai, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int[] sCol_1 = GeneralFunctions.ArrayCellId("P_9");
            int[] sCol_2 = GeneralFunctions.ArrayCellId("Q_9");
            int[] sCol_3 = GeneralFunctions.ArrayCellId("R_9");
            int[] sCol_4 = GeneralFunctions.ArrayCellId("S_9");
            int[] sCol_5 = GeneralFunctions.ArrayCellId("T_9");
            int[] sCol_6 = GeneralFunctions.ArrayCellId("U_9");
            sViewToKhai.Cells[sCol_1[1], sCol_1[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
            sViewToKhai.Cells[sCol_2[1], sCol_2[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;
            sViewToKhai.Cells[sCol_3[1], sCol_3[0]].Value = ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
            sViewToKhai.Cells[sCol_4[1], sCol_4[0]].Value = ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;
            sViewToKhai.Cells[sCol_5[1], sCol_5[0]].Value = ToKhaiInfo.SheetInfos[5] == null ? 0 : 1;
            sViewToKhai.Cells[sCol_6[1], sCol_6[0]].Value = ToKhaiInfo.SheetInfos[6] == null ? 0 : 1;
        }

        #endregion

        #region Phần hàm in PL 01/6CSSX khi import từ excel

        /// <summary>
        /// Places column amounts by the sign of the sheet's [22] value, found through the static
        /// cell with path "path_22". When [22] is negative, N becomes 0 and P (data rows) or Q
        /// (total cells) takes AA. Otherwise N takes Z and P or Q becomes 0. This covers every row
        /// of every table and four total cells found by their paths.
        /// </summary>
        public void TinhCot_17_21_Pl_01_6CSSX(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sView == null || sInfo == null) return;
                int odrColN = HTKKFile.ColumnLettersToIndex("N");
                int odrColZ = HTKKFile.ColumnLettersToIndex("Z");
                int odrColP = HTKKFile.ColumnLettersToIndex("P");
                int odrColQ = HTKKFile.ColumnLettersToIndex("Q");
                int odrColAA = HTKKFile.ColumnLettersToIndex("AA");
                string pathCell19 = @"Pluc_01_6_GTGT_CSSX/CongCacTinh/ct19"; //(Cột số 18)
                string pathCell20 = @"Pluc_01_6_GTGT_CSSX/SoThuePhaiNop/ct20"; //(Cột số 19)
                string pathCell23 = @"Pluc_01_6_GTGT_CSSX/CongCacTinh/ct23"; //(Cột số 22)
                string pathCell24 = @"Pluc_01_6_GTGT_CSSX/SoThuePhaiNop/ct24"; //(Cột số 23)
                string pathCell20Formular = "path_22";

                //Lấy giá trị chỉ tiêu 22 - Số thuế phải nộp (32/TK: "Số thuế GTGT phải nộp cả kỳ phát sinh (=[33]-[34]+[35]-[36]-[38]-[39a])")
                var sCell19 = sInfo.StaticCells.Find(cell => cell.Path.Equals(pathCell20Formular));

                //Chỉ tiêu (Cột số 18)
                var sCell1890 = sInfo.StaticCells.Find(cell => cell.Path.Equals(pathCell19));
                //Chỉ tiêu (Cột số 19)
                var sCell1960 = sInfo.StaticCells.Find(cell => cell.Path.Equals(pathCell20));
                //Chỉ Cột số 22
                var sCell2270 = sInfo.StaticCells.Find(cell => cell.Path.Equals(pathCell23));
                //Chỉ Cột số 23
                var sCell2370 = sInfo.StaticCells.Find(cell => cell.Path.Equals(pathCell24));

                // If the [22] static cell is missing, the access throws before any cell changes. A
                // missing total cell throws only after the data rows are done. Either error is
                // logged.
                double value_ct22 = Convert.ToDouble(sView.Cells[sCell19.CellTemplate.RowIndex - 1, sCell19.CellTemplate.ColIndex - 1].Value);
                //mặc định tính thuế phải nộp
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    //Lấy vị trí dòng load dữ liệu trên bảng
                    int iBeginRow = table.Location.DataLocationTemplateRowStart;
                    for (int idxRow = 0; idxRow < table.RowsValues.Count; idxRow++)
                    {
                        // Example: [22] = -300 gives each row N = 0 and P = AA. A [22] of 0 counts
                        // as not negative, so N = Z and P = 0.
                        sView.Cells[iBeginRow + idxRow - 1, odrColN - 1].Value = value_ct22 < 0 ? 0 : sView.Cells[iBeginRow + idxRow - 1, odrColZ - 1].Value;
                        sView.Cells[iBeginRow + idxRow - 1, odrColP - 1].Value = value_ct22 < 0 ? sView.Cells[iBeginRow + idxRow - 1, odrColAA - 1].Value : 0;
                    }
                }

                sView.Cells[sCell1890.CellTemplate.RowIndex - 1, odrColN - 1].Value = value_ct22 < 0 ? 0 : sView.Cells[sCell1890.CellTemplate.RowIndex - 1, odrColZ - 1].Value;
                sView.Cells[sCell1960.CellTemplate.RowIndex - 1, odrColN - 1].Value = value_ct22 < 0 ? 0 : sView.Cells[sCell1960.CellTemplate.RowIndex - 1, odrColZ - 1].Value;
                sView.Cells[sCell2270.CellTemplate.RowIndex - 1, odrColQ - 1].Value = value_ct22 < 0 ? sView.Cells[sCell2270.CellTemplate.RowIndex - 1, odrColAA - 1].Value : 0;
                sView.Cells[sCell2370.CellTemplate.RowIndex - 1, odrColQ - 1].Value = value_ct22 < 0 ? sView.Cells[sCell2370.CellTemplate.RowIndex - 1, odrColAA - 1].Value : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Hàm tính toán lại chỉ tiêu 33 nếu có thay đổi
        /// <summary>
        /// Sets L48 on the main sheet from the appendix flags. T9 and U9 are written by
        /// SetCoPhuLucHayKhong, so the hooks that change appendix data refresh them before calling
        /// here.
        /// </summary>
        public void TinhCt33TrenToKhai(SheetView sViewTK)
        {
            try
            {
                int[] cell_ct26new = GeneralFunctions.ArrayCellId("L_48");
                int[] cell_ct31new = GeneralFunctions.ArrayCellId("P_48");
                int[] cell_ct32new = GeneralFunctions.ArrayCellId("Q_48");

                int[] pl05_flx = GeneralFunctions.ArrayCellId("T_9");
                int[] pl06_flx = GeneralFunctions.ArrayCellId("U_9");
                string strPl06_06 = sViewTK.Cells[pl05_flx[1], pl05_flx[0]].Text.Trim();
                string strPl06_07_1 = sViewTK.Cells[pl06_flx[1], pl06_flx[0]].Text.Trim();
                // When T9 reads "1" (sheet 5 has data), L48 copies P48; in every other case it
                // copies Q48.
                if (strPl06_06 == "1")
                    sViewTK.Cells[cell_ct26new[1], cell_ct26new[0]].Value = sViewTK.Cells[cell_ct31new[1], cell_ct31new[0]].Value;
                else
                {
                    if (strPl06_07_1 == "1")
                        sViewTK.Cells[cell_ct26new[1], cell_ct26new[0]].Value = sViewTK.Cells[cell_ct32new[1], cell_ct32new[0]].Value;
                    else
                        sViewTK.Cells[cell_ct26new[1], cell_ct26new[0]].Value = sViewTK.Cells[cell_ct32new[1], cell_ct32new[0]].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Hàm đặc biệt khi import từ excel hoàn tất
        /// <summary>
        /// After an Excel import, L48 is recomputed only when sheet 5 has data. The flags are not
        /// refreshed here, so T9 keeps its current value.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[5];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[5];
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
        #endregion
        /// <summary>
        /// Replaces the saved row/key list of sheet 2, 3 or 4 with one built from the current rows
        /// of that sheet's table 0, keyed on two columns: M and AI, F and R, or F and Q. Any other
        /// index does nothing. The _listKeyAndRowTo_ lists are never filled here; Refresh and
        /// ClearData only empty them.
        /// </summary>
        public void UpdateAllChoTongTheoTinhDuLieuCu(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int sheetIndex)
        {
            try
            {
                List<Int32> listCol;
                if (sheetIndex == idx01_3_GTGT)
                {
                    listCol = new List<int>();
                    //Tạo danh sách key to và row old PLUC_01_2_GTGT
                    int odrColM = HTKKFile.ColumnLettersToIndex("M");
                    int odrColAI = HTKKFile.ColumnLettersToIndex("AI");
                    listCol.Add(odrColM);
                    listCol.Add(odrColAI);
                    _listRowAndKeyOld_Pl01_2 = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2].Tables[0], listCol);
                }
                if (sheetIndex == idx01_6_CSSX_GTGT)
                {
                    listCol = new List<int>();
                    //Tạo danh sách key to và row old PLUC_01_6_GTGT_CSSX
                    int odrColF = HTKKFile.ColumnLettersToIndex("F");
                    int odrColR = HTKKFile.ColumnLettersToIndex("R");
                    listCol.Add(odrColF);
                    listCol.Add(odrColR);
                    _listRowAndKeyOld_Pl_01_6CSSX = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[3], ToKhaiInfo.SheetInfos[3].Tables[0], listCol);
                }
                if (sheetIndex == idx01_6_VT_GTGT)
                {
                    listCol = new List<int>();
                    //Tạo danh sách key to và row old PLUC_01_6_GTGT_DVVT
                    int odrColF = HTKKFile.ColumnLettersToIndex("F");
                    int odrColQ = HTKKFile.ColumnLettersToIndex("Q");
                    listCol.Add(odrColF);
                    listCol.Add(odrColQ);
                    _listRowAndKeyOld_Pl_01_6DVVT = GeneralFunctions.GetRowOnSViewCreateDictionary(winFpSpread.Sheets[4], ToKhaiInfo.SheetInfos[4].Tables[0], listCol);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tính lại tổng cột của tờ khai
        /// </summary>
        /// <param name="winFpSpread">FarPoint.Win.Spread.FpSpread</param>
        /// <param name="ToKhaiInfo">ToKhaiInfo</param>
        public void TinhLaiTongCot10_12_PL01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
            // There is no try block. A missing [13] or [14] static cell throws to the caller, and
            // every caller in this class logs the error.
            if (sInfo == null)
                return;
            SheetView sView = winFpSpread.Sheets[1];
            int odrColT = HTKKFile.ColumnLettersToIndex("T");
            int odrColX = HTKKFile.ColumnLettersToIndex("X");
            string pathSum10 = @"PLuc_01_2_GTGT/ct13"; //Ô chỉ tiêu [13]/PL 01-2
            string pathSum12 = @"PLuc_01_2_GTGT/ct14"; //Ô chỉ tiêu [14]/PL 01-2
            HTKKCMCCellInfo cellS1 = sInfo.StaticCells.FirstOrDefault(x => x.Path == pathSum10);
            HTKKCMCCellInfo cellS2 = sInfo.StaticCells.FirstOrDefault(x => x.Path == pathSum12);

            // [13] takes the header-level sum of column T and [14] the grouped sum of column X,
            // both across all tables of sheet 1.
            double sum10 = GeneralFunctions.CalculateSumHeaderByGroup(sView, sInfo.Tables, odrColT);
            double sum12 = GeneralFunctions.CalculateSumByGroup(sView, sInfo.Tables, odrColX, false);
            sView.Cells[cellS1.CellTemplate.RowIndex - 1, cellS1.CellTemplate.ColIndex - 1].Value = sum10;
            sView.Cells[cellS2.CellTemplate.RowIndex - 1, cellS2.CellTemplate.ColIndex - 1].Value = sum12;
        }

        /// <summary>
        /// Copies J9 of sheet 6 into J48 of the main sheet when sheet 6 has data; otherwise J48 is
        /// left as it is. CellChange_6 follows this with TinhCt33TrenToKhai.
        /// </summary>
        public void TinhLaiChiTieu32_TK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int[] sCt32ProLuc6 = GeneralFunctions.ArrayCellId("J_48"), sCt6Luc5 = GeneralFunctions.ArrayCellId("J_9");
            SheetView sView = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[6];
            if (sInfo != null)
            {
                SheetView sViewToKhaiLuc6 = winFpSpread.Sheets[6];
                sView.Cells[sCt32ProLuc6[1], sCt32ProLuc6[0]].Value = sViewToKhaiLuc6.Cells[sCt6Luc5[1], sCt6Luc5[0]].Value;
            }
        }
    }
}
