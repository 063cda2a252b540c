using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Utilities.Entity
{
    public partial class HTKKCMCCellInfo
    {
        /// <summary>
        /// The cell's place in spreadsheet notation, column letters then row: "F38".
        /// </summary>
        public string Location
        {
            get { return HTKKFile.ColumnIndexToLetters(CellTemplate.ColIndex) + CellTemplate.RowIndex; }
        }
    }
}
