/*
 * Stores a declaration object for later use, and judges a spreadsheet's validity by the color of
 * its first tab before recoloring tabs from a per-sheet map of warning levels. The result is read
 * before the recoloring, so colors set in one call only affect later calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using Newtonsoft.Json;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business

{
    public class ToKhaiSheetHandler
        
    {
        /// <summary>
        /// Set by AutoBindData_0 and null until that method runs.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        public void AutoBindData_0(SheetView sView,
                                                    HTKKCMCToKhaiInfo ToKhaiInfo,
                                                    HTKKCMCTTinChungInfo TTinChung,
                                                    HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public static void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                           HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                                           long iRow, long iCol)
        {
        }
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                           HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo
                                           , Dictionary<int, int> levelWarning)
        {
            try
            {
                bool flag = true;
                // Pink on tab 0 marks failure, so a level 2 entry for sheet 0 only makes a later
                // call return false.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink) flag = false;

                int sheet, level;
                // Each key is a tab index and each value a level: 2 forces Pink, 1 turns only a
                // White tab Yellow, and other levels change nothing. For example, {0:1, 2:2} turns
                // a White tab 0 Yellow and tab 2 Pink.
                foreach (KeyValuePair<int, int> kv in levelWarning)
                {
                    sheet = kv.Key;
                    level = kv.Value;
                    if (level == 2)
                        winFpSpread.TabStrip[sheet].BackColor = Color.Pink;
                    else
                    if (level == 1 && winFpSpread.TabStrip[sheet].BackColor == Color.White)
                        winFpSpread.TabStrip[sheet].BackColor = Color.Yellow;
                }
                return flag;
            }
            catch (Exception ex)
            {
                // Any failure is logged and then rethrown to the caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
