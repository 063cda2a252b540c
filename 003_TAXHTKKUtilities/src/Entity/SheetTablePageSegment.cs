namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// A segment of a sheet's table, by the table's index.
    /// </summary>
    public class SheetTablePageSegment
    {
        public int TableIndex { get; set; }
    }
}
