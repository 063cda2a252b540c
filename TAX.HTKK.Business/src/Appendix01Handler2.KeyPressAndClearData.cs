/*
 * Handles the F6 key and the clearing/recalculation steps for the appendix sheets of a declaration
 * shown in a FarPoint spread. The two F6 handlers group the rows of sheet 1 or sheet 2 by contract
 * code and compare the contract text before its first dot. When the row above the current row has
 * the same prefix, they run the sheet's CellChange routine for column F on the first row of each
 * group. ClearData_1 and ClearData_2 blank one cell on sheet 0 and rebuild two totals there from
 * their appendix rows; ClearData_3 to ClearData_5 set a presence flag on sheet 0 and then call
 * TinhChiTieu25_TK and TinhChiTieu26_TK. Every method catches any exception and logs it through
 * HTKKFile.Log, so none of them throws to the caller.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler2
    {
        #region Xử lý F6 lấy giá trị từ cùng hợp đồng

        /// <summary>
        /// Nhấn F6 lấy giá trị từ cùng hợp đồng
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="idxSheet"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        /// <param name="e"></param>
        /// <param name="keyData"></param>
        /// <returns></returns>
        public bool KeyPressF6_Pl01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e, Keys keyData)
        {
            // Works on spread sheet 1 and the matching SheetInfos[1]. The current row comes from
            // the handler field _iRowClick, not from idxRow. Returns true whenever the body
            // finishes, even if no group matched and nothing changed, and returns false only after
            // an exception has been caught and logged.
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                // Sheet index 1 is used both in the spread and in ToKhaiInfo.SheetInfos, so the
                // view and its description must stay at the same position.
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[1];
                //Lấy danh sách các cột - index
                int ColMaHopDongS = HTKKFile.ColumnLettersToIndex("B");
                // Cell accesses below subtract 1 from these column values and from row numbers, so
                // both are treated as 1-based and turned into FarPoint's zero-based indices only
                // at the point of access.
                int ColHopDongS = HTKKFile.ColumnLettersToIndex("D");
                int ColSoHopDongS = HTKKFile.ColumnLettersToIndex("E");
                int ColNgayHopDongS = HTKKFile.ColumnLettersToIndex("F");
                int ColMaNuocS = HTKKFile.ColumnLettersToIndex("G");
                int ColMSTS_KHS = HTKKFile.ColumnLettersToIndex("J");
                int ColTenNN_KHS = HTKKFile.ColumnLettersToIndex("K");
                int ColDiaChiS = HTKKFile.ColumnLettersToIndex("L");
                int ColNoiCuTruS = HTKKFile.ColumnLettersToIndex("M");
                int ColTuNgayS = HTKKFile.ColumnLettersToIndex("N");
                int ColDenNgayS = HTKKFile.ColumnLettersToIndex("O");
                int ColNamTinhThueS = HTKKFile.ColumnLettersToIndex("P");
                int ColNguoiNopThayS = HTKKFile.ColumnLettersToIndex("S");
                int ColMST_NNTS = HTKKFile.ColumnLettersToIndex("T");
                int ColTenCaNhanS = HTKKFile.ColumnLettersToIndex("U");
                int ColMaSoThueS = HTKKFile.ColumnLettersToIndex("V");
                int ColNgayCapS = HTKKFile.ColumnLettersToIndex("W");
                int ColTenCaNhanThueS = HTKKFile.ColumnLettersToIndex("AA");
                int ColDienTichS = HTKKFile.ColumnLettersToIndex("AB");
                int ColDiaChiThanhPhoS = HTKKFile.ColumnLettersToIndex("AC");
                int ColDangKyTruS = HTKKFile.ColumnLettersToIndex("AD");
                int ColQuocTichS = HTKKFile.ColumnLettersToIndex("AE");
                int ColDChiCuTruS = HTKKFile.ColumnLettersToIndex("AI");
                int ColDiaChiTaiS = HTKKFile.ColumnLettersToIndex("AJ");
                int ColTuNgayTapSS = HTKKFile.ColumnLettersToIndex("AK");
                int ColDenNgayTapSS = HTKKFile.ColumnLettersToIndex("AL");
                int ColNamTinhThueTapSS = HTKKFile.ColumnLettersToIndex("AM");
                int ColTuNgayKhacS = HTKKFile.ColumnLettersToIndex("AQ");
                int ColDenNgayKhacS = HTKKFile.ColumnLettersToIndex("AR");
                int ColNamTinhThueKhacS = HTKKFile.ColumnLettersToIndex("AS");
                int ColLinhVucKDS = HTKKFile.ColumnLettersToIndex("AU");
                int ColTenLinhVucKDDaiDienS = HTKKFile.ColumnLettersToIndex("AT");
                int ColChiuThueS = HTKKFile.ColumnLettersToIndex("AV");
                int ColThueSuatS = HTKKFile.ColumnLettersToIndex("AF");
                int ColThueSuatTrongHDS = HTKKFile.ColumnLettersToIndex("AH");
                int ColTyLeTapSAS = HTKKFile.ColumnLettersToIndex("AG");
                int ColMoTaNgayCapS = HTKKFile.ColumnLettersToIndex("BB");
                #region ======= List Column ======
                List<int> ListColCopy = new List<int>();
                ListColCopy.Add(ColMaNuocS);
                ListColCopy.Add(ColMSTS_KHS);
                ListColCopy.Add(ColTenNN_KHS);
                ListColCopy.Add(ColDiaChiS);
                ListColCopy.Add(ColNoiCuTruS);
                ListColCopy.Add(ColTuNgayS);
                ListColCopy.Add(ColDenNgayS);
                ListColCopy.Add(ColNguoiNopThayS);
                ListColCopy.Add(ColMST_NNTS);
                ListColCopy.Add(ColMaSoThueS);
                List<int> ListColSpecialCha = new List<int>();
                ListColSpecialCha.Add(ColNgayCapS);
                ListColSpecialCha.Add(ColLinhVucKDS);
                ListColSpecialCha.Add(ColChiuThueS);

                List<int> ListColNoShowF6 = new List<int>();
                ListColNoShowF6.Add(ColDiaChiTaiS);

                List<int> ListColNgay = new List<int>();
                ListColNgay.Add(ColNgayHopDongS);
                ListColNgay.Add(ColTenCaNhanThueS);
                ListColNgay.Add(ColDiaChiTaiS);
                #endregion =============================

                string _strMaHDongS = sView.Cells[(int)_iRowClick - 1, ColMaHopDongS - 1].Text.Trim();
                // Builds a map whose lists hold 1-based row numbers, which is why a row taken from
                // a list has 1 subtracted before it is used in Cells. Keys are looked up elsewhere
                // in this file by the contract text before its first dot.
                Dictionary<string, List<int>> dicData = LayCacHangCungHopDong(sView, sheet, ColMaHopDongS);
                // An empty map skips the loop, and the method still reports true.
                if (dicData.Count > 0)
                {
                    foreach (KeyValuePair<String, List<int>> item in dicData)
                    {
                        // Only the first row of each group is examined. An empty list would throw
                        // here, and the method would end in the catch with false.
                        int _vtriRowClick = item.Value[0];
                        string strG = sView.Cells[_vtriRowClick - 1, ColMaHopDongS - 1].Text.Trim();
                        // _iRowClick - 2 as a zero-based index is the row just above the clicked
                        // 1-based row. For example, _iRowClick = 5 reads zero-based row 3, the
                        // sheet's fourth row. This value does not depend on the loop entry.
                        string strG2 = sView.Cells[(int)_iRowClick -2, ColMaHopDongS - 1].Text.Trim();
                        // Only the text before the first dot is compared, so codes 3.1 and 3.2
                        // both reduce to 3 and count as the same contract. Text without a dot is
                        // kept whole.
                        if (strG.IndexOf(".") >= 0) strG = strG.Substring(0, strG.IndexOf("."));
                        if (strG2.IndexOf(".") >= 0) strG2 = strG2.Substring(0, strG2.IndexOf("."));
                        // A blank code on either side never matches, so empty rows trigger no
                        // update.
                        if (strG.Length > 0)
                        {
                            if (strG2.Length > 0)
                            {
                                if (strG == strG2)
                                {
                                    // Runs the sheet-1 change handling for column F on the group's
                                    // first row. This happens once for each group whose first-row
                                    // prefix equals the prefix of the row above the click, and it
                                    // passes the handler's shared _TTinChung and _PeriodInfo.
                                    CellChange_1(winFpSpread, ToKhaiInfo, _TTinChung, _PeriodInfo, _vtriRowClick, ColNgayHopDongS);
                                }
                            }
                        }
                
                    }
                }
                return true;
            }
            catch (Exception e1)
            {
                // Logs under this method's name; the false return tells the caller that the key
                // was not handled completely.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e1);
                return false;
            }
        }

        /// <summary>
        /// Nhấn F6 lấy giá trị từ cùng hợp đồng
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="idxSheet"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        /// <param name="e"></param>
        /// <param name="keyData"></param>
        /// <returns></returns>
        public bool KeyPressF6_Pl01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e, Keys keyData)
        {
            // Works on spread sheet 2 and SheetInfos[2] and uses idxRow as the 1-based current
            // row. Returns false when the current contract prefix has no group or when an
            // exception is caught. Otherwise it returns true, even if nothing was changed.
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[2];
                //Lấy danh sách các cột - index


                int ColMaHopDongS = HTKKFile.ColumnLettersToIndex("B");
                int ColHopDongS = HTKKFile.ColumnLettersToIndex("D");
                int ColSoHopDongS = HTKKFile.ColumnLettersToIndex("E");
                int ColNgayHopDongS = HTKKFile.ColumnLettersToIndex("F");
                int ColMaNuocS = HTKKFile.ColumnLettersToIndex("G");
                int ColMSTS_KHS = HTKKFile.ColumnLettersToIndex("J");
                int ColTenNN_KHS = HTKKFile.ColumnLettersToIndex("L");
                int ColDoiTuongCuTru = HTKKFile.ColumnLettersToIndex("O");
                int ColDiaChiS = HTKKFile.ColumnLettersToIndex("P");
                int ColNoiCuTruS = HTKKFile.ColumnLettersToIndex("Q");
                int ColTuNgayS = HTKKFile.ColumnLettersToIndex("R");
                int ColDenNgayS = HTKKFile.ColumnLettersToIndex("S");
                int ColNamTinhThueS = HTKKFile.ColumnLettersToIndex("T");
                int ColNguoiNopThayS = HTKKFile.ColumnLettersToIndex("U");
                int ColMST_NNTS = HTKKFile.ColumnLettersToIndex("V");
                int ColTenCaNhanS = HTKKFile.ColumnLettersToIndex("W");
                int ColMaSoThueS = HTKKFile.ColumnLettersToIndex("X");
                int ColNgayCapS = HTKKFile.ColumnLettersToIndex("Y");
                int ColTenCaNhanThueS = HTKKFile.ColumnLettersToIndex("Z");
                int ColDienTichS = HTKKFile.ColumnLettersToIndex("AA");
                int ColDiaChiThanhPhoS = HTKKFile.ColumnLettersToIndex("AB");
                int ColDangKyTruS = HTKKFile.ColumnLettersToIndex("AC");
                int ColQuocTichS = HTKKFile.ColumnLettersToIndex("AD");
                int ColDChiCuTruS = HTKKFile.ColumnLettersToIndex("AE");
                int ColTuNgayKhacS = HTKKFile.ColumnLettersToIndex("AL");
                int ColDenNgayKhacS = HTKKFile.ColumnLettersToIndex("AM");
                int ColNamTinhThueKhacS = HTKKFile.ColumnLettersToIndex("AN");
                int ColLinhVucKDS = HTKKFile.ColumnLettersToIndex("AP");
                int ColTenLinhVucKDDaiDienS = HTKKFile.ColumnLettersToIndex("AO");
                int ColChiuThueS = HTKKFile.ColumnLettersToIndex("AQ");
                int ColCotAR = HTKKFile.ColumnLettersToIndex("AR");
                int ColCotAS = HTKKFile.ColumnLettersToIndex("AS");
                int ColCotAU = HTKKFile.ColumnLettersToIndex("AU");
                int ColCotAT = HTKKFile.ColumnLettersToIndex("AT");
                int ColCotAV = HTKKFile.ColumnLettersToIndex("AV");
                int ColThueSuatS = HTKKFile.ColumnLettersToIndex("AI");
                int ColThueSuatTrongHDS = HTKKFile.ColumnLettersToIndex("AK");
                int ColMoTaNgayCapS = HTKKFile.ColumnLettersToIndex("AJ");
                #region ======= List Column ======
                List<int> ListColCopy = new List<int>();
                ListColCopy.Add(ColMaNuocS);
                ListColCopy.Add(ColMSTS_KHS);
                ListColCopy.Add(ColTenNN_KHS);
                ListColCopy.Add(ColDoiTuongCuTru);
                ListColCopy.Add(ColDiaChiS);
                ListColCopy.Add(ColNoiCuTruS);
                ListColCopy.Add(ColTuNgayS);
                ListColCopy.Add(ColDenNgayS);
                ListColCopy.Add(ColNguoiNopThayS);
                ListColCopy.Add(ColMST_NNTS);
                ListColCopy.Add(ColTenCaNhanS);
                ListColCopy.Add(ColNgayCapS);
                ListColCopy.Add(ColTuNgayKhacS);


                List<int> ListColSpecialCha = new List<int>();
                ListColSpecialCha.Add(ColMST_NNTS);
                ListColSpecialCha.Add(ColCotAU);
                ListColSpecialCha.Add(ColCotAV);

                List<int> ListColNoShowF6 = new List<int>();
                ListColNoShowF6.Add(ColDenNgayKhacS);

                List<int> ListColNgay = new List<int>();
                ListColNgay.Add(ColNgayHopDongS);
                ListColNgay.Add(ColDienTichS);
                ListColNgay.Add(ColDenNgayKhacS);
                #endregion =============================


                // Reads the contract code on the current row. If it is blank, idxRow moves one row
                // down; that only shifts the later read of the row above, because the lookup key
                // is still built from this text.
                string _strMaHDongS = sView.Cells[idxRow - 1, ColMaHopDongS - 1].Text.Trim();
                if (string.IsNullOrEmpty(_strMaHDongS))
                    idxRow = idxRow + 1;
                // The first table of sheet 2 is what TimHopDongCungMSTCungNam receives below.
                HTKKCMCTableInfo tbInfo = sheet.Tables[0];
                // Splitting on '.' and taking element 0 gives the text before the first dot, or
                // the whole text when there is no dot. For example, 7.2 yields key 7, matching the
                // truncation used in the comparison below.
                string[] arrSplit = _strMaHDongS.Split('.');
                string _strMaHDongSplt = arrSplit[0];
                Dictionary<string, List<int>> dicData = LayCacHangCungHopDong(sView, sheet, ColMaHopDongS);
                // With no group for this prefix there is nothing to apply, and the method reports
                // false.
                if (!dicData.ContainsKey(_strMaHDongSplt)) return false;
                // First 1-based row of the current contract's group; it anchors the lookup and
                // supplies strG below.
                int _rowIndex = dicData[_strMaHDongSplt][0];
                Dictionary<string, List<int>> dicTTChiuThue = new Dictionary<string, List<int>>();
                // TimHopDongCungMSTCungNam is given the anchor row, the contract column B, column
                // J and the full grouping. The first rows of the groups it returns are what
                // CellChange_2 is applied to.
                dicTTChiuThue = TimHopDongCungMSTCungNam(sView, tbInfo, _rowIndex, ColMaHopDongS, ColMSTS_KHS, dicData);
                // An empty result means no CellChange_2 call, yet the method still returns true.
                if (dicTTChiuThue.Count > 0)
                {
                    foreach (KeyValuePair<String, List<int>> item in dicTTChiuThue)
                    {
                        // strG and strG2 do not depend on item, so the test gives the same answer
                        // for every returned group: either all of them are updated or none are.
                        string strG = sView.Cells[_rowIndex - 1, ColMaHopDongS - 1].Text.Trim();
                        // idxRow - 2 as a zero-based index is the row above the 1-based idxRow. If
                        // idxRow was moved down, this is the row that was read as current.
                        string strG2 = sView.Cells[idxRow - 2, ColMaHopDongS - 1].Text.Trim();
                        if (strG.IndexOf(".") >= 0) strG = strG.Substring(0, strG.IndexOf("."));
                        if (strG2.IndexOf(".") >= 0) strG2 = strG2.Substring(0, strG2.IndexOf("."));
                        // A blank prefix on either side blocks the update, as in
                        // KeyPressF6_Pl01_1.
                        if (strG.Length > 0)
                        {
                            if (strG2.Length > 0)
                            {
                                if (strG == strG2)
                                {
                                    // Applies the sheet-2 change handling for column F to the
                                    // first row of each returned group, not to the anchor row.
                                    CellChange_2(winFpSpread, ToKhaiInfo, _TTinChung, _PeriodInfo, item.Value[0], ColNgayHopDongS);
                                }
                            }
                        }
                    }
                }
                // Returned even when the loop made no change.
                return true;
            }
            catch (Exception e1)
            {
                // Any failure, including a row index outside the sheet, is logged and turned into
                // false.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e1);
                return false;
            }
        }
        #endregion

        #region XỬ LÝ CHỌN NĂM TÍNH THUẾ

        public void AutoShowYear(SheetView sView, int row, int colMaHD, int colTuNgay, int colDenNgay, int colNamTinhThue)
        {
            // Fills the tax-year cell of a 1-based row from its two date cells. If either date
            // text is blank, nothing is written, so an existing year is kept until both dates are
            // present.
            try
            {
                string _tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string _denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(_tuNgay) || string.IsNullOrEmpty(_denNgay))
                    return;
                string _maHopDong = sView.Cells[row - 1, colMaHD - 1].Text.Trim();

                // Compares the third element that splitDay returns for each date. When the two are
                // equal, that element becomes the year text; otherwise the year cell is blanked,
                // so a range whose third elements differ leaves it empty. If splitDay returns
                // fewer than three elements, the index throws and the error is only logged.
                if (splitDay(_tuNgay)[2] == splitDay(_denNgay)[2])
                    sView.Cells[row - 1, colNamTinhThue - 1].Text = splitDay(_tuNgay)[2];
                else
                    sView.Cells[row - 1, colNamTinhThue - 1].Text = "";
            }
            catch (Exception ex)
            {
                // The error is swallowed after logging; if it happened before the write, the year
                // cell keeps its previous text.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region XỬ LÝ CLEAR TỔNG TIỀN ThaNH TIỀN - TỔNG THUẾ NHÀ THẦU

        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Rebuilds the sheet-0 figures that depend on appendix sheet 1. It blanks the cell of
            // declaration row 24 first, then recomputes the cells of rows 22 and 20 from sheet 1's
            // rows grouped by contract code.
            try
            {
                int colMaHDong = HTKKFile.ColumnLettersToIndex("B");
                int colHDong = HTKKFile.ColumnLettersToIndex("D");
                int colSoHDong = HTKKFile.ColumnLettersToIndex("E");
                int colNgayHDong = HTKKFile.ColumnLettersToIndex("F");
                int colMaNuoc = HTKKFile.ColumnLettersToIndex("G");
                int colMSTNNhan = HTKKFile.ColumnLettersToIndex("J");
                int colTenNNhan = HTKKFile.ColumnLettersToIndex("K");
                int colDchi = HTKKFile.ColumnLettersToIndex("L");
                int colNoiCuTru = HTKKFile.ColumnLettersToIndex("M");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("N");
                int colDenNgay = HTKKFile.ColumnLettersToIndex("O");
                int colNamTinhThue = HTKKFile.ColumnLettersToIndex("P");
                int colNguoiNopThay = HTKKFile.ColumnLettersToIndex("S");
                int colMSTNNTNTHay = HTKKFile.ColumnLettersToIndex("T");
                int colTencNTNThay = HTKKFile.ColumnLettersToIndex("U");
                int colMST_NNT = HTKKFile.ColumnLettersToIndex("V");
                int colNTNC = HTKKFile.ColumnLettersToIndex("W");
                int colDT = HTKKFile.ColumnLettersToIndex("AA");
                int colDChiTPho_KHAU = HTKKFile.ColumnLettersToIndex("AB");
                int colCu = HTKKFile.ColumnLettersToIndex("AC");
                int colQTich = HTKKFile.ColumnLettersToIndex("AD");
                int clDChiCu = HTKKFile.ColumnLettersToIndex("AE");
                int colTuNgay_TT = HTKKFile.ColumnLettersToIndex("AI");
                int colDenNgay_TT = HTKKFile.ColumnLettersToIndex("AJ");
                int colNamTinhThue_TT = HTKKFile.ColumnLettersToIndex("AK");
                int colTuNgay_Khac = HTKKFile.ColumnLettersToIndex("AL");
                int colDenNgay_Khac = HTKKFile.ColumnLettersToIndex("AM");
                int colNamTinhThue_Khac = HTKKFile.ColumnLettersToIndex("AQ");
                int colLinhVuc = HTKKFile.ColumnLettersToIndex("AR");
                int colChiuThue = HTKKFile.ColumnLettersToIndex("AS");
                int colChucVuNNT = HTKKFile.ColumnLettersToIndex("AV");
                int colThueSuat = HTKKFile.ColumnLettersToIndex("AF");
                int colThueSuat_HD = HTKKFile.ColumnLettersToIndex("AG");
                int colGiaTinhThue = HTKKFile.ColumnLettersToIndex("AT");
                int colMoTa = HTKKFile.ColumnLettersToIndex("AH");
                int ColQuocTich = HTKKFile.ColumnLettersToIndex("AU");

                int ColMaHDongK = HTKKFile.ColumnLettersToIndex("BB");

                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";

                // Static cells of sheet 0 are found by their template row, so RowIndex + 1 == 20
                // picks the cell whose template RowIndex is 19. Find returns the first such cell.
                HTKKCMCCellInfo ctiet20 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo c)
                {
                    return 20 == (c.CellTemplate.RowIndex + 1);
                });

                HTKKCMCCellInfo ctiet22 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo c)
                {
                    return 22 == (c.CellTemplate.RowIndex + 1);
                });

                HTKKCMCCellInfo ctiet24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo c)
                {
                    return 24 == (c.CellTemplate.RowIndex + 1);
                });

                SheetView sView = winFpSpread.Sheets[1];
                // A null sheet 1 ends the method before anything on sheet 0 is touched.
                if (sView == null)
                    return;

                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[1];
                // The same contract grouping used by the F6 handlers feeds both total
                // calculations.
                Dictionary<string, List<int>> dicData = LayCacHangCungHopDong(sView, sheet, colMaHDong);

                // The cell is addressed from ctiet24's template indices minus 1 on both axes. If
                // ctiet24 was not found, this line throws, the catch logs it, and neither total is
                // recomputed.
                winFpSpread.Sheets[0].Cells[ctiet24.CellTemplate.RowIndex - 1, ctiet24.CellTemplate.ColIndex - 1].Text = "";
                // Fills the row-22 cell from sheet 1's grouped rows, passing columns AF, AJ, AB,
                // AC and E of sheet 1's layout together with _PeriodInfo.
                TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sView, _PeriodInfo, ctiet22, dicData, colThueSuat, colDenNgay_TT, colDChiTPho_KHAU, colCu, colSoHDong);
                // Fills the row-20 cell the same way, but passes column AQ where the previous call
                // passed AJ; the other columns are identical.
                TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sView, _PeriodInfo, ctiet20, dicData, colThueSuat, colNamTinhThue_Khac, colDChiTPho_KHAU, colCu, colSoHDong);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so sheet 0 can be left with row 24 blanked but
                // the totals not yet rebuilt.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Same rebuild for appendix sheet 2. It uses that sheet's own column letters and
            // declaration rows 26, 24 and 22 in place of 24, 22 and 20.
            try
            {
                // The shared _nhapTuExcel flag is reset before any check, so it is cleared even
                // when the method returns early or fails.
                _nhapTuExcel = false;
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[2];
                // A null SheetInfos[2] ends the method with only _nhapTuExcel changed.
                if (sheet == null)
                    return;
               // Sheet 2 places many fields in different columns from sheet 1, so these letters
               // must not be copied from ClearData_1.
               int colMaHDong = HTKKFile.ColumnLettersToIndex("B");
                int colHDong = HTKKFile.ColumnLettersToIndex("D");
                int colSoHDong = HTKKFile.ColumnLettersToIndex("E");
                int colNgayHDong = HTKKFile.ColumnLettersToIndex("F");
                int colMaNuoc = HTKKFile.ColumnLettersToIndex("G");
                int colMSTNNhan = HTKKFile.ColumnLettersToIndex("J");
                int colTenNNhan = HTKKFile.ColumnLettersToIndex("L");
                int colDchi = HTKKFile.ColumnLettersToIndex("O");
                int colNoiCuTru = HTKKFile.ColumnLettersToIndex("P");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("Q");
                int colDenNgay = HTKKFile.ColumnLettersToIndex("R");
                int colNamTinhThue = HTKKFile.ColumnLettersToIndex("S");
                int colNguoiNopThay = HTKKFile.ColumnLettersToIndex("T");
                int colMSTNNTNTHay = HTKKFile.ColumnLettersToIndex("U");
                int colTencNTNThay = HTKKFile.ColumnLettersToIndex("V");
                int colMST_NNT = HTKKFile.ColumnLettersToIndex("W");
                int colNTNC = HTKKFile.ColumnLettersToIndex("X");
                int colTenCaNhanNNT = HTKKFile.ColumnLettersToIndex("Y");
                int colDChi_NNT = HTKKFile.ColumnLettersToIndex("Z");
                int colDT = HTKKFile.ColumnLettersToIndex("AA");
                int colDChiTPho_KHAU = HTKKFile.ColumnLettersToIndex("AB");
                int colCu = HTKKFile.ColumnLettersToIndex("AC");
                int colQTich = HTKKFile.ColumnLettersToIndex("AD");
                int clDChiCu = HTKKFile.ColumnLettersToIndex("AE");
                int colTuNgay_TT = HTKKFile.ColumnLettersToIndex("AL");
                int colDenNgay_TT = HTKKFile.ColumnLettersToIndex("AM");
                int colNamTinhThue_TT = HTKKFile.ColumnLettersToIndex("AN");
                int colTuNgay_Khac = HTKKFile.ColumnLettersToIndex("AO");
                int colDenNgay_Khac = HTKKFile.ColumnLettersToIndex("AP");
                int colNamTinhThue_Khac = HTKKFile.ColumnLettersToIndex("AQ");
                int colLinhVuc = HTKKFile.ColumnLettersToIndex("AV");
                int colChiuThue = HTKKFile.ColumnLettersToIndex("AR");
                int colChucVuNNT = HTKKFile.ColumnLettersToIndex("AU");
                int colThueSuat = HTKKFile.ColumnLettersToIndex("AI");
                int colThueSuat_HD = HTKKFile.ColumnLettersToIndex("AK");
                int colGiaTinhThue = HTKKFile.ColumnLettersToIndex("AS");
                int colMoTa = HTKKFile.ColumnLettersToIndex("AJ");
                int ColQuocTich = HTKKFile.ColumnLettersToIndex("AT");


                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";

                HTKKCMCCellInfo ctiet22 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo c)
                {
                    return 22 == (c.CellTemplate.RowIndex + 1);
                });

                HTKKCMCCellInfo ctiet24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo c)
                {
                    return 24 == (c.CellTemplate.RowIndex + 1);
                });

                HTKKCMCCellInfo ctiet26 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo c)
                {
                    return 26 == (c.CellTemplate.RowIndex + 1);
                });


                // Groups sheet 2's rows by contract code for the two total calculations.
                Dictionary<string, List<int>> dicData = LayCacHangCungHopDong(sView, sheet, colMaHDong);

                // Blanks the row-26 cell first. If ctiet26 was not found, this throws and neither
                // total below is rebuilt.
                winFpSpread.Sheets[0].Cells[ctiet26.CellTemplate.RowIndex - 1, ctiet26.CellTemplate.ColIndex - 1].Text = "";
                // Period total for row 24, fed by columns AI, AM, AB, AC and E of sheet 2's
                // layout.
                TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sView, _PeriodInfo, ctiet24, dicData, colThueSuat, colDenNgay_TT, colDChiTPho_KHAU, colCu, colSoHDong);
                // Total for row 22, which uses column AQ in place of AM; the other columns are the
                // same.
                TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sView, _PeriodInfo, ctiet22, dicData, colThueSuat, colNamTinhThue_Khac, colDChiTPho_KHAU, colCu, colSoHDong);
            }
            catch (Exception ex)
            {
                // Logged only; the caller gets no signal that the rebuild stopped partway.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Sets the sheet-0 flag for appendix sheet 3 and then recalculates two declaration
            // figures. The flag cell comes from cellCoPhuLuc_01_3 read as [column, row], used
            // directly as zero-based indices. It becomes 1 when the handler field _ToKhaiInfo
            // holds sheet info 3 and 0 otherwise; the ToKhaiInfo parameter is only passed on to
            // TinhChiTieu25_TK.
            try
            {
                
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
                // Both recalculations run after the flag is written, with TinhChiTieu25_TK first
                // and TinhChiTieu26_TK second.
                TinhChiTieu25_TK(winFpSpread, ToKhaiInfo);
                TinhChiTieu26_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                // A failure in the flag write or in either recalculation is logged, and the later
                // steps are skipped.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Same as ClearData_3 for appendix sheet 4, using cellCoPhuLuc_01_4 and
            // _ToKhaiInfo.SheetInfos[4].
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_4[1], cellCoPhuLuc_01_4[0]].Value = _ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;
                TinhChiTieu25_TK(winFpSpread, ToKhaiInfo);
                TinhChiTieu26_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so a failed flag write also skips both recalculations.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Same as ClearData_3 for appendix sheet 5, using cellCoPhuLuc_01_5 and
            // _ToKhaiInfo.SheetInfos[5].
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_5[1], cellCoPhuLuc_01_5[0]].Value = _ToKhaiInfo.SheetInfos[5] == null ? 0 : 1;
                TinhChiTieu25_TK(winFpSpread, ToKhaiInfo);
                TinhChiTieu26_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                // Logged and swallowed like the other ClearData methods.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
