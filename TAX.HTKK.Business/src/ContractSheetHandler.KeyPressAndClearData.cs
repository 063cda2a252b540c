/*
 * Keeps the per-row results of sheets 1 and 2 of a FarPoint Spread workbook in step with the code
 * in column B, and resets totals on sheet 0 when data is cleared. The two key-press handlers group
 * rows by that code with LayCacHangCungHopDong, drop any suffix after the first dot, and pass rows
 * whose code matches the row above the current one to CellChange_1 or CellChange_2. AutoShowYear
 * copies one date part into a row when both of its dates agree on it. The first two clear methods
 * blank the header code cell on sheet 0 and recompute its ct23 and ct24 totals from the remaining
 * rows. ClearData_3 resets a presence flag for sheet 3 and then recomputes. Every method catches
 * exceptions and logs them through HTKKFile.Log; the bool handlers then return false.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler
    {
        #region KeyPress code
        /// <summary>
        /// Recomputes rows of sheet 1 whose contract code, with any dot suffix removed, equals the
        /// code in the row above the clicked row. Returns true when the pass finishes, even if
        /// nothing matched, and false only when an exception was logged.
        /// </summary>
        public bool KeyPressF6_Pl01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e, Keys keyData)
        {
            try
            {
                // Sheet view index 1 and SheetInfos[1] must describe the same sheet, because the
                // row map built below uses the metadata to read rows from the view.
                SheetView winSheetView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];

                // Each letter becomes a column number that the code treats as 1-based: every Cells
                // access below subtracts 1, so "B" addresses grid column 1. The letters in this
                // table apply to sheet 1 only.
                int colMaHD = HTKKFile.ColumnLettersToIndex("B");
                int colMST = HTKKFile.ColumnLettersToIndex("D");
                int colMaNguoiMua = HTKKFile.ColumnLettersToIndex("E");
                int colTenNguoiMua = HTKKFile.ColumnLettersToIndex("F");
                int colDiaChiNguoiMua = HTKKFile.ColumnLettersToIndex("G");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("J");
                int colDenNgay = HTKKFile.ColumnLettersToIndex("K");
                int colTongDoanhThu = HTKKFile.ColumnLettersToIndex("L");
                int colNgayNhanTien = HTKKFile.ColumnLettersToIndex("M");
                int colDoanhThuThangTinhThue = HTKKFile.ColumnLettersToIndex("N");
                int colSoThangTrongKyTinhThue = HTKKFile.ColumnLettersToIndex("O");
                int colDoanhThuTinhThueTrongKy = HTKKFile.ColumnLettersToIndex("P");
                int colSalesNo = HTKKFile.ColumnLettersToIndex("S");
                int colTuNgayTT = HTKKFile.ColumnLettersToIndex("T");
                int colDenNgayTT = HTKKFile.ColumnLettersToIndex("U");
                int colNgayBatDau = HTKKFile.ColumnLettersToIndex("V");
                int colNgayKetQuaBanGiao = HTKKFile.ColumnLettersToIndex("W");
                int colGiaTriHopDong = HTKKFile.ColumnLettersToIndex("AA");
                int colThuNhapChiuThueCoTheChi = HTKKFile.ColumnLettersToIndex("AB");
                int colChiPhiNghienCuu = HTKKFile.ColumnLettersToIndex("AC");
                int colP1l22 = HTKKFile.ColumnLettersToIndex("AD");
                int colTongDoanhThuMuaVao = HTKKFile.ColumnLettersToIndex("AE");
                int colTongDoanhThuPhatSinh = HTKKFile.ColumnLettersToIndex("AI");
                int colSoThangPhatSinhDoanhThu = HTKKFile.ColumnLettersToIndex("AJ");
                int colDoanhThuTinhThue = HTKKFile.ColumnLettersToIndex("AK");
                int colSoThangPhaiTinhThue = HTKKFile.ColumnLettersToIndex("AL");
                int colTinhThueTNCN = HTKKFile.ColumnLettersToIndex("AM");
                int colChuaXacDinhDoanhThu = HTKKFile.ColumnLettersToIndex("AQ");
                int colGhiNhanDoanhThuHoanThanh = HTKKFile.ColumnLettersToIndex("AR");
                int colDoanhThuTinhThuePhatSinhTrongKy = HTKKFile.ColumnLettersToIndex("AS");
                int colTinhThueGTGT = HTKKFile.ColumnLettersToIndex("AU");
                int colTinhThueTNCNSoTienThue = HTKKFile.ColumnLettersToIndex("AT");
                int colTinhThueGTGTSoTienThue = HTKKFile.ColumnLettersToIndex("AF");

                int colSoThangPhatSinhDT = HTKKFile.ColumnLettersToIndex("AV");

                int colSoHopDong = HTKKFile.ColumnLettersToIndex("AH");
                int colSoPhuLuc = HTKKFile.ColumnLettersToIndex("AG");
                int colSoHopDongBTC = HTKKFile.ColumnLettersToIndex("BB");

                List<int> dsSalesNo = new List<int> { colDiaChiNguoiMua, colTuNgay, colDenNgay, colTongDoanhThu, colNgayNhanTien, colDoanhThuThangTinhThue, colSoThangTrongKyTinhThue, colSalesNo, colTuNgayTT, colNgayBatDau };
                List<int> dsTuNgayDenNgay = new List<int> { colNgayKetQuaBanGiao, colTinhThueGTGT, colSoThangPhatSinhDT };
                List<int> dsSoThangPhaiTinhThue = new List<int> { colSoThangPhatSinhDoanhThu };
                List<int> dsNam = new List<int>
                {
                    colTenNguoiMua,
                    colGiaTriHopDong,
                    colSoThangPhatSinhDoanhThu
                };

                // The clicked row comes from the _iRowClick field, not from the idxRow argument.
                // It is 1-based, so subtracting 1 gives the grid row.
                string maHD = winSheetView.Cells[(int)_iRowClick - 1, colMaHD - 1].Text.Trim();
                // Maps each code to a list of row numbers. Only the first row of each list,
                // Value[0], is used below, and it is also treated as 1-based.
                Dictionary<string, List<int>> cacHangTuongUngVoiHopDong = LayCacHangCungHopDong(winSheetView, sheetInfo, colMaHD);
                if (cacHangTuongUngVoiHopDong.Count > 0)
                {
                    foreach (var item in cacHangTuongUngVoiHopDong)
                    {
                        int vitriIdxRow = item.Value[0];
                        string maHDItem = winSheetView.Cells[vitriIdxRow - 1, colMaHD - 1].Text.Trim();
                        // _iRowClick - 2 is the grid index of the row directly above the clicked
                        // one. For example, a click on row 5 reads grid row 3, which is row 4 on
                        // screen.
                        string maHD_Truoc = winSheetView.Cells[(int)_iRowClick - 2, colMaHD - 1].Text.Trim();
                        // Cuts the code at its first dot, so "HD01.2" and "HD01" are both compared
                        // as "HD01".
                        if (maHDItem.IndexOf(".") >= 0)
                        {
                            maHDItem = maHDItem.Substring(0, maHDItem.IndexOf("."));
                        }
                        if (maHD_Truoc.IndexOf(".") >= 0)
                        {
                            maHD_Truoc = maHD_Truoc.Substring(0, maHD_Truoc.IndexOf("."));
                        }
                        // Requiring both codes to be non-empty keeps blank rows from matching each
                        // other. CellChange_1 receives the 1-based row and the buyer-name column
                        // as the changed cell.
                        if (maHDItem.Length > 0 && maHD_Truoc.Length > 0 && maHDItem == maHD_Truoc)
                            CellChange_1(winFpSpread, ToKhaiInfo, this._TTinChung, this._PeriodInfo, vitriIdxRow, colTenNguoiMua);
                    }
                }

                // The result only reports that no exception occurred, not how many rows were
                // recomputed.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Sheet 2 counterpart of KeyPressF6_Pl01_1. It locates the contract of the row at idxRow,
        /// collects related rows through TimHopDongCungMSTCungNam, and recomputes them with
        /// CellChange_2. Returns false when the code is not in the row map or when an exception was
        /// logged, and true otherwise.
        /// </summary>
        public bool KeyPressF6_Pl01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e, Keys keyData)
        {
            try
            {
                // Uses sheet 2 and its metadata, whose column layout differs from sheet 1.
                SheetView winSheetView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];

                int colMaHD = HTKKFile.ColumnLettersToIndex("B");
                int colMST = HTKKFile.ColumnLettersToIndex("D");
                int colMaNguoiMua = HTKKFile.ColumnLettersToIndex("E");
                int colTenNguoiMua = HTKKFile.ColumnLettersToIndex("F");
                int colDiaChiNguoiMua = HTKKFile.ColumnLettersToIndex("G");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("J");
                // Same-named columns sit at different letters than on sheet 1, for example
                // colDenNgay is "L" here but "K" there. Letters therefore cannot be copied between
                // the two handlers.
                int colDenNgay = HTKKFile.ColumnLettersToIndex("L");
                int colTongDoanhThu = HTKKFile.ColumnLettersToIndex("O");
                int colNgayNhanTien = HTKKFile.ColumnLettersToIndex("P");
                int colDoanhThuThangTinhThue = HTKKFile.ColumnLettersToIndex("Q");
                int colSoThangTrongKyTinhThue = HTKKFile.ColumnLettersToIndex("R");
                int colDoanhThuTinhThueTrongKy = HTKKFile.ColumnLettersToIndex("S");
                int colSalesNo = HTKKFile.ColumnLettersToIndex("U");

                int colTuNgayTT = HTKKFile.ColumnLettersToIndex("T");
                int colDenNgayTT = HTKKFile.ColumnLettersToIndex("V");
                int colNgayBatDau = HTKKFile.ColumnLettersToIndex("W");
                int colNgayKetQuaBanGiao = HTKKFile.ColumnLettersToIndex("Y");
                int colGiaTriHopDong = HTKKFile.ColumnLettersToIndex("X");
                int colThuNhapChiuThueCoTheChi = HTKKFile.ColumnLettersToIndex("Z");
                int colChiPhiNghienCuu = HTKKFile.ColumnLettersToIndex("AA");

                int colP1l22 = HTKKFile.ColumnLettersToIndex("AB");
                int colTongDoanhThuMuaVao = HTKKFile.ColumnLettersToIndex("AC");
                int colTongDoanhThuPhatSinh = HTKKFile.ColumnLettersToIndex("AD");
                int colSoThangPhatSinhDoanhThu = HTKKFile.ColumnLettersToIndex("AE");
                int colDoanhThuTinhThue = HTKKFile.ColumnLettersToIndex("AL");
                int colSoThangPhaiTinhThue = HTKKFile.ColumnLettersToIndex("AM");
                int colTinhThueTNCN = HTKKFile.ColumnLettersToIndex("AN");

                int colChuaXacDinhDoanhThu = HTKKFile.ColumnLettersToIndex("AO");
                int colGhiNhanDoanhThuHoanThanh = HTKKFile.ColumnLettersToIndex("AP");
                int colDoanhThuTinhThuePhatSinhTrongKy = HTKKFile.ColumnLettersToIndex("AQ");
                int colTinhThueGTGT = HTKKFile.ColumnLettersToIndex("AS");
                int colTinhThueTNCNSoTienThue = HTKKFile.ColumnLettersToIndex("AR");
                int colSoThangPhaiTinhThue_I = HTKKFile.ColumnLettersToIndex("AU");
                int colSoTienThuePhaiNop = HTKKFile.ColumnLettersToIndex("AT");
                int colTinhThueGTGTSoTienThue = HTKKFile.ColumnLettersToIndex("AV");
                int colChiPhiNghienCuuPhatSinhTrongKy = HTKKFile.ColumnLettersToIndex("AI");
                int colSoThangPhatSinhDT = HTKKFile.ColumnLettersToIndex("AK");
                int colSoNam = HTKKFile.ColumnLettersToIndex("AJ");

                List<int> dsBanCoMa = new List<int>
                {
                    colDiaChiNguoiMua,
                    colTuNgay,
                    colDenNgay,
                    colTongDoanhThu,
                    colNgayNhanTien,
                    colDoanhThuThangTinhThue,
                    colSoThangTrongKyTinhThue,
                    colDoanhThuTinhThueTrongKy,
                    colSalesNo,
                    colDenNgayTT,
                    colNgayBatDau,
                    colNgayKetQuaBanGiao,
                    colDoanhThuTinhThue
                };
                List<int> dsYear = new List<int>
                {
                    colDenNgayTT,
                    colSoThangPhaiTinhThue_I,
                    colTinhThueGTGTSoTienThue
                };

                List<int> dsMaHD = new List<int> {
                    colSoThangPhaiTinhThue
                };
                List<int> maHDAndMST = new List<int>
                {
                    colTenNguoiMua,
                    colChiPhiNghienCuu,
                    colSoThangPhaiTinhThue
                };

                // Unlike the sheet 1 handler, this one takes the row from the idxRow argument. It
                // is 1-based, so subtracting 1 gives the grid row.
                string maHD = winSheetView.Cells[idxRow - 1, colMaHD - 1].Text.Trim();
                if (String.IsNullOrEmpty(maHD))
                {
                    // maHD was already read, so this shift only moves the previous-row lookup
                    // below. With a blank code at row r, idxRow becomes r+1, and that lookup then
                    // reads row r itself, which is blank, so no row is recomputed.
                    idxRow += 1;
                }
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                // Split keeps only the text before the first dot: "HD05.1" gives "HD05". A blank
                // code gives "", which returns false below unless the map holds an empty key.
                string[] vitriMaHD = maHD.Split('.');
                string strMaHD = vitriMaHD[0];

                Dictionary<string, List<int>> cacHangTuongUngVoiHopDong = LayCacHangCungHopDong(winSheetView, sheetInfo, colMaHD);
                // An unknown code ends the handler with false before any recalculation.
                if (!cacHangTuongUngVoiHopDong.ContainsKey(strMaHD))
                    return false;
                // The first row listed for the contract is the anchor row passed to the search
                // below.
                int row = cacHangTuongUngVoiHopDong[strMaHD][0];
                Dictionary<string, List<int>> ListFindSum_1 = new Dictionary<string, List<int>>();
                // The new dictionary created on the previous line is replaced here by the search
                // result. Each entry's first row number is what gets recomputed.
                ListFindSum_1 = TimHopDongCungMSTCungNam(winSheetView, table, row, colMaHD, colTuNgay, cacHangTuongUngVoiHopDong);
                if (ListFindSum_1.Count > 0)
                {
                    foreach (var item in ListFindSum_1)
                    {
                        // Both compared cells come from the anchor row and from the row above
                        // idxRow. Neither changes inside the loop, so the test below gives the
                        // same answer for every entry: either all found rows are recomputed or
                        // none are.
                        string maHDItem = winSheetView.Cells[row - 1, colMaHD - 1].Text.Trim();
                        // The previous-row check mirrors sheet 1. Recalculation of each found
                        // contract runs only when that row belongs to the same contract as the
                        // anchor row.
                        string maHD_Truoc = winSheetView.Cells[idxRow - 2, colMaHD - 1].Text.Trim();
                        if (maHDItem.IndexOf(".") >= 0)
                        {
                            maHDItem = maHDItem.Substring(0, maHDItem.IndexOf("."));
                        }
                        if (maHD_Truoc.IndexOf(".") >= 0)
                        {
                            maHD_Truoc = maHD_Truoc.Substring(0, maHD_Truoc.IndexOf("."));
                        }
                        // Codes are compared after cutting at the dot, so "HD05.1" above and
                        // "HD05" at the anchor count as equal.
                        if (maHDItem.Length > 0 && maHD_Truoc.Length > 0 && maHDItem == maHD_Truoc)
                            CellChange_2(winFpSpread, ToKhaiInfo, this._TTinChung, this._PeriodInfo, item.Value[0], colTenNguoiMua);
                    }
                }

                // As in the sheet 1 handler, true means the pass ended without an exception.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Fills colNamTinhThue in one row from splitDay's third element for the two date cells.
        /// The value is written when both dates give the same element and cleared when they differ.
        /// Row and column arguments are 1-based, and errors are logged without being rethrown.
        /// </summary>
        public void AutoShowYear(SheetView sView, int row, int colMaHD, int colTuNgay, int colDenNgay, int colNamTinhThue)
        {
            try
            {
                string strTuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string strDenngay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                // If either date is blank, the target cell is left as it is, so an existing value
                // is not cleared.
                if (String.IsNullOrEmpty(strTuNgay) || String.IsNullOrEmpty(strDenngay))
                    return;
                string strMaHD = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                // splitDay runs on the text of each date cell. Element 2 of the from-date is the
                // one written, which is equal to the to-date's element whenever this branch runs.
                if (splitDay(strTuNgay)[2] == splitDay(strDenngay)[2])
                    sView.Cells[row - 1, colNamTinhThue - 1].Text = splitDay(strTuNgay)[2];
                else
                    sView.Cells[row - 1, colNamTinhThue - 1].Text = "";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Clear code
        /// <summary>
        /// Resets the sheet 0 header code and recomputes the ct23 and ct24 totals on sheet 0 from
        /// the rows still present on sheet 1. Nothing is returned; failures are only logged.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int colMaHD = HTKKFile.ColumnLettersToIndex("B");
                int colMST = HTKKFile.ColumnLettersToIndex("D");
                int colMaNguoiMua = HTKKFile.ColumnLettersToIndex("E");
                int colTenNguoiMua = HTKKFile.ColumnLettersToIndex("F");
                int colDiaChiNguoiMua = HTKKFile.ColumnLettersToIndex("G");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("J");
                int colDenNgay = HTKKFile.ColumnLettersToIndex("K");
                int colTongDoanhThu = HTKKFile.ColumnLettersToIndex("L");
                int colNgayNhanTien = HTKKFile.ColumnLettersToIndex("M");
                int colDoanhThuThangTinhThue = HTKKFile.ColumnLettersToIndex("N");
                int colSoThangTrongKyTinhThue = HTKKFile.ColumnLettersToIndex("O");
                int colDoanhThuTinhThueTrongKy = HTKKFile.ColumnLettersToIndex("P");
                int colSalesNo = HTKKFile.ColumnLettersToIndex("S");
                int colTuNgayTT = HTKKFile.ColumnLettersToIndex("T");
                int colDenNgayTT = HTKKFile.ColumnLettersToIndex("U");
                int colNgayBatDau = HTKKFile.ColumnLettersToIndex("V");
                int colNgayKetQuaBanGiao = HTKKFile.ColumnLettersToIndex("W");
                int colGiaTriHopDong = HTKKFile.ColumnLettersToIndex("AA");
                int colThuNhapChiuThueCoTheChi = HTKKFile.ColumnLettersToIndex("AB");
                int colChiPhiNghienCuu = HTKKFile.ColumnLettersToIndex("AC");
                int colP1l22 = HTKKFile.ColumnLettersToIndex("AD");
                int colTongDoanhThuMuaVao = HTKKFile.ColumnLettersToIndex("AE");
                int colTongDoanhThuPhatSinh = HTKKFile.ColumnLettersToIndex("AI");
                int colSoThangPhatSinhDoanhThu = HTKKFile.ColumnLettersToIndex("AJ");
                int colDoanhThuTinhThue = HTKKFile.ColumnLettersToIndex("AK");
                int colSoThangPhaiTinhThue = HTKKFile.ColumnLettersToIndex("AL");
                int colTinhThueTNCN = HTKKFile.ColumnLettersToIndex("AM");
                int colChuaXacDinhDoanhThu = HTKKFile.ColumnLettersToIndex("AQ");
                int colGhiNhanDoanhThuHoanThanh = HTKKFile.ColumnLettersToIndex("AR");
                int colDoanhThuTinhThuePhatSinhTrongKy = HTKKFile.ColumnLettersToIndex("AS");
                int colTinhThueGTGT = HTKKFile.ColumnLettersToIndex("AU");
                int colTinhThueTNCNSoTienThue = HTKKFile.ColumnLettersToIndex("AT");
                int colTinhThueGTGTSoTienThue = HTKKFile.ColumnLettersToIndex("AV");
                int colSoPhuLuc = HTKKFile.ColumnLettersToIndex("AF");
                int colSoHopDong = HTKKFile.ColumnLettersToIndex("AH");
                int colSoBienBanThanhLy = HTKKFile.ColumnLettersToIndex("AG");
                int colSoHopDongBTC = HTKKFile.ColumnLettersToIndex("BB");

                // These paths select static cells on sheet 0 by their Path value. They must match
                // the sheet metadata exactly, or Find returns no cell.
                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";

                // List.Find returns null when no cell has the path. A null here throws when its
                // CellTemplate is read below; the exception is caught and logged, and the two
                // totals are then not recomputed.
                HTKKCMCCellInfo staticCellInfoMaHD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == pathMaHDToKhai);
                HTKKCMCCellInfo staticCellInfo23 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == pathCt23ToKhai);
                HTKKCMCCellInfo staticCellInfo24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == pathCt24ToKhai);

                // The row map and the totals are built from this sheet, so the method stops before
                // changing sheet 0 if the view is null.
                SheetView winSheetView = winFpSpread.Sheets[1];
                if (winSheetView == null)
                    return;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // The row map is built once and shared by both totals calls, so both read the same
                // grouping of rows.
                Dictionary<string, List<int>> ListFindSum_1 = LayCacHangCungHopDong(winSheetView, sheetInfo, colMaHD);

                // CellTemplate indexes are 1-based, hence the -1 on each. The header code is
                // blanked before the totals are recomputed.
                winFpSpread.Sheets[0].Cells[staticCellInfoMaHD.CellTemplate.RowIndex - 1, staticCellInfoMaHD.CellTemplate.ColIndex - 1].Text = "";

                // Writes ct23 from the row map using the sheet 1 columns passed here. The column
                // arguments differ from those passed in ClearData_2 because the layouts differ.
                TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], winSheetView, this._PeriodInfo, staticCellInfo23, ListFindSum_1, colSoPhuLuc, colSoThangPhatSinhDoanhThu, colThuNhapChiuThueCoTheChi, colChiPhiNghienCuu, colMaNguoiMua);
                // Writes ct24 the same way, with colChuaXacDinhDoanhThu in place of
                // colSoThangPhatSinhDoanhThu as the second column argument.
                TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], winSheetView, this._PeriodInfo, staticCellInfo24, ListFindSum_1, colSoPhuLuc, colChuaXacDinhDoanhThu, colThuNhapChiuThueCoTheChi, colChiPhiNghienCuu, colMaNguoiMua);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }



        /// <summary>
        /// Sheet 2 counterpart of ClearData_1. It resets the import flag, blanks the header code on
        /// sheet 0, and recomputes ct23 and ct24 from the rows still present on sheet 2.
        /// </summary>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The flag is cleared before the sheetInfo check, so it is reset even when the
                // method returns early.
                this._nhapTuExcel = false;

                SheetView winSheetView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                // Without sheet 2 metadata no row map can be built, so sheet 0 is left unchanged.
                if (sheetInfo == null)
                    return;

                int colMaHD = HTKKFile.ColumnLettersToIndex("B");
                int colMST = HTKKFile.ColumnLettersToIndex("D");
                int colMaNguoiMua = HTKKFile.ColumnLettersToIndex("E");
                int colTenNguoiMua = HTKKFile.ColumnLettersToIndex("F");
                int colDiaChiNguoiMua = HTKKFile.ColumnLettersToIndex("G");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("J");
                int colDenNgay = HTKKFile.ColumnLettersToIndex("L");
                int colTongDoanhThu = HTKKFile.ColumnLettersToIndex("O");
                int colNgayNhanTien = HTKKFile.ColumnLettersToIndex("P");
                int colDoanhThuThangTinhThue = HTKKFile.ColumnLettersToIndex("Q");
                int colSoThangTrongKyTinhThue = HTKKFile.ColumnLettersToIndex("R");
                int colDoanhThuTinhThueTrongKy = HTKKFile.ColumnLettersToIndex("S");
                int colSalesNo = HTKKFile.ColumnLettersToIndex("U");
                int colTuNgayTT = HTKKFile.ColumnLettersToIndex("T");
                int colDenNgayTT = HTKKFile.ColumnLettersToIndex("V");
                int colNgayBatDau = HTKKFile.ColumnLettersToIndex("W");
                int colNgayKetQuaBanGiao = HTKKFile.ColumnLettersToIndex("Y");
                int colGiaTriHopDong = HTKKFile.ColumnLettersToIndex("X");
                int colThuNhapChiuThueCoTheChi = HTKKFile.ColumnLettersToIndex("Z");
                int colChiPhiNghienCuu = HTKKFile.ColumnLettersToIndex("AA");
                int colP1l22 = HTKKFile.ColumnLettersToIndex("AB");
                int colTongDoanhThuMuaVao = HTKKFile.ColumnLettersToIndex("AC");
                int colTongDoanhThuPhatSinh = HTKKFile.ColumnLettersToIndex("AD");
                int colSoThangPhatSinhDoanhThu = HTKKFile.ColumnLettersToIndex("AE");
                int colDoanhThuTinhThue = HTKKFile.ColumnLettersToIndex("AL");
                int colSoThangPhaiTinhThue = HTKKFile.ColumnLettersToIndex("AM");
                int colTinhThueTNCN = HTKKFile.ColumnLettersToIndex("AN");
                int colChuaXacDinhDoanhThu = HTKKFile.ColumnLettersToIndex("AO");
                int colGhiNhanDoanhThuHoanThanh = HTKKFile.ColumnLettersToIndex("AP");
                int colDoanhThuTinhThuePhatSinhTrongKy = HTKKFile.ColumnLettersToIndex("AQ");
                int colTinhThueGTGT = HTKKFile.ColumnLettersToIndex("AS");
                int colTinhThueTNCNSoTienThue = HTKKFile.ColumnLettersToIndex("AR");
                int colSoThangPhaiTinhThue_I = HTKKFile.ColumnLettersToIndex("AU");
                int colSoTienThuePhaiNop = HTKKFile.ColumnLettersToIndex("AT");
                int colTinhThueGTGTSoTienThue = HTKKFile.ColumnLettersToIndex("AV");
                // On this sheet colSoHopDong is "AI". It is the first column argument passed to
                // both totals calls below.
                int colSoHopDong = HTKKFile.ColumnLettersToIndex("AI");
                int colSoBienBanThanhLy = HTKKFile.ColumnLettersToIndex("AK");
                int colSoHopDongBTC = HTKKFile.ColumnLettersToIndex("AJ");

                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";

                HTKKCMCCellInfo staticCellInfo23 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == pathCt23ToKhai);
                HTKKCMCCellInfo staticCellInfo24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == pathCt24ToKhai);
                HTKKCMCCellInfo staticCellInfoMaHD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == pathMaHDToKhai);

                // Built once and shared by both totals calls, as in ClearData_1.
                Dictionary<string, List<int>> ListFindSum_2 = LayCacHangCungHopDong(winSheetView, sheetInfo, colMaHD);

                // Same 1-based CellTemplate adjustment and the same null behaviour as in
                // ClearData_1. A missing header cell skips both totals.
                winFpSpread.Sheets[0].Cells[staticCellInfoMaHD.CellTemplate.RowIndex - 1, staticCellInfoMaHD.CellTemplate.ColIndex - 1].Text = "";

                // For ct23 this sheet passes colSoThangPhaiTinhThue, colP1l22 and
                // colTongDoanhThuMuaVao; for ct24 it passes colDoanhThuTinhThuePhatSinhTrongKy in
                // place of the second one.
                TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], winSheetView, this._PeriodInfo, staticCellInfo23, ListFindSum_2, colSoHopDong, colSoThangPhaiTinhThue, colP1l22, colTongDoanhThuMuaVao, colMaNguoiMua);
                TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], winSheetView, this._PeriodInfo, staticCellInfo24, ListFindSum_2, colSoHopDong, colDoanhThuTinhThuePhatSinhTrongKy, colP1l22, colTongDoanhThuMuaVao, colMaNguoiMua);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the sheet 3 flag cell on sheet 0 and then recomputes through TinhChiTieu25_TK. The
        /// ToKhaiInfo argument is not read.
        /// </summary>
        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // cellCoPhuLuc_01_3 holds the column at index 0 and the row at index 1, and they
                // are used as grid indexes without subtracting 1.
                Cell cellCo = winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]];
                // The flag comes from the instance field _ToKhaiInfo: 1 when it has metadata for
                // sheet 3, otherwise 0.
                cellCo.Value = _ToKhaiInfo.SheetInfos[3] != null ? 1 : 0;
                // The recalculation runs after the flag is written.
                TinhChiTieu25_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
