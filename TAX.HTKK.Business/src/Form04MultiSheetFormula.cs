/*
 * Binds column CF of each data row in the first sheet's first table, with two optional sheets
 * deciding what CF points to. When both SheetInfos[1] and SheetInfos[2] are null, CF gets ROUND of
 * Y+AX+BW. When SheetInfos[1] is present, CF mirrors CS. When only SheetInfos[2] is present, CF
 * mirrors CT. CellChange_1 and CellChange_2 reapply the CS or CT reference to every row whatever
 * cell changed, so the method that is called decides which column CF follows. isValidDuLieuTK
 * recolours tabs from a map of sheet index to level, logging and rethrowing failures.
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
    public class Form04MultiSheetFormula
    {

        private string cellId_ctTong11 = "CF_28";
        /// <summary>
        /// Parsed anew through GeneralFunctions.ArrayCellId on every read.
        /// </summary>
        private int[] CellId_ctTong11
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ctTong11); }
        }

        #region BindTotalFormulasByBranch
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Both optional sheets must be null for the summed formula. When both are present,
                // the SheetInfos[1] branch below runs, so CS takes precedence over CT.
                if (ToKhaiInfo.SheetInfos[1] == null && ToKhaiInfo.SheetInfos[2] == null)
                {
                    var countRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    // The template's row start is reduced by one to index spread rows from zero,
                    // and the formula adds the one back for A1 row numbers. With a start of 10 and
                    // three rows, cells at indices 9 to 11 get formulas naming rows 10 to 12.
                    int iStartRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    for (int k = 0; k < tableInfo.RowsValues.Count; k++)
                    {
                        // Row k gets ROUND(Yn+AXn+BWn,0) with n = iStartRow + k + 1, summing the
                        // three columns and rounding to zero decimal places.
                        sView.Cells[iStartRow + k, HTKKFile.ColumnLettersToIndex("CF") - 1].Formula = "ROUND(Y" + (iStartRow + k + 1) + "+AX" + (iStartRow + k + 1) + "+BW" + (iStartRow + k + 1) + ",0)";
                    }
                }
                else
                {
                    // Reached when at least one optional sheet exists; SheetInfos[1] is checked
                    // first.
                    if (ToKhaiInfo.SheetInfos[1] != null)
                    {
                        var countRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                        HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                        HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                        int iStartRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                        for (int k = 0; k < tableInfo.RowsValues.Count; k++)
                        {
                            sView.Cells[iStartRow + k, HTKKFile.ColumnLettersToIndex("CF") - 1].Formula = "CS" + (iStartRow + k + 1);
                        }
                    }
                    else if (ToKhaiInfo.SheetInfos[2] != null)
                    {
                        // Only the sheet at index 2 is present here, so CF mirrors column CT
                        // instead of CS.
                        var countRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                        HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                        HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                        int iStartRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                        for (int k = 0; k < tableInfo.RowsValues.Count; k++)
                        {
                            sView.Cells[iStartRow + k, HTKKFile.ColumnLettersToIndex("CF") - 1].Formula = "CT" + (iStartRow + k + 1);
                        }
                    }
                }

                
            }
            catch (Exception e)
            {
                // Logged and swallowed: rows set before the error keep their new formulas and the
                // remaining rows keep their old ones.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion

        #region UpdateFormulaOnChange
        /// <summary>
        /// Points every CF data-row cell of the first sheet at the CS cell of its row. iRow and
        /// iCol are not read, so the whole column is rewritten on each call.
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

        #region UpdateFormulaOnChangeCt
        /// <summary>
        /// Counterpart of CellChange_1 that points CF at CT, for when appendix 2 governs
        /// the totals.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var countRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int iStartRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                for (int k = 0; k < tableInfo.RowsValues.Count; k++)
                {
                    // For row index r the formula is CT followed by r+1, e.g. index 19 reads CT20.
                    winFpSpread.Sheets[0].Cells[iStartRow + k, HTKKFile.ColumnLettersToIndex("CF") - 1].Formula = "CT" + (iStartRow + k + 1);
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
        /// Tab colouring identical to Form04FormulaSheet: level 2 is always pink, level 1 turns
        /// only a white tab yellow, and any other level makes the tab white.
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
                    // For level 1 the result depends on the colour left by earlier calls: a white
                    // tab becomes yellow, while a pink or yellow tab keeps its colour.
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
                // Rethrown after logging, unlike the binding methods, which only log.
                throw e;
            }
        }
        #endregion
    }
}
