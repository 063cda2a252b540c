/*
 * Keeps a computed column V in the first table of a grid and flags rows whose column C is empty.
 * When a row of the first table is edited in column L or Q, CellChange_0 writes into that row's
 * column V a formula for L minus R, clamped at zero. isValidDuLieuTK runs Validate_0, which walks
 * every table of the first sheet and marks pink each row that must be validated but lacks column
 * C. It then stores the resulting warning level in levelWarning under key 0 and colours the first
 * sheet tab to match. Column properties are 0-based, and exceptions are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public class SubtractionRowValidator
    {
        /// <summary>
        /// Each property subtracts 1 from ColumnLettersToIndex to give a 0-based index for Cells,
        /// and it is recomputed on every read.
        /// </summary>
        private int idxCol_C { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
        private int idxCol_J { get { return HTKKFile.ColumnLettersToIndex("J") - 1; } }
        private int idxCol_L { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }
        private int idxCol_R { get { return HTKKFile.ColumnLettersToIndex("R") - 1; } }
        private int idxCol_Q { get { return HTKKFile.ColumnLettersToIndex("Q") - 1; } }

        private int idxCol_V { get { return HTKKFile.ColumnLettersToIndex("V") - 1; } }

        /// <summary>
        /// Formula for column V, where {0} becomes the row number. With L at 100 and R at 130 it
        /// yields 0; with L at 130 and R at 100 it yields 30.
        /// </summary>
        private string fmlCol7 = "IF(L{0}-R{0}<0,0,L{0}-R{0})";

        /// <summary>
        /// Has no binding steps, so calling it leaves the sheet unchanged.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[0].Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                // rowStart and rowEnd are inclusive and compared with iRow unadjusted. With a
                // start row of 10 and 8 rows, rowEnd is 17, so edits in rows 10 through 17 are
                // handled.
                int rowEnd = rowStart + table.RowsValues.Count - 1;

                if (iRow >= rowStart && iRow <= rowEnd)
                {
                    // iCol is reduced by 1 before being compared with the 0-based properties. An
                    // edit in Q rewrites the formula too, although the formula reads L and R.
                    if (iCol - 1 == idxCol_L || iCol - 1 == idxCol_Q)
                    {
                        // Any earlier formula in column V is cleared first. The cell row is iRow
                        // minus 1, while the formula text uses iRow itself, so an edit in row 15
                        // writes IF(L15-R15<0,0,L15-R15).
                        winFpSpread.Sheets[0].Cells[(int)iRow - 1, idxCol_V].ResetFormula();
                        winFpSpread.Sheets[0].Cells[(int)iRow - 1, idxCol_V].Formula = string.Format(fmlCol7, iRow.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns true whenever Validate_0 completes, even when rows were flagged; the outcome
        /// reaches the caller only through levelWarning[0].
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iMaxLevelWarning = 0;
                // TryGetValue leaves the level at 0 when key 0 is absent. Otherwise the check
                // starts from the caller's value, so the result can rise to 2 but never drops
                // below what was passed in.
                levelWarning.TryGetValue(0, out iMaxLevelWarning);
                SheetView sSheet = winFpSpread.Sheets[0];
                int iRowBlank = 0;
                string errCol1 = HTKKFile.GetMessage(sSheet, GeneralFunctions.ArrayCellId("E_15"));
                string errCol2 = HTKKFile.GetMessage(sSheet, GeneralFunctions.ArrayCellId("E_16"));
                /// 1. Find invalid row
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                for (int nTable = 0; nTable < sheetInfo.Tables.Count; nTable++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[nTable];
                    // The array is sized by the template's cell count, but six slots are filled
                    // below, so each table needs at least six cell definitions or the loop throws.
                    string[] cols = new string[table.RowsInfo.Cells.Count];
                    // Made 0-based here, unlike in CellChange_0, because it indexes Cells
                    // directly.
                    int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo rowInfo = table.RowsInfo;

                    iRowBlank = table.RowsValues.Count;

                    for (int r = 0; r < table.RowsValues.Count; r++)
                    {
                        // Every table is read from the same six columns, C, J, L, Q, R and V, in
                        // that order.
                        cols[0] = ConvertHelpers.ConvertToString(sSheet.Cells[rowStart + r, idxCol_C].Value);
                        cols[1] = ConvertHelpers.ConvertToString(sSheet.Cells[rowStart + r, idxCol_J].Value);
                        cols[2] = ConvertHelpers.ConvertToString(sSheet.Cells[rowStart + r, idxCol_L].Value);
                        cols[3] = ConvertHelpers.ConvertToString(sSheet.Cells[rowStart + r, idxCol_Q].Value);
                        cols[4] = ConvertHelpers.ConvertToString(sSheet.Cells[rowStart + r, idxCol_R].Value);
                        cols[5] = ConvertHelpers.ConvertToString(sSheet.Cells[rowStart + r, idxCol_V].Value);

                        /// Check ng luc HaveToValidateRow
                        if (!GeneralFunctions.HaveToValidateRow(rowInfo, cols))
                        {
                            // Rows that need no validation have any earlier mark on column C
                            // cleared, so an old flag does not remain.
                            HTKKFile.RemoveValidate(sSheet, rowStart + r, idxCol_C);
                            continue;
                         }

                        // A row that must be validated but has a null or empty column C is flagged
                        // pink with the E_15 message and raises the level to 2. A filled column C
                        // clears any earlier flag.
                        if (string.IsNullOrEmpty(cols[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sSheet, rowStart + r, idxCol_C, errCol1, 0);
                            iMaxLevelWarning = 2;
                        }
                        else HTKKFile.RemoveValidate(sSheet, rowStart + r, idxCol_C);
                    }
                }

                // The indexer adds key 0 if it was missing, so the caller always receives the
                // result.
                levelWarning[0] = iMaxLevelWarning;

                 // Level 2 turns the first tab pink, 1 turns it yellow and anything else white.
                 // This method only ever sets 2, so yellow appears only when the caller passed in
                 // 1 and no row was flagged.
                 if (iMaxLevelWarning == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (iMaxLevelWarning == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Errors such as a missing sheet, table or tab are logged and then rethrown to the
                // caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
    }
}
