namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// A value checked for duplicates by ValidateBase.ValidateDuplicate.
    /// </summary>
    public class ReturnMessageInfo
    {
        public string ValueCellIndex { get; set; }
    }
}
