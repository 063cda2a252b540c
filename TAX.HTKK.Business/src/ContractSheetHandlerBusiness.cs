/*
 * Computes the figures of the PL_1 contract grid, a FarPoint SheetView, and writes them back into
 * its cells and into two cells of the declaration sheet. Contract groups arrive as a dictionary of
 * 1-based row lists: index 0 is the person's header row and the rest are contract rows, so every
 * cell access subtracts 1. The methods pass data through the grid rather than through return
 * values. Yearly totals feed the "must pay tax" flag, that flag decides the in-period taxable
 * revenue, and those columns are summed into the declaration, so the calls must run in that order
 * on the same columns. Each method except KeyPress logs and swallows any exception, which can
 * leave cells written up to the failing row.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler
    {
        #region [ PL_1 ]

        /// <summary>
        /// Tổng doanh thu phát sinh trong năm để xét điều kiện hộ gia đình, cá nhân kinh doanh phải nộp thay thuế
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="cacHopDong"></param>
        /// <param name="colNamTinhThue"></param>
        /// <param name="colTongGiaTriHD"></param>
        /// <param name="colTongDoanhThuPhatSinhTrongNam"></param>
        public void TongDoanhThuPhatSinhTrongNam(SheetView sView, Dictionary<string, List<int>> cacHopDong, int colNamTinhThue, int colTongGiaTriHD, int colTongDoanhThuPhatSinhTrongNam, int colSTT, int colMST)
        {
            try
            {
                // Running totals keyed per person and tax year, filled in the first pass and read
                // back in the second.
                Dictionary<string, double> sumTongDoanhThuPhatSinhTrongNam = new Dictionary<string, double>();
                foreach (var in1 in cacHopDong)
                {
                    var List = in1;
                    // The group's list must hold at least the header row; an empty list throws
                    // here and the catch below ends the whole method.
                    var rowFirst = List.Value[0];
                    // The tax code is taken from the person's first row. If colMST is 0 (no tax
                    // code column) the key is the year alone. A blank tax code keys on the
                    // contract group, so people without a tax code are not summed together.
                    var MST = colMST > 0 ? sView.Cells[rowFirst - 1, colMST - 1].Text.Trim() : "";
                    // Starts at 1 so the header row is never summed and never overwritten.
                    for (int i = 1; i < List.Value.Count; i++)
                    {
                        var row = List.Value[i];
                        var namTinhThue = sView.Cells[row - 1, colNamTinhThue - 1].Text.Trim();
                        if (string.IsNullOrEmpty(namTinhThue))
                        {
                            // A row without a tax year adds nothing to any total; the second pass
                            // writes "0" into it.
                            continue;
                        }
                        var tongGiaTriHD = Convert.ToDouble(sView.Cells[row - 1, colTongGiaTriHD - 1].Value);
                        if (tongGiaTriHD == 0)
                        {
                            continue;
                        }
                        //Mỗi cá nhân là duy nhất
                        var key = !string.IsNullOrEmpty(MST) ? GeneralFunctions.FormatKey(MST, namTinhThue) : colMST > 0 ? GeneralFunctions.FormatKey(in1.Key, namTinhThue) : namTinhThue;
                        // Rows of the same person and year add up. For example, contract values of
                        // 60,000,000 and 50,000,000 under one key end as 110,000,000.
                        if (sumTongDoanhThuPhatSinhTrongNam.ContainsKey(key))
                        {
                            sumTongDoanhThuPhatSinhTrongNam[key] = sumTongDoanhThuPhatSinhTrongNam[key] + tongGiaTriHD;
                        }
                        else
                        {
                            sumTongDoanhThuPhatSinhTrongNam.Add(key, tongGiaTriHD);
                        }

                    }
                }
                // The second pass also runs when nothing was summed, so old totals are reset.
                if (cacHopDong.Count > 0)
                {
                    // Writes each row's person-year total, not the row's own value, so all
                    // contract rows of one person and year show the same figure.
                    foreach (var in2 in cacHopDong)
                    {
                        var List = in2;
                        var rowFirst = List.Value[0];
                        var MST = colMST > 0 ? sView.Cells[rowFirst - 1, colMST - 1].Text.Trim() : "";
                        for (int i = 1; i < List.Value.Count; i++)
                        {
                            var row = List.Value[i];
                            var namTinhThue = sView.Cells[row - 1, colNamTinhThue - 1].Text.Trim();
                            if (string.IsNullOrEmpty(namTinhThue))
                            {
                                // A blank year clears any earlier figure in the row to "0" rather
                                // than leaving it.
                                sView.Cells[row - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = "0";
                            }
                            else
                            {
                                //Mỗi cá nhân là duy nhất
                                var key = !string.IsNullOrEmpty(MST) ? GeneralFunctions.FormatKey(MST, namTinhThue) : colMST > 0 ? GeneralFunctions.FormatKey(in2.Key, namTinhThue) : namTinhThue;
                                // A key can be missing even with a year present, when every row
                                // for it had a zero value. Those rows also get "0".
                                if (sumTongDoanhThuPhatSinhTrongNam.ContainsKey(key))
                                    sView.Cells[row - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = sumTongDoanhThuPhatSinhTrongNam[key].ToString();
                                else
                                    sView.Cells[row - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = "0";
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and not rethrown, so the caller
                // carries on with whatever was written.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the "must pay tax" flag on each contract row from the yearly total that
        /// TongDoanhThuPhatSinhTrongNam writes, then adjusts the flags of VAT-year rows from their
        /// neighbours. A final pass calls Neu1Trong2DongVatNamTichThiDongTrenAnTheo on every
        /// contract row once all flags are in place.
        /// </summary>
        public void CaNhanPhaiNopThue(SheetView sView, Dictionary<string, List<int>> cacHopDong, HTKKPeriodInfo PeriodInfo, int colMaHD, int colDoanhThuBinhQuanThang, int colTongDoanhThuPhatSinhTrongNam, int colSTT, int colCaNhanThuocDienPhaiNopThue, int colTuNgay, int colDenNgay, int colTemVatNam)
        {
            try
            {
                Dictionary<string, double> thanhToanHo = new Dictionary<string, double>();
                foreach (var in1 in cacHopDong)
                {
                    var List = in1;
                    var rowFirst = List.Value[0];
                    for (int i = 1; i < List.Value.Count; i++)
                    {
                        var row = List.Value[i];
                        var maHD = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                        // A blank contract code skips the row completely, including the VAT-year
                        // step below.
                        if (string.IsNullOrEmpty(maHD))
                        {
                            continue;
                        }
                        // Read before the branch because the VAT-year step also applies to rows
                        // whose code equals MA_HOP_DONG.
                        var temVatNam = sView.Cells[row - 1, colTemVatNam - 1].Text.Trim();
                        // Rows coded MA_HOP_DONG keep whatever flag they already have; only other
                        // rows are recomputed.
                        if (maHD != MA_HOP_DONG)
                        {
                            var doanhThuBinhQuaThang = Convert.ToDouble(sView.Cells[row - 1, colDoanhThuBinhQuanThang - 1].Value);
                            var tongDoanhThuPhatSinhTrongNam = Convert.ToDouble(sView.Cells[row - 1, colTongDoanhThuPhatSinhTrongNam - 1].Value);
                            // This continue also skips the VAT-year step, so a row with a zero
                            // monthly average or zero yearly total is left untouched.
                            if (doanhThuBinhQuaThang == 0 || tongDoanhThuPhatSinhTrongNam == 0)
                            {
                                continue;
                            }
                            string tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                            string denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                            // ParseExact needs exactly dd/MM/yyyy. Any other text throws, and the
                            // catch ends the method, leaving every later row unprocessed.
                            DateTime tuNgayTime = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                            DateTime denNgayTime = DateTime.ParseExact(denNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                            var denNgayCuaNamTruoc = new DateTime(denNgayTime.Year, 1, 1).AddDays(-1);

                            //Năm này
                            if (tongDoanhThuPhatSinhTrongNam > 100000000)
                            {
                                // The comparison is strict. A total of exactly 100,000,000 falls
                                // to the else branch, while 100,000,001 sets the flag.
                                sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                            }
                            else
                            {
                                // When data was loaded from Excel, the header row's flag is copied
                                // down instead of being cleared. Convert.ToBoolean gives false for
                                // a null header value.
                                sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = _nhapTuExcel ? Convert.ToBoolean(sView.Cells[rowFirst - 1, colCaNhanThuocDienPhaiNopThue - 1].Value) : false;
                            }
                        }

                        //Chỉ tính với những hợp đồng được đánh dấu là VAT năm
                        if (temVatNam == "1")
                        {
                            // Here row - 1 is the current row and row - 2 the row above, both
                            // 0-based. When both are VAT-year rows and both are flagged, the row
                            // two above the current one is flagged as well.
                            if (sView.Cells[row - 1, colTemVatNam - 1].Text == "1" && sView.Cells[row - 2, colTemVatNam - 1].Text == "1")
                                if (Convert.ToBoolean(sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value) && Convert.ToBoolean(sView.Cells[row - 2, colCaNhanThuocDienPhaiNopThue - 1].Value))
                                {
                                    // Only a contract row that is not coded MA_HOP_DONG can push
                                    // the flag up to the row two above.
                                    if (maHD != MA_HOP_DONG) //loại bỏ hợp đồng đầu năm
                                    {
                                        sView.Cells[row - 3, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                                    }
                                }
                        }
                    }
                }
                // A separate pass, so the helper sees the final flags of neighbouring rows rather
                // than half-updated ones.
                foreach (var in2 in cacHopDong)
                {
                    var List = in2;
                    for (int i = 1; i < List.Value.Count; i++)
                    {
                        var row = List.Value[i];
                        Neu1Trong2DongVatNamTichThiDongTrenAnTheo(sView, colSTT, colTemVatNam, row, colCaNhanThuocDienPhaiNopThue, colTuNgay, colDenNgay);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes the flag for the contract rows of a single group. A row whose yearly total is
        /// over 100,000,000 is flagged; any other row takes the header row's flag. Rows with a
        /// blank code or coded MA_HOP_DONG are left as they are.
        /// </summary>
        public void CaNhanPhaiNopThueNeuTichHD(SheetView sView, List<int> hopDong, int colMaHD, int colSTT, int colCaNhanThuocDienPhaiNopThue, int colTongDoanhThuPhatSinhTrongNamTungCN, int colTemVatNam, int colTuNgay, int colDenNgay)
        {
            try
            {
                int rowFirst = hopDong[0];
                // Read once before the loop as the default for rows under the threshold.
                // Convert.ToBoolean treats a null value as false.
                bool caNhanThuocPhaiNopThue = Convert.ToBoolean(sView.Cells[rowFirst - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);
                int dem = 0;
                for (int i = 1; i < hopDong.Count; i++)
                {
                    int row = hopDong[i];
                    var maHopDong = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                    if (string.IsNullOrEmpty(maHopDong))
                    {
                        continue;
                    }
                    var listSTT = sView.Cells[row - 1, colSTT - 1].Text.Trim().Split('.');
                    if (maHopDong != MA_HOP_DONG)
                    {
                        // Uses the strict > of CaNhanPhaiNopThue and CheckDongConCaNhanPhaiNopThue.
                        if (Convert.ToDouble(sView.Cells[row - 1, colTongDoanhThuPhatSinhTrongNamTungCN - 1].Value) > 100000000)
                            sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                        else
                            sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = caNhanThuocPhaiNopThue;

                    }
                    dem++;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes each contract row's taxable revenue for the period. A flagged row that is not
        /// coded MA_HOP_DONG gets its full contract value; any other row gets 0. The header row
        /// receives the sum of the flagged rows whose start and end dates share a year.
        /// </summary>
        public void DoanhThuTinhTheTrongKy(SheetView sView, Dictionary<string, List<int>> cacHopDong, int colMaHD, int colSTT, int colCaNhanThuocDienPhaiNopThue, int colDoanhThuTinhThueTrongKy, int colTongGiaTriHopDong, int colTuNgay, int colDenNgay)
        {
            try
            {

                foreach (var hopDong in cacHopDong)
                {
                    int rowFirst = hopDong.Value[0];
                    // Clears the header first, so if an exception stops the loop the header shows
                    // 0 rather than a stale sum.
                    sView.Cells[rowFirst - 1, colDoanhThuTinhThueTrongKy - 1].Value = 0;
                    double doanhThuTinhThueTrongKyTungKhach = 0;
                    for (int i = 1; i < hopDong.Value.Count; i++)
                    {
                        int row = hopDong.Value[i];
                        var mahd = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                        if (string.IsNullOrEmpty(mahd))
                        {
                            continue;
                        }

                        // Reads the flag that CaNhanPhaiNopThue or CaNhanPhaiNopThueNeuTichHD
                        // leaves in this column.
                        var caNhanThuocDienPhaiNopThue = Convert.ToBoolean(sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);

                        var tongGiaTriHopDong = Convert.ToDouble(sView.Cells[row - 1, colTongGiaTriHopDong - 1].Value);
                        var tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                        var denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                        // A row missing either date keeps its earlier value in the output column;
                        // it is neither cleared nor summed.
                        if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay))
                        {
                            continue;
                        }
                        if (mahd != MA_HOP_DONG && caNhanThuocDienPhaiNopThue == true)
                        {
                            // The row gets the whole contract value, even when the contract runs
                            // across years.
                            sView.Cells[row - 1, colDoanhThuTinhThueTrongKy - 1].Value = tongGiaTriHopDong;
                                // Index 2 of splitDay is the year part, as the comparisons with
                                // PeriodInfo.Nam use it. A contract that starts in one year and
                                // ends in the next still shows its value on its own row but is
                                // left out of the header's sum.
                                if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && splitDay(tuNgay)[2] == splitDay(denNgay)[2])
                                    doanhThuTinhThueTrongKyTungKhach += tongGiaTriHopDong;
                        }
                        else
                            sView.Cells[row - 1, colDoanhThuTinhThueTrongKy - 1].Value = 0;
                    }
                    // Overwrites the header's 0 with the sum gathered for this group.
                    sView.Cells[rowFirst - 1, colDoanhThuTinhThueTrongKy - 1].Value = doanhThuTinhThueTrongKyTungKhach;

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tính tổng doanh thu tính thuế trong kỳ của hợp đồng
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="hopDong"></param>
        /// <param name="colDoanhThuTinhThueTrongKy"></param>
        /// <param name="colTuNgay"></param>
        /// <param name="colDenNgay"></param>
        public void SumDoanhThuTinhTheTrongKy(SheetView sView, List<int> hopDong, int colDoanhThuTinhThueTrongKy, int colTuNgay, int colDenNgay)
        {
            try
            {
                
                double doanhThuTinhThueTrongKy = 0;
                // Index 0 is the header, the target of the sum, so it is skipped.
                for (int i = 1; i < hopDong.Count; i++)
                {
                    int row = hopDong[i];
                    var tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                    var denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                    if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay))
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && splitDay(tuNgay)[2] == splitDay(denNgay)[2])
                        doanhThuTinhThueTrongKy += Convert.ToDouble(sView.Cells[row - 1, colDoanhThuTinhThueTrongKy - 1].Value);
                }

                // An empty list throws here and is only logged, so no header is written.
                sView.Cells[hopDong[0] - 1, colDoanhThuTinhThueTrongKy - 1].Value = doanhThuTinhThueTrongKy;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds the contract code of one row, only when the row's status equals
        /// MA_HOP_DONG_KHAI_LAN_DAU and a start date is present. The code is the tax office code,
        /// the tax code (a 10-character code gets "000" appended), the start date with its slashes
        /// removed, and the person number padded to two digits, all joined by "_".
        /// </summary>
        public void TinhMaHopDong(SheetView sView, HTKKCMCTTinChungInfo TTinChung, int colTuNgay, int colMaHD1, int colSTT, int colMaTrangThaiHD, int colMaHopDong2, int row, HTKKCMCTableInfo table)
        {
            try
            {
                // STT has the form person.contract, so part 0 is the person number, for example
                // "7" from "7.2".
                var listSTT = sView.Cells[row - 1, colSTT-1].Text.Split('.');
                var maTrangThai = sView.Cells[row-1, colMaTrangThaiHD - 1].Text.Trim();

                // Each early return leaves any code already in the target cell unchanged.
                if (string.IsNullOrEmpty(maTrangThai))
                    return;

                
                // Slashes are removed before the empty check, so a date of dd/MM/yyyy becomes the
                // eight digits ddMMyyyy in the code.
                var tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Replace("/", "");
                if (string.IsNullOrEmpty(tuNgay))
                    return;
                if (maTrangThai != MA_HOP_DONG_KHAI_LAN_DAU) return;
                //Mã cơ quan thue + MST Người nộp thay + ngày hợp đồng + STT
                var maHD = TTinChung.maCQTNoiNop + "_" + (TTinChung.mst.Length == 10 ? TTinChung.mst + "000_" : TTinChung.mst + "_") + tuNgay + "_" + (listSTT[0].Length == 1 ? "0" + listSTT[0] : listSTT[0]);

                // Part 0 of STT is padded to two digits, so "7.2" gives "07" and "12.1" gives
                // "12".
                sView.Cells[row - 1, colMaHopDong2 - 1].Text = maHD;

                // The row height is adjusted after the text changes so the longer code fits the
                // cell.
                GeneralFunctions.SetRowHeight(sView, row);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Tổng doanh thu phát sinh trong kỳ PL_1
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
        public void TongDoanhThuPhatSinhTrongKyCuaToKhai(SheetView sViewToKhai, SheetView sViewPL, HTKKPeriodInfo PeriodInfo,
            HTKKCMCCellInfo rowCellCt23ToKhai, Dictionary<string, List<int>> cacHopDong, int colTemVatNam,
            int colTongGiaTriHopDong, int colTuNgay, int colDenNgay, int colMaHD)
        {
            try
            {
                double tongDoanhThuPhatSinhTrongKy = 0;

                // Sheet 1 only counts yearly ("Y") and D_D periods; the sheet 2 block below also
                // counts M and Q, and skips the periods that sheet 1 has already counted.
                if (_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D"))
                {
                    // Unlike the per-group methods, this loops over every row in the list
                    // including index 0. The header row is counted only if it passes the same
                    // checks as a contract row.
                    foreach (var add in cacHopDong)
                    {
                        var List = add;
                        foreach (var x in List.Value)
                        {
                            var row = x;
                            var temVatNam = sViewPL.Cells[row - 1, colTemVatNam - 1].Text.Trim();
                            // Rows marked as VAT-year are never counted in the period total.
                            if (temVatNam == "1")
                            {
                                continue;
                            }
                            var tuNgay = sViewPL.Cells[row - 1, colTuNgay - 1].Text.Trim();
                            var denNgay = sViewPL.Cells[row - 1, colDenNgay - 1].Text.Trim();
                            var maHD = sViewPL.Cells[row - 1, colMaHD - 1].Text.Trim();
                            var tongGiaTriHopDong = Convert.ToDouble(sViewPL.Cells[row - 1, colTongGiaTriHopDong - 1].Value);
                            // Rows with a blank code or a blank date, rows coded MA_HOP_DONG, and
                            // rows with a zero value are all skipped before any period test.
                            if (string.IsNullOrEmpty(maHD) || string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay)
                                || maHD == MA_HOP_DONG || tongGiaTriHopDong == 0)
                            {
                                continue;
                            }

                            // For a yearly period, only the start date's year counts. A contract
                            // starting in the declared year is counted in full even if it ends the
                            // next year.
                            if (!string.IsNullOrEmpty(tuNgay) && PeriodInfo.KieuKy == "Y" && PeriodInfo.Nam == splitDay(tuNgay)[2])
                            {
                                tongDoanhThuPhatSinhTrongKy += tongGiaTriHopDong;
                            }
                            else if (PeriodInfo.KieuKy == "D_D" && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                            {
                                tongDoanhThuPhatSinhTrongKy += tongGiaTriHopDong;
                            }
                        }
                    }
                }
                // The negated condition is true exactly when the first block did not run, so at
                // most one block adds to the total and no row is counted twice. With neither sheet
                // present, 0 is written.
                if (_ToKhaiInfo.SheetInfos[2] != null && !(_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D")))
                {
                    foreach (var List in cacHopDong)
                    {
                        foreach (var x in List.Value)
                        {
                            var row = x;
                            var temVatNam = sViewPL.Cells[row - 1, colTemVatNam - 1].Text.Trim();
                            if (temVatNam == "1")
                            {
                                continue;
                            }
                            var tuNgay = sViewPL.Cells[row - 1, colTuNgay - 1].Text.Trim();
                            var denNgay = sViewPL.Cells[row - 1, colDenNgay - 1].Text.Trim();
                            var maHD = sViewPL.Cells[row - 1, colMaHD - 1].Text.Trim();
                            var tongGiaTriHopDong = Convert.ToDouble(sViewPL.Cells[row - 1, colTongGiaTriHopDong - 1].Value);
                            if (string.IsNullOrEmpty(maHD) || string.IsNullOrEmpty(tuNgay) ||
                                string.IsNullOrEmpty(denNgay)
                                || maHD == MA_HOP_DONG || tongGiaTriHopDong == 0)
                            {
                                continue;
                            }
                            // The quarter comes from the start date's month and year with a year
                            // start of "01/01". int.Parse throws on a non-numeric part, which
                            // stops the method before the indicator 23 cell is written.
                            var quyNam = GeneralFunctions.GetQuyNamByThangNam(int.Parse(splitDay(tuNgay)[1]), int.Parse(splitDay(tuNgay)[2]), "01/01");

                            if (PeriodInfo.KieuKy == "Y" && PeriodInfo.Nam == splitDay(tuNgay)[2])
                            {
                                tongDoanhThuPhatSinhTrongKy += tongGiaTriHopDong;
                            }
                            else if (PeriodInfo.KieuKy == "D_D" && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                            {
                                tongDoanhThuPhatSinhTrongKy += tongGiaTriHopDong;
                            }
                            else if (PeriodInfo.KieuKy == "M" && PeriodInfo.Thang == splitDay(tuNgay)[1] &&
                                     PeriodInfo.Nam == splitDay(tuNgay)[2])
                            {
                                tongDoanhThuPhatSinhTrongKy += tongGiaTriHopDong;
                            }
                            else if (PeriodInfo.KieuKy == "Q" && PeriodInfo.Nam == splitDay(tuNgay)[2] && int.Parse(PeriodInfo.Quy)
                                     == int.Parse(quyNam.Keys.ToList()[0]))
                            {
                                tongDoanhThuPhatSinhTrongKy += tongGiaTriHopDong;
                            }
                        }
                    }
                }
                // The cell template holds 1-based positions, hence the - 1. The total is written
                // even when it is 0, replacing any earlier figure.
                sViewToKhai.Cells[rowCellCt23ToKhai.CellTemplate.RowIndex - 1, rowCellCt23ToKhai.CellTemplate.ColIndex - 1].Value =
                    tongDoanhThuPhatSinhTrongKy;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Works on one 1-based row and its neighbours. In the 0-based grid, row - 1 is the current
        /// row, row is the next row and row + 1 the one after; rows count as one person when their
        /// STT parts before the dot match. Three separate checks can rewrite the flags of the rows
        /// after or above the current one.
        /// </summary>
        public void CheckDongConCaNhanPhaiNopThue(SheetView sView, int colSTT, int row, int colCaNhanThuocDienPhaiNopThue,
            int colVatNam, int colTuNgay, int colDenNgay, int colTongDoanhThuPhatSinhTrongNamTungCaNhan)
        {
            try
            {
                // nếu chưa nhập ngày thì bỏ qua
                var tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                var denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                // With either date missing, no neighbouring flag is touched.
                if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay))
                    return;
                var stt = sView.Cells[row - 1, colSTT - 1].Text.Trim();
                // The two rows below the current one, used by the first check.
                var stt1 = sView.Cells[row, colSTT - 1].Text.Trim();
                var stt2 = sView.Cells[row + 1, colSTT - 1].Text.Trim();
                var vatNam1 = sView.Cells[row, colVatNam - 1].Text.Trim();
                var vatNam2 = sView.Cells[row + 1, colVatNam - 1].Text.Trim();

                // First check: the current contract spans two years and the next two rows are
                // VAT-year rows of the same person, as with STT values "4.1", "4.2" and "4.3".
                if (splitDay(tuNgay)[2] != splitDay(denNgay)[2] && vatNam1 == "1" && vatNam2 == "1"
                    && stt.Split('.')[0] == stt1.Split('.')[0] && stt.Split('.')[0] == stt2.Split('.')[0])
                {
                    // The next row is flagged when its own yearly total is over 100,000,000, or
                    // when the current row is flagged.
                    sView.Cells[row, colCaNhanThuocDienPhaiNopThue - 1].Value = Convert.ToDouble(sView.Cells[row, colTongDoanhThuPhatSinhTrongNamTungCaNhan - 1].Value) > 100000000 ||
                                                                                Convert.ToBoolean(sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);
                    // The row after is set to true when over the threshold; otherwise it receives
                    // the current row's raw flag value unconverted.
                    sView.Cells[row + 1, colCaNhanThuocDienPhaiNopThue - 1].Value = Convert.ToDouble(sView.Cells[row + 1, colTongDoanhThuPhatSinhTrongNamTungCaNhan - 1].Value) > 100000000 ?
                                                                                                    true : sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value;
                }

                // Second check: it uses the row above (row - 2), the current row and the next row
                // (row).
                var stt10 = sView.Cells[row - 2, colSTT - 1].Text.Trim();
                var stt11 = sView.Cells[row - 1, colSTT - 1].Text.Trim();
                var stt12 = sView.Cells[row, colSTT - 1].Text.Trim();
                var vatNam10 = sView.Cells[row - 2, colVatNam - 1].Text.Trim();
                var vatNam11 = sView.Cells[row, colVatNam - 1].Text.Trim();

                // Applies when the current contract is within one year, the row above is not a
                // VAT-year row, the next row is, and all three rows belong to the same person.
                if (
                    splitDay(tuNgay)[2] == splitDay(denNgay)[2]
                    && vatNam10 == "0" && vatNam11 == "1"
                    && stt10.Split('.')[0] == stt11.Split('.')[0] && stt10.Split('.')[0] == stt12.Split('.')[0]
                    )
                {
                    // The expression (a == b) && a is true only when both the current and next
                    // flags are true, so the row above is flagged only if both are.
                    sView.Cells[row - 2, colCaNhanThuocDienPhaiNopThue - 1].Value = Convert.ToBoolean(sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value)
                                                                                        == Convert.ToBoolean(sView.Cells[row, colCaNhanThuocDienPhaiNopThue - 1].Value) &&
                                                                                    Convert.ToBoolean(sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);
                }
                // Third check: it uses the row two above (row - 3), the row above and the current
                // row, with the VAT-year marks of the row above and the current row.
                var stt20 = sView.Cells[row - 3, colSTT - 1].Text.Trim();
                var stt21 = sView.Cells[row - 2, colSTT - 1].Text.Trim();
                var stt22 = sView.Cells[row - 1, colSTT - 1].Text.Trim();
                var vatNam20 = sView.Cells[row - 2, colVatNam - 1].Text.Trim();
                var vatNam21 = sView.Cells[row - 1, colVatNam - 1].Text.Trim();

                if (
                    splitDay(tuNgay)[2] == splitDay(denNgay)[2]
                    && vatNam20 == "1" && vatNam21 == "1"
                    && stt20.Split('.')[0] == stt21.Split('.')[0] && stt20.Split('.')[0] == stt22.Split('.')[0]
                    )
                {
                    // When the row above and the current row are both VAT-year rows of the same
                    // person, the row two above is flagged only if both of them are flagged.
                    sView.Cells[row - 3, colCaNhanThuocDienPhaiNopThue - 1].Value = Convert.ToBoolean(sView.Cells[row - 2, colCaNhanThuocDienPhaiNopThue - 1].Value)
                                                                                    == Convert.ToBoolean(sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value) &&
                                                                                 Convert.ToBoolean(sView.Cells[row - 2, colCaNhanThuocDienPhaiNopThue - 1].Value);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tổng doanh thu tính thuế kỳ này PL_1
        /// </summary>
        /// <param name="sViewToKhai"></param>
        /// <param name="sViewPL"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="rowCellCt24ToKhai"></param>
        /// <param name="cacHopDong"></param>
        /// <param name="colTemVatNam"></param>
        /// <param name="colDoanhThuTinhTheTrongKy"></param>
        /// <param name="colTuNgay"></param>
        /// <param name="colDenNgay"></param>
        /// <param name="colMaHD"></param>
        public void TongDoanhThuTinhThueCuaToKhai(SheetView sViewToKhai, SheetView sViewPL, HTKKPeriodInfo PeriodInfo,
            HTKKCMCCellInfo rowCellCt24ToKhai, Dictionary<string, List<int>> cacHopDong, int colTemVatNam,
            int colDoanhThuTinhTheTrongKy, int colTuNgay, int colDenNgay, int colMaHD)
        {
            try
            {
                double doanhThuTinhTheTrongKy = 0;

                if (_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D"))
                {
                    foreach (var add in cacHopDong)
                    {
                        var List = add;
                        foreach (var x in List.Value)
                        {
                            var row = x;
                            var temVatNam = sViewPL.Cells[row - 1, colTemVatNam - 1].Text.Trim();
                            if (temVatNam == "1")
                            {
                                continue;
                            }
                            var tuNgay = sViewPL.Cells[row - 1, colTuNgay - 1].Text.Trim();
                            var denNgay = sViewPL.Cells[row - 1, colDenNgay - 1].Text.Trim();
                            var maHD = sViewPL.Cells[row - 1, colMaHD - 1].Text.Trim();
                            // Unflagged rows hold 0 here after DoanhThuTinhTheTrongKy, so the zero
                            // check below drops them from the total.
                            var doanhThuTinhThueTrongKy = Convert.ToDouble(sViewPL.Cells[row - 1, colDoanhThuTinhTheTrongKy - 1].Value);
                            if (string.IsNullOrEmpty(maHD) || string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay)
                                || maHD == MA_HOP_DONG || doanhThuTinhThueTrongKy == 0)
                            {
                                continue;
                            }

                            if (PeriodInfo.KieuKy == "Y" && PeriodInfo.Nam == splitDay(tuNgay)[2])
                            {
                                doanhThuTinhTheTrongKy += doanhThuTinhThueTrongKy;
                            }
                            else if (PeriodInfo.KieuKy == "D_D" && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                            {
                                doanhThuTinhTheTrongKy += doanhThuTinhThueTrongKy;
                            }
                        }
                    }
                }
                // As with indicator 23, this runs only when the first block did not, so no row is
                // added twice.
                if (_ToKhaiInfo.SheetInfos[2] != null && !(_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D")))
                {
                    foreach (var List in cacHopDong)
                    {
                        foreach (var x in List.Value)
                        {
                            var row = x;
                            var temVatNam = sViewPL.Cells[row - 1, colTemVatNam - 1].Text.Trim();
                            if (temVatNam == "1")
                            {
                                continue;
                            }
                            var tuNgay = sViewPL.Cells[row - 1, colTuNgay - 1].Text.Trim();
                            var denNgay = sViewPL.Cells[row - 1, colDenNgay - 1].Text.Trim();
                            var maHD = sViewPL.Cells[row - 1, colMaHD - 1].Text.Trim();
                            var doanhThuTinhThueTrongKy = Convert.ToDouble(sViewPL.Cells[row - 1, colDoanhThuTinhTheTrongKy - 1].Value);
                            if (string.IsNullOrEmpty(maHD) || string.IsNullOrEmpty(tuNgay) ||
                                string.IsNullOrEmpty(denNgay)
                                || maHD == MA_HOP_DONG || doanhThuTinhThueTrongKy == 0)
                            {
                                continue;
                            }
                            // A non-numeric month or year throws here; the method then stops
                            // without writing indicator 24 or calling the two recalculations.
                            var quyNam = GeneralFunctions.GetQuyNamByThangNam(int.Parse(splitDay(tuNgay)[1]), int.Parse(splitDay(tuNgay)[2]), "01/01");

                            if (PeriodInfo.KieuKy == "Y" && PeriodInfo.Nam == splitDay(tuNgay)[2])
                            {
                                doanhThuTinhTheTrongKy += doanhThuTinhThueTrongKy;
                            }
                            else if (PeriodInfo.KieuKy == "D_D" && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                            {
                                doanhThuTinhTheTrongKy += doanhThuTinhThueTrongKy;
                            }
                            else if (PeriodInfo.KieuKy == "M" && PeriodInfo.Thang == splitDay(tuNgay)[1] &&
                                     PeriodInfo.Nam == splitDay(tuNgay)[2])
                            {
                                doanhThuTinhTheTrongKy += doanhThuTinhThueTrongKy;
                            }
                            else if (PeriodInfo.KieuKy == "Q" && PeriodInfo.Nam == splitDay(tuNgay)[2] && int.Parse(PeriodInfo.Quy)
                                     == int.Parse(quyNam.Keys.ToList()[0]))
                            {
                                doanhThuTinhTheTrongKy += doanhThuTinhThueTrongKy;
                            }
                        }
                    }
                }


                // Written before the two calls below, which run only if everything up to here
                // succeeded.
                sViewToKhai.Cells[rowCellCt24ToKhai.CellTemplate.RowIndex - 1, rowCellCt24ToKhai.CellTemplate.ColIndex - 1].Value =
                    doanhThuTinhTheTrongKy;

                #region [ Tính Chi tiêu 25 Tk Tổng thuế GTGT đã nộp nếu trả có giá trị âm)]

                // Called with the declaration sheet's spread control instead of the SheetView.
                TinhChiTieu25_TK(sViewToKhai.FpSpread);
                #endregion

                #region [ Tính Chi tiêu 26 Tk Tổng số thuế nộp ở tỉnh khác]
                TinhChiTieu26_TK(sViewToKhai.FpSpread);

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region [ F6 ]

        /// <summary>
        /// Handles only F6; every other key passes through with no effect. The handler gets the row
        /// decremented by one and the index of column F in place of the clicked column, and only
        /// sheets 1 and 2 have handlers. There is no try/catch here, so exceptions from the
        /// handlers reach the caller.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e, Keys keyData)
        {
           
            if (keyData == Keys.F6)
            {
                // Decremented once here, before either handler receives it.
                idxRow -= 1;
               // The clicked column is ignored; both handlers always receive column F's index.
               var  idxColF6 = HTKKFile.ColumnLettersToIndex("F");
                if (idxSheet == 1)
                    KeyPressF6_Pl01_1(winFpSpread, ToKhaiInfo, idxSheet, idxRow, idxColF6, e, keyData);
                if (idxSheet == 2)
                    KeyPressF6_Pl01_2(winFpSpread, ToKhaiInfo, idxSheet, idxRow, idxColF6, e, keyData);
            }
        }
        #endregion
    }
}
