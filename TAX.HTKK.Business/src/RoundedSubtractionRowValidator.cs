/*
 * Keeps column Q of the first table as a formula computing H minus N, and checks that column C is
 * filled on every row that needs validating. CellChange_0 rebuilds Q's formula when H or L is
 * edited, and CellEditchange_0 removes it when Q itself is typed into. isValidDuLieuTK runs
 * Validate_0, which scans every table on sheet 0. Validate_0 marks empty C cells pink and colours
 * the first sheet tab from the highest warning level.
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
    /// <summary>
    /// Holds no state besides column indexes and a formula template, so any instance behaves the
    /// same.
    /// </summary>
    public class RoundedSubtractionRowValidator
    {
        /// <summary>
        /// Same zero-based convention as ColumnLettersToIndex minus one; these columns differ from
        /// the other validator's layout.
        /// </summary>
        private int idxCol_C { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
        /// <summary>
        /// Each getter recomputes its index on every access, always zero-based.
        /// </summary>
        private int idxCol_E { get { return HTKKFile.ColumnLettersToIndex("E") - 1; } }
        private int idxCol_H { get { return HTKKFile.ColumnLettersToIndex("H") - 1; } }
        private int idxCol_L { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }
        private int idxCol_Q { get { return HTKKFile.ColumnLettersToIndex("Q") - 1; } }

        /// <summary>
        /// T and X are read only so HaveToValidateRow sees the full row.
        /// </summary>
        private int idxCol_T { get { return HTKKFile.ColumnLettersToIndex("T") - 1; } }
        private int idxCol_N { get { return HTKKFile.ColumnLettersToIndex("N") - 1; } }
        private int idxCol_X { get { return HTKKFile.ColumnLettersToIndex("X") - 1; } }

        /// <summary>
        /// Difference H minus N, rounded to a whole number and floored at zero. With H=1000.6 and
        /// N=200.2 the cell shows 800; with H=100 and N=300 it shows 0.
        /// </summary>
        private string fmlCol7 = "IF(H{0}-N{0}<0,0,ROUND(H{0}-N{0},0))";

        /// <summary>
        /// iRow and iCol are one-based. For example, with rowStart 10 and three row values, an edit
        /// to H at iRow 12 is in range, and Cells[11, Q] gets
        /// "IF(H12-N12&lt;0,0,ROUND(H12-N12,0))".
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sSheet = winFpSpread.Sheets[0];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[0].Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                // With no row values, rowEnd is rowStart minus one, so no row falls in range.
                int rowEnd = rowStart + table.RowsValues.Count - 1;

                if (iRow >= rowStart && iRow <= rowEnd)
                {
                    // Q's formula is reassigned when H or L changes, although the formula reads H
                    // and N.
                    if (iCol - 1 == idxCol_H || iCol - 1 == idxCol_L)
                    {
                        // iRow goes into the formula unchanged because the formula uses the
                        // one-based row number.
                        sSheet.Cells[(int)iRow - 1, idxCol_Q].Formula = string.Format(fmlCol7, iRow.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike NumberCellPreFiller, the exception is logged and then thrown again to the
                // caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Watches the same first-table row range as CellChange_0, but reacts only to column Q.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sSheet = winFpSpread.Sheets[0];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[0].Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                int rowEnd = rowStart + table.RowsValues.Count - 1;

                if (iRow >= rowStart && iRow <= rowEnd)
                {
                    // Editing Q directly drops its formula, so a typed value is not overwritten by
                    // the computed one until H or L changes again.
                    if (iCol - 1 == idxCol_Q)
                    {
                        // Without this, the formula would keep replacing the typed value with the
                        // computed difference.
                        sSheet.Cells[(int)iRow - 1, idxCol_Q].ResetFormula();
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns true whenever Validate_0 finishes. Any failure reaches the caller as an
        /// exception rather than as false.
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
                // Starts from the level stored under key 0. If the key is missing, TryGetValue
                // leaves it at 0.
                levelWarning.TryGetValue(0, out iMaxLevelWarning);
                SheetView sSheet = winFpSpread.Sheets[0];
                int iRowBlank = 0;
                // Message texts are looked up from the sheet by cell id; errCol1 is the text
                // attached to an empty column C.
                string errCol1 = HTKKFile.GetMessage(sSheet, GeneralFunctions.ArrayCellId("E_15"));
                string errCol2 = HTKKFile.GetMessage(sSheet, GeneralFunctions.ArrayCellId("E_16"));
                /// 1. Find invalid row
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // Unlike the cell-change handlers, this loop covers every table on the first
                // sheet, not only the first table.
                for (int nTable = 0; nTable < sheetInfo.Tables.Count; nTable++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[nTable];
                    // Eight slots are filled below, so the table must define at least eight cells
                    // or this throws.
                    string[] cols = new string[table.RowsInfo.Cells.Count];
                    // DataLocationTemplateRowStart is one-based, so one is subtracted to get the
                    // zero-based sheet row of the first data row.
                    int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo rowInfo = table.RowsInfo;

                    iRowBlank = table.RowsValues.Count;

                    for (int r = 0; r < table.RowsValues.Count; r++)
                    {
                        // Slots 0 to 7 hold C, E, H, L, N, Q, T and X in that order, and
                        // HaveToValidateRow reads them by that position.
                        cols[0] = ConvertHelpers.ConvertToString(sSheet.Cells[rowStart + r, idxCol_C].Value);
                        cols[1] = ConvertHelpers.ConvertToString(sSheet.Cells[rowStart + r, idxCol_E].Value);
                        cols[2] = ConvertHelpers.ConvertToString(sSheet.Cells[rowStart + r, idxCol_H].Value);
                        cols[3] = ConvertHelpers.ConvertToString(sSheet.Cells[rowStart + r, idxCol_L].Value);
                        cols[4] = ConvertHelpers.ConvertToString(sSheet.Cells[rowStart + r, idxCol_N].Value);
                        cols[5] = ConvertHelpers.ConvertToString(sSheet.Cells[rowStart + r, idxCol_Q].Value);
                        cols[6] = ConvertHelpers.ConvertToString(sSheet.Cells[rowStart + r, idxCol_T].Value);
                        cols[7] = ConvertHelpers.ConvertToString(sSheet.Cells[rowStart + r, idxCol_X].Value);

                        /// Check ng luc HaveToValidateRow
                        if (!GeneralFunctions.HaveToValidateRow(rowInfo, cols))
                        {
                            // Clearing the mark on a skipped row removes any pink left from an
                            // earlier run.
                            HTKKFile.RemoveValidate(sSheet, rowStart + r, idxCol_C);
                            continue;
                        }

                        if (string.IsNullOrEmpty(cols[0]))
                        {
                            // Marks C pink and attaches the message text read from the sheet.
                            HTKKFile.SetNodeBackGroundPink(sSheet, rowStart + r, idxCol_C, errCol1, 0);
                            // Empty C on a validated row raises the level to 2, which colours the
                            // tab pink below.
                            iMaxLevelWarning = 2;
                        }
                        else HTKKFile.RemoveValidate(sSheet, rowStart + r, idxCol_C);
                    }
                }

                 // Level 2 gives pink, 1 gives yellow and anything else gives white. Level 1 can
                 // only come from the value passed in under key 0.
                 if (iMaxLevelWarning == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (iMaxLevelWarning == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Logged and thrown again, so isValidDuLieuTK sees the failure as well.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
    }
}
