/*
 * Sets the formula of column CF in each data row of the first sheet's first table. The formula is
 * either a rounded sum of columns Y, AX and BW or a plain reference to column CS of the same row.
 * AutoBindData_0 uses the sum only when the second sheet info is null. CellChange_1 always writes
 * the CS reference, whatever cell changed, so after any change the sum form is replaced.
 * isValidDuLieuTK takes a map from sheet index to warning level and recolours the matching tabs,
 * logging and rethrowing any failure.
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
    public class Form04FormulaSheet
    {
        private string cellId_ctTong11 = "CF_28";
        /// <summary>
        /// Parses cellId_ctTong11 through GeneralFunctions.ArrayCellId on every read, with no
        /// caching.
        /// </summary>
        private int[] CellId_ctTong11
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ctTong11); }
        }

        #region BindTotalFormulas
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // A null second sheet info (index 1) selects the summed formula; otherwise each CF
                // cell mirrors CS.
                if (ToKhaiInfo.SheetInfos[1] == null)
                {
                    var countRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    // DataLocationTemplateRowStart is reduced by one to give the zero-based row
                    // index that spread cells use, e.g. a start of 20 gives row index 19.
                    int iStartRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    for (int k = 0; k < tableInfo.RowsValues.Count; k++)
                    {
                        // Formulas use A1 row numbers, so the row is shifted back up by one: for
                        // iStartRow 19 and k 0 the cell reads ROUND(Y20+AX20+BW20,0). The column
                        // number from ColumnLettersToIndex is reduced by one to get the cell's
                        // column index.
                        sView.Cells[iStartRow + k, HTKKFile.ColumnLettersToIndex("CF") - 1].Formula = "ROUND(Y" + (iStartRow + k + 1) + "+AX" + (iStartRow + k + 1) + "+BW" + (iStartRow + k + 1) + ",0)";
                    }
                }
                else
                {
                    var countRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int iStartRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    for (int k = 0; k < tableInfo.RowsValues.Count; k++)
                    {
                        // Each CF cell copies the value of the CS cell in the same row.
                        sView.Cells[iStartRow + k, HTKKFile.ColumnLettersToIndex("CF") - 1].Formula = "CS" + (iStartRow + k + 1);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so rows set before the failure keep their new
                // formulas.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion

        #region UpdateFormulaOnChange
        /// <summary>
        /// Ignores iRow and iCol and rewrites every CF data-row formula on the first sheet to
        /// reference CS, regardless of SheetInfos[1].
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var countRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int iStartRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                for (int k = 0; k < tableInfo.RowsValues.Count; k++)
                {
                    winFpSpread.Sheets[0].Cells[iStartRow + k, HTKKFile.ColumnLettersToIndex("CF") - 1].Formula = "CS" + (iStartRow + k + 1);
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion

        #region isValidDuLieuTK
        /// <summary>
        /// Level 2 makes a tab pink, and level 1 makes it yellow only when it is currently white,
        /// so pink and yellow tabs stay as they are. Any other level resets the tab to white, even
        /// a pink one.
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
                    if (level == 2)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    else if (level != 1)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                }
                return true;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                // Unlike the binding methods, failures here are rethrown after logging, so the
                // caller sees them.
                throw e;
            }
        }
        #endregion
    }
}
