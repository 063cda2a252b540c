/*
 * Derives per-contract and per-person revenue figures on a tax declaration's appendix sheet and
 * rolls them up into the main declaration sheet. Rows are passed 1-based and shifted by one into
 * the FarPoint grid. A contract group is a list whose first entry is its parent row and whose
 * other entries are child rows. A "1" in the year-span column marks a row that continues a run
 * under a head row above it. The liability flags read the annual totals and monthly averages, and
 * taxable revenue and its declaration total read those flags, so those values must already be in
 * the cells.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using FarPoint.Win.Spread;
using System.Globalization;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler
    {
        #region Tổng giá trị hợp đồng

        /// <summary>
        /// Totals a contract group's value into its parent row. A child is added only when both
        /// dates are present and their third splitDay part matches, so a row whose dates differ
        /// there stays out of the parent total. A counted child flagged "1" also rewrites the head
        /// row above its flagged run with the run's sum. Example: head row 10 (flag "0") and rows
        /// 11 and 12 (flag "1", values 30 and 50). Processing row 11 walks up to 10, sums rows 11
        /// and 12, and writes 80 into row 10. Row 12 repeats the same write.
        /// </summary>
        public void SumTinhTongGiaTriHD(SheetView sView, List<int> hopDong, int colTongGiaTriHD, int colTuNgay, int colDenNgay, int colTemVatNam)
        {
            try
            {
                // Running total for the parent. The parent cell is overwritten with it after the
                // loop, so a group with no counted child gets 0.
                var tongGiaTriHDCuaHD = 0.0;
                // Starts at 1 because index 0 is the parent row, which receives the total and does
                // not add to it.
                for (int iRow = 1; iRow < hopDong.Count; iRow++)
                {
                    var row = hopDong[iRow];

                    var tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                    var denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();

                    // A row missing either date adds nothing and is not checked for a year-span
                    // run.
                    if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay))
                        continue;

                    if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && Appendix01Handler.splitDay(tuNgay)[2] == Appendix01Handler.splitDay(denNgay)[2])
                    {
                        tongGiaTriHDCuaHD += Convert.ToDouble(sView.Cells[row - 1, colTongGiaTriHD - 1].Value);

                        //----------------giá trị theo HĐ đã điều chỉnh (vắt năm)
                        var dongDauTien = 0;
                        if (sView.Cells[row - 1, colTemVatNam - 1].Text.Trim() == "1")
                        {
                            //------------bt tìm hd trên đầu rồi cập nhập giá trị về số âm
                            var j = row;
                            var tongGiaTriTrenDong = 0.0;
                            // Walks up past the flagged run. j stops on the first row above whose
                            // flag is not "1", which is taken as the head row.
                            while (sView.Cells[j - 1, colTemVatNam - 1].Text.Trim() == "1")
                                j--;

                            dongDauTien = j;
                            // Steps back down to the first flagged row, so the next loop sums only
                            // the run and leaves out the head's own value.
                            j++;
                            while (sView.Cells[j - 1, colTemVatNam - 1].Text.Trim() == "1")
                            {
                                tongGiaTriTrenDong += Convert.ToDouble(sView.Cells[j - 1, colTongGiaTriHD - 1].Value);
                                j++;
                            }

                            // Skips the write when the upward walk ended at row 0, which has no
                            // grid row.
                            if (dongDauTien > 0)
                                sView.Cells[dongDauTien - 1, colTongGiaTriHD - 1].Value = tongGiaTriTrenDong;
                        }
                        //---------------------------------------------------
                    }
                }
                //gán tổng giá trị hợp đồng
                sView.Cells[hopDong[0] - 1, colTongGiaTriHD - 1].Value = tongGiaTriHDCuaHD;
            }
            catch (Exception ex)
            {
                // The exception is logged under the method name and swallowed. Cells written so
                // far, such as a rewritten head row, keep their new values, and the parent total
                // is not written.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Doanh thu bình quân tháng của HĐ

        /// <summary>
        /// Writes a contract group's monthly average revenue into every real child row and into the
        /// parent. The average is the parent's total value divided by the parent's rental month
        /// count, rounded with Math.Round's default round-half-to-even rule. For example,
        /// 120,000,000 over 12 gives 10,000,000, and 25 over 2 gives 12, not 13. The children's own
        /// cells are only targets and are never read. A zero total or zero month count writes 0 and
        /// does not divide.
        /// </summary>
        public void DoanhThuBinhQuanThangCuaHD(SheetView sView, int colTongGiaTriHD, int colDoanhThuBinhQuanThang, int colMaHD, int colSoThangChoThueCuaHD, List<int> hopDong)
        {
            try
            {
                // Parent row. Its total and month count are the only inputs.
                var dongCon1 = hopDong[0];

                for (int i = 1; i < hopDong.Count; i++)
                {
                    var dong = hopDong[i];
                    var maHD = sView.Cells[dong - 1, colMaHD - 1].Text.Trim();

                    // Rows with no code, and rows holding MA_HOP_DONG, keep whatever average they
                    // already had.
                    if (string.IsNullOrEmpty(maHD) || maHD == MA_HOP_DONG)
                        continue;
                    else
                    {
                        // The parent's values are read again on every pass, so each real child
                        // gets the same figure.
                        var tongGiaTriHD = Convert.ToDouble(sView.Cells[dongCon1 - 1, colTongGiaTriHD - 1].Value);
                        var soThuCThue = Convert.ToDouble(sView.Cells[dongCon1 - 1, colSoThangChoThueCuaHD - 1].Value);

                        // Guards the division. 0/0 would give NaN, and a nonzero total over zero
                        // months would give infinity.
                        if (tongGiaTriHD == 0 || soThuCThue == 0)
                        {
                            sView.Cells[dong - 1, colDoanhThuBinhQuanThang - 1].Value = 0;
                            sView.Cells[dongCon1 - 1, colDoanhThuBinhQuanThang - 1].Value = 0;
                        }
                        else
                        {
                            var doanhThu = Math.Round(tongGiaTriHD / soThuCThue, 0);

                            // The parent is rewritten with the same value each time. If no real
                            // child exists, the parent is left untouched.
                            sView.Cells[dong - 1, colDoanhThuBinhQuanThang - 1].Value = doanhThu;
                            sView.Cells[dongCon1 - 1, colDoanhThuBinhQuanThang - 1].Value = doanhThu;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion Doanh thu bình quân tháng của HĐ

        #region Tổng doanh thu phát sinh trong năm của 1 cá nhân

        /// <summary>
        /// Computes each person's revenue for a tax year across all contract groups and writes it
        /// into every child row for that person and year. The first pass sums child contract values
        /// into a dictionary. The second pass writes the sums back. Two passes are needed because
        /// one person can have children in several groups, and every row must show the total over
        /// all of them. Example: one tax code has a 2024 child worth 60,000,000 in one group and
        /// another worth 50,000,000 in a second group, so both rows get 110,000,000.
        /// </summary>
        public void TongDoanhThuPhatSinhTrongNam(SheetView sView,
          Dictionary<string, List<int>> cacHopDong, int colNamTinhThue, int colTongGiaTriHD, int colTongDoanhThuPhatSinhTrongNam, int colSTT, int colMST)
        {
            try
            {
                // The key combines tax code and year when a tax code is present. Without one, the
                // key is the contract group and year, or the year alone when there is no tax code
                // column, so people without a tax code are not summed together.
                Dictionary<string, double> dicTongDoanhThuPhatSinhTrongNam = new Dictionary<string, double>(); //key_nam(có thể tháng), value: doanhThuTrongNam
                foreach (var dic in cacHopDong) //(STT, dong,dong, dong)
                {
                    #region split days

                    var hopDong = dic;
                    var dongHD = hopDong.Value[0];
                    // The tax code is read from the parent row only. When colMST is not positive
                    // it is empty for every group.
                    var mst = colMST > 0 ? sView.Cells[dongHD - 1, colMST - 1].Text.Trim() : "";
                    #endregion
                    for (int i = 1; i < hopDong.Value.Count; i++)
                    {
                        var dongSub = hopDong.Value[i];
                        var nam = sView.Cells[dongSub - 1, colNamTinhThue - 1].Text.Trim();

                        // A row without a tax year adds nothing, and the second pass writes 0 into
                        // it.
                        if (string.IsNullOrEmpty(nam))
                            continue;

                        var giaTriHD = Convert.ToDouble(sView.Cells[dongSub - 1, colTongGiaTriHD - 1].Value);

                        // Zero-value rows add no key. A person-year made only of such rows is
                        // looked up and missed below, so it is written as 0.
                        if (giaTriHD == 0)
                            continue;

                        // The second pass builds its key with the same expression. The two must
                        // stay identical, or lookups miss and rows get 0.
                        string key =!string.IsNullOrEmpty(mst)? GeneralFunctions.FormatKey(mst, nam): colMST > 0 ? GeneralFunctions.FormatKey(dic.Key, nam) : nam;
                        if (dicTongDoanhThuPhatSinhTrongNam.ContainsKey(key))
                            dicTongDoanhThuPhatSinhTrongNam[key] += giaTriHD;
                        else
                            dicTongDoanhThuPhatSinhTrongNam.Add(key, giaTriHD);
                    }
                }
                //---------------------
                if (cacHopDong.Count > 0)
                {
                    foreach (var dic in cacHopDong) //(STT, dong,dong, dong)
                    {
                        #region split days

                        var hopDong = dic;
                        var dongHD = hopDong.Value[0];
                        var mst = colMST>0? sView.Cells[dongHD - 1, colMST - 1].Text.Trim():"";
                        #endregion
                        for (int i = 1; i < hopDong.Value.Count; i++)
                        {
                            //-------
                            var dongSub = hopDong.Value[i];
                            var nam = sView.Cells[dongSub - 1, colNamTinhThue - 1].Text.Trim();

                            if (string.IsNullOrEmpty(nam))
                            {
                                // Written as text. A found sum is written with double.ToString(),
                                // which formats with the current culture.
                                sView.Cells[dongSub - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = "0";
                            }
                            else
                            {
                                string key = !string.IsNullOrEmpty(mst) ? GeneralFunctions.FormatKey(mst, nam) : colMST > 0 ? GeneralFunctions.FormatKey(dic.Key, nam) : nam;
                                // A key missing here means pass one saw only zero-value rows for
                                // that person and year.
                                if (dicTongDoanhThuPhatSinhTrongNam.ContainsKey(key))
                                    sView.Cells[dongSub - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = dicTongDoanhThuPhatSinhTrongNam[key].ToString();
                                else
                                    sView.Cells[dongSub - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = "0";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion Tổng doanh thu phát sinh trong năm của 1 cá nhân

        #region Cá nhân phải nộp thuế

        /// <summary>
        /// Sets the liability flag of each real child row, then reconciles year-span runs. A child
        /// whose annual total is above 100,000,000 is liable. Otherwise it copies the parent's flag
        /// when _nhapTuExcel is set, and is cleared when it is not. For a child flagged "1", the
        /// head row of its run is set liable when every run row is liable; this pass never clears a
        /// head. A final pass calls Neu1Trong2DongVatNamTichThiDongTrenAnTheo on every child, only
        /// after all flags are set.
        /// </summary>
        public void CaNhanPhaiNopThue(SheetView sView, Dictionary<string, List<int>> cacHopDong, HTKKPeriodInfo PeriodInfo, 
            int colMaHD, int colDoanhThuBinhQuanThang, int colTongDoanhThuPhatSinhTrongNam, int colSTT, int colCaNhanThuocDienPhaiNopThue, int colTuNgay, int colDenNgay, int colTemVatNam)
        {
            try
            {
                Dictionary<string, double> dicTongDoanhThuPhatSinhTrongNam = new Dictionary<string, double>(); //key: tong

                foreach (var dic in cacHopDong)
                {
                    var hopDong = dic;
                    // Parent row. Under _nhapTuExcel its flag is the fallback for children at or
                    // below the limit.
                    var dongHD = hopDong.Value[0];
                    for (int i = 1; i < hopDong.Value.Count; i++)
                    {
                        var dongSub = hopDong.Value[i];
                        var maHD = sView.Cells[dongSub - 1, colMaHD - 1].Text.Trim();

                        // A row without a code is skipped entirely, including the year-span check
                        // below.
                        if (string.IsNullOrEmpty(maHD))
                            continue;

                        var vatNam = sView.Cells[dongSub - 1, colTemVatNam - 1].Text.Trim();
                        // MA_HOP_DONG rows skip the flag computation but still reach the year-span
                        // check. They never set the head, because of the condition there.
                        if (maHD != MA_HOP_DONG)
                        {
                            var doanhThuBinhQuanThang = Convert.ToDouble(sView.Cells[dongSub - 1, colDoanhThuBinhQuanThang - 1].Value);
                            var tongDoanhThuPhatSinhTrongNam = Convert.ToDouble(sView.Cells[dongSub - 1, colTongDoanhThuPhatSinhTrongNam - 1].Value);

                            // A zero average or zero annual total ends this iteration. The row
                            // keeps its old flag and does not reach the year-span check.
                            if (doanhThuBinhQuanThang == 0 || tongDoanhThuPhatSinhTrongNam == 0)
                                continue;

                            var tuNgay = sView.Cells[dongSub - 1, colTuNgay - 1].Text.Trim();
                            var denNgay = sView.Cells[dongSub - 1, colDenNgay - 1].Text.Trim();

                            // ParseExact accepts only dd/MM/yyyy. Any other text throws, and the
                            // method ends at the catch, with later rows and the final pass not
                            // processed.
                            var tuNgayD = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                            var denNgayD = DateTime.ParseExact(denNgay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                            var ngayCuoiNamTruoc = new DateTime(denNgayD.Year, 1, 1).AddDays(-1);

                            //----------Kiểm tra và set Cá nhân thuộc diện phải nộp thuế là true nếu Tổng doanh thu phát sinh > 100 triệu
                            if (tongDoanhThuPhatSinhTrongNam > 100000000) //100 triệu
                                sView.Cells[dongSub - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                            else
                                sView.Cells[dongSub - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = _nhapTuExcel ? Convert.ToBoolean(sView.Cells[dongHD - 1, colCaNhanThuocDienPhaiNopThue - 1].Value) : false;
                        }

                        // Runs for every coded row flagged "1", whether or not its own flag was
                        // computed above.
                        if (vatNam == "1")
                        {
                            //---------check hợp đồng chốt từ năm trước---------------
                            int dongD = dongSub;
                            int dongVau = 0;
                            var vn = true;
                            // The same walk as in SumTinhTongGiaTriHD: up to the head row
                            // (dongVau), then down through the run.
                            while (sView.Cells[dongD - 1, colTemVatNam - 1].Text == "1")
                            {
                                dongD--;
                            }

                            dongVau = dongD;
                            dongD++;
                            // vn stays true only if every run row is liable. When an earlier run
                            // row is handled, later run rows still hold their flag from before
                            // this pass, so the check repeats at each run row.
                            while (sView.Cells[dongD - 1, colTemVatNam - 1].Text == "1")
                            {
                                if (!Convert.ToBoolean(sView.Cells[dongD - 1, colCaNhanThuocDienPhaiNopThue - 1].Value))
                                    vn = false;

                                dongD++;
                            }

                            //-------------------
                            if (maHD != MA_HOP_DONG && vn == true)
                            {
                                // A run with any non-liable row leaves the head as it was, whether
                                // true or false.
                                sView.Cells[dongVau - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                            }
                        }
                    }
                }

                foreach (var dic in cacHopDong)
                {
                    var hopDong = dic;
                    for (int i = 1; i < hopDong.Value.Count; i++)
                    {
                        var dongSub = hopDong.Value[i];
                        // Called for every child row, after the first loop has finished over all
                        // groups.
                        Neu1Trong2DongVatNamTichThiDongTrenAnTheo(sView, colSTT, colTemVatNam, dongSub, colCaNhanThuocDienPhaiNopThue, colTuNgay, colDenNgay);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Re-evaluates the liability flag of the real child rows in one group from each row's
        /// per-person annual total. Above 100,000,000 sets it true; otherwise the row takes the
        /// parent's flag. The parent flag is read once before the loop and the parent is never
        /// written. Example: a child at exactly 100,000,000 is not above the limit, so with a
        /// parent flag of false it becomes false.
        /// </summary>
        public void CaNhanPhaiNopThueNeuTichHD(SheetView sView, List<int> hopDong, int colMaHD, int colSTT, int colCaNhanThuocDienPhaiNopThue, int colTongDoanhThuPhatSinhTrongNamTungCN, int colTemVatNam, int colTuNgay, int colDenNgay)
        {
            try
            {
                var dongCon1 = hopDong[0];
                // Convert.ToBoolean returns false for a null value, so an empty parent flag counts
                // as not liable.
                var giaTriDong1 = Convert.ToBoolean(sView.Cells[dongCon1 - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);

                int count = 0;
                for (int i = 1; i < hopDong.Count; i++)
                {
                    var dong = hopDong[i];
                    var maHD = sView.Cells[dong - 1, colMaHD - 1].Text.Trim();

                    // Rows without a code are left unchanged.
                    if (string.IsNullOrEmpty(maHD))
                        continue;

                    var stt = sView.Cells[dong - 1, colSTT - 1].Text.Trim().Split('.');

                    // MA_HOP_DONG rows keep their current flag.
                    if (maHD != MA_HOP_DONG)
                    {
                        var tongDoanhThuPhatSinhTrongNamTungCN = Convert.ToDouble(sView.Cells[dong - 1, colTongDoanhThuPhatSinhTrongNamTungCN - 1].Value);
                        // The comparison is strict (>), like in the other liability checks.
                        if (tongDoanhThuPhatSinhTrongNamTungCN > 100000000)
                            sView.Cells[dong - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                        else
                            sView.Cells[dong - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = giaTriDong1;
                    }
                    count++;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and rows already processed keep their new
                // flags.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion Cá nhân phải nộp thuế

        #region Doanh thu tính thuế trong kỳ

        /// <summary>
        /// Fills the taxable revenue of each child row and each parent row. A real, liable child
        /// gets its full contract value. Any other coded child with both dates gets 0. A child
        /// missing its code or a date is not written. The parent gets the sum over liable children
        /// whose dates share the same third splitDay part. Example: liable children dated 2024–2024
        /// at 50,000,000 and 2024–2025 at 30,000,000 each keep their value on their own row, and
        /// the parent gets 50,000,000.
        /// </summary>
        public void DoanhThuTinhTheTrongKy(SheetView sView, Dictionary<string, List<int>> cacHopDong, int colMaHD, int colSTT, int colCaNhanThuocDienPhaiNopThue, int colDoanhThuTinhThueTrongKy, int colTongGiaTriHopDong, int colTuNgay, int colDenNgay)
        {
            try
            {
                foreach (var dic in cacHopDong)
                {
                    var dong = dic.Value[0]; //dong cha
                    // Zeroed first. If a later cell throws, the write after the loop is skipped
                    // and the parent shows 0 rather than an old figure.
                    sView.Cells[dong - 1, colDoanhThuTinhThueTrongKy - 1].Value = 0;
                    double dThuTrongKyDong = 0;
                    for (int i = 1; i < dic.Value.Count; i++)
                    {
                        var dongSub = dic.Value[i];
                        var maHD = sView.Cells[dongSub - 1, colMaHD - 1].Text.Trim();

                        if (string.IsNullOrEmpty(maHD))
                            continue;

                        // Read before the date check. A null flag converts to false, which leads
                        // to the 0 branch.
                        var ctNoPhaiNopThue = Convert.ToBoolean(sView.Cells[dongSub - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);
                        var thanhTien = Convert.ToDouble(sView.Cells[dongSub - 1, colTongGiaTriHopDong - 1].Value);

                        var tuNgay = sView.Cells[dongSub - 1, colTuNgay - 1].Text.Trim();
                        var denNgay = sView.Cells[dongSub - 1, colDenNgay - 1].Text.Trim();

                        // A skipped row keeps its previous taxable value and adds nothing to the
                        // parent.
                        if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay))
                            continue;

                        if (maHD != MA_HOP_DONG && ctNoPhaiNopThue == true)
                        {
                            sView.Cells[dongSub - 1, colDoanhThuTinhThueTrongKy - 1].Value = thanhTien;

                            // Only same-year rows add to the parent. A year-spanning row still
                            // gets its value on its own row above.
                            if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && Appendix01Handler.splitDay(tuNgay)[2] == Appendix01Handler.splitDay(denNgay)[2])
                                dThuTrongKyDong += thanhTien;
                        }
                        else
                            sView.Cells[dongSub - 1, colDoanhThuTinhThueTrongKy - 1].Value = 0;

                    }
                    sView.Cells[dong - 1, colDoanhThuTinhThueTrongKy - 1].Value = dThuTrongKyDong;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes a parent's taxable revenue as the sum of its children's taxable values. Only
        /// children with both dates, and the same third splitDay part in each, are counted. Unlike
        /// DoanhThuTinhTheTrongKy it does not check the code or the liability flag; it adds
        /// whatever each counted child holds. A group with no counted child gets 0.
        /// </summary>
        public void SumDoanhThuTinhTheTrongKy(SheetView sView, List<int> hopDong, int colDoanhThuTinhThueTrongKy, int colTuNgay, int colDenNgay)
        {
            try
            {
                var giaTriHD = 0.0;
                for (int i = 1; i < hopDong.Count; i++)
                {
                    var row = hopDong[i];

                    var tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                    var denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();

                    if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay))
                        continue;

                    if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && Appendix01Handler.splitDay(tuNgay)[2] == Appendix01Handler.splitDay(denNgay)[2])
                        giaTriHD += Convert.ToDouble(sView.Cells[row - 1, colDoanhThuTinhThueTrongKy - 1].Value);
                }
                //gán
                sView.Cells[hopDong[0] - 1, colDoanhThuTinhThueTrongKy - 1].Value = giaTriHD;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and the parent keeps its old value.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion Doanh thu tính thuế trong kỳ

        #region Tính Mã HD

        /// <summary>
        /// Builds the contract code for one row whose status is MA_HOP_DONG_KHAI_LAN_DAU, writes it
        /// into the second code column, then adjusts the row height. The code joins, with
        /// underscores, the tax office code, the tax code, the start date without slashes and the
        /// first STT segment padded to two digits. A 10-character tax code gets "000" appended;
        /// other lengths are used as they are. Example: tax code 1234567890, start date 05/03/2024
        /// and STT 3.1 give &lt;office&gt;_1234567890000_05032024_03.
        /// </summary>
        public void TinhMaHopDong(SheetView sView, HTKKCMCTTinChungInfo TTinChung, int colTuNgay, int colMaHD1, int colSTT, int colMaTrangThaiHD, int colMaHopDong2, int row, HTKKCMCTableInfo table)
        {
            try
            {
                // Only the part before the first '.' is used. A single character is padded with
                // "0"; longer segments are kept as they are.
                var stt = sView.Cells[row - 1, colSTT - 1].Text.Split('.');
               
                var maTrangThaiHD = sView.Cells[row - 1, colMaTrangThaiHD - 1].Text.Trim();

                // Missing status, missing start date or any other status returns before writing,
                // so an existing code in the row stays.
                if (string.IsNullOrEmpty(maTrangThaiHD))
                    return;

                // Removing the slashes turns 05/03/2024 into 05032024.
                var ngayLapHD = sView.Cells[row - 1, colTuNgay - 1].Text.Replace("/", "");

                if (string.IsNullOrEmpty(ngayLapHD))
                    return;

                //--------------ma hop dong-------------
                //---------Điều kiện tính Mã HĐ theo CV(16829/CT-TTHT ngày 19/9/2018)------
                if (maTrangThaiHD != MA_HOP_DONG_KHAI_LAN_DAU)
                    return;

                string maHD =  TTinChung.maCQTNoiNop + "_" + (TTinChung.mst.Length == 10?TTinChung.mst+ "000_" :  TTinChung.mst + "_") + ngayLapHD + "_" + (stt[0].Length == 1 ? "0" + stt[0] : stt[0]);

                sView.Cells[row - 1, colMaHopDong2 - 1].Text = maHD;

                // Reached only when a code was written.
                GeneralFunctions.SetRowHeight(sView, row);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion 

        #region Tính tổng doanh thu phát sinh trong kỳ của tờ khai

        /// <summary>
        /// Computes the declaration's total revenue for the period and writes it into the cell
        /// described by rowCellCt23ToKhai. One of two sections may run. The first needs sheet info
        /// 1 and period type Y or D_D. The second needs sheet info 2 and runs only when the first
        /// did not; it also handles M and Q periods. Both add the contract value of each qualifying
        /// row. The cell is written after both sections even when neither ran, which gives 0.
        /// </summary>
        public void TongDoanhThuPhatSinhTrongKyCuaToKhai(SheetView sViewToKhai, SheetView sViewPL, HTKKPeriodInfo PeriodInfo, HTKKCMCCellInfo rowCellCt23ToKhai,
            Dictionary<string, List<int>> cacHopDong, int colTemVatNam, int colTongGiaTriHopDong, int colTuNgay, int colDenNgay, int colMaHD)
        {
            try
            {
                // The sheet 2 section skips the periods that the sheet 1 section has counted.
                double tongDTTrongKy = 0;
                #region Tờ khai chính
                // Y matches the third part of the start date against PeriodInfo.Nam. D_D needs
                // both dates to equal the period's dates as text.
                if (_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D"))
                {
                    foreach (var hopDong in cacHopDong)
                    {
                        // Starts at 0, so each group's first row goes through the same filters as
                        // its children.
                        for (int i = 0; i < hopDong.Value.Count; i++)
                        {
                            var dongSub = hopDong.Value[i];
                            var vatNam = sViewPL.Cells[dongSub - 1, colTemVatNam - 1].Text.Trim();
                            // Rows flagged "1" are never counted.
                            if (vatNam == "1")
                                continue;

                            var tuNgay = sViewPL.Cells[dongSub - 1, colTuNgay - 1].Text.Trim();
                            var denNgay = sViewPL.Cells[dongSub - 1, colDenNgay - 1].Text.Trim();
                            var maHD = sViewPL.Cells[dongSub - 1, colMaHD - 1].Text.Trim();
                            var tongGiaTriHD = Convert.ToDouble(sViewPL.Cells[dongSub - 1, colTongGiaTriHopDong - 1].Value);
                            // Rows without a code or dates, MA_HOP_DONG rows and zero-value rows
                            // add nothing.
                            if (string.IsNullOrEmpty(maHD) || string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || maHD == MA_HOP_DONG || tongGiaTriHD == 0)
                                continue;

                            if (!string.IsNullOrEmpty(tuNgay) && PeriodInfo.KieuKy == "Y" && PeriodInfo.Nam == Appendix01Handler.splitDay(tuNgay)[2])
                            {
                                tongDTTrongKy += tongGiaTriHD;
                            }
                            else if (PeriodInfo.KieuKy == "D_D" && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                            {
                                tongDTTrongKy += tongGiaTriHD;
                            }
                        }
                    }
                }
                #endregion

                #region Phụ lục khai stt 1

                // The negated first condition makes this section run only when the first section
                // did not.
                if (_ToKhaiInfo.SheetInfos[2] != null && !(_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D")))
                {
                    foreach (var hopDong in cacHopDong)
                    {
                        for (int i = 0; i < hopDong.Value.Count; i++)
                        {
                            var dongSub = hopDong.Value[i];
                            var vatNam = sViewPL.Cells[dongSub - 1, colTemVatNam - 1].Text.Trim();
                            if (vatNam == "1")
                                continue;

                            var tuNgay = sViewPL.Cells[dongSub - 1, colTuNgay - 1].Text.Trim();
                            var denNgay = sViewPL.Cells[dongSub - 1, colDenNgay - 1].Text.Trim();
                            var maHD = sViewPL.Cells[dongSub - 1, colMaHD - 1].Text.Trim();
                            var tongGiaTriHD = Convert.ToDouble(sViewPL.Cells[dongSub - 1, colTongGiaTriHopDong - 1].Value);
                            if (string.IsNullOrEmpty(maHD) || string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || maHD == MA_HOP_DONG || tongGiaTriHD == 0)
                                continue;

                            // The quarter is computed for each counted row before the period type
                            // is tested, with 01/01 as the fiscal-year start. A non-numeric month
                            // or year part throws in int.Parse, so the method ends without writing
                            // the total.
                            var quy = GeneralFunctions.GetQuyByNamTC(int.Parse(Appendix01Handler.splitDay(tuNgay)[1]), int.Parse(Appendix01Handler.splitDay(tuNgay)[2]), "01/01");

                            // Y matches the start date's third part. M also needs PeriodInfo.Thang
                            // to equal the second part as text, so zero padding must agree. Q
                            // compares PeriodInfo.Quy numerically with the first element from
                            // GetQuyByNamTC. D_D needs both dates to match as text.
                            if (PeriodInfo.KieuKy == "Y" && PeriodInfo.Nam == Appendix01Handler.splitDay(tuNgay)[2])
                            {
                                tongDTTrongKy += tongGiaTriHD;
                            }
                            else if (PeriodInfo.KieuKy == "M" && PeriodInfo.Thang == Appendix01Handler.splitDay(tuNgay)[1] && PeriodInfo.Nam == Appendix01Handler.splitDay(tuNgay)[2])
                            {
                                tongDTTrongKy += tongGiaTriHD;
                            }
                            else if (PeriodInfo.KieuKy == "Q" && PeriodInfo.Nam == Appendix01Handler.splitDay(tuNgay)[2] && int.Parse(PeriodInfo.Quy) == int.Parse(quy[0]))
                            {
                                tongDTTrongKy += tongGiaTriHD;
                            }
                            else if (PeriodInfo.KieuKy == "D_D" && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                            {
                                tongDTTrongKy += tongGiaTriHD;
                            }
                        }
                    }
                }

                #endregion
                // The template's row and column are 1-based like the rest. This line is not
                // reached if anything above threw.
                sViewToKhai.Cells[rowCellCt23ToKhai.CellTemplate.RowIndex - 1, rowCellCt23ToKhai.CellTemplate.ColIndex - 1].Value = tongDTTrongKy;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Cá nhân thuộc diện phải nộp thuế

        /// <summary>
        /// Keeps the liability flags of a year-span run consistent, starting from one edited row.
        /// If the row is a head (flag "0", with dates whose third splitDay parts differ), each
        /// following row flagged "1" becomes liable when its own annual total is above 100,000,000
        /// or the head is liable. Otherwise it walks up to the head of the row's run and sets the
        /// head to whether every run row is liable, clearing it if any is not. Example: head 20 not
        /// liable, row 21 at 120,000,000 and row 22 at 40,000,000. From row 20, row 21 becomes true
        /// and row 22 false; called later from row 22, the head becomes false.
        /// </summary>
        public void CheckDongConCaNhanPhaiNopThue(SheetView sView, int colSTT, int row, int colCaNhanThuocDienPhaiNopThue, int colVatNam, int colTuNgay, int colDenNgay, int colTongDoanhThuPhatSinhTrongNamTungCaNhan)
        {
            try
            {
                var tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                var denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay))
                    return;

                int dongDauTien = 0;
                int dongTiep = 0;
                var vatNam = sView.Cells[row - 1, colVatNam - 1].Text.Trim();
                // A head with both dates in the same year, or any flag other than "0", such as an
                // empty one, takes the else branch.
                if (vatNam == "0" && Appendix01Handler.splitDay(tuNgay)[2] != Appendix01Handler.splitDay(denNgay)[2])
                {
                    dongDauTien = row;
                    dongTiep = dongDauTien + 1;
                    vatNam = sView.Cells[dongTiep - 1, colVatNam - 1].Text.Trim();

                    while (vatNam == "1")
                    {
                        // The head's flag is only read in this branch, never written.
                        sView.Cells[dongTiep - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = Convert.ToDouble(sView.Cells[dongTiep - 1, colTongDoanhThuPhatSinhTrongNamTungCaNhan - 1].Value) > 100000000 || Convert.ToBoolean(sView.Cells[dongDauTien - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);

                        dongTiep++;
                        vatNam = sView.Cells[dongTiep - 1, colVatNam - 1].Text.Trim();
                    }
                }
                else
                {
                    dongTiep = row;
                    bool flag = true;
                    int dongCong = 0;
                    // When the row itself is not flagged "1", the walk does not move and the row
                    // is treated as the head.
                    while (vatNam == "1")
                    {
                        dongTiep--;
                        vatNam = sView.Cells[dongTiep - 1, colVatNam - 1].Text.Trim();
                    }

                    dongDauTien = dongTiep;
                    dongTiep = dongDauTien + 1;
                    vatNam = sView.Cells[dongTiep - 1, colVatNam - 1].Text.Trim();

                    while (vatNam == "1")
                    {
                        if (!Convert.ToBoolean(sView.Cells[dongTiep - 1, colCaNhanThuocDienPhaiNopThue - 1].Value))
                        {
                            flag = false;
                        }
                        dongCong++;
                        dongTiep++;
                        vatNam = sView.Cells[dongTiep - 1, colVatNam - 1].Text.Trim();
                    }
                    // A head with no flagged rows directly below it is left unchanged.
                    if (dongCong > 0)
                    {
                        sView.Cells[dongDauTien - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = flag;
                    }
                }


            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and flags already written in the run keep
                // their new values.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region

        /// <summary>
        /// Works like TongDoanhThuPhatSinhTrongKyCuaToKhai, with the same sections and row filters,
        /// but sums each row's taxable revenue instead of its contract value and writes into the
        /// cell described by rowCellCt24ToKhai. Rows whose taxable revenue is 0, as
        /// DoanhThuTinhTheTrongKy writes for non-liable rows, add nothing. After writing, it runs
        /// TinhChiTieu25_TK and then TinhChiTieu26_TK on the declaration spread.
        /// </summary>
        public void TongDoanhThuTinhThueCuaToKhai(SheetView sViewToKhai, SheetView sViewPL, HTKKPeriodInfo PeriodInfo, HTKKCMCCellInfo rowCellCt24ToKhai,
           Dictionary<string, List<int>> cacHopDong, int colTemVatNam, int colDoanhThuTinhTheTrongKy, int colTuNgay, int colDenNgay, int colMaHD)
        {
            try
            {
                double tongDTTrongKy = 0;
                #region Tờ khai
                if (_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D"))
                {
                    foreach (var hopDong in cacHopDong)
                    {
                        for (int i = 0; i < hopDong.Value.Count; i++)
                        {
                            var dongSub = hopDong.Value[i];

                            var vatNam = sViewPL.Cells[dongSub - 1, colTemVatNam - 1].Text.Trim();
                            if (vatNam == "1")
                                continue;

                            var tuNgay = sViewPL.Cells[dongSub - 1, colTuNgay - 1].Text.Trim();
                            var denNgay = sViewPL.Cells[dongSub - 1, colDenNgay - 1].Text.Trim();
                            var maHD = sViewPL.Cells[dongSub - 1, colMaHD - 1].Text.Trim();
                            var dtTinhThueTrongKy = Convert.ToDouble(sViewPL.Cells[dongSub - 1, colDoanhThuTinhTheTrongKy - 1].Value);
                            if (string.IsNullOrEmpty(maHD) || string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || maHD == MA_HOP_DONG || dtTinhThueTrongKy == 0)
                                continue;

                            if (!string.IsNullOrEmpty(tuNgay) && PeriodInfo.KieuKy == "Y" && PeriodInfo.Nam == Appendix01Handler.splitDay(tuNgay)[2])
                            {
                                tongDTTrongKy += dtTinhThueTrongKy;
                            }
                            else if (PeriodInfo.KieuKy == "D_D" && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                            {
                                tongDTTrongKy += dtTinhThueTrongKy;
                            }
                        }
                    }
                }
                #endregion

                #region Phụ lục
                // Runs only when the section above did not, and it also handles M and Q periods.
                if (_ToKhaiInfo.SheetInfos[2] != null && !(_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D")))
                {
                    foreach (var hopDong in cacHopDong)
                    {
                        for (int i = 0; i < hopDong.Value.Count; i++)
                        {
                            var dongSub = hopDong.Value[i];
                            var vatNam = sViewPL.Cells[dongSub - 1, colTemVatNam - 1].Text.Trim();
                            if (vatNam == "1")
                                continue;

                            var tuNgay = sViewPL.Cells[dongSub - 1, colTuNgay - 1].Text.Trim();
                            var denNgay = sViewPL.Cells[dongSub - 1, colDenNgay - 1].Text.Trim();
                            var maHD = sViewPL.Cells[dongSub - 1, colMaHD - 1].Text.Trim();
                            var thanhTien = Convert.ToDouble(sViewPL.Cells[dongSub - 1, colDoanhThuTinhTheTrongKy - 1].Value);
                            if (string.IsNullOrEmpty(maHD) || string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || maHD == MA_HOP_DONG || thanhTien == 0)
                                continue;

                            // Computed before the period type is tested. A non-numeric month or
                            // year part throws, so neither the ct24 cell nor the two follow-up
                            // calls happen.
                            List<string> quy = GeneralFunctions.GetQuyByNamTC(int.Parse(Appendix01Handler.splitDay(tuNgay)[1]), int.Parse(Appendix01Handler.splitDay(tuNgay)[2]), "01/01");

                            if (PeriodInfo.KieuKy == "Y" && PeriodInfo.Nam == Appendix01Handler.splitDay(tuNgay)[2])
                            {
                                tongDTTrongKy += thanhTien;
                            }
                            else if (PeriodInfo.KieuKy == "D_D" && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                            {
                                tongDTTrongKy += thanhTien;
                            }
                            else if (PeriodInfo.KieuKy == "M" && PeriodInfo.Thang == Appendix01Handler.splitDay(tuNgay)[1] && PeriodInfo.Nam == Appendix01Handler.splitDay(tuNgay)[2])
                            {
                                tongDTTrongKy += thanhTien;
                            }
                            else if (PeriodInfo.KieuKy == "Q" && PeriodInfo.Nam == Appendix01Handler.splitDay(tuNgay)[2] && int.Parse(PeriodInfo.Quy) == int.Parse(quy[0]))
                            {
                                tongDTTrongKy += thanhTien;
                            }
                        }
                    }
                }

                #endregion
                sViewToKhai.Cells[rowCellCt24ToKhai.CellTemplate.RowIndex - 1, rowCellCt24ToKhai.CellTemplate.ColIndex - 1].Value = tongDTTrongKy;

                // Runs only after the ct24 cell has been written, and before TinhChiTieu26_TK.
                TinhChiTieu25_TK(sViewToKhai.FpSpread, _ToKhaiInfo);
                TinhChiTieu26_TK(sViewToKhai.FpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Các sự kiện phím tắt

        /// <summary>
        /// Acts only on F6; other keys do nothing. The row index is lowered by one, and the index
        /// of column F from HTKKFile.ColumnLettersToIndex is passed to KeyPressF6_Pl01_1 for the
        /// TO_KHAI sheet or KeyPressF6_Pl01_2 for PHU_LUC_1. Other sheets do nothing. Unlike the
        /// other methods here, there is no catch, so exceptions from those handlers reach the
        /// caller.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e, Keys keyData)
        {
            if (keyData == Keys.F6)
            {
                idxRow--;
                var colMaHopDong1 = HTKKFile.ColumnLettersToIndex("F");
                if (idxSheet == (int)HTKKEnums.SheetPL01_TT40_NCKT_274.TO_KHAI)
                    KeyPressF6_Pl01_1(winFpSpread, ToKhaiInfo, idxSheet, idxRow, colMaHopDong1, e, keyData);

                if (idxSheet == (int)HTKKEnums.SheetPL01_TT40_NCKT_274.PHU_LUC_1)
                    KeyPressF6_Pl01_2(winFpSpread, ToKhaiInfo, idxSheet, idxRow, colMaHopDong1, e, keyData);
            }
        }

        #endregion
    }
}
