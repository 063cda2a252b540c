/*
 * Drives the first sheet of a FarPoint Spread form: it fills cells when the form opens, reacts to
 * cell edits and checkbox clicks, restores formatting after an XML import, marks invalid dates,
 * and reads a display list from an XML catalogue. Every method works on `winFpSpread.Sheets[0]`
 * and on `ToKhaiInfo.SheetInfos[0]` with its first table, whose `DataLocationTemplateRowStart` and
 * `RowsValues.Count` set the range of data rows. The code for each row in column BK chooses the
 * input mask that `FomartKyTinh` puts on a period cell; opening, editing and import all call it.
 * Opening and edits to column AB both call `SetDeclarationPeriod`, which fills BR_104 only while
 * it is empty.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no per-form data apart from the cell addresses and two combo cell types, so one
    /// instance can serve repeated calls for the same sheet.
    /// </summary>
    public class RefundRequestSheet3
    {
        /// <summary>
        /// Cell addresses written as column letters, an underscore and a row. `ArrayCellId` turns
        /// each one into an array that is indexed as `Cells[id[1], id[0]]`: element 1 is the row
        /// and element 0 is the column, and both are used without subtracting one.
        /// </summary>
        private string cellId_SoDeNghiHoan = "H_6";
        private string cellId_HTTruocKTSau = "S_8";
        private string cellId_KTTruocHTSau = "S_10";
        private string cellId_NgayCap = "AE_29";
        /// <summary>
        /// Each property parses its address string again every time it is read, so changing one of
        /// the string fields above moves every lookup that uses it.
        /// </summary>
        private int[] CellId_SoDeNghiHoan { get { return GeneralFunctions.ArrayCellId(cellId_SoDeNghiHoan); } }
        private int[] CellId_HTTruocKTSau { get { return GeneralFunctions.ArrayCellId(cellId_HTTruocKTSau); } }
        private int[] CellId_KTTruocHTSau { get { return GeneralFunctions.ArrayCellId(cellId_KTTruocHTSau); } }
        private int[] CellId_NgayCap { get { return GeneralFunctions.ArrayCellId(cellId_NgayCap); } }

        /// <summary>
        /// These two combo cell types are rebuilt by `initComboboxQuy` and `initComboboxThang`, and
        /// nothing in this class places them on a cell.
        /// </summary>
        private ComboBoxCellType comboQuy = new ComboBoxCellType();
        private ComboBoxCellType comboThang = new ComboBoxCellType();
        /// <summary>
        /// Runs when the sheet is bound. It writes the quarter start and end dates, fills each end
        /// date from its start date, sets the declaration period, applies the period masks row by
        /// row, and writes the tax-office name and code cells. Any failure is logged and rethrown,
        /// so a start date that does not match dd/MM/yyyy stops the whole bind.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Truong hop tu dong bind
                SheetView sheetView = winFpSpread.Sheets[0];
                sheetView.AutoCalculation = true;
                // `ColumnLettersToIndex` values are one-based in this class: every cell access
                // subtracts one, while the `ArrayCellId` addresses below are used as they are.
                int colIndexKyTinhDauTien = HTKKFile.ColumnLettersToIndex("AN");
                int colIndexMaLanPhatSinh = HTKKFile.ColumnLettersToIndex("BK");
                // These are fixed single cells in rows 104, 105 and 110. Each FROM cell has a
                // matching TO cell, and columns BJ/BK and BO/BP form the two pairs of each row.
                int[] cellId_NgayDNghiHoanDu_FROM = GeneralFunctions.ArrayCellId("BJ_104");
                int[] cellId_NgayDNghiHoanDu_TO = GeneralFunctions.ArrayCellId("BK_104");
                int[] cellId_NgayDNghiHoanDu_FROM_M = GeneralFunctions.ArrayCellId("BO_104");
                int[] cellId_NgayDNghiHoanDu_TO_M = GeneralFunctions.ArrayCellId("BP_104");
                int[] cellId_NgayDNghiHoanDu_FROM2 = GeneralFunctions.ArrayCellId("BJ_105");
                int[] cellId_NgayDNghiHoanDu_TO2 = GeneralFunctions.ArrayCellId("BK_105");
                int[] cellId_NgayDNghiHoanDu_FROM2_M = GeneralFunctions.ArrayCellId("BO_105");
                int[] cellId_NgayDNghiHoanDu_TO2_M = GeneralFunctions.ArrayCellId("BP_105");
                int[] cellId_yPhaiHuyDongVon_TuNgay = GeneralFunctions.ArrayCellId("J_110");
                int[] cellId_yPhaiHuyDongVon_DenNgay = GeneralFunctions.ArrayCellId("M_110");
                int[] cellId_CTT_DNghiHoan_FROM = GeneralFunctions.ArrayCellId("BJ_110");
                int[] cellId_CTT_DNghiHoan_TO = GeneralFunctions.ArrayCellId("BK_110");
                int[] cellId_CTT_DNghiHoan_FROM_M = GeneralFunctions.ArrayCellId("BO_110");
                int[] cellId_CTT_DNghiHoan_TO_M = GeneralFunctions.ArrayCellId("BP_110");
                // The row-105 cells are written only for quarterly periods. The first and second
                // '/'-separated parts of `TuThang` (for the BJ/BK pair) and of `DenThang` (for the
                // BO/BP pair) go to the quarter start and end helpers. Any other `KieuKy` leaves
                // those cells as they were.
                if (PeriodInfo.KieuKy == "Q")
                {
                    //Cột từ kỳ
                    sheetView.Cells[cellId_NgayDNghiHoanDu_FROM2[1], cellId_NgayDNghiHoanDu_FROM2[0]].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(PeriodInfo.TuThang.Split('/')[0]), int.Parse(PeriodInfo.TuThang.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                    sheetView.Cells[cellId_NgayDNghiHoanDu_TO2[1], cellId_NgayDNghiHoanDu_TO2[0]].Text = GeneralFunctions.GetNgayCuoiQuy(int.Parse(PeriodInfo.TuThang.Split('/')[0]), int.Parse(PeriodInfo.TuThang.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                    sheetView.Cells[cellId_NgayDNghiHoanDu_FROM2_M[1], cellId_NgayDNghiHoanDu_FROM2_M[0]].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(PeriodInfo.DenThang.Split('/')[0]), int.Parse(PeriodInfo.DenThang.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                    sheetView.Cells[cellId_NgayDNghiHoanDu_TO2_M[1], cellId_NgayDNghiHoanDu_TO2_M[0]].Text = GeneralFunctions.GetNgayCuoiQuy(int.Parse(PeriodInfo.DenThang.Split('/')[0]), int.Parse(PeriodInfo.DenThang.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                }


                // Sets each TO cell to the last day of the month in its FROM cell. For example,
                // "15/02/2024" gives `DaysInMonth(2024, 2)` = 29, and "/02/2024" is appended to
                // make "29/02/2024". An empty FROM cell leaves the TO cell unchanged, and text in
                // any other format makes `ParseExact` throw.
                string ngayFrom = sheetView.Cells[cellId_NgayDNghiHoanDu_FROM[1], cellId_NgayDNghiHoanDu_FROM[0]].Text.Trim();
                if (!string.IsNullOrEmpty(ngayFrom))
                {
                    DateTime ngayDauThang = DateTime.ParseExact(ngayFrom, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None);
                    string ngayCuoiThang = DateTime.DaysInMonth(ngayDauThang.Year, ngayDauThang.Month) + ngayDauThang.ToString("/MM/yyyy");
                    sheetView.Cells[cellId_NgayDNghiHoanDu_TO[1], cellId_NgayDNghiHoanDu_TO[0]].Text = ngayCuoiThang;
                }

                string ngayFromM = sheetView.Cells[cellId_NgayDNghiHoanDu_FROM_M[1], cellId_NgayDNghiHoanDu_FROM_M[0]].Text.Trim();
                if (!string.IsNullOrEmpty(ngayFromM))
                {
                    DateTime ngayDauThang = DateTime.ParseExact(ngayFromM, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None);
                    string ngayCuoiThang = DateTime.DaysInMonth(ngayDauThang.Year, ngayDauThang.Month) + ngayDauThang.ToString("/MM/yyyy");
                    sheetView.Cells[cellId_NgayDNghiHoanDu_TO_M[1], cellId_NgayDNghiHoanDu_TO_M[0]].Text = ngayCuoiThang;
                }

                string ngayFrom2 = sheetView.Cells[cellId_CTT_DNghiHoan_FROM[1], cellId_CTT_DNghiHoan_FROM[0]].Text.Trim();
                if (!string.IsNullOrEmpty(ngayFrom2))
                {
                    DateTime ngayDauThang = DateTime.ParseExact(ngayFrom2, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None);
                    string ngayCuoiThang = DateTime.DaysInMonth(ngayDauThang.Year, ngayDauThang.Month) + ngayDauThang.ToString("/MM/yyyy");
                    sheetView.Cells[cellId_CTT_DNghiHoan_TO[1], cellId_CTT_DNghiHoan_TO[0]].Text = ngayCuoiThang;
                }

                string ngayFrom3 = sheetView.Cells[cellId_CTT_DNghiHoan_FROM_M[1], cellId_CTT_DNghiHoan_FROM_M[0]].Text.Trim();
                if (!string.IsNullOrEmpty(ngayFrom3))
                {
                    DateTime ngayDauThang = DateTime.ParseExact(ngayFrom3, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None);
                    string ngayCuoiThang = DateTime.DaysInMonth(ngayDauThang.Year, ngayDauThang.Month) + ngayDauThang.ToString("/MM/yyyy");
                    sheetView.Cells[cellId_CTT_DNghiHoan_TO_M[1], cellId_CTT_DNghiHoan_TO_M[0]].Text = ngayCuoiThang;
                }

                // This runs after the date cells are filled. It writes BR_104 from the header date
                // only when BR_104 is still blank, so a value the user already entered is kept.
                SetDeclarationPeriod(sheetView, ToKhaiInfo);

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                int rowTemplateDuLieu = table.Location.DataLocationTemplateRowStart;
                // For each data row, the code in column BK is read with a zero-based row index.
                // The one-based row is passed to `FomartKyTinh`, which subtracts one itself, so
                // both refer to the same sheet row. The mask is placed in column AN.
                for (int rowInfo = 0; rowInfo < table.RowsValues.Count; rowInfo++)
                {
                    var maLanPhatSinh = sheetView.Cells[rowTemplateDuLieu + rowInfo - 1, colIndexMaLanPhatSinh - 1].Text;
                    FomartKyTinh(sheetView, maLanPhatSinh, rowTemplateDuLieu + rowInfo, colIndexKyTinhDauTien);
                }

                var cellId_TenCQT = GeneralFunctions.ArrayCellId("H_14");
                var cellId_Tinh_ThanhPho = GeneralFunctions.ArrayCellId("AA_14");
                var cellId_MaCQT = GeneralFunctions.ArrayCellId("BI_14");
                var tenCqtCapCuc = TTinChung.tenCQTCapCuc;
                var tenCqtNoiNop = TTinChung.tenCQTNoiNop;
                // A name with '-' at index 4 loses its first six characters (four characters, the
                // dash and the next character) and is then trimmed. For example, "ABCD- Name"
                // becomes "Name". Any other name is kept as it is.
                if (tenCqtCapCuc.IndexOf("-") == 4)
                {
                    tenCqtCapCuc = tenCqtCapCuc.Substring(6).Trim();
                }

                // If `maCQTCapCuc` is one of the four listed codes, the AA_14 and BI_14 cells get
                // the `NoiNop` name and code. Otherwise all three cells take the `CapCuc` values.
                // H_14 gets the trimmed `CapCuc` name in both cases.
                if ("10100,70100,71300,71100".Split(',').Contains(TTinChung.maCQTCapCuc))
                {
                    sheetView.Cells[cellId_TenCQT[1], cellId_TenCQT[0]].Text = tenCqtCapCuc;
                    sheetView.Cells[cellId_Tinh_ThanhPho[1], cellId_Tinh_ThanhPho[0]].Text = TTinChung.tenCQTNoiNop;
                    sheetView.Cells[cellId_MaCQT[1], cellId_MaCQT[0]].Text = TTinChung.maCQTNoiNop;
                }
                else
                {
                    sheetView.Cells[cellId_TenCQT[1], cellId_TenCQT[0]].Text = tenCqtCapCuc;
                    sheetView.Cells[cellId_Tinh_ThanhPho[1], cellId_Tinh_ThanhPho[0]].Text = tenCqtCapCuc;
                    tenCqtNoiNop = tenCqtCapCuc;
                    sheetView.Cells[cellId_MaCQT[1], cellId_MaCQT[0]].Text = TTinChung.maCQTCapCuc;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and then thrown again, so the
                // caller still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles a committed edit. Here `iRow` and `iCol` are one-based, which is why columns are
        /// compared without adjustment and cells are indexed with `iRow - 1`. Different columns
        /// trigger different updates: AI re-masks AN; AE or AY rewrites two amount-in-words cells;
        /// AN fills the four date cells BL to BO; AB refreshes the declaration period.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                //Các cell động

                int iRowGridValue = (int)iRow;
                int colDinhKy = HTKKFile.ColumnLettersToIndex("J");
                int colIndexKyTinhDauTien = HTKKFile.ColumnLettersToIndex("AI");
                int colIndexMaLanPhatSinh = HTKKFile.ColumnLettersToIndex("BK");
                int colIndexKyBatDauHoanThuc = HTKKFile.ColumnLettersToIndex("AN");
                int colIndexKyKhauTruTu = HTKKFile.ColumnLettersToIndex("AE");
                int colIndexKyKhauTruDen = HTKKFile.ColumnLettersToIndex("AY");
                int colIndex_tGian_TuNgay = HTKKFile.ColumnLettersToIndex("BL");
                int colIndex_tGian_DenNgay = HTKKFile.ColumnLettersToIndex("BM");
                int colIndex_tGian_KhoanHuongUuDai_Tu_Thang = HTKKFile.ColumnLettersToIndex("BN");
                int colIndex_tGian_KhoanHuongUuDai_DenThang = HTKKFile.ColumnLettersToIndex("BO");

                // The static cells are found by their XML path or by a fixed key. If a path is
                // missing, the lookup returns null and the first use throws; the catch at the end
                // of this method only logs that exception.
                string path_TongTienNSNN_BangChu = "pathTongTienNSNN_BangChu";
                string path_TongCol11 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/BuTruChoKhoanPNop/tongCot11";
                HTKKCMCCellInfo TongNSNN_BangChu = sheetInfo.StaticCells.FirstOrDefault(x => x.Path == path_TongTienNSNN_BangChu);
                HTKKCMCCellInfo TongCol11 = sheetInfo.StaticCells.FirstOrDefault(x => x.Path == path_TongCol11);

                string path_TongTienHoanTra_BangChu = "pathTongTienHoanTra_BangChu";
                HTKKCMCCellInfo TongHoanTra_BangChu = sheetInfo.StaticCells.FirstOrDefault(x => x.Path == path_TongTienHoanTra_BangChu);
                string path_TongTienHoanTra = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/soTienHoanTra";
                HTKKCMCCellInfo TongHoanTra = sheetInfo.StaticCells.FirstOrDefault(x => x.Path == path_TongTienHoanTra);

                // `sheetIndex` is read, but all the work below targets sheet 0 whatever the active
                // sheet is.
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                SheetView sViewTK = winFpSpread.Sheets[0];

                // Editing column AI reapplies the mask on column AN of the same row, using that
                // row's BK code, and then blanks AN so that a value typed under the old mask does
                // not remain.
                if (iCol == colIndexKyTinhDauTien)
                {
                    var maLanPhatSinh = sViewTK.Cells[iRowGridValue - 1, colIndexMaLanPhatSinh - 1].Text;
                    FomartKyTinh(sViewTK, maLanPhatSinh, (int)iRow, colIndexKyBatDauHoanThuc);
                    sViewTK.Cells[(int)iRow - 1, colIndexKyBatDauHoanThuc - 1].Text = "";//xóa giá trị kỳ bắt đầu hoàn
                }
                else if (iCol == colIndexKyKhauTruTu || iCol == colIndexKyKhauTruDen)
                {
                    //số thuế tổng hợp nhập
                    long tongThueTH = Convert.ToInt64(sViewTK.Cells[TongCol11.CellTemplate.RowIndex - 1, TongCol11.CellTemplate.ColIndex - 1].Value);
                    // The totals come from the cells behind the `tongCot11` and `soTienHoanTra`
                    // static cells. `Convert.ToInt64` turns an empty (null) cell value into 0.
                    string tongNSNN_BangChu = MoneyHelpers.MoneyToText(tongThueTH.ToString());
                    // A total of zero clears the words cell and does not write the words for zero.
                    // Any other total is written out by `MoneyToText`.
                    sViewTK.Cells[TongNSNN_BangChu.CellTemplate.RowIndex - 1, TongNSNN_BangChu.CellTemplate.ColIndex - 1].Text = (tongThueTH == 0 ? "" : tongNSNN_BangChu);

                    //tự động bind số tiền cần hoàn trả
                    long tongHoanTra = Convert.ToInt64(sViewTK.Cells[TongHoanTra.CellTemplate.RowIndex - 1, TongHoanTra.CellTemplate.ColIndex - 1].Value);
                    // This repeats the steps above for the direct-refund total and its own words
                    // cell.
                    string tongHoanTra_BangChu = MoneyHelpers.MoneyToText(tongHoanTra.ToString());
                    sViewTK.Cells[TongHoanTra_BangChu.CellTemplate.RowIndex - 1, TongHoanTra_BangChu.CellTemplate.ColIndex - 1].Text = (tongHoanTra == 0 ? "" : tongHoanTra_BangChu);
                }
                else if (iCol == colIndexKyBatDauHoanThuc)
                {

                    var maLanPhatSinh = sViewTK.Cells[iRowGridValue - 1, colIndexMaLanPhatSinh - 1].Text;
                    var strKyBatDauHoanThuc = sViewTK.Cells[(int)iRow - 1, colIndexKyBatDauHoanThuc - 1].Text;

                    // The message box is built before the code is checked, but it is shown only
                    // for an unrecognised BK code.
                    frmMessage msg = new frmMessage("0456", "3", "", "Thông báo");
                    // First pass: checks that the AN text parses for the row's period code. Month
                    // input gets "01/" in front, year input gets "01/01/" in front, and day input
                    // is parsed as it is. A value that parses to `DateTime.MinValue` makes the
                    // method return at once and leaves BL to BO untouched.
                    switch (maLanPhatSinh)
                    {
                        case "M":
                            if (ConvertHelpers.ConvertToDateTime("01/" + strKyBatDauHoanThuc, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }

                            break;
                        case "D":
                            if (ConvertHelpers.ConvertToDateTime(strKyBatDauHoanThuc, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }

                            break;
                        case "Y":
                            if (ConvertHelpers.ConvertToDateTime("01/01/" + strKyBatDauHoanThuc, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }

                            break;
                        case "Q":
                            // A quarter value such as "3/2024" loses any 'Q', then 3 * 3 - 2 = 7,
                            // which is padded to "07", giving "01/07/2024". A value with no '/'
                            // throws on `Split('/')[1]`, and the catch at the end of this method
                            // logs it.
                            if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(strKyBatDauHoanThuc.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + strKyBatDauHoanThuc.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }

                            break;
                        // Any BK code other than M, D, Y or Q clears AN and shows message "0456".
                        // The second pass is never reached.
                        default:
                            sViewTK.Cells[(int)iRow - 1, colIndexKyBatDauHoanThuc - 1].Text = "";
                            msg.ShowDialog();
                            return;
                    }


                    // Second pass: fills the from-date (BL), the to-date (BM) and the two
                    // month-period cells (BN, BO) from the AN text that has already been checked.
                    switch (maLanPhatSinh)
                    {
                        case "M":
                            // For month input "05/2024", BL = "01/05/2024" and BM = one month
                            // later minus a day = "31/05/2024". BN and BO both get "05/2024".
                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_TuNgay - 1].Text = DateTime.ParseExact("01/" + strKyBatDauHoanThuc, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_DenNgay - 1].Text = DateTime.ParseExact("01/" + strKyBatDauHoanThuc, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");

                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_KhoanHuongUuDai_Tu_Thang - 1].Text = strKyBatDauHoanThuc;
                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_KhoanHuongUuDai_DenThang - 1].Text = strKyBatDauHoanThuc;
                            break;
                        case "D":
                            // For day input "15/03/2024", BL and BM both get that same date, and
                            // BN and BO get its month, "03/2024".
                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_TuNgay - 1].Text = strKyBatDauHoanThuc;
                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_DenNgay - 1].Text = strKyBatDauHoanThuc;
                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_KhoanHuongUuDai_Tu_Thang - 1].Text = ConvertHelpers.ConvertToDateTime(strKyBatDauHoanThuc, "dd/MM/yyyy").ToString("MM/yyyy");
                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_KhoanHuongUuDai_DenThang - 1].Text = ConvertHelpers.ConvertToDateTime(strKyBatDauHoanThuc, "dd/MM/yyyy").ToString("MM/yyyy");
                            break;
                        case "Y":
                            // For year input "2024", BL = "01/01/2024" and BM = "01/12/2024" plus
                            // one month minus a day = "31/12/2024". BN and BO get "01/2024" and
                            // "12/2024".
                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_TuNgay - 1].Text = DateTime.ParseExact("01/01/" + strKyBatDauHoanThuc, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_DenNgay - 1].Text = DateTime.ParseExact("01/12/" + strKyBatDauHoanThuc, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");

                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_KhoanHuongUuDai_Tu_Thang - 1].Text = "01/" + strKyBatDauHoanThuc;
                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_KhoanHuongUuDai_DenThang - 1].Text = "12/" + strKyBatDauHoanThuc;
                            break;
                        case "Q":
                            // BM is the quarter start in BL plus three months minus one day. For
                            // example, if BL is "01/07/2024", BM is "30/09/2024". BN and BO copy
                            // the quarter text as it was typed.
                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_TuNgay - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(strKyBatDauHoanThuc.Split('/')[0].Replace("Q", "")), int.Parse(strKyBatDauHoanThuc.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_DenNgay - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(strKyBatDauHoanThuc.Split('/')[0].Replace("Q", "")), int.Parse(strKyBatDauHoanThuc.Split('/')[1]), 1, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");

                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_KhoanHuongUuDai_Tu_Thang - 1].Text = strKyBatDauHoanThuc;
                            sViewTK.Cells[(int)iRow - 1, colIndex_tGian_KhoanHuongUuDai_DenThang - 1].Text = strKyBatDauHoanThuc;
                            break;
                        default:
                            break;
                    }
                }

                // This check is separate from the if/else chain above and runs after it. An edit
                // to column AB (one-based) writes BR_104 from the header date, but only if BR_104
                // is blank.
                if (iCol == HTKKFile.ColumnLettersToIndex("AB"))
                    SetDeclarationPeriod(sViewTK, ToKhaiInfo);

            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one logs the exception and does not rethrow it.
                // Any cells written before the failure stay written.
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
        /// Handles checkbox clicks on sheet 0 when it is the active sheet. Here `idxRow` and
        /// `idxCol` are zero-based, so they match `ArrayCellId` addresses directly and match letter
        /// columns only after subtracting one.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sViewTK = winFpSpread.Sheets[0];
                    // Both header checkboxes are read before anything changes. Whichever of S_8
                    // and S_10 was clicked, the other is set to the opposite of the clicked box's
                    // value as read here, which keeps exactly one of them ticked.
                    bool has_HTTruocKTSau = Convert.ToBoolean(sViewTK.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value);
                    bool has_KTTruocHTSau = Convert.ToBoolean(sViewTK.Cells[CellId_KTTruocHTSau[1], CellId_KTTruocHTSau[0]].Value);
                    if (idxRow == CellId_HTTruocKTSau[1] && idxCol == CellId_HTTruocKTSau[0])
                    {
                        if (!has_HTTruocKTSau)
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
                        if (!has_KTTruocHTSau)
                        {
                            sViewTK.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value = true;
                        }
                        else
                        {
                            sViewTK.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value = false;
                        }
                    }
                    // The AW/AX pair is handled on its own, so a header click does not stop this
                    // check from running as well.
                    int colIndexCheckboxPhaiKhauTru = HTKKFile.ColumnLettersToIndex("AW");
                    int colIndexCheckboxPhaiNop = HTKKFile.ColumnLettersToIndex("AX");

                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo table = sheetInfo.Tables[0];
                    // The accepted rows run from the zero-based first data row up to that row plus
                    // `RowsValues.Count`, both ends included.
                    int rowTemplateDuLieu = table.Location.DataLocationTemplateRowStart - 1;
                    if ((idxCol == colIndexCheckboxPhaiKhauTru - 1 || idxCol == colIndexCheckboxPhaiNop - 1)
                    && (idxRow >= rowTemplateDuLieu && idxRow <= rowTemplateDuLieu + table.RowsValues.Count))
                    {

                        bool checkboxPhaiKhauTru = Convert.ToBoolean(sViewTK.Cells[idxRow, colIndexCheckboxPhaiKhauTru - 1].Value);
                        bool checkboxPhaiNop = Convert.ToBoolean(sViewTK.Cells[idxRow, colIndexCheckboxPhaiNop - 1].Value);

                        // Only a click on AW that leaves AW ticked keeps AW. Every other case,
                        // including a click on AX or unticking AW, sets AX to true and AW to
                        // false. The result is that exactly one box in the pair is ticked, and AX
                        // is the fallback.
                        if (idxCol == colIndexCheckboxPhaiKhauTru - 1 && checkboxPhaiKhauTru)
                        {
                            sViewTK.Cells[idxRow, colIndexCheckboxPhaiNop - 1].Value = false;
                            sViewTK.Cells[idxRow, colIndexCheckboxPhaiKhauTru - 1].Value = true;
                        }
                        else
                        {
                            sViewTK.Cells[idxRow, colIndexCheckboxPhaiNop - 1].Value = true;
                            sViewTK.Cells[idxRow, colIndexCheckboxPhaiKhauTru - 1].Value = false;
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
        /// Builds a fresh combo type whose `ItemData` and `Items` both point to the same array:
        /// "Q1" to "Q4". The loop writes the same values the initialiser already put there.
        /// </summary>
        private void initComboboxQuy()
        {
            comboQuy = new ComboBoxCellType();
            string[] quy = { "Q1", "Q2", "Q3", "Q4" };
            for (int i = 1; i <= 4; i++)
            {
                quy[i - 1] = "Q" + i.ToString();
            }
            comboQuy.ItemData = quy;
            comboQuy.Items = quy;
        }
        /// <summary>
        /// Builds a fresh combo type holding the month numbers "1" to "12" as text, with the same
        /// array used for both `ItemData` and `Items`.
        /// </summary>
        private void initComboboxThang()
        {
            comboThang = new ComboBoxCellType();
            string[] thang = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12" };
            for (int i = 1; i <= 12; i++)
            {
                thang[i - 1] = i.ToString();
            }
            comboThang.ItemData = thang;
            comboThang.Items = thang;
        }



        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs after an XML file has been loaded into the sheet. It rewrites both amount-in-words
        /// cells from the imported static values, then reapplies the AN masks row by row. Unlike
        /// `CellChange_0`, it writes the words even when the amount is zero. It has no try/catch of
        /// its own, so a missing static cell throws straight to the caller.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
            SheetView sViewTK = winFpSpread.Sheets[0];
            int colIndexKyTinhDauTien = HTKKFile.ColumnLettersToIndex("AN");
            int colIndexMaLanPhatSinh = HTKKFile.ColumnLettersToIndex("BK");
            HTKKCMCCellInfo TongNSNN_BangChu = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("pathTongTienNSNN_BangChu"));
            HTKKCMCCellInfo TongCol11 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/BuTruChoKhoanPNop/tongCot11"));
            HTKKCMCCellInfo TongHoanTra_BangChu = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("pathTongTienHoanTra_BangChu"));
            HTKKCMCCellInfo TongHoanTra = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/soTienHoanTra"));

            winFpSpread.Sheets[0].Cells[TongNSNN_BangChu.CellTemplate.RowIndex - 1, TongNSNN_BangChu.CellTemplate.ColIndex - 1].Value = MoneyHelpers.MoneyToText(TongCol11.Value);
            winFpSpread.Sheets[0].Cells[TongHoanTra_BangChu.CellTemplate.RowIndex - 1, TongHoanTra_BangChu.CellTemplate.ColIndex - 1].Value = MoneyHelpers.MoneyToText(TongHoanTra.Value);

            //Cập nhật format kỳ tính theo từng giá trị của cột mã lần phát sinh
            HTKKCMCTableInfo table = sheetInfo.Tables[0];
            int rowTemplateDuLieu = table.Location.DataLocationTemplateRowStart;                
            for (int rowInfo = 0; rowInfo < table.RowsValues.Count; rowInfo++)
            {
                var maLanPhatSinh = sViewTK.Cells[rowTemplateDuLieu + rowInfo - 1, colIndexMaLanPhatSinh - 1].Text;
                FomartKyTinh(sViewTK, maLanPhatSinh, rowTemplateDuLieu + rowInfo, colIndexKyTinhDauTien);
            }
        }


        /// <summary>
        /// Returns true whenever `Validate_0` finishes. Invalid cells are reported by the pink
        /// marks and the tab colour, not by the return value, and exceptions are logged and
        /// rethrown.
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
        /// Marks dates that fail its checks and colours the first tab to show the worst level
        /// found. The issue date AE_29 and each row's AT date must not be later than now. Each
        /// row's AN start period must parse for that row's BK code and must not be later than the
        /// header date.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int isLevel1 = 0;
                // The starting level comes from key 0 of `levelWarning`, and stays 0 if that key
                // is absent. Any failure found here raises it to 2. A level of 1 can only come
                // from the dictionary.
                levelWarning.TryGetValue(0, out isLevel1);
                string ngayCap = sViewTK.Cells[CellId_NgayCap[1], CellId_NgayCap[0]].Text;
                // The old mark on a cell is removed before that cell is checked again, so a cell
                // that has been corrected stops showing pink.
                HTKKFile.RemoveValidate(sViewTK, CellId_NgayCap[1], CellId_NgayCap[0], false);
                // A date that does not parse compares as not later than now and is not marked
                // here. The comparisons with `DateTime.MinValue` elsewhere treat that value as a
                // failed parse.
                if (ConvertHelpers.ConvertToDateTime(ngayCap, "dd/MM/yyyy") > DateTime.Now)
                {
                    HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_NgayCap[1], CellId_NgayCap[0], HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_60")), 0);
                    isLevel1 = 2;
                }
                // Kiem tra ngày đề nghị hoàn không được lớn hơn ngày hiện tại
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                // Here the first data row is made zero-based by subtracting one at this point, so
                // each row index below is used without any further adjustment.
                int rowTemplateDuLieu = table.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowInfo = table.RowsInfo;
                string[] listRowIsEmpty = new string[8];
                
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    // The marks on columns D, AT and AN are cleared for every row. Among these,
                    // only AT and AN are checked again in the code that follows.
                    HTKKFile.RemoveValidate(sViewTK, rowTemplateDuLieu + i, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                    HTKKFile.RemoveValidate(sViewTK, rowTemplateDuLieu + i, HTKKFile.ColumnLettersToIndex("AT") - 1, false);// ngày đề nghị hoàn
                    HTKKFile.RemoveValidate(sViewTK, rowTemplateDuLieu + i, HTKKFile.ColumnLettersToIndex("AN") - 1, false);


                    string ngayDeNghiHoan = sViewTK.Cells[rowTemplateDuLieu + i, HTKKFile.ColumnLettersToIndex("AT") - 1].Text;
                
                    if (ConvertHelpers.ConvertToDateTime(ngayDeNghiHoan, "dd/MM/yyyy") > DateTime.Now)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowTemplateDuLieu + i, (HTKKFile.ColumnLettersToIndex("AT") - 1), HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_42")), 0);
                        isLevel1 = 2;
                    }
                    
                    //Kiểm tra giá trị kỳ bắt đầu hoàn thừa "AN"  - ngày đề nghị hoàn
                    string strKyBatDauHoanThuc = sViewTK.Cells[rowTemplateDuLieu + i, HTKKFile.ColumnLettersToIndex("AN") - 1].Text;
                    // A blank AN cell is skipped. The AN check also runs only when the header
                    // `ngay` cell has a value, because that date is the upper limit for the start
                    // period.
                    if (!string.IsNullOrEmpty(strKyBatDauHoanThuc))
                    {
                        string maLanPhatSinh = sViewTK.Cells[rowTemplateDuLieu + i, HTKKFile.ColumnLettersToIndex("BK") - 1].Text;

                        HTKKCMCCellInfo NgayLap = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ngay"));
                        if (!ConvertHelpers.IsNulOrEmpty(NgayLap.Value))
                        {
                            // This reference date comes from the header `ngay` cell, not from the
                            // row's AT cell. For example, with a header date of "10/06/2024" and
                            // month input "07/2024", 01/07/2024 is later, so AN is marked.
                            DateTime ngayDeNghiHoan_Date = ConvertHelpers.ConvertToDateTime(NgayLap.Value, "dd/MM/yyyy");
                            switch (maLanPhatSinh)
                            {
                                case "M":
                                    // The day and month checks share one rule: the period's first
                                    // day must parse and must not be later than the reference
                                    // date. If it fails, message E_43 is attached.
                                    if (ConvertHelpers.ConvertToDateTime("01/" + strKyBatDauHoanThuc, "dd/MM/yyyy") == DateTime.MinValue || (ConvertHelpers.ConvertToDateTime("01/" + strKyBatDauHoanThuc, "dd/MM/yyyy") > ngayDeNghiHoan_Date))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowTemplateDuLieu + i, (HTKKFile.ColumnLettersToIndex("AN") - 1), HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        isLevel1 = 2;
                                    }
                                    break;
                                case "D":
                                    if (ConvertHelpers.ConvertToDateTime(strKyBatDauHoanThuc, "dd/MM/yyyy") == DateTime.MinValue || (ConvertHelpers.ConvertToDateTime(strKyBatDauHoanThuc, "dd/MM/yyyy") > ngayDeNghiHoan_Date))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowTemplateDuLieu + i, (HTKKFile.ColumnLettersToIndex("AN") - 1), HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        isLevel1 = 2;
                                    }
                                    break;
                                case "Y":
                                    // For a year code, a four-digit number that does not parse, or
                                    // a 1 January later than the reference date, gets message
                                    // E_43. Otherwise, a value that is not numeric or not four
                                    // characters long gets message E_56.
                                    if ((GeneralFunctions.IsNumeric(strKyBatDauHoanThuc) && strKyBatDauHoanThuc.Length == 4 && ConvertHelpers.ConvertToDateTime("01/01/" + strKyBatDauHoanThuc, "dd/MM/yyyy") == DateTime.MinValue)
                                        || ((ConvertHelpers.ConvertToDateTime("01/01/" + strKyBatDauHoanThuc, "dd/MM/yyyy") > ngayDeNghiHoan_Date)))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowTemplateDuLieu + i, (HTKKFile.ColumnLettersToIndex("AN") - 1), HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        isLevel1 = 2;
                                    }
                                    else if (!GeneralFunctions.IsNumeric(strKyBatDauHoanThuc) || strKyBatDauHoanThuc.Length != 4)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowTemplateDuLieu + i, (HTKKFile.ColumnLettersToIndex("AN") - 1), HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_56")), 0);
                                        isLevel1 = 2;
                                    }
                                    break;
                                case "Q":
                                    // The first month of the quarter is rebuilt as in
                                    // `CellChange_0` ("3/2024" gives 01/07/2024) and checked the
                                    // same way, but message E_61 is attached.
                                    if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(strKyBatDauHoanThuc.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + strKyBatDauHoanThuc.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue ||
                                        (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(strKyBatDauHoanThuc.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + strKyBatDauHoanThuc.Split('/')[1], "dd/MM/yyyy") > ngayDeNghiHoan_Date))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, rowTemplateDuLieu + i, (HTKKFile.ColumnLettersToIndex("AN") - 1), HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_61")), 0);
                                        isLevel1 = 2;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }


                // Pink means a failure was found, yellow means only the level passed in from the
                // dictionary, and white means none.
                if (isLevel1 == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (isLevel1 == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads the XML file and, for each `Item` element, splits its `Value` attribute on "###".
        /// The third part is collected when the first part, read as an integer, equals `loaiHT`.
        /// For example, with `loaiHT` = 3, "3###a###Text" adds "Text". The result is null if the
        /// file is missing or any error occurs, and an empty list if nothing matches.
        /// </summary>
        public List<string> GetDM(string fileDmThue, int loaiHT)
        {
            try
            {
                List<string> lItem = new List<string>();
                XmlDocument xmlDoc_DMToKhai = new XmlDocument();
                if (!File.Exists(fileDmThue))
                    return null;
                xmlDoc_DMToKhai.Load(fileDmThue);
                XmlNodeList nodeList = xmlDoc_DMToKhai.GetElementsByTagName("Item");
                string itemValue;
                string[] valueSplit;
                string soHieu;
                string tenHienThi;
                foreach (XmlNode node in nodeList)
                {
                    itemValue = node.Attributes["Value"].Value;
                    valueSplit = System.Text.RegularExpressions.Regex.Split(itemValue, "###");

                    soHieu = valueSplit[0];
                    tenHienThi = "";
                    // A first part that is not a number is read as 0, so such items match only
                    // when `loaiHT` is 0. A matching value with fewer than three parts throws,
                    // which makes the whole method return null.
                    if (ConvertHelpers.ToIntOrDefault(soHieu, 0) == loaiHT)
                    {
                        tenHienThi = valueSplit[2];
                        lItem.Add(tenHienThi);
                    }
                }
                return lItem;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        #region giao diện động
        /// <summary>
        /// Replaces the cell type at one-based (`iRow`, `indexColKyTinh`) with an input mask chosen
        /// by `maLanPhatSinh`: Y gives 0000, Q gives 0/0000, M gives 00/0000 and D gives
        /// 00/00/0000. Any other code still installs the mask type, with '.' as its mask character,
        /// but sets no mask pattern. Errors are logged and not rethrown.
        /// </summary>
        public void FomartKyTinh(SheetView sViewTK, string maLanPhatSinh, int iRow, int indexColKyTinh)
        {
            try
            {
                var maskCellOptionHead = new MaskCellType();
                maskCellOptionHead.MaskChar = '.';
                switch (maLanPhatSinh)
                {
                    case "Y":
                        maskCellOptionHead.Mask = "0000";
                        break;
                    case "Q":
                        maskCellOptionHead.Mask = "0/0000";
                        break;
                    case "M":
                        maskCellOptionHead.Mask = "00/0000";
                        break;
                    case "D":
                        maskCellOptionHead.Mask = "00/00/0000";
                        break;
                    default:
                        break;
                }
                // The old cell type is reset before the new one is assigned, so the cell keeps no
                // settings from a mask chosen for a different code.
                sViewTK.Cells[iRow - 1, indexColKyTinh - 1].ResetCellType();
                sViewTK.Cells[iRow - 1, indexColKyTinh - 1].CellType = maskCellOptionHead;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        #endregion
        /// <summary>
        /// Copies the month and year of the header date into BR_104. For example, "20/06/2024"
        /// gives "06/2024". This happens only when the header date is not blank and BR_104 is
        /// empty, so later changes to the header date do not replace a value already there.
        /// </summary>
        public void SetDeclarationPeriod(SheetView sViewTK, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

            int[] cellId_KKTM_KyKKhai = GeneralFunctions.ArrayCellId("BR_104");//Kỳ tính thuế
            string Path_Ngay = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ngay";
            // The header date is read from the sheet cell behind the `ngay` static cell, not from
            // the static cell's stored `Value`. If that path is missing, `cell_ngay` is null and
            // the next line throws.
            HTKKCMCCellInfo cell_ngay = ToKhaiInfo.SheetInfos[0].StaticCells.FirstOrDefault(x => x.Path == Path_Ngay);
            string ngay_kykhai = sViewTK.Cells[cell_ngay.CellTemplate.RowIndex - 1, cell_ngay.CellTemplate.ColIndex - 1].Text.Trim();
            if (!string.IsNullOrEmpty(ngay_kykhai) && string.IsNullOrEmpty(sViewTK.Cells[cellId_KKTM_KyKKhai[1], cellId_KKTM_KyKKhai[0]].Text))
            {
                // Header text that is not in dd/MM/yyyy form makes `ParseExact` throw. This method
                // does not catch it, so the exception reaches the caller's catch block.
                DateTime ngayky = DateTime.ParseExact(ngay_kykhai, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None);
                sViewTK.Cells[cellId_KKTM_KyKKhai[1], cellId_KKTM_KyKKhai[0]].Text = ngayky.ToString("MM/yyyy");
            }
        }
    }
}
