/*
 * Keeps cell AW72 on the first sheet editable only while AW69 holds a positive value, and colours
 * the spreadsheet's tabs by warning level. AutoBindData_0 sets the starting lock from the stored
 * static cell for AW69 when the form is bound. CellChange_0 repeats the check after edits reported
 * in AW69's column at listed rows, and it also forces AW72 to 0 when it locks it. isValidDuLieuTK
 * only recolours tabs and returns true. The first two methods log any exception and carry on,
 * while the validator logs it and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    //***** Thông tư 200 - Catch null vì chỉ có Thông tư 200 mới có Sheet này *****
    public class Tndn02Nckt207
    {
        /// <summary>
        /// Cell addresses are written as a column letter and a row number joined by an underscore.
        /// GeneralFunctions.ArrayCellId parses one of them each time a property below is read, and
        /// the result is not cached.
        /// </summary>
        string cellId_ct26 = "AW_62";
        string cellId_ct33 = "AW_69";
        string cellId_ct34 = "AW_72";

        //            [  AW     ,   62]
        private int[] CellId_ct26 { get { return GeneralFunctions.ArrayCellId(cellId_ct26); } }
        //            [  AW     ,   69]
        private int[] CellId_ct33 { get { return GeneralFunctions.ArrayCellId(cellId_ct33); } }
        //            [  AW     ,   72]
        private int[] CellId_ct34 { get { return GeneralFunctions.ArrayCellId(cellId_ct34); } }


        #region Autobind
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region Sheet 1

                #region So Sheet 1
                HTKKCMCSheetInfo sh1 = ToKhaiInfo.SheetInfos[0];
                // Bo sung
                List<HTKKCMCCellInfo> lstStaticCells1 = sh1.StaticCells;
                // Only the first static cell whose template matches AW69 is used. If no cell
                // matches, AW72's lock is left as it was.
                foreach (HTKKCMCCellInfo staticCell in lstStaticCells1)
                {
                    // Element 0 of the parsed id is compared with ColIndex minus 1 and element 1
                    // with RowIndex minus 1. The parsed ids therefore act as zero-based column and
                    // row positions, set against one-based template indices.
                    if (staticCell.CellTemplate.ColIndex - 1 == CellId_ct33[0] && staticCell.CellTemplate.RowIndex - 1 == CellId_ct33[1])
                    {
                        if (Convert.ToDouble(staticCell.Value) <= 0)
                            sView.Cells[CellId_ct34[1], CellId_ct34[0]].Locked = true;
                        else
                            sView.Cells[CellId_ct34[1], CellId_ct34[0]].Locked = false;
                        break;
                    }
                }
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Cell change
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // An edit counts only when the first sheet is active, the column minus 1 equals
                // AW69's column, and iRow, used as given, is in this list.
                List<int> lstNonRequiredRows = new List<int>() { 61, 63, 64, 65, 66, 67, 68 };
                if (winFpSpread.ActiveSheetIndex == 0 &&
                    (iCol - 1) == CellId_ct33[0] && lstNonRequiredRows.Contains(Convert.ToInt32(iRow)))
                {
                    double value = Convert.ToDouble(winFpSpread.Sheets[0].Cells[CellId_ct33[1], CellId_ct33[0]].Value);
                    if (value <= 0)
                    {
                        // Without this write, a value entered in AW72 earlier would stay in a cell
                        // the user can no longer change. For example, editing AW69 to -500 sets
                        // AW72 to 0 and locks it, while AW69 = 1000 unlocks AW72 and keeps its
                        // value.
                        winFpSpread.Sheets[0].Cells[CellId_ct34[1], CellId_ct34[0]].Value = 0;
                        winFpSpread.Sheets[0].Cells[CellId_ct34[1], CellId_ct34[0]].Locked = true;
                    }
                    else
                        winFpSpread.Sheets[0].Cells[CellId_ct34[1], CellId_ct34[0]].Locked = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Check data
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iTabIndex;
                int iTabLevel;
                // Each key is used as an index into winFpSpread.TabStrip. An empty dictionary
                // changes no tab and still returns true.
                foreach (KeyValuePair<int, int> kvpTabLevel in levelWarning)
                {
                    iTabIndex = kvpTabLevel.Key;
                    iTabLevel = kvpTabLevel.Value;

                    // Level 2 forces pink; level 1 turns only a white tab yellow; any other level
                    // resets to white.
                    if (iTabLevel == 2 && winFpSpread.TabStrip[iTabIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[iTabIndex].BackColor = Color.Pink;
                    else if (iTabLevel == 1 && winFpSpread.TabStrip[iTabIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[iTabIndex].BackColor = Color.Yellow;
                    else if (iTabLevel != 1 && iTabLevel != 2)
                        winFpSpread.TabStrip[iTabIndex].BackColor = Color.White;
                }

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // Unlike the handlers above, a failure here is logged and then rethrown to the
                // caller.
                throw ex;
            }
        }
        #endregion
    }
}
