/*
 * Colours the spreadsheet's sheet tabs from a map of warning levels, and gives the grid positions
 * of four fixed cells by parsing their string ids. Validation never rejects anything. It only
 * recolours tabs and reports success, so problems reach the user through tab colours alone. The
 * data-binding hook does nothing except log a failure, and the default year comes from the local
 * clock.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities;
using System.Windows.Forms;
using System.Reflection;
using FarPoint.Win.Spread.CellType;

namespace TAX.HTKK.Business
{
    public class Gtgt05ViewNckt200
    {
        #region Properties
        // J_54
         int[] CellId_J54
        {
            // The position is parsed again from the string id below on every read, so changing
            // that field changes the position returned.
            get { return GeneralFunctions.ArrayCellId(cellId_J54); }
        }
        private string cellId_J54 = "J_54";

        // M_54
         int[] CellId_M54
        {
            get { return GeneralFunctions.ArrayCellId(cellId_M54); }
        }
        private string cellId_M54 = "M_54";


        // C_54
         int[] CellId_C54
        {
            get { return GeneralFunctions.ArrayCellId(cellId_C54); }
        }
        private string cellId_C54 = "C_54";


        // I_54
         int[] CellId_I54
        {
            get { return GeneralFunctions.ArrayCellId(cellId_I54); }
        }
        private string cellId_I54 = "I_54";
        #endregion



        #region Global
        #endregion

        #region Method

        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {

            bool iRS = true;

            // Each key is a tab index and each value a warning level. For example, level 1 on a
            // White tab turns it Yellow, while level 1 on a Pink or Yellow tab leaves it as it is.
            foreach (KeyValuePair<int, int> pair in levelWarning)
            {
                int key = pair.Key;
                int val = pair.Value;

                if (val == 2)
                {
                    winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Pink;
                }
                else if (val == 1 && winFpSpread.TabStrip[key].BackColor == System.Drawing.Color.White)
                {
                    winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Yellow;
                }
                else if (val != 1)
                {
                    winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.White;
                }
            }
            // The result is true whatever levels were passed.
            return iRS;
        }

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


        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }

        #endregion

    }
}
