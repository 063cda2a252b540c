using System.Collections.Generic;

namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// The column template of a table row. RowPath is the XPath of a row under the table node of
    /// the declaration; RowDefaultDisplay "0" hides the empty default row.
    /// </summary>
    public class HTKKCMCRowInfo
    {
        public HTKKCMCRowInfo()
        {
            Cells = new List<HTKKCMCTableCellInfo>();
        }

        public List<HTKKCMCTableCellInfo> Cells { get; set; }
        public string RowPath { get; set; }
        public string RowDefaultDisplay { get; set; }
    }
}
