/*
 * Holds the binding and validation hooks for one return form. Binding does nothing, and validation
 * only recolours tabs from the warning levels it is given, keyed by tab index, and then reports
 * success.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data.SqlTypes;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public class Gtgt04Nckt212
    {
        public void AutoBindData_0(SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
               
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }       
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                bool isValid = true;                
                #region Thay đổi giao diện                

                int tabIndex, levelValue;
                // Levels rank 2 over 1 over anything else. A 2 always turns a tab pink; a 1 turns
                // it yellow only while it is still white, so a pink tab stays pink; any other
                // value resets it to white.
                foreach (KeyValuePair<int, int> kvp in levelWarning)
                {
                    tabIndex = kvp.Key;
                    levelValue = kvp.Value;
                    if (levelValue == 2)
                    {
                        if (winFpSpread.TabStrip[tabIndex].BackColor != Color.Pink)
                            winFpSpread.TabStrip[tabIndex].BackColor = Color.Pink;
                    }
                    else if (levelValue == 1)
                    {
                        if (winFpSpread.TabStrip[tabIndex].BackColor == Color.White)
                            winFpSpread.TabStrip[tabIndex].BackColor = Color.Yellow;
                    }
                    else
                        winFpSpread.TabStrip[tabIndex].BackColor = Color.White;
                }                

                #endregion                

                // Always true when no exception occurs; the levels only change colours.
                return isValid;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);                
                // A tab index outside the strip, for example, is logged here and then passed on to
                // the caller.
                throw ex;
            }

        }

        public int GetDefaultYear()
        {
            // Current local year taken from the system clock.
            return DateTime.Now.Year;
        }
    }
}
