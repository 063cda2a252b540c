/*
 * Writes formatted number cells into the first sheet of a grid control whose form data sits in two
 * tables of that sheet. PreBindData fills column O of the first table from the row data held in
 * the form info. It uses a whole-number format when a row's currency code is empty or VND and a
 * six-decimal format otherwise. CellChange_0 copies columns O, T and W from the first table into
 * the second, rebuilds the first table's column O when the edited column is L, and then rewrites
 * every column O cell of the second table with the same format rule. Exceptions are logged and
 * swallowed, except in isValidDuLieuTK, which rethrows them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public class NumberCellPreFiller
    {
        /// <summary>
        /// Each row i of the first table goes to grid row rowStart + i. The value is the row's
        /// fifth stored field, the currency code is its fourth, and the validation rule comes from
        /// the fifth cell definition of the row template. For example, a row with code USD gets
        /// format 0,000000, while a row with code VND or an empty code gets format 0.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The index from ColumnLettersToIndex is passed unchanged to InsertNumberCell,
                // while direct Cells access elsewhere in this document subtracts 1 from it.
                int idxColN = HTKKFile.ColumnLettersToIndex("O");

                SheetView sSheet = winFpSpread.Sheets[0];
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[0].Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    string val = table.RowsValues[i].RowValue[4];
                    string kyhieutiente = table.RowsValues[i].RowValue[3];

                    HTKKCMCValidate validate = table.RowsInfo.Cells[4].Validate;
                    GeneralFunctions.InsertNumberCell(sSheet, rowStart + i, idxColN, val, validate, (kyhieutiente == "" || kyhieutiente == "VND" ? "0" : "0,000000"));
                }
            }
            catch (Exception ex)
            {
                // A failure such as a missing sheet or table, or a row with fewer than five stored
                // fields, is logged and swallowed, so rows before the failing one stay filled.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Has no binding steps, so calling it leaves the sheet unchanged.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The copy into the second table and the refresh of its column O happen on every call,
        /// whatever iRow is. The first table's column O is rebuilt only when iCol equals the
        /// unadjusted index of column L.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[0].Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                int idxColD = HTKKFile.ColumnLettersToIndex("L");
                int idxColN = HTKKFile.ColumnLettersToIndex("O");
                int idxColP = HTKKFile.ColumnLettersToIndex("R");
                int idxColQ = HTKKFile.ColumnLettersToIndex("T");
                int idxColR = HTKKFile.ColumnLettersToIndex("W");
                int idxColZ = HTKKFile.ColumnLettersToIndex("AE");

                int idxColF = HTKKFile.ColumnLettersToIndex("C");
                int tIdxColN = HTKKFile.ColumnLettersToIndex("O");
                int tIdxColQ = HTKKFile.ColumnLettersToIndex("T");
                int tIdxColR = HTKKFile.ColumnLettersToIndex("W");

                SheetView sSheet = winFpSpread.Sheets[0];
                // Each mapped column keeps its letter in the target: O to O, T to T and W to W.
                // Dictionary.Add throws on a duplicate key, so each key must be a different
                // column.
                Dictionary<int, int> dic = new Dictionary<int, int>();
                dic.Add(idxColN, tIdxColN);
                dic.Add(idxColQ, tIdxColQ);
                dic.Add(idxColR, tIdxColR);

                // Source and target share the same sheet, with L and C given as the column pair
                // for both sides and an empty string argument; the loop below then re-inserts
                // column O of the second table.
                GeneralFunctions.CopyPaseTableToTable(sInfo.Tables[0], sInfo.Tables[1], sSheet, sSheet, dic, idxColD, idxColF, idxColD, idxColF, "", sInfo);

                if (iCol == idxColD)
                {
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        string val = table.RowsValues[i].RowValue[4];
                        string kyhieutiente = table.RowsValues[i].RowValue[3];

                        HTKKCMCValidate validate = table.RowsInfo.Cells[4].Validate;
                        GeneralFunctions.InsertNumberCell(sSheet, rowStart + i, idxColN, val, validate, (kyhieutiente == "" || kyhieutiente == "VND" ? "0" : "0,000000"));
                    }
                }

                int row_start = sInfo.Tables[1].Location.DataLocationTemplateRowStart;
                for (int i = 0; i < sInfo.Tables[1].RowsValues.Count; i++)
                {
                    // Cells is indexed here with one less than the row and column passed to
                    // InsertNumberCell below. The cell is given the cell type of the sheet's
                    // top-left cell before its value is read.
                    sSheet.Cells[row_start + i - 1, tIdxColN - 1].CellType = sSheet.Cells[0, 0].CellType;
                    object val = sSheet.Cells[row_start + i - 1, tIdxColN - 1].Value;
                    // Unlike the first table, the code is read from the grid's column C text and
                    // trimmed, so " VND " still matches VND and gets format 0.
                    string kyhieutiente = sSheet.Cells[row_start + i - 1, idxColF - 1].Text.Trim();

                    // Validation comes from the third cell definition of the second table's row
                    // template.
                    HTKKCMCValidate validate = sInfo.Tables[1].RowsInfo.Cells[2].Validate;
                    // An empty cell is passed on as an empty string.
                    GeneralFunctions.InsertNumberCell(sSheet, row_start + i, tIdxColN, Convert.ToString(val), validate, (kyhieutiente == "" || kyhieutiente == "VND" ? "0" : "0,000000"));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs no checks and returns true without touching levelWarning.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Has no checks, so the sheet and levelWarning are left as they are.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
    }
}
