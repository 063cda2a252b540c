/*
 * Handles events for a two-tab declaration spreadsheet in which the auto-bind, cell-change and
 * button handlers do nothing except log any exception under their own method name. Validation
 * works through colours. Each Validate method paints its own tab, and isValidDuLieuTK repaints
 * tabs from a warning-level map, then passes or fails depending on whether tab 0 or tab 1 ended up
 * pink. The methods share no fields. All state lives in the spread control's tab colours, so the
 * result of isValidDuLieuTK also depends on colours left by earlier calls for tabs the map does
 * not name.
 */
using System;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Collections.Generic;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    public class Tt80Nckt251Handlers
    {
        #region TH01/BH-TT80-NCKT251
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                // MethodBase.GetCurrentMethod().Name puts this handler's own name in the log
                // entry, so the identical catch blocks in each handler can still be told apart.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Map keys are tab indices and values are warning levels: 2 paints the tab pink, 1 yellow
        /// and anything else white. For example, {0:1, 1:2} makes tab 0 yellow and tab 1 pink, so
        /// the method returns false.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                foreach (KeyValuePair<int, int> entry in levelWarning)
                {
                    int key = entry.Key;
                    int value = entry.Value;
                    if (value == 2)
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Pink;
                    else if (value == 1)
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.White;
                }

                // Only tabs 0 and 1 decide the result, so a pink tab at any other index still
                // returns true. Tabs missing from the map keep whatever colour they already had,
                // including pink from an earlier call.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink
                    || winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                // A map key past the end of the tab strip throws inside the loop, so the
                // declaration is reported invalid after logging, possibly with some tabs already
                // recoloured.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // level is fixed at 0 and no cell is read, so the white branch is taken and tab 0
                // is painted white on every call that gets this far.
                int level = 0;
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Always paints tab 1 white, for the same reason as Validate_0.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                int level = 0;
                if (level == 2)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
