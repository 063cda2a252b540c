using FarPoint.Win.Spread;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Utilities.Entity
{
    public partial class HTKKCMCTableInfo
    {
        /// <summary>
        /// Data row rowIdx (0-based) as the sheet shows it, the values of the row's columns joined
        /// by "###", the shape of a RowData element.
        /// </summary>
        public string GetRowData(SheetView sView, int rowIdx)
        {
            List<string> values = new List<string>();
            foreach (HTKKCMCTableCellInfo cell in RowsInfo.Cells)
                values.Add(ConvertHelpers.ConvertCellValueToTextWithControlType(sView, Location.DataLocationTemplateRowStart + rowIdx - 1, cell.CellTemplate.ColIndex - 1, cell.Controltype));
            return string.Join("###", values);
        }
    }
}
