/*
 * Handles refresh and cell-change events for the spreadsheet tabs of a declaration form built on
 * FarPoint Spread. Sheets are addressed by position: sheet 0 is the main form, sheet 1 is the
 * contract grid, and the last sheet supplies fixed header cells. The refresh handlers for tabs 3
 * to 5 set a 1/0 flag on sheet 0 and then rerun TinhChiTieu25_TK followed by TinhChiTieu26_TK,
 * while tabs 1 and 2 rerun CheckChonLoaiNopThue. CellChange_1 groups sheet-1 rows by the part of
 * column B before the first dot and runs a chain of lookups, checks and recalculations chosen by
 * the edited column, writing group and form totals back to sheet 0. Every handler catches and logs
 * its own exceptions, so a failing step skips the rest of that handler and the error does not
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler2
    {
        #region Public Methods
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The try block is empty, so this handler has no effect; the catch only keeps the same
            // logging shape as the other handlers.
            try
            {
                
            }
            catch (Exception ex)
            {
                // MethodBase.GetCurrentMethod().Name logs this method's own name, so the log shows
                // which handler failed.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_0(FpSpread winFpSpread, int actionType)
        {
            // The try block is empty, so refreshing tab 0 changes nothing.
            try
            {
               
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Reruns CheckChonLoaiNopThue with the stored _ToKhaiInfo and _PeriodInfo fields
                // rather than with arguments, so those fields must be set before any refresh
                // arrives.
                CheckChonLoaiNopThue(winFpSpread, _ToKhaiInfo, _PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // _nhapTuExcel is cleared before the check, so CheckChonLoaiNopThue and any later
                // code reading the field see false after this refresh.
                _nhapTuExcel = false;
                CheckChonLoaiNopThue(winFpSpread, _ToKhaiInfo, _PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // The cellCoPhuLuc_01_3 array holds a zero-based column at [0] and a zero-based
                // row at [1]; the cell gets 1 when SheetInfos[3] exists and 0 when that slot is
                // null.
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] != null ? 1 : 0;
                // Recalculation runs only after the flag is written and always in the order 25
                // then 26, the same order used by Refresh_4, Refresh_5 and CellChange_0.
                TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                TinhChiTieu26_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void Refresh_4(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Same flag as Refresh_3, using the slot at SheetInfos[4] and the cell pair
                // cellCoPhuLuc_01_4.
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_4[1], cellCoPhuLuc_01_4[0]].Value = _ToKhaiInfo.SheetInfos[4] != null ? 1 : 0;
                TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                TinhChiTieu26_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void Refresh_5(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Same flag as Refresh_3, using the slot at SheetInfos[5] and the cell pair
                // cellCoPhuLuc_01_5.
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_5[1], cellCoPhuLuc_01_5[0]].Value = _ToKhaiInfo.SheetInfos[5] != null ? 1 : 0;
                TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                TinhChiTieu26_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Empty handler: editing a cell on tab 1 does nothing until the edit is committed and
        /// CellChange_1 runs.
        /// </summary>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
           
        }

        public void CellEditchange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // ArrayCellId returns a zero-based row at index 1, while iRow is one-based, hence
                // the +1 in the comparison.
                int[] viTriTongDoanhThu = GeneralFunctions.ArrayCellId("U_211");
                // Only an edit on the row of cell U_211 triggers recalculation; for example, if
                // that cell sits at zero-based row 20, only iRow 21 qualifies.
                if (iRow == viTriTongDoanhThu[1] + 1)
                {
                    TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                    TinhChiTieu26_TK(winFpSpread);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Works on sheet 1 and its metadata; with no SheetInfos[1] the handler returns
                // before reading any cell.
                SheetView sv = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                if (sheetInfo == null)
                    return;

                // ColumnLettersToIndex values are compared directly with iCol and have 1
                // subtracted before indexing cells, so iCol, iRow and these column numbers are all
                // one-based.
                int columnSTT = HTKKFile.ColumnLettersToIndex("B");
                int columnMaSoThue = HTKKFile.ColumnLettersToIndex("D");
                int columnMaHopDong = HTKKFile.ColumnLettersToIndex("E");
                int columnTenHopDong = HTKKFile.ColumnLettersToIndex("F");
                int columnNgayHoanThanh = HTKKFile.ColumnLettersToIndex("G");
                int columnJ = HTKKFile.ColumnLettersToIndex("J");
                int columnK = HTKKFile.ColumnLettersToIndex("K");
                int columnThoiDiemThanhToan = HTKKFile.ColumnLettersToIndex("L");
                int columnMaThanhToan = HTKKFile.ColumnLettersToIndex("M");
                int columnLyDoThanhToan = HTKKFile.ColumnLettersToIndex("N");
                int columnMucDich = HTKKFile.ColumnLettersToIndex("O");
                int columnMaMucDich = HTKKFile.ColumnLettersToIndex("P");
                int columnS = HTKKFile.ColumnLettersToIndex("S");
                int columndChiNhanhNuocNgoaiPhaiNopThueIndex = HTKKFile.ColumnLettersToIndex("T");
                int columnMaPhuongXa = HTKKFile.ColumnLettersToIndex("U");
                int columnPhuongXa = HTKKFile.ColumnLettersToIndex("V");
                int columnW = HTKKFile.ColumnLettersToIndex("W");
                int columnKyDauTien = HTKKFile.ColumnLettersToIndex("AA");
                int columnNgayHieuLuc = HTKKFile.ColumnLettersToIndex("AB");
                int columnNgayKetThuc = HTKKFile.ColumnLettersToIndex("AC");
                int columnNgayKetThucGiaHan = HTKKFile.ColumnLettersToIndex("AD");
                int columnNgayThanhLy = HTKKFile.ColumnLettersToIndex("AE");
                int columnGiaTriTruocThueVietNam = HTKKFile.ColumnLettersToIndex("AI");
                int columnDoanhThuBinhQuanThang = HTKKFile.ColumnLettersToIndex("AJ");
                int columnTongDoanhThu = HTKKFile.ColumnLettersToIndex("AK");
                int columnDoanhThuTinhTheo = HTKKFile.ColumnLettersToIndex("AL");
                int columnChiTieu23 = HTKKFile.ColumnLettersToIndex("AM");
                int columnDoanhThuTinhThueTrongKy = HTKKFile.ColumnLettersToIndex("AQ");
                int columnTTHopDong = HTKKFile.ColumnLettersToIndex("AU");
                int columnMaTTHopDong = HTKKFile.ColumnLettersToIndex("AT");
                int columnMaHopDong3 = HTKKFile.ColumnLettersToIndex("AV");
                int columnCoHoacKhongCoChiNhanh = HTKKFile.ColumnLettersToIndex("AF");
                // keyCol (AH) and keyColF (AG) are passed to TinhTongGiaTriHD; the loop further
                // down also zeroes keyCol on the first row of the group.
                int keyCol = HTKKFile.ColumnLettersToIndex("AH");
                int keyColF = HTKKFile.ColumnLettersToIndex("AG");

                // These paths identify cells on sheet 0 through StaticCells, so the totals reach
                // the form through the cell templates and not through fixed positions.
                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                // Header values come from fixed zero-based rows of column E on the last sheet; if
                // that sheet's layout moves, these indices must move with it.
                string MaSoThue = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string namNop = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string kyTheoLich = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string toKhaiBoSungSo = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ddNamButDauKy = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string thangBatDauKy = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // The ColReset lists group columns handed to TinhKyThanhToanOnDinh,
                // TuDongTachNeuVatNam and LockUnLockDongHopDongHoacKy; AI appears in both
                // ColReset01 and ColReset01_3.
                List<int> ColReset01 = new List<int>();
                ColReset01.Add(columnNgayHoanThanh);
                ColReset01.Add(columnJ);
                ColReset01.Add(columnK);
                ColReset01.Add(columnThoiDiemThanhToan);
                ColReset01.Add(columnMaThanhToan);
                ColReset01.Add(columnLyDoThanhToan);
                ColReset01.Add(columnMucDich);
                ColReset01.Add(columnS);
                ColReset01.Add(columndChiNhanhNuocNgoaiPhaiNopThueIndex);
                ColReset01.Add(columnPhuongXa);
                ColReset01.Add(columnGiaTriTruocThueVietNam);
                List<int> ColReset01_1 = new List<int>();
                ColReset01_1.Add(columnW);
                ColReset01_1.Add(columnTTHopDong);
                ColReset01_1.Add(columnMaHopDong3);
                List<int> ColReset01_2 = new List<int>();
                ColReset01_2.Add(columnDoanhThuBinhQuanThang);
                List<int> ColReset01_3 = new List<int>();
                ColReset01_3.Add(columnGiaTriTruocThueVietNam);
                ColReset01_3.Add(columnChiTieu23);
                ColReset01_3.Add(columnDoanhThuTinhThueTrongKy);
                List<int> ColReset01_4 = new List<int>();
                ColReset01_4.Add(columnNgayKetThucGiaHan);
                List<int> ColReset01_5 = new List<int>();
                ColReset01_5.Add(columnKyDauTien);
                List<int> ColReset01_6 = new List<int>();
                ColReset01_6.Add(columnNgayHieuLuc);
                ColReset01_6.Add(columnNgayKetThuc);
                ColReset01_6.Add(columnNgayThanhLy);
                List<int> ColReset01_7 = new List<int>();
                ColReset01_7.Add(columnTenHopDong);
                List<int> ColReset02Key = new List<int>();
                ColReset02Key.Add(columnDoanhThuBinhQuanThang);

                // Find returns null when no static cell has the path; these two results are only
                // passed on to the sheet-0 total methods further down.
                HTKKCMCCellInfo capNhatChiTieuTongCt23ToKhai = ToKhaiInfo.SheetInfos[0].StaticCells.Find((cell) => cell.Path == pathCt23ToKhai);
                HTKKCMCCellInfo capNhatChiTieuTongCt24ToKhai = ToKhaiInfo.SheetInfos[0].StaticCells.Find((cell) => cell.Path == pathCt24ToKhai);

                if (iCol == columnMucDich)
                {
                    // Uses the indexer, not TryGetValue, so text that is not a key throws, the
                    // catch logs it and every later step is skipped.
                    string[] value = dicDMMucDich[sv.Cells[(int)iRow - 1, columnMucDich - 1].Text.Trim()];
                    // A two-element entry writes its first element into column P and rewrites the
                    // edited cell with the second element; other lengths leave both cells as they
                    // are.
                    if (value.Length == 2)
                    {
                        sv.Cells[(int)iRow - 1, columnMaMucDich - 1].Text = value[0];
                        sv.Cells[(int)iRow - 1, columnMucDich - 1].Text = value[1];
                    }
                }
                if (iCol == columnTTHopDong)
                {
                    string[] value;
                    // Unlike the column O lookup, unknown text here clears the code in AT instead
                    // of throwing.
                    if (!dicDMTTHopDong.TryGetValue(sv.Cells[(int)iRow - 1, columnTTHopDong - 1].Text.Trim(), out value))
                        sv.Cells[(int)iRow - 1, columnMaTTHopDong - 1].Text = "";
                    else if (value.Length == 2)
                    {
                        sv.Cells[(int)iRow - 1, columnMaTTHopDong - 1].Text = value[0];
                        sv.Cells[(int)iRow - 1, columnTTHopDong - 1].Text = value[1];
                    }
                }
                if (iCol == columnPhuongXa)
                {
                    string tenDonVi = sv.Cells[(int)iRow - 1, columnPhuongXa - 1].Text.Trim();
                    // FirstOrDefault on a dictionary yields a pair with null Key and Value when no
                    // name matches, so an unmatched name writes nulls into both U and V.
                    KeyValuePair<string, string> recordShow = dicDMPhuongXaTheoCQTTmp.FirstOrDefault((item) => item.Value == tenDonVi);
                    sv.Cells[(int)iRow - 1, columnMaPhuongXa - 1].Text = recordShow.Key;
                    sv.Cells[(int)iRow - 1, columnPhuongXa - 1].Text = recordShow.Value;
                }
                // maHopDong stays empty unless the edit is to column F and the name maps to a code
                // through dicDMHopDongTmp.
                string maHopDong = "";
                if (iCol == columnTenHopDong)
                {
                    string valueTenHD = sv.Cells[(int)iRow - 1, columnTenHopDong - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(valueTenHD))
                    {
                        KeyValuePair<string, string> recordShow = dicDMHopDongTmp.FirstOrDefault((item) => item.Value == valueTenHD);
                        maHopDong = recordShow.Key;
                        if (!string.IsNullOrEmpty(maHopDong))
                        {
                            sv.Cells[(int)iRow - 1, columnMaHopDong - 1].Text = maHopDong;
                            // With a code found, the code is written to E first, then column B is
                            // renumbered, and only then do the two checks run, so they see the new
                            // numbering.
                            CheckNeuTichChonHDKyThanhToan1Lan(sv, sheetInfo, PeriodInfo, maHopDong, (int)iRow, columnNgayHieuLuc, columnNgayKetThuc, columnNgayKetThucGiaHan, columnCoHoacKhongCoChiNhanh);
                            TinhLaiSTT(sv, sheetInfo, columnSTT, columnMaHopDong);
                            // Either check returning false stops the handler, so no totals are
                            // recalculated for a rejected contract choice.
                            if (!CheckChonHopDongTrungKy(sv, sheetInfo, columnSTT, columnMaHopDong, columnTenHopDong, namNop, true))
                                return;
                            if (!CheckChonHopDongDauTien(sv, sheetInfo, columnSTT, columnMaHopDong, columnTenHopDong, kyTheoLich, true))
                                return;
                        }
                    }
                }
                // For other columns, or an unmatched name, the code already in column E of the
                // edited row is used.
                if (string.IsNullOrEmpty(maHopDong))
                    maHopDong = sv.Cells[(int)iRow - 1, columnMaHopDong - 1].Text.Trim();
                string showSTT = sv.Cells[(int)iRow - 1, columnSTT - 1].Text.Trim();
                // The group key is the part of column B before the first dot; for example, "3.2"
                // gives firstSTT "3", and "3" with no dot gives "3".
                string[] arrSTT = showSTT.Split('.');
                string firstSTT = arrSTT[0];
                // LayCacHangCungHopDong maps each group key to its rows; rows are read as
                // one-based, because every use subtracts 1, and element 0 is treated as the
                // group's first row.
                Dictionary<string, List<int>> dicRecordTheoDoi = LayCacHangCungHopDong(sv, sheetInfo, columnSTT);
                // A row whose key is not in the map, such as a blank column B, stops processing
                // here.
                if (!dicRecordTheoDoi.ContainsKey(firstSTT))
                    return;
                int rowDau = dicRecordTheoDoi[firstSTT][0];

                if (iCol == columnTenHopDong)
                {
                    // When KieuKy is "D_D", more than one group marks the first row's name cell
                    // pink and stops; with one group any earlier mark on that cell is removed.
                    if (PeriodInfo.KieuKy == "D_D" && dicRecordTheoDoi.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sv, rowDau - 1, columnTenHopDong - 1, MaSoThue, 0);
                        return;
                    }
                    else
                        HTKKFile.RemoveValidate(sv, rowDau - 1, columnTenHopDong - 1, false);
                }

                // Editing AB or AC runs the date check on the group's first row and the edited
                // row; a failure stops the handler before any recalculation.
                if ((iCol == columnNgayHieuLuc || iCol == columnNgayKetThuc))
                    if (!CheckDenNgayNhoHonTuNgay(sv, rowDau, (int)iRow, columnNgayHieuLuc, columnNgayKetThuc, toKhaiBoSungSo, ddNamButDauKy, thangBatDauKy, true, columnCoHoacKhongCoChiNhanh))
                        return;

                // Rows whose code equals MA_HOP_DONG skip this check.
                if (maHopDong != MA_HOP_DONG && (iCol == columnNgayHieuLuc || iCol == columnNgayKetThuc))
                    CheckDongConCaNhanPhaiNopThue(sv, columnSTT, (int)iRow, columnCoHoacKhongCoChiNhanh, columnNgayHieuLuc, columnNgayKetThuc, sheetInfo);

                // The code in AV is rebuilt only when the edited row is the group's first row, so
                // edits on later rows of the group never rebuild it.
                if (rowDau == (int)iRow && (iCol == columnTTHopDong || iCol == columnTenHopDong || iCol == columnNgayHieuLuc || iCol == columnNgayKetThuc))
                {
                    TinhMaHopDong(sv, TTinChung, columnNgayHieuLuc, columnMaHopDong, columnSTT,
                                  columnMaTTHopDong, columnMaHopDong3, (int)iRow,
                                  ToKhaiInfo.SheetInfos[1].Tables[0]);
                }
                if (PeriodInfo.KieuKy == "D_D" && (iCol == columnTenHopDong || iCol == columnTTHopDong || iCol == columnMaHopDong3))
                {
                    // The value is always read from the group's first row, so an edit on a later
                    // row still copies the first row's code to sheet 0.
                    string valueMaHD = sv.Cells[rowDau - 1, columnMaHopDong3 - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(valueMaHD))
                    {
                        HTKKCMCCellInfo capNhatChiTieuMaHDongToKhai = ToKhaiInfo.SheetInfos[0].StaticCells.Find((cell) => cell.Path == pathMaHDToKhai);
                        // CellTemplate indices are one-based like the sheet-1 columns, so both are
                        // reduced by 1 before writing.
                        winFpSpread.Sheets[0].Cells[capNhatChiTieuMaHDongToKhai.CellTemplate.RowIndex - 1, capNhatChiTieuMaHDongToKhai.CellTemplate.ColIndex - 1].Text = valueMaHD;
                    }
                }
                int soCotThemMoi = 0;
                if (iCol == columnTenHopDong || iCol == columnKyDauTien || iCol == columnNgayHieuLuc ||
                  iCol == columnNgayKetThuc || iCol == columnNgayKetThucGiaHan || iCol == columnNgayThanhLy)
                {
                    // The returned count is used only as a test for more than zero;
                    // TinhKyThanhToanOnDinh is tried first and TuDongTachNeuVatNam runs only when
                    // it returns 0.
                    soCotThemMoi = TinhKyThanhToanOnDinh(sv, sheetInfo, PeriodInfo, columnKyDauTien,
                                                        (int)iRow, columnMaHopDong, columnTenHopDong,
                                                        columnNgayHieuLuc, columnNgayKetThuc,
                                                        columnNgayKetThucGiaHan, columnNgayThanhLy, columnSTT, columnCoHoacKhongCoChiNhanh,
                                                        ColReset01, ColReset01_1, columnMaSoThue, rowDau);
                    if (soCotThemMoi == 0)
                    {
                        soCotThemMoi = TuDongTachNeuVatNam(sv, sheetInfo, (int)iRow,
                                                        columnMaHopDong, columnTenHopDong,
                                                        columnNgayHieuLuc, columnNgayKetThuc, columnNgayThanhLy, columnSTT,
                                                        columnCoHoacKhongCoChiNhanh, ColReset01, ColReset01_1, columnMaSoThue, columnKyDauTien, rowDau);
                    }

                    // A positive count means the row layout changed, so column B is renumbered and
                    // the groups are rebuilt before any total is computed on stale row numbers.
                    if (soCotThemMoi > 0)
                    {
                        TinhLaiSTT(sv, sheetInfo, columnSTT, columnMaHopDong);
                        dicRecordTheoDoi = LayCacHangCungHopDong(sv, sheetInfo, columnSTT);
                    }
                }
                // The range test relies on column order: AA up to, but not including, AJ.
                if (dicRecordTheoDoi.Count > 0 && (iCol == columnTenHopDong || (iCol >= columnKyDauTien && iCol < columnDoanhThuBinhQuanThang)))
                {
                    // rowDau is reread because renumbering may have moved the group's first row.
                    rowDau = dicRecordTheoDoi[firstSTT][0];
                    if (iCol == columnTenHopDong || iCol == columnKyDauTien || iCol == columnNgayHieuLuc || iCol == columnNgayKetThuc ||
                       iCol == columnNgayKetThucGiaHan || iCol == columnNgayThanhLy)
                        sv.Cells[rowDau - 1, columnGiaTriTruocThueVietNam - 1].Value = 0;
                    sv.Cells[rowDau - 1, columnDoanhThuBinhQuanThang - 1].Value = 0;


                    for (int i = 0; i < dicRecordTheoDoi[firstSTT].Count; i++)
                    {
                        int rowKy = dicRecordTheoDoi[firstSTT][i];
                        // The first row only has keyCol reset, and each later row runs
                        // AutoShowYear before TinhTongGiaTriHD.
                        if (i == 0)
                            sv.Cells[rowKy - 1, keyCol - 1].Value = 0;
                        else
                        {
                            AutoShowYear(sv, rowKy, columnMaHopDong, columnNgayHieuLuc,
                                                             columnNgayKetThuc, columnNgayKetThucGiaHan);
                            // flagProcess is true exactly for the same six columns that zero AI
                            // above.
                            bool flagProcess = (iCol == columnTenHopDong || iCol == columnKyDauTien
                                                || iCol == columnNgayHieuLuc || iCol == columnNgayKetThuc
                                                || iCol == columnNgayKetThucGiaHan || iCol == columnNgayThanhLy)
                                                ? true : false;
                            TinhTongGiaTriHD(sv, rowDau, rowKy, columnMaHopDong, columnNgayHieuLuc,
                                columnNgayKetThuc, columnNgayThanhLy, columnCoHoacKhongCoChiNhanh,
                                columnDoanhThuBinhQuanThang, keyCol, keyColF,
                                columnGiaTriTruocThueVietNam, flagProcess);
                        }
                    }
                }
                // A direct edit to AJ on a row whose code is not MA_HOP_DONG is summed over the
                // edited group's rows.
                if (maHopDong != MA_HOP_DONG && iCol == columnDoanhThuBinhQuanThang)
                    SumTinhTongGiaTriHD(sv, dicRecordTheoDoi[firstSTT], columnDoanhThuBinhQuanThang, columnNgayHieuLuc, columnNgayKetThuc, columnCoHoacKhongCoChiNhanh);

                // This range includes AJ itself, unlike the range at the reset loop, so a direct
                // AJ edit also reaches DoanhThuBinhQuanThangCuaHD.
                if (dicRecordTheoDoi.Count > 0 &&
                   (iCol == columnTenHopDong || (iCol >= columnKyDauTien && iCol <= columnDoanhThuBinhQuanThang)))
                    DoanhThuBinhQuanThangCuaHD(sv, columnDoanhThuBinhQuanThang, columnTongDoanhThu, columnMaHopDong, columnGiaTriTruocThueVietNam, dicRecordTheoDoi[firstSTT]);

                if (iCol == columnTenHopDong || iCol == columnDoanhThuBinhQuanThang || iCol == columnKyDauTien ||
                    iCol == columnNgayHieuLuc || iCol == columnNgayKetThuc || iCol == columnNgayThanhLy ||
                    iCol == columnGiaTriTruocThueVietNam)
                    TongDoanhThuPhatSinhTrongNam(sv, dicRecordTheoDoi, columnNgayKetThucGiaHan, columnDoanhThuBinhQuanThang, columnDoanhThuTinhTheo, columnSTT, -1);

                // Same column set as the step above, plus AL.
                if (iCol == columnTenHopDong || iCol == columnDoanhThuBinhQuanThang || iCol == columnKyDauTien ||
                    iCol == columnNgayHieuLuc || iCol == columnNgayKetThuc || iCol == columnNgayThanhLy ||
                    iCol == columnGiaTriTruocThueVietNam || iCol == columnDoanhThuTinhTheo)
                    CaNhanPhaiNopThue(sv, dicRecordTheoDoi, PeriodInfo, columnMaHopDong, columnTongDoanhThu,
                                      columnDoanhThuTinhTheo, columnSTT, columnChiTieu23,
                                      columnNgayHieuLuc, columnNgayKetThuc, columnCoHoacKhongCoChiNhanh);

                // Covers every column from AA up to, but not including, AQ.
                if (dicRecordTheoDoi.Count > 0 && (iCol == columnTenHopDong || (iCol >= columnKyDauTien && iCol < columnDoanhThuTinhThueTrongKy)))
                    DoanhThuTinhTheTrongKy(sv, dicRecordTheoDoi, columnMaHopDong, columnSTT, columnChiTieu23, columnDoanhThuTinhThueTrongKy,
                      columnDoanhThuBinhQuanThang, columnNgayHieuLuc, columnNgayKetThuc);
                // A direct edit to AQ is summed over the group's rows, mirroring the AJ case
                // above.
                if (maHopDong != MA_HOP_DONG && iCol == columnDoanhThuTinhThueTrongKy)
                    SumDoanhThuTinhTheTrongKy(sv, dicRecordTheoDoi[firstSTT], columnDoanhThuTinhThueTrongKy, columnNgayHieuLuc, columnNgayKetThuc);

                // The sheet-0 totals run after the per-row values above, so they read the
                // recalculated rows; the ct24 total covers edits through AJ.
                if (dicRecordTheoDoi.Count > 0 && (iCol == columnTenHopDong || (iCol >= columnKyDauTien && iCol <= columnDoanhThuBinhQuanThang)))
                    TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sv, PeriodInfo, capNhatChiTieuTongCt24ToKhai, dicRecordTheoDoi,
                                                        columnCoHoacKhongCoChiNhanh, columnDoanhThuBinhQuanThang, columnNgayHieuLuc, columnNgayKetThuc, columnMaHopDong);
                // The ct23 total also covers edits up to and including AQ.
                if (dicRecordTheoDoi.Count > 0 && (iCol == columnTenHopDong || (iCol >= columnKyDauTien && iCol <= columnDoanhThuTinhThueTrongKy)))
                    TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sv, PeriodInfo, capNhatChiTieuTongCt23ToKhai, dicRecordTheoDoi,
                                                    columnCoHoacKhongCoChiNhanh, columnDoanhThuTinhThueTrongKy, columnNgayHieuLuc, columnNgayKetThuc, columnMaHopDong);
                if (iCol == columnTenHopDong)
                {
                    // Another fixed header cell on the last sheet, zero-based row 51 of column E,
                    // read only when a contract name changes.
                    string KyThanhToan1Lan = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                    Check2HopDongKhongDuocLienTiep(sv, sheetInfo, columnSTT, columnMaHopDong, columnTenHopDong, KyThanhToan1Lan, true);
                }

                //Lock/Unlock tren dong hop dong
                if (iCol == columnTenHopDong || iCol == columnKyDauTien || iCol == columnNgayHieuLuc ||
                   iCol == columnNgayKetThuc || iCol == columnNgayThanhLy || iCol == columnGiaTriTruocThueVietNam ||
                   iCol == columnDoanhThuBinhQuanThang || iCol == columnDoanhThuTinhTheo)
                    LockUnLockDongHopDongHoacKy(sv, sheetInfo, columnSTT, columnMaHopDong, columnMaSoThue, columnCoHoacKhongCoChiNhanh,
                                                ColReset01, ColReset01_1, ColReset01_5, ColReset01_6,
                                                ColReset01_2, ColReset01_7, ColReset01_3, columnNgayHieuLuc,
                                                columnNgayKetThuc, ColReset02Key, columnDoanhThuTinhTheo,
                                                columnChiTieu23, ColReset01_4, dicRecordTheoDoi);

                // A false result stops the handler, so the copy to group rows and the row-height
                // update below are skipped.
                if (iCol == columnTenHopDong)
                    if (!CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo))
                        return;

                //Update for all row
                if ((iCol == columnTenHopDong || iCol == columnKyDauTien || iCol == columnNgayHieuLuc ||
                   iCol == columnNgayKetThuc || iCol == columnNgayThanhLy || iCol == columnTTHopDong || iCol == columnMaHopDong3))
                {
                    // The edited row's column B gives the key for the copy; a blank B skips it.
                    string valueHD = sv.Cells[(int)iRow - 1, columnSTT - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(valueHD))
                    {
                        foreach (var record in dicRecordTheoDoi)
                        {
                            // newValueSTT is cut at the first dot, for example "3.2" becomes "3",
                            // and the same value is passed for every group in the map.
                            string newValueSTT = valueHD;
                            // AT, AU and AV are read from the first row of each group,
                            // record.Value[0], and then written to that group's rows.
                            string maTTHopDong = sv.Cells[record.Value[0] - 1, columnMaTTHopDong - 1].Text.Trim();
                            string ttHopDong = sv.Cells[record.Value[0] - 1, columnTTHopDong - 1].Text.Trim();
                            string maHopDong3 = sv.Cells[record.Value[0] - 1, columnMaHopDong3 - 1].Text.Trim();
                            if (newValueSTT.IndexOf(".") >= 0)
                                newValueSTT = newValueSTT.Substring(0, newValueSTT.IndexOf("."));

                            Set1RowHDToAllRowKy(sv, record.Value, columnSTT, columnMaTTHopDong, maTTHopDong, newValueSTT);
                            Set1RowHDToAllRowKy(sv, record.Value, columnSTT, columnTTHopDong, ttHopDong, newValueSTT);
                            Set1RowHDToAllRowKy(sv, record.Value, columnSTT, columnMaHopDong3, maHopDong3, newValueSTT);

                        }
                    }
                }


                //Bo tich cot 23 neu tach dong
                if (soCotThemMoi > 0)
                    CheckChiTieu23BoTichDongHD(sv, dicRecordTheoDoi[firstSTT], columnChiTieu23);

                // Row height is set last, after every text change to the edited row.
                GeneralFunctions.SetRowHeight(sv, (int)iRow);
            }
            catch (Exception ex)
            {
                // Any exception, including a missing lookup key or a null template, ends up here,
                // so earlier writes stay in place and later steps are skipped.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
