/*
 * Validates three worksheets of a FarPoint spreadsheet form. Problem cells are marked pink for
 * errors or yellow for warnings, and each sheet's tab is then coloured to match. checkPLTT03,
 * checkPL3_2 and checkPL3_7 each start from the level already stored in levelWarning for their
 * sheet index (0 none, 1 warning, 2 error) and paint the tab from the level they end with. The
 * level is kept only in a local variable and is never written back to the dictionary. Values come
 * both from sheet cells and from the row lists in the ToKhaiInfo model, whose tables give each
 * repeating block's first template row and row count. Any exception is logged under the method's
 * name instead of propagating.
 */
#region Using Directives

using FarPoint.Win.Spread;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

# endregion

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {
        /// <summary>
        /// Checks sheet 25: required text cells in rows 18 and 20, a date that must be valid and
        /// not in the future, the first value of every repeating row, and one total that must match
        /// three cells of sheet 1. Errors set the level to 2. A mismatch in that total only sets it
        /// to 1.
        /// </summary>
        private void checkPLTT03(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // If anything throws, the catch logs it and the tab colour is left as it was.
            try
            {
                // Sheet index 25 is used both as the FpSpread sheet and tab index and as the key
                // into levelWarning and ToKhaiInfo.SheetInfos, so all four must line up.
                int PLTT03_1 = 25;
                int color = 0;
                // TryGetValue leaves color at 0 when the sheet has no stored level. An existing 1
                // or 2 is kept, so the tab stays yellow or pink even if this check finds nothing
                // new.
                levelWarning.TryGetValue(PLTT03_1, out color);

                // Sheets, TabStrip and Cells indexes in FarPoint are zero-based, so row 18 in
                // Cells below is the nineteenth row on screen.
                SheetView s_PLTT03_1 = winFpSpread.Sheets[PLTT03_1];

                // Sheet 1 is only read, for the total reconciliation further down.
                int PL3_1 = 1;
                SheetView s_PL3_1 = winFpSpread.Sheets[PL3_1];

                // A hidden sheet is not checked at all, and its tab colour is not touched.
                if (s_PLTT03_1.Visible)
                {
                    // Each ColumnLettersToIndex result has one subtracted before it is used as a
                    // Cells column. The header cells read are G18, D20 and F20, and the
                    // repeating-row check uses column D.
                    int colIndex_D18 = HTKKFile.ColumnLettersToIndex("G") - 1;
                    int colIndex_D20 = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int colIndex_F20 = HTKKFile.ColumnLettersToIndex("F") - 1;
                    int colIndex = HTKKFile.ColumnLettersToIndex("D") - 1;

                    int colIndex_K = HTKKFile.ColumnLettersToIndex("K") - 1;

                    // Text is the displayed string of the cell, so the emptiness tests below see
                    // the formatted value.
                    string D18 = s_PLTT03_1.Cells[18, colIndex_D18].Text;
                    string D20 = s_PLTT03_1.Cells[20, colIndex_D20].Text;
                    string F20 = s_PLTT03_1.Cells[20, colIndex_F20].Text;

                    string col_01 = "";
                    double total = 0;

                    double pl31_E_23 = 0;
                    double pl31_E_30 = 0;
                    double pl31_E_38 = 0;

                    double plttRow44Col10 = 0;

                    double plttRow27Col11 = 0;

                    // Old marks are cleared first so that a cell the user has since filled in
                    // loses its pink colour. The checks below then re-mark only what is still
                    // wrong.
                    HTKKFile.RemoveValidate(s_PLTT03_1, 18, colIndex_D18);
                    HTKKFile.RemoveValidate(s_PLTT03_1, 20, colIndex_D20);
                    HTKKFile.RemoveValidate(s_PLTT03_1, 20, colIndex_F20);

                    // Trim means a cell holding only spaces counts as empty.
                    if (D18.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(s_PLTT03_1, 18, colIndex_D18, HTKKFile.GetMessage(s_PLTT03_1, GeneralFunctions.ArrayCellId("E_140")));
                        color = 2;
                    }

                    // The date cell is tested in order: empty gives E_141, unparseable gives
                    // E_145, and later than today gives E_146. Each cell gets at most one of these
                    // messages.
                    if (D20.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(s_PLTT03_1, 20, colIndex_D20, HTKKFile.GetMessage(s_PLTT03_1, GeneralFunctions.ArrayCellId("E_141")));
                        color = 2;
                    }
                    else
                    {
                        var isValiId = false;
                        // isValiId reports whether the text parsed. dateBD is used only when it
                        // did.
                        DateTime dateBD = HTKKFormater.ConvertToDateTime(D20, out isValiId);
                        if (!isValiId)
                        {
                            HTKKFile.SetNodeBackGroundPink(s_PLTT03_1, 20, colIndex_D20, HTKKFile.GetMessage(s_PLTT03_1, GeneralFunctions.ArrayCellId("E_145")));
                            color = 2;
                        }
                        else
                        {
                            // today is built from year, month and day only, so it is midnight. A
                            // date of today passes, and any later day is flagged. For example, if
                            // today is the 10th, the 10th passes and the 11th fails.
                            DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                            if (dateBD > now)
                            {
                                HTKKFile.SetNodeBackGroundPink(s_PLTT03_1, 20, colIndex_D20, HTKKFile.GetMessage(s_PLTT03_1, GeneralFunctions.ArrayCellId("E_146")));
                                color = 2;
                            }
                        }
                    }

                    // F20 only has to be non-empty; its content is not parsed.
                    if (F20.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(s_PLTT03_1, 20, colIndex_F20, HTKKFile.GetMessage(s_PLTT03_1, GeneralFunctions.ArrayCellId("E_142")));
                        color = 2;
                    }

                    // Table 0 of the model sheet describes the repeating block. Its RowsValues
                    // holds one entry per row currently in the sheet.
                    HTKKCMCSheetInfo k_PLTT03_1 = ToKhaiInfo.SheetInfos[PLTT03_1];
                    HTKKCMCTableInfo table = k_PLTT03_1.Tables[0];
                    HTKKCMCDataLocation location = table.Location;
                    // The template start from the model is one-based, so one is subtracted to get
                    // the zero-based row of the block's first data row.
                    int DataLocationTemplateRowStart = location.DataLocationTemplateRowStart - 1;
                    List<HTKKCMCRowValue> dataSource = table.RowsValues;
                    // Row i of the model list maps to sheet row DataLocationTemplateRowStart + i.
                    // The emptiness test uses the model's first value, not the cell text, while
                    // the mark is placed on column D of that row.
                    for (int i = 0; i < dataSource.Count; i++)
                    {
                        string[] rowValues = dataSource[i].RowValue.ToArray();
                        HTKKFile.RemoveValidate(s_PLTT03_1, DataLocationTemplateRowStart + i, colIndex);
                        // rowValues[0] assumes every model row has at least one value; an empty
                        // row list would throw and be logged.
                        col_01 = rowValues[0];
                        if (col_01.Trim().Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(s_PLTT03_1, DataLocationTemplateRowStart + i, colIndex, HTKKFile.GetMessage(s_PLTT03_1, GeneralFunctions.ArrayCellId("E_143")));
                            color = 2;
                        }
                    }

                    // The rows below the repeating block move down by one for each data row, so
                    // their positions are fixed offsets plus the row count. Only row_45 is used:
                    // with 3 data rows it is 40.
                    int row_44 = 36 + dataSource.Count;
                    int row_45 = 37 + dataSource.Count;
                    int row_46 = 38 + dataSource.Count;

                    int row_51 = 43 + dataSource.Count;
                    int row_52 = 44 + dataSource.Count;
                    int row_53 = 45 + dataSource.Count;

                    // The reconciliation runs only when sheet 1 is visible. When sheet 1 is
                    // hidden, an earlier mark on the total cell is not cleared here.
                    if (s_PL3_1.Visible)
                    {
                        // With 3 data rows, this clears the mark at zero-based row 39, column K.
                        // That is the same cell read below through the name "K_40".
                        HTKKFile.RemoveValidate(s_PLTT03_1, row_45 - 1, colIndex_K);

                        // The three sheet 1 values are fetched by cell name through GetObjectValue
                        // and converted to double.
                        pl31_E_23 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(s_PL3_1, "E_23"));
                        pl31_E_30 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(s_PL3_1, "E_30"));
                        pl31_E_38 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(s_PL3_1, "E_38"));

                        // The total is read by the name "K_" plus row_45. The marks use row_45 - 1
                        // as a zero-based Cells index.
                        plttRow44Col10 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(s_PLTT03_1, "K_" + row_45));

                        // The sum must equal the total exactly. For example, 100 + 200 + 300
                        // against 600 passes, but against 599 the total cell is marked.
                        if (pl31_E_23 + pl31_E_30 + pl31_E_38 != plttRow44Col10)
                        {
                            HTKKFile.SetNodeBackGroundYellow(s_PLTT03_1, row_45 - 1, colIndex_K, HTKKFile.GetMessage(s_PLTT03_1, GeneralFunctions.ArrayCellId("E_144")));
                            // A mismatch is only a warning. It raises the level to 1 but never
                            // lowers an error level of 2 that was set above or inherited.
                            if (color != 2)
                                color = 1;
                        }
                    }


                    // The tab is pink for 2, yellow for 1, and white for any other level,
                    // including a missing entry.
                    if (color == 2)
                        winFpSpread.TabStrip[PLTT03_1].BackColor = System.Drawing.Color.Pink;
                    else if (color == 1)
                        winFpSpread.TabStrip[PLTT03_1].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[PLTT03_1].BackColor = System.Drawing.Color.White;

                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so the caller carries on with the
                // other sheets.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL3_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {

        }

        /// <summary>
        /// Works on sheet 15. For each repeating row that HaveToValidateRow reports as not needing
        /// validation, it clears the mark on column T. It raises no level of its own, so the tab
        /// colour comes only from levelWarning.
        /// </summary>
        private void checkPL3_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int titleIndex = 15;
                int color = 0;
                // A missing entry gives level 0, so the tab ends up white.
                levelWarning.TryGetValue(titleIndex, out color);
                var haveValidateRow = false;
                SheetView sheetView = winFpSpread.Sheets[titleIndex];
                // Hidden sheets are skipped, as in the other checks.
                if (sheetView.Visible)
                {
                    int startRow = ToKhaiInfo.SheetInfos[15].Tables[0].RowsValues.Count - 1;
                    HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[titleIndex];
                    HTKKCMCTableInfo table = SheetInfo.Tables[0];
                    // The one-based template start becomes the zero-based row of the first data
                    // row.
                    int DataLocationTemplateRowStart = table.Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo rowsInfo = table.RowsInfo;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        string[] rowValues = table.RowsValues[i].RowValue.ToArray();
                        // The decision uses the model's row values and the table's RowsInfo, not
                        // the cells on screen.
                        bool valueChanged = GeneralFunctions.HaveToValidateRow(rowsInfo, rowValues);
                        if (!valueChanged)
                        {
                            {
                                // Only column T is cleared. Rows that do need validation keep
                                // whatever mark column T already has.
                                HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, HTKKFile.ColumnLettersToIndex("T") - 1);
                            }
                        }
                        else
                            haveValidateRow = true;
                    }
                    // Same mapping of level to tab colour as in the other checks.
                    if (color == 2)
                        winFpSpread.TabStrip[titleIndex].BackColor = System.Drawing.Color.Pink;
                    else if (color == 1)
                        winFpSpread.TabStrip[titleIndex].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[titleIndex].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks sheet 12. In each repeating row of table 0 that needs validation, at least one of
        /// the tick columns U to AG must read "True". Column M and column Y of row 45, and of every
        /// row in tables 1 onward, must not be negative. Every failure is an error and sets the
        /// level to 2.
        /// </summary>
        private void checkPL3_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Sheet index 12 keys the sheet, the tab, levelWarning and SheetInfos alike.
                int titleIndex = 12;
                int color = 0;
                levelWarning.TryGetValue(titleIndex, out color);
                SheetView sheetView = winFpSpread.Sheets[titleIndex];
                if (sheetView.Visible)
                {
                    HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[titleIndex];
                    HTKKCMCTableInfo table = SheetInfo.Tables[0];
                    // The one-based template start becomes the zero-based row of table 0's first
                    // data row.
                    int DataLocationTemplateRowStart = table.Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo rowsInfo = table.RowsInfo;
                    // These indexes come from GetColunmIndexByColumName and are used without
                    // subtracting one. The ColumnLettersToIndex calls later in this method
                    // subtract one.
                    int colIndexD = HTKKFormater.GetColunmIndexByColumName("D");
                    int colIndexI = HTKKFormater.GetColunmIndexByColumName("I");
                    int colIndexO = HTKKFormater.GetColunmIndexByColumName("O");
                    int colIndexU = HTKKFormater.GetColunmIndexByColumName("U");
                    int colIndexV = HTKKFormater.GetColunmIndexByColumName("V");
                    int colIndexW = HTKKFormater.GetColunmIndexByColumName("W");
                    int colIndexX = HTKKFormater.GetColunmIndexByColumName("X");
                    int colIndexY = HTKKFormater.GetColunmIndexByColumName("Y");
                    int colIndexZ = HTKKFormater.GetColunmIndexByColumName("Z");
                    int colIndexAA = HTKKFormater.GetColunmIndexByColumName("AA");
                    int colIndexAB = HTKKFormater.GetColunmIndexByColumName("AB");
                    int colIndexAC = HTKKFormater.GetColunmIndexByColumName("AC");
                    int colIndexAD = HTKKFormater.GetColunmIndexByColumName("AD");
                    int colIndexAE = HTKKFormater.GetColunmIndexByColumName("AE");
                    int colIndexAF = HTKKFormater.GetColunmIndexByColumName("AF");
                    int colIndexAG = HTKKFormater.GetColunmIndexByColumName("AG");
                    // The 16 slots match the 16 columns read per row, in order D, I, O, then U to
                    // AG. The same array is reused and fully overwritten for each row.
                    string[] rowValue = new string[16];
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        // Values come from the sheet cells as text, not from the model, so the
                        // tick columns compare against their text form.
                        rowValue[0] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexD);
                        rowValue[1] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexI);
                        rowValue[2] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexO);
                        rowValue[3] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexU);
                        rowValue[4] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexV);
                        rowValue[5] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexW);
                        rowValue[6] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexX);
                        rowValue[7] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexY);
                        rowValue[8] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexZ);
                        rowValue[9] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexAA);
                        rowValue[10] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexAB);
                        rowValue[11] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexAC);
                        rowValue[12] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexAD);
                        rowValue[13] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexAE);
                        rowValue[14] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexAF);
                        rowValue[15] = ConvertHelpers.ConvertCellValueToText(sheetView, DataLocationTemplateRowStart + i, colIndexAG);

                        // RowsInfo decides from these 16 values whether the row must be checked at
                        // all.
                        bool valueChanged = GeneralFunctions.HaveToValidateRow(rowsInfo, rowValue);
                        if (!valueChanged)
                        {
                            HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexO);
                            HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexU);
                            HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexV);
                            HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexW);
                            HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexX);
                            HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexY);
                            HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexZ);
                            HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexAA);
                            HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexAB);
                            HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexAC);
                            HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexAD);
                            HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexAE);
                            HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexAF);
                            HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexAG);
                        }
                        else
                        {
                            // Slots 3 to 15 are the 13 columns U to AG. allNotCheck becomes true
                            // as soon as any of them reads exactly "True", so it means at least
                            // one is ticked.
                            bool allNotCheck = false;
                            for (int j = 3; j < rowValue.Length; j++)
                            {
                                if (rowValue[j].Equals("True"))
                                    allNotCheck = true;
                            }

                            // With no tick, all 13 columns are marked with message E_38, so the
                            // user sees the whole group that needs one. Column O is not cleared in
                            // this branch.
                            if (!allNotCheck)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationTemplateRowStart + i, colIndexU, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationTemplateRowStart + i, colIndexV, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationTemplateRowStart + i, colIndexW, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationTemplateRowStart + i, colIndexX, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationTemplateRowStart + i, colIndexY, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationTemplateRowStart + i, colIndexZ, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationTemplateRowStart + i, colIndexAA, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationTemplateRowStart + i, colIndexAB, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationTemplateRowStart + i, colIndexAC, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationTemplateRowStart + i, colIndexAD, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationTemplateRowStart + i, colIndexAE, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationTemplateRowStart + i, colIndexAF, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationTemplateRowStart + i, colIndexAG, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")));
                                color = 2;
                            }
                            else
                            {
                                // With at least one tick, old E_38 marks on the 13 columns are
                                // cleared.
                                HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexU);
                                HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexV);
                                HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexW);
                                HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexX);
                                HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexY);
                                HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexZ);
                                HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexAA);
                                HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexAB);
                                HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexAC);
                                HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexAD);
                                HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexAE);
                                HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexAF);
                                HTKKFile.RemoveValidate(sheetView, DataLocationTemplateRowStart + i, colIndexAG);
                            }
                        }
                    }

                    // Zero-based row 45 is fixed here and does not move with the number of rows in
                    // table 0. Column M is read with the name D45_3 and column Y with the name
                    // D45_15.
                    double D45_3 = ConvertHelpers.ConvertToDouble(sheetView.Cells[45, HTKKFile.ColumnLettersToIndex("M") - 1].Value);
                    double D45_15 = ConvertHelpers.ConvertToDouble(sheetView.Cells[45, HTKKFile.ColumnLettersToIndex("Y") - 1].Value);
                    // A negative value is an error. Zero or more clears the mark, and an empty
                    // cell is tested as whatever ConvertToDouble returns for it.
                    if (D45_3 < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, 45, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_56")));
                        {
                            color = 2;
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, 45, HTKKFile.ColumnLettersToIndex("M") - 1);
                    }

                    if (D45_15 < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, 45, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_70")));
                        {
                            color = 2;
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, 45, HTKKFile.ColumnLettersToIndex("Y") - 1);
                    }

                    // Tables 1 onward of sheet 12 are scanned. Table 0, checked above, is skipped.
                    // Each table's rows start at its own one-based template row minus one.
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[12].Tables.Count; i++)
                    {
                        HTKKCMCTableInfo table2 = ToKhaiInfo.SheetInfos[12].Tables[i];
                        int DataLocationStart2 = table2.Location.DataLocationTemplateRowStart - 1;
                        int rowCount2 = table2.RowsValues.Count;
                        for (int j = 0; j < rowCount2; j++)
                        {
                            // Column M of each of these rows must not be negative, and it reuses
                            // message E_56 from row 45.
                            double M_Total = ConvertHelpers.ConvertToDouble(sheetView.Cells[DataLocationStart2 + j, HTKKFile.ColumnLettersToIndex("M") - 1].Value);
                            if (M_Total < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationStart2 + j, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_56")));
                                {
                                    color = 2;
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, DataLocationStart2 + j, HTKKFile.ColumnLettersToIndex("M") - 1);
                            }
                        }
                    }

                    // A second pass over the same tables checks column Y with message E_70. The
                    // variable name AG_Total does not change the column, which is Y.
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[12].Tables.Count; i++)
                    {
                        HTKKCMCTableInfo table3 = ToKhaiInfo.SheetInfos[12].Tables[i];
                        int DataLocationStart3 = table3.Location.DataLocationTemplateRowStart - 1;
                        int rowCount3 = table3.RowsValues.Count;
                        for (int j = 0; j < rowCount3; j++)
                        {
                            double AG_Total = ConvertHelpers.ConvertToDouble(sheetView.Cells[DataLocationStart3 + j, HTKKFile.ColumnLettersToIndex("Y") - 1].Value);
                            if (AG_Total < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, DataLocationStart3 + j, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_70")));
                                {
                                    color = 2;
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, DataLocationStart3 + j, HTKKFile.ColumnLettersToIndex("Y") - 1);
                            }
                        }
                    }

                    // The final level, which includes any level inherited from levelWarning, picks
                    // the tab colour as in the other checks.
                    if (color == 2)
                        winFpSpread.TabStrip[titleIndex].BackColor = System.Drawing.Color.Pink;
                    else if (color == 1)
                        winFpSpread.TabStrip[titleIndex].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[titleIndex].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so a failure partway through can leave some cells
                // re-marked and the tab colour unchanged.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
