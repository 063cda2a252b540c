/*
 * Keeps two checkbox cells on the first sheet of a spread mutually exclusive: when a click leaves
 * one of them checked, the other is cleared. Each cell position comes from a CellId_ct16 pair,
 * read as column at index 0 and row at index 1.
 */
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using Newtonsoft.Json;
using FarPoint.Win.Spread.Model;

namespace TAX.HTKK.Business
{
    public partial class PlGdlkCellChangeHandler
    {
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Clicks on any other sheet leave the cells unchanged.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView activeSheet = winFpSpread.Sheets[0];
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Convert.ToBoolean turns a null cell value into false, so nothing is
                        // cleared.
                        bool val = Convert.ToBoolean(activeSheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        // Only checking clears the partner, so unchecking can leave both boxes
                        // empty.
                        if (val) activeSheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                        // Returning here skips the second cell test.
                        return;
                    }
                    if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool val = Convert.ToBoolean(activeSheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (val) activeSheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Records the failure under this method's name before passing the exception on to
                // the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
