namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// A Validity of a form in the look-up map: the dates it holds for and the data file name.
    /// </summary>
    public class HTKKTraCuuValidity
    {
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string DataFile { get; set; }
        public string ThueKhauTru { get; set; }
        public string ThuePhaiNop { get; set; }
    }
}
