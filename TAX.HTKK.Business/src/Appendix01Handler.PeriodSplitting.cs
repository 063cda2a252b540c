/*
 * Splits and checks the payment periods of contracts kept as rows of a FarPoint Spread sheet,
 * where a contract header row carries the code MA_HOP_DONG and its period rows share the header's
 * STT before the first dot. TuDongTachKy cuts a range into fixed-month periods and
 * TachKyNhoHonNeuVatNam cuts a period at year ends. TuDongTachNeuVatNam first removes old pieces
 * through XoaHangVatNamNeuTuSinh, then inserts new ones below the period row, marked "1" in the
 * year-split column. Two checks colour bad dates pink, LayCacHangCungHopDong groups rows by STT,
 * and TinhTongGiaTriHD prices a row and rolls sums up to its parent and header.
 */
namespace TAX.HTKK.Business
{
    using FarPoint.Win.Spread;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using TAX.HTKK.Utilities;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    public partial class Appendix01Handler
    {
        /// <summary>
        /// Returns period start mapped to period end for the range tuNgay to denNgay (both
        /// dd/MM/yyyy), each period soThangOnDinh months long, plus extra entries for every year
        /// piece inside a period. Rows for those pieces are appended to hangVatNam, counted from
        /// row; the list is only added to, never cleared. If parsing fails or a key repeats,
        /// Dictionary.Add or ParseExact throws, the exception is logged and the entries built so
        /// far are returned. If denNgay precedes tuNgay, periodCount is negative and the result is
        /// empty.
        /// </summary>
        public Dictionary<DateTime, DateTime> TuDongTachKy(int soThangOnDinh, string tuNgay, string denNgay, int row, ref List<int> hangVatNam)
        {
            Dictionary<DateTime, DateTime> periods = new Dictionary<DateTime, DateTime>();
            try
            {
                // Both texts must match dd/MM/yyyy exactly; anything else throws before any period
                // is built.
                DateTime startDate = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime endDate = DateTime.ParseExact(denNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                TimeSpan span = endDate - startDate;
                // Period count is the day span divided by 30.4375 days per month and by the period
                // length, rounded to one decimal. For 01/01/2020 to 31/12/2021 with 6-month
                // periods: 730 / 30.4375 = 23.98 months, / 6 = 3.997, which rounds to 4.0, so the
                // loop runs 4 times. A fractional count such as 3.3 still runs 4 times because the
                // loop tests i < periodCount.
                double periodCount = Convert.ToDouble(Math.Round((double) ((span.Days / 30.4375) / soThangOnDinh), 1));
                // Counts year pieces placed so far across all periods, so later row numbers shift
                // past the rows those pieces take up.
                int pieceCount = 1;
                // Placeholders only; the first pass sets periodEnd before any later pass reads it.
                DateTime periodStart = DateTime.Now;
                DateTime periodEnd = DateTime.Now;
                for (int i = 0; i < periodCount; i++)
                {
                    // Later periods begin the day after the previous end, so consecutive periods
                    // neither overlap nor leave a gap.
                    periodStart = (i == 0) ? startDate : periodEnd.AddDays(1.0);
                    if (i == 0)
                    {
                        // The first period ends the day before the same day soThangOnDinh months
                        // on, so 15/03/2020 with 6 months gives 14/09/2020. It is cut back to
                        // denNgay when that comes sooner, which also covers a range shorter than
                        // one period.
                        periodEnd = startDate.AddMonths(soThangOnDinh).AddDays(-1.0);
                        if (DateTime.Compare(periodEnd, endDate) > 0)
                        {
                            periodEnd = endDate;
                        }
                    }
                    else
                    {
                        // AddMonths keeps the start day unless the target month is shorter, in
                        // which case it gives that month's last day.
                        periodEnd = periodStart.AddMonths(soThangOnDinh);
                        // The end is only adjusted while denNgay still lies beyond it; otherwise
                        // the period is closed at denNgay.
                        if (DateTime.Compare(endDate, periodEnd) > 0)
                        {
                            // Whatever the start day, a tentative end on the same day number is
                            // pulled back one day: 01/07/2020 + 6 months = 01/01/2021 becomes
                            // 31/12/2020. An end clamped to a shorter month, such as 31/08/2020 +
                            // 6 months = 28/02/2021, matches none of these tests and is kept.
                            if ((periodStart.Day == 1) && ((periodEnd.Day - periodStart.Day) == 0))
                            {
                                periodEnd = periodEnd.AddDays(-1.0);
                            }
                            else if ((periodStart.Day == 1) && ((periodEnd.Day - periodStart.Day) > 0))
                            {
                                periodEnd = periodEnd.AddDays(1.0);
                            }
                            if ((periodStart.Day != 1) && ((periodEnd.Day - periodStart.Day) == 0))
                            {
                                periodEnd = periodEnd.AddDays(-1.0);
                            }
                            else if ((periodStart.Day != 1) && ((periodEnd.Day - periodStart.Day) > 0))
                            {
                                periodEnd = periodEnd.AddDays(1.0);
                            }
                        }
                        else
                        {
                            // The last period ends exactly at denNgay, even when that is shorter
                            // than soThangOnDinh months.
                            periodEnd = endDate;
                        }
                    }
                    periods.Add(periodStart, periodEnd);
                    // A period crossing 31 December comes back as one piece per calendar year; a
                    // period inside one year gives an empty result.
                    Dictionary<DateTime, DateTime> yearPieces = this.TachKyNhoHonNeuVatNam(periodStart, periodEnd);
                    if (yearPieces.Count > 0)
                    {
                        foreach (KeyValuePair<DateTime, DateTime> pair in yearPieces)
                        {
                            // The first piece starts on the same date as its period, so each piece
                            // key is moved one millisecond later to keep it apart from the
                            // period's own key; pieces thus carry a nonzero time of day while
                            // period keys stay at midnight.
                            periods.Add(pair.Key.AddMilliseconds(1.0), pair.Value);
                            // The row number counts the periods passed (i), the pieces already
                            // placed (pieceCount) and one more, relative to row.
                            hangVatNam.Add(((row + i) + pieceCount) + 1);
                            pieceCount++;
                        }
                    }
                    // This holds only when periodCount is a whole number. It adds a trailing period from
                    // the day after the last end up to denNgay, with its own year pieces.
                    if ((i == (periodCount - 1.0)) && (DateTime.Compare(periodEnd, endDate) < 0))
                    {
                        // The trailing period starts the day after the last computed end, so it
                        // joins the earlier periods without a gap.
                        periods.Add(periodEnd.AddDays(1.0), endDate);
                        Dictionary<DateTime, DateTime> trailingYearPieces = this.TachKyNhoHonNeuVatNam(periodEnd.AddDays(1.0), endDate);
                        if (trailingYearPieces.Count > 0)
                        {
                            foreach (KeyValuePair<DateTime, DateTime> trailingPair in trailingYearPieces)
                            {
                                periods.Add(trailingPair.Key.AddMilliseconds(1.0), trailingPair.Value);
                                // Offset by 2 rather than 1, one row further down than a piece
                                // from the main loop with the same i and pieceCount.
                                hangVatNam.Add(((row + i) + pieceCount) + 2);
                                pieceCount++;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
            // Also reached after a logged exception, with whatever entries were added before it.
            return periods;
        }

        /// <summary>
        /// Cuts the range kyBatDau to kyKeTiep at each year end, keyed by piece start. For
        /// 01/07/2020 to 30/06/2022 it yields three pieces: kyBatDau to lastDayOfYear(2020),
        /// 01/01/2021 to 31/12/2021, and firstDayOfYear(2022) to kyKeTiep. A range inside one year,
        /// or one whose end year is before its start year, gives an empty dictionary. It has no
        /// try/catch of its own, so exceptions reach the caller.
        /// </summary>
        public Dictionary<DateTime, DateTime> TachKyNhoHonNeuVatNam(DateTime kyBatDau, DateTime kyKeTiep)
        {
            Dictionary<DateTime, DateTime> yearPieces = new Dictionary<DateTime, DateTime>();
            // Years are read through the yyyy format string and parsed back to numbers.
            int startYear = Convert.ToInt32(kyBatDau.ToString("yyyy"));
            int endYear = Convert.ToInt32(kyKeTiep.ToString("yyyy"));
            if (startYear != endYear)
            {
                for (int i = startYear; i <= endYear; i++)
                {
                    if (i == startYear)
                    {
                        DateTime firstYearEnd = lastDayOfYear(startYear);
                        yearPieces.Add(kyBatDau, firstYearEnd);
                    }
                    else if (i == endYear)
                    {
                        DateTime lastYearStart = firstDayOfYear(endYear);
                        yearPieces.Add(lastYearStart, kyKeTiep);
                    }
                    else
                    {
                        // Years strictly between the first and the last are covered whole, 1
                        // January to 31 December.
                        DateTime yearStart = new DateTime(i, 1, 1);
                        DateTime yearEnd = new DateTime(i, 12, 31);
                        yearPieces.Add(yearStart, yearEnd);
                    }
                }
            }
            return yearPieces;
        }

        /// <summary>
        /// Replaces a period row that crosses a year end with generated year pieces inserted
        /// directly below it, and returns how many rows were inserted, 0 when it does nothing. row
        /// and the column numbers are 1-based, hence the -1 on every cell index. It skips header
        /// rows, rows with no code or empty dates, a monthly price of 0 or less, reversed dates,
        /// and texts whose splitDay element 2 match.
        /// </summary>
        public int TuDongTachNeuVatNam(SheetView sView, HTKKCMCSheetInfo sheet, int row, int colMaHopDongKy, int colTenHopDongKy, int colTuNgay, int colDenNgay, int colGiaChoThue1Thang, int colSTT, int colTemVatNam, List<int> colAnKyXoaData, List<int> colAnKyKhongXoa, int colTemDongTuSinh, int colKyThanhToanOnDinh, int rowHD)
        {
            Dictionary<DateTime, DateTime> piecesToInsert = new Dictionary<DateTime, DateTime>();
            // Also the return value, so after a logged exception the count of rows inserted before
            // it is returned.
            int insertedCount = 0;
            try
            {
                string periodCode = sView.Cells[row - 1, colMaHopDongKy - 1].Text.Trim();
                // Header rows and rows without a code are never split.
                if (string.IsNullOrEmpty(periodCode) || (periodCode == this.MA_HOP_DONG))
                {
                    return insertedCount;
                }
                string fromText = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(fromText))
                {
                    return insertedCount;
                }
                string toText = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(toText))
                {
                    return insertedCount;
                }
                // Dots are stripped before parsing, so 5.000.000 reads as 5000000; text that is
                // not a number, or exceeds int range, throws, is logged, and 0 is returned.
                int monthlyRent = Convert.ToInt32(sView.Cells[row - 1, colGiaChoThue1Thang - 1].Text.Trim().Replace(".", ""));
                if (monthlyRent <= 0)
                {
                    return insertedCount;
                }
                // Texts agreeing in element 2 of splitDay are left as they are; the emptiness
                // tests here always hold, since empty texts returned above.
                if ((!string.IsNullOrEmpty(fromText) && !string.IsNullOrEmpty(toText)) && (splitDay(fromText)[2] == splitDay(toText)[2]))
                {
                    return insertedCount;
                }
                DateTime fromDate = DateTime.ParseExact(fromText, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime toDate = DateTime.ParseExact(toText, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                if (DateTime.Compare(fromDate, toDate) > 0)
                {
                    return insertedCount;
                }
                // Marked rows of this contract already sitting below row are removed before the
                // new pieces are inserted.
                this.XoaHangVatNamNeuTuSinh(sView, sheet, colMaHopDongKy, colTemVatNam, rowHD, row, colSTT);
                List<int> yearRows = new List<int>();
                Dictionary<DateTime, DateTime> yearPieces = this.TachKyNhoHonNeuVatNam(fromDate, toDate);
                if (yearPieces.Count > 0)
                {
                    int pieceIndex = 0;
                    foreach (KeyValuePair<DateTime, DateTime> pair in yearPieces)
                    {
                        piecesToInsert.Add(pair.Key, pair.Value);
                        // 1-based numbers of the rows about to be inserted: piece k goes to
                        // 0-based index row + k, which is 1-based row + k + 1.
                        yearRows.Add((row + pieceIndex) + 1);
                        pieceIndex++;
                    }
                }
                foreach (KeyValuePair<DateTime, DateTime> piece in piecesToInsert)
                {
                    // Each new row goes to 0-based index row + insertedCount, so the pieces stack
                    // below the source row in the order the dictionary yields them.
                    GeneralFunctions.InsertTableRow(sView, row + insertedCount, -1, row + insertedCount, -1, -1, sheet, 0);
                    sView.Cells[row + insertedCount, colTuNgay - 1].Text = piece.Key.ToString("dd/MM/yyyy");
                    sView.Cells[row + insertedCount, colDenNgay - 1].Text = piece.Value.ToString("dd/MM/yyyy");
                    // The monthly price of the source row is copied unchanged to each piece.
                    sView.Cells[row + insertedCount, colGiaChoThue1Thang - 1].Value = monthlyRent;
                    if (insertedCount < piecesToInsert.Count)
                    {
                        // Each piece gets the code MA_KY_THANH_TOAN and the name stored for it in
                        // dicDMHopDongTmp; a missing key throws KeyNotFoundException and stops the
                        // loop.
                        sView.Cells[row + insertedCount, colTenHopDongKy - 1].Text = this.dicDMHopDongTmp[this.MA_KY_THANH_TOAN];
                        sView.Cells[row + insertedCount, colMaHopDongKy - 1].Text = this.MA_KY_THANH_TOAN;
                    }
                    // Flags the row as generated by this method.
                    sView.Cells[row + insertedCount, colTemDongTuSinh - 1].Text = "1";
                    insertedCount++;
                }
                int markedCount = 0;
                foreach (int yearRow in yearRows)
                {
                    // Marks each inserted row as a year piece; XoaHangVatNamNeuTuSinh and
                    // TinhTongGiaTriHD look for this "1".
                    sView.Cells[yearRow - 1, colTemVatNam - 1].Text = "1";
                    markedCount++;
                    // Only the last piece is passed to ResetDongThanhToanCuoiCung.
                    if (markedCount >= yearRows.Count)
                    {
                        this.ResetDongThanhToanCuoiCung(sView, yearRow, colTenHopDongKy, colMaHopDongKy, colTemVatNam, colTemDongTuSinh, colDenNgay, rowHD);
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
            return insertedCount;
        }

        /// <summary>
        /// Deletes the run of rows directly below startRow (both 1-based) that carry the year-split
        /// mark 1 and whose STT prefix before the first dot equals the STT of header row rowHD. The
        /// scan looks at most 99 rows and stops at the first row failing any test, so only an
        /// unbroken run is removed. Example: with header STT 3, rows 3.1 and 3.2 marked and 3.3
        /// unmarked, two rows are removed.
        /// </summary>
        public void XoaHangVatNamNeuTuSinh(SheetView sView, HTKKCMCSheetInfo sheet, int colMaHD, int colTemVatNam, int rowHD, int startRow, int colSTT)
        {
            try
            {
                string headerStt = sView.Cells[rowHD - 1, colSTT - 1].Text.Trim();
                int rowsToRemove = 0;
                for (int i = 1; i < 100; i++)
                {
                    string sttPrefix;
                    string stt = sView.Cells[(startRow + i) - 1, colSTT - 1].Text.Trim();
                    string rowCode = sView.Cells[(startRow + i) - 1, colMaHD - 1].Text.Trim();
                    // An empty cell Value converts to 0, which ends the run.
                    int yearSplitMark = Convert.ToInt32(sView.Cells[(startRow + i) - 1, colTemVatNam - 1].Value);
                    if (string.IsNullOrEmpty(rowCode) || (rowCode == this.MA_HOP_DONG))
                    {
                        break;
                    }
                    if (yearSplitMark != 1)
                    {
                        break;
                    }
                    // Keeps the text before the first dot, so 3.2 becomes 3 and 3 stays 3.
                    if ((sttPrefix = stt).IndexOf(".") >= 0)
                    {
                        sttPrefix = sttPrefix.Substring(0, sttPrefix.IndexOf("."));
                    }
                    if (string.IsNullOrEmpty(sttPrefix) || (sttPrefix != headerStt))
                    {
                        break;
                    }
                    // Length of the matching run so far, since i counts from 1.
                    rowsToRemove = i;
                }
                if (rowsToRemove > 0)
                {
                    // Runs only when at least one matching row was found.
                    GeneralFunctions.RemoveDataRows(sView, 0, startRow, rowsToRemove, sheet);
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Checks that period row row and the row after it in the same contract follow on without a
        /// gap. Unlike the other methods, row is a 0-based index here, while the columns stay
        /// 1-based. It returns true for the header row, when the next row is in another STT group,
        /// when either row lacks a date, and when parsing throws (logged). A failed check colours
        /// cells pink with the given message and returns false.
        /// </summary>
        public bool CheckCungHDCacKyPhaiLienTiep(SheetView sView, HTKKCMCSheetInfo sheet, int row, int colMaHD, int colSTT, int colTuNgay, int colDenNgay, int colTemVatNam, int colNamTinhThue, string errorKyKeTiepLonHonKyBatDau, string errorKyThanhToanPhaiLienTiepNhau)
        {
            try
            {
                string rowCode = sView.Cells[row, colMaHD - 1].Text.Trim();
                if (rowCode == this.MA_HOP_DONG)
                {
                    return true;
                }
                string sttPrefix = sView.Cells[row, colSTT - 1].Text;
                if (sttPrefix.IndexOf(".") >= 0)
                {
                    sttPrefix = sttPrefix.Substring(0, sttPrefix.IndexOf("."));
                }
                string nextSttPrefix = sView.Cells[row + 1, colSTT - 1].Text;
                if (nextSttPrefix.IndexOf(".") >= 0)
                {
                    nextSttPrefix = nextSttPrefix.Substring(0, nextSttPrefix.IndexOf("."));
                }
                // A blank STT on the next row does not end the check; only a different non-empty
                // prefix does.
                if (!string.IsNullOrEmpty(sView.Cells[row + 1, colSTT - 1].Text) && (sttPrefix != nextSttPrefix))
                {
                    return true;
                }
                string fromText = sView.Cells[row, colTuNgay - 1].Text.Trim();
                string toText = sView.Cells[row, colDenNgay - 1].Text.Trim();
                string nextFromText = sView.Cells[row + 1, colTuNgay - 1].Text.Trim();
                string nextToText = sView.Cells[row + 1, colDenNgay - 1].Text.Trim();
                string nextYearSplitMark = sView.Cells[row + 1, colTemVatNam - 1].Text.Trim();
                string nextTaxYear = sView.Cells[row + 1, colNamTinhThue - 1].Text.Trim();
                if (string.IsNullOrEmpty(fromText) || string.IsNullOrEmpty(toText))
                {
                    return true;
                }
                if (string.IsNullOrEmpty(nextFromText) || string.IsNullOrEmpty(nextToText))
                {
                    return true;
                }
                DateTime fromDate = DateTime.ParseExact(fromText, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime toDate = DateTime.ParseExact(toText, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime nextFromDate = DateTime.ParseExact(nextFromText, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime nextToDate = DateTime.ParseExact(nextToText, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                if (DateTime.Compare(fromDate, toDate) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, row, colTuNgay - 1, errorKyKeTiepLonHonKyBatDau, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyKeTiepLonHonKyBatDau, 0);
                    return false;
                }
                // A marked next row is treated as a year piece of this period, which starts with
                // it, so the gap test is skipped. Otherwise the next start must be this end plus
                // one day: 30/06/2020 must be followed by 01/07/2020.
                if (nextYearSplitMark != "1")
                {
                    if (DateTime.Compare(toDate.AddDays(1.0), nextFromDate) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyThanhToanPhaiLienTiepNhau, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, row + 1, colTuNgay - 1, errorKyThanhToanPhaiLienTiepNhau, 0);
                        return false;
                    }
                }
                if (DateTime.Compare(nextFromDate, nextToDate) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, row, colTuNgay - 1, errorKyKeTiepLonHonKyBatDau, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyKeTiepLonHonKyBatDau, 0);
                    return false;
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
            return true;
        }

        /// <summary>
        /// Checks that period row rowKy lies inside the dates of header row rowHD and that its
        /// start is not after its end; rows and columns are 1-based. Empty dates on either row
        /// pass. Only the first failing test is reported: start before the contract start, then end
        /// after the contract end, then reversed dates. Parse errors are logged and yield true.
        /// </summary>
        public bool CheckDenNgayNhoHonTuNgay(SheetView sView, int rowHD, int rowKy, int colTuNgay, int colDenNgay, string errorDenNgayPhaiLonHonTuNgay, string errorTuNgayKyLonHonTuNgayHD, string errorDenNgayKyNhoHonDenNgayHD, bool tuDongXoaThongBao, int colTemVatNam)
        {
            try
            {
                string contractFromText = sView.Cells[rowHD - 1, colTuNgay - 1].Text.Trim();
                string contractToText = sView.Cells[rowHD - 1, colDenNgay - 1].Text.Trim();
                string periodFromText = sView.Cells[rowKy - 1, colTuNgay - 1].Text.Trim();
                string periodToText = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(periodFromText) || string.IsNullOrEmpty(periodToText))
                {
                    return true;
                }
                if (string.IsNullOrEmpty(contractFromText) || string.IsNullOrEmpty(contractToText))
                {
                    return true;
                }
                string yearSplitMark = sView.Cells[rowKy - 1, colTemVatNam - 1].Text.Trim();
                // Clearing happens before any test, so it runs even when a test below then fails;
                // marked rows go through RemoveValidateBackGround rather than RemoveValidate.
                if (tuDongXoaThongBao)
                {
                    if (yearSplitMark != "1")
                    {
                        HTKKFile.RemoveValidate(sView, rowKy - 1, colTuNgay - 1, false);
                        HTKKFile.RemoveValidate(sView, rowKy - 1, colDenNgay - 1, false);
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(sView, rowKy - 1, colTuNgay - 1);
                        HTKKFile.RemoveValidateBackGround(sView, rowKy - 1, colDenNgay - 1);
                    }
                }
                DateTime contractFrom = DateTime.ParseExact(contractFromText, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime contractTo = DateTime.ParseExact(contractToText, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime periodFrom = DateTime.ParseExact(periodFromText, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime periodTo = DateTime.ParseExact(periodToText, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                if (DateTime.Compare(contractFrom, periodFrom) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colTuNgay - 1, errorTuNgayKyLonHonTuNgayHD, 0);
                    return false;
                }
                if (DateTime.Compare(periodTo, contractTo) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colDenNgay - 1, errorDenNgayKyNhoHonDenNgayHD, 0);
                    return false;
                }
                if (DateTime.Compare(periodFrom, periodTo) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colTuNgay - 1, errorDenNgayPhaiLonHonTuNgay, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colDenNgay - 1, errorDenNgayPhaiLonHonTuNgay, 0);
                    return false;
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
            return true;
        }

        /// <summary>
        /// Maps each STT prefix before the first dot to the 1-based row numbers carrying it, across
        /// every table of sheet. Each table is scanned from DataLocationTemplateRowStart for as
        /// many rows as it has RowsValues. Rows 3, 3.1 and 3.2 all land under key 3, in scan order;
        /// rows with an empty STT are skipped. A null sheet or view gives an empty dictionary.
        /// </summary>
        public Dictionary<string, List<int>> LayCacHangCungHopDong(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT)
        {
            Dictionary<string, List<int>> rowsByContract = new Dictionary<string, List<int>>();
            if ((sheet == null) || (sView == null))
            {
                return rowsByContract;
            }
            try
            {
                for (int i = 0; i < sheet.Tables.Count; i++)
                {
                    HTKKCMCTableInfo table = sheet.Tables[i];
                    HTKKCMCDataLocation location = table.Location;
                    int dataLocationTemplateRowStart = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowsValues = table.RowsValues;
                    int rowOffset = 0;
                    while (rowOffset < rowsValues.Count)
                    {
                        int rowNumber = dataLocationTemplateRowStart + rowOffset;
                        string stt = sView.Cells[rowNumber - 1, colSTT - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(stt))
                        {
                            // Split always yields at least one element, so sttParts[0] is the
                            // prefix even without a dot.
                            string[] sttParts = stt.Split(new char[] { '.' });
                            if (rowsByContract.ContainsKey(sttParts[0]))
                            {
                                rowsByContract[sttParts[0]].Add(rowNumber);
                            }
                            else
                            {
                                List<int> rows = new List<int> {
                                    rowNumber
                                };
                                rowsByContract.Add(sttParts[0], rows);
                            }
                        }
                        rowOffset++;
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
            return rowsByContract;
        }

        /// <summary>
        /// Computes the month count and value of period row row (1-based, like rowHD), writes them
        /// into the row, refreshes sums on the row's parent and header, and returns the header
        /// total. The header total is read from its cell and this row's value added, so each call
        /// adds to whatever the header already shows. Header rows, rows with no code, empty dates
        /// or a monthly price of 0 or less return the header total without writing anything. Months
        /// are whole months plus a day fraction chosen by the shape of the start and end days.
        /// </summary>
        public double TinhTongGiaTriHD(SheetView sView, int rowHD, int row, int colMaHD, int colTuNgay, int colDenNgay, int colGiaChoThue1Thang, int colTemVatNam, int colTongGiaTriHD, int colTemSoThang, int colTemTronThang, int colSoThang, bool tuDongSoThang)
        {
            double contractTotal = 0.0;
            double contractMonths = 0.0;
            try
            {
                contractTotal = Convert.ToDouble(sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Value);
                contractMonths = Convert.ToDouble(sView.Cells[rowHD - 1, colTemSoThang - 1].Value);
                // In the marked branch a row matching none of the three shapes keeps 0 months and
                // value 0.
                double rowValue = 0.0;
                string rowCode = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                if (string.IsNullOrEmpty(rowCode))
                {
                    return contractTotal;
                }
                double monthlyRent = Convert.ToDouble(sView.Cells[row - 1, colGiaChoThue1Thang - 1].Value);
                string yearSplitMarkText = sView.Cells[row - 1, colTemVatNam - 1].Text.Trim();
                int yearSplitMark = string.IsNullOrEmpty(yearSplitMarkText) ? 0 : Convert.ToInt32(yearSplitMarkText);
                string fromText = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string toText = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(fromText) || string.IsNullOrEmpty(toText) || ((monthlyRent <= 0.0) || string.IsNullOrEmpty(rowCode)))
                {
                    return contractTotal;
                }
                if (rowCode != this.MA_HOP_DONG)
                {
                    DateTime fromDate = DateTime.ParseExact(fromText, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime toDate = DateTime.ParseExact(toText, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    string fromYear = fromDate.ToString("yyyy");
                    string toYear = toDate.ToString("yyyy");
                    double rowMonths = 0.0;
                    string monthShape = "0";
                    int parentRow = 0;
                    int stepsUp = 0;
                    string parentToText = "";
                    string parentFromText = "";
                    // For a marked row, walk up past the marked rows to the first unmarked one,
                    // the period its pieces were cut from.
                    int scanRow = row;
                    if (yearSplitMarkText == "1")
                    {
                        while (yearSplitMarkText == "1")
                        {
                            scanRow--;
                            yearSplitMarkText = sView.Cells[scanRow - 1, colTemVatNam - 1].Text.Trim();
                            stepsUp++;
                        }
                        parentRow = scanRow;
                        if (parentRow > 0)
                        {
                            parentFromText = sView.Cells[parentRow - 1, colTuNgay - 1].Text.Trim();
                            parentToText = sView.Cells[parentRow - 1, colDenNgay - 1].Text.Trim();
                        }
                        // The walk overwrote the mark text, so it is read again from the row
                        // itself.
                        yearSplitMarkText = sView.Cells[row - 1, colTemVatNam - 1].Text.Trim();
                        yearSplitMark = string.IsNullOrEmpty(yearSplitMarkText) ? 0 : Convert.ToInt32(yearSplitMarkText);
                    }
                    DateTime parentFrom = DateTime.MinValue;
                    DateTime parentTo = DateTime.MinValue;
                    if (!string.IsNullOrEmpty(parentToText) && !string.IsNullOrEmpty(parentFromText))
                    {
                        parentFrom = DateTime.ParseExact(parentFromText, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        parentTo = DateTime.ParseExact(parentToText, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    }
                    // Piece pricing applies only when the parent period is whole months, such as
                    // 01/07/2020 to 30/06/2021, or runs to the day before its start day, such as
                    // 15/07/2020 to 14/01/2021; other parents fall through to the ordinary
                    // pricing.
                    if ((yearSplitMark == 1) && !string.IsNullOrEmpty(parentToText) && !string.IsNullOrEmpty(parentFromText) && (((parentFrom.Day == 1) && (parentTo.Day == DateTime.DaysInMonth(parentTo.Year, parentTo.Month))) || ((parentTo.Day != DateTime.DaysInMonth(parentTo.Year, parentTo.Month)) && ((parentFrom.Day - parentTo.Day) == 1))))
                    {
                        if ((fromDate.Day == 1) && (toDate.Day == DateTime.DaysInMonth(toDate.Year, toDate.Month)))
                        {
                            // Whole calendar months: 01/07/2020 to 31/12/2020 gives 0 × 12 + 5 + 1
                            // = 6 months.
                            rowMonths = rowValue = (((toDate.Year - fromDate.Year) * 12) + (toDate.Month - fromDate.Month)) + 1;
                            rowValue *= monthlyRent;
                            monthShape = "1";
                        }
                        else if ((fromDate.Day != 1) && (toDate.Day == DateTime.DaysInMonth(toDate.Year, toDate.Month)))
                        {
                            rowValue = (((toDate.Year - fromDate.Year) * 12) + (toDate.Month - fromDate.Month)) + 0.0;
                            // Part month at the start, scaled by the parent's cycle: parent
                            // 15/07/2020 to 14/01/2021, piece 15/07/2020 to 31/12/2020 gives 5 +
                            // (31 − 15 + 1) / (31 − 15 + 14 + 1) = 5 + 17/31 ≈ 5.548 months.
                            rowMonths = rowValue = rowValue + ((DateTime.DaysInMonth(parentFrom.Year, parentFrom.Month) - fromDate.Day) + 1) / ((((double) DateTime.DaysInMonth(parentFrom.Year, parentFrom.Month)) - parentFrom.Day) + parentTo.Day + 1.0);
                            rowValue *= monthlyRent;
                            monthShape = "3.1";
                        }
                        else if ((fromDate.Day == 1) && (toDate.Day != DateTime.DaysInMonth(toDate.Year, toDate.Month)))
                        {
                            rowValue = (((toDate.Year - fromDate.Year) * 12) + (toDate.Month - fromDate.Month)) + 0.0;
                            // Part month at the end on the same scale: piece 01/01/2021 to
                            // 14/01/2021 of that parent gives 0 + 14 / ((31 − 15 + 1) + 14) =
                            // 14/31 ≈ 0.452, so the two pieces sum to 6 months.
                            rowMonths = rowValue = rowValue + toDate.Day / (((double) ((DateTime.DaysInMonth(parentFrom.Year, parentFrom.Month) - parentFrom.Day) + 1)) + parentTo.Day);
                            rowValue *= monthlyRent;
                            monthShape = "3.2";
                        }
                        // Shape code and unrounded months go to helper columns; only the value
                        // cell is rounded, using Math.Round's default midpoint-to-even rule.
                        sView.Cells[row - 1, colTemTronThang - 1].Text = monthShape.ToString();
                        sView.Cells[row - 1, colTemSoThang - 1].Text = rowMonths.ToString();
                        sView.Cells[row - 1, colTongGiaTriHD - 1].Text = Math.Round(rowValue, 0).ToString();
                        // Re-sums every marked row directly below the parent, including the one
                        // just written, onto the parent row.
                        int markedRow = parentRow + 1;
                        double markedTotal = 0.0;
                        double markedMonths = 0.0;
                        while (sView.Cells[markedRow - 1, colTemVatNam - 1].Text.Trim() == "1")
                        {
                            markedTotal += Convert.ToDouble(sView.Cells[markedRow - 1, colTongGiaTriHD - 1].Value);
                            markedMonths += Convert.ToDouble(sView.Cells[markedRow - 1, colTemSoThang - 1].Value);
                            markedRow++;
                        }
                        if (parentRow > 0)
                        {
                            sView.Cells[parentRow - 1, colTemSoThang - 1].Text = Convert.ToString(markedMonths);
                            sView.Cells[parentRow - 1, colTongGiaTriHD - 1].Text = Convert.ToString(markedTotal);
                        }
                        // The unrounded value is added, so the header total is rounded only once,
                        // when written.
                        contractTotal += rowValue;
                        contractMonths += rowMonths;
                        sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Text = Math.Round(contractTotal, 0).ToString();
                        if (tuDongSoThang)
                        {
                            // colTemSoThang keeps the exact month count, colSoThang the rounded
                            // one.
                            sView.Cells[rowHD - 1, colTemSoThang - 1].Value = contractMonths;
                            sView.Cells[rowHD - 1, colSoThang - 1].Text = Math.Round(contractMonths, 0).ToString();
                        }
                    }
                    else
                    {
                        // A row whose dates differ in splitDay element 2 is not priced here, and
                        // the header total is returned as it was.
                        if (!string.IsNullOrEmpty(fromText) && (!string.IsNullOrEmpty(toText) && (splitDay(fromText)[2] != splitDay(toText)[2])))
                        {
                            return contractTotal;
                        }
                        if ((fromDate.Day == 1) && (toDate.Day == DateTime.DaysInMonth(toDate.Year, toDate.Month)))
                        {
                            // Whole months, shape 1: 01/01/2020 to 31/03/2020 gives 2 + 1 = 3.
                            rowMonths = rowValue = (((toDate.Year - fromDate.Year) * 12) + (toDate.Month - fromDate.Month)) + 1;
                            rowValue *= monthlyRent;
                            monthShape = "1";
                        }
                        else if (((fromDate.Day != 1) && (toDate.Day != DateTime.DaysInMonth(toDate.Year, toDate.Month))) && ((fromDate.Day - toDate.Day) == 1))
                        {
                            // Start day exactly one after the end day, shape 2: 15/01/2020 to
                            // 14/04/2020 gives 3 months with no fraction.
                            rowMonths = rowValue = (((toDate.Year - fromDate.Year) * 12) + (toDate.Month - fromDate.Month)) + 0.0;
                            rowValue *= monthlyRent;
                            monthShape = "2";
                        }
                        else if (((fromDate.Day != 1) && (toDate.Day != DateTime.DaysInMonth(toDate.Year, toDate.Month))) && ((fromDate.Day - toDate.Day) > 1))
                        {
                            rowValue = (((toDate.Year - fromDate.Year) * 12) + (toDate.Month - fromDate.Month)) + 0.0;
                            // Gap of more than one day, shape 4: 20/01/2020 to 14/04/2020 gives 3
                            // − (20 − 14 − 1)/30 = 3 − 5/30 ≈ 2.833.
                            rowMonths = rowValue = rowValue - ((fromDate.Day - toDate.Day) - 1) / ((double) DateTime.DaysInMonth(toDate.Year, toDate.Month));
                            rowValue *= monthlyRent;
                            monthShape = "4";
                        }
                        else if (((fromDate.Day != 1) && (toDate.Day != DateTime.DaysInMonth(toDate.Year, toDate.Month))) && ((fromDate.Day - toDate.Day) < 1))
                        {
                            rowValue = (((toDate.Year - fromDate.Year) * 12) + (toDate.Month - fromDate.Month)) + 0.0;
                            // End day on or after the start day, shape 5: 10/01/2020 to 20/03/2020
                            // gives 2 + (20 − 10 + 1)/31 = 2 + 11/31 ≈ 2.355.
                            rowMonths = rowValue = rowValue + ((toDate.Day - fromDate.Day) + 1) / ((double) DateTime.DaysInMonth(toDate.Year, toDate.Month));
                            rowValue *= monthlyRent;
                            monthShape = "5";
                        }
                        else if (((fromDate.Day != 1) && (toDate.Day == DateTime.DaysInMonth(toDate.Year, toDate.Month))) && ((fromDate.Day - toDate.Day) < 1))
                        {
                            rowValue = (((toDate.Year - fromDate.Year) * 12) + (toDate.Month - fromDate.Month)) + 0.0;
                            // Shape 6.1 uses the same formula with the end at month end:
                            // 10/01/2020 to 31/03/2020 gives 2 + 22/31 ≈ 2.710.
                            rowMonths = rowValue = rowValue + ((toDate.Day - fromDate.Day) + 1) / ((double) DateTime.DaysInMonth(toDate.Year, toDate.Month));
                            rowValue *= monthlyRent;
                            monthShape = "6.1";
                        }
                        else if (((fromDate.Day == 1) && (toDate.Day != DateTime.DaysInMonth(toDate.Year, toDate.Month))) && ((fromDate.Day - toDate.Day) < 1))
                        {
                            // Shape 6.2, start on day 1: 01/01/2020 to 20/03/2020 gives 2 + 20/31
                            // ≈ 2.645.
                            rowMonths = rowValue = (((toDate.Year - fromDate.Year) * 12) + (toDate.Month - fromDate.Month)) + ((double) (ConvertHelpers.ConvertToDouble1(toDate.Day) / ((double) ConvertHelpers.ConvertToDouble1(DateTime.DaysInMonth(toDate.Year, toDate.Month)))));
                            rowValue *= monthlyRent;
                            monthShape = "6.2";
                        }
                        else
                        {
                            // Every other case counts whole months inclusive, shape 7: 31/01/2020
                            // to 30/04/2020 fails all tests above and gives 3 + 1 = 4.
                            rowMonths = rowValue = (((((toDate.Year - fromDate.Year) * 12) + toDate.Month) - fromDate.Month) + 1);
                            rowValue *= monthlyRent;
                            monthShape = "7";
                        }
                        contractTotal += rowValue;
                        contractMonths += rowMonths;
                        sView.Cells[row - 1, colTemTronThang - 1].Text = monthShape.ToString();
                        sView.Cells[row - 1, colTemSoThang - 1].Text = rowMonths.ToString();
                        sView.Cells[row - 1, colTongGiaTriHD - 1].Text = Math.Round(rowValue, 0).ToString();
                        sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Text = Math.Round(contractTotal, 0).ToString();
                        // For an unmarked row parentRow is still 0, so this scan starts at row 1
                        // and the parent write below is skipped.
                        int markedRow = parentRow + 1;
                        double markedTotal = 0.0;
                        double markedMonths = 0.0;
                        while (sView.Cells[markedRow - 1, colTemVatNam - 1].Text.Trim() == "1")
                        {
                            markedTotal += Convert.ToDouble(sView.Cells[markedRow - 1, colTongGiaTriHD - 1].Value);
                            markedMonths += Convert.ToDouble(sView.Cells[markedRow - 1, colTemSoThang - 1].Value);
                            markedRow++;
                        }
                        if (parentRow > 0)
                        {
                            sView.Cells[parentRow - 1, colTemSoThang - 1].Text = Convert.ToString(markedMonths);
                            sView.Cells[parentRow - 1, colTongGiaTriHD - 1].Text = Convert.ToString(markedTotal);
                        }
                        if (tuDongSoThang)
                        {
                            sView.Cells[rowHD - 1, colTemSoThang - 1].Value = contractMonths;
                            sView.Cells[rowHD - 1, colSoThang - 1].Text = Math.Round(contractMonths, 0).ToString();
                        }
                    }
                    // The code sums the marked rows above, at and below this row, and stores the
                    // sums on the first unmarked row above.
                    if (sView.Cells[row - 1, colTemVatNam - 1].Text.Trim() == "1")
                    {
                        // Starts at the row itself so its own values are part of the sum.
                        scanRow = row;
                        string mark = sView.Cells[scanRow - 1, colTemVatNam - 1].Text.Trim();
                        double blockTotal = 0.0;
                        double blockMonths = 0.0;
                        while (mark == "1")
                        {
                            blockTotal += Convert.ToDouble(sView.Cells[scanRow - 1, colTongGiaTriHD - 1].Value);
                            blockMonths += Convert.ToDouble(sView.Cells[scanRow - 1, colTemSoThang - 1].Value);
                            scanRow--;
                            mark = sView.Cells[scanRow - 1, colTemVatNam - 1].Text.Trim();
                        }
                        // Then adds the marked rows that follow, up to the first unmarked one.
                        int nextRow = row + 1;
                        while (sView.Cells[nextRow - 1, colTemVatNam - 1].Text.Trim() == "1")
                        {
                            blockTotal += Convert.ToDouble(sView.Cells[nextRow - 1, colTongGiaTriHD - 1].Value);
                            blockMonths += Convert.ToDouble(sView.Cells[nextRow - 1, colTemSoThang - 1].Value);
                            nextRow++;
                        }
                        sView.Cells[scanRow - 1, colTemSoThang - 1].Text = Convert.ToString(blockMonths);
                        sView.Cells[scanRow - 1, colTongGiaTriHD - 1].Text = Convert.ToString(blockTotal);
                    }
                    if (rowCode != this.MA_HOP_DONG)
                    {
                        GeneralFunctions.LockUnLockCol(sView, row, colTongGiaTriHD, false, false);
                    }
                    else
                    {
                        GeneralFunctions.LockUnLockCol(sView, rowHD, colTongGiaTriHD, true, false);
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
            // The header total with this row added, the unchanged header total after an early
            // return, or whatever it held when an exception was logged.
            return contractTotal;
        }
    }
}
