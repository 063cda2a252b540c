namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// A sheet by index, and whether its data is a table ("1") or fixed cells ("0").
    /// </summary>
    public class HTKKSheetInfo
    {
        public int SheetIndex { get; set; }
        public string DynamicData { get; set; }
    }
}
