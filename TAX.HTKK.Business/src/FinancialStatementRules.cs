/*
 * Keeps one input cell on the first sheet, column T of row index 10, tied to a checkbox.
 * AutoBindData_0 locks or unlocks it from the stored D_11 value. ButtonClick_0 does the same when
 * that cell is clicked and clears T when unticked. isValidDuLieuTK requires T to be filled when
 * column D of that row is ticked, and colors the sheet tab by the outcome.
 */
using System;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public class FinancialStatementRules
    {
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                int functionReturnValue = 0;
                // The -1 turns the index from ColumnLettersToIndex into the zero-based column that
                // Cells uses; the row index 10 is fixed.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[(10), HTKKFile.ColumnLettersToIndex("D") - 1].Value))
                {
                    if (String.IsNullOrEmpty(Convert.ToString(sheetView.Cells[(10),HTKKFile.ColumnLettersToIndex("T") - 1].Text)))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, (10), HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        // Code 2 means an error: the empty T cell is marked pink with message
                        // E_37.
                        functionReturnValue = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, (10), HTKKFile.ColumnLettersToIndex("T") - 1, false);
                    }
                }
                // False is returned only when there is an error and the tab is already pink, so
                // the first failing check turns the tab pink and still returns true.
                if (functionReturnValue == 2 && winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink) { return false; }
                if (functionReturnValue == 1 && winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Yellow) { return true; }
                    if (functionReturnValue == 2 && winFpSpread.TabStrip[0].BackColor != System.Drawing.Color.Pink)
                        winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                    else if (functionReturnValue == 1 && winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                    else if (functionReturnValue == 0)
                        winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and then rethrown to the
                // caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            return true;
        }
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];

                // id[0] is the column and id[1] the row, both zero-based, as the comparison below
                // shows.
                int[] id = GeneralFunctions.ArrayCellId("D_11");
                // The +1 on both indexes suggests GetValueCustom takes one-based row and column.
                string value = GeneralFunctions.GetValueCustom(sheetView, id[1] + 1, id[0] + 1, "2");

                // Clicks on any other cell leave T unchanged.
                if (idxCol == id[0] && idxRow == id[1])
                {
                    // Convert.ToBoolean on a string accepts only "True" or "False" in any case and
                    // gives false for null; other text throws FormatException, which is logged and
                    // rethrown.
                    sheetView.Cells[(10),HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !System.Convert.ToBoolean(value);
                    if (!Convert.ToBoolean(value))
                    {
                        sheetView.Cells[(10),HTKKFile.ColumnLettersToIndex("T") - 1].Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                int[] id = GeneralFunctions.ArrayCellId("D_11");
                string value = GeneralFunctions.GetValueCustom(sheetView, id[1] + 1, id[0] + 1, "2");

                // Unlike the click handler, this leaves any existing text in T, so a loaded value
                // stays visible but locked when the box is unticked.
                sheetView.Cells[(10), HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !System.Convert.ToBoolean(value);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
