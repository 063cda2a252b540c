using System.Collections.Generic;

namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// The static cells above (Header) or below (Footer) a table's rows; Length is the number of
    /// sheet rows they span, 0 when there are none.
    /// </summary>
    public class HTKKCMCStaticOfTable
    {
        public HTKKCMCStaticOfTable()
        {
            StaticCells = new List<HTKKCMCCellInfo>();
        }

        public List<HTKKCMCCellInfo> StaticCells { get; set; }
        public int Length { get; set; }
    }
}
