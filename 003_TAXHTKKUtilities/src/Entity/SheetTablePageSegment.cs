namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// The part of a sheet's table shown on a page: the table's index, its first row and number
    /// of rows of the page (in RowsValues), the sheet rows they take from SheetRowStart, and
    /// whether the page shows the table's footer.
    /// </summary>
    public class SheetTablePageSegment
    {
        public int TableIndex { get; set; }
        public int RowStart { get; set; }
        public int RowCount { get; set; }
        public int SheetRowStart { get; set; }
        public int SheetRows { get; set; }
        public bool showFooter { get; set; }
    }
}
