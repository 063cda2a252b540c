/*
 * Checks and computes the rental contract rows of a FarPoint spreadsheet declaration. Rows are
 * grouped into contracts by the part of STT before the first '.', and the first row of each group
 * is taken as the contract header with the rest as its periods. Date checks compare a period with
 * the next period or with its header, and they mark failing cells pink with the given message.
 * TinhTongGiaTriHD prices one period at a time from its dates and monthly price and adds the
 * result onto the header; the header sum, monthly average, yearly total per tax code and tax flag
 * are then derived in turn, with later steps reading cells that earlier ones wrote. Column numbers
 * are one-based and shifted by one when read, and rows are one-based too except in
 * CheckCungHDCacKyPhaiLienTiep. Every method but SumTinhTongGiaTriHD logs exceptions instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using System.Reflection;
using System.Globalization;


namespace TAX.HTKK.Business
{
    public partial class ContractCatalog
    {
        #region 4.4 Kiem tra du lieu tren to khai
        /// <summary>
        /// Compares row with row+1, so the caller must not pass the last data row. A row whose
        /// contract code equals MA_HOP_DONG is skipped. When the next row's STT has a different
        /// part before the first '.' it belongs to another contract, and the check passes.
        /// </summary>
        public bool CheckCungHDCacKyPhaiLienTiep(FarPoint.Win.Spread.SheetView sView, Utilities.Entity.HTKKCMCSheetInfo sheet, int row, int colMaHD, int colSTT, int colTuNgay, int colDenNgay, int colTemVatNam, int colNamTinhThue, string errorKyKeTiepLonHonKyBatDau, string errorKyThanhToanPhaiLienTiepNhau)
        {
            // Any exception, such as a date not in dd/MM/yyyy form, is logged by the catch and the
            // method then returns true, so an unparsable row passes the check.
            try
            {
                // Unlike the other methods here, row is used directly as the grid's zero-based
                // index; only the columns are shifted by one.
                string maHopDong = sView.Cells[row, colMaHD - 1].Text.Trim();
                if (maHopDong == MA_HOP_DONG) return true;

                // Only the part of STT before the first '.' is compared, so "2" and "2.1" belong
                // to the same contract while 1 and 12 do not.
                if (!string.IsNullOrEmpty(sView.Cells[row + 1, colSTT - 1].Text))
                    if (sView.Cells[row, colSTT - 1].Text.Trim().Split('.')[0] != sView.Cells[row + 1, colSTT - 1].Text.Trim().Split('.')[0])
                        return true;

                // The STT test above reads row + 1 only when that cell is not empty, so an empty
                // STT on the next row falls through to the date checks.
                string tuNgay = sView.Cells[row, colTuNgay - 1].Text.Trim();
                string denNgay = sView.Cells[row, colDenNgay - 1].Text.Trim();
                string tuNgay1 = sView.Cells[row + 1, colTuNgay - 1].Text.Trim();
                string denNgay1 = sView.Cells[row + 1, colDenNgay - 1].Text.Trim();
                // The marker that decides whether continuity is required is read from the next
                // row, not the current one.
                string temVatNam = sView.Cells[row + 1, colTemVatNam - 1].Text.Trim();
                string namTinhThue = sView.Cells[row + 1, colNamTinhThue - 1].Text.Trim();
                // A missing date on either row leaves nothing to compare, so the row passes
                // without any cell being marked.
                if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || string.IsNullOrEmpty(tuNgay1) || string.IsNullOrEmpty(denNgay1))
                    return true;

                DateTime dtTuNgay = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime dtDenNgay = DateTime.ParseExact(denNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime dtTuNgay1 = DateTime.ParseExact(tuNgay1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime dtDenNgay1 = DateTime.ParseExact(denNgay1, "dd/MM/yyyy", CultureInfo.CurrentCulture);

                // A period whose start is after its own end is marked on both date cells of the
                // current row.
                if (DateTime.Compare(dtTuNgay, dtDenNgay) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, row, colTuNgay - 1, errorKyKeTiepLonHonKyBatDau);
                    HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyKeTiepLonHonKyBatDau);
                    return false;
                }

                // When the next row's marker is "1", the gap check is skipped. Otherwise the next
                // start must be exactly one day after this end: 31/03/2024 followed by 01/04/2024
                // passes, while 02/04/2024 or 31/03/2024 fails and marks this row's end and the
                // next row's start.
                if (temVatNam != "1")
                    if (DateTime.Compare(dtDenNgay.AddDays(1), dtTuNgay1) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyThanhToanPhaiLienTiepNhau);
                        HTKKFile.SetNodeBackGroundPink(sView, row + 1, colTuNgay - 1, errorKyThanhToanPhaiLienTiepNhau);
                        return false;
                    }

                // This check is reached only when both earlier checks pass, because each failure
                // returns at once.
                if (DateTime.Compare(dtTuNgay1, dtDenNgay1) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, row, colTuNgay - 1, errorKyKeTiepLonHonKyBatDau);
                    HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyKeTiepLonHonKyBatDau);
                    return false;
                }

            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            // Reached when all checks pass or after a logged exception.
            return true;
        }

        /// <summary>
        /// Checks one period row against its contract header row, both given as one-based row
        /// numbers. The period must start on or after the contract start, end on or before the
        /// contract end, and not start after it ends. The checks run in that order and stop at the
        /// first failure, which marks the offending cells pink with its message and returns false.
        /// A logged exception gives true.
        /// </summary>
        public bool CheckDenNgayNhoHonTuNgay(SheetView sView, int rowHD, int rowKy, int colTuNgay, int colDenNgay, string errorDenNgayPhaiLonHonTuNgay, string errorTuNgayKyLonHonTuNgayHD, string errorDenNgayKyNhoHonDenNgayHD, bool tuDongXoaThongBao, int colTemVatNam)
        {
            try
            {
                string tuNgay1 = sView.Cells[rowHD - 1, colTuNgay - 1].Text.Trim();
                string denNgay1 = sView.Cells[rowHD - 1, colDenNgay - 1].Text.Trim();

                string tuNgay2 = sView.Cells[rowKy - 1, colTuNgay - 1].Text.Trim();
                string denNgay2 = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();
                // If any of the four dates is empty, the method returns before clearing old marks,
                // so earlier messages on the period row stay.
                if (string.IsNullOrEmpty(tuNgay2) || string.IsNullOrEmpty(denNgay2) || string.IsNullOrEmpty(tuNgay1) || string.IsNullOrEmpty(denNgay1))
                    return true;

                string temvatnam = sView.Cells[rowKy - 1, colTemVatNam - 1].Text.Trim();

                // Old marks on the period's date cells are cleared before checking, so a corrected
                // row loses its pink state. Rows with marker "1" go through
                // RemoveValidateBackGround and all other rows through RemoveValidate.
                if (tuDongXoaThongBao)
                {
                    if (temvatnam != "1")
                    {
                        HTKKFile.RemoveValidate(sView, rowKy - 1, colTuNgay - 1);
                        HTKKFile.RemoveValidate(sView, rowKy - 1, colDenNgay - 1);
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(sView, rowKy - 1, colTuNgay - 1);
                        HTKKFile.RemoveValidateBackGround(sView, rowKy - 1, colDenNgay - 1);
                    }
                }


                DateTime dtTuNgay1 = DateTime.ParseExact(tuNgay1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime dtDenNgay1 = DateTime.ParseExact(denNgay1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime dtTuNgay2 = DateTime.ParseExact(tuNgay2, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime dtDenNgay2 = DateTime.ParseExact(denNgay2, "dd/MM/yyyy", CultureInfo.CurrentCulture);

                // Example: a contract from 01/01/2024 to 31/12/2024 with a period starting
                // 15/12/2023 fails here, and only the period's start cell is marked.
                if (DateTime.Compare(dtTuNgay1, dtTuNgay2) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colTuNgay - 1, errorTuNgayKyLonHonTuNgayHD);
                    return false;
                }

                // Under that same contract, a period ending 15/01/2025 fails here, and only the
                // period's end cell is marked.
                if (DateTime.Compare(dtDenNgay2, dtDenNgay1) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colDenNgay - 1, errorDenNgayKyNhoHonDenNgayHD);
                    return false;
                }

                if (DateTime.Compare(dtTuNgay2, dtDenNgay2) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colTuNgay - 1, errorDenNgayPhaiLonHonTuNgay);
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colDenNgay - 1, errorDenNgayPhaiLonHonTuNgay);
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        /// <summary>
        /// Groups the sheet's data rows into contracts by the part of STT before the first '.', so
        /// "3", "3.1" and "3.2" share the key "3". Each table is walked from its template start
        /// row, one row per stored row value, and the lists hold one-based row numbers in sheet
        /// order. Rows with an empty STT are skipped. The methods below take each list's first
        /// entry as the contract header and the rest as its periods.
        /// </summary>
        public Dictionary<string, List<int>> LayCacHangCungHopDong(FarPoint.Win.Spread.SheetView sView, Utilities.Entity.HTKKCMCSheetInfo sheet, int colSTT)
        {
            Dictionary<string, List<int>> CacHopDong = new Dictionary<string, List<int>>();
            // Null inputs give an empty dictionary rather than an exception.
            if (sheet == null || sView == null) return CacHopDong;
            try
            {
                for (int tableIndex = 0; tableIndex < sheet.Tables.Count; tableIndex++)
                {
                    Utilities.Entity.HTKKCMCTableInfo table = sheet.Tables[tableIndex];
                    Utilities.Entity.HTKKCMCDataLocation location = table.Location;

                    int RowWriteFrom = location.DataLocationTemplateRowStart;
                    List<Utilities.Entity.HTKKCMCRowValue> rowsvalues = table.RowsValues;

                    for (int rowvalueindex = 0; rowvalueindex < rowsvalues.Count; rowvalueindex++)
                    {
                        // row is one-based, hence the - 1 when the cell is read.
                        int row = RowWriteFrom + rowvalueindex;
                        string stt = sView.Cells[row - 1, colSTT - 1].Text.Trim();
                        if (string.IsNullOrEmpty(stt))
                        {
                            continue;
                        }
                        string[] bo = stt.Split('.');
                        if (CacHopDong.ContainsKey(bo[0]))
                        {
                            CacHopDong[bo[0]].Add(row);
                        }
                        else
                        {
                            List<int> a = new List<int>();
                            a.Add(row);
                            CacHopDong.Add(bo[0], a);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // On an exception, the groups collected so far are still returned.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return CacHopDong;
        }

        /// <summary>
        /// Estimates a row's rental months as its day span divided by an average month of 365.25 /
        /// 12 = 30.4375 days, rounded to a whole number. Rows with an empty contract code or empty
        /// dates are left unchanged, and parse errors are logged.
        /// </summary>
        public void TinhSoThangChoThueCuaHopDong(FarPoint.Win.Spread.SheetView sView, int row, int colMaHD, int colTuNgay, int colDenNgay, int colSoThangChoThueCuaHD)
        {
            try
            {
                string maHopDong = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                if (string.IsNullOrEmpty(maHopDong)) return;

                string tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay)) return;

                DateTime dtTuNgay = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime dtDenNgay = DateTime.ParseExact(denNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);

                // Example: 01/01/2024 to 31/12/2024 is 365 days, and 365 / 30.4375 ≈ 11.99 is
                // written as 12. The end day itself is not counted in the span. Math.Round with no
                // mode rounds halves to the even number.
                int SoThangChoThueMoiLienHe = Convert.ToInt32(Math.Round(dtDenNgay.Subtract(dtTuNgay).Days / (365.25 / 12), 0));
                // Only a row whose code equals MA_HOP_DONG receives the estimate; every other row
                // with a code gets "0".
                if (maHopDong == MA_HOP_DONG)
                {
                    sView.Cells[row - 1, colSoThangChoThueCuaHD - 1].Text = SoThangChoThueMoiLienHe.ToString();
                }
                else
                {
                    sView.Cells[row - 1, colSoThangChoThueCuaHD - 1].Text = "0";
                }

            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Computes one period row's month count and value, writes them to the period row, and adds
        /// them onto the running totals already stored in the contract header row rowHD (both rows
        /// one-based). Because the header's current value is the starting point, the header must
        /// hold the total of the periods processed so far, and calling this twice for the same
        /// period counts it twice. Returns the header's value total after the update, or the value
        /// read from the header when the row is skipped or an exception is logged.
        /// </summary>
        public double TinhTongGiaTriHD(FarPoint.Win.Spread.SheetView sView, int rowHD, int row, int colMaHD, int colTuNgay, int colDenNgay, int colGiaChoThue1Thang, int colTemVatNam, int colTongGiaTriHD, int colTemSoThang, int colTemTronThang, int colSoThang, bool tuDongSoThang)
        {
            double tongGTHopDong = 0;
            double tongSoThang = 0;
            try
            {
                // The header totals are read first, so early returns and logged exceptions still
                // give back the current header total.
                tongGTHopDong = System.Convert.ToDouble(sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Value);
                tongSoThang = Convert.ToDouble(sView.Cells[rowHD - 1, colSoThang - 1].Value);
                double tongGTKy = 0;

                #region Tinh tong gia tri hop dong
                string maHopDong = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                if (string.IsNullOrEmpty(maHopDong)) return tongGTHopDong;
                double giaThueKy = Convert.ToDouble(sView.Cells[row - 1, colGiaChoThue1Thang - 1].Value);
                // An empty or non-numeric marker throws here. The exception is logged and the
                // header total is returned unchanged.
                int temVatNam = System.Convert.ToInt32(sView.Cells[row - 1, colTemVatNam - 1].Text.Trim());
                string tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                // Rows without dates, or with a price of zero or less, add nothing.
                if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || giaThueKy <= 0) return tongGTHopDong;
                if (string.IsNullOrEmpty(maHopDong)) return tongGTHopDong;

                // Only period rows are priced. A row whose code equals MA_HOP_DONG adds nothing,
                // and its cells are left as they are.
                if (maHopDong != MA_HOP_DONG)
                {
                    DateTime dtTuNgay = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime dtDenNgay = DateTime.ParseExact(denNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    string namTuNgay = dtTuNgay.ToString("yyyy");
                    string namDenNgay = dtDenNgay.ToString("yyyy");
                    double temSoThang = 0;
                    string temTronThang = "0";
                    // Rows with marker 1 need an earlier row marked "0", looked for one row up and
                    // then two rows up. Partial months are measured against the number of days in
                    // the end date's month.
                    if (temVatNam == 1)
                    {
                        int rowTemTronThang = 0;
                        bool coDongMoi = false;
                        string tuNgayKy0 = "";
                        string denNgayKy0 = "";
                        // cells[row - 2] is the row just above the current one, and cells[row - 3]
                        // is two above. When the "0" row is two above, coDongMoi makes it receive
                        // the sum of the two rows below it after this row is written.
                        if (sView.Cells[row - 2, colTemVatNam - 1].Text.Trim() == "0")
                        {
                            tuNgayKy0 = sView.Cells[row - 2, colTuNgay - 1].Text.Trim();
                            denNgayKy0 = sView.Cells[row - 2, colDenNgay - 1].Text.Trim();
                            rowTemTronThang = row - 1;
                        }
                        else if (sView.Cells[row - 3, colTemVatNam - 1].Text.Trim() == "0")
                        {
                            tuNgayKy0 = sView.Cells[row - 3, colTuNgay - 1].Text.Trim();
                            denNgayKy0 = sView.Cells[row - 3, colDenNgay - 1].Text.Trim();
                            rowTemTronThang = row - 2;
                            coDongMoi = true;
                        }
                        // If neither place holds a "0" row, the dates stay empty and the row is
                        // skipped.
                        if (string.IsNullOrEmpty(denNgayKy0) || string.IsNullOrEmpty(tuNgayKy0))
                            return tongGTHopDong;

                        DateTime dtTuNgayKy0 = DateTime.ParseExact(tuNgayKy0, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        DateTime dtDenNgayKy0 = DateTime.ParseExact(denNgayKy0, "dd/MM/yyyy", CultureInfo.CurrentCulture);

                        #region Tu ngay la ngay dau thang va den ngay la ngay cuoi thang
                        // Case 9, whole months: 01/03/2024 to 31/05/2024 gives (0 * 12) + (5 - 3 +
                        // 1) = 3 months, and the value is 3 times the price.
                        if (dtTuNgay.Day == 1 && dtDenNgay.Day == DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month))
                        {
                            temSoThang = tongGTKy = (((dtDenNgay.Year - dtTuNgay.Year) * 12) + (dtDenNgay.Month - dtTuNgay.Month + 1));
                            tongGTKy *= giaThueKy;
                            temTronThang = "9";
                        }
                        #endregion
                        #region Tu ngay khac ngay dau thang, den ngay la ngay cuoi thang, so ngay giua 2 ngay <1 thang
                        else if (dtTuNgay.Day != 1 && dtDenNgay.Day == DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month) && dtTuNgay.Day - dtDenNgay.Day < 1)
                        {
                            // Case 10, a start after the 1st and an end on a month's last day: the
                            // whole-month difference plus the covered days as a fraction of the
                            // end month. 15/03/2024 to 30/04/2024 gives 1 + (30 - 15 + 1) / 30 =
                            // 1.5333 months.
                            tongGTKy = ((dtDenNgay.Year - dtTuNgay.Year) * 12 + (dtDenNgay.Month - dtTuNgay.Month));
                            temSoThang = (tongGTKy += ((double)(dtDenNgay.Day - dtTuNgay.Day + 1) / DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month)));
                            tongGTKy *= giaThueKy;
                            temTronThang = "10";
                        }
                        #endregion
                        #region Tu ngay la ngay dau thang, den ngay la ngay khac cuoi thang, so ngay giua 2 ngay <1 thang
                        else if (dtTuNgay.Day == 1 && dtDenNgay.Day != DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month) && dtTuNgay.Day - dtDenNgay.Day < 1)
                        {
                            // Case 11, a start on the 1st and an end before the month's last day:
                            // the month difference plus the end day over the days of the end
                            // month. 01/03/2024 to 15/04/2024 gives 1 + 15 / 30 = 1.5 months. With
                            // a start on the 1st the day condition always holds, so every such
                            // pair lands here.
                            temSoThang = tongGTKy = ((dtDenNgay.Year - dtTuNgay.Year) * 12 + (dtDenNgay.Month - dtTuNgay.Month)) + Utilities.Core.ConvertHelpers.ConvertToDouble1(dtDenNgay.Day) / Utilities.Core.ConvertHelpers.ConvertToDouble1(DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month));
                            tongGTKy *= giaThueKy;
                            temTronThang = "11";
                        }
                        #endregion
                        #region Khac voi 3 truong hop tren
                        else
                        {
                            // Case 12 takes the remaining pairs: a start after the 1st with either
                            // an end before the month's last day, or an end day number below the
                            // start day. These count whole months inclusively, so 10/03/2024 to
                            // 20/04/2024 gives 2.
                            temSoThang = tongGTKy = ((dtDenNgay.Year - dtTuNgay.Year) * 12 + dtDenNgay.Month - dtTuNgay.Month + 1);
                            tongGTKy *= giaThueKy;
                            temTronThang = "12";
                        }
                        #endregion
                        // Month counts are stored unrounded on the period row, while values are
                        // rounded to whole units.
                        sView.Cells[row - 1, colTemTronThang - 1].Text = temTronThang.ToString();
                        sView.Cells[row - 1, colTemSoThang - 1].Text = temSoThang.ToString();
                        sView.Cells[row - 1, colTongGiaTriHD - 1].Text = Math.Round(tongGTKy, 0).ToString();
                        if (coDongMoi)
                        {
                            // Writes to the "0" row the sum of the month counts of the two rows
                            // below it, which are the row above this one and this row; the next
                            // line does the same for the values.
                            sView.Cells[rowTemTronThang - 1, colTemSoThang - 1].Text = Convert.ToString(Convert.ToDouble(sView.Cells[rowTemTronThang, colTemSoThang - 1].Value) + Convert.ToDouble(sView.Cells[rowTemTronThang + 1, colTemSoThang - 1].Value));
                            sView.Cells[rowTemTronThang - 1, colTongGiaTriHD - 1].Text = Convert.ToString(Convert.ToDouble(sView.Cells[rowTemTronThang, colTongGiaTriHD - 1].Value) + Convert.ToDouble(sView.Cells[rowTemTronThang + 1, colTongGiaTriHD - 1].Value));

                        }
                        // The unrounded period value is added, but the header cells receive it
                        // rounded, and the next call starts from what the cell then holds.
                        tongGTHopDong += tongGTKy;
                        tongSoThang += temSoThang;
                        // The header month total is read from colSoThang but written to
                        // colTemSoThang, and it is written to colSoThang only when tuDongSoThang
                        // is set.
                        sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Text = Math.Round(tongGTHopDong, 0).ToString();
                        sView.Cells[rowHD - 1, colTemSoThang - 1].Text = Math.Round(tongSoThang, 0).ToString();

                        if (tuDongSoThang)
                            sView.Cells[rowHD - 1, colSoThang - 1].Text = Math.Round(tongSoThang, 0).ToString();
                    }
                    else
                    {
                        // Rows without marker 1 are priced only when the third part returned by
                        // splitDay is the same for both dates; otherwise the header total is
                        // returned unchanged.
                        if (splitDay(tuNgay)[2] != splitDay(denNgay)[2])
                            return tongGTHopDong;

                        #region Tu ngay la ngay dau thang va den ngay la ngay cuoi thang
                        // Case 1, whole months: 01/01/2024 to 31/12/2024 gives 0 * 12 + (12 - 1 +
                        // 1) = 12 months.
                        if (dtTuNgay.Day == 1 && dtDenNgay.Day == DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month))//tu ngay la ngay dau thang va den ngay la ngay cuoi thang
                        {
                            temSoThang = tongGTKy = (((dtDenNgay.Year - dtTuNgay.Year) * 12) + (dtDenNgay.Month - dtTuNgay.Month + 1));
                            tongGTKy *= giaThueKy;
                            temTronThang = "1";
                        }
                        #endregion
                        #region Tu ngay khac ngay dau thang, den ngay khac cuoi thang, tu ngay va den ngay cach nhau 1 ngay
                        else if (dtTuNgay.Day != 1 && dtDenNgay.Day != DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month) && dtTuNgay.Day - dtDenNgay.Day == 1)
                        {
                            // Case 2, a start day exactly one more than the end day, as in
                            // 15/03/2024 to 14/06/2024: exactly the month difference, 3 months.
                            temSoThang = tongGTKy = ((dtDenNgay.Year - dtTuNgay.Year) * 12 + (dtDenNgay.Month - dtTuNgay.Month));
                            tongGTKy *= giaThueKy;
                            temTronThang = "2";
                        }
                        #endregion
                        #region Tu ngay khac ngay dau thang, den ngay khac cuoi thang, tu ngay va den ngay cach nhau >1 ngay
                        else if (dtTuNgay.Day != 1 && dtDenNgay.Day != DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month) && dtTuNgay.Day - dtDenNgay.Day > 1)
                        {
                            // Case 4, a start day more than one past the end day: the month
                            // difference minus the uncovered days over the days of the end month.
                            // 20/03/2024 to 10/06/2024 gives 3 - (20 - 10 - 1) / 30 = 2.7 months.
                            tongGTKy = (((dtDenNgay.Year - dtTuNgay.Year) * 12) + (dtDenNgay.Month - dtTuNgay.Month));
                            temSoThang = tongGTKy -= ((double)(dtTuNgay.Day - dtDenNgay.Day - 1) / DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month));
                            tongGTKy *= giaThueKy;
                            temTronThang = "4";
                        }
                        #endregion
                        #region Tu ngay khac ngay dau thang, den ngay khac cuoi thang, so ngay giua 2 ngay <1 thang
                        else if (dtTuNgay.Day != 1 && dtDenNgay.Day != DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month) && dtTuNgay.Day - dtDenNgay.Day < 1)
                        {
                            // Case 5, a start day on or before the end day with neither on a month
                            // boundary: 10/03/2024 to 20/05/2024 gives 2 + (20 - 10 + 1) / 31 =
                            // 2.3548 months.
                            tongGTKy = ((dtDenNgay.Year - dtTuNgay.Year) * 12 + (dtDenNgay.Month - dtTuNgay.Month));
                            temSoThang = tongGTKy += ((double)(dtDenNgay.Day - dtTuNgay.Day + 1) / DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month));
                            tongGTKy *= giaThueKy;
                            temTronThang = "5";
                        }
                        #endregion
                        #region Tu ngay khac ngay dau thang, den ngay la ngay cuoi thang, so ngay giua 2 ngay <1 thang
                        else if (dtTuNgay.Day != 1 && dtDenNgay.Day == DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month) && dtTuNgay.Day - dtDenNgay.Day < 1)
                        {
                            // Case 6.1 uses the case 5 formula when the end falls on a month's
                            // last day: 15/03/2024 to 30/04/2024 gives 1 + 16 / 30 = 1.5333.
                            tongGTKy = ((dtDenNgay.Year - dtTuNgay.Year) * 12 + (dtDenNgay.Month - dtTuNgay.Month));
                            temSoThang = tongGTKy += ((double)(dtDenNgay.Day - dtTuNgay.Day + 1) / DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month));
                            tongGTKy *= giaThueKy;
                            temTronThang = "6.1";
                        }
                        #endregion
                        #region Tu ngay la ngay dau thang, den ngay la ngay khac cuoi thang, so ngay giua 2 ngay <1 thang
                        else if (dtTuNgay.Day == 1 && dtDenNgay.Day != DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month) && dtTuNgay.Day - dtDenNgay.Day < 1)
                        {
                            // Case 6.2, a start on the 1st and an end before the month's last day:
                            // 01/03/2024 to 15/04/2024 gives 1 + 15 / 30 = 1.5. Every start on the
                            // 1st with a non-final end day lands here.
                            temSoThang = tongGTKy = ((dtDenNgay.Year - dtTuNgay.Year) * 12 + (dtDenNgay.Month - dtTuNgay.Month)) + Utilities.Core.ConvertHelpers.ConvertToDouble1(dtDenNgay.Day) / Utilities.Core.ConvertHelpers.ConvertToDouble1(DateTime.DaysInMonth(dtDenNgay.Year, dtDenNgay.Month));
                            tongGTKy *= giaThueKy;
                            temTronThang = "6.2";
                        }
                        #endregion
                        #region Khac voi cac truong hop tren
                        else
                        {
                            // Case 7 is left only for a start after the 1st and an end on a
                            // month's last day whose day number is below the start day. For
                            // example, 31/01/2024 to 30/04/2024 is counted as 3 + 1 = 4 whole
                            // months.
                            temSoThang = tongGTKy = (((dtDenNgay.Year - dtTuNgay.Year) * 12) + dtDenNgay.Month - dtTuNgay.Month + 1);
                            tongGTKy *= giaThueKy;
                            temTronThang = "7";
                        }
                        #endregion
                        tongGTHopDong += tongGTKy;
                        tongSoThang += temSoThang;
                        sView.Cells[row - 1, colTemTronThang - 1].Text = temTronThang.ToString();
                        sView.Cells[row - 1, colTemSoThang - 1].Text = temSoThang.ToString();
                        sView.Cells[row - 1, colTongGiaTriHD - 1].Text = Math.Round(tongGTKy, 0).ToString();
                        sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Text = Math.Round(tongGTHopDong, 0).ToString();
                        sView.Cells[rowHD - 1, colTemSoThang - 1].Text = Math.Round(tongSoThang, 0).ToString();
                        if (tuDongSoThang)
                            sView.Cells[rowHD - 1, colSoThang - 1].Text = Math.Round(tongSoThang, 0).ToString();

                    }

                    // Once the value is written, the period row's value cell is passed to
                    // LockUnLockCol with both flags false.
                    if (maHopDong != MA_HOP_DONG)
                    {
                        GeneralFunctions.LockUnLockCol(sView, row, colTongGiaTriHD, false, false);
                    }
                    else
                    {
                        GeneralFunctions.LockUnLockCol(sView, rowHD, colTongGiaTriHD, true, false);
                    }
                }
                #endregion
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return tongGTHopDong;
        }

        #region 4.7 Sum gia tri hop dong va tong cac ky cua hop dong co cung ma hop dong do
        /// <summary>
        /// Recomputes a contract header's value as the plain sum of its period rows' values, using
        /// a list from LayCacHangCungHopDong with the header first. Periods with an empty date are
        /// skipped, as are those whose third splitDay part differs between start and end; this is
        /// the same test TinhTongGiaTriHD applies to rows without marker 1. There is no catch here,
        /// so an empty list or a non-numeric value throws to the caller. A list holding only the
        /// header sets it to 0.
        /// </summary>
        public void SumTinhTongGiaTriHD(SheetView sView, List<int> hopDong, int colTongGiaTriHD, int colTuNgay, int colDenNgay)
        {
            double tongGTHD = 0;

            for (int i = 1; i < hopDong.Count; i++)
            {
                int row = hopDong[i];
                string tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay)) continue;
                if (splitDay(tuNgay)[2] == splitDay(denNgay)[2])
                    tongGTHD += Convert.ToDouble(sView.Cells[row - 1, colTongGiaTriHD - 1].Value);
            }
            // The header is written through Value as an unrounded double.
            sView.Cells[hopDong[0] - 1, colTongGiaTriHD - 1].Value = tongGTHD;
        }
        #endregion

        #region 4.8 Tinh doanh thu binh quan mot thang cua moi hop dong
        /// <summary>
        /// Divides the header row's total value by the month count in its colSoThangChoThueCuaHD
        /// cell. The rounded monthly average is written to the header and to every period row with
        /// a contract code other than MA_HOP_DONG. Example: 120,000,000 over 12 months gives
        /// 10,000,000 on each, and a zero total or month count writes 0 instead. The header is
        /// written only inside the loop, so a contract with no qualifying period keeps its old
        /// average.
        /// </summary>
        public void DoanhThuBinhQuanThangCuaHD(FarPoint.Win.Spread.SheetView sView, int colTongGiaTriHD, int colDoanhThuBinhQuanThang, int colMaHD, int colSoThangChoThueCuaHD, List<int> hopDong)
        {
            try
            {
                int row = hopDong[0];
                for (int i = 1; i < hopDong.Count; i++)
                {
                    int rowHd = hopDong[i];
                    string maHopDong = sView.Cells[rowHd - 1, colMaHD - 1].Text.Trim();
                    if (string.IsNullOrEmpty(maHopDong) || maHopDong == MA_HOP_DONG) continue;
                    // Numerator and denominator are read from the header row each time, so every
                    // qualifying period gets the same value.
                    double giaTri = Convert.ToDouble(sView.Cells[row - 1, colTongGiaTriHD - 1].Value);
                    double soThang = Convert.ToDouble(sView.Cells[row - 1, colSoThangChoThueCuaHD - 1].Value);
                    if (giaTri == 0 || soThang == 0)
                    {
                        sView.Cells[rowHd - 1, colDoanhThuBinhQuanThang - 1].Value = 0;
                        sView.Cells[row - 1, colDoanhThuBinhQuanThang - 1].Value = 0;
                        continue;
                    }
                    double doanhThuBinhQuanThang = Convert.ToDouble(Math.Round(giaTri / soThang, 0));
                    sView.Cells[rowHd - 1, colDoanhThuBinhQuanThang - 1].Value = doanhThuBinhQuanThang;
                    sView.Cells[row - 1, colDoanhThuBinhQuanThang - 1].Value = doanhThuBinhQuanThang;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region 4.9 Tinh tong doanh thu phat sinh trong nam cua tung ca nhan
        /// <summary>
        /// Period values are summed per tax year, and per tax code plus year when the header has a
        /// tax code. Every period then shows its group's total. Without a tax code, a contract's
        /// periods are summed per year on their own (all contracts share one total only when
        /// there is no tax code column).
        /// </summary>
        public void TongDoanhThuPhatSinhTrongNam(FarPoint.Win.Spread.SheetView sView, Dictionary<string, List<int>> cacHopDong, int colNamTinhThue, int colTongGiaTriHD, int colTongDoanhThuPhatSinhTrongNam, int colSTT, int colMST)
        {
            try
            {
                Dictionary<string, double> cacCaNhan = new Dictionary<string, double>();
                foreach (KeyValuePair<string, List<int>> keyhopDong in cacHopDong)
                {
                    List<int> hopDong = keyhopDong.Value;
                    int rowHD = hopDong[0];
                    // A colMST of zero or less means there is no tax code column. Otherwise the
                    // code comes from the header row, so all periods of a contract share it.
                    string maSoHoaDon = colMST > 0 ? sView.Cells[rowHD - 1, colMST - 1].Text.Trim() : "";
                    for (int i = 1; i < hopDong.Count; i++)
                    {
                        int row = hopDong[i];
                        string namTinhThue = sView.Cells[row - 1, colNamTinhThue - 1].Text.Trim();
                        if (string.IsNullOrEmpty(namTinhThue)) continue;
                        double giaTri = Convert.ToDouble(sView.Cells[row - 1, colTongGiaTriHD - 1].Value);
                        // Zero-value periods add nothing to the sum, but in the second pass they
                        // still receive their group's total.
                        if (giaTri == 0) continue;


                        // Example: with the same tax code on two contracts and 2024 values of
                        // 60,000,000 and 50,000,000, both periods get 110,000,000. If the column
                        // exists but is empty, the contract key such as "3" is paired with the
                        // year; with no column, the year alone is the key.
                        string Key = !string.IsNullOrEmpty(maSoHoaDon) ? GeneralFunctions.FormatKey(maSoHoaDon, namTinhThue) : colMST > 0 ? GeneralFunctions.FormatKey(keyhopDong.Key, namTinhThue) : namTinhThue;
                        if (cacCaNhan.ContainsKey(Key))
                        {
                            cacCaNhan[Key] = cacCaNhan[Key] + giaTri;
                        }
                        else
                        {
                            cacCaNhan.Add(Key, giaTri);
                        }
                    }
                }
                // If no period had both a year and a nonzero value, nothing is written, and old
                // totals stay on the sheet.
                if (cacCaNhan.Count > 0)
                {
                    foreach (KeyValuePair<string, List<int>> keyhopDong in cacHopDong)
                    {
                        List<int> hopDong = keyhopDong.Value;
                        int rowHD = hopDong[0];
                        string maSoHoaDon = colMST > 0 ? sView.Cells[rowHD - 1, colMST - 1].Text.Trim() : "";
                        for (int i = 1; i < hopDong.Count; i++)
                        {
                            int row = hopDong[i];
                            string namTinhThue = sView.Cells[row - 1, colNamTinhThue - 1].Text.Trim();
                            // Periods without a tax year get "0".
                            if (string.IsNullOrEmpty(namTinhThue))
                            {
                                sView.Cells[row - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = "0";
                                continue;
                            }
                            string Key = !string.IsNullOrEmpty(maSoHoaDon) ? GeneralFunctions.FormatKey(maSoHoaDon, namTinhThue) : colMST > 0 ? GeneralFunctions.FormatKey(keyhopDong.Key, namTinhThue) : namTinhThue;
                            if (cacCaNhan.ContainsKey(Key))
                                sView.Cells[row - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = cacCaNhan[Key].ToString();
                            else
                                sView.Cells[row - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = "0";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region 4.10 Kiem tra ca nhan co phat sinh phai nop thue hay khong
        /// <summary>
        /// Sets each period row's flag for whether the individual must pay tax, based on the yearly
        /// total that TongDoanhThuPhatSinhTrongNam wrote. It therefore depends on that method and
        /// on DoanhThuBinhQuanThangCuaHD having filled their cells first. A second pass over the
        /// same rows calls Neu1Trong2DongVatNamTichThiDongTrenAnTheo for each period, and only
        /// after every flag has been set by the first pass.
        /// </summary>
        public void CaNhanPhaiNopThue(FarPoint.Win.Spread.SheetView sView, Dictionary<string, List<int>> cacHopDong, HTKKPeriodInfo PeriodInfo, int colMaHD, int colDoanhThuBinhQuanThang, int colTongDoanhThuPhatSinhTrongNam, int colSTT, int colCaNhanThuocDienPhaiNopThue, int colTuNgay, int colDenNgay, int colTemVatNam)
        {
            try
            {
                Dictionary<string, double> cacCaNhan = new Dictionary<string, double>();
                foreach (KeyValuePair<string, List<int>> keyhopDong in cacHopDong)
                {
                    List<int> hopDong = keyhopDong.Value;
                    for (int i = 1; i < hopDong.Count; i++)
                    {
                        int row = hopDong[i];
                        string maHopDong = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                        if (string.IsNullOrEmpty(maHopDong)) continue;
                        string temVatNam = sView.Cells[row - 1, colTemVatNam - 1].Text.Trim();

                        if (maHopDong != MA_HOP_DONG)
                        {
                            double doanhThuBinhQuanThang = Convert.ToDouble(sView.Cells[row - 1, colDoanhThuBinhQuanThang - 1].Value);
                            double tongDoanhThuPhatSinhTrongNam = Convert.ToDouble(sView.Cells[row - 1, colTongDoanhThuPhatSinhTrongNam - 1].Value);
                            // Periods with a zero average or a zero yearly total keep whatever
                            // flag they already had.
                            if (doanhThuBinhQuanThang == 0 || tongDoanhThuPhatSinhTrongNam == 0) continue;
                            string tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                            string denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();

                            // A date that does not parse throws here, which stops the remaining
                            // rows of both passes; the exception is only logged.
                            DateTime DTLapKeKhai = System.DateTime.ParseExact(tuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                            DateTime DTDenKyKeKhai = System.DateTime.ParseExact(denNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                            DateTime DTDenKyKeKhaiTruoc = new DateTime(DTDenKyKeKhai.Year, 1, 1).AddDays(-1); ;


                            // The test is strictly greater, so a total of exactly 100,000,000
                            // gives false.
                            if (tongDoanhThuPhatSinhTrongNam > 100000000d)//100tr
                            {
                                sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                            }
                            else
                            {
                                sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = false;
                            }
                        }

                        // When this row and the one above both carry marker "1" and both are
                        // flagged, the row two above (zero-based row - 3) is flagged true as well.
                        // That is the position where TinhTongGiaTriHD looks for their "0" row.
                        // Convert.ToBoolean turns a null cell value into false, and this step only
                        // ever sets the flag, never clears it.
                        if (temVatNam == "1")
                            if (sView.Cells[row - 1, colTemVatNam - 1].Text == "1" && sView.Cells[row - 2, colTemVatNam - 1].Text == "1")
                                if (System.Convert.ToBoolean(sView.Cells[row - 1, colCaNhanThuocDienPhaiNopThue - 1].Value)
                                    && System.Convert.ToBoolean(sView.Cells[row - 2, colCaNhanThuocDienPhaiNopThue - 1].Value))
                                    if (maHopDong != MA_HOP_DONG)
                                    {
                                        sView.Cells[row - 3, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                                    }
                    }
                }

                foreach (KeyValuePair<string, List<int>> keyhopDong in cacHopDong)
                {
                    List<int> hopDong = keyhopDong.Value;
                    for (int i = 1; i < hopDong.Count; i++)
                    {
                        int row = hopDong[i];
                        Neu1Trong2DongVatNamTichThiDongTrenAnTheo(sView, colSTT, colTemVatNam, row, colCaNhanThuocDienPhaiNopThue, colTuNgay, colDenNgay);
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #endregion
    }
}
