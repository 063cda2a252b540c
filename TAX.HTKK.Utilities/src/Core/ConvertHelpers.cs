/*
 * Converts loosely typed values (plain objects, database nulls and FarPoint Spread cell contents)
 * into dates, numbers, booleans and strings. Most helpers return a default rather than throwing
 * when input is null or unparsable. It also computes fiscal-quarter start and end dates and wraps
 * ConvertFont text-encoding conversions. GetNgayCuoiQuy builds on GetNgayDauQuy and GetSoNgay. The
 * only shared state is a public static dictionary of CellTypeKHBS records, which nothing here
 * fills or reads.
 */
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using System.Globalization;
using ConvertDB;

namespace TAX.HTKK.Utilities.Core
{
    public static class ConvertHelpers
    {
        /// <summary>
        /// Shared by every caller of this static class; it is never initialised here, so it stays
        /// null until other code assigns it.
        /// </summary>
        public static Dictionary<string, CellTypeKHBS> _dicCellType_01_1_KHBS;

        /// <summary>
        /// Hàm convert Object sang DateTime ( định dạng theo param format)
        /// </summary>
        public static DateTime ConvertToDateTime(object obj, string format = "dd/MM/yyyy")
        {
            // Null, DBNull or text that does not match the format all return this default value,
            // DateTime.MinValue, since TryParseExact also writes MinValue on failure.
            DateTime result = new DateTime();

            string str = string.Empty;
            if (obj != null && obj != DBNull.Value)
                str = obj.ToString();
            else
                return result;

            // Parsed with the current culture, so month or day names in the format depend on the
            // machine's locale; ConvertToDateTime2 differs only in using the invariant culture.
            DateTime.TryParseExact(str, format, CultureInfo.CurrentCulture, DateTimeStyles.None, out result);

            return result;
        }
        /// <summary>
        /// Hàm convert Object sang DateTime ( định dạng theo param format)
        /// </summary>
        public static DateTime ConvertToDateTime2(object obj, string pattern)
        {
            DateTime result = new DateTime();

            string str = string.Empty;
            if (obj != null && obj != DBNull.Value)
                str = obj.ToString();
            else
                return result;

            DateTime.TryParseExact(str, pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);

            return result;
        }
        /// <summary>
        /// Convert dùng cho KHBS 01/1.KHBS
        /// </summary>
        public static string ConvertDateTimeToStr(DateTime obj, string format)
        {
            // The "yyyyMMdd" layout is used whenever HTKKFormater.isNullString reports the given
            // format as null.
            string _strFormat = "yyyyMMdd";
            if (!HTKKFormater.isNullString(format))
                _strFormat = format;

            return obj.ToString(_strFormat);
        }

        public static double ConvertToDouble(this object obj)
        {
            double result = 0;

            string str = string.Empty;
            if (obj != null && obj != DBNull.Value)
                str = obj.ToString();
            else
                return result;

            // Parsed with the current culture's separators; on failure TryParse sets result to 0,
            // so bad text reads as 0.
            double.TryParse(str, out result);

            return result;
        }

        public static bool ConvertToBool(this object obj)
        {
            bool result = false;

            string str = string.Empty;
            if (obj != null && obj != DBNull.Value)
                str = obj.ToString();
            else
                return result;

            // Only "True" or "False" text, in any case, gives a value; "1", "x" and other text
            // give false.
            bool.TryParse(str, out result);

            return result;
        }

        public static int ConvertToInt(this object obj, int def = 0)
        {
            int result = def;

            string str = string.Empty;
            if (obj != null && obj != DBNull.Value)
                str = obj.ToString().Replace(".", "").Replace(",", "");
            else
                return result;

            // Text that still fails to parse, or overflows int, gives def rather than 0.
            if (!int.TryParse(str, out result)) result = def;

            return result;
        }

        public static string ConvertToString(this object obj)
        {
            string result = string.Empty;
            // DBNull is mapped to "" here instead of its own ToString output.
            if (obj != null && obj != DBNull.Value) result = obj.ToString();
            else
                return "";
            return result;
        }

        public static string ConvertCellValueToText(FarPoint.Win.Spread.SheetView sView, int row, int col)
        {
            string result = string.Empty;
            try
            {
                var objCell = sView.Cells[row, col];
                if (objCell == null) return string.Empty;

                // Cells without a cell type are read through their displayed Text.
                if (objCell.CellType == null) return ConvertToString(objCell.Text);

                // Matching is on the exact runtime type name, so a subclass with another name
                // falls to the default branch. Number and currency cells give the raw Value, while
                // date and other cells give the formatted Text.
                switch (objCell.CellType.GetType().Name)
                {
                    case "NumberCellType":
                        result = ConvertToString(objCell.Value);
                        break;
                    case "CurrencyCellType":
                        result = ConvertToString(objCell.Value);
                        break;
                    case "DateTimeCellType":
                        result = ConvertToString(objCell.Text);
                        break;
                    default:
                        result = ConvertToString(objCell.Text);
                        break;
                }
            }
            catch (Exception ex)
            {

            }

            // Any exception while reading the cell is swallowed, and the empty string is returned.
            return result;
        }
        public static string ConvertCellValueToTextWithControlType(FarPoint.Win.Spread.SheetView sView, int row, int col, string controlType)
        {
            var objCell = sView.Cells[row, col];
            if (objCell == null) return string.Empty;
            string result = string.Empty;

            // Control type "16" reads the cell's raw Value; "14" and every other code read the
            // displayed Text.
            switch (controlType)
            {
                case "16":
                    result = ConvertToString(objCell.Value);
                    break;
                case "14":
                    result = ConvertToString(objCell.Text);
                    break;
                default:
                    result = ConvertToString(objCell.Text);
                    break;
            }
            return result;
        }
        public static string GetValueImportExcel(FarPoint.Win.Spread.SheetView sView, int row, int col, string controlType)
        {
            var objCell = sView.Cells[row, col];
            if (objCell == null) return string.Empty;
            string result = string.Empty;

            switch (controlType)
            {
                case "16":
                    // For control type "16", dots and spaces are also stripped from the value's
                    // text.
                    result = ConvertToString(objCell.Value).Replace(".", "").Replace(" ","");
                    break;
                case "14":
                    result = ConvertToString(objCell.Text);
                    break;
                case "2":
                    // For control type "2", the text "x", "1" or "true" in any case becomes
                    // "True"; any other text becomes "False".
                    if (objCell.Text.ToLower() == "x" || objCell.Text.ToLower() == "1" || objCell.Text.ToLower() == "true") result = "True";
                    else result = "False";
                    break;
                default:
                    result = ConvertToString(objCell.Text);
                    break;
            }
            return result;
        }
        public static double ConvertToDouble1(this object obj)
        {
            double result = 0;

            string str = string.Empty;
            if (obj != null && obj != DBNull.Value)
                str = obj.ToString().Replace(",", "").Replace(".", "");
            else
                return result;

            double.TryParse(str, out result);

            return result;
        }

        public static Decimal ToNumber(this object obj, string decimalT = ".")
        {
            decimal result = 0;

            string str = string.Empty;

            // Null, DBNull, or text that HTKKFormater.isNullString treats as null all give 0
            // without parsing.
            if (obj == null || obj == DBNull.Value || HTKKFormater.isNullString(obj.ToString())) return 0;
            if (obj.GetType() == typeof(System.Double) || obj.GetType() == typeof(double)
                || obj.GetType() == typeof(System.Int32) || obj.GetType() == typeof(int)
                || obj.GetType() == typeof(System.Int16) || obj.GetType() == typeof(System.Int64)
                || obj.GetType() == typeof(long) || obj.GetType() == typeof(decimal))
            {
                // Numeric boxes are parsed through ToString with the current culture, so this
                // depends on the same culture for the round trip; a double printed in exponent
                // form also reaches this branch, so the exponent is allowed.
                result = decimal.Parse(obj.ToString(), System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent);
            }
            else if (obj.ToString().IndexOf("E") > -1)
            {
                // Text containing an upper-case "E" is read as exponent notation with the
                // invariant culture, so "1.5E3" gives 1500.
                result = decimal.Parse(obj.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                // With "." as decimal separator, commas are treated as thousands separators and
                // dropped; with "," the dots are dropped and the comma becomes the point. Example:
                // "1.234,5" gives 1234.5. Any other separator leaves str empty and decimal.Parse
                // throws. The text then has a dot point, so it is read with the invariant culture.
                if (".".Equals(decimalT))
                {
                    str = obj.ToString().Replace(",", "");
                }
                else if (",".Equals(decimalT))
                {
                    str = obj.ToString().Replace(".", "").Replace(",", ".");
                }
                result = decimal.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
            }

            return result;
        }

        public static string ToStr(this object obj)
        {
            var result = "";
            // Null or text that isNullString treats as null gives "", otherwise the object's own
            // ToString output.
            if (obj == null || HTKKFormater.isNullString(obj.ToString())) return "";
            result = obj.ToString();
            return result;
        }

        public static string UNICODETOTCVN(string xINPUT)
        {
            if (string.IsNullOrEmpty(xINPUT)) return xINPUT;
            string xOUTPUT = xINPUT;

            ConvertFont objF = new ConvertFont();
            // The source index is FontIndex.None and the target is TCVN3. Null or empty input is
            // returned unchanged.
            objF.Convert(ref xOUTPUT, FontIndex.None, FontIndex.TCVN3);
            return xOUTPUT;
        }

        public static string VN2UN(string xINPUT)
        {
            if (string.IsNullOrEmpty(xINPUT)) return xINPUT;
            string xOUTPUT = xINPUT;

            ConvertFont objF = new ConvertFont();
            // VN2UN and T2U make the same ConvertFont call, with FontIndex.Unicode as the target.
            objF.Convert(ref xOUTPUT, FontIndex.None, FontIndex.Unicode);
            return xOUTPUT;
        }

        public static string T2U(string xINPUT)
        {
            if (string.IsNullOrEmpty(xINPUT)) return xINPUT;
            string xOUTPUT = xINPUT;

            ConvertFont objF = new ConvertFont();
            objF.Convert(ref xOUTPUT, FontIndex.None, FontIndex.Unicode);
            return xOUTPUT;
        }

        /// <summary>
        /// Lay ngay cua cac quy trong nam
        /// </summary>
        public static DateTime GetNgayDauQuy(int iQuy, int iNam, int iNgayBdNamTc, int iThangBdNamTc)
        {
            DateTime result = new DateTime();
            try
            {
                // Each quarter is three months after the fiscal start month. Example: quarter 3
                // with start month 7 gives 6 + 7 = 13, which wraps to month 1 of iNam + 1.
                var month = ((iQuy - 1) * 3) + iThangBdNamTc;
                var year = iNam;
                if (month > 12)
                {
                    month = month - 12;
                    year = iNam + 1;
                }
                // A start day that does not exist in the computed month, such as 31 in a 30-day
                // month, makes the constructor throw; the exception is logged and rethrown.
                result = new DateTime(year, month, iNgayBdNamTc);
                return result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public static DateTime GetNgayCuoiQuy(int iQuy, int iNam, int iNgayBdNamTc, int iThangBdNamTc)
        {
            DateTime result = new DateTime();
            try
            {
                // Example: quarter 1 with start month 1 gives last month 3 and next month 4;
                // quarter 4 with start month 10 gives 21, which wraps to month 9 of the next year.
                int month = ((iQuy - 1) * 3) + iThangBdNamTc + 2;
                int iMonthNext = month + 1;
                int iYear = iNam;
                int iYear_Next = iNam;
                // A fiscal year starting on day 1 ends the quarter on the last day of its last
                // month; any other start day ends it the day before the next quarter starts.
                if (iNgayBdNamTc == 1)
                {
                    iMonthNext = month + 1;
                    iYear = iNam;
                    iYear_Next = iNam;
                    if (month > 12)
                    {
                        month = month - 12;
                        iYear = iNam + 1;
                    }
                    if (iMonthNext > 12)
                    {
                        iMonthNext = iMonthNext - 12;
                        iYear_Next = iNam + 1;
                    }
                    // Caps the next year at 9999, the largest year DateTime accepts, so the
                    // constructor below does not throw for iNam = 9999.
                    if (iYear_Next >= 10000)
                    {
                        iYear_Next = 9999;
                    }
                    // Days between the first of the last month and the first of the next month,
                    // minus one. Example: March gives 31 - 1 = 30, and 1 March + 30 days = 31
                    // March.
                    int iSoNgay = GetSoNgay(new DateTime(iYear, month, 1), new DateTime(iYear_Next, iMonthNext, 1)) - 1;
                    result = new DateTime(iYear, month, 1).AddDays(iSoNgay);
                }
                else
                {
                    // Example: start day 15 and start month 1 make quarter 1 end on 14 April, one
                    // day before quarter 2 starts on 15 April.
                    result = GetNgayDauQuy(iQuy + 1, iNam, iNgayBdNamTc, iThangBdNamTc).AddDays(-1);
                }

                return result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public static int GetSoNgay(DateTime fromDate, DateTime toDate)
        {
            try
            {
                TimeSpan day = toDate - fromDate;
                // Days counts whole days only, so a partial day is dropped, and it is negative
                // when toDate is earlier. The catch path returns -1.
                return day.Days;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return -1;
            }
        }

        public static string ToStringOrDefault(this object obj, string defaultValue = "")
        {
            try
            {
                // Unlike ToStr, a non-null object with empty text returns "" rather than
                // defaultValue.
                if (obj == null || obj == DBNull.Value) return defaultValue;
                return obj.ToString();
            }
            catch
            {
                return defaultValue;
            }
        }

        public static bool IsNullOrEmpty(this object obj, string ignore = "")
        {
            try
            {
                if (obj == null || string.IsNullOrEmpty(obj.ToString())) return true;
                // ignore is removed before the emptiness test, so "000" with ignore "0" is empty.
                // With the default empty ignore, Replace throws ArgumentException for any
                // non-empty text, and the catch returns false.
                return string.IsNullOrEmpty(obj.ToString().Replace(ignore, ""));
            }
            catch
            {
                return false;
            }
        }

        public static int ToIntOrDefault(this object obj, int defaultValue = 0)
        {
            try
            {
                // obj.IsNullOrEmpty() uses the default ignore, so it is true only for null or
                // empty text and otherwise lets parsing go on.
                if (obj == null || obj == DBNull.Value || obj.IsNullOrEmpty()) return defaultValue;
                // Separators are removed before ConvertToInt, which removes them again; text that
                // does not parse gives defaultValue.
                return ConvertToInt(obj.ToString().Replace(".", "").Replace(",", ""), defaultValue);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static bool ToBoolOrDefault(this object obj, bool defaultValue = false)
        {
            try
            {
                if (obj == null || obj == DBNull.Value) return defaultValue;
                // Only text that bool.TryParse accepts, "True" or "False" in any case, is read;
                // other text gives defaultValue.
                bool result;
                return bool.TryParse(obj.ToString(), out result) ? result : defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }
        public static bool IsNulOrEmpty(this string str)
        {
            // Extension form of string.IsNullOrEmpty; it can be called on a null string reference.
            return string.IsNullOrEmpty(str);
        }
    }
    /// <summary>
    /// Plain data holder that ties a sheet index, row and column to a Spread cell type and a value;
    /// its instances are what _dicCellType_01_1_KHBS holds.
    /// </summary>
    public class CellTypeKHBS
    {
        private int _sheetIndex;

        public int sheetIndex
        {
            get { return _sheetIndex; }
            set { _sheetIndex = value; }
        }
        private int _row;

        public int row
        {
            get { return _row; }
            set { _row = value; }
        }
        private int _col;

        public int col
        {
            get { return _col; }
            set { _col = value; }
        }

        private ICellType _iCellType;

        public ICellType iCellType
        {
            get { return _iCellType; }
            set { _iCellType = value; }
        }

        private object _value;
        public object value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
