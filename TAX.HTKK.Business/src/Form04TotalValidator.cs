/*
 * Provides tab-colouring validation for a form whose data-binding step is empty. AutoBindData_0
 * does nothing. isValidDuLieuTK walks a map from tab index to warning level and recolours each
 * tab, logging and rethrowing any failure.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using Newtonsoft.Json;
using System.Drawing;
namespace TAX.HTKK.Business
{
    public class Form04TotalValidator
    {
        private string cellId_ctTong11 = "CF_28";
        /// <summary>
        /// Converted through GeneralFunctions.ArrayCellId on each read.
        /// </summary>
        private int[] CellId_ctTong11
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ctTong11); }
        }

        #region AutoBindData
        /// <summary>
        /// The body is empty, so calling it leaves the sheet unchanged.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion

        #region isValidDuLieuTK
        /// <summary>
        /// Level 2 turns a tab pink, level 1 turns a white tab yellow, and every other case resets
        /// the tab to white. A tab already coloured keeps its colour for levels 1 and 2.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int sheetIndex, level;
                foreach (KeyValuePair<int, int> warningInfo in levelWarning)
                {
                    sheetIndex = warningInfo.Key;
                    level = warningInfo.Value;
                    // The extra pink check only skips a redundant assignment. A level-2 tab that
                    // is already pink matches none of the branches and stays pink.
                    if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    else if (level != 1 && level != 2)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                }
                return true;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }
        #endregion
    }
}
