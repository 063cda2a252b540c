namespace ConvertDB
{
    public enum FontIndex
    {
        None,
        Unicode,
        TCVN3
    }

    /// <summary>
    /// Converts Vietnamese text between Unicode and TCVN3 (ABC) through clsUnicodeConvert and its
    /// vowel tables. A source of None means the other encoding than the target.
    /// </summary>
    public class ConvertFont
    {
        public void Convert(ref string text, FontIndex from, FontIndex to)
        {
            if (from == FontIndex.None)
                from = to == FontIndex.TCVN3 ? FontIndex.Unicode : FontIndex.TCVN3;
            if (from == to || to == FontIndex.None) return;
            text = TAX.HTKK.Utilities.clsUnicodeConvert.DefaultInstance.Convert(text, CharacterSet(from), CharacterSet(to));
        }

        private static TAX.HTKK.Utilities.clsUnicodeConvert.CharacterSet CharacterSet(FontIndex font)
        {
            return font == FontIndex.TCVN3 ? TAX.HTKK.Utilities.clsUnicodeConvert.CharacterSet.TCVN : TAX.HTKK.Utilities.clsUnicodeConvert.CharacterSet.UNICODE;
        }
    }
}
