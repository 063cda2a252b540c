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
        /// Builds consecutive periods of soThangOnDinh months from tuNgay to denNgay. Each period
        /// that crosses a year end is followed by its per-year pieces. Every row taken by a piece
        /// is added to hangVatNam. If parsing fails or a key repeats, the error is logged and the
        /// periods built so far are returned.
        /// </summary>
        public Dictionary<DateTime, DateTime> TuDongTachKy(int soThangOnDinh, string tuNgay, string denNgay, int row, ref List<int> hangVatNam)
        {
            Dictionary<DateTime, DateTime> dictionary = new Dictionary<DateTime, DateTime>();
            try
            {
                DateTime time = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime time2 = DateTime.ParseExact(denNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                TimeSpan span = time2 - time;
                // Period count is the day span divided by 30.4375 days per month and by the period
                // length, rounded to one decimal. For 01/01/2020 to 31/12/2021 with 6-month
                // periods: 730 / 30.4375 = 23.98 months, / 6 = 3.997, which rounds to 4.0, so the
                // loop runs 4 times. A fractional count such as 3.3 still runs 4 times because the
                // loop tests i < num.
                double num = Convert.ToDouble(Math.Round((double) ((span.Days / 30.4375) / ((double) soThangOnDinh)), 1));
                int num2 = 1;
                DateTime time3 = DateTime.Now;
                DateTime time4 = DateTime.Now;
                for (int i = 0; i < num; i++)
                {
                    time3 = (i == 0) ? time : time4.AddDays(1.0);
                    if (i == 0)
                    {
                        // The first period ends the day before the same date soThangOnDinh months
                        // later, e.g. 15/03 plus 6 months gives 14/09.
                        time4 = time.AddMonths(soThangOnDinh).AddDays(-1.0);
                        if (DateTime.Compare(time4, time2) > 0)
                        {
                            time4 = time2;
                        }
                    }
                    else
                    {
                        time4 = time3.AddMonths(soThangOnDinh);
                        // While the end date is still ahead, the tentative end is nudged by one
                        // day: back when its day number equals the start's day number, forward
                        // when it is larger.
                        if (DateTime.Compare(time2, time4) > 0)
                        {
                            if ((time3.Day == 1) && ((time4.Day - time3.Day) == 0))
                            {
                                time4 = time4.AddDays(-1.0);
                            }
                            else if ((time3.Day == 1) && ((time4.Day - time3.Day) > 0))
                            {
                                time4 = time4.AddDays(1.0);
                            }
                            if ((time3.Day != 1) && ((time4.Day - time3.Day) == 0))
                            {
                                time4 = time4.AddDays(-1.0);
                            }
                            else if ((time3.Day != 1) && ((time4.Day - time3.Day) > 0))
                            {
                                time4 = time4.AddDays(1.0);
                            }
                        }
                        else
                        {
                            // The last period is clamped to the contract end date.
                            time4 = time2;
                        }
                    }
                    // The whole period is added before its per-year pieces, so every piece's start
                    // is shifted by 1 ms below. The first piece starts on the same date as the
                    // period, and Dictionary.Add throws on a duplicate key.
                    dictionary.Add(time3, time4);
                    Dictionary<DateTime, DateTime> dictionary2 = this.TachKyNhoHonNeuVatNam(time3, time4);
                    if (dictionary2.Count > 0)
                    {
                        foreach (KeyValuePair<DateTime, DateTime> pair in dictionary2)
                        {
                            dictionary.Add(pair.Key.AddMilliseconds(1.0), pair.Value);
                            // The row number counts the periods passed (i), the pieces already
                            // placed (num2) and one more, relative to row.
                            hangVatNam.Add(((row + i) + num2) + 1);
                            num2++;
                        }
                    }
                    // This holds only when num is a whole number. It adds a trailing period from
                    // the day after the last end up to denNgay, with its own year pieces.
                    if ((i == (num - 1.0)) && (DateTime.Compare(time4, time2) < 0))
                    {
                        dictionary.Add(time4.AddDays(1.0), time2);
                        Dictionary<DateTime, DateTime> dictionary3 = this.TachKyNhoHonNeuVatNam(time4.AddDays(1.0), time2);
                        if (dictionary3.Count > 0)
                        {
                            foreach (KeyValuePair<DateTime, DateTime> pair5 in dictionary3)
                            {
                                dictionary.Add(pair5.Key.AddMilliseconds(1.0), pair5.Value);
                                hangVatNam.Add(((row + i) + num2) + 2);
                                num2++;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
            return dictionary;
        }

        /// <summary>
        /// Returns an empty dictionary when both dates fall in the same year. Otherwise it returns
        /// one entry per calendar year: the start date to 31/12, full years 01/01 to 31/12, then
        /// 01/01 to the end date. For 15/06/2020 to 10/03/2022 that gives three entries.
        /// </summary>
        public Dictionary<DateTime, DateTime> TachKyNhoHonNeuVatNam(DateTime kyBatDau, DateTime kyKeTiep)
        {
            Dictionary<DateTime, DateTime> dictionary = new Dictionary<DateTime, DateTime>();
            int year = Convert.ToInt32(kyBatDau.ToString("yyyy"));
            int num2 = Convert.ToInt32(kyKeTiep.ToString("yyyy"));
            if (year != num2)
            {
                for (int i = year; i <= num2; i++)
                {
                    if (i == year)
                    {
                        DateTime time = lastDayOfYear(year);
                        dictionary.Add(kyBatDau, time);
                    }
                    else if (i == num2)
                    {
                        DateTime time2 = firstDayOfYear(num2);
                        dictionary.Add(time2, kyKeTiep);
                    }
                    else
                    {
                        DateTime key = new DateTime(i, 1, 1);
                        DateTime time4 = new DateTime(i, 12, 31);
                        dictionary.Add(key, time4);
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Splits one contract-period row into year pieces inserted as new rows, and returns how
        /// many rows were inserted. It returns 0 on every early exit and on any logged exception.
        /// </summary>
        public int TuDongTachNeuVatNam(SheetView sView, HTKKCMCSheetInfo sheet, int row, int colMaHopDongKy, int colTenHopDongKy, int colTuNgay, int colDenNgay, int colGiaChoThue1Thang, int colSTT, int colTemVatNam, List<int> colAnKyXoaData, List<int> colAnKyKhongXoa, int colTemDongTuSinh, int colKyThanhToanOnDinh, int rowHD)
        {
            Dictionary<DateTime, DateTime> dictionary = new Dictionary<DateTime, DateTime>();
            int num = 0;
            try
            {
                string str = sView.Cells[row - 1, colMaHopDongKy - 1].Text.Trim();
                // The contract header row and empty rows are never split.
                if (string.IsNullOrEmpty(str) || (str == this.MA_HOP_DONG))
                {
                    return num;
                }
                string str2 = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(str2))
                {
                    return num;
                }
                string str3 = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(str3))
                {
                    return num;
                }
                // "." is stripped as a thousands separator before parsing. Non-numeric text
                // throws, so nothing is split.
                int num2 = Convert.ToInt32(sView.Cells[row - 1, colGiaChoThue1Thang - 1].Text.Trim().Replace(".", ""));
                if (num2 <= 0)
                {
                    return num;
                }
                // A row is not split when both dates give the same third part from splitDay.
                if ((!string.IsNullOrEmpty(str2) && !string.IsNullOrEmpty(str3)) && (splitDay(str2)[2] == splitDay(str3)[2]))
                {
                    return num;
                }
                DateTime time = DateTime.ParseExact(str2, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime time2 = DateTime.ParseExact(str3, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                if (DateTime.Compare(time, time2) > 0)
                {
                    return num;
                }
                // Earlier generated year rows under this row are removed first, so running the
                // split again does not stack duplicates.
                this.XoaHangVatNamNeuTuSinh(sView, sheet, colMaHopDongKy, colTemVatNam, rowHD, row, colSTT);
                List<int> list = new List<int>();
                Dictionary<DateTime, DateTime> dictionary2 = this.TachKyNhoHonNeuVatNam(time, time2);
                if (dictionary2.Count > 0)
                {
                    int num3 = 0;
                    foreach (KeyValuePair<DateTime, DateTime> pair in dictionary2)
                    {
                        dictionary.Add(pair.Key, pair.Value);
                        list.Add((row + num3) + 1);
                        num3++;
                    }
                }
                foreach (KeyValuePair<DateTime, DateTime> pair2 in dictionary)
                {
                    GeneralFunctions.InsertTableRow(sView, row + num, -1, row + num, -1, -1, sheet, 0);
                    sView.Cells[row + num, colTuNgay - 1].Text = pair2.Key.ToString("dd/MM/yyyy");
                    sView.Cells[row + num, colDenNgay - 1].Text = pair2.Value.ToString("dd/MM/yyyy");
                    sView.Cells[row + num, colGiaChoThue1Thang - 1].Value = num2;
                    if (num < dictionary.Count)
                    {
                        sView.Cells[row + num, colTenHopDongKy - 1].Text = this.dicDMHopDongTmp[this.MA_KY_THANH_TOAN];
                        sView.Cells[row + num, colMaHopDongKy - 1].Text = this.MA_KY_THANH_TOAN;
                    }
                    sView.Cells[row + num, colTemDongTuSinh - 1].Text = "1";
                    num++;
                }
                int num4 = 0;
                foreach (int num5 in list)
                {
                    // The list holds 1-based row numbers, hence the -1. Each year row gets the
                    // marker "1", and the last one is passed on to ResetDongThanhToanCuoiCung.
                    sView.Cells[num5 - 1, colTemVatNam - 1].Text = "1";
                    num4++;
                    if (num4 >= list.Count)
                    {
                        this.ResetDongThanhToanCuoiCung(sView, num5, colTenHopDongKy, colMaHopDongKy, colTemVatNam, colTemDongTuSinh, colDenNgay, rowHD);
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
            return num;
        }

        /// <summary>
        /// Removes rows below startRow that this split generated earlier. The scan covers at most
        /// 99 rows and stops at the first row that has an empty code, holds the contract code, is
        /// not marked "1", or whose number before "." differs from the header's. For example, under
        /// header "3" the rows "3.1" and "3.2" are removed.
        /// </summary>
        public void XoaHangVatNamNeuTuSinh(SheetView sView, HTKKCMCSheetInfo sheet, int colMaHD, int colTemVatNam, int rowHD, int startRow, int colSTT)
        {
            try
            {
                string str = sView.Cells[rowHD - 1, colSTT - 1].Text.Trim();
                int num = 0;
                for (int i = 1; i < 100; i++)
                {
                    string text;
                    string str2 = sView.Cells[(startRow + i) - 1, colSTT - 1].Text.Trim();
                    string str3 = sView.Cells[(startRow + i) - 1, colMaHD - 1].Text.Trim();
                    int num3 = Convert.ToInt32(sView.Cells[(startRow + i) - 1, colTemVatNam - 1].Value);
                    if (string.IsNullOrEmpty(str3) || (str3 == this.MA_HOP_DONG))
                    {
                        break;
                    }
                    if (num3 != 1)
                    {
                        break;
                    }
                    if ((text = str2).IndexOf(".") >= 0)
                    {
                        text = text.Substring(0, text.IndexOf("."));
                    }
                    if (string.IsNullOrEmpty(text) || (text != str))
                    {
                        break;
                    }
                    num = i;
                }
                if (num > 0)
                {
                    GeneralFunctions.RemoveDataRows(sView, 0, startRow, num, sheet);
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Here row is 0-based, unlike the 1-based rows in the other methods. Returns true when the
        /// check does not apply. Returns false after marking the offending cells pink. A parse
        /// exception is logged and reported as valid.
        /// </summary>
        public bool CheckCungHDCacKyPhaiLienTiep(SheetView sView, HTKKCMCSheetInfo sheet, int row, int colMaHD, int colSTT, int colTuNgay, int colDenNgay, int colTemVatNam, int colNamTinhThue, string errorKyKeTiepLonHonKyBatDau, string errorKyThanhToanPhaiLienTiepNhau)
        {
            try
            {
                string str = sView.Cells[row, colMaHD - 1].Text.Trim();
                if (str == this.MA_HOP_DONG)
                {
                    return true;
                }
                string text = sView.Cells[row, colSTT - 1].Text;
                if (text.IndexOf(".") >= 0)
                {
                    text = text.Substring(0, text.IndexOf("."));
                }
                string str3 = sView.Cells[row + 1, colSTT - 1].Text;
                if (str3.IndexOf(".") >= 0)
                {
                    str3 = str3.Substring(0, str3.IndexOf("."));
                }
                // If the next row belongs to another contract (a different number before "."),
                // there is nothing to chain to.
                if (!string.IsNullOrEmpty(sView.Cells[row + 1, colSTT - 1].Text) && (text != str3))
                {
                    return true;
                }
                string str4 = sView.Cells[row, colTuNgay - 1].Text.Trim();
                string str5 = sView.Cells[row, colDenNgay - 1].Text.Trim();
                string str6 = sView.Cells[row + 1, colTuNgay - 1].Text.Trim();
                string str7 = sView.Cells[row + 1, colDenNgay - 1].Text.Trim();
                string str8 = sView.Cells[row + 1, colTemVatNam - 1].Text.Trim();
                string str9 = sView.Cells[row + 1, colNamTinhThue - 1].Text.Trim();
                if (string.IsNullOrEmpty(str4) || string.IsNullOrEmpty(str5))
                {
                    return true;
                }
                if (string.IsNullOrEmpty(str6) || string.IsNullOrEmpty(str7))
                {
                    return true;
                }
                DateTime time = DateTime.ParseExact(str4, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime time2 = DateTime.ParseExact(str5, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime time3 = DateTime.ParseExact(str6, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime time4 = DateTime.ParseExact(str7, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                if (DateTime.Compare(time, time2) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, row, colTuNgay - 1, errorKyKeTiepLonHonKyBatDau, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyKeTiepLonHonKyBatDau, 0);
                    return false;
                }
                // Year-split rows are exempt from the gap rule. Otherwise the next start must be
                // exactly one day after this end.
                if (str8 != "1")
                {
                    if (DateTime.Compare(time2.AddDays(1.0), time3) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, row, colDenNgay - 1, errorKyThanhToanPhaiLienTiepNhau, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, row + 1, colTuNgay - 1, errorKyThanhToanPhaiLienTiepNhau, 0);
                        return false;
                    }
                }
                if (DateTime.Compare(time3, time4) > 0)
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
        /// Takes 1-based rows. Only the first failing rule is reported, in this order: period start
        /// before the contract start, period end after the contract end, then period start after
        /// period end.
        /// </summary>
        public bool CheckDenNgayNhoHonTuNgay(SheetView sView, int rowHD, int rowKy, int colTuNgay, int colDenNgay, string errorDenNgayPhaiLonHonTuNgay, string errorTuNgayKyLonHonTuNgayHD, string errorDenNgayKyNhoHonDenNgayHD, bool tuDongXoaThongBao, int colTemVatNam)
        {
            try
            {
                string str = sView.Cells[rowHD - 1, colTuNgay - 1].Text.Trim();
                string str2 = sView.Cells[rowHD - 1, colDenNgay - 1].Text.Trim();
                string str3 = sView.Cells[rowKy - 1, colTuNgay - 1].Text.Trim();
                string str4 = sView.Cells[rowKy - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(str3) || string.IsNullOrEmpty(str4))
                {
                    return true;
                }
                if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(str2))
                {
                    return true;
                }
                string text1 = sView.Cells[rowKy - 1, colTemVatNam - 1].Text.Trim();
                // Old messages are cleared before rechecking. Year-split rows only lose the pink
                // background.
                if (tuDongXoaThongBao)
                {
                    if (text1 != "1")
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
                DateTime time = DateTime.ParseExact(str, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime time2 = DateTime.ParseExact(str2, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime time3 = DateTime.ParseExact(str3, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime time4 = DateTime.ParseExact(str4, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                if (DateTime.Compare(time, time3) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colTuNgay - 1, errorTuNgayKyLonHonTuNgayHD, 0);
                    return false;
                }
                if (DateTime.Compare(time4, time2) > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, rowKy - 1, colDenNgay - 1, errorDenNgayKyNhoHonDenNgayHD, 0);
                    return false;
                }
                if (DateTime.Compare(time3, time4) > 0)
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
        /// Groups 1-based row numbers by the part of the number column before the first ".", e.g.
        /// "2", "2.1" and "2.2" all go under "2". Each table is read only for as many rows as it
        /// has RowsValues.
        /// </summary>
        public Dictionary<string, List<int>> LayCacHangCungHopDong(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT)
        {
            Dictionary<string, List<int>> dictionary = new Dictionary<string, List<int>>();
            if ((sheet == null) || (sView == null))
            {
                return dictionary;
            }
            try
            {
                for (int i = 0; i < sheet.Tables.Count; i++)
                {
                    HTKKCMCTableInfo info = sheet.Tables[i];
                    HTKKCMCDataLocation location = info.Location;
                    int dataLocationTemplateRowStart = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowsValues = info.RowsValues;
                    int num3 = 0;
                    while (num3 < rowsValues.Count)
                    {
                        int key = dataLocationTemplateRowStart + num3;
                        string str = sView.Cells[key - 1, colSTT - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(str))
                        {
                            string[] strArray = str.Split(new char[] { '.' });
                            if (dictionary.ContainsKey(strArray[0]))
                            {
                                dictionary[strArray[0]].Add(key);
                            }
                            else
                            {
                                List<int> list = new List<int> {
                                    key
                                };
                                dictionary.Add(strArray[0], list);
                            }
                        }
                        num3++;
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
            return dictionary;
        }

        /// <summary>
        /// Adds this row's value to the contract total read from rowHD, writes it back, and returns
        /// it. The month count is kept the same way, but rowHD receives it only when tuDongSoThang
        /// is set.
        /// </summary>
        public double TinhTongGiaTriHD(SheetView sView, int rowHD, int row, int colMaHD, int colTuNgay, int colDenNgay, int colGiaChoThue1Thang, int colTemVatNam, int colTongGiaTriHD, int colTemSoThang, int colTemTronThang, int colSoThang, bool tuDongSoThang)
        {
            double num = 0.0;
            double num2 = 0.0;
            try
            {
                num = Convert.ToDouble(sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Value);
                num2 = Convert.ToDouble(sView.Cells[rowHD - 1, colTemSoThang - 1].Value);
                double num3 = 0.0;
                string str = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                if (string.IsNullOrEmpty(str))
                {
                    return num;
                }
                double num4 = Convert.ToDouble(sView.Cells[row - 1, colGiaChoThue1Thang - 1].Value);
                string str2 = sView.Cells[row - 1, colTemVatNam - 1].Text.Trim();
                int num5 = string.IsNullOrEmpty(str2) ? 0 : Convert.ToInt32(str2);
                string str3 = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string str4 = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(str3) || string.IsNullOrEmpty(str4) || ((num4 <= 0.0) || string.IsNullOrEmpty(str)))
                {
                    return num;
                }
                if (str != this.MA_HOP_DONG)
                {
                    DateTime time = DateTime.ParseExact(str3, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime time2 = DateTime.ParseExact(str4, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    string str5 = time.ToString("yyyy");
                    string str6 = time2.ToString("yyyy");
                    double num7 = 0.0;
                    string text1 = "0";
                    int num9 = 0;
                    int num10 = 0;
                    string str7 = "";
                    string str8 = "";
                    int num11 = row;
                    // For a year-split row, the code walks upward past rows marked "1" to the
                    // parent period row. That row's dates give the day length used for the
                    // fractions below.
                    if (str2 == "1")
                    {
                        while (str2 == "1")
                        {
                            num11--;
                            str2 = sView.Cells[num11 - 1, colTemVatNam - 1].Text.Trim();
                            num10++;
                        }
                        num9 = num11;
                        if (num9 > 0)
                        {
                            str8 = sView.Cells[num9 - 1, colTuNgay - 1].Text.Trim();
                            str7 = sView.Cells[num9 - 1, colDenNgay - 1].Text.Trim();
                        }
                        str2 = sView.Cells[row - 1, colTemVatNam - 1].Text.Trim();
                        num5 = string.IsNullOrEmpty(str2) ? 0 : Convert.ToInt32(str2);
                    }
                    DateTime time3 = DateTime.MinValue;
                    DateTime time4 = DateTime.MinValue;
                    if (!string.IsNullOrEmpty(str7) && !string.IsNullOrEmpty(str8))
                    {
                        time3 = DateTime.ParseExact(str8, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        time4 = DateTime.ParseExact(str7, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    }
                    // The fractional rules for split rows apply only when the parent period runs
                    // whole months, from the 1st to the month end, or from day d to day d-1.
                    if ((num5 == 1) && !string.IsNullOrEmpty(str7) && !string.IsNullOrEmpty(str8) && (((time3.Day == 1) && (time4.Day == DateTime.DaysInMonth(time4.Year, time4.Month))) || ((time4.Day != DateTime.DaysInMonth(time4.Year, time4.Month)) && ((time3.Day - time4.Day) == 1))))
                    {
                        if ((time.Day == 1) && (time2.Day == DateTime.DaysInMonth(time2.Year, time2.Month)))
                        {
                            num7 = num3 = (((time2.Year - time.Year) * 12) + (time2.Month - time.Month)) + 1;
                            num3 *= num4;
                            text1 = "1";
                        }
                        else if ((time.Day != 1) && (time2.Day == DateTime.DaysInMonth(time2.Year, time2.Month)))
                        {
                            num3 = (((time2.Year - time.Year) * 12) + (time2.Month - time.Month)) + 0.0;
                            // Months between the dates, plus the days left in the start month over
                            // the parent period's span.
                            num7 = num3 = num3 + ((DateTime.DaysInMonth(time3.Year, time3.Month) - time.Day) + 1) / ((((double) DateTime.DaysInMonth(time3.Year, time3.Month)) - time3.Day) + time4.Day + 1.0);
                            num3 *= num4;
                            text1 = "3.1";
                        }
                        else if ((time.Day == 1) && (time2.Day != DateTime.DaysInMonth(time2.Year, time2.Month)))
                        {
                            num3 = (((time2.Year - time.Year) * 12) + (time2.Month - time.Month)) + 0.0;
                            // Months between the dates, plus the end day over the parent span.
                            // Parent 15/12/2020 to 14/01/2021 and row 01/01/2021 to 14/01/2021
                            // give 0 + 14 / (17 + 14) = 0.45.
                            num7 = num3 = num3 + time2.Day / (((double) ((DateTime.DaysInMonth(time3.Year, time3.Month) - time3.Day) + 1)) + time4.Day);
                            num3 *= num4;
                            text1 = "3.2";
                        }
                        sView.Cells[row - 1, colTemTronThang - 1].Text = text1.ToString();
                        sView.Cells[row - 1, colTemSoThang - 1].Text = num7.ToString();
                        sView.Cells[row - 1, colTongGiaTriHD - 1].Text = Math.Round(num3, 0).ToString();
                        int num21 = num9 + 1;
                        double num22 = 0.0;
                        double num23 = 0.0;
                        // The marked rows after the parent are summed and written into the parent
                        // row as its totals.
                        while (sView.Cells[num21 - 1, colTemVatNam - 1].Text.Trim() == "1")
                        {
                            num22 += Convert.ToDouble(sView.Cells[num21 - 1, colTongGiaTriHD - 1].Value);
                            num23 += Convert.ToDouble(sView.Cells[num21 - 1, colTemSoThang - 1].Value);
                            num21++;
                        }
                        if (num9 > 0)
                        {
                            sView.Cells[num9 - 1, colTemSoThang - 1].Text = Convert.ToString(num23);
                            sView.Cells[num9 - 1, colTongGiaTriHD - 1].Text = Convert.ToString(num22);
                        }
                        num += num3;
                        num2 += num7;
                        sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Text = Math.Round(num, 0).ToString();
                        if (tuDongSoThang)
                        {
                            sView.Cells[rowHD - 1, colTemSoThang - 1].Value = num2;
                            sView.Cells[rowHD - 1, colSoThang - 1].Text = Math.Round(num2, 0).ToString();
                        }
                    }
                    else
                    {
                        // An unsplit row is costed here only when both dates give the same third
                        // part from splitDay.
                        if (!string.IsNullOrEmpty(str3) && (!string.IsNullOrEmpty(str4) && (splitDay(str3)[2] != splitDay(str4)[2])))
                        {
                            return num;
                        }
                        if ((time.Day == 1) && (time2.Day == DateTime.DaysInMonth(time2.Year, time2.Month)))
                        {
                            // Whole months, e.g. 01/01 to 31/12 gives 12.
                            num7 = num3 = (((time2.Year - time.Year) * 12) + (time2.Month - time.Month)) + 1;
                            num3 *= num4;
                            text1 = "1";
                        }
                        else if (((time.Day != 1) && (time2.Day != DateTime.DaysInMonth(time2.Year, time2.Month))) && ((time.Day - time2.Day) == 1))
                        {
                            // Day d to day d-1 counts the month difference exactly, e.g. 16/01 to
                            // 15/04 gives 3.
                            num7 = num3 = (((time2.Year - time.Year) * 12) + (time2.Month - time.Month)) + 0.0;
                            num3 *= num4;
                            text1 = "2";
                        }
                        else if (((time.Day != 1) && (time2.Day != DateTime.DaysInMonth(time2.Year, time2.Month))) && ((time.Day - time2.Day) > 1))
                        {
                            num3 = (((time2.Year - time.Year) * 12) + (time2.Month - time.Month)) + 0.0;
                            // 10/01 to 05/04 gives 3 - (10 - 5 - 1) / 30 = 2.87.
                            num7 = num3 = num3 - ((double) ((time.Day - time2.Day) - 1)) / ((double) DateTime.DaysInMonth(time2.Year, time2.Month));
                            num3 *= num4;
                            text1 = "4";
                        }
                        else if (((time.Day != 1) && (time2.Day != DateTime.DaysInMonth(time2.Year, time2.Month))) && ((time.Day - time2.Day) < 1))
                        {
                            num3 = (((time2.Year - time.Year) * 12) + (time2.Month - time.Month)) + 0.0;
                            // 05/01 to 20/03 gives 2 + 16 / 31 = 2.52.
                            num7 = num3 = num3 + ((double) ((time2.Day - time.Day) + 1)) / ((double) DateTime.DaysInMonth(time2.Year, time2.Month));
                            num3 *= num4;
                            text1 = "5";
                        }
                        else if (((time.Day != 1) && (time2.Day == DateTime.DaysInMonth(time2.Year, time2.Month))) && ((time.Day - time2.Day) < 1))
                        {
                            num3 = (((time2.Year - time.Year) * 12) + (time2.Month - time.Month)) + 0.0;
                            num7 = num3 = num3 + ((double) ((time2.Day - time.Day) + 1)) / ((double) DateTime.DaysInMonth(time2.Year, time2.Month));
                            num3 *= num4;
                            text1 = "6.1";
                        }
                        else if (((time.Day == 1) && (time2.Day != DateTime.DaysInMonth(time2.Year, time2.Month))) && ((time.Day - time2.Day) < 1))
                        {
                            num7 = num3 = (((time2.Year - time.Year) * 12) + (time2.Month - time.Month)) + ((double) (ConvertHelpers.ConvertToDouble1(time2.Day) / ((double) ConvertHelpers.ConvertToDouble1(DateTime.DaysInMonth(time2.Year, time2.Month)))));
                            num3 *= num4;
                            text1 = "6.2";
                        }
                        else
                        {
                            // Any remaining shape counts both end months in full.
                            num7 = num3 = (((((time2.Year - time.Year) * 12) + time2.Month) - time.Month) + 1);
                            num3 *= num4;
                            text1 = "7";
                        }
                        num += num3;
                        num2 += num7;
                        sView.Cells[row - 1, colTemTronThang - 1].Text = text1.ToString();
                        sView.Cells[row - 1, colTemSoThang - 1].Text = num7.ToString();
                        sView.Cells[row - 1, colTongGiaTriHD - 1].Text = Math.Round(num3, 0).ToString();
                        sView.Cells[rowHD - 1, colTongGiaTriHD - 1].Text = Math.Round(num, 0).ToString();
                        int num18 = num9 + 1;
                        double num19 = 0.0;
                        double num20 = 0.0;
                        while (sView.Cells[num18 - 1, colTemVatNam - 1].Text.Trim() == "1")
                        {
                            num19 += Convert.ToDouble(sView.Cells[num18 - 1, colTongGiaTriHD - 1].Value);
                            num20 += Convert.ToDouble(sView.Cells[num18 - 1, colTemSoThang - 1].Value);
                            num18++;
                        }
                        if (num9 > 0)
                        {
                            sView.Cells[num9 - 1, colTemSoThang - 1].Text = Convert.ToString(num20);
                            sView.Cells[num9 - 1, colTongGiaTriHD - 1].Text = Convert.ToString(num19);
                        }
                        if (tuDongSoThang)
                        {
                            sView.Cells[rowHD - 1, colTemSoThang - 1].Value = num2;
                            sView.Cells[rowHD - 1, colSoThang - 1].Text = Math.Round(num2, 0).ToString();
                        }
                    }
                    // The code sums the marked rows above, at and below this row, and stores the
                    // sums on the first unmarked row above.
                    if (sView.Cells[row - 1, colTemVatNam - 1].Text.Trim() == "1")
                    {
                        num11 = row;
                        string text6 = sView.Cells[num11 - 1, colTemVatNam - 1].Text.Trim();
                        double num24 = 0.0;
                        double num25 = 0.0;
                        while (text6 == "1")
                        {
                            num24 += Convert.ToDouble(sView.Cells[num11 - 1, colTongGiaTriHD - 1].Value);
                            num25 += Convert.ToDouble(sView.Cells[num11 - 1, colTemSoThang - 1].Value);
                            num11--;
                            text6 = sView.Cells[num11 - 1, colTemVatNam - 1].Text.Trim();
                        }
                        int num26 = row + 1;
                        while (sView.Cells[num26 - 1, colTemVatNam - 1].Text.Trim() == "1")
                        {
                            num24 += Convert.ToDouble(sView.Cells[num26 - 1, colTongGiaTriHD - 1].Value);
                            num25 += Convert.ToDouble(sView.Cells[num26 - 1, colTemSoThang - 1].Value);
                            num26++;
                        }
                        sView.Cells[num11 - 1, colTemSoThang - 1].Text = Convert.ToString(num25);
                        sView.Cells[num11 - 1, colTongGiaTriHD - 1].Text = Convert.ToString(num24);
                    }
                    // The total-value column stays open on period rows. On the contract row it is
                    // locked.
                    if (str != this.MA_HOP_DONG)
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
            return num;
        }
    }
}
