namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// A cell of a data file by its key attribute (CellID "C_12" for one) and its Value.
    /// </summary>
    public class DictInfo
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
