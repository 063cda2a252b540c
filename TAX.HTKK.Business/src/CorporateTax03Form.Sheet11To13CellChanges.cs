/*
 * Rebuilds spreadsheet formulas and values after a cell edit on sheets 11, 12 and 13 of the form's
 * workbook. Each handler works in 1-based row and column numbers and subtracts one when it indexes
 * the grid's 0-based Cells. It writes formulas or values into fixed cells or into cells derived
 * from the sheet layout's table starts. Sheet 12's handler keeps a tree of subtotal formulas above
 * its data tables in step with the edited table. The other handlers link single cells between
 * sheet 0 and sheets 11 and 13. Every handler catches and logs its own exceptions, so any cells
 * written before a failure keep their new content.
 */
using System;
using System.Reflection;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
    {

        #region Sự kiện cell value change
        /// <summary>
        /// Sự kiện cột O
        /// </summary>
        /// <param name="winFpSpread">Bảng tính</param>
        /// <param name="ToKhaiInfo">Tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Thông tin kỳ</param>
        public void CellChange_11(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The grid's column index is 0-based while the letter helper takes a 1-based
                // number, hence the + 1: index 14 becomes 15, which is O. The check reads the
                // grid's active cell, not a passed row and column.
                if (HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) == "O")
                {
                    // Table 0 of sheet 11's layout supplies the data span that decides whether the
                    // edit counts.
                    HTKKCMCTableInfo ThongTinLuyKe = ToKhaiInfo.SheetInfos[11].Tables[0];
                    // Converts the 0-based active row to the 1-based numbering the layout uses, so
                    // row index 19 becomes 20.
                    long Row = long.Parse(winFpSpread.ActiveSheet.ActiveCell.Row.Index.ToString()) + 1;
                    // Accepts only rows from start to start + Count - 1. With a start of 20 and 4
                    // rows, rows 20 to 23 pass and row 24 does not.
                    if (ThongTinLuyKe.Location.DataLocationTemplateRowStart <= Row && Row <= ThongTinLuyKe.Location.DataLocationTemplateRowStart + ThongTinLuyKe.RowsValues.Count - 1)
                    {
                        // Index 53 is row 54 on sheet 0. The sheet name is wrapped in single
                        // quotes so that a name with spaces still forms a valid cross-sheet
                        // reference, giving a formula of the form '<sheet 11 name>'!O18.
                        winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[11].SheetName + "'!" + "O18" + "";
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under the method's name and not rethrown, so the caller
                // sees no failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sự kiện cột H, J, R, V
        /// </summary>
        /// <param name="winFpSpread">Bảng tính</param>
        /// <param name="ToKhaiInfo">Tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Thông tin kỳ</param>
        public void CellChange_12(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // iRow and iCol are 1-based, matching the column-letter helpers, and are narrowed
                // to int for the layout and grid calls.
                int intRow = (int)iRow;
                int intCol = (int)iCol;
                // Grid sheet 12 and layout entry 12 are treated as the same sheet.
                SheetView view = winFpSpread.Sheets[12];
                HTKKCMCSheetInfo sheetinfo = ToKhaiInfo.SheetInfos[12];
                // Each of these is a 1-based subtotal row at a fixed distance above a table's
                // first data row. With table 1 starting at 20, this row is 16 and the next two are
                // 17 and 18. Tables 1 to 8 must all exist, or the exception is logged before
                // anything is written.
                int NDMThanhLyChuyenNhuongKhTru = sheetinfo.Tables[1].Location.DataLocationTemplateRowStart - 4;
                int troMuaNgoaiThanhLyKhTru = sheetinfo.Tables[1].Location.DataLocationTemplateRowStart - 3;
                int truNDNThanhLyChuyenNhuongKhTru = sheetinfo.Tables[1].Location.DataLocationTemplateRowStart - 2;
                int truNDNMuaNgoaiKhTru = sheetinfo.Tables[2].Location.DataLocationTemplateRowStart - 2;
                int NDMPhatSinhTrinhlaMua = sheetinfo.Tables[3].Location.DataLocationTemplateRowStart - 3;
                int truNDNPhatSinhTrinhlaKhTru = sheetinfo.Tables[3].Location.DataLocationTemplateRowStart - 2;
                int troLaiBaoHiemTapTrungKhTru = sheetinfo.Tables[4].Location.DataLocationTemplateRowStart - 2;
                int troBaoHiemHuuTriKhTru = sheetinfo.Tables[5].Location.DataLocationTemplateRowStart - 2;
                int troMuaNgoaiTNMNKhTru = sheetinfo.Tables[6].Location.DataLocationTemplateRowStart - 3;
                int troCacKhoanTaiChinhKhTru = sheetinfo.Tables[6].Location.DataLocationTemplateRowStart - 2;
                int nguoi = sheetinfo.Tables[7].Location.DataLocationTemplateRowStart - 2;
                int khoTang = sheetinfo.Tables[8].Location.DataLocationTemplateRowStart - 2;
                // The helper returns 1-based column numbers (H 8, J 10, R 18, V 22), so they
                // compare directly with iCol.
                int PatttndnCotH = HTKKFile.ColumnLettersToIndex("H");
                int PatttndnCotJ = HTKKFile.ColumnLettersToIndex("J");
                int PatttndnCotR = HTKKFile.ColumnLettersToIndex("R");
                int PatttndnCotV = HTKKFile.ColumnLettersToIndex("V");
                // The result chooses the branch. A negative value is handled as an edit outside
                // every data table, and 1 to 8 as an edit inside that table. A value of 0 or above
                // 8 matches no case and changes nothing.
                int intTable = sheetinfo.GetTableIndex(intRow, intCol);
                // The subtotal rows form a tree in column intCol. The top row (table 1 start - 4)
                // adds table 1 start - 3 and table 3 start - 3. Table 1 start - 3 adds the table 1
                // and 2 start - 2 rows. Table 3 start - 3 adds the table 3, 4 and 5 start - 2
                // rows, table 6 start - 3 and table 8 start - 2. Table 6 start - 3 adds the table
                // 6 and 7 start - 2 rows. Each table's start - 2 row holds the SUM of its data
                // rows.
                if (iCol == PatttndnCotH || iCol == PatttndnCotJ || iCol == PatttndnCotR || iCol == PatttndnCotV)
                {
                    // An edited subtotal row rewrites only its ancestors in the tree and writes no
                    // SUM formula.
                    if (intTable < 0)
                    {
                        // Both rows are direct children of the top row, so only the top row's
                        // formula is rebuilt.
                        if (iRow == troMuaNgoaiThanhLyKhTru || iRow == NDMPhatSinhTrinhlaMua)
                        {
                            Cell NDMThanhLyChuyenNhuongKhongTinhThue = view.Cells[NDMThanhLyChuyenNhuongKhTru - 1, intCol - 1];
                            // Joins column letters and row numbers. In column H with rows 17 and
                            // 25, this gives H17+H25.
                            NDMThanhLyChuyenNhuongKhongTinhThue.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiThanhLyKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + NDMPhatSinhTrinhlaMua;
                        }
                        // These are the SUM rows of tables 1 and 2, so their parent at table 1
                        // start - 3 and the top row are both rebuilt.
                        if (iRow == truNDNThanhLyChuyenNhuongKhTru || iRow == truNDNMuaNgoaiKhTru)
                        {
                            Cell NDMThanhLyChuyenNhuongKhTruNDN = view.Cells[NDMThanhLyChuyenNhuongKhTru - 1, intCol - 1];
                            NDMThanhLyChuyenNhuongKhTruNDN.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiThanhLyKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + NDMPhatSinhTrinhlaMua;

                            Cell NDMThanhLyChuyenNhuong = view.Cells[troMuaNgoaiThanhLyKhTru - 1, intCol - 1];
                            NDMThanhLyChuyenNhuong.Formula = HTKKFile.ColumnIndexToLetters(intCol) + truNDNThanhLyChuyenNhuongKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + truNDNMuaNgoaiKhTru;
                        }
                        // These five rows are children of the table 3 start - 3 row, so that row
                        // and the top row are rebuilt.
                        if (iRow == truNDNPhatSinhTrinhlaKhTru || iRow == troLaiBaoHiemTapTrungKhTru || iRow == troBaoHiemHuuTriKhTru || iRow == troMuaNgoaiTNMNKhTru || iRow == khoTang)
                        {
                            Cell NDMThanhLyChuyenNhuongKhTruNDNS = view.Cells[NDMThanhLyChuyenNhuongKhTru - 1, intCol - 1];
                            NDMThanhLyChuyenNhuongKhTruNDNS.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiThanhLyKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + NDMPhatSinhTrinhlaMua;

                            Cell NDMPhatSinhBan = view.Cells[NDMPhatSinhTrinhlaMua - 1, intCol - 1];
                            NDMPhatSinhBan.Formula = HTKKFile.ColumnIndexToLetters(intCol) + truNDNPhatSinhTrinhlaKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troLaiBaoHiemTapTrungKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troBaoHiemHuuTriKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiTNMNKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + khoTang;
                        }
                        // The table 6 and 7 SUM rows sit two levels down, under table 6 start - 3,
                        // so all three ancestors are rebuilt.
                        if (iRow == troCacKhoanTaiChinhKhTru || iRow == nguoi)
                        {
                            Cell NDMThanhLyChuyenNhuongKhTruNDNS = view.Cells[NDMThanhLyChuyenNhuongKhTru - 1, intCol - 1];
                            NDMThanhLyChuyenNhuongKhTruNDNS.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiThanhLyKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + NDMPhatSinhTrinhlaMua;

                            Cell NDMPhatSinhBan = view.Cells[NDMPhatSinhTrinhlaMua - 1, intCol - 1];
                            NDMPhatSinhBan.Formula = HTKKFile.ColumnIndexToLetters(intCol) + truNDNPhatSinhTrinhlaKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troLaiBaoHiemTapTrungKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troBaoHiemHuuTriKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiTNMNKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + khoTang;

                            Cell bSung = view.Cells[troMuaNgoaiTNMNKhTru - 1, intCol - 1];
                            bSung.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troCacKhoanTaiChinhKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + nguoi;
                        }
                    }
                    else
                    {
                        // For an edit inside a data table, the whole path from that table's SUM
                        // row up to the top row is rebuilt.
                        switch (intTable)
                        {
                            // Table 1's path is the top row, then table 1 start - 3, then table
                            // 1's own SUM row.
                            case 1:
                                {
                                    Cell NDMThanhLyChuyenNhuongKhTTP = view.Cells[NDMThanhLyChuyenNhuongKhTru - 1, intCol - 1];
                                    NDMThanhLyChuyenNhuongKhTTP.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiThanhLyKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + NDMPhatSinhTrinhlaMua;

                                    Cell NDMThanhLyChuyenNhuongKhoanThueNDN = view.Cells[troMuaNgoaiThanhLyKhTru - 1, intCol - 1];
                                    NDMThanhLyChuyenNhuongKhoanThueNDN.Formula = HTKKFile.ColumnIndexToLetters(intCol) + truNDNThanhLyChuyenNhuongKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + truNDNMuaNgoaiKhTru;
                                    // The bound start + Count is inclusive, so the accepted span
                                    // is one row longer than Count. The SUM below ends at the
                                    // last data row, start + Count - 1.
                                    if (intRow >= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count)
                                    {
                                        Cell truNDNThanhLyChuyenNhuongKhoanThueNDN = view.Cells[truNDNThanhLyChuyenNhuongKhTru - 1, intCol - 1];
                                        // The range covers the Count data rows. For example, a
                                        // start of 20 with 3 rows gives SUM(H20:H22).
                                        truNDNThanhLyChuyenNhuongKhoanThueNDN.Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count - 1) + ")";
                                    }
                                    break;
                                }
                            // Same path as table 1, except that the SUM goes to the table 2 start
                            // - 2 row, the second term of table 1 start - 3.
                            case 2:
                                {
                                    Cell NDMThanhLyChuyenNhuongKhTTC = view.Cells[NDMThanhLyChuyenNhuongKhTru - 1, intCol - 1];
                                    NDMThanhLyChuyenNhuongKhTTC.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiThanhLyKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + NDMPhatSinhTrinhlaMua;

                                    Cell NDMMuaNgoaiSanXuatGCBKhongKhTru = view.Cells[troMuaNgoaiThanhLyKhTru - 1, intCol - 1];
                                    NDMMuaNgoaiSanXuatGCBKhongKhTru.Formula = HTKKFile.ColumnIndexToLetters(intCol) + truNDNThanhLyChuyenNhuongKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + truNDNMuaNgoaiKhTru;
                                    if (intRow >= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count)
                                    {
                                        Cell truNDNMuaNgoaiSanXuatGCBKhongKhTru = view.Cells[truNDNMuaNgoaiKhTru - 1, intCol - 1];
                                        truNDNMuaNgoaiSanXuatGCBKhongKhTru.Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count - 1) + ")";
                                    }
                                    break;
                                }
                            // Tables 3, 4 and 5 feed the table 3 start - 3 row directly. Their
                            // path is the top row, that row and the table's own SUM row.
                            case 3:
                                {
                                    Cell NDMThanhLyChuyenNhuongKhTTD = view.Cells[NDMThanhLyChuyenNhuongKhTru - 1, intCol - 1];
                                    NDMThanhLyChuyenNhuongKhTTD.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiThanhLyKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + NDMPhatSinhTrinhlaMua;

                                    Cell NDMMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueNhieuNam = view.Cells[NDMPhatSinhTrinhlaMua - 1, intCol - 1];
                                    NDMMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueNhieuNam.Formula = HTKKFile.ColumnIndexToLetters(intCol) + truNDNPhatSinhTrinhlaKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troLaiBaoHiemTapTrungKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troBaoHiemHuuTriKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiTNMNKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + khoTang;
                                    if (intRow >= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count)
                                    {
                                        Cell truNDNPhatSinhTrinhlaKhTrul = view.Cells[truNDNPhatSinhTrinhlaKhTru - 1, intCol - 1];
                                        truNDNPhatSinhTrinhlaKhTrul.Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count - 1) + ")";
                                    }
                                    break;
                                }
                            // Table 4's SUM row is its start - 2 row, the second term of the table
                            // 3 start - 3 formula.
                            case 4:
                                {
                                    Cell NDMThanhLyChuyenNhuongKhTTE = view.Cells[NDMThanhLyChuyenNhuongKhTru - 1, intCol - 1];
                                    NDMThanhLyChuyenNhuongKhTTE.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiThanhLyKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + NDMPhatSinhTrinhlaMua;

                                    Cell NDMMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueQuaNhieuNam = view.Cells[NDMPhatSinhTrinhlaMua - 1, intCol - 1];
                                    NDMMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueQuaNhieuNam.Formula = HTKKFile.ColumnIndexToLetters(intCol) + truNDNPhatSinhTrinhlaKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troLaiBaoHiemTapTrungKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troBaoHiemHuuTriKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiTNMNKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + khoTang;

                                    if (intRow >= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count)
                                    {
                                        Cell truNDNMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueQuaNhieuNamm = view.Cells[troLaiBaoHiemTapTrungKhTru - 1, intCol - 1];
                                        truNDNMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueQuaNhieuNamm.Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count - 1) + ")";
                                    }
                                    break;
                                }
                            // Table 5 follows table 4's pattern, and its SUM lands on the table 5
                            // start - 2 row.
                            case 5:
                                {
                                    Cell NDMThanhLyChuyenNhuongKhTTE = view.Cells[NDMThanhLyChuyenNhuongKhTru - 1, intCol - 1];
                                    NDMThanhLyChuyenNhuongKhTTE.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiThanhLyKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + NDMPhatSinhTrinhlaMua;

                                    Cell NDMMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueQuaNhieuNam = view.Cells[NDMPhatSinhTrinhlaMua - 1, intCol - 1];
                                    NDMMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueQuaNhieuNam.Formula = HTKKFile.ColumnIndexToLetters(intCol) + truNDNPhatSinhTrinhlaKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troLaiBaoHiemTapTrungKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troBaoHiemHuuTriKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiTNMNKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + khoTang;

                                    if (intRow >= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count)
                                    {
                                        Cell truNDNMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueQuaNhieuNamm = view.Cells[troBaoHiemHuuTriKhTru - 1, intCol - 1];
                                        truNDNMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueQuaNhieuNamm.Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count - 1) + ")";
                                    }
                                    break;
                                }
                            // Table 6 hangs one level deeper, under table 6 start - 3, so that row
                            // is rebuilt along with the top row and table 3 start - 3.
                            case 6:
                                {
                                    Cell NDMThanhLyChuyenNhuongKhTTE = view.Cells[NDMThanhLyChuyenNhuongKhTru - 1, intCol - 1];
                                    NDMThanhLyChuyenNhuongKhTTE.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiThanhLyKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + NDMPhatSinhTrinhlaMua;

                                    Cell NDMMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueQuaNhieuNam = view.Cells[NDMPhatSinhTrinhlaMua - 1, intCol - 1];
                                    NDMMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueQuaNhieuNam.Formula = HTKKFile.ColumnIndexToLetters(intCol) + truNDNPhatSinhTrinhlaKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troLaiBaoHiemTapTrungKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troBaoHiemHuuTriKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiTNMNKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + khoTang;

                                    if (intRow >= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count)
                                    {
                                        Cell truNDNMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueQuaNhieuNamm = view.Cells[troCacKhoanTaiChinhKhTru - 1, intCol - 1];
                                        truNDNMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueQuaNhieuNamm.Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count - 1) + ")";
                                    }

                                    // Sets table 6 start - 3 to the sum of the table 6 and 7 SUM
                                    // rows. This step runs even when the row bound check above
                                    // fails.
                                    Cell NDMMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueQuaNhieuNamm1 = view.Cells[troMuaNgoaiTNMNKhTru - 1, intCol - 1];
                                    NDMMuaNgoaiLuyendaBanThanhPhamDuocMienGiamThueQuaNhieuNamm1.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troCacKhoanTaiChinhKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + nguoi;
                                    break;
                                }
                            // Table 7 shares table 6's parent, so the same three ancestors are
                            // rebuilt around its SUM row.
                            case 7:
                                {
                                    Cell NDMThanhLyChuyenNhuongKhTru1 = view.Cells[NDMThanhLyChuyenNhuongKhTru - 1, intCol - 1];
                                    NDMThanhLyChuyenNhuongKhTru1.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiThanhLyKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + NDMPhatSinhTrinhlaMua;

                                    Cell NDMThanhLyChuyenNhuongKhTru2 = view.Cells[NDMPhatSinhTrinhlaMua - 1, intCol - 1];
                                    NDMThanhLyChuyenNhuongKhTru2.Formula = HTKKFile.ColumnIndexToLetters(intCol) + truNDNPhatSinhTrinhlaKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troLaiBaoHiemTapTrungKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troBaoHiemHuuTriKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiTNMNKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + khoTang;

                                    if (intRow >= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count)
                                    {
                                        // Table 7's SUM goes to its start - 2 row, the second term
                                        // of the table 6 start - 3 formula.
                                        Cell NDMThanhLyChuyenNhuongKhTru3 = view.Cells[nguoi - 1, intCol - 1];
                                        NDMThanhLyChuyenNhuongKhTru3.Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count - 1) + ")";
                                    }

                                    Cell NDMThanhLyChuyenNhuongKhTru5 = view.Cells[troMuaNgoaiTNMNKhTru - 1, intCol - 1];
                                    NDMThanhLyChuyenNhuongKhTru5.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troCacKhoanTaiChinhKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + nguoi;
                                    break;
                                }
                            // Table 8's SUM row is a direct child of table 3 start - 3, so two
                            // ancestors are rebuilt.
                            case 8:
                                {
                                    Cell NDMTNhLyChuyenNhuongKhTru1 = view.Cells[NDMThanhLyChuyenNhuongKhTru - 1, intCol - 1];
                                    NDMTNhLyChuyenNhuongKhTru1.Formula = HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiThanhLyKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + NDMPhatSinhTrinhlaMua;

                                    Cell NDMTNhLyChuyenNhuongKhTru2 = view.Cells[NDMPhatSinhTrinhlaMua - 1, intCol - 1];
                                    NDMTNhLyChuyenNhuongKhTru2.Formula = HTKKFile.ColumnIndexToLetters(intCol) + truNDNPhatSinhTrinhlaKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troLaiBaoHiemTapTrungKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troBaoHiemHuuTriKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + troMuaNgoaiTNMNKhTru + "+" + HTKKFile.ColumnIndexToLetters(intCol) + khoTang;

                                    if (intRow >= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart && intRow <= sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count)
                                    {
                                        Cell NDMTNhLyChuyenNhuongKhTru3 = view.Cells[khoTang - 1, intCol - 1];
                                        NDMTNhLyChuyenNhuongKhTru3.Formula = "SUM(" + HTKKFile.ColumnIndexToLetters(intCol) + sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + ":" + HTKKFile.ColumnIndexToLetters(intCol) + (sheetinfo.Tables[intTable].Location.DataLocationTemplateRowStart + sheetinfo.Tables[intTable].RowsValues.Count - 1) + ")";
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown. Formulas written before the failing
                // step stay in place.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sự kiện cột I, K, L, O
        /// </summary>
        /// <param name="winFpSpread">Bảng tính</param>
        /// <param name="ToKhaiInfo">Tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Thông tin kỳ</param>
        public void CellChange_13(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Row 68 of column O in 1-based terms matches indexes 67 and 14 on sheet 0, where
                // the value is read.
                if (iRow == 68 && iCol == HTKKFile.ColumnLettersToIndex("O"))
                {
                    // The cell value is converted to a double. An empty cell gives 0, and any
                    // numeric type is accepted.
                    double value = Convert.ToDouble(winFpSpread.Sheets[0].Cells[67, 14].Value);
                    // Index 28 with column K is cell K29 on sheet 13, the base that each U-column
                    // formula below multiplies.
                    winFpSpread.Sheets[13].Cells[28, HTKKFile.ColumnLettersToIndex("K") - 1].Value = value;
                }
                // An edit in column L ties column U of the same row to it.
                if (iCol == HTKKFile.ColumnLettersToIndex("L"))
                {
                    // Takes the rate in L as a percentage of K29, rounded to a whole number. The $
                    // signs keep K29 fixed for every row. With K29 = 1,234,567 and L = 10, the
                    // product is 123,456.7, which rounds to 123,457.
                    winFpSpread.Sheets[13].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = string.Format("ROUND($K$29*L{0}/100,0)", iRow);
                }
                if (iCol == HTKKFile.ColumnLettersToIndex("I") || iCol == HTKKFile.ColumnLettersToIndex("K"))
                    LayThemThongTinTinhHuyen_PL03_8(winFpSpread.Sheets[13], (int)iRow);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a failed step leaves any earlier
                // write in place.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }

}
