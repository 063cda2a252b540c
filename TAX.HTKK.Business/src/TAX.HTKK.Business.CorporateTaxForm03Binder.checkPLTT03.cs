/*
 * Checks three appendix sheets of the tax form grid and marks their problems: sheet 25 (PLTT03),
 * sheet 15 (3_2) and sheet 12 (3_7). Each check runs only when its sheet is visible. It first
 * clears earlier marks on a cell, then paints the cell pink for an error or yellow for a warning,
 * with a message looked up by id. Each check starts from the level already stored in levelWarning
 * for its sheet index and can only raise it. It ends by colouring the sheet's tab pink for level
 * 2, yellow for level 1 and white otherwise. Any exception is logged under the method name and
 * nothing is rethrown, so a failed check may leave the tab colour unchanged.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
        /// <summary>
        /// Checks sheet 25: three required header cells, a date that must not be in the future, a
        /// required text in each list row, and, when sheet 1 is visible, whether a total on this
        /// sheet equals the sum of three values on sheet 1.
        /// </summary>
        private void checkPLTT03(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Sheet 25 is addressed by this fixed position in both winFpSpread.Sheets and
                // ToKhaiInfo.SheetInfos, so both collections must keep the same order.
                int indexPLTT03 = 25;  
                int levelPLTT03 = 0;



                // If the dictionary has no entry for this sheet, TryGetValue sets the level to 0,
                // so the check starts with no warning.
                levelWarning.TryGetValue(indexPLTT03, out levelPLTT03);

                SheetView sheetPLTT03 = winFpSpread.Sheets[indexPLTT03];
                int indexBangKeCP = 1;
                // Sheet 1 supplies the three values for the cross-sheet total check further down.
                SheetView sheetBangKeCP = winFpSpread.Sheets[indexBangKeCP];

                if (sheetPLTT03.Visible)
                {
                    // The letter helper's result is reduced by one before it is used to index
                    // Cells; D is converted twice, once for the header date and once for the list
                    // column.
                    int columnIndexG = HTKKFile.ColumnLettersToIndex("G") - 1;
                    int columnIndexD = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int columnIndexF = HTKKFile.ColumnLettersToIndex("F") - 1;
                    int columIndexDanhSachLD = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int columIndexColNumber = HTKKFile.ColumnLettersToIndex("K") - 1;

                    // The header cells sit at fixed rows 18 and 20 of Cells, above the
                    // variable-length list, so their position does not depend on the row count.
                    string text18G = sheetPLTT03.Cells[18, columnIndexG].Text;
                    string text20D = sheetPLTT03.Cells[20, columnIndexD].Text;
                    string text20F = sheetPLTT03.Cells[20, columnIndexF].Text;
                    string textDanhSach = "";
                    double valueK37 = 0;
                    double valueK34 = 0;
                    double valueK30 = 0;
                    double valueK38 = 0;
                    double valueK44 = 0;
                    double valueK43 = 0;

                    #region validate 
                    // Clearing the marks first means a cell the user has since filled in loses its
                    // earlier pink mark on the next run.
                    HTKKFile.RemoveValidate(sheetPLTT03, 18, columnIndexG, false);
                    HTKKFile.RemoveValidate(sheetPLTT03, 20, columnIndexD, false);
                    HTKKFile.RemoveValidate(sheetPLTT03, 20, columnIndexF, false);

                    // Text that is only whitespace counts as empty.
                    if (text18G.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetPLTT03, 18, columnIndexG, HTKKFile.GetMessage(sheetPLTT03, GeneralFunctions.ArrayCellId("E_140")));
                        levelPLTT03 = 2;
                    }

                    // Order of checks on the date cell: empty gives E_141, text that does not
                    // parse as a date gives E_145, and a date after today gives E_146; only one of
                    // these messages is set per run.
                    if (text20D.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetPLTT03, 20, columnIndexD, HTKKFile.GetMessage(sheetPLTT03, GeneralFunctions.ArrayCellId("E_141")));
                        levelPLTT03 = 2;
                    }
                    else
                    {
                        bool isTextDate = false;
                        // The out flag, not the returned DateTime, decides whether the text was a
                        // valid date.
                        DateTime convertTextDateG20 = HTKKFormater.ConvertToDateTime(text20D, out isTextDate);
                        if (!isTextDate)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetPLTT03, 20, columnIndexD, HTKKFile.GetMessage(sheetPLTT03, GeneralFunctions.ArrayCellId("E_145")));
                            levelPLTT03 = 2;
                        }
                        else
                        {
                            // Today is built at midnight, so any date on today's calendar day
                            // passes and only later days are flagged.
                            DateTime NgayHomNay = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day);
                            if (convertTextDateG20 > NgayHomNay)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetPLTT03, 20, columnIndexD, HTKKFile.GetMessage(sheetPLTT03, GeneralFunctions.ArrayCellId("E_146")));
                                levelPLTT03 = 2;
                            }
                        }
                    }

                    if (text20F.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetPLTT03, 20, columnIndexF, HTKKFile.GetMessage(sheetPLTT03, GeneralFunctions.ArrayCellId("E_142")));
                        levelPLTT03 = 2;
                    }

                    // Table 0 of the sheet model describes the list block, including where its
                    // first row sits on the sheet.
                    HTKKCMCSheetInfo sheetInfo25 = ToKhaiInfo.SheetInfos[indexPLTT03];
                    HTKKCMCTableInfo table25 = sheetInfo25.Tables[0];
                    HTKKCMCDataLocation location25 = table25.Location;
                    // DataLocationTemplateRowStart is reduced by one before it is added to a row
                    // offset and passed as a Cells row.
                    int indexDataLocationTemplateRowStartTable25_G23 = location25.DataLocationTemplateRowStart - 1;


                    // The list text is read from the model's row values, not from the sheet cells;
                    // an empty list skips the loop and adds no rows to the offsets below.
                    List<HTKKCMCRowValue> rows = table25.RowsValues;
                    for (int j = 0; j < rows.Count; j++)
                    {
                        string[] values = rows[j].RowValue.ToArray();

                        // Each list row's mark in column D is cleared before the check, so a row
                        // that is now filled in shows no stale error.
                        HTKKFile.RemoveValidate(sheetPLTT03, indexDataLocationTemplateRowStartTable25_G23 + j, columIndexDanhSachLD, false);
                        textDanhSach = values[0];
                        if (textDanhSach.Trim().Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetPLTT03, indexDataLocationTemplateRowStartTable25_G23 + j, columIndexDanhSachLD, HTKKFile.GetMessage(sheetPLTT03, GeneralFunctions.ArrayCellId("E_143")));
                            levelPLTT03 = 2;
                        }
                    }

                    // The total rows below the list move down by one for each list row. With 3
                    // list rows, rowK38 is 40.
                    int rowK37 = 36 + rows.Count;
                    int rowK38 = 37 + rows.Count;
                    int rowK39 = 38 + rows.Count;

                    int rowK43 = 43 + rows.Count;
                    int rowK44 = 44 + rows.Count;
                    int rowK45 = 45 + rows.Count;
                    // The total check runs only when sheet 1 is visible; otherwise the K cell
                    // keeps whatever mark it had, because its clear call is also inside this
                    // branch.
                    if (sheetBangKeCP.Visible)
                    {
                        HTKKFile.RemoveValidate(sheetPLTT03, rowK38 - 1, columIndexColNumber, false);
                        // The three addends are read from sheet 1 by cell id.
                        valueK30 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBangKeCP, "E_23"));
                        valueK34 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBangKeCP, "E_30"));
                        valueK38 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBangKeCP, "E_38"));
                        // The target total is read by the id "K_" plus rowK38, while the mark
                        // below uses Cells row rowK38 - 1. With 3 list rows this reads id "K_40"
                        // and marks Cells row 39 in column K.
                        valueK37 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetPLTT03, "K_" + rowK38));
                        // The sum is compared for exact equality: 100 + 200 + 300 against 600
                        // passes, and against 599 it gets a yellow mark.
                        if ((valueK30 + valueK34 + valueK38 != valueK37))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheetPLTT03, rowK38 - 1, columIndexColNumber, HTKKFile.GetMessage(sheetPLTT03, GeneralFunctions.ArrayCellId("E_144")));
                            // A mismatch is only a warning, so it raises the level to 1 but never
                            // lowers an error level of 2 that an earlier check has set.
                            if (levelPLTT03 != 2)
                                levelPLTT03 = 1;
                        }
                    }


                    // The tab colour follows the final level: 2 is pink, 1 is yellow, and 0 or any
                    // other value is white.
                    if (levelPLTT03 == 2)
                        winFpSpread.TabStrip[indexPLTT03].BackColor = System.Drawing.Color.Pink;
                    else if (levelPLTT03 == 1)
                        winFpSpread.TabStrip[indexPLTT03].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[indexPLTT03].BackColor = System.Drawing.Color.White;

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers carry on with the next sheet check.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL3_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
        }

        /// <summary>
        /// Goes through the rows of sheet 15's first table and clears the column T mark on every
        /// row that the row rules say does not need checking.
        /// </summary>
        private void checkPL3_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int index3_2 = 15;
                int level3_2 = 0;



                // The tab colour depends only on the level already stored for index 15, because no
                // step in this method sets the level.
                levelWarning.TryGetValue(index3_2, out level3_2);
                
               
                bool isHaveData = false;

                SheetView sheet3_2 = winFpSpread.Sheets[index3_2];


                // Nothing happens for a hidden sheet, and its tab colour is left as it is.
                if (sheet3_2.Visible)
                {
                    int rowCountData = ToKhaiInfo.SheetInfos[index3_2].Tables[0].RowsValues.Count - 1;

                    HTKKCMCSheetInfo sheetInfo3_2 = ToKhaiInfo.SheetInfos[index3_2];
                    HTKKCMCTableInfo table3_2 = sheetInfo3_2.Tables[0];
                    HTKKCMCDataLocation location = table3_2.Location;
                    int indexDataLocationTemplateRowStart = location.DataLocationTemplateRowStart - 1;

                    HTKKCMCRowInfo rowInfo = table3_2.RowsInfo;

                    // Rows are read from the model's row values; row r maps to Cells row
                    // indexDataLocationTemplateRowStart + r.
                    for (int row = 0; row < table3_2.RowsValues.Count; row++)
                    {
                        string[] values = table3_2.RowsValues[row].RowValue.ToArray();
                        // HaveToValidateRow decides from the table's row info and the row's values
                        // whether the row takes part in validation.
                        bool isValidate = GeneralFunctions.HaveToValidateRow(rowInfo, values);
                        if (!isValidate)
                        {
                            // Column T is the only column whose mark this method clears; rows that
                            // need checking keep their marks.
                            HTKKFile.RemoveValidate(sheet3_2, indexDataLocationTemplateRowStart + row, HTKKFile.ColumnLettersToIndex("T") - 1, false);

                        }
                        else
                            isHaveData = true;
                    }

                    // Same tab colouring as the other checks: 2 is pink, 1 is yellow, and anything
                    // else is white.
                    if (level3_2 == 2)
                        winFpSpread.TabStrip[index3_2].BackColor = Color.Pink;
                    else if (level3_2 == 1)
                        winFpSpread.TabStrip[index3_2].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[index3_2].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks sheet 12: in every row that must be checked, at least one of the thirteen columns
        /// U through AG must hold "True", and the M and Y cells of the total row and of the group
        /// tables must not be negative.
        /// </summary>
        private void checkPL3_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int index3_7 = 12;
                int level3_7 = 0;



                // A missing dictionary entry starts the level at 0.
                levelWarning.TryGetValue(index3_7, out level3_7);
                SheetView sheet3_7 = winFpSpread.Sheets[index3_7];


                if (sheet3_7.Visible)
                {
                    HTKKCMCSheetInfo sheetInfo3_7 = ToKhaiInfo.SheetInfos[index3_7];
                    HTKKCMCTableInfo table3_7 = sheetInfo3_7.Tables[0];
                    HTKKCMCDataLocation location = table3_7.Location;
                    // Table 0's start row, reduced by one, is the Cells row of the first data row.
                    int indexDataLocationTemplateRowStart = location.DataLocationTemplateRowStart - 1;

                    HTKKCMCRowInfo rowInfo = table3_7.RowsInfo;

                    // These column indexes come from a different helper than the
                    // ColumnLettersToIndex - 1 pattern used elsewhere in this file.
                    int indexColD = HTKKFormater.GetColunmIndexByColumName("D");
                    int indexColI = HTKKFormater.GetColunmIndexByColumName("I");
                    int indexColO = HTKKFormater.GetColunmIndexByColumName("O");
                    int indexColU = HTKKFormater.GetColunmIndexByColumName("U");
                    int indexColV = HTKKFormater.GetColunmIndexByColumName("V");
                    int indexColW = HTKKFormater.GetColunmIndexByColumName("W");
                    int indexColX = HTKKFormater.GetColunmIndexByColumName("X");
                    int indexColY = HTKKFormater.GetColunmIndexByColumName("Y");
                    int indexColZ = HTKKFormater.GetColunmIndexByColumName("Z");
                    int indexColAA = HTKKFormater.GetColunmIndexByColumName("AA");
                    int indexColAB = HTKKFormater.GetColunmIndexByColumName("AB");
                    int indexColAC = HTKKFormater.GetColunmIndexByColumName("AC");
                    int indexColAD = HTKKFormater.GetColunmIndexByColumName("AD");
                    int indexColAE = HTKKFormater.GetColunmIndexByColumName("AE");
                    int indexColAF = HTKKFormater.GetColunmIndexByColumName("AF");
                    int indexColAG = HTKKFormater.GetColunmIndexByColumName("AG");
                    // One buffer is reused for every row; all 16 slots are overwritten before each
                    // use, so no value carries over from the row before.
                    string[] values3_7 = new string[16];
                    for (int row = 0; row < table3_7.RowsValues.Count; row++)
                    {
                        values3_7[0] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColD);
                        values3_7[1] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColI);
                        values3_7[2] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColO);
                        values3_7[3] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColU);
                        values3_7[4] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColV);
                        values3_7[5] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColW);
                        values3_7[6] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColX);
                        values3_7[7] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColY);
                        values3_7[8] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColZ);
                        values3_7[9] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAA);
                        values3_7[10] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAB);
                        values3_7[11] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAC);
                        values3_7[12] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAD);
                        values3_7[13] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAE);
                        values3_7[14] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAF);
                        values3_7[15] = ConvertHelpers.ConvertCellValueToText(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAG);
                        // The row rules receive the values in the same slot order as they were
                        // filled above.
                        bool isValidate = GeneralFunctions.HaveToValidateRow(rowInfo, values3_7);
                        if (!isValidate)
                        {
                            // A row that needs no checking has the marks on O and on U through AG
                            // cleared, so an emptied row loses earlier errors.
                            HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColO, false);
                            HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColU, false);
                            HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColV, false);
                            HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColW, false);
                            HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColX, false);
                            HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColY, false);
                            HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColZ, false);
                            HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAA, false);
                            HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAB, false);
                            HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAC, false);
                            HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAD, false);
                            HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAE, false);
                            HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAF, false);
                            HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAG, false);
                        }
                        else
                        {
                            bool isSelect = false;
                            for (int i = 3; i < values3_7.Length; i++)
                            {
                                // The match is exact and case-sensitive: a cell whose text is
                                // "True" counts, while "true" or "1" does not. For example, U
                                // "False" and V "True" gives a selection.
                                if (values3_7[i].Equals("True"))
                                    isSelect = true;
                            }
                        
                            // With no selection, all thirteen U through AG cells get the same pink
                            // message, so the user sees the whole group marked, not one cell.
                            if (!isSelect)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, indexDataLocationTemplateRowStart + row, indexColU, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, indexDataLocationTemplateRowStart + row, indexColV, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, indexDataLocationTemplateRowStart + row, indexColW, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, indexDataLocationTemplateRowStart + row, indexColX, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, indexDataLocationTemplateRowStart + row, indexColY, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, indexDataLocationTemplateRowStart + row, indexColZ, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAA, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAB, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAC, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAD, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAE, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAF, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAG, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_38")));
                                // A missing selection is an error, so the level becomes 2 whatever
                                // it was before.
                                level3_7 = 2;
                            }
                            else
                            {
                                // Once a selection exists, the earlier pink marks on U through AG
                                // are cleared.
                                HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColU, false);
                                HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColV, false);
                                HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColW, false);
                                HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColX, false);
                                HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColY, false);
                                HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColZ, false);
                                HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAA, false);
                                HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAB, false);
                                HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAC, false);
                                HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAD, false);
                                HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAE, false);
                                HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAF, false);
                                HTKKFile.RemoveValidate(sheet3_7, indexDataLocationTemplateRowStart + row, indexColAG, false);
                            }
                        }
                    }

                    #region [Ver 06]
                    // Kiểm tra hàng tổng cộng pần H
                    double colM45H = ConvertHelpers.ConvertToDouble(sheet3_7.Cells[45, HTKKFile.ColumnLettersToIndex("M") - 1].Value);

                    // Col M: cột Đơn giá tính thuế phát sinh trong kỳ - hàng Cộng
                    if (colM45H < 0)
                    {
                        // The total row is fixed at Cells row 45; a negative M value there is an
                        // error with message E_56.
                        HTKKFile.SetNodeBackGroundPink(sheet3_7, 45, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_56")));
                        level3_7 = 2;
                    }
                    else
                    {
                        // A value of zero or more clears the mark, using the RemoveValidate
                        // overload without the boolean argument.
                        HTKKFile.RemoveValidate(sheet3_7, 45, HTKKFile.ColumnLettersToIndex("M") - 1);
                    }


                    // Kiểm tra hàng tổng cộng pần N
                    double colY45N = ConvertHelpers.ConvertToDouble(sheet3_7.Cells[45, HTKKFile.ColumnLettersToIndex("Y") - 1].Value);

                    // Col Y: cột Giá thị trường - hàng Cộng
                    if (colY45N < 0)
                    {
                        // A negative Y value in the total row is an error with message E_70.
                        HTKKFile.SetNodeBackGroundPink(sheet3_7, 45, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_70")));
                        level3_7 = 2;
                    }
                    else
                    {
                        // A Y value of zero or more clears its mark.
                        HTKKFile.RemoveValidate(sheet3_7, 45, HTKKFile.ColumnLettersToIndex("Y") - 1);
                    }

                    // Kiểm tra hàng tổng cộng các nhóm pần H
                    for (int index = 1; index < ToKhaiInfo.SheetInfos[index3_7].Tables.Count; index++)
                    {
                        // Tables 1 and up are the group tables; table 0 is the selection block
                        // checked above, so it is skipped here. A sheet with only table 0 skips
                        // both group loops.
                        int rowStart = ToKhaiInfo.SheetInfos[index3_7].Tables[index].Location.DataLocationTemplateRowStart - 1;
                        // Every row of each group table is checked. For a table that starts at
                        // template row 50 with 2 rows, Cells rows 49 and 50 are checked.
                        int rowCount = ToKhaiInfo.SheetInfos[index3_7].Tables[index].RowsValues.Count;

                        for (int row = 0; row < rowCount; row++)
                        {
                            // The M value is read straight from the cell's Value, not from the
                            // model.
                            double colM = ConvertHelpers.ConvertToDouble(sheet3_7.Cells[row + rowStart, HTKKFile.ColumnLettersToIndex("M") - 1].Value);

                            // Col M: cột Đơn giá tính thuế phát sinh trong kỳ - hàng Cộng
                            if (colM < 0)
                            {
                                // Each negative M cell in a group is marked on its own with the
                                // same message as the M cell in the total row.
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, row + rowStart, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_56")));
                                // One negative cell anywhere is enough to make the whole sheet an
                                // error.
                                level3_7 = 2;
                            }
                            else
                            {
                                // Cells that are zero or more have their marks cleared, so a
                                // corrected value loses its pink mark on the next run.
                                HTKKFile.RemoveValidate(sheet3_7, row + rowStart, HTKKFile.ColumnLettersToIndex("M") - 1);
                            }
                        }
                    }

                    // Kiểm tra hàng tổng cộng các nhóm pần N
                    for (int index = 1; index < ToKhaiInfo.SheetInfos[index3_7].Tables.Count; index++)
                    {
                        // Same group tables and row ranges as the M loop above, walked again for
                        // column Y.
                        int rowStart = ToKhaiInfo.SheetInfos[index3_7].Tables[index].Location.DataLocationTemplateRowStart - 1;
                        int rowCount = ToKhaiInfo.SheetInfos[index3_7].Tables[index].RowsValues.Count;

                        // Row r of table index maps to Cells row rowStart + r.
                        for (int row = 0; row < rowCount; row++)
                        {
                            // The Y value is read from the cell in the same way as M.
                            double colY = ConvertHelpers.ConvertToDouble(sheet3_7.Cells[row + rowStart, HTKKFile.ColumnLettersToIndex("Y") - 1].Value);

                            // Col Y: cột Giá thị trường - hàng Cộng
                            if (colY < 0)
                            {
                                // Each negative Y cell gets the same message as the Y cell in the
                                // total row.
                                HTKKFile.SetNodeBackGroundPink(sheet3_7, row + rowStart, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheet3_7, GeneralFunctions.ArrayCellId("E_70")));
                                // Sets the error level for the tab colour.
                                level3_7 = 2;
                            }
                            else
                            {
                                // Y cells that are zero or more have their marks cleared.
                                HTKKFile.RemoveValidate(sheet3_7, row + rowStart, HTKKFile.ColumnLettersToIndex("Y") - 1);
                            }
                        }
                    }
                    #endregion


                    // The tab colour reflects the highest level reached across the row, total and
                    // group checks.
                    if (level3_7 == 2)
                        winFpSpread.TabStrip[index3_7].BackColor = Color.Pink;
                    else if (level3_7 == 1)
                        winFpSpread.TabStrip[index3_7].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[index3_7].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // An exception from any step is logged, and the tab colour from an earlier run
                // stays as it was.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
