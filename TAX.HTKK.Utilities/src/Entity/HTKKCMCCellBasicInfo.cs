namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// A position on a sheet, 1-based: a template CellID "E_12" is column E (5), row 12. Callers
    /// subtract 1 from both to address the spreadsheet. Value holds the text kept with the
    /// position (the number shown in a table's STT cell, for one).
    /// </summary>
    public class HTKKCMCCellBasicInfo
    {
        public int RowIndex { get; set; }
        public int ColIndex { get; set; }
        public string Value { get; set; }
        public string Code { get; set; }
        public string ColumnName { get; set; }
        public int Splits { get; set; }
        public string Loai { get; set; }
        public string PreType { get; set; }
        public string XmlParentPath { get; set; }

        internal static HTKKCMCCellBasicInfo Copy(HTKKCMCCellBasicInfo position)
        {
            return position == null ? null : (HTKKCMCCellBasicInfo)position.MemberwiseClone();
        }

        /// <summary>
        /// Two positions are equal when they name the same row and column.
        /// </summary>
        public override bool Equals(object obj)
        {
            HTKKCMCCellBasicInfo other = obj as HTKKCMCCellBasicInfo;
            return other != null && other.RowIndex == RowIndex && other.ColIndex == ColIndex;
        }

        public override int GetHashCode()
        {
            return RowIndex * 16384 + ColIndex;
        }
    }
}
