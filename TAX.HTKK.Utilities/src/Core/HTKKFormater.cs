using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TAX.HTKK.Utilities.Core
{
    /// <summary>
    /// Text checks and date/number formatting shared by the period dialog, the data files and the
    /// form handlers. Dates are shown as dd/MM/yyyy; file names and period keys carry them as
    /// digits only (ddMMyyyy, MMyyyy, yyyy).
    /// </summary>
    public static class HTKKFormater
    {
        private static readonly string[] DayMonthYear = { "d/M/yyyy", "dd/MM/yyyy", "ddMMyyyy", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss" };

        /// <summary>True for null, empty or blank text.</summary>
        public static bool isNullString(string str)
        {
            return str == null || str.Trim().Length == 0;
        }

        /// <summary>Zero-based sheet column of column letters: "A" gives 0, "AB" gives 27.</summary>
        public static int GetColunmIndexByColumName(string columnName)
        {
            return HTKKFile.ColumnLettersToIndex(columnName.Trim().ToUpper()) - 1;
        }

        public static bool IsDateTime(string str, string format, out DateTime result)
        {
            return DateTime.TryParseExact((str ?? "").Trim(), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }

        /// <summary>True when the text is one or more digits only.</summary>
        public static bool IsNumber(string str)
        {
            return !string.IsNullOrEmpty(str) && str.All(char.IsDigit);
        }

        /// <summary>
        /// Reads a day/month/year date with a four-digit year, as typed in a dd/MM/yyyy mask
        /// (blanks of an unfinished mask are ignored, so "1 /3 /2024" is 01/03/2024).
        /// </summary>
        public static DateTime ConvertToDateTime(string str, out bool isDate)
        {
            DateTime result;
            string text = (str ?? "").Replace(" ", "");
            isDate = DateTime.TryParseExact(text, new[] { "d/M/yyyy", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
            return result;
        }

        /// <summary>The date in dd/MM/yyyy, or the text unchanged when it is not a date.</summary>
        public static string FormatDdmmyyyy(string str)
        {
            bool isDate;
            DateTime date = ConvertToDateTime(str, out isDate);
            return isDate ? date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) : str;
        }

        public static bool IsYear(string str)
        {
            int year;
            string text = (str ?? "").Trim();
            return text.Length == 4 && IsNumber(text) && int.TryParse(text, out year) && year >= 1;
        }

        public static bool IsMonth(string str)
        {
            int month;
            string text = (str ?? "").Trim();
            return text.Length > 0 && text.Length <= 2 && IsNumber(text) && int.TryParse(text, out month) && month >= 1 && month <= 12;
        }

        public static int ConvertObjectToInt(string str, int defaultValue)
        {
            int result;
            return int.TryParse((str ?? "").Trim(), out result) ? result : defaultValue;
        }

        public static bool CheckFileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// A date as dd/MM/yyyy from ddMMyyyy, dd/MM/yyyy or yyyy-MM-dd[THH:mm:ss]. Text that is
        /// no date comes back unchanged, or empty when onlyValid is set.
        /// </summary>
        public static string toDateDDMMYYYY(string str, bool onlyValid = false)
        {
            DateTime date;
            if (DateTime.TryParseExact((str ?? "").Trim(), DayMonthYear, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            return onlyValid ? "" : str;
        }

        /// <summary>A month as MM/yyyy from MMyyyy, MM/yyyy or yyyy-MM.</summary>
        public static string toDateMMYYYY(string str, bool onlyValid = false)
        {
            DateTime date;
            if (DateTime.TryParseExact((str ?? "").Trim(), new[] { "MMyyyy", "M/yyyy", "MM/yyyy", "yyyy-MM" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date.ToString("MM/yyyy", CultureInfo.InvariantCulture);
            return onlyValid ? "" : str;
        }

        /// <summary>A time as HH:mm:ss from HHmmss or HH:mm:ss.</summary>
        public static string toTimeHHMMSS(string str, bool onlyValid = false)
        {
            DateTime date;
            if (DateTime.TryParseExact((str ?? "").Trim(), new[] { "HHmmss", "H:m:s", "HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            return onlyValid ? "" : str;
        }

        /// <summary>A date and time as dd/MM/yyyy HH:mm:ss from ddMMyyyyHHmmss, the shown form or yyyy-MM-ddTHH:mm:ss.</summary>
        public static string toDateAndTimeDDMMYYYYHHMMSS(string str, bool onlyValid = false)
        {
            DateTime date;
            string[] formats = { "ddMMyyyyHHmmss", "dd/MM/yyyy HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss" };
            if (DateTime.TryParseExact((str ?? "").Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            return onlyValid ? "" : str;
        }

        /// <summary>ddMMyyyy digits of a file name or period key as dd/MM/yyyy.</summary>
        public static string FormatStringToDate(string str)
        {
            return toDateDDMMYYYY(str, false);
        }

        /// <summary>
        /// The first day of the period a key names, as the number yyyyMMdd: "15032020" and
        /// "15/03/2020" give 20200315, "032020" gives 20200301, "2020" gives 20200101; 0 when the
        /// key is none of these.
        /// </summary>
        public static int FormatStringToDateNumberBegin(string str)
        {
            DateTime? begin = PeriodBound(str, false);
            return begin.HasValue ? DateNumber(begin.Value) : 0;
        }

        /// <summary>The last day of the period a key names, as yyyyMMdd ("032020" gives 20200331).</summary>
        public static int FormatStringToDateNumberEnd(string str)
        {
            DateTime? end = PeriodBound(str, true);
            return end.HasValue ? DateNumber(end.Value) : 0;
        }

        private static int DateNumber(DateTime date)
        {
            return date.Year * 10000 + date.Month * 100 + date.Day;
        }

        private static DateTime? PeriodBound(string str, bool end)
        {
            string text = (str ?? "").Trim().Replace("/", "");
            DateTime date;
            if (DateTime.TryParseExact(text, "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            if (DateTime.TryParseExact(text, "MMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return end ? date.AddMonths(1).AddDays(-1) : date;
            if (DateTime.TryParseExact(text, "yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return end ? date.AddYears(1).AddDays(-1) : date;
            return null;
        }

        /// <summary>
        /// The kind of period a data file's period key has, by its layout: "Y" year (yyyy,
        /// yyyy_yyyy, Ln_yyyy, yyyy_MMyyyy_MMyyyy), "M" month (MMyyyy, MMyyyy_MMyyyy), "Q" quarter
        /// (Qnyyyy and the ranges built on it), "D" day (ddMMyyyy, Ln_ddMMyyyy, ddMMyyyy_ddMMyyyy)
        /// and "D_Y" a year with its first and last day (yyyy_ddMMyyyy_ddMMyyyy, and forms 78 and
        /// 58 whatever the layout).
        /// </summary>
        public static string GetKieuKyByLengh(string key, string id)
        {
            string text = key ?? "";
            if (id == "78" || id == "58") return "D_Y";
            if (text.IndexOf('Q') >= 0) return "Q";
            switch (text.Length)
            {
                case 4:
                case 7:
                case 9:
                case 18:
                    return "Y";
                case 6:
                case 13:
                    return "M";
                case 8:
                case 11:
                case 17:
                    return "D";
                case 22:
                    return "D_Y";
            }
            return "";
        }

        /// <summary>The version part of a data file name: "X_012016_2.0.1.xml" gives "2.0.1".</summary>
        public static string GetVersionXML(string fileName)
        {
            string name = Path.GetFileNameWithoutExtension(fileName ?? "");
            int i = name.LastIndexOf('_');
            return i < 0 ? "" : name.Substring(i + 1);
        }
    }
}
