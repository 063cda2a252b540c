using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TAX.HTKK.Utilities.Core
{
    /// <summary>Amounts written out in Vietnamese words, as declarations show them beside the figure.</summary>
    public static class MoneyHelpers
    {
        private static readonly string[] Digits = { "không", "một", "hai", "ba", "bốn", "năm", "sáu", "bảy", "tám", "chín" };
        private static readonly string[] Groups = { "", " nghìn", " triệu", " tỷ" };

        /// <summary>
        /// "1234567" gives "Một triệu hai trăm ba mươi bốn nghìn năm trăm sáu mươi bảy đồng".
        /// Thousand separators are ignored and a fraction is dropped; zero gives "Không đồng" and
        /// text that is no number gives "".
        /// </summary>
        public static string MoneyToText(string money)
        {
            string text = (money ?? "").Trim().Replace(",", "").Replace(" ", "");
            decimal value;
            if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                return "";
            bool negative = value < 0;
            decimal number = decimal.Truncate(negative ? -value : value);
            if (number == 0) return "Không đồng";

            List<int> groups = new List<int>();
            while (number > 0)
            {
                groups.Add((int)(number % 1000));
                number = decimal.Truncate(number / 1000);
            }

            StringBuilder words = new StringBuilder();
            for (int i = groups.Count - 1; i >= 0; i--)
            {
                int group = groups[i];
                if (group == 0)
                {
                    // A whole billion block of zeros still names its "tỷ" when higher blocks exist.
                    if (i % 3 == 0 && i > 0 && i < groups.Count - 1 && words.Length > 0) words.Append(" tỷ");
                    continue;
                }
                bool full = words.Length > 0;
                if (full) words.Append(' ');
                words.Append(GroupToText(group, full));
                words.Append(i == 0 ? "" : (i % 3 == 0 ? " tỷ" : Groups[i % 3]));
            }

            string result = (negative ? "âm " : "") + words.ToString().Trim() + " đồng";
            return char.ToUpper(result[0]) + result.Substring(1);
        }

        /// <summary>Words of 1..999; full means higher groups come before, so "không trăm" and "lẻ" are read.</summary>
        private static string GroupToText(int group, bool full)
        {
            int hundreds = group / 100, tens = group % 100 / 10, units = group % 10;
            List<string> parts = new List<string>();
            if (hundreds > 0 || full)
                parts.Add(Digits[hundreds] + " trăm");
            if (tens == 0 && units > 0 && (hundreds > 0 || full))
                parts.Add("lẻ");
            else if (tens == 1)
                parts.Add("mười");
            else if (tens > 1)
                parts.Add(Digits[tens] + " mươi");
            if (units > 0)
            {
                if (units == 1 && tens > 1) parts.Add("mốt");
                else if (units == 5 && tens > 0) parts.Add("lăm");
                else if (units == 4 && tens > 1) parts.Add("tư");
                else parts.Add(Digits[units]);
            }
            return string.Join(" ", parts);
        }
    }
}
