using System.Collections.Generic;

namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// One table row: its values in the order of the row's columns (RowInfo cells), and whether
    /// the row is shown ("1", the default) or hidden ("0").
    /// </summary>
    public class HTKKCMCRowValue
    {
        public HTKKCMCRowValue()
        {
            RowValue = new List<string>();
            RowDisplay = "1";
        }

        public List<string> RowValue { get; set; }
        public string RowDisplay { get; set; }
    }
}
