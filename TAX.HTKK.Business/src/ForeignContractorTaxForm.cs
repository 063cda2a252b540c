/*
 * Maintains a three-sheet FarPoint spreadsheet form. It keeps cells AF30, AF31 and AF32 on sheet 0
 * bound to formulas that reference BK30, BK31 and BK32, and it checks tax-code columns on sheets 1
 * and 2. The ClearData, CellChange, UpdateFormula and Refresh methods reapply or reset those
 * formulas. How many of the three cells each one touches, and under what condition, differs by
 * method. isValidDuLieuTK runs the checks in sheet order 0, 1, 2 and colours each sheet's tab from
 * a warning level. That level starts from the caller's levelWarning dictionary, which is only
 * read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using System.Xml.XPath;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state besides the six fixed cell addresses below. Every other address is a literal
    /// inside the method that uses it.
    /// </summary>
    public class ForeignContractorTaxForm
    {
        /// <summary>
        /// Cell addresses written as column letters, an underscore and a row number. The matching
        /// properties below turn each one into an index pair.
        /// </summary>
        private String cellId_ct10 = "N_11";
        private String cellId_ct11 = "N_13";
        private String cellId_ct22d = "V_57";
        private String cellId_ct23d = "V_58";
        private String cellId_ct24d = "V_59";
        private String cellId_ct25d = "V_60";
        
        /// <summary>
        /// CellId_ct10_Array
        /// </summary>
        private int[] CellId_ct10
        {
            // Calls GeneralFunctions.ArrayCellId on each get, so every read parses the string
            // again and nothing is cached.
            get { return GeneralFunctions.ArrayCellId(cellId_ct10); }
        }
        /// <summary>
        /// CellId_ct11_Array
        /// </summary>
        private int[] CellId_ct11
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct11); }
        }
        /// <summary>
        /// CellId_ct22d_Array
        /// </summary>
        private int[] CellId_ct22d
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct22d); }
        }
        /// <summary>
        /// CellId_ct23d_Array
        /// </summary>
        private int[] CellId_ct23d
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct23d); }
        }
        /// <summary>
        /// CellId_ct24d_Array
        /// </summary>
        private int[] CellId_ct24d
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct24d); }
        }
        /// <summary>
        /// CellId_ct25d_Array
        /// </summary>
        private int[] CellId_ct25d
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct25d); }
        }
        
        public void ClearData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Each of these strings becomes a cell formula that is simply a reference to that
                // cell. After recalculation, AF30 shows whatever BK30 holds.
                String cellCTN02_dk30 = "BK30";
                String cellCTN02_dk31 = "BK31";
                int iDKHS23D_col = HTKKFile.ColumnLettersToIndex("BG");
                int iDKHS20D_col = HTKKFile.ColumnLettersToIndex("BY");
                // Judging by how the indexer is used below, the returned array holds the column at
                // [0] and the row at [1]. The spreadsheet's Cells indexer takes the row first,
                // which is why every call is written as [1], [0].
                int[] arrayCellCTN02_dk30 = GeneralFunctions.ArrayCellId("AF_30");
                int[] arrayCellCTN02_dk31 = GeneralFunctions.ArrayCellId("AF_31");
                winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk30[1], arrayCellCTN02_dk30[0]].Formula = cellCTN02_dk30;
                winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk31[1], arrayCellCTN02_dk31[0]].Formula = cellCTN02_dk31;
            }
            catch (Exception ex)
            {
                // The exception is only logged and not rethrown, so the caller carries on as if
                // the formulas were set.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Does the same as ClearData_1. Errors are logged and not rethrown.
        /// </summary>
        public void ClearData_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                String cellCTN02_dk30 = "BK30";
                String cellCTN02_dk31 = "BK31";
                int iDKHS23D_col = HTKKFile.ColumnLettersToIndex("BG");
                int iDKHS20D_col = HTKKFile.ColumnLettersToIndex("BY");
                int[] arrayCellCTN02_dk30 = GeneralFunctions.ArrayCellId("AF_30");
                int[] arrayCellCTN02_dk31 = GeneralFunctions.ArrayCellId("AF_31");
                winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk30[1], arrayCellCTN02_dk30[0]].Formula = cellCTN02_dk30;
                winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk31[1], arrayCellCTN02_dk31[0]].Formula = cellCTN02_dk31;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        /// <summary>
        /// Handler for a change on sheet 0. It takes no action, whichever row or column changed.
        /// </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }

        /// <summary>
        /// Re-points AF30 and AF31 on sheet 0 to BK30 and BK31 on every call. iRow and iCol are
        /// never examined.
        /// </summary>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                String cellCTN02_dk30 = "BK30";
                String cellCTN02_dk31 = "BK31";
                
                int iDKHS23D_col = HTKKFile.ColumnLettersToIndex("BD");
                int iDKHS20D_col = HTKKFile.ColumnLettersToIndex("BS");

                int[] arrayCellCTN02_dk30 = GeneralFunctions.ArrayCellId("AF_30");
                int[] arrayCellCTN02_dk31 = GeneralFunctions.ArrayCellId("AF_31");

                winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk30[1], arrayCellCTN02_dk30[0]].Formula = cellCTN02_dk30;
                winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk31[1], arrayCellCTN02_dk31[0]].Formula = cellCTN02_dk31;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the ClearData and Refresh methods, this one lets the failure reach the
                // caller after logging it.
                throw ex;
            }
        }

        /// <summary>
        /// Binds all three sheet 0 cells, AF30 to AF32, to their BK formulas. It does this
        /// unconditionally.
        /// </summary>
        public void UpdateFormula_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                String cellCTN02_dk30 = "BK30";
                String cellCTN02_dk31 = "BK31";
                String cellCTN02_dk32 = "BK32";

                int iDKHS23D_col = HTKKFile.ColumnLettersToIndex("BG");
                int iDKHS20D_col = HTKKFile.ColumnLettersToIndex("BY");

                int[] arrayCellCTN02_dk30 = GeneralFunctions.ArrayCellId("AF_30");
                int[] arrayCellCTN02_dk31 = GeneralFunctions.ArrayCellId("AF_31");
                int[] arrayCellCTN02_dk32 = GeneralFunctions.ArrayCellId("AF_32");

                winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk30[1], arrayCellCTN02_dk30[0]].Formula = cellCTN02_dk30;
                winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk31[1], arrayCellCTN02_dk31[0]].Formula = cellCTN02_dk31;
                winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk32[1], arrayCellCTN02_dk32[0]].Formula = cellCTN02_dk32;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        
        /// <summary>
        /// Resets or restores the three sheet 0 cells depending on the action type and whether
        /// sheet 2 is shown. Failures are logged and not rethrown.
        /// </summary>
        public void Refresh_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int actionType)
        {
            try
            {
                String cellCTN02_dk30 = "BK30";
                String cellCTN02_dk31 = "BK31";
                String cellCTN02_dk32 = "BK32";

                int iDKHS23D_col = HTKKFile.ColumnLettersToIndex("BD");
                int iDKHS20D_col = HTKKFile.ColumnLettersToIndex("BS");

                int[] arrayCellCTN02_dk30 = GeneralFunctions.ArrayCellId("AF_30");
                int[] arrayCellCTN02_dk31 = GeneralFunctions.ArrayCellId("AF_31");
                int[] arrayCellCTN02_dk32 = GeneralFunctions.ArrayCellId("AF_32");

                // Both conditions must hold to clear the cells. For example, with actionType 2 and
                // sheet 2 visible, or with actionType 1, the else branch rebinds the formulas.
                if (actionType == 2 && !winFpSpread.Sheets[2].Visible)
                {
                    // The formula is removed before the value is set. Otherwise the cell would
                    // keep its formula, and the stored 0 would be overwritten by the referenced
                    // value on recalculation.
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk30[1], arrayCellCTN02_dk30[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk30[1], arrayCellCTN02_dk30[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk31[1], arrayCellCTN02_dk31[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk31[1], arrayCellCTN02_dk31[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk32[1], arrayCellCTN02_dk32[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk32[1], arrayCellCTN02_dk32[0]].Value = 0;
                }
                else
                {
                    // Restores the references. A cell that an earlier call zeroed will show the BK
                    // value again.
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk30[1], arrayCellCTN02_dk30[0]].Formula = cellCTN02_dk30;
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk31[1], arrayCellCTN02_dk31[0]].Formula = cellCTN02_dk31;
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk32[1], arrayCellCTN02_dk32[0]].Formula = cellCTN02_dk32;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        /// <summary>
        /// Colours tab 0 from the warning level stored under key 0. It looks at no cell contents.
        /// </summary>
        private void checkTKChinh(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // TryGetValue sets level to 0 when the key is missing, so an absent entry yields a
                // white tab.
                levelWarning.TryGetValue(0, out level);

                // Maps 2 to pink and 1 to yellow. Any other value, for example 3 or -1, falls
                // through to white.
                if (level == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White; 
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Checks the tax code in one column of the first table on sheet 1. It marks invalid cells
        /// and then colours tab 1.
        /// </summary>
        private void checkPL2_1(FarPoint.Win.Spread.SheetView sView,
                              HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo tinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // Starts from the level stored under key 1. A row error can only raise it to 2,
                // never lower it, so an incoming 1 with no bad rows still gives a yellow tab.
                levelWarning.TryGetValue(1, out level);

                // For a hidden sheet, the method returns before any cell marks or tab colour
                // change, so tab 1 keeps its previous colour.
                if (!sView.Visible)
                    return;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                // The table's template start row minus one is taken as the sheet row of the first
                // data row. Row i of the table is read at locationRow + i.
                int locationRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                string[] rowValues = new string[1];

                // Only the column part of the O23 address is used. The row comes from the loop.
                int chkMSTCol = GeneralFunctions.ArrayCellId("O_23")[0];

                // One iteration per entry in RowsValues. The loop assumes those rows sit one after
                // another on the sheet.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    rowValues[0] = sView.Cells[locationRow + i, chkMSTCol].Text;

                    // HaveToValidateRow decides from the table's row info and the single read
                    // value whether this row is checked at all. Skipped rows have any earlier mark
                    // cleared.
                    Boolean isValidate = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, rowValues);
                    if (!isValidate)
                    {
                        HTKKFile.RemoveValidate(sView, locationRow + i, chkMSTCol, false);
                        continue;
                    }
                    // The non-short-circuit & evaluates CheckMaSoThue even for empty text, but
                    // only non-empty text that fails the check is flagged.
                    if (!String.IsNullOrEmpty(rowValues[0]) & !ValidateBase.CheckMaSoThue(rowValues[0]))
                    {
                        // The warning message is taken from the text addressed by E17 on this same
                        // sheet.
                        HTKKFile.SetNodeBackGroundPink(sView, locationRow + i, chkMSTCol, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")), 0);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, locationRow + i, chkMSTCol, false);

                }
                // The same pink, yellow and white mapping as for tab 0, now applied to tab 1.
                if (level == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White; 
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Checks the first table on sheet 2. Eleven columns decide whether a row needs checking,
        /// but only the second of them, column L, is checked as a tax code.
        /// </summary>
        private void checkPL2_2(FarPoint.Win.Spread.SheetView sView,
                              HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo tinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // Starts from the level stored under key 2. As on sheet 1, a bad row raises it to
                // 2 and nothing lowers it.
                levelWarning.TryGetValue(2, out level);

                if (!sView.Visible)
                    return;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                int locationRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                // One slot per checked column, in the order E, L, R, Y, AG, AM, AR, AW, BD, BL,
                // BS. The same array is reused for each row.
                string[] rowValues = new string[11];

                // Each column index is one less than the value ColumnLettersToIndex returns.
                int chkCol_1 = HTKKFile.ColumnLettersToIndex("E") - 1;
                int chkCol_2 = HTKKFile.ColumnLettersToIndex("L") - 1;
                int chkCol_3 = HTKKFile.ColumnLettersToIndex("R") - 1;
                int chkCol_4 = HTKKFile.ColumnLettersToIndex("Y") - 1;
                int chkCol_5 = HTKKFile.ColumnLettersToIndex("AG") - 1;
                int chkCol_6 = HTKKFile.ColumnLettersToIndex("AM") - 1;
                int chkCol_7 = HTKKFile.ColumnLettersToIndex("AR") - 1;
                int chkCol_8 = HTKKFile.ColumnLettersToIndex("AW") - 1;
                int chkCol_9 = HTKKFile.ColumnLettersToIndex("BD") - 1;
                int chkCol_10 = HTKKFile.ColumnLettersToIndex("BL") - 1;
                int chkCol_11 = HTKKFile.ColumnLettersToIndex("BS") - 1;


                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    rowValues[0] = sView.Cells[locationRow + i, chkCol_1].Text;
                    rowValues[1] = sView.Cells[locationRow + i, chkCol_2].Text;
                    rowValues[2] = sView.Cells[locationRow + i, chkCol_3].Text;
                    rowValues[3] = sView.Cells[locationRow + i, chkCol_4].Text;
                    rowValues[4] = sView.Cells[locationRow + i, chkCol_5].Text;
                    rowValues[5] = sView.Cells[locationRow + i, chkCol_6].Text;
                    rowValues[6] = sView.Cells[locationRow + i, chkCol_7].Text;
                    rowValues[7] = sView.Cells[locationRow + i, chkCol_8].Text;
                    rowValues[8] = sView.Cells[locationRow + i, chkCol_9].Text;
                    rowValues[9] = sView.Cells[locationRow + i, chkCol_10].Text;
                    rowValues[10] = sView.Cells[locationRow + i, chkCol_11].Text;                   

                    // HaveToValidateRow receives all eleven values of the row, matched against the
                    // table's row info.
                    Boolean isValidate = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, rowValues);
                    if (!isValidate)
                    {
                        HTKKFile.RemoveValidate(sView, locationRow + i, chkCol_2, false);
                        continue;
                    }
                    // rowValues[1] is the text read from column L.
                    if (!String.IsNullOrEmpty(rowValues[1]) & !ValidateBase.CheckMaSoThue(rowValues[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, locationRow + i, chkCol_2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")), 0);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, locationRow + i, chkCol_2, false);

                }
                // Tab 2 takes pink for level 2, yellow for level 1 and white otherwise.
                if (level == 2)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = Color.White; 
                
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Works like Refresh_1, but the condition depends on sheet 1 being hidden.
        /// </summary>
        public void Refresh_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int actionType)
        {
            try
            {
                String cellCTN02_dk30 = "BK30";
                String cellCTN02_dk31 = "BK31";
                String cellCTN02_dk32 = "BK32";

                int iDKHS23D_col = HTKKFile.ColumnLettersToIndex("BD");
                int iDKHS20D_col = HTKKFile.ColumnLettersToIndex("BS");

                int[] arrayCellCTN02_dk30 = GeneralFunctions.ArrayCellId("AF_30");
                int[] arrayCellCTN02_dk31 = GeneralFunctions.ArrayCellId("AF_31");
                int[] arrayCellCTN02_dk32 = GeneralFunctions.ArrayCellId("AF_32");

                // For example, actionType 2 with sheet 1 hidden clears the cells. Any other
                // combination rebinds all three formulas.
                if (actionType == 2 && !winFpSpread.Sheets[1].Visible)
                {
                    // Only AF30 and AF32 are cleared and zeroed in this branch. AF31 keeps
                    // whatever formula or value it had.
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk30[1], arrayCellCTN02_dk30[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk30[1], arrayCellCTN02_dk30[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk32[1], arrayCellCTN02_dk32[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk32[1], arrayCellCTN02_dk32[0]].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk30[1], arrayCellCTN02_dk30[0]].Formula = cellCTN02_dk30;
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk31[1], arrayCellCTN02_dk31[0]].Formula = cellCTN02_dk31;
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk32[1], arrayCellCTN02_dk32[0]].Formula = cellCTN02_dk32;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Rebinds only the formula tied to the column that changed. Changes in any other column
        /// leave sheet 0 untouched.
        /// </summary>
        public void CellChange_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                String cellCTN02_dk30 = "BK30";
                String cellCTN02_dk31 = "BK31";

                int iDKHS23D_col = HTKKFile.ColumnLettersToIndex("BD");
                int iDKHS20D_col = HTKKFile.ColumnLettersToIndex("BS");

                int[] arrayCellCTN02_dk30 = GeneralFunctions.ArrayCellId("AF_30");
                int[] arrayCellCTN02_dk31 = GeneralFunctions.ArrayCellId("AF_31");

                // iCol is compared with the raw ColumnLettersToIndex result, with no minus one. A
                // change in the BD column index refreshes AF30, and one in the BS column index
                // refreshes AF31.
                if(iCol == iDKHS23D_col)
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk30[1], arrayCellCTN02_dk30[0]].Formula = cellCTN02_dk30;
                if (iCol == iDKHS20D_col)
                    winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk31[1], arrayCellCTN02_dk31[0]].Formula = cellCTN02_dk31;
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Binds AF30 and AF32 to their BK formulas. AF31 is not touched here.
        /// </summary>
        public void UpdateFormula_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                String cellCTN02_dk30 = "BK30";
                String cellCTN02_dk32 = "BK32";

                int iDKHS23D_col = HTKKFile.ColumnLettersToIndex("BD");
                int iDKHS20D_col = HTKKFile.ColumnLettersToIndex("BS");

                int[] arrayCellCTN02_dk30 = GeneralFunctions.ArrayCellId("AF_30");
                int[] arrayCellCTN02_dk32 = GeneralFunctions.ArrayCellId("AF_32");

                winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk30[1], arrayCellCTN02_dk30[0]].Formula = cellCTN02_dk30;
                winFpSpread.Sheets[0].Cells[arrayCellCTN02_dk32[1], arrayCellCTN02_dk32[0]].Formula = cellCTN02_dk32;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        
        /// <summary>
        /// Entry point for validating the form. The outcome is shown through the cell marks and tab
        /// colours that the three checks leave, not through the return value.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, 
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Each check receives its own sheet, sheets 0, 1 and 2. Each reads its own key
                // from levelWarning, keys 0, 1 and 2. No check depends on another's result.
                checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                checkPL2_1(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                checkPL2_2(winFpSpread.Sheets[2], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                
                // This is the only return, so the method either returns true or rethrows the
                // logged exception. It never returns false.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
