/*
 * Drives the first sheet of a FarPoint Spread declaration grid, working only on table 0 of sheet
 * 0. For daily periods it fills column BE of every data row with the period value and locks it. It
 * keeps the CG formula of a row in step when BK, BU, BX or CG change in that row, and writes the
 * amount-in-words text for CG26 into CF26. Validation walks each data row, colours cells pink for
 * errors or yellow for warnings, and sets the first tab's colour. isValidDuLieuTK reads that tab
 * colour back, so the check must run before the colour is tested.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state beyond the cell-id strings; each entry point gets the spread and the
    /// declaration info from its caller.
    /// </summary>
    public class Ntnn03Nckt202
    {
        /// <summary>
        /// Runs on binding; the same BE fill and lock is repeated in UpdateFormula_0 so the column
        /// stays set after formulas are refreshed.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (PeriodInfo.KieuKy == "D") // Loại kỳ tờ khai theo ngày
                {
                    // The template start is decreased by one and then used directly as a
                    // zero-based row index into sView.Cells.
                    int dataLocationTemplateRowStart = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart - 1;
                    int rowStart = dataLocationTemplateRowStart;
                    // rowEnd is inclusive: a start of 20 with 3 rows in RowsValues gives rowEnd
                    // 22, so rows 20, 21 and 22 are filled. With no rows, rowEnd is below rowStart
                    // and the loop does nothing.
                    int rowEnd = rowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                    for (int i = rowStart; i <= rowEnd; i++)
                    {
                        // ColumnLettersToIndex minus one is used as the zero-based column. Locking
                        // the cell stops the user from changing the period value written here.
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = PeriodInfo.kyKKhai;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("BE") - 1].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one only logs the failure and does not rethrow,
                // so binding goes on.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        // Start CellChange_0
        private int[] CellId_ct10
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct10);
            }
        }
        /// <summary>
        /// Cell ids are "column_row" strings such as this one. The arrays built from them by
        /// ArrayCellId are used elsewhere with [0] as column and [1] as row, as in Cells[cell[1],
        /// cell[0]].
        /// </summary>
        private string cellId_ct10 = "N_11";
        private int[] CellId_ct11
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct11);
            }
        }
        private string cellId_ct11 = "N_13";
        private int[] CellId_ct22d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct22d);
            }
        }
        private string cellId_ct22d = "V_57";
        private int[] CellId_ct23d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct23d);
            }
        }
        private string cellId_ct23d = "V_58";
        private int[] CellId_ct24d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct24d);
            }
        }
        private string cellId_ct24d = "V_59";
        private int[] CellId_ct25d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct25d);
            }
        }
        private string cellId_ct25d = "V_60";
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The 1-based row and column from the event are lowered by one and stored as
                // {column, row}. This matches the layout of the ArrayCellId arrays they are
                // compared against in XuLyCellChange.
                int[] cellChangeID = new int[] { (int)iCol - 1, (int)iRow - 1 };
                // Builds ids for the same row in columns BK, BU, BX and CG from the 1-based iRow,
                // so iRow 27 gives "BK_27" through "CG_27". Only the edited row is affected.
                List<int[]> subCells = new List<int[]> { GeneralFunctions.ArrayCellId("BK_" + iRow), GeneralFunctions.ArrayCellId("BU_" + iRow), GeneralFunctions.ArrayCellId("BX_" + iRow), GeneralFunctions.ArrayCellId("CG_" + iRow) };
                this.XuLyCellChange(winFpSpread.Sheets[0], ToKhaiInfo, cellChangeID, subCells[0]/*BK*/, subCells[1]/*BU*/, subCells[2]/*BX*/, subCells[3]/*CG*/);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // After logging, the exception is rethrown to the caller.
                throw ex;
            }
        }
        // End CellChange_0
        // Start UpdateFormula_0
        public void UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Recomputes the words text for CF26 from the current CG26 value. The same step
                // ends XuLyCellChange, so the text follows both cell edits and formula refreshes.
                String value = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "CG_26");
                int[] cell = GeneralFunctions.ArrayCellId("CF_26");
                String text = MoneyHelpers.MoneyToText(value);
                winFpSpread.Sheets[0].Cells[cell[1], cell[0]].Text = text;

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (PeriodInfo.KieuKy == "D") // Loại kỳ tờ khai theo ngày
                {
                    int dataLocationTemplateRowStart = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart - 1;
                    int rowStart = dataLocationTemplateRowStart;
                    int rowEnd = rowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                    for (int i = rowStart; i <= rowEnd; i++)
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("BE") - 1].Text = PeriodInfo.kyKKhai;
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("BE") - 1].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        // End UpdateFormula_0
        private void XuLyCellChange(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, int[] cellChangeID, int[] ct6, int[] ct7, int[] ct8, int[] ct9)
        {
            try
            {
                // Formula for CG on the edited row: ROUND(BK*BU/100 - BX, 0), with 0 when the
                // result is negative. The row index goes back to 1-based for the formula text.
                // With BK 1,000,000, BU 10 and BX 30,000 it gives 70,000; with BX 120,000 the
                // difference is -20,000, so it gives 0.
                String valueSubCell = String.Format("IF(BK{0}*(BU{0}/100)-BX{0}<0,0,ROUND(BK{0}*(BU{0}/100)-BX{0},0))", ConvertHelpers.ConvertToInt(cellChangeID[1], 0) + 1);
                // An edit to BK, BU or BX installs the formula in CG again, even if the user typed
                // over it earlier.
                if (ct6[0] == cellChangeID[0] && ct6[1] == cellChangeID[1])
                {
                    sView.Cells[ct9[1], ct9[0]].Formula = valueSubCell;
                }
                else if (ct7[0] == cellChangeID[0] && ct7[1] == cellChangeID[1])
                {
                    sView.Cells[ct9[1], ct9[0]].Formula = valueSubCell;
                }
                else if (ct8[0] == cellChangeID[0] && ct8[1] == cellChangeID[1])
                {
                    sView.Cells[ct9[1], ct9[0]].Formula = valueSubCell;
                }
                else if (ct9[0] == cellChangeID[0] && ct9[1] == cellChangeID[1])
                {
                    // An edit to CG itself removes the formula, so the value the user typed stays
                    // and is not recomputed.
                    sView.Cells[ct9[1], ct9[0]].Formula = "";
                }

                // Runs after the branch above on every edit in the row. A negative BK forces BX
                // and CG to plain zeros; ResetFormula clears the formula before the value is set,
                // so the formula does not overwrite the 0.
                if (ConvertHelpers.ConvertToDouble(sView.Cells[ct6[1], ct6[0]].Value) < 0)
                {
                    sView.Cells[ct8[1], ct8[0]].ResetFormula();
                    sView.Cells[ct9[1], ct9[0]].ResetFormula();
                    sView.Cells[ct8[1], ct8[0]].Value = 0;
                    sView.Cells[ct9[1], ct9[0]].Value = 0;
                    // Không cho nhập các chỉ tiêu 15_8, 15_9
                    sView.Cells[ct8[1], ct8[0]].Locked = true;
                    sView.Cells[ct9[1], ct9[0]].Locked = true;
                }
                else
                {
                    // A BK that is not negative unlocks BX and CG again, undoing an earlier lock
                    // from a negative BK.
                    sView.Cells[ct8[1], ct8[0]].Locked = false;
                    sView.Cells[ct9[1], ct9[0]].Locked = false;
                }
                //Autofill theo da chon
                string value = GeneralFunctions.GetValue(sView, "CG_26");
                // Same words-text refresh as in UpdateFormula_0, done after the row's formula or
                // lock change.
                int[] cell = GeneralFunctions.ArrayCellId("CF_26");
                string text = MoneyHelpers.MoneyToText(value);
                sView.Cells[cell[1], cell[0]].Text = text;
                //end
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        // Start isValidDuLieuTK
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // checkTKChinh leaves the tab pink when any error was found. Yellow (warnings
                // only) and white both count as valid here.
                this.checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                if (winFpSpread.TabStrip[0].BackColor != System.Drawing.Color.Pink)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int tabStripColor = 0;
                levelWarning.TryGetValue(0, out tabStripColor);
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int dataLocationTemplateRowStart = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart - 1;
                // Holds the nine values of one row in the order C, AD, AL, AU, BE, BK, BU, BX, CG,
                // so control[n] belongs to cell(n+1).
                String[] control = new String[9];
                var cell1 = HTKKFile.ColumnLettersToIndex("C") - 1;
                var cell2 = HTKKFile.ColumnLettersToIndex("AD") - 1;
                var cell3 = HTKKFile.ColumnLettersToIndex("AL") - 1;
                var cell4 = HTKKFile.ColumnLettersToIndex("AU") - 1;
                var cell5 = HTKKFile.ColumnLettersToIndex("BE") - 1;
                var cell6 = HTKKFile.ColumnLettersToIndex("BK") - 1;
                var cell7 = HTKKFile.ColumnLettersToIndex("BU") - 1;
                var cell8 = HTKKFile.ColumnLettersToIndex("BX") - 1;
                var cell9 = HTKKFile.ColumnLettersToIndex("CG") - 1;
                // Worst severity across all rows: 0 none, 1 warning, 2 error. Warnings only raise
                // 0 to 1 and never lower a 2, so one error in any row makes the tab pink.
                int k = 0;
                // Goes over as many sheet rows as the table has RowsValues, starting at the
                // zero-based template row.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    control[0] = ConvertHelpers.ConvertToString(sView.Cells[(dataLocationTemplateRowStart + i), cell1].Value);
                    control[1] = ConvertHelpers.ConvertToString(sView.Cells[(dataLocationTemplateRowStart + i), cell2].Value);
                    control[2] = ConvertHelpers.ConvertToString(sView.Cells[(dataLocationTemplateRowStart + i), cell3].Value);
                    control[3] = ConvertHelpers.ConvertToString(sView.Cells[(dataLocationTemplateRowStart + i), cell4].Value);
                    control[4] = ConvertHelpers.ConvertToString(sView.Cells[(dataLocationTemplateRowStart + i), cell5].Value);
                    control[5] = ConvertHelpers.ConvertToString(sView.Cells[(dataLocationTemplateRowStart + i), cell6].Value);
                    control[6] = ConvertHelpers.ConvertToString(sView.Cells[(dataLocationTemplateRowStart + i), cell7].Value);
                    control[7] = ConvertHelpers.ConvertToString(sView.Cells[(dataLocationTemplateRowStart + i), cell8].Value);
                    control[8] = ConvertHelpers.ConvertToString(sView.Cells[(dataLocationTemplateRowStart + i), cell9].Value);

                    // HaveToValidateRow decides from the row metadata and these values whether the
                    // row is checked. Rows that are skipped only have their old marks cleared.
                    bool kiemtra = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, control);
                    if (!kiemtra)
                    {
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell1, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell2, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell5, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell9, false);

                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell4, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell3, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell5, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell6, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell7, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell8, false);
                    }
                    else
                    {
                        // Old marks are cleared first, so colours and messages from an earlier
                        // pass never survive a row that now passes.
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell1, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell2, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell5, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell9, false);

                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell4, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell3, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell5, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell6, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell7, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell9, false);
                        HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell8, false);

                        // Column C is required; an empty value marks it pink with the message
                        // taken from cell E13.
                        if (String.IsNullOrEmpty(control[0])) { HTKKFile.SetNodeBackGroundPink(sView, dataLocationTemplateRowStart + i, cell1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0); k = 2; }
                        else HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell1, false);

                        // Column AD may be left empty, but a filled value must pass CheckMaSoThue;
                        // otherwise it is marked pink with message E17.
                        if (!String.IsNullOrEmpty(control[1]) & !ValidateBase.CheckMaSoThue(control[1])) { HTKKFile.SetNodeBackGroundPink(sView, dataLocationTemplateRowStart + i, cell2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")), 0); k = 2; }
                        else HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell2, false);

                        // Column AL is required, with the same E13 message as column C.
                        if (String.IsNullOrEmpty(control[2])) { HTKKFile.SetNodeBackGroundPink(sView, dataLocationTemplateRowStart + i, cell3, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0); k = 2; }
                        else HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell3, false);

                        // Column BE is required. A filled value must be a valid ddMMyyyy date and
                        // fall within TuNgay to DenNgay, both ends inclusive.
                        if (String.IsNullOrEmpty(control[4])) { HTKKFile.SetNodeBackGroundPink(sView, dataLocationTemplateRowStart + i, cell5, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0); k = 2; }
                        else
                        {
                            // Slashes are removed before conversion, so a value typed as
                            // dd/MM/yyyy is read with the ddMMyyyy pattern.
                            var date = ConvertHelpers.ConvertToDateTime (control[4].Replace ("/",""),"ddMMyyyy");
                            // An invalid date gets E18. A date outside the period gets E25; the
                            // period bounds are parsed as dd/MM/yyyy under the current culture.
                            if (!ValidateBase.ValidateFullDate(control[4], "ddMMyyyy")) { HTKKFile.SetNodeBackGroundPink(sView, dataLocationTemplateRowStart + i, cell5, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")), 0); k = 2; }
                            else if (date > DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture)
                                || date < DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture)) { HTKKFile.SetNodeBackGroundPink(sView, dataLocationTemplateRowStart + i, cell5, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), 0); k = 2; }
                            else HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell5, false);
                        }

                        // A nonzero CG larger than BK is an error (E22). Otherwise CG must equal
                        // ROUND(BK*BU/100) - BX. With BK 500,000, BU 5 and BX 10,000 that is
                        // 25,000 - 10,000 = 15,000: a CG of 15,000 passes, and 14,000 gets a
                        // yellow E21 warning.
                        if (ConvertHelpers.ConvertToDouble (control[8])!=0 && ConvertHelpers.ConvertToDouble(control[8]) > ConvertHelpers.ConvertToDouble(control[5]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataLocationTemplateRowStart + i, cell9, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22")), 0);
                            k = 2;
                        }
                        else if (ConvertHelpers.ConvertToDouble(control[8]) != Math.Round(ConvertHelpers.ConvertToDouble(control[5]) * ConvertHelpers.ConvertToDouble(control[6]) / 100, 0) - ConvertHelpers.ConvertToDouble(control[7]))
                        {
                            // A CG of 0 is accepted when the computed amount is negative, which
                            // matches the floor at 0 in the CG formula. With BX 30,000 in the
                            // example above the amount is -5,000, so CG 0 is cleared.
                            if (ConvertHelpers.ConvertToDouble(control[8]) == 0 && Math.Round(ConvertHelpers.ConvertToDouble(control[5]) * ConvertHelpers.ConvertToDouble(control[6]) / 100, 0) - ConvertHelpers.ConvertToDouble(control[7]) < 0)
                            {
                                HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell9, false);
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundYellow(sView, dataLocationTemplateRowStart + i, cell9, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21")));
                                if (k == 0)
                                    k = 1;
                            }
                        }
                        else { HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell9, false); }

                        // A nonzero BX larger than the rounded BK*BU/100 makes the amount
                        // negative, so BX is marked pink with E23.
                        if (Math.Round(ConvertHelpers.ConvertToDouble(control[5]) * ConvertHelpers.ConvertToDouble(control[6]) / 100, 0) - ConvertHelpers.ConvertToDouble(control[7]) < 0 && ConvertHelpers.ConvertToDouble(control[7]) != 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataLocationTemplateRowStart + i, cell8, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                            k = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, dataLocationTemplateRowStart + i, cell8, false);
                        }

                        // These values feed a check without rounding. It runs after the CG checks
                        // above, so its pink E26 replaces any earlier yellow or cleared state on
                        // CG.
                        Double Convert_BK = (ConvertHelpers.ConvertToDouble(control[5]));
                        Double Convert_BU = (ConvertHelpers.ConvertToDouble(control[6]) / 100);
                        Double Convert_BX = (ConvertHelpers.ConvertToDouble(control[7]));

                        // With BK 333 and BU 10 the limit is 33.3, so a BX of 34 marks CG pink.
                        if (Convert_BX > (Convert_BK * Convert_BU))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataLocationTemplateRowStart + i, cell9, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26")), 0);
                            k = 2;
                        }


                        //begin Bắt thông báo khi 23, 25, 27 không giá trị và 15_2 hoặc 15_4 rỗng

                        if (String.IsNullOrEmpty(control[2].Replace("0", "")) || String.IsNullOrEmpty(control[4].Replace("0", "")))
                        {
                            // Replace("0", "") counts values made only of zeros as empty: "" and
                            // "000" both count, but "100" does not. When AL or BE is empty in this
                            // sense, each of AU, BK, BU, BX and CG that is also empty gets a
                            // yellow E27 warning.
                            if (String.IsNullOrEmpty(control[3].Replace("0", "")))
                            {
                                HTKKFile.SetNodeBackGroundYellow(sView, dataLocationTemplateRowStart + i, cell4, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27")));
                                if (k == 0)
                                    k = 1;
                            }
                            if (String.IsNullOrEmpty(control[5].Replace("0", "")))
                            {
                                HTKKFile.SetNodeBackGroundYellow(sView, dataLocationTemplateRowStart + i, cell6, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27")));
                                if (k == 0)
                                    k = 1;
                            }
                            if (String.IsNullOrEmpty(control[6].Replace("0", "")))
                            {
                                HTKKFile.SetNodeBackGroundYellow(sView, dataLocationTemplateRowStart + i, cell7, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27")));
                                if (k == 0)
                                    k = 1;
                            }
                            if (String.IsNullOrEmpty(control[7].Replace("0", "")))
                            {
                                HTKKFile.SetNodeBackGroundYellow(sView, dataLocationTemplateRowStart + i, cell8, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27")));
                                if (k == 0)
                                    k = 1;
                            }
                            if (String.IsNullOrEmpty(control[8].Replace("0", "")))
                            {
                                HTKKFile.SetNodeBackGroundYellow(sView, dataLocationTemplateRowStart + i, cell9, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27")));
                                if (k == 0)
                                    k = 1;
                            }
                        }
                        //END Bắt thông báo khi 23, 25, 27 không giá trị và 15_2 hoặc 15_4 rỗng

                    }
                }

                // The tab colour reflects the worst result over all rows. isValidDuLieuTK treats
                // only pink as a failure.
                if (k == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (k == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Logs and rethrows, so isValidDuLieuTK sees the failure and logs it again before
                // passing it on.
                throw ex;
            }
        }
        // End isValidDuLieuTK
    }
}
