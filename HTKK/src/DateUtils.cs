using System;
using System.Globalization;

namespace HTKK
{
    /// <summary>
    /// Date helpers of the period dialog. Formats are written in upper case the way the dialog
    /// writes them ("YYYY", "DDMMYYYY", "DD/MM/YYYY", "MMYYYY").
    /// </summary>
    public class DateUtils
    {
        /// <summary>
        /// Number of days from tuNgay to denNgay: positive when denNgay is later, 0 on the same
        /// day.
        /// </summary>
        public static int GetSoNgay(DateTime tuNgay, DateTime denNgay)
        {
            return (denNgay.Date - tuNgay.Date).Days;
        }

        /// <summary>
        /// Number of months from tuThang to denThang, both "MMYYYY": "012024" to "032024" gives 2,
        /// so a period covers GetSoThang + 1 months.
        /// </summary>
        public static int GetSoThang(string tuThang, string denThang)
        {
            int tu = int.Parse(tuThang.Substring(2, 4)) * 12 + int.Parse(tuThang.Substring(0, 2));
            int den = int.Parse(denThang.Substring(2, 4)) * 12 + int.Parse(denThang.Substring(0, 2));
            return den - tu;
        }

        public string ToString(DateTime date, string format)
        {
            return date.ToString(ToNetFormat(format), CultureInfo.InvariantCulture);
        }

        /// <summary>Null when the text does not match the format.</summary>
        public DateTime? ToDate(string text, string format)
        {
            DateTime date;
            if (DateTime.TryParseExact(text.Trim(), ToNetFormat(format), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return null;
        }

        private static string ToNetFormat(string format)
        {
            return format.Replace("YYYY", "yyyy").Replace("DD", "dd");
        }
    }
}
