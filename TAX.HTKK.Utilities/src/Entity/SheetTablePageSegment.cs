namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// A segment of a sheet's table, by the table's index: on the current page of a very large
    /// sheet, rows RowStart to RowStart + RowCount - 1 of the table's RowsValues, drawn from
    /// 1-based sheet row SheetRowStart on SheetRows sheet rows (at least its template row).
    /// showFooter tells whether the page is the last one, which carries the footers and totals.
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
