/*
 * Fills in and checks the first sheet of a FarPoint spreadsheet form, and copies two header values
 * into the exported XML. AutoBindData_0 and FinishImportXML fill derived cells after data is
 * loaded. CellChange_0 and ButtonClick_0 react to user edits and clicks, and Validate_0 marks bad
 * cells pink and colours the sheet tab. Cells are found in two ways: letter_number ids passed
 * through GeneralFunctions.ArrayCellId, and column letters passed through
 * HTKKFile.ColumnLettersToIndex. Template and column numbers are 1-based while Cells indexes are
 * 0-based, so most lookups subtract 1. FomartKyTinh and SetDeclarationPeriod are shared helpers:
 * the first sets the column AN mask from the row's code in column BK, and the second defaults
 * BR_104 from the header date.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Linq;
using System.IO;

namespace TAX.HTKK.Business
{
    public class RefundRequestSheet4
    {
        /// <summary>
        /// Fixed cell ids in the same letter_number form that is passed to
        /// GeneralFunctions.ArrayCellId elsewhere. The properties below convert them to index
        /// arrays.
        /// </summary>
        private string cellId_SoDeNghiHoan = "H_6";
        private string cellId_HTTruocKTSau = "S_8";
        private string cellId_KTTruocHTSau = "S_10";
        private string cellId_NgayCap = "AE_29";
        /// <summary>
        /// These combo types are replaced by initComboboxQuy and initComboboxThang rather than
        /// filled in place. Both methods build new ComboBoxCellType instances, so any cell that
        /// already holds the old instance keeps it.
        /// </summary>
        private ComboBoxCellType comboQuy = new ComboBoxCellType();
        private ComboBoxCellType comboThang = new ComboBoxCellType();

        /// <summary>
        /// Each of these properties recomputes its array on every read. Callers use element [1] as
        /// the 0-based Cells row and element [0] as the column. ButtonClick_0 compares these
        /// elements directly with the clicked 0-based indexes.
        /// </summary>
        private int[] CellId_SoDeNghiHoan
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_SoDeNghiHoan);
            }
        }
        private int[] CellId_HTTruocKTSau
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_HTTruocKTSau);
            }
        }
        private int[] CellId_KTTruocHTSau
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_KTTruocHTSau);
            }
        }
        private int[] CellId_NgayCap
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_NgayCap);
            }
        }

        /// <summary>
        /// Runs once the sheet is bound. For quarterly periods it writes period dates into row 105.
        /// It puts month-end dates next to any dates already present in rows 104 and 110, defaults
        /// BR_104, and applies the period masks to each table row. It then writes the tax office
        /// name and code cells in row 14. Any exception is logged and rethrown to the caller.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                // With automatic calculation on, the sheet's formulas are refreshed as the cells
                // below are written, instead of waiting for an explicit recalculation.
                sheetView.AutoCalculation = true;
                //Tự điền ngày cho bảng kê

                int ColKyThangMoiDuocKhauTru = HTKKFile.ColumnLettersToIndex("AN");
                // Both column numbers are used minus 1 when indexing Cells, so
                // ColumnLettersToIndex is treated as returning a 1-based column.
                int ColTuThang = HTKKFile.ColumnLettersToIndex("BK");

                int[] cellId_TuNgay = GeneralFunctions.ArrayCellId("BJ_104");
                int[] cellId_TuNgayThang = GeneralFunctions.ArrayCellId("BK_104");
                int[] cellId_DenNgay = GeneralFunctions.ArrayCellId("BO_104");
                int[] cellId_DenNgayThang = GeneralFunctions.ArrayCellId("BP_104");

                int[] cellId_TuNgayDauKyTinh = GeneralFunctions.ArrayCellId("BJ_105");
                int[] cellId_TuNgayThangDauKyTinh = GeneralFunctions.ArrayCellId("BK_105");
                int[] cellId_DenNgayDauKyTinh = GeneralFunctions.ArrayCellId("BO_105");
                int[] cellId_DenNgayThangDauKyTinh = GeneralFunctions.ArrayCellId("BP_105");

                int[] cellId_TuNgayThangBangKeRow = GeneralFunctions.ArrayCellId("J_110");
                int[] cellId_TuNgayThangBangKeCol = GeneralFunctions.ArrayCellId("M_110");
                int[] cellId_TuNgayBangKeBangKeRow = GeneralFunctions.ArrayCellId("BJ_110");
                int[] cellId_TuNgayThangBangKeBangKeRow = GeneralFunctions.ArrayCellId("BK_110");
                int[] cellId_DenNgayBangKeBangKeRow = GeneralFunctions.ArrayCellId("BO_110");
                int[] cellId_DenNgayThangBangKeBangKeRow = GeneralFunctions.ArrayCellId("BP_110");

                // Only quarterly periods fill row 105. TuThang and DenThang are split on '/', and
                // their first and second parts are parsed as integers for GetNgayDauQuy and
                // GetNgayCuoiQuy. A value without a '/' makes int.Parse or the array index throw,
                // and the catch block rethrows.
                if (PeriodInfo.KieuKy == "Q")
                {
                    sheetView.Cells[cellId_TuNgayDauKyTinh[1], cellId_TuNgayDauKyTinh[0]].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(PeriodInfo.TuThang.Split('/')[0]), int.Parse(PeriodInfo.TuThang.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                    sheetView.Cells[cellId_TuNgayThangDauKyTinh[1], cellId_TuNgayThangDauKyTinh[0]].Text = GeneralFunctions.GetNgayCuoiQuy(int.Parse(PeriodInfo.TuThang.Split('/')[0]), int.Parse(PeriodInfo.TuThang.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");

                    sheetView.Cells[cellId_DenNgayDauKyTinh[1], cellId_DenNgayDauKyTinh[0]].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(PeriodInfo.DenThang.Split('/')[0]), int.Parse(PeriodInfo.DenThang.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                    sheetView.Cells[cellId_DenNgayThangDauKyTinh[1], cellId_DenNgayThangDauKyTinh[0]].Text = GeneralFunctions.GetNgayCuoiQuy(int.Parse(PeriodInfo.DenThang.Split('/')[0]), int.Parse(PeriodInfo.DenThang.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");

                }
                // Each non-empty date in BJ_104, BO_104, BJ_110 and BO_110 must match dd/MM/yyyy,
                // or ParseExact throws. The cell to its right receives the number of days in that
                // date's month followed by the date formatted as /MM/yyyy. For example, a date in
                // April gives 30 followed by the month and year, which is the last day of that
                // month.
                string tuNgay = sheetView.Cells[cellId_TuNgay[1], cellId_TuNgay[0]].Text.Trim();
                if (!string.IsNullOrEmpty(tuNgay))
                {
                    DateTime tungay = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None);
                    string soNgayCuaThang = DateTime.DaysInMonth(tungay.Year, tungay.Month) + tungay.ToString("/MM/yyyy");
                    sheetView.Cells[cellId_TuNgayThang[1], cellId_TuNgayThang[0]].Text = soNgayCuaThang;
                }

                string tuNgayBK = sheetView.Cells[cellId_DenNgay[1], cellId_DenNgay[0]].Text.Trim();
                if (!string.IsNullOrEmpty(tuNgayBK))
                {
                    DateTime tungay = DateTime.ParseExact(tuNgayBK, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None);
                    string soNgayCuaThang = DateTime.DaysInMonth(tungay.Year, tungay.Month) + tungay.ToString("/MM/yyyy");
                    sheetView.Cells[cellId_DenNgayThang[1], cellId_DenNgayThang[0]].Text = soNgayCuaThang;
                }
                string ngayTu105 = sheetView.Cells[cellId_TuNgayBangKeBangKeRow[1], cellId_TuNgayBangKeBangKeRow[0]].Text.Trim();
                if (!string.IsNullOrEmpty(ngayTu105))
                {
                    DateTime tungay = DateTime.ParseExact(ngayTu105, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None);
                    string soNgayCuaThang = DateTime.DaysInMonth(tungay.Year, tungay.Month) + tungay.ToString("/MM/yyyy");
                    sheetView.Cells[cellId_TuNgayThangBangKeBangKeRow[1], cellId_TuNgayThangBangKeBangKeRow[0]].Text = soNgayCuaThang;
                }

                string ngayDenBK = sheetView.Cells[cellId_DenNgayBangKeBangKeRow[1], cellId_DenNgayBangKeBangKeRow[0]].Text.Trim();
                if (!string.IsNullOrEmpty(ngayDenBK))
                {
                    DateTime tungay = DateTime.ParseExact(ngayDenBK, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None);
                    string soNgayCuaThang = DateTime.DaysInMonth(tungay.Year, tungay.Month) + tungay.ToString("/MM/yyyy");
                    sheetView.Cells[cellId_DenNgayThangBangKeBangKeRow[1], cellId_DenNgayThangBangKeBangKeRow[0]].Text = soNgayCuaThang;
                }


                // This runs before the masks are set, so BR_104 is filled from the header date
                // only when BR_104 is still empty at bind time.
                SetDeclarationPeriod(sheetView, ToKhaiInfo);

                //Tự fomart ky tinh phat sinh
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // Only the first table of the first sheet is walked. Its RowsValues count gives
                // the number of data rows whose BK code drives the AN mask.
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                int rowNumSynevel = table.Location.DataLocationTemplateRowStart;
                // Sheet rows are 1-based in the table template, but Cells takes 0-based indexes,
                // so the row is rowNumSynevel + i - 1. FomartKyTinh subtracts the 1 itself.
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    string maLanPhatSinh = sheetView.Cells[rowNumSynevel + i - 1, ColTuThang - 1].Text;
                    FomartKyTinh(sheetView, maLanPhatSinh, rowNumSynevel + i, ColKyThangMoiDuocKhauTru);
                }

                //Tự insert tên cục và chi cục
                int[] idCell_TenCucThue = GeneralFunctions.ArrayCellId("H_14");
                int[] idCell_TenChiCuc = GeneralFunctions.ArrayCellId("AA_14");
                int[] idCell_MaChiCuc = GeneralFunctions.ArrayCellId("BI_14");
                string tenCuc = TTinChung.tenCQTCapCuc;




                string tenChiCuc = TTinChung.tenCQTNoiNop;
                // A dash at index 4 marks a prefix. Substring(6) drops the four characters, the
                // dash and one more character. For example, "ABCD - Name" becomes "Name" after
                // Trim. Names without a dash at that exact position are used unchanged.
                if (tenCuc.IndexOf("-") == 4)
                {
                    tenCuc = tenCuc.Substring(6).Trim();
                }

                

                // For the office codes in this list, the lower-level office name and code from
                // TTinChung go into AA_14 and BI_14. Any other code falls to the else branch.
                if ("10100,70100,71300,71100".Split(',').Contains(TTinChung.maCQTCapCuc))
                {
                    sheetView.Cells[idCell_TenCucThue[1], idCell_TenCucThue[0]].Text = tenCuc;
                    sheetView.Cells[idCell_TenChiCuc[1], idCell_TenChiCuc[0]].Text = TTinChung.tenCQTNoiNop;
                    sheetView.Cells[idCell_MaChiCuc[1], idCell_MaChiCuc[0]].Text = TTinChung.maCQTNoiNop;
                }
                else
                {
                    // Outside the listed codes, both name cells receive the upper-level name and
                    // BI_14 receives maCQTCapCuc. The lower-level values from TTinChung are not
                    // written.
                    sheetView.Cells[idCell_TenCucThue[1], idCell_TenCucThue[0]].Text = tenCuc;
                    sheetView.Cells[idCell_TenChiCuc[1], idCell_TenChiCuc[0]].Text = tenCuc;
                    tenChiCuc = tenCuc;
                    sheetView.Cells[idCell_MaChiCuc[1], idCell_MaChiCuc[0]].Text = TTinChung.maCQTCapCuc;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles a finished edit. iRow and iCol arrive 1-based: they are compared with
        /// ColumnLettersToIndex values as they are, and each Cells access subtracts 1. Which branch
        /// runs depends only on the edited column. Exceptions here are logged but not rethrown, so
        /// a failure stops the remaining steps without reaching the caller.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfoTK = ToKhaiInfo.SheetInfos[0];
                int row = (int)iRow;

                int ColLoaiLanPhatSinh = HTKKFile.ColumnLettersToIndex("J");
                int ColHienThiKyTinh = HTKKFile.ColumnLettersToIndex("AI");
                int ColTuThang = HTKKFile.ColumnLettersToIndex("BK");
                int ColKyThangMoiDuocKhauTru = HTKKFile.ColumnLettersToIndex("AN");
                int ColSoTienCuaKyThangMoiDuocKhauTru = HTKKFile.ColumnLettersToIndex("AE");
                int ColSoTienDNHT = HTKKFile.ColumnLettersToIndex("AY");
                int ColTuNgayTinhLai = HTKKFile.ColumnLettersToIndex("BL");
                int ColTuThangTinhLai = HTKKFile.ColumnLettersToIndex("BM");
                int ColDenNgayTinhLai = HTKKFile.ColumnLettersToIndex("BN");
                int ColDenThangTinhLai = HTKKFile.ColumnLettersToIndex("BO");





                string path_TongTienNSNN_BangChu = "pathTongTienNSNN_BangChu";
                string path_TongCol11 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/BuTruChoKhoanPNop/tongCot11";

                // FirstOrDefault gives null when no static cell has the path. Using CellTemplate
                // on a null result throws, and the catch block only logs it.
                HTKKCMCCellInfo cellTongTienNSNN_BangChu = sheetInfoTK.StaticCells.FirstOrDefault(x => x.Path == path_TongTienNSNN_BangChu);
                HTKKCMCCellInfo cellTongCol11 = sheetInfoTK.StaticCells.FirstOrDefault(x => x.Path == path_TongCol11);

                string path_TongTienHoanTra_BangChu = "pathTongTienHoanTra_BangChu";
                HTKKCMCCellInfo cellTongTienHoanTra_BangChu = sheetInfoTK.StaticCells.FirstOrDefault(x => x.Path == path_TongTienHoanTra_BangChu);

                string path_TongTienHoanTra = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/soTienHoanTra";
                HTKKCMCCellInfo cellTongTienHoanTra = sheetInfoTK.StaticCells.FirstOrDefault(x => x.Path == path_TongTienHoanTra);






                int mainWinFormIndex = winFpSpread.ActiveSheetIndex;
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int ColhienThiSoTien = HTKKFile.ColumnLettersToIndex("BH");
                int iTable = GeneralFunctions.DetectIndexOfTable(sheetInfo, (int)iRow);
                string tienTangThem = sViewTK.Cells[(int)iRow - 1, ColhienThiSoTien - 1].Text.Trim();
                // Editing column AI reapplies the AN mask for the row's BK code, then empties AN.
                // Clearing AN means a value typed under the old mask does not stay under the new
                // one.
                if (iCol == ColHienThiKyTinh)
                {
                    string maLanPhatSinh = sViewTK.Cells[row - 1, ColTuThang - 1].Text;
                    FomartKyTinh(sViewTK, maLanPhatSinh, (int)iRow, ColKyThangMoiDuocKhauTru);
                    sViewTK.Cells[(int)iRow - 1, ColKyThangMoiDuocKhauTru - 1].Text = "";
                }
                else if (iCol == ColSoTienCuaKyThangMoiDuocKhauTru || iCol == ColSoTienDNHT)
                {
                    // Editing an amount in column AE or AY refreshes two text cells. Each is built
                    // by MoneyToText from the current total cell: the tongCot11 total and the
                    // soTienHoanTra total. Convert.ToInt64 reads the cell's Value, so a
                    // non-numeric value throws and the handler only logs it.
                    long tongTienToanBoCot11 = Convert.ToInt64(sViewTK.Cells[cellTongCol11.CellTemplate.RowIndex - 1, cellTongCol11.CellTemplate.ColIndex - 1].Value);

                    string textTongTienToanBoCot34 = MoneyHelpers.MoneyToText(tongTienToanBoCot11.ToString());

                    // A zero total leaves the text cell empty instead of holding the MoneyToText
                    // result for 0.
                    sViewTK.Cells[cellTongTienNSNN_BangChu.CellTemplate.RowIndex - 1, cellTongTienNSNN_BangChu.CellTemplate.ColIndex - 1].Text = tongTienToanBoCot11 == 0 ? "" : textTongTienToanBoCot34;

                    long tongTienTraLai = Convert.ToInt64(sViewTK.Cells[cellTongTienHoanTra.CellTemplate.RowIndex - 1, cellTongTienHoanTra.CellTemplate.ColIndex - 1].Value);
                    string textTongTienTra = MoneyHelpers.MoneyToText(tongTienTraLai.ToString());
                    sViewTK.Cells[cellTongTienHoanTra_BangChu.CellTemplate.RowIndex - 1, cellTongTienHoanTra_BangChu.CellTemplate.ColIndex - 1].Text = tongTienTraLai == 0 ? "" : textTongTienTra;
                }
                else if (iCol == ColKyThangMoiDuocKhauTru)
                {
                    string maLanPhatSinh = sViewTK.Cells[row - 1, ColTuThang - 1].Text;
                    string textVal = sViewTK.Cells[(int)iRow - 1, ColKyThangMoiDuocKhauTru - 1].Text;
                    // The message form is created for every AN edit but shown only in the default
                    // case, for a row whose BK code is not M, D, Y or Q.
                    frmMessage frmMessage = new frmMessage("0456", "3", "", "Thông báo");


                    switch (maLanPhatSinh)
                    {
                        // The code treats DateTime.MinValue as a failed parse. For M, the value is
                        // month/year, and "01/" is prepended to check it. For example, "03/yyyy"
                        // sets BL to 01/03/yyyy, sets BN to one month later less one day
                        // (31/03/yyyy), and sets BM and BO to "03/yyyy".
                        case "M":
                            if (ConvertHelpers.ConvertToDateTime("01/" + textVal, "dd/MM/yyyy") != DateTime.MinValue)
                            { // format of the date is correct.
                                sViewTK.Cells[(int)iRow - 1, ColTuNgayTinhLai - 1].Text = DateTime.ParseExact("01/" + textVal, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).ToString("dd/MM/yyyy");
                                sViewTK.Cells[(int)iRow - 1, ColDenNgayTinhLai - 1].Text = DateTime.ParseExact("01/" + textVal, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                                sViewTK.Cells[(int)iRow - 1, ColTuThangTinhLai - 1].Text = textVal;
                                sViewTK.Cells[(int)iRow - 1, ColDenThangTinhLai - 1].Text = textVal;
                            }
                            break;

                        // For D, the typed date is both the start and the end day. Its MM/yyyy
                        // form becomes both the start and the end month.
                        case "D":
                            if (ConvertHelpers.ConvertToDateTime(textVal, "dd/MM/yyyy") != DateTime.MinValue)
                            { // format of the date is correct.
                                sViewTK.Cells[(int)iRow - 1, ColTuNgayTinhLai - 1].Text = textVal;
                                sViewTK.Cells[(int)iRow - 1, ColDenNgayTinhLai - 1].Text = textVal;
                                sViewTK.Cells[(int)iRow - 1, ColTuThangTinhLai - 1].Text = ConvertHelpers.ConvertToDateTime(textVal, "dd/MM/yyyy").ToString("MM/yyyy");
                                sViewTK.Cells[(int)iRow - 1, ColDenThangTinhLai - 1].Text = ConvertHelpers.ConvertToDateTime(textVal, "dd/MM/yyyy").ToString("MM/yyyy");
                            }
                            break;
                        // For Y, the value is a year. A year yyyy gives BL 01/01/yyyy and BN
                        // 01/12/yyyy plus one month less a day, which is 31/12/yyyy. BM and BO
                        // become "01/yyyy" and "12/yyyy".
                        case "Y":
                            if (ConvertHelpers.ConvertToDateTime("01/01/" + textVal, "dd/MM/yyyy") != DateTime.MinValue)
                            { // format of the date is correct.
                                sViewTK.Cells[(int)iRow - 1, ColTuNgayTinhLai - 1].Text = DateTime.ParseExact("01/01/" + textVal, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).ToString("dd/MM/yyyy");
                                sViewTK.Cells[(int)iRow - 1, ColDenNgayTinhLai - 1].Text = DateTime.ParseExact("01/12/" + textVal, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                                sViewTK.Cells[(int)iRow - 1, ColTuThangTinhLai - 1].Text = "01/" + textVal;
                                sViewTK.Cells[(int)iRow - 1, ColDenThangTinhLai - 1].Text = "12/" + textVal;
                            }
                            break;
                        // For Q, the value is quarter/year, with or without the Q. Its validity is
                        // checked on the quarter's first month, quarter*3-2, padded to two digits.
                        // For example, "Q3/yyyy" gives 3*3-2 = 7, so the check date is
                        // "01/07/yyyy". A value without a '/' makes Split(...)[1] throw, and the
                        // exception is logged.
                        case "Q":
                            if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(textVal.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + textVal.Split('/')[1], "dd/MM/yyyy") != DateTime.MinValue)
                            { // format of the date is correct.
                                // BL receives GetNgayDauQuy for the quarter and year, and BN
                                // receives that date plus three months less one day. BM and BO
                                // both keep the typed text.
                                sViewTK.Cells[(int)iRow - 1, ColTuNgayTinhLai - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(textVal.Split('/')[0].Replace("Q", "")), int.Parse(textVal.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                                sViewTK.Cells[(int)iRow - 1, ColDenNgayTinhLai - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(textVal.Split('/')[0].Replace("Q", "")), int.Parse(textVal.Split('/')[1]), 1, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");
                                sViewTK.Cells[(int)iRow - 1, ColTuThangTinhLai - 1].Text = textVal;
                                sViewTK.Cells[(int)iRow - 1, ColDenThangTinhLai - 1].Text = textVal;
                            }
                            break;
                        // An unknown or empty BK code empties AN before the message dialog is
                        // shown, so nothing stays in a cell that has no mask rule.
                        default:
                            sViewTK.Cells[(int)iRow - 1, ColKyThangMoiDuocKhauTru - 1].Text = "";
                            frmMessage.ShowDialog();
                            break;
                    }
                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("AB"))
                {
                    SetDeclarationPeriod(sViewTK, ToKhaiInfo);
                }
            }

            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Handles clicks on the first sheet only. idxRow and idxCol are 0-based here: they are
        /// compared with the raw ArrayCellId elements and with column numbers less 1. The method
        /// keeps two pairs of checkboxes mutually exclusive: the fixed cells S_8 and S_10, and
        /// columns AW and AX within each table row.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sViewTK = winFpSpread.Sheets[0];

                    // Both flags are read before any write. The clicked cell's value as read here
                    // decides the value of the other cell in the pair.
                    bool htTruoc = Convert.ToBoolean(sViewTK.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value);
                    bool ktTruoc = Convert.ToBoolean(sViewTK.Cells[CellId_KTTruocHTSau[1], CellId_KTTruocHTSau[0]].Value);

                    //Đảm bảo value radio button ko nhưng nhiều hơn 1

                    if (idxRow == CellId_HTTruocKTSau[1] && idxCol == CellId_HTTruocKTSau[0])
                    {
                        // Clicking S_8 sets S_10 to the opposite of S_8's current value, so
                        // exactly one of the two is true after the click. Clicking S_10 below
                        // mirrors this for S_8.
                        if (htTruoc == false)
                        {
                            sViewTK.Cells[CellId_KTTruocHTSau[1], CellId_KTTruocHTSau[0]].Value = true;
                        }
                        else
                        {
                            sViewTK.Cells[CellId_KTTruocHTSau[1], CellId_KTTruocHTSau[0]].Value = false;
                        }
                    }
                    else if (idxRow == CellId_KTTruocHTSau[1] && idxCol == CellId_KTTruocHTSau[0])
                    {
                        if (ktTruoc == false)
                        {
                            sViewTK.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value = true;
                        }
                        else
                        {
                            sViewTK.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value = false;
                        }
                    }

                    int ColTruoc = HTKKFile.ColumnLettersToIndex("AW");
                    int ColSau = HTKKFile.ColumnLettersToIndex("AX");
                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[0].Tables[0];
                    // The template row start is 1-based, so subtracting 1 gives the 0-based first
                    // data row, matching idxRow.
                    int rownumStart = table.Location.DataLocationTemplateRowStart - 1;

                    // The row test covers rownumStart through rownumStart plus RowsValues.Count,
                    // with both ends included.
                    if ((idxCol == ColTruoc - 1 || idxCol == ColSau - 1) && (idxRow >= rownumStart && idxRow <= rownumStart + table.RowsValues.Count))
                    {
                        bool cellTruoc = Convert.ToBoolean(sViewTK.Cells[idxRow, ColTruoc - 1].Value);
                        bool cellSau = Convert.ToBoolean(sViewTK.Cells[idxRow, ColSau - 1].Value);

                        // The pair ends with AW true and AX false only when AW was clicked and AW
                        // is already true. Every other click in the range, including a click on AW
                        // while it is false, makes AX true and AW false.
                        if (idxCol == ColTruoc - 1 && cellTruoc)
                        {
                            sViewTK.Cells[idxRow, ColSau - 1].Value = false;
                            sViewTK.Cells[idxRow, ColTruoc - 1].Value = true;
                        }
                        else
                        {
                            sViewTK.Cells[idxRow, ColSau - 1].Value = true;
                            sViewTK.Cells[idxRow, ColTruoc - 1].Value = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds Items and ItemData from the same array, "Q1" through "Q4". The shown value and
        /// the stored value are therefore equal.
        /// </summary>
        private void initComboboxQuy()
        {
            comboQuy = new ComboBoxCellType();
            var quy = new string[4];
            for (int i = 1; i <= 4; i++)
            {
                quy[i - 1] = "Q" + i;
            }
            comboQuy.ItemData = quy;
            comboQuy.Items = quy;
        }
        /// <summary>
        /// Builds Items and ItemData from the same array, "1" through "12", without leading zeros.
        /// </summary>
        private void initComboboxThang()
        {
            comboThang = new ComboBoxCellType();
            var thang = new string[12];
            for (int i = 1; i <= 12; i++)
            {
                thang[i - 1] = i.ToString();
            }
            comboThang.ItemData = thang;
            comboThang.Items = thang;
        }

        /// <summary>
        /// Writes the header's maXaPhuongNNT and tenXaPhuongNNT into maXa and tenXa under the given
        /// node. The paths are relative to xmlNode, so the caller must pass the node that contains
        /// HSoKhaiThue. A missing node is skipped, and exceptions are logged without being
        /// rethrown.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo header, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                XmlNode manode = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/Header/maXa");
                XmlNode tennode = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/Header/tenXa");

                if (manode != null)
                {
                    manode.InnerText = header.maXaPhuongNNT;
                }
                if (tennode != null)
                {
                    tennode.InnerText = header.tenXaPhuongNNT;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs after an XML import. It has no try/catch, so a missing static cell or a failing
        /// lookup reaches the caller. It writes the two MoneyToText cells from the imported total
        /// values, then reapplies the AN masks row by row in the same way as AutoBindData_0.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            HTKKCMCSheetInfo sheetInfoTK = ToKhaiInfo.SheetInfos[0];
            SheetView sViewTK = winFpSpread.Sheets[0];
            int ColKyThangMoiDuocKhauTru = HTKKFile.ColumnLettersToIndex("AN");
            int ColTuThang = HTKKFile.ColumnLettersToIndex("BK");
            HTKKCMCCellInfo cellTongCol11 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => { return cell.Path.Equals("pathTongTienNSNN_BangChu"); });
            HTKKCMCCellInfo cellTongCol11_ToKhai = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => { return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/BuTruChoKhoanPNop/tongCot11"); });

            HTKKCMCCellInfo cell_TongTienTraLai_BangChu = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => { return cell.Path.Equals("pathTongTienHoanTra_BangChu"); });
            HTKKCMCCellInfo cell_TongTienTraLai = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => { return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/soTienHoanTra"); });

            SheetView sViewTK1 = winFpSpread.Sheets[0];
            // Here the text comes from the imported static-cell Value, not from the sheet cells.
            // It is written to Value rather than Text, and zero is not blanked.
            sViewTK1.Cells[cellTongCol11.CellTemplate.RowIndex - 1, cellTongCol11.CellTemplate.ColIndex - 1].Value = MoneyHelpers.MoneyToText(cellTongCol11_ToKhai.Value);
            sViewTK1.Cells[cell_TongTienTraLai_BangChu.CellTemplate.RowIndex - 1, cell_TongTienTraLai_BangChu.CellTemplate.ColIndex - 1].Value = MoneyHelpers.MoneyToText(cell_TongTienTraLai.Value);


            // The masks depend on each row's BK code. They must be applied after import because
            // import can change that code.
            HTKKCMCTableInfo table = sheetInfoTK.Tables[0];
            int rowNumSynevel = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                string maLanPhatSinh = sViewTK.Cells[rowNumSynevel + i - 1, ColTuThang - 1].Text;
                FomartKyTinh(sViewTK, maLanPhatSinh, rowNumSynevel + i, ColKyThangMoiDuocKhauTru);
                
            }
        }

        /// <summary>
        /// Returns true whenever Validate_0 completes without throwing. The outcome of the checks
        /// is shown only through cell highlights and the tab colour, not through the return value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the AE_29 date and, for each table row, the AT date and the AN period against its
        /// BK code. Failing cells are marked pink, and the tab colour is chosen from the highest
        /// level seen: 2 pink, 1 yellow, anything else white.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[0];
                int tabStripColor = 0;
                // The starting level comes from levelWarning key 0, or 0 when the key is absent.
                // This method can only raise it to 2, never lower it, so a level of 1 set
                // elsewhere still gives a yellow tab.
                levelWarning.TryGetValue(0, out tabStripColor);

                string tungayDNKT = sViewTK.Cells[CellId_NgayCap[1], CellId_NgayCap[0]].Text;


                // Old marks are removed before each check, so a cell corrected since the last run
                // loses its pink background.
                HTKKFile.RemoveValidate(sViewTK, CellId_NgayCap[1], CellId_NgayCap[0], false);
                // The AE_29 date fails when it is later than the current time. The message text is
                // taken from the cell E_60 by GetMessage.
                if (ConvertHelpers.ConvertToDateTime(tungayDNKT, "dd/MM/yyyy") > DateTime.Now)
                {
                    HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_NgayCap[1], CellId_NgayCap[0],
                                                   HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_60")), 0);
                    tabStripColor = 2;
                }


                HTKKCMCTableInfo table = sheet.Tables[0];
                // This row is already 0-based, so rowNumSynevel + i is used directly as the Cells
                // row.
                int rowNumSynevel = table.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo row = table.RowsInfo;
                string[] path = new string[8];

                for (int i = 0; i < table.RowsValues.Count; i++)
                {

                    HTKKFile.RemoveValidate(sViewTK, rowNumSynevel + i, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                    HTKKFile.RemoveValidate(sViewTK, rowNumSynevel + i, HTKKFile.ColumnLettersToIndex("AT") - 1, false);
                    HTKKFile.RemoveValidate(sViewTK, rowNumSynevel + i, HTKKFile.ColumnLettersToIndex("AN") - 1, false);

                    string NgayPNop_ToKhai = sViewTK.Cells[rowNumSynevel + i, HTKKFile.ColumnLettersToIndex("AT") - 1].Text;
                    // A payment date in AT that is later than now gets the E_42 message.
                    if (ConvertHelpers.ConvertToDateTime(NgayPNop_ToKhai, "dd/MM/yyyy") > DateTime.Now)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowNumSynevel + i, HTKKFile.ColumnLettersToIndex("AT") - 1,
                                                       HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_42")), 0);
                        tabStripColor = 2;
                    }

                    string NTinh_Tu_ToKhai = sViewTK.Cells[rowNumSynevel + i, HTKKFile.ColumnLettersToIndex("AN") - 1].Text;

                    // An empty AN cell is never checked, whatever code its row has in BK.
                    if (!string.IsNullOrEmpty(NTinh_Tu_ToKhai))
                    {
                        string MaLanPhatSinh = sViewTK.Cells[rowNumSynevel + i, HTKKFile.ColumnLettersToIndex("BK") - 1].Text;

                        // The header date is looked up again for every row. If no static cell has
                        // this path, Find returns null and the exception is logged and rethrown.
                        HTKKCMCCellInfo tungayToKhai = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => { return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ngay"); });
                        if (!ConvertHelpers.IsNulOrEmpty(tungayToKhai.Value))
                        {
                            var ngaytokhai = ConvertHelpers.ConvertToDateTime(tungayToKhai.Value, "dd/MM/yyyy");

                            // For M and D, the period fails when it does not parse, or when its
                            // first day is later than the header date. Both cases get the E_43
                            // message.
                            if (MaLanPhatSinh == "M")
                            {
                                if ((ConvertHelpers.ConvertToDateTime("01/" + NTinh_Tu_ToKhai, "dd/MM/yyyy") == DateTime.MinValue) || !(ConvertHelpers.ConvertToDateTime("01/" + NTinh_Tu_ToKhai, "dd/MM/yyyy") <= ngaytokhai))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, rowNumSynevel + i, HTKKFile.ColumnLettersToIndex("AN") - 1,
                                                                   HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_43")), 0);
                                    tabStripColor = 2;
                                }
                            }
                            else if (MaLanPhatSinh == "D")
                            {
                                if ((ConvertHelpers.ConvertToDateTime(NTinh_Tu_ToKhai, "dd/MM/yyyy") == DateTime.MinValue) || !(ConvertHelpers.ConvertToDateTime(NTinh_Tu_ToKhai, "dd/MM/yyyy") <= ngaytokhai))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, rowNumSynevel + i, HTKKFile.ColumnLettersToIndex("AN") - 1,
                                                                   HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_43")), 0);
                                    tabStripColor = 2;
                                }
                            }
                            else if (MaLanPhatSinh == "Y")
                            {
                                // && binds tighter than ||, so two cases get E_43: a four-digit
                                // numeric year that fails to parse, or any value whose 1 January
                                // is later than the header date. A value that does neither but is
                                // not a four-character number falls through to E_56.
                                if (GeneralFunctions.IsNumeric(NTinh_Tu_ToKhai) && NTinh_Tu_ToKhai.Length == 4 && ConvertHelpers.ConvertToDateTime("01/01/" + NTinh_Tu_ToKhai, "dd/MM/yyyy") == DateTime.MinValue || ConvertHelpers.ConvertToDateTime("01/01/" + NTinh_Tu_ToKhai, "dd/MM/yyyy") > ngaytokhai)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, rowNumSynevel + i, HTKKFile.ColumnLettersToIndex("AN") - 1,
                                                                   HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_43")), 0);
                                    tabStripColor = 2;
                                }
                                else if (!(GeneralFunctions.IsNumeric(NTinh_Tu_ToKhai) && NTinh_Tu_ToKhai.Length == 4))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, rowNumSynevel + i, HTKKFile.ColumnLettersToIndex("AN") - 1, HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_56")), 0);
                                    tabStripColor = 2;
                                }
                            }
                            else if (MaLanPhatSinh == "Q")
                            {
                                // The first day of the quarter must parse and must not be later
                                // than the declaration date. The month is built the same way as
                                // the quarter check in CellChange_0.
                                if ((ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(NTinh_Tu_ToKhai.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + NTinh_Tu_ToKhai.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                                    || !(ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(NTinh_Tu_ToKhai.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + NTinh_Tu_ToKhai.Split('/')[1], "dd/MM/yyyy") <= ngaytokhai))
                                {
                                    // Quarter failures get the E_61 message instead of the E_43
                                    // used for the other codes.
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, rowNumSynevel + i, HTKKFile.ColumnLettersToIndex("AN") - 1,
                                                                   HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_61")), 0);
                                    tabStripColor = 2;
                                }
                            }
                        }
                    }
                }



                // The colour is set once after all checks, so one failing cell anywhere on the
                // sheet turns the whole tab pink.
                if (tabStripColor == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (tabStripColor == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads each Item element's Value attribute, splits it on "###", and collects the third
        /// field whenever the first field parses to loaiHT. For example, "2###a###b" with loaiHT 2
        /// adds "b". It returns null when the file is missing or on any exception, such as a
        /// missing attribute or fewer than three fields.
        /// </summary>
        public List<string> GetDM(string fileDmThue, int loaiHT)
        {
            try
            {

                List<string> lstReturn = new List<string>();
                XmlDocument doc = new XmlDocument();
                // With no resolver, the loader does not fetch external DTDs or entities that the
                // file refers to.
                doc.XmlResolver = null;
                if (!File.Exists(fileDmThue)) return null;
                doc.Load(fileDmThue);
                XmlNodeList nodelist = doc.GetElementsByTagName("Item");
                foreach (XmlNode node in nodelist)
                {
                    var Value = node.Attributes["Value"].Value;
                    string[] arrValue = System.Text.RegularExpressions.Regex.Split(Value, "###");
                    var nloai = arrValue[0];

                    string ntt = "";
                    // A first field that does not parse becomes 0, so such items are collected
                    // only when loaiHT is 0.
                    if (ConvertHelpers.ToIntOrDefault(nloai, 0) == loaiHT)
                    {
                        ntt = arrValue[2];
                        lstReturn.Add(ntt);
                    }
                }

                return lstReturn;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }


        /// <summary>
        /// Gives the cell at 1-based iRow and indexColKyTinh a mask that matches the period code: Y
        /// is a year, Q a digit and year, M a month and year, and D a full date. Any other code,
        /// including an empty one, gets a mask cell with no Mask set. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        public void FomartKyTinh(SheetView sViewTK, string maLanPhatSinh, int iRow, int indexColKyTinh)
        {
            try
            {
                MaskCellType maskCellType = new MaskCellType();
                // Unfilled mask positions are shown with '.' instead of the default placeholder.
                maskCellType.MaskChar = '.';
                switch (maLanPhatSinh)
                {
                    case "Y":
                        maskCellType.Mask = "0000";
                        break;
                    case "Q":
                        maskCellType.Mask = "0/0000";
                        break;
                    case "M":
                        maskCellType.Mask = "00/0000";
                        break;
                    case "D":
                        maskCellType.Mask = "00/00/0000";
                        break;
                }
                // The old cell type is cleared before the new mask is set. Each call installs its
                // own new MaskCellType instance.
                sViewTK.Cells[iRow - 1, indexColKyTinh - 1].ResetCellType();
                sViewTK.Cells[iRow - 1, indexColKyTinh - 1].CellType = maskCellType;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets BR_104 to the MM/yyyy form of the header date cell, for example "05/yyyy" for a
        /// header date in May. It does nothing when the header date is empty or BR_104 already
        /// holds text, so a value the user entered is kept.
        /// </summary>
        public void SetDeclarationPeriod(SheetView sViewTK, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

            int[] idCell_KyKeKhaiDenThang = GeneralFunctions.ArrayCellId("BR_104");
            string pathNgay = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ngay";

            // The header cell's template indexes are 1-based, so 1 is subtracted before reading
            // the sheet. A missing path gives null, and the next line then throws.
            HTKKCMCCellInfo cellNgayDNHT = sheetInfo.StaticCells.FirstOrDefault(x => x.Path == pathNgay);
            string ngayDNHT = sViewTK.Cells[cellNgayDNHT.CellTemplate.RowIndex - 1, cellNgayDNHT.CellTemplate.ColIndex - 1].Text.Trim();

            if (!string.IsNullOrEmpty(ngayDNHT))
            {
                if (string.IsNullOrEmpty(sViewTK.Cells[idCell_KyKeKhaiDenThang[1], idCell_KyKeKhaiDenThang[0]].Text))
                {
                    // ParseExact throws when the header text is not exactly dd/MM/yyyy. This
                    // method does not catch it, so the caller's handler receives it.
                    DateTime ngaydnht = DateTime.ParseExact(ngayDNHT, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None);
                    sViewTK.Cells[idCell_KyKeKhaiDenThang[1], idCell_KyKeKhaiDenThang[0]].Text = ngaydnht.ToString("MM/yyyy");
                }
            }
        }
    }
}
