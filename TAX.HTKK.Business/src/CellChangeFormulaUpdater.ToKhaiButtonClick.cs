/*
 * Keeps two checkbox cells on the first sheet from both being ticked: when a click lands on one of
 * them and it is now ticked, the other is cleared. Clicks on any other cell or sheet change
 * nothing. Errors are logged under the method's name and passed on to the caller.
 */
using FarPoint.Win.Spread;
using System;
using TAX.HTKK.Utilities;
using System.Windows.Forms;
using System.Data.SqlClient;
using Newtonsoft.Json;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;


namespace TAX.HTKK.Business
{
    public partial class CellChangeFormulaUpdater
    {
        /// <summary>
        /// idxRow and idxCol identify the clicked cell; each CellId array holds the column at index
        /// 0 and the row at index 1.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Int32 idxRow, Int32 idxCol)
        {
            try
            {
                #region Sheet1 Event

                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView WinSheetView = winFpSpread.Sheets[0];

                    #region Event

                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])//Khi check vào lựa chọn Theo cơ quan thuế(Khi đó Bỏ chọn Tại phòng kế toán)
                    {
                        // The value is read after the click, so true means the box is now ticked;
                        // Convert.ToBoolean gives false for a null value.
                        Boolean bl_CheckValue = Convert.ToBoolean(WinSheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        // Unticking one box leaves the other as it is, so both may end up
                        // unticked.
                        if (bl_CheckValue)
                            WinSheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                        // Returning ends handling for this click, so the second cell check is not
                        // evaluated.
                        return;
                    }

                    // This mirrors the case above: ticking this box clears the first one.
                    if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        Boolean bl_CheckValue = Convert.ToBoolean(WinSheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (bl_CheckValue)
                            WinSheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                        return;
                    }

                    #endregion
                }

                #endregion

            }
            catch (Exception ex)
            {
                // The method name comes from reflection, so the log entry reads ButtonClick_0.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
