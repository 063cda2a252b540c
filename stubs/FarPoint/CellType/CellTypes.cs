// Part of the stand-in for the FarPoint spreadsheet control: the cell types
// (namespace FarPoint.Win.Spread.CellType). A cell type turns a cell's Value into its Text and a
// Text set on the cell back into a Value; ToString() gives the bare class name, as the code tests.
using System;
using System.Drawing;
using System.Globalization;

namespace FarPoint.Win.Spread.CellType
{
    /// <summary>
    /// Cell types that turn a cell's value into the text it shows and back. BaseCellType's Format,
    /// Parse, Convert and Accepts keep values and text as given, and each subclass overrides only
    /// the ones it needs. Number and currency cells read numbers of several numeric types, or
    /// numeric text, through TryGetNumber. The number cell shows them rounded half away from zero
    /// with its own separators and reads such text back, with parentheses meaning negative. A mask
    /// cell keeps only the characters typed in the mask's slots and puts the literals back when it
    /// shows them, and a checkbox cell turns numbers and text into bool. Text, combo box and button
    /// cells only hold their settings.
    /// </summary>
    public interface ICellType
    {
    }

    public enum NegativeFormat
    {
        UseRegional,
        Parentheses,
        LeftMinus
    }

    /// <summary>Common base: text as shown and read back, general formatting.</summary>
    public abstract class BaseCellType : ICellType
    {
        public override string ToString()
        {
            return GetType().Name;
        }

        internal virtual string Format(object value)
        {
            return FormatGeneral(value);
        }

        internal virtual object Parse(string text)
        {
            return text;
        }

        internal virtual object Convert(object value)
        {
            return value;
        }

        /// <summary>Whether text typed in the cell's editor may become its value.</summary>
        internal virtual bool Accepts(string text)
        {
            return true;
        }

        internal static string FormatGeneral(object value)
        {
            if (value == null) return string.Empty;
            return System.Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        internal static bool TryGetNumber(object value, out double number)
        {
            switch (value)
            {
                case double d: number = d; return true;
                case int i: number = i; return true;
                case long l: number = l; return true;
                case decimal m: number = (double)m; return true;
                case float f: number = f; return true;
                case short s: number = s; return true;
                case byte b: number = b; return true;
                case string str:
                    return double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            }
            number = 0;
            return false;
        }
    }

    public class NumberCellType : BaseCellType
    {
        public NumberCellType()
        {
            NumberFormatInfo nf = CultureInfo.CurrentCulture.NumberFormat;
            DecimalPlaces = nf.NumberDecimalDigits;
            DecimalSeparator = nf.NumberDecimalSeparator;
            Separator = nf.NumberGroupSeparator;
            MinimumValue = -99999999999999;
            MaximumValue = 99999999999999;
        }

        public int DecimalPlaces { get; set; }
        public string DecimalSeparator { get; set; }
        public string Separator { get; set; }
        public bool ShowSeparator { get; set; }
        public double MinimumValue { get; set; }
        public double MaximumValue { get; set; }
        public NegativeFormat NegativeFormat { get; set; }

        /// <summary>A number cell holds its numbers as double.</summary>
        internal override object Convert(object value)
        {
            double number;
            if (value != null && !(value is string) && TryGetNumber(value, out number)) return number;
            return value;
        }

        internal override string Format(object value)
        {
            double number;
            if (!TryGetNumber(value, out number)) return FormatGeneral(value);
            double rounded = Math.Round(Math.Abs(number), Math.Max(0, Math.Min(15, DecimalPlaces)), MidpointRounding.AwayFromZero);
            string digits = rounded.ToString("F" + Math.Max(0, DecimalPlaces), CultureInfo.InvariantCulture);
            string whole = digits, fraction = null;
            int dot = digits.IndexOf('.');
            if (dot >= 0)
            {
                whole = digits.Substring(0, dot);
                fraction = digits.Substring(dot + 1);
            }
            if (ShowSeparator && !string.IsNullOrEmpty(Separator))
            {
                for (int i = whole.Length - 3; i > 0; i -= 3)
                    whole = whole.Insert(i, Separator);
            }
            string text = fraction == null ? whole : whole + DecimalSeparator + fraction;
            if (number < 0 && rounded != 0)
                text = NegativeFormat == NegativeFormat.Parentheses ? "(" + text + ")" : "-" + text;
            return text;
        }

        /// <summary>A number within MinimumValue..MaximumValue, or nothing.</summary>
        internal override bool Accepts(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return true;
            object value = Parse(text);
            return value is double && (double)value >= MinimumValue && (double)value <= MaximumValue;
        }

        internal override object Parse(string text)
        {
            string s = text.Trim();
            bool negative = false;
            if (s.StartsWith("(") && s.EndsWith(")"))
            {
                negative = true;
                s = s.Substring(1, s.Length - 2);
            }
            if (!string.IsNullOrEmpty(Separator) && Separator != DecimalSeparator)
                s = s.Replace(Separator, "");
            if (!string.IsNullOrEmpty(DecimalSeparator))
                s = s.Replace(DecimalSeparator, ".");
            double number;
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return text;
            return negative ? -number : number;
        }
    }

    public class CurrencyCellType : BaseCellType
    {
        public CurrencyCellType()
        {
            DecimalPlaces = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits;
        }

        public int DecimalPlaces { get; set; }

        internal override string Format(object value)
        {
            double number;
            if (!TryGetNumber(value, out number)) return FormatGeneral(value);
            return number.ToString("C" + DecimalPlaces, CultureInfo.CurrentCulture);
        }

        internal override object Parse(string text)
        {
            double number;
            if (double.TryParse(text, NumberStyles.Currency, CultureInfo.CurrentCulture, out number))
                return number;
            return text;
        }
    }

    public class TextCellType : BaseCellType
    {
        public bool WordWrap { get; set; }
        public int MaxLength { get; set; } = 255;
        public bool Multiline { get; set; }
    }

    public class ComboBoxCellType : BaseCellType
    {
        public string[] Items { get; set; } = new string[0];
        public string[] ItemData { get; set; } = new string[0];
        public bool Editable { get; set; }
    }

    /// <summary>
    /// A mask cell holds the characters typed without the mask's literals and shows them with the
    /// literals: in "00/00/0000", the text "15/11/2026" is the value "15112026", as the code reads
    /// a date's value (ddMMyyyy) and its text (dd/MM/yyyy).
    /// </summary>
    public class MaskCellType : BaseCellType
    {
        public string Mask { get; set; } = string.Empty;
        public char MaskChar { get; set; } = '_';

        private bool Literal(int i)
        {
            return "09#L?&CAa".IndexOf(Mask[i]) < 0;
        }

        internal override object Convert(object value)
        {
            string s = value as string;
            if (s == null || s.Length != Mask.Length) return value;
            string typed = "";
            for (int i = 0; i < s.Length; i++)
            {
                if (!Literal(i)) typed += s[i];
                else if (s[i] != Mask[i]) return value;
            }
            return typed;
        }

        internal override object Parse(string text)
        {
            return Convert(text);
        }

        internal override string Format(object value)
        {
            string s = value as string;
            int slots = 0;
            for (int i = 0; i < Mask.Length; i++)
                if (!Literal(i)) slots++;
            if (s == null || s.Length != slots || slots == Mask.Length) return FormatGeneral(value);
            string text = "";
            for (int i = 0, k = 0; i < Mask.Length; i++)
                text += Literal(i) ? Mask[i] : s[k++];
            return text;
        }
    }

    public class ButtonCellType : BaseCellType
    {
        public string Text { get; set; } = string.Empty;
        public bool TwoState { get; set; }
        public Color ButtonColor { get; set; } = SystemColors.Control;
        public Image Picture { get; set; }
        public int ShadowSize { get; set; } = 1;
        public Color TextColor { get; set; } = SystemColors.ControlText;
        public bool WordWrap { get; set; }
    }

    /// <summary>A checkbox cell holds a real bool, whatever it is given.</summary>
    public class CheckBoxCellType : BaseCellType
    {
        internal override object Convert(object value)
        {
            if (value == null || value is bool) return value;
            double number;
            if (!(value is string) && TryGetNumber(value, out number)) return number != 0;
            string s = value.ToString().Trim().ToLowerInvariant();
            return s == "true" || s == "1" || s == "x";
        }

        internal override object Parse(string text)
        {
            return Convert(text);
        }
    }
}
