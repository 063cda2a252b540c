/*
 * Keeps a multi-sheet declaration spreadsheet consistent. It sets the main sheet's
 * appendix-presence flags and recomputes its derived totals, chooses the VAT-reduction heading for
 * sheet 5 from the period, and reacts to edits on sheet 1 with lookups, validations and
 * recalculation. Sheet 1 rows are grouped by the prefix of their colMaHD text before the first
 * dot, and the first row listed for a group acts as its lead row (sttHopDong). CellChange_1 runs a
 * fixed chain: lookups and normalisation, checks that may return early, optional row changes with
 * renumbering, group totals, totals written to sheet 0, locking, and finally copying lead-row
 * values to the group's other rows. The methods share state through fields such as _ToKhaiInfo,
 * _PeriodInfo, _nhapTuExcel and the dicDM lookup dictionaries. Each non-empty method catches any
 * exception and logs it under the method name, so a failure stops that method midway and leaves
 * cells it already wrote in place.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using System.Globalization;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler
    {
        /// <summary>
        /// Sets the sheet 0 flag for appendix sheet 5, then writes into cell B_2 of sheet 5 a
        /// heading chosen from the period type and its dates or year. It reads the _ToKhaiInfo
        /// field rather than the ToKhaiInfo parameter, and it does not use TTinChung or HeaderInfo.
        /// </summary>
        public void AutoBindData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The flag is 1 when SheetInfos[5] is present and 0 when it is null. Cell-id
                // arrays are indexed with [1] as the row and [0] as the column, as in every Cells
                // access here.
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_5[1], cellCoPhuLuc_01_5[0]].Value = _ToKhaiInfo.SheetInfos[5] == null ? 0 : 1;

                var pathSheetCoPhuLuc = GeneralFunctions.ArrayCellId("B_2");
                // Stays empty unless a branch below assigns it, so an unmatched period type, year
                // or date range clears the heading cell at the end.
                string newText = "";
                if (PeriodInfo.KieuKy == "D_D")
                {
                    // Two windows bound the choice: the first runs from startDate1 to endDate1,
                    // and the second covers dates from endDate2 up to startDate2, where startDate2
                    // is the later bound.
                    var startDate1 = new DateTime(2024, 7, 1);
                    var endDate1 = new DateTime(2024, 12, 31);

                    var startDate2 = new DateTime(2025, 6, 30);
                    var endDate2 = new DateTime(2025, 1, 1);

                    // Fallback when a period string is missing or too short to hold a dd/MM/yyyy
                    // date; the current time is then compared instead.
                    DateTime date1 = System.DateTime.Now;
                    DateTime date2 = System.DateTime.Now;


// Chuyển đổi chuỗi ngày sang kiểu DateTime
                    if(!String.IsNullOrEmpty(PeriodInfo.TuNgay) && PeriodInfo.TuNgay.Length > 8) {
                        // ParseExact throws on text not in dd/MM/yyyy form, which the catch logs,
                        // and the heading cell is then not written.
                        date1 = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }
                    
                    if(!string.IsNullOrEmpty(PeriodInfo.DenNgay) && PeriodInfo.DenNgay.Length > 8) {
                        date2 = DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }
                    
                    // True when the start date lies between startDate1 and startDate2, when the
                    // end date does, or when the range starts on or before startDate1 and ends on
                    // or after startDate2. A heading is only chosen when this holds.
                    bool isAbove31March = (DateTime.Compare(date1, startDate2) <= 0 && DateTime.Compare(startDate1, date1) <= 0) || (DateTime.Compare(date2, startDate2) <= 0 && DateTime.Compare(startDate1, date2) <= 0) || (DateTime.Compare(date1, startDate1) <= 0 && DateTime.Compare(startDate2, date2) <= 0);
                    
                    // Both strings must also be full dates, so a range whose dates fell back to
                    // the current time gets no heading.
                    if(isAbove31March && PeriodInfo.TuNgay.Length > 8 && PeriodInfo.DenNgay.Length > 8)
                    {
                        // The end date lies inside the second window, so the start date decides
                        // between the 174-only heading and the combined heading.
                        if(DateTime.Compare(date2, startDate2) <= 0 && DateTime.Compare(endDate2, date2) <= 0)
                        {
                            // For example, a range wholly inside the second window gets only the
                            // 174 heading, while a range starting before endDate2 gets the
                            // combined heading.
                            if(DateTime.Compare(date1, startDate2) <= 0 && DateTime.Compare(endDate2, date1) <= 0)
                            {
                                newText = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                            }
                            else
                            {
                                newText = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15  VÀ NGHỊ QUYẾT SỐ 174/2024/QH15";
                            }
                        }
                        else
                        {
                            // The end date lies outside the second window. A range starting before
                            // endDate2 and ending after startDate2 spans both windows; a range
                            // starting on or after endDate2 gets only the 174 heading; any other
                            // range gets only the 142 heading.
                            if(DateTime.Compare(date1, endDate2) < 0 && DateTime.Compare(startDate2, date2) < 0)
                            {
                                newText = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15  VÀ NGHỊ QUYẾT SỐ 174/2024/QH15";
                            }
                            else if(DateTime.Compare(date1, endDate2) >= 0) 
                            {
                                newText = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                            }
                            else newText = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                            
                        }
                    }
                    
                }

                // Monthly and quarterly periods choose by the year text alone; any year other than
                // the two listed leaves the heading empty.
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q")
                {
                    if(PeriodInfo.Nam.Equals("2024"))
                    {
                        newText = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2025"))
                    {
                        newText = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                    }
                }
                // Written as Text even when empty, so each successful run replaces the previous
                // heading.
                winFpSpread.Sheets[5].Cells[pathSheetCoPhuLuc[1], pathSheetCoPhuLuc[0]].Text = newText;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region CellEditchange
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Refresh 

        public void Refresh_0(FpSpread winFpSpread, int actionType)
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
        /// Re-runs CheckChonLoaiNopThue with the _ToKhaiInfo and _PeriodInfo fields; actionType is
        /// not read.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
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
                // The flag is reset before the check. Refresh_1 runs the same check but leaves
                // _nhapTuExcel unchanged.
                _nhapTuExcel = false;

                CheckChonLoaiNopThue(winFpSpread, _ToKhaiInfo, _PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Updates the sheet 0 presence flag for appendix sheet 3 and then recomputes
        /// TinhChiTieu25_TK and TinhChiTieu26_TK. Refresh_4 and Refresh_5 do the same for sheets 4
        /// and 5.
        /// </summary>
        public void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;

                // Keep this order: every caller in this code runs TinhChiTieu25_TK before
                // TinhChiTieu26_TK.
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
                // Same flag rule as Refresh_3: 1 when SheetInfos[4] exists, 0 when it is null.
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_4[1], cellCoPhuLuc_01_4[0]].Value = _ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;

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
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_5[1], cellCoPhuLuc_01_5[0]].Value = _ToKhaiInfo.SheetInfos[5] == null ? 0 : 1;

                TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                TinhChiTieu26_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region CellEditchange
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }

        public void CellEditchange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }


        #endregion

        #region CellChange


        /// <summary>
        /// Recomputes the two main-sheet results only when the changed row is the row of cell
        /// U_211; edits on other rows of sheet 0 do nothing here.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var arr = GeneralFunctions.ArrayCellId("U_211");
                // iRow is 1-based, while arr[1] is the 0-based row index used with Cells, hence
                // the +1.
                if(iRow == arr[1] + 1)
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

        /// <summary>
        /// Handles an edit at 1-based (iRow, iCol) on sheet 1 and returns at once when
        /// SheetInfos[1] is null. Each later step runs only for the columns named in its condition.
        /// Several checks return early, which skips every step after them, including the row-height
        /// update.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var sheet1 = winFpSpread.Sheets[1];
                var sheetInfo = ToKhaiInfo.SheetInfos[1];
                if (sheetInfo == null)
                    return;

                // Lấy index cột
                int colMaHD = HTKKFile.ColumnLettersToIndex("B");
                int colTenHD = HTKKFile.ColumnLettersToIndex("D");
                int colSoHD = HTKKFile.ColumnLettersToIndex("E");
                int colNgayHD = HTKKFile.ColumnLettersToIndex("F");
                int colTTien = HTKKFile.ColumnLettersToIndex("G");
                int colMucDich = HTKKFile.ColumnLettersToIndex("J");
                int colMDichKhac = HTKKFile.ColumnLettersToIndex("K");
                int colTThai = HTKKFile.ColumnLettersToIndex("L");
                int colNDKinhTe = HTKKFile.ColumnLettersToIndex("M");
                int colTTinHD = HTKKFile.ColumnLettersToIndex("N");
                int colCQThue = HTKKFile.ColumnLettersToIndex("O");
                int colMaCQT = HTKKFile.ColumnLettersToIndex("P");
                int colGiaTri = HTKKFile.ColumnLettersToIndex("S");
                int colTSGTGT = HTKKFile.ColumnLettersToIndex("T");
                int colGTGT = HTKKFile.ColumnLettersToIndex("U");
                int colThueNamTruoc = HTKKFile.ColumnLettersToIndex("V");
                int colTTThue = HTKKFile.ColumnLettersToIndex("W");
                int colTNchuyen = HTKKFile.ColumnLettersToIndex("AA");
                int colGTCT = HTKKFile.ColumnLettersToIndex("AB");
                int colGiam = HTKKFile.ColumnLettersToIndex("AC");
                int colTTinPhat = HTKKFile.ColumnLettersToIndex("AD");
                int colConPhaiNop = HTKKFile.ColumnLettersToIndex("AE");
                int colKyThang = HTKKFile.ColumnLettersToIndex("AI");
                int colKyQuy = HTKKFile.ColumnLettersToIndex("AJ");
                int colSoKy = HTKKFile.ColumnLettersToIndex("AK");
                int colSTT = HTKKFile.ColumnLettersToIndex("AL");
                int colCongHD = HTKKFile.ColumnLettersToIndex("AM");
                int colTinhThe = HTKKFile.ColumnLettersToIndex("AQ");
                int colTungBD = HTKKFile.ColumnLettersToIndex("AU");
                int colTungCD = HTKKFile.ColumnLettersToIndex("AT");
                int colDenNgayKT = HTKKFile.ColumnLettersToIndex("AV");
                int colNam = HTKKFile.ColumnLettersToIndex("AF");
                int colIsLast = HTKKFile.ColumnLettersToIndex("AH");
                int colMaNhom = HTKKFile.ColumnLettersToIndex("AG");

                var pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                var pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                var pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";

                // Texts read from fixed rows of column E on the last sheet. They are only passed
                // on to helpers below: mst to SetNodeBackGroundPink, and nam, ndl and ndm through
                // ndo to the selection and date checks.
                string mst = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string nam = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndl = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndm = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndn = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ndo = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // Column groups used by TinhKyThanhToanOnDinh, TuDongTachNeuVatNam and
                // LockUnLockDongHopDongHoacKy. colKyThang appears in both ndp and nds, and
                // colKyQuy in both ndr and ndx.
                var ndp = new List<int>();
                ndp.Add(colTTien);
                ndp.Add(colMucDich);
                ndp.Add(colMDichKhac);
                ndp.Add(colTThai);
                ndp.Add(colNDKinhTe);
                ndp.Add(colTTinHD);
                ndp.Add(colCQThue);
                ndp.Add(colGiaTri);
                ndp.Add(colTSGTGT);
                ndp.Add(colThueNamTruoc);
                ndp.Add(colKyThang);

                var ndq = new List<int>();
                ndq.Add(colTTThue);
                ndq.Add(colTungBD);
                ndq.Add(colDenNgayKT);


                var ndr = new List<int>();
                ndr.Add(colKyQuy);

                var nds = new List<int>();
                nds.Add(colKyThang);
                nds.Add(colCongHD);
                nds.Add(colTinhThe);

                var ndt = new List<int>();
                ndt.Add(colTTinPhat);

                var ndu = new List<int>();
                ndu.Add(colTNchuyen);

                var ndv = new List<int>();
                ndv.Add(colGTCT);
                ndv.Add(colGiam);
                ndv.Add(colConPhaiNop);
                
                var ndw = new List<int>();
                ndw.Add(colNgayHD);

                var ndx = new List<int>();
                ndx.Add(colKyQuy);

                // Main-sheet static cells found by the ct24 and ct23 paths. ndz feeds
                // TongDoanhThuPhatSinhTrongKyCuaToKhai and ndy feeds TongDoanhThuTinhThueCuaToKhai
                // near the end.
                var ndy = ToKhaiInfo.SheetInfos[0].StaticCells.Find(u => u.Path == pathCt24ToKhai);
                var ndz = ToKhaiInfo.SheetInfos[0].StaticCells.Find(u => u.Path == pathCt23ToKhai);

                
                string[] neb;

                if (iCol == colCQThue)
                {
                    // Looks up the displayed text. The dictionary indexer throws for unknown text,
                    // and the catch then ends the handler. A two-element result puts element 0
                    // into colMaCQT and element 1 back into the edited cell.
                    neb = dicDMMucDich[sheet1.Cells[(int)iRow - 1, colCQThue - 1].Text.Trim()];
                    if (neb.Length == 2)
                    {
                        sheet1.Cells[(int)iRow - 1, colMaCQT - 1].Text = neb[0];
                        sheet1.Cells[(int)iRow - 1, colCQThue - 1].Text = neb[1];
                    }
                }

                if (iCol == colTungBD)
                {
                    // TryGetValue is used here, so unknown text just clears colTungCD instead of
                    // throwing. A two-element result writes element 0 to colTungCD and element 1
                    // back to colTungBD.
                    if (!dicDMTTHopDong.TryGetValue(sheet1.Cells[(int)iRow - 1, colTungBD - 1].Text.Trim(), out neb))
                        sheet1.Cells[(int)iRow - 1, colTungCD - 1].Text = "";
                    else if (neb.Length == 2)
                    {
                        sheet1.Cells[(int)iRow - 1, colTungCD - 1].Text = neb[0];
                        sheet1.Cells[(int)iRow - 1, colTungBD - 1].Text = neb[1];
                    }
                }

                if (iCol == colThueNamTruoc)
                {
                    var tenDonVi = sheet1.Cells[(int)iRow - 1, colThueNamTruoc - 1].Text.Trim();
                    // Reverse lookup: takes the first entry whose value equals the typed name,
                    // then writes its key into colGTGT and its value back into the edited cell.
                    var nec = dicDMPhuongXaTheoCQTTmp.FirstOrDefault(u => u.Value == tenDonVi);
                    sheet1.Cells[(int)iRow - 1, colGTGT - 1].Text = nec.Key;
                    sheet1.Cells[(int)iRow - 1, colThueNamTruoc - 1].Text = nec.Value;
                }

                // Set when a contract is selected in colNgayHD; otherwise it is later filled from
                // colSoHD of the edited row.
                string ned1 = "";

                // Selecting a contract by name writes its key to colSoHD, then runs the pay-once
                // handling, renumbering and two selection checks. If either check fails, the
                // handler stops before any totals are recalculated.
                if (iCol == colNgayHD)
                {
                    var valueTenHD = sheet1.Cells[(int)iRow - 1, colNgayHD - 1].Text.Trim();
                    if (!String.IsNullOrEmpty(valueTenHD))
                    {
                        var nef = dicDMHopDongTmp.FirstOrDefault(u => u.Value == valueTenHD);
                        ned1 = nef.Key;
                        if (!String.IsNullOrEmpty(ned1))
                        {
                            sheet1.Cells[(int)iRow - 1, colSoHD - 1].Text = ned1;
                            CheckNeuTichChonHDKyThanhToan1Lan(sheet1, sheetInfo, PeriodInfo, ned1, (int)iRow, colGTCT, colGiam, colTTinPhat, colNam);
                            TinhLaiSTT(sheet1, sheetInfo, colMaHD, colSoHD);
                            if (!CheckChonHopDongTrungKy(sheet1, sheetInfo, colMaHD, colSoHD, colNgayHD, nam, true))
                                    return;
                                    
                            if (!CheckChonHopDongDauTien(sheet1, sheetInfo, colMaHD, colSoHD, colNgayHD, ndl, true))
                            {
                                return;
                            }
                        }
                    }
                }

                if(String.IsNullOrEmpty(ned1))
                    ned1 = sheet1.Cells[(int)iRow - 1, colSoHD - 1].Text.Trim();

                // Rows are grouped by the colMaHD text before the first dot, so "3.2" and "3" both
                // fall in group "3". Split always yields at least one element, so nek[0] exists
                // even without a dot.
                var nej = sheet1.Cells[(int)iRow - 1, colMaHD - 1].Text.Trim();

                var nek = nej.Split('.');

                // nel maps each group prefix to its 1-based row numbers; a row whose prefix is not
                // among them stops processing here.
                var nel = LayCacHangCungHopDong(sheet1, sheetInfo, colMaHD);
                if (!nel.ContainsKey(nek[0]))
                    return;

                // The first listed row of the group is its lead row; later steps act on it or
                // compare it with iRow.
                int sttHopDong = nel[nek[0]][0];

                if (iCol == colNgayHD)
                {
                    // For a D_D period with more than one group, the lead row's colNgayHD cell is
                    // marked using the mst text and the handler stops; otherwise any such mark is
                    // removed.
                    if (PeriodInfo.KieuKy == "D_D" && nel.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet1, sttHopDong - 1, colNgayHD - 1, mst, 0);
                        return;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet1, sttHopDong - 1, colNgayHD - 1, false);
                }

                // Edits to colGTCT or colGiam go through the date-range check first, and a failure
                // stops the handler before any totals change.
                if (iCol == colGTCT || iCol == colGiam)
                    if (!CheckDenNgayNhoHonTuNgay(sheet1, sttHopDong, (int)iRow, colGTCT, colGiam, ndm, ndn, ndo, true, colNam))
                        return;

                // Kiểm tra hợp đồng con cá nhân phải nộp thuế
                if (ned1 != MA_HOP_DONG && (iCol == colGTCT || iCol == colGiam))
                    CheckDongConCaNhanPhaiNopThue(sheet1, colMaHD, (int)iRow, colNam, colGTCT, colGiam, sheetInfo);

                // The group code is recomputed only when the edit is on the lead row itself.
                if (sttHopDong == (int)iRow && (iCol == colTungBD || iCol == colNgayHD || iCol == colGTCT || iCol == colGiam))
                {
                    TinhMaHopDong(sheet1, TTinChung, colGTCT, colSoHD, colMaHD, colTungCD, colDenNgayKT, (int)iRow, ToKhaiInfo.SheetInfos[1].Tables[0]);
                }

                // For D_D periods, a non-empty colDenNgayKT on the lead row is copied into the
                // main-sheet cell bound to the maHDong path; CellTemplate indexes are 1-based,
                // hence the minus one.
                if (PeriodInfo.KieuKy == "D_D" && (iCol == colNgayHD || iCol == colTungBD || iCol == colDenNgayKT))
                {
                    var ncc = sheet1.Cells[sttHopDong - 1, colDenNgayKT - 1].Text.Trim();
                    if (!String.IsNullOrEmpty(ncc))
                    {
                        var nep = ToKhaiInfo.SheetInfos[0].StaticCells.Find(u => u.Path == pathMaHDToKhai);
                        winFpSpread.Sheets[0].Cells[nep.CellTemplate.RowIndex - 1, nep.CellTemplate.ColIndex - 1].Text = ncc;
                    }
                }

                // neq takes the result of TinhKyThanhToanOnDinh, or of TuDongTachNeuVatNam when
                // that is 0. A positive result renumbers the rows and rebuilds nel, so later steps
                // see the current row numbers.
                int neq = 0;
                if (iCol == colNgayHD || iCol == colTNchuyen || iCol == colGTCT || iCol == colGiam || iCol == colTTinPhat || iCol == colConPhaiNop)
                {
                    neq = TinhKyThanhToanOnDinh(sheet1, sheetInfo, PeriodInfo, colTNchuyen, (int)iRow, colSoHD, colNgayHD, colGTCT, colGiam, colTTinPhat, colConPhaiNop, colMaHD, colNam, ndp, ndq, colTenHD, sttHopDong);
                    if (neq == 0)
                    {
                        neq = TuDongTachNeuVatNam(sheet1, sheetInfo, (int)iRow, colSoHD, colNgayHD, colGTCT, colGiam, colConPhaiNop, colMaHD, colNam, ndp, ndq, colTenHD, colTNchuyen, sttHopDong);
                    }
                    if (neq > 0)
                    {
                        TinhLaiSTT(sheet1, sheetInfo, colMaHD, colSoHD);
                        nel = LayCacHangCungHopDong(sheet1, sheetInfo, colMaHD);
                    }
                }

                // Runs for colNgayHD or for any column from colTNchuyen up to but not including
                // colKyQuy, judged by column index. sttHopDong is read again because nel may have
                // been rebuilt.
                if (nel.Count > 0 && (iCol == colNgayHD || (iCol >= colTNchuyen && iCol < colKyQuy)))
                {
                    sttHopDong = nel[nek[0]][0];

                    // colKyThang on the lead row is reset only for the six listed columns, but
                    // colKyQuy is reset on every pass; TinhTongGiaTriHD in the loop then fills
                    // them again.
                    if (iCol == colNgayHD || iCol == colTNchuyen || iCol == colGTCT || iCol == colGiam || iCol == colTTinPhat || iCol == colConPhaiNop)
                        sheet1.Cells[sttHopDong - 1, colKyThang - 1].Value = 0;
                    sheet1.Cells[sttHopDong - 1, colKyQuy - 1].Value = 0;

                    // Index 0 is the lead row, whose colIsLast is cleared. Each later row runs
                    // AutoShowYear and TinhTongGiaTriHD, with nen true only for the six listed
                    // columns.
                    for (int i = 0; i < nel[nek[0]].Count; i++)
                    {
                        int j = nel[nek[0]][i];

                        if (i == 0)
                            sheet1.Cells[j - 1, colIsLast - 1].Value = 0;
                        else
                        {
                            AutoShowYear(sheet1, j, colSoHD, colGTCT, colGiam, colTTinPhat);

                            bool nen = (iCol == colNgayHD || iCol == colTNchuyen || iCol == colGTCT || iCol == colGiam || iCol == colTTinPhat || iCol == colConPhaiNop) ? true : false;

                            TinhTongGiaTriHD(sheet1, sttHopDong, j, colSoHD, colGTCT, colGiam, colConPhaiNop, colNam, colKyQuy, colIsLast, colMaNhom, colKyThang, nen);
                        }
                    }
                }

                // A direct colKyQuy edit, when ned1 is not MA_HOP_DONG, sums the group's rows
                // through SumTinhTongGiaTriHD.
                if (ned1 != MA_HOP_DONG && iCol == colKyQuy)
                    SumTinhTongGiaTriHD(sheet1, nel[nek[0]], colKyQuy, colGTCT, colGiam, colNam);

                // The following steps run in a fixed order: DoanhThuBinhQuanThangCuaHD,
                // TongDoanhThuPhatSinhTrongNam, CaNhanPhaiNopThue, DoanhThuTinhTheTrongKy, then
                // the two sheet 0 totals. Their range tests compare column indexes, so moving
                // columns changes which edits trigger them.
                if (nel.Count > 0 && (iCol == colNgayHD || (iCol >= colTNchuyen && iCol <= colKyQuy)))
                    DoanhThuBinhQuanThangCuaHD(sheet1, colKyQuy, colSoKy, colSoHD, colKyThang, nel[nek[0]]);

                if (iCol == colNgayHD || iCol == colKyQuy || iCol == colTNchuyen || iCol == colGTCT || iCol == colGiam || iCol == colConPhaiNop || iCol == colKyThang)
                    TongDoanhThuPhatSinhTrongNam(sheet1, nel, colTTinPhat, colKyQuy, colSTT, colMaHD, -1);

                if (iCol == colNgayHD || iCol == colKyQuy || iCol == colTNchuyen || iCol == colGTCT || iCol == colGiam || iCol == colConPhaiNop || iCol == colKyThang || iCol == colSTT)
                    CaNhanPhaiNopThue(sheet1, nel, PeriodInfo, colSoHD, colSoKy, colSTT, colMaHD, colCongHD, colGTCT, colGiam, colNam);

                if (nel.Count > 0 && (iCol == colNgayHD || (iCol >= colTNchuyen && iCol < colTinhThe)))
                    DoanhThuTinhTheTrongKy(sheet1, nel, colSoHD, colMaHD, colCongHD, colTinhThe, colKyQuy, colGTCT, colGiam);

                if (ned1 != MA_HOP_DONG && iCol == colTinhThe)
                    SumDoanhThuTinhTheTrongKy(sheet1, nel[nek[0]], colTinhThe, colGTCT, colGiam);

                // Writes to sheet 0 through ndz. Unlike the loop block above, this range includes
                // colKyQuy.
                if (nel.Count > 0 && (iCol == colNgayHD || (iCol >= colTNchuyen && iCol <= colKyQuy)))
                    TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sheet1, PeriodInfo, ndz, nel, colNam, colKyQuy, colGTCT, colGiam, colSoHD);

                if (nel.Count > 0 && (iCol == colNgayHD || (iCol >= colTNchuyen && iCol <= colTinhThe)))
                    TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sheet1, PeriodInfo, ndy, nel, colNam, colTinhThe, colGTCT, colGiam, colSoHD);

                // Check 2 hợp đồng ko đc liên tiếp
                if (iCol == colNgayHD)
                {
                    // Another fixed-cell text from the last sheet, passed to the
                    // consecutive-contract check. Its result is not used, so the handler continues
                    // either way.
                    var ner = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                    Check2HopDongKhongDuocLienTiep(sheet1, sheetInfo, colMaHD, colSoHD, colNgayHD, ner, true);
                }

                // Locking uses the column groups built above together with nel, which may have
                // been rebuilt.
                if (iCol == colNgayHD || iCol == colTNchuyen || iCol == colGTCT || iCol == colGiam || iCol == colConPhaiNop || iCol == colKyThang || iCol == colKyQuy || iCol == colSTT)
                    LockUnLockDongHopDongHoacKy(sheet1, sheetInfo, colMaHD, colSoHD, colTenHD, colNam, ndp, ndq,
                         ndu, ndv, ndr, ndw, nds,
                            colGTCT, colGiam, ndx, colSTT, colCongHD,
                            ndt,
                            nel);

                // A failed CheckChonLoaiNopThue stops the handler, skipping the copy below and the
                // row-height update.
                if (iCol == colNgayHD)
                    if (!CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo))
                        return;

                // Copies colTungCD, colTungBD and colDenNgayKT from each group's lead row to that
                // group's rows. neu is the edited row's prefix: it is cut at the first dot once
                // and then reused for every group.
                if (iCol == colNgayHD || iCol == colTNchuyen || iCol == colGTCT || iCol == colGiam || iCol == colConPhaiNop || iCol == colTungBD || iCol == colDenNgayKT)
                {
                    var neu = sheet1.Cells[(int)iRow - 1, colMaHD - 1].Text.Trim();
                    if (!String.IsNullOrEmpty(neu))
                    {
                        foreach (var item in nel)
                        {
                            var nev = sheet1.Cells[item.Value[0] - 1, colTungCD - 1].Text.Trim();
                            var @new = sheet1.Cells[item.Value[0] - 1, colTungBD - 1].Text.Trim();
                            var ney = sheet1.Cells[item.Value[0] - 1, colDenNgayKT - 1].Text.Trim();
                            if (neu.IndexOf(".") >= 0)
                                neu = neu.Substring(0, neu.IndexOf("."));

                            Set1RowHDToAllRowKy(sheet1, item.Value, colMaHD, colTungCD, nev, neu);
                            Set1RowHDToAllRowKy(sheet1, item.Value, colMaHD, colTungBD, @new, neu);
                            Set1RowHDToAllRowKy(sheet1, item.Value, colMaHD, colDenNgayKT, ney, neu);
                        }

                    }
                }

                // Runs only when neq was positive, and only for the edited row's group.
                if(neq > 0)
                    CheckChiTieu23BoTichDongHD(sheet1, nel[nek[0]], colCongHD);

                // Adjusts the edited row's height last, after all cell texts are final.
                GeneralFunctions.SetRowHeight(sheet1, (int)iRow);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
