/*
 * Keeps two computed cells on the first sheet tied to formulas, and colours the tabs of the first
 * two sheets by validation level. ClearData_1, UpdateFormula_1 and Refresh_1 write the formula
 * BD30 into cell AB_30 and BD31 into AB_31; Refresh_1 with action 2 instead clears both to zero.
 * CellChange_1 rewrites only the formula tied to the edited column. isValidDuLieuTK runs
 * checkTKChinh on sheet 0 and then checkPL4_1 on sheet 1. Both take their starting level from the
 * levelWarning dictionary, keyed by tab index, and checkPL4_1 can raise it to 2 while checking
 * codes row by row.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public class ForeignContractorSheet
    {
        #region Cot Column
        /// <summary>
        /// Cell ids are kept as strings. Each property below turns its id into an int array through
        /// GeneralFunctions.ArrayCellId on every read. Elsewhere in this file such arrays are used
        /// as Cells[id[1], id[0]], so element 1 is the row and element 0 is the column.
        /// </summary>
        private string cellId_ct10 = "N_11";
        private int[] CellId_ct10
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct10);
            }
        }

        private string cellId_ct11 = "N_13";
        private int[] CellId_ct11
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct11);
            }
        }

        private string cellId_ct22d = "V_57";
        private int[] CellId_ct22d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct22d);
            }
        }

        private string cellId_ct23d = "V_58";
        private int[] CellId_ct23d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct23d);
            }
        }

        private string cellId_ct24d = "V_59";
        private int[] CellId_ct24d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct24d);
            }
        }

        private string cellId_ct25d = "V_60";
        private int[] CellId_ct25d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct25d);
            }
        }
        #endregion


        /// <summary>
        /// Puts the formulas back on AB_30 and AB_31, so the two cells again show the values of
        /// BD30 and BD31. Unlike the other methods here, a failure is only logged and not rethrown,
        /// so the caller carries on as if nothing happened.
        /// </summary>
        public void ClearData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                string sFormula30 = "BD30";
                string sFormula31 = "BD31";

                int NCKT_LT_MUA_VAO = HTKKFile.ColumnLettersToIndex("BD");
                int NCKT_LT_BAN_RA = HTKKFile.ColumnLettersToIndex("BS");

                // Row and column of the two target cells, used below as Cells[row, column] through
                // elements 1 and 0.
                int[] AB_30 = GeneralFunctions.ArrayCellId("AB_30");
                int[] AB_31 = GeneralFunctions.ArrayCellId("AB_31");

                FpSpread spreadMain = winFpSpread;
                spreadMain.Sheets[0].Cells[AB_30[1], AB_30[0]].Formula = sFormula30;
                spreadMain.Sheets[0].Cells[AB_31[1], AB_31[0]].Formula = sFormula31;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Called with the position of an edited cell. iRow is not read; only iCol decides whether
        /// a formula is rewritten.
        /// </summary>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Int64 iRow, Int64 iCol)
        {
            try
            {
                string sFormula30 = "BD30";
                string sFormula31 = "BD31";

                // Column indexes of BD and BS, compared with iCol to pick which formula to
                // rewrite.
                int NCKT_LT_MUA_VAO = HTKKFile.ColumnLettersToIndex("BD");
                int NCKT_LT_BAN_RA = HTKKFile.ColumnLettersToIndex("BS");

                int[] AB_30 = GeneralFunctions.ArrayCellId("AB_30");
                int[] AB_31 = GeneralFunctions.ArrayCellId("AB_31");

                FpSpread spreadMain = winFpSpread;
                // An edit in column BD rewrites the AB_30 formula, and an edit in column BS
                // rewrites the AB_31 formula. Edits in any other column leave both cells as they
                // are.
                if (iCol == NCKT_LT_MUA_VAO) spreadMain.Sheets[0].Cells[AB_30[1], AB_30[0]].Formula = sFormula30;
                if (iCol == NCKT_LT_BAN_RA) spreadMain.Sheets[0].Cells[AB_31[1], AB_31[0]].Formula = sFormula31;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Rewrites both formulas whatever was edited. It does the same cell work as ClearData_1,
        /// but failures reach the caller after being logged.
        /// </summary>
        public void UpdateFormula_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string sFormula30 = "BD30";
                string sFormula31 = "BD31";

                int NCKT_LT_MUA_VAO = HTKKFile.ColumnLettersToIndex("BD");
                int NCKT_LT_BAN_RA = HTKKFile.ColumnLettersToIndex("BS");

                int[] AB_30 = GeneralFunctions.ArrayCellId("AB_30");
                int[] AB_31 = GeneralFunctions.ArrayCellId("AB_31");

                FpSpread spreadMain = winFpSpread;
                
                spreadMain.Sheets[0].Cells[AB_30[1], AB_30[0]].Formula = sFormula30;
                spreadMain.Sheets[0].Cells[AB_31[1], AB_31[0]].Formula = sFormula31;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// actionType selects between two states. The value 2 removes both formulas and stores 0 in
        /// AB_30 and AB_31. Any other value, for example 1, restores the BD30 and BD31 formulas.
        /// </summary>
        public void Refresh_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int actionType)
        {
            try
            {
                string sFormula30 = "BD30";
                string sFormula31 = "BD31";

                int NCKT_LT_MUA_VAO = HTKKFile.ColumnLettersToIndex("BD");
                int NCKT_LT_BAN_RA = HTKKFile.ColumnLettersToIndex("BS");

                int[] AB_30 = GeneralFunctions.ArrayCellId("AB_30");
                int[] AB_31 = GeneralFunctions.ArrayCellId("AB_31");

                FpSpread spreadMain = winFpSpread;
                if (actionType == 2)
                {
                    // The formula is removed before the value is written, so afterwards the cell
                    // holds only the stored 0 rather than a computed result.
                    spreadMain.Sheets[0].Cells[AB_30[1], AB_30[0]].ResetFormula();
                    spreadMain.Sheets[0].Cells[AB_30[1], AB_30[0]].Value = 0;
                    spreadMain.Sheets[0].Cells[AB_31[1], AB_31[0]].ResetFormula();
                    spreadMain.Sheets[0].Cells[AB_31[1], AB_31[0]].Value = 0;
                }
                else
                {
                    spreadMain.Sheets[0].Cells[AB_30[1], AB_30[0]].Formula = sFormula30;
                    spreadMain.Sheets[0].Cells[AB_31[1], AB_31[0]].Formula = sFormula31;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        
        /// <summary>
        /// Returns true whenever neither check throws; problems are reported through pink cells and
        /// tab colours, not through the return value. winFpSpread must have sheets 0 and 1.
        /// levelWarning is read with key 0 for the first tab and key 1 for the second.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region But toan
                checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                #endregion
                #region PL4_1
                checkPL4_1(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                #endregion
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs no cell checks of its own. It only colours tab 0 from the level stored under key 0:
        /// 2 gives pink, 1 gives yellow, and anything else gives white.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iwarningColor = 0;
                // TryGetValue leaves iwarningColor at 0 when key 0 is absent, so a missing entry
                // counts as no warning.
                levelWarning.TryGetValue(0, out iwarningColor);
                #region TabStrip
                if (iwarningColor == 2) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (iwarningColor == 1) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the code column of each data row on sheet 1 and colours tab 1. The level starts
        /// from key 1 of levelWarning and becomes 2 as soon as one row fails; it never drops back
        /// within the loop.
        /// </summary>
        private void checkPL4_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iwarningColor = 0;
                levelWarning.TryGetValue(1, out iwarningColor);
                // A hidden sheet is left alone: no cell marks change and tab 1 keeps its current
                // colour.
                if (!sView.Visible) return;


                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tbInfo = sheetInfo.Tables[0];
                // The template start is lowered by one to give the sheet row of the first data
                // row. For example, a start of 25 puts RowsValues row 0 at sheet row 24 and row 3
                // at sheet row 27.
                int iRowStart = tbInfo.Location.DataLocationTemplateRowStart - 1;

                // One-element buffer reused for every row, because HaveToValidateRow takes the
                // row's values as an array and only the code cell is looked at here.
                string[] arrARowValue = new string[1];
                #region Ma So

                // Only the column element of L_24 is used; the row comes from the loop.
                int[] Ma_So = GeneralFunctions.ArrayCellId("L_24");
                for (int iRow = 0; iRow < tbInfo.RowsValues.Count; iRow++)
                {
                    #region xu ly Validate
                    // The value is read from the grid's displayed text, not from
                    // tbInfo.RowsValues, so the check sees what is currently on the sheet.
                    arrARowValue[0] = sView.Cells[iRowStart + iRow, Ma_So[0]].Text;
                    bool blHaveToValidateRow = GeneralFunctions.HaveToValidateRow(tbInfo.RowsInfo, arrARowValue);
                    if (!blHaveToValidateRow)
                    {
                        // Rows that need no validation have any earlier mark on the code cell
                        // cleared, so stale pink cells do not remain.
                        HTKKFile.RemoveValidate(sView, iRowStart + iRow, Ma_So[0], false);
                        continue;
                    }
                    #endregion
                    // An empty code passes. A non-empty one rejected by ValidateBase.CheckMaSoThue
                    // is marked pink with the message HTKKFile.GetMessage returns for cell E_17.
                    if (!string.IsNullOrEmpty(arrARowValue[0]) & !ValidateBase.CheckMaSoThue(arrARowValue[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + iRow, Ma_So[0],
                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")), 0);

                        iwarningColor = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, iRowStart + iRow, Ma_So[0], false);
                    }
                }
                #endregion
                #region TabStrip
                // Tab 1 follows the same colour rule as tab 0, using the level after all rows have
                // been checked.
                if (iwarningColor == 2) sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (iwarningColor == 1) sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

    }
}
