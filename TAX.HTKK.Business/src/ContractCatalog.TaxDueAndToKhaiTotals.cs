/*
 * Fills, checks and totals contract rows on a FarPoint appendix sheet, and copies period totals
 * into the declaration sheet. Row and column arguments are 1-based and every cell access subtracts
 * one, so an index written without the -1 reads the next row. A contract group is a list of row
 * numbers whose first entry is the group's parent row. The per-row methods set the liable-to-pay
 * flag, the taxable revenue and the 5% tax amounts. The two declaration methods then sum appendix
 * rows, filtered by the period type in HTKKPeriodInfo, into cells ct23 and ct24. Most methods
 * catch any exception, log it through HTKKFile.Log with the method name, and keep the cells they
 * have already written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    public partial class ContractCatalog
    {
        #region Generate TT40 Qhen Or Cskh HD

        /// <summary>
        /// ct27 tt40n cskh
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="hopDong"></param>
        /// <param name="colMaHD"></param>
        /// <param name="colSTT"></param>
        /// <param name="colCaNhanThuocDienPhaiNopThue"></param>
        /// <param name="colTongDoanhThuPhatSinhTrongNamTungCN"></param>
        /// <param name="colTemVatNam"></param>
        /// <param name="colTuNgay"></param>
        /// <param name="colDenNgay"></param>
        public void CaNhanPhaiNopThueNeuTichHD(SheetView sView, List<int> hopDong, int colMaHD, int colSTT, int colCaNhanThuocDienPhaiNopThue, int colTongDoanhThuPhatSinhTrongNamTungCN, int colTemVatNam, int colTuNgay, int colDenNgay)
        {
            // Sets the liable-to-pay flag on each child row of one contract group. When the
            // parent's flag is set, every child with a non-empty code other than MA_HOP_DONG is
            // set too. Otherwise a child is set by its own revenue, or cleared unless the two rows
            // after it pass the pair check below.
            try
            {
                // hopDong[0] is taken as the parent row, so an empty list throws here and the
                // exception is only logged.
                int rowCha = hopDong[0];
                // The parent flag is read once, before the loop, so flags written on children
                // never feed back into it.
                Boolean currentCheck = Convert.ToBoolean(sView.Cells[rowCha - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);
                int index = 0;
                // Starting at 1 skips the parent row itself.
                for (int i = 1; i < hopDong.Count; i++)
                {
                    int rowCurrent = hopDong[i];
                    String maHDCurrent = sView.Cells[rowCurrent - 1, colMaHD - 1].Text.Trim();
                    // Rows with no contract code are left untouched.
                    if (String.IsNullOrEmpty(maHDCurrent))
                        continue;
                    String stt = sView.Cells[rowCurrent - 1, colSTT - 1].Text.Trim();
                    string[] subParent = stt.Split('.');
                    string[] subCurrent;
                    string[] subNext;
                    string vatCurrent;
                    string vatNext;
                    double tongDoanhThuCurrent;
                    double tongDoanhThuNext;
                    String tuNgayCurrent;
                    String denNgayCurrent;
                    // Rows whose code equals MA_HOP_DONG keep whatever flag they already have.
                    if (maHDCurrent != MA_HOP_DONG)
                    {
                        // The revenue is converted before the parent flag is tested, so a
                        // non-numeric value throws even when the parent flag alone would decide
                        // the row.
                        tongDoanhThuCurrent = Convert.ToDouble(sView.Cells[rowCurrent - 1, colTongDoanhThuPhatSinhTrongNamTungCN - 1].Value);
                        if (currentCheck)
                        {
                            sView.Cells[rowCurrent - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = currentCheck;
                        }
                        else
                        {
                            // The test is strictly above 100,000,000, so a revenue of exactly
                            // 100,000,000 falls through to the pair check and is cleared unless
                            // that check holds.
                            if (tongDoanhThuCurrent > 100000000)
                                sView.Cells[rowCurrent - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                            else
                            {
                                // Cells[rowCurrent, ...] and Cells[rowCurrent + 1, ...] have no
                                // -1, so they read the two rows after the current one. This makes
                                // vatCurrent and vatNext those rows' VAT-year flags, not the
                                // current row's.
                                subCurrent = sView.Cells[rowCurrent - 1, colSTT - 1].Text.Trim().Split('.');
                                subNext = sView.Cells[rowCurrent, colSTT - 1].Text.Trim().Split('.');
                                string[] subNextNext = sView.Cells[rowCurrent + 1, colSTT - 1].Text.Trim().Split('.');
                                vatCurrent = sView.Cells[rowCurrent, colTemVatNam - 1].Text.Trim();
                                vatNext = sView.Cells[rowCurrent + 1, colTemVatNam - 1].Text.Trim();
                                tuNgayCurrent = sView.Cells[rowCurrent - 1, colTuNgay - 1].Text.Trim();
                                denNgayCurrent = sView.Cells[rowCurrent - 1, colDenNgay - 1].Text.Trim();
                                // The pair check holds when three things are true. The current
                                // row's from- and to-dates fall in different years (part 2 of
                                // splitDay, the part the totals compare with PeriodInfo.Nam). Both
                                // following rows carry "1". All three rows share the first STT
                                // segment, e.g. "2", "2.1" and "2.2".
                                if (splitDay(tuNgayCurrent)[2] != splitDay(denNgayCurrent)[2] && vatCurrent == "1" && vatNext == "1" && subCurrent[0] == subNext[0] && subCurrent[0] == subNextNext[0])
                                {
                                    tongDoanhThuNext = Convert.ToDouble(sView.Cells[rowCurrent, colTongDoanhThuPhatSinhTrongNamTungCN - 1].Value);
                                    double tongDoanhThuNextNext = Convert.ToDouble(sView.Cells[rowCurrent + 1, colTongDoanhThuPhatSinhTrongNamTungCN - 1].Value);
                                    // Only when both following rows exceed the threshold is the
                                    // column passed to GeneralFunctions.LockUnLockCol. In that
                                    // branch the current row's flag is not written here.
                                    if (tongDoanhThuNext > 100000000 && tongDoanhThuNextNext > 100000000)
                                        GeneralFunctions.LockUnLockCol(sView, rowCurrent, colCaNhanThuocDienPhaiNopThue, true, false);
                                    else
                                        sView.Cells[rowCurrent - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = false;
                                }
                                else
                                    sView.Cells[rowCurrent - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = false;
                            }
                        }
                    }
                    index++;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, and children processed before it keep their new
                // flags.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// ct30,31 tt40n cskh
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="cacHopDong"></param>
        /// <param name="colMaHD"></param>
        /// <param name="colSTT"></param>
        /// <param name="colCaNhanThuocDienPhaiNopThue"></param>
        /// <param name="colDoanhThuTinhThueTrongKy"></param>
        /// <param name="colTongGiaTriHopDong"></param>
        /// <param name="colTuNgay"></param>
        /// <param name="colDenNgay"></param>
        public void DoanhThuTinhTheTrongKy(SheetView sView, Dictionary<string, List<int>> cacHopDong, int colMaHD, int colSTT, int colCaNhanThuocDienPhaiNopThue, int colDoanhThuTinhThueTrongKy, int colTongGiaTriHopDong, int colTuNgay, int colDenNgay)
        {
            // Writes taxable revenue for every contract group. Each checked child gets its total
            // contract value, and every other child that has both dates gets 0. The parent gets
            // the sum of the checked children whose dates stay within one calendar year.
            try
            {
                foreach (var pair in cacHopDong)
                {
                    int rowCha = pair.Value[0];
                    // The parent is zeroed first, so if an exception stops the loop the parent
                    // stays at 0 rather than an older total.
                    sView.Cells[rowCha - 1, colDoanhThuTinhThueTrongKy - 1].Value = 0;
                    double tong = 0;
                    for (int i = 1; i < pair.Value.Count; i++)
                    {
                        int rowCurrent = pair.Value[i];
                        String currentMaHopDong = sView.Cells[rowCurrent - 1, colMaHD - 1].Text.Trim();
                        if (String.IsNullOrEmpty(currentMaHopDong))
                            continue;
                        // Flag and contract value are converted before the date check, so a bad
                        // value throws even for a row that is then skipped.
                        Boolean currentCheck = Convert.ToBoolean(sView.Cells[rowCurrent - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);
                        double tongGiaTri = Convert.ToDouble(sView.Cells[rowCurrent - 1, colTongGiaTriHopDong - 1].Value);
                        String tuNgayCurrent = sView.Cells[rowCurrent - 1, colTuNgay - 1].Text.Trim();
                        String denNgayCurrent = sView.Cells[rowCurrent - 1, colDenNgay - 1].Text.Trim();
                        // Rows missing either date are skipped before anything is written, so they
                        // keep their previous taxable revenue and add nothing to the total.
                        if (String.IsNullOrEmpty(tuNgayCurrent) || String.IsNullOrEmpty(denNgayCurrent))
                        {
                            continue;
                        }
                        // Unchecked rows and MA_HOP_DONG rows are set to 0 and add nothing.
                        if (currentMaHopDong != MA_HOP_DONG && currentCheck)
                        {
                            sView.Cells[rowCurrent - 1, colDoanhThuTinhThueTrongKy - 1].Value = tongGiaTri;
                            // A row spanning two years still shows its value but is left out of
                            // the parent's total. For example, checked children of 50,000,000
                            // within one year and 80,000,000 across two years give the parent
                            // 50,000,000.
                            if (splitDay(tuNgayCurrent)[2] == splitDay(denNgayCurrent)[2])
                                tong += tongGiaTri;
                        }
                        else sView.Cells[rowCurrent - 1, colDoanhThuTinhThueTrongKy - 1].Value = 0;
                    }
                    // A group with only a parent row, or with no qualifying child, gets 0.
                    sView.Cells[rowCha - 1, colDoanhThuTinhThueTrongKy - 1].Value = tong;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// ct30,31 tt40n cskh
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="hopDong"></param>
        /// <param name="colDoanhThuTinhThueTrongKy"></param>
        /// <param name="colTuNgay"></param>
        /// <param name="colDenNgay"></param>
        public void SumDoanhThuTinhTheTrongKy(SheetView sView, List<int> hopDong, int colDoanhThuTinhThueTrongKy, int colTuNgay, int colDenNgay)
        {
            // Recomputes one group's parent total from the taxable revenue already in the child
            // rows, ignoring codes and flags. There is no exception handler here, so a failed
            // conversion, or an empty list at hopDong[0], reaches the caller.
            double tong = 0;
            for (int i = 1; i < hopDong.Count; i++)
            {
                int rowCurrent = hopDong[i];
                String tuNgayCurrent = sView.Cells[rowCurrent - 1, colTuNgay - 1].Text.Trim();
                String denNgayCurrent = sView.Cells[rowCurrent - 1, colDenNgay - 1].Text.Trim();
                if (String.IsNullOrEmpty(tuNgayCurrent) || String.IsNullOrEmpty(denNgayCurrent))
                {
                    continue;
                }
                // The same one-year rule as DoanhThuTinhTheTrongKy applies, so children whose
                // dates span two years are excluded.
                if (splitDay(tuNgayCurrent)[2] == splitDay(denNgayCurrent)[2])
                    tong += Convert.ToDouble(sView.Cells[rowCurrent - 1, colDoanhThuTinhThueTrongKy - 1].Value);
            }
            // The total is written even when no child qualifies, which gives 0.
            sView.Cells[hopDong[0] - 1, colDoanhThuTinhThueTrongKy - 1].Value = tong;
        }

        /// <summary>
        /// ct34 tt40n cskh
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="row"></param>
        /// <param name="colDoanhThuTinhThueTrongKy"></param>
        /// <param name="colSoThueGTGTPhaiNop"></param>
        /// <param name="colSTT"></param>
        public void SoThueGTGTPhaiNop(SheetView sView, int row, int colDoanhThuTinhThueTrongKy, int colSoThueGTGTPhaiNop, int colSTT)
        {
            try
            {
                // The tax is 5% of the row's taxable revenue, rounded to a whole number by
                // Math.Round's default to-even rule. For example, 30,000,000 gives 1,500,000, and
                // 1,000,010 gives 50,000.5, which rounds to 50,000.
                double doanhThuTinhThueTrongKy = Convert.ToDouble(sView.Cells[row - 1, colDoanhThuTinhThueTrongKy - 1].Value);
                sView.Cells[row - 1, colSoThueGTGTPhaiNop - 1].Value = Math.Round(doanhThuTinhThueTrongKy * 5 / 100, 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// ct35 tt40n cskh
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="row"></param>
        /// <param name="colDoanhThuTinhThueTrongKy"></param>
        /// <param name="colSoThueTNCNPhaiNop"></param>
        /// <param name="colSTT"></param>
        public void SoThueTNCNPhaiNop(SheetView sView, int row, int colDoanhThuTinhThueTrongKy, int colSoThueTNCNPhaiNop, int colSTT)
        {
            try
            {
                // Uses the same 5% rate and rounding as SoThueGTGTPhaiNop, so both columns hold
                // equal amounts for the same taxable revenue.
                double doanhThuTinhThueTrongKy = Convert.ToDouble(sView.Cells[row - 1, colDoanhThuTinhThueTrongKy - 1].Value);
                sView.Cells[row - 1, colSoThueTNCNPhaiNop - 1].Value = Math.Round(doanhThuTinhThueTrongKy * 5 / 100, 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// tinh ma hop dong 2
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="TTinChung"></param>
        /// <param name="colTuNgay"></param>
        /// <param name="colMaHD1"></param>
        /// <param name="colSTT"></param>
        /// <param name="colMaTrangThaiHD"></param>
        /// <param name="colMaHopDong2"></param>
        /// <param name="row"></param>
        /// <param name="table"></param>
        public void TinhMaHopDong(SheetView sView, HTKKCMCTTinChungInfo TTinChung, int colTuNgay, int colMaHD1, int colSTT, int colMaTrangThaiHD, int colMaHopDong2, int row, HTKKCMCTableInfo table)
        {
            // Builds the second contract code for one row. It runs only when the row's status is
            // filled and equals MA_HOP_DONG_KHAI_LAN_DAU and the from-date is filled. Otherwise
            // the target cell is left as it is.
            try 
            {
                // Only the first STT segment is used: "3.1" gives "3", padded below to "03", while
                // "12" stays "12".
                string[] stt = sView.Cells[row - 1, colSTT - 1].Text.Split('.');
                string maTrangThaiHD = sView.Cells[row - 1, colMaTrangThaiHD - 1].Text.Trim();
                if (String.IsNullOrEmpty(maTrangThaiHD))
                    return;
                // Slashes are removed from the from-date so it sits inside the code as one
                // underscore-separated part.
                string tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Replace("/", "");
                if (String.IsNullOrEmpty(tuNgay))
                    return;
                if (maTrangThaiHD != MA_HOP_DONG_KHAI_LAN_DAU)
                    return;
                // A 10-character tax code is padded with "000_" to match the longer form. Other
                // lengths are used as they are, followed by "_" before the date.
                string ma = TTinChung.maCQTNoiNop + "_" + (TTinChung.mst.Length == 10 ? TTinChung.mst + "000_" : TTinChung.mst + "_") + tuNgay + "_" + (stt[0].Length == 1 ? "0" + stt[0] : stt[0]);
                sView.Cells[row - 1, colMaHopDong2 - 1].Text = ma;
                // The row height is refreshed after the code text is written into the cell.
                GeneralFunctions.SetRowHeight(sView, row);// update chieu cao
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Tong Hop Din Update Sum To Khai Tts01
        /// <summary>
        /// tong ds phat sinh trong ky tk
        /// </summary>
        /// <param name="sViewToKhai"></param>
        /// <param name="sViewPL"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="rowCellCt23ToKhai"></param>
        /// <param name="cacHopDong"></param>
        /// <param name="colTemVatNam"></param>
        /// <param name="colTongGiaTriHopDong"></param>
        /// <param name="colTuNgay"></param>
        /// <param name="colDenNgay"></param>
        /// <param name="colMaHD"></param>
        public void TongDoanhThuPhatSinhTrongKyCuaToKhai(SheetView sViewToKhai, SheetView sViewPL, HTKKPeriodInfo PeriodInfo, HTKKCMCCellInfo rowCellCt23ToKhai, Dictionary<string, List<int>> cacHopDong, int colTemVatNam, int colTongGiaTriHopDong, int colTuNgay, int colDenNgay, int colMaHD)
        {
            // Totals the contract value of appendix rows into the declaration's ct23 cell for the
            // period in PeriodInfo. Rows are skipped when they carry "1" for VAT-year, miss a code
            // or either date, use MA_HOP_DONG, or have a value of 0. The sum is written once at
            // the end, so after any exception the ct23 cell keeps its old value.
            try
            {
                double sum = 0;
                // Sheet 1 contributes only for yearly ("Y") or per-filing ("D_D") periods. Sheet 2
                // is checked below and skips the periods that sheet 1 has already counted.
                if (_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D"))
                {
                    foreach (var pair in cacHopDong)
                    {
                        KeyValuePair<string, List<int>> Value = pair;
                        // Iteration starts at index 0, unlike the per-group methods above, so a
                        // parent row that passes the filters is counted too.
                        foreach (var pair2 in pair.Value)
                        {
                            int rowCurrent = pair2;
                            string temVatNam = sViewPL.Cells[rowCurrent - 1, colTemVatNam - 1].Text.Trim();
                            if (temVatNam == "1") // khong phai Vat nam
                                continue;
                            string tuNgayCurrent = sViewPL.Cells[rowCurrent - 1, colTuNgay - 1].Text.Trim();
                            string denNgayCurrent = sViewPL.Cells[rowCurrent - 1, colDenNgay - 1].Text.Trim();
                            string maHDCurrent = sViewPL.Cells[rowCurrent - 1, colMaHD - 1].Text.Trim();
                            // The value is converted before the remaining filters, so a
                            // non-numeric value in any row not already skipped for its VAT-year
                            // flag aborts the whole total.
                            double tongGiaTri = Convert.ToDouble(sViewPL.Cells[rowCurrent - 1, colTongGiaTriHopDong - 1].Value);
                            if (String.IsNullOrEmpty(maHDCurrent) || String.IsNullOrEmpty(tuNgayCurrent) || String.IsNullOrEmpty(denNgayCurrent) || maHDCurrent == MA_HOP_DONG || tongGiaTri == 0)
                            {
                                continue;
                            }
                            // For "Y" the year of the from-date must equal PeriodInfo.Nam, and the
                            // to-date is not checked.
                            if (PeriodInfo.KieuKy == "Y")
                            {
                                if (PeriodInfo.Nam == splitDay(tuNgayCurrent)[2])
                                    sum += tongGiaTri;
                            }
                            else // D_D
                            {
                                // For "D_D" the value is assigned, not added. Only a row whose
                                // from- and to-dates equal the period's dates counts, and if
                                // several rows match the last one visited wins.
                                if (PeriodInfo.TuNgay == tuNgayCurrent && PeriodInfo.DenNgay == denNgayCurrent)
                                    sum = tongGiaTri; // vi chi lay data ph trong hop dong 1 lan va ngay nop to khai
                            }
                        }

                    }
                }
                // This block runs exactly when the first one did not, so no row is counted twice.
                if (_ToKhaiInfo.SheetInfos[2] != null && !(_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D")))
                {
                    foreach (var pair in cacHopDong)
                    {
                        KeyValuePair<string, List<int>> Value = pair;
                        foreach (var pair2 in pair.Value)
                        {
                            int rowCurrent = pair2;
                            string temVatNam = sViewPL.Cells[rowCurrent - 1, colTemVatNam - 1].Text.Trim();
                            if (temVatNam == "1") // khong phai Vat nam
                                continue;
                            string tuNgayCurrent = sViewPL.Cells[rowCurrent - 1, colTuNgay - 1].Text.Trim();
                            string denNgayCurrent = sViewPL.Cells[rowCurrent - 1, colDenNgay - 1].Text.Trim();
                            string maHDCurrent = sViewPL.Cells[rowCurrent - 1, colMaHD - 1].Text.Trim();
                            double tongGiaTri = Convert.ToDouble(sViewPL.Cells[rowCurrent - 1, colTongGiaTriHopDong - 1].Value);
                            if (String.IsNullOrEmpty(maHDCurrent) || String.IsNullOrEmpty(tuNgayCurrent) || String.IsNullOrEmpty(denNgayCurrent) || maHDCurrent == MA_HOP_DONG || tongGiaTri == 0)
                            {
                                continue;
                            }
                            // The quarter lookup runs for every surviving row before the period
                            // type is checked. A non-numeric month or year in any from-date makes
                            // int.Parse throw and abandons the whole total.
                            var dicQuyQNam = GeneralFunctions.GetQuyNamByThangNam(int.Parse(splitDay(tuNgayCurrent)[1]), int.Parse(
                                 splitDay(tuNgayCurrent)[2]), "01/01");
                            if (PeriodInfo.KieuKy == "Y")
                            {
                                if (PeriodInfo.Nam == splitDay(tuNgayCurrent)[2])
                                    sum += tongGiaTri;
                            }
                            else if (PeriodInfo.KieuKy == "D_D")
                            {
                                if (PeriodInfo.TuNgay == tuNgayCurrent && PeriodInfo.DenNgay == denNgayCurrent)
                                    sum = tongGiaTri; // vi chi lay data ph trong hop dong 1 lan va ngay nop to khai
                            }
                            else if (PeriodInfo.KieuKy == "M")
                            {
                                // For "M" the month and year strings of the from-date must both
                                // match, so "03" matches Thang "03" but not "3".
                                if (PeriodInfo.Thang == splitDay(tuNgayCurrent)[1] && PeriodInfo.Nam == splitDay(tuNgayCurrent)[2])
                                    sum += tongGiaTri;
                            }
                            else if (PeriodInfo.KieuKy == "Q")
                            {
                                // For "Q" the year must match, and the first key from
                                // GetQuyNamByThangNam must equal PeriodInfo.Quy; both go through
                                // int.Parse, so "02" equals "2". Any other period type adds
                                // nothing and leaves 0.
                                if (PeriodInfo.Nam == splitDay(tuNgayCurrent)[2] && int.Parse(PeriodInfo.Quy) == int.Parse(
                                    dicQuyQNam.Keys.ToList()[0]))
                                    sum += tongGiaTri;
                            }
                        }
                    }
                }

                // The cell template's indexes are 1-based like the row arguments, hence the -1 on
                // each.
                sViewToKhai.Cells[rowCellCt23ToKhai.CellTemplate.RowIndex - 1, rowCellCt23ToKhai.CellTemplate.ColIndex - 1].Value = sum;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// khi thay doi CaNhanThuocDienPhaiNopThue
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="colSTT"></param>
        /// <param name="row"></param>
        /// <param name="colCaNhanThuocDienPhaiNopThue"></param>
        /// <param name="colVatNam"></param>
        /// <param name="colTuNgay"></param>
        /// <param name="colDenNgay"></param>
        /// <param name="colTongDoanhThuPhatSinhTrongNamTungCaNhan"></param>
        public void CheckDongConCaNhanPhaiNopThue(SheetView sView, int colSTT, int row, int colCaNhanThuocDienPhaiNopThue, int colVatNam, int colTuNgay, int colDenNgay, int colTongDoanhThuPhatSinhTrongNamTungCaNhan)
        {
            // Runs after the liable flag on row R changes, and keeps one three-row set consistent.
            // The set is a row whose dates span two years followed by two rows flagged "1" for
            // VAT-year, all sharing the first STT segment. Each block below handles one position
            // of R in such a set. The blocks are tested independently.
            try
            {
                string tuNgayCurrent = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string denNgayCurrent = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                // Without both dates on row R, nothing is changed.
                if (String.IsNullOrEmpty(tuNgayCurrent) || String.IsNullOrEmpty(denNgayCurrent))
                    return;
                string[] subCurrent = sView.Cells[row - 1, colSTT - 1].Text.Trim().Split('.');
                string[] subNext = sView.Cells[row, colSTT - 1].Text.Trim().Split('.');
                string[] subNextNext = sView.Cells[row + 1, colSTT - 1].Text.Trim().Split('.');
                var vatCurrent = sView.Cells[row, colVatNam - 1].Text.Trim();
                var vatNext = sView.Cells[row + 1, colVatNam - 1].Text.Trim();
                // This block applies when R spans two years and rows R+1 and R+2 both carry "1".
                // Each of those two rows is set to true if its own revenue exceeds 100,000,000,
                // and otherwise follows R's flag.
                if (splitDay(tuNgayCurrent)[2] != splitDay(denNgayCurrent)[2] && vatCurrent == "1" && vatNext == "1" && subCurrent[0] == subNext[0] && subCurrent[0] == subNextNext[0])
                {
                    // The first assignment ORs the revenue test with R's flag as a bool. The
                    // second copies R's raw cell value when its revenue test fails.
                    sView.Cells[row, colCaNhanThuocDienPhaiNopThue - 1].Value = Convert.ToDouble(sView.Cells[row, colTongDoanhThuPhatSinhTrongNamTungCaNhan - 1].Value) > 100000000 || Convert.ToBoolean(sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);
                    sView.Cells[row + 1, colCaNhanThuocDienPhaiNopThue - 1].Value = Convert.ToDouble(sView.Cells[row + 1, colTongDoanhThuPhatSinhTrongNamTungCaNhan - 1].Value) > 100000000 ? true : sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value;
                }
                string[] subPre = sView.Cells[row - 2, colSTT - 1].Text.Trim().Split('.');
                string[] subCurrent2 = sView.Cells[row - 1, colSTT - 1].Text.Trim().Split('.');
                string[] subNext2 = sView.Cells[row, colSTT - 1].Text.Trim().Split('.');
                var vatPre = sView.Cells[row - 2, colVatNam - 1].Text.Trim();
                var vatCurrent2 = sView.Cells[row, colVatNam - 1].Text.Trim();
                // This block applies when R stays within one year, R-1 carries "0", R+1 carries
                // "1" and all three share an STT group. R-1 takes R's flag when R and R+1 agree,
                // and false when they differ. For example, true and true give true, and true and
                // false give false.
                if (splitDay(tuNgayCurrent)[2] == splitDay(denNgayCurrent)[2] && vatPre == "0" && vatCurrent2 == "1" && subPre[0] == subCurrent2[0] && subPre[0] == subNext2[0])
                {
                    sView.Cells[row - 2, colCaNhanThuocDienPhaiNopThue - 1].Value = Convert.ToBoolean(sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value) != Convert.ToBoolean(sView.Cells[row, colCaNhanThuocDienPhaiNopThue - 1].Value) ? false : Convert.ToBoolean(sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);
                }
                string[] subPrePre = sView.Cells[row - 3, colSTT - 1].Text.Trim().Split('.');
                string[] subPre2 = sView.Cells[row - 2, colSTT - 1].Text.Trim().Split('.');
                string[] subCurrent3 = sView.Cells[row - 1, colSTT - 1].Text.Trim().Split('.');
                var vatPre3 = sView.Cells[row - 2, colVatNam - 1].Text.Trim();
                var vatCurrent3 = sView.Cells[row - 1, colVatNam - 1].Text.Trim();
                // This block applies when R stays within one year, R-1 and R both carry "1", and
                // R-2 shares their STT group. R-2 takes R-1's flag when R-1 and R agree, and
                // otherwise false. The year test uses R's own dates, not R-2's.
                if (splitDay(tuNgayCurrent)[2] == splitDay(denNgayCurrent)[2] && vatPre3 == "1" && vatCurrent3 == "1" && subPrePre[0] == subPre2[0] && subPrePre[0] == subCurrent3[0])
                {
                    sView.Cells[row - 3, colCaNhanThuocDienPhaiNopThue - 1].Value = Convert.ToBoolean(sView.Cells[row - 2, colCaNhanThuocDienPhaiNopThue - 1].Value) != Convert.ToBoolean(sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value) ? false : Convert.ToBoolean(sView.Cells[row - 2, colCaNhanThuocDienPhaiNopThue - 1].Value);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Uses the same filters, period rules and sheet split as
        /// TongDoanhThuPhatSinhTrongKyCuaToKhai, but sums each row's taxable revenue instead of its
        /// contract value and writes to the ct24 cell. Rows whose taxable revenue is 0, such as
        /// those DoanhThuTinhTheTrongKy sets to 0, are skipped.
        /// </summary>
        public void TongDoanhThuTinhThueCuaToKhai(SheetView sViewToKhai, SheetView sViewPL, HTKKPeriodInfo PeriodInfo, HTKKCMCCellInfo rowCellCt24ToKhai, Dictionary<string, List<int>> cacHopDong, int colTemVatNam, int colDoanhThuTinhTheTrongKy, int colTuNgay, int colDenNgay, int colMaHD)
        {
            try
            {
                double sum = 0;
                if (_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D"))
                {
                    foreach (var pair in cacHopDong)
                    {
                        KeyValuePair<string, List<int>> Value = pair;
                        foreach (var pair2 in pair.Value)
                        {
                            int rowCurrent = pair2;
                            string temVatNam = sViewPL.Cells[rowCurrent - 1, colTemVatNam - 1].Text.Trim();
                            if (temVatNam == "1") // khong phai Vat nam
                                continue;
                            string tuNgayCurrent = sViewPL.Cells[rowCurrent - 1, colTuNgay - 1].Text.Trim();
                            string denNgayCurrent = sViewPL.Cells[rowCurrent - 1, colDenNgay - 1].Text.Trim();
                            string maHDCurrent = sViewPL.Cells[rowCurrent - 1, colMaHD - 1].Text.Trim();
                            double doanhthuTTtrongky = Convert.ToDouble(sViewPL.Cells[rowCurrent - 1, colDoanhThuTinhTheTrongKy - 1].Value);
                            if (String.IsNullOrEmpty(maHDCurrent) || String.IsNullOrEmpty(tuNgayCurrent) || String.IsNullOrEmpty(denNgayCurrent) || maHDCurrent == MA_HOP_DONG || doanhthuTTtrongky == 0)
                            {
                                continue;
                            }
                            if (PeriodInfo.KieuKy == "Y")
                            {
                                if (PeriodInfo.Nam == splitDay(tuNgayCurrent)[2])
                                    sum += doanhthuTTtrongky;
                            }
                            else if (PeriodInfo.KieuKy == "D_D")
                            {
                                // As for ct23, a "D_D" match replaces the sum instead of adding to
                                // it, so the last matching row wins.
                                if (PeriodInfo.TuNgay == tuNgayCurrent && PeriodInfo.DenNgay == denNgayCurrent)
                                    sum = doanhthuTTtrongky; // vi chi lay data ph trong hop dong 1 lan va ngay nop to khai
                            }
                        }
                    }
                }
                if (_ToKhaiInfo.SheetInfos[2] != null && !(_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D")))
                {
                    foreach (var pair in cacHopDong)
                    {
                        KeyValuePair<string, List<int>> Value = pair;
                        foreach (var pair2 in pair.Value)
                        {
                            int rowCurrent = pair2;
                            string temVatNam = sViewPL.Cells[rowCurrent - 1, colTemVatNam - 1].Text.Trim();
                            if (temVatNam == "1") // khong phai Vat nam
                                continue;
                            string tuNgayCurrent = sViewPL.Cells[rowCurrent - 1, colTuNgay - 1].Text.Trim();
                            string denNgayCurrent = sViewPL.Cells[rowCurrent - 1, colDenNgay - 1].Text.Trim();
                            string maHDCurrent = sViewPL.Cells[rowCurrent - 1, colMaHD - 1].Text.Trim();
                            double doanhthuTTtrongky = Convert.ToDouble(sViewPL.Cells[rowCurrent - 1, colDoanhThuTinhTheTrongKy - 1].Value);
                            if (String.IsNullOrEmpty(maHDCurrent) || String.IsNullOrEmpty(tuNgayCurrent) || String.IsNullOrEmpty(denNgayCurrent) || maHDCurrent == MA_HOP_DONG || doanhthuTTtrongky == 0)
                            {
                                continue;
                            }
                            // Here too the quarter lookup runs for every surviving row whatever
                            // the period type, so a bad from-date aborts the total.
                            var dicQuyQNam = GeneralFunctions.GetQuyNamByThangNam(int.Parse(splitDay(tuNgayCurrent)[1]), int.Parse(
                               splitDay(tuNgayCurrent)[2]), "01/01");
                            if (PeriodInfo.KieuKy == "Y")
                            {
                                if (PeriodInfo.Nam == splitDay(tuNgayCurrent)[2])
                                    sum += doanhthuTTtrongky;
                            }
                            else if (PeriodInfo.KieuKy == "D_D")
                            {
                                if (PeriodInfo.TuNgay == tuNgayCurrent && PeriodInfo.DenNgay == denNgayCurrent)
                                    sum = doanhthuTTtrongky; // vi chi lay data ph trong hop dong 1 lan va ngay nop to khai
                            }
                            else if (PeriodInfo.KieuKy == "M")
                            {
                                if (PeriodInfo.Thang == splitDay(tuNgayCurrent)[1] && PeriodInfo.Nam == splitDay(tuNgayCurrent)[2])
                                    sum += doanhthuTTtrongky;
                            }
                            else if (PeriodInfo.KieuKy == "Q")
                            {
                                // The quarter comparison parses both sides as integers, so "02"
                                // and "2" match.
                                if (PeriodInfo.Nam == splitDay(tuNgayCurrent)[2] && int.Parse(PeriodInfo.Quy) == int.Parse(
                                    dicQuyQNam.Keys.ToList()[0]))
                                    sum += doanhthuTTtrongky;
                            }
                        }
                    }
                }
                // The ct24 cell is written only when no exception occurred earlier.
                sViewToKhai.Cells[rowCellCt24ToKhai.CellTemplate.RowIndex - 1, rowCellCt24ToKhai.CellTemplate.ColIndex - 1].Value = sum;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Algorithm

        /// <summary>
        /// Re-runs CellChange_1 on the first row of each contract group on sheet 1 whose STT starts
        /// with the same character as the row just above the clicked row. Returns false only when
        /// an exception was logged.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[1];

                // The column indexes are used as 1-based values, as the -1 at each cell access
                // shows.
                int colSTT = HTKKFile.ColumnLettersToIndex("B");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("D");
                int colDenNgay = HTKKFile.ColumnLettersToIndex("E");
                int colTenHD = HTKKFile.ColumnLettersToIndex("F");
                int colGiaTriBanDau = HTKKFile.ColumnLettersToIndex("G");
                int colGiaTriCacLan1 = HTKKFile.ColumnLettersToIndex("J");
                int colCacLangoaiHDTKP = HTKKFile.ColumnLettersToIndex("K");
                int colNNT = HTKKFile.ColumnLettersToIndex("L");
                int colNNTKhac = HTKKFile.ColumnLettersToIndex("M");
                int colConBienTinhCaNhan = HTKKFile.ColumnLettersToIndex("N");
                int colConBienTinhToChuc = HTKKFile.ColumnLettersToIndex("O");
                int colCoTinhtrangNNT = HTKKFile.ColumnLettersToIndex("P");
                int colMST1 = HTKKFile.ColumnLettersToIndex("S");
                int colMST2 = HTKKFile.ColumnLettersToIndex("T");
                int colMST3 = HTKKFile.ColumnLettersToIndex("U");
                int colMST4 = HTKKFile.ColumnLettersToIndex("V");
                int colMST5 = HTKKFile.ColumnLettersToIndex("W");
                int colThoiDiemDungHD = HTKKFile.ColumnLettersToIndex("AA");
                int colConBienChu = HTKKFile.ColumnLettersToIndex("AB");
                int colNgayHoanThanhThanhLy = HTKKFile.ColumnLettersToIndex("AC");
                int colTrangThaiTk = HTKKFile.ColumnLettersToIndex("AD");
                int colLyDo = HTKKFile.ColumnLettersToIndex("AE");
                int colVATNam = HTKKFile.ColumnLettersToIndex("AI");
                int colDoanhThuTinhThue = HTKKFile.ColumnLettersToIndex("AJ");
                int colTongDoanhThuTNCuaCaNhan = HTKKFile.ColumnLettersToIndex("AK");
                int colCaNhanTNPhaiNopThue = HTKKFile.ColumnLettersToIndex("AL");
                int colCoDaNopThueTncnViet = HTKKFile.ColumnLettersToIndex("AM");
                int colCoNoThueKhaiNoVietNam = HTKKFile.ColumnLettersToIndex("AQ");
                int colCoDaKhaiVietNam = HTKKFile.ColumnLettersToIndex("AR");
                int colSoTienThueTncnDaNop = HTKKFile.ColumnLettersToIndex("AS");
                int colTongDoanhThuPhatSinhTrongNamTungCaNhan = HTKKFile.ColumnLettersToIndex("AU");
                int colDaToChucKhaiThayChuViet = HTKKFile.ColumnLettersToIndex("AT");
                int colDaToChucNopThayChoCaNhan = HTKKFile.ColumnLettersToIndex("AF");
                int colCanBoThueQuanLy = HTKKFile.ColumnLettersToIndex("AV");
                int colMaHopDong = HTKKFile.ColumnLettersToIndex("AH");
                int colDoanhThuTinhThueTrongKy = HTKKFile.ColumnLettersToIndex("AG");
                int colTenTrangThaiHD = HTKKFile.ColumnLettersToIndex("BB");

                List<int> listCol1 = new List<int>();
                listCol1.Add(colGiaTriBanDau);
                listCol1.Add(colGiaTriCacLan1);
                listCol1.Add(colCacLangoaiHDTKP);
                listCol1.Add(colNNT);
                listCol1.Add(colNNTKhac);
                listCol1.Add(colConBienTinhCaNhan);
                listCol1.Add(colConBienTinhToChuc);
                listCol1.Add(colMST1);
                listCol1.Add(colMST2);
                listCol1.Add(colMST4);

                List<int> listCol2 = new List<int>();
                listCol2.Add(colMST5);
                listCol2.Add(colTongDoanhThuPhatSinhTrongNamTungCaNhan);
                listCol2.Add(colCanBoThueQuanLy);

                List<int> listCol3 = new List<int>();
                listCol3.Add(colDoanhThuTinhThue);

                List<int> listCol4 = new List<int>();
                listCol4.Add(colTenHD);
                listCol4.Add(colThoiDiemDungHD);
                listCol4.Add(colDoanhThuTinhThue);

                // _iRowClick must already hold the clicked row, 1-based like every other row here.
                string sttCurrent = sView.Cells[(int)_iRowClick - 1, colSTT - 1].Text.Trim();

                // Each entry maps a key to a group's row numbers, and the first entry is the row
                // passed to CellChange_1.
                Dictionary<string, List<int>> CacHopDong = LayCacHangCungHopDong(sView, sheet, colSTT);
                if (CacHopDong.Count > 0)
                {
                    foreach (KeyValuePair<string, List<int>> item in CacHopDong)
                    {
                        int iRowFirst = item.Value[0];
                        string sttFirst = sView.Cells[iRowFirst - 1, colSTT - 1].Text.Trim();
                        // Index _iRowClick - 2 reads the row above the clicked one.
                        string sttPrevious = sView.Cells[(int)_iRowClick - 2, colSTT - 1].Text.Trim();
                        // Only the first character is compared, so a group whose STT starts with
                        // "1" matches a previous row numbered "1.2" and also one numbered "12". An
                        // empty STT on either side matches nothing.
                        if (sttFirst.Length > 0 && sttPrevious.Length > 0 && sttFirst.Substring(0, 1) == sttPrevious.Substring(0, 1))
                            CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRowFirst, colTenHD);
                    }
                }
                // Also reached when there are no groups, in which case CellChange_1 is never
                // called.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        #endregion
    }
}
