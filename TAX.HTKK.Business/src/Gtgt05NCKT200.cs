using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Description: TK05-GTGT_CNKD
    /// </summary>
    public class Gtgt05Nckt200
    {
        /// <summary>
        /// Cell ids are kept as sheet references, and the matching properties return the index pair
        /// that GeneralFunctions.ArrayCellId produces for them.
        /// </summary>
        private string cellId_J54 = "J_54";
        private int[] CellId_J54 { get { return GeneralFunctions.ArrayCellId(cellId_J54); } }
        private string cellId_M54 = "M_54";
        private int[] CellId_M54 { get { return GeneralFunctions.ArrayCellId(cellId_M54); } }
        private string cellId_C54 = "C_54";
        private int[] CellId_C54 { get { return GeneralFunctions.ArrayCellId(cellId_C54); } }
        private string cellId_I54 = "I_54";
        private int[] CellId_I54 { get { return GeneralFunctions.ArrayCellId(cellId_I54); } }

        /// <summary>
        /// Colours each sheet tab from levelWarning, which maps a tab index to a level: 2 turns the
        /// tab pink, 1 turns a white tab yellow, any other value turns it white.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
            Dictionary<int, int> levelWarning)
        {
            bool result = true;

            int iTabIndex;
            int iLevel;

            foreach (KeyValuePair<int, int> kvPair in levelWarning)
            {
                iTabIndex = kvPair.Key;
                iLevel = kvPair.Value;
                // A level-1 tab turns yellow only while it is still white; a tab that already has
                // a colour keeps it. Any other level resets the tab to white.
                if (iLevel == 2)
                    winFpSpread.TabStrip[iTabIndex].BackColor = System.Drawing.Color.Pink;
                else if (iLevel == 1 && winFpSpread.TabStrip[iTabIndex].BackColor == System.Drawing.Color.White)
                    winFpSpread.TabStrip[iTabIndex].BackColor = System.Drawing.Color.Yellow;
                else if (iLevel != 1)
                    winFpSpread.TabStrip[iTabIndex].BackColor = System.Drawing.Color.White;
            }
            // This form runs no checks of its own, so the result depends only on the caller's
            // levelWarning.
            return result;
        }

        /// <summary>
        /// Nothing is bound for this form. Any exception is logged and not passed on.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Uses the local machine clock, so the default follows the user's system date.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }
    }
}
