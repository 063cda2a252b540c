/*
 * Validates two appendix sheets of a FarPoint Spread workbook, at sheet indexes 12 and 13, which
 * are paired with the same indexes in ToKhaiInfo.SheetInfos. Each check starts from the warning
 * level already stored for its sheet in levelWarning and walks the rows of table 0.
 * GeneralFunctions.HaveToValidateRow decides whether a row is checked at all; rows that are not
 * checked have their marks cleared. Failing cells are painted pink with a message looked up by id,
 * passing cells are cleared, and the sheet tab is finally coloured by the highest level reached.
 * Neither method writes back to levelWarning, hidden sheets are skipped, and any exception is
 * logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxFormBinder
    {
        /// <summary>
        /// Checks sheet 12: each row of table 0 that needs validation must have "True" in at least
        /// one of columns U to AG. Columns M and Y must not be negative, both on the fixed total
        /// row and on every row of tables 1 and up.
        /// </summary>
        private void checkPL3_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // TryGetValue leaves 0 when key 12 is absent. This method only ever raises the
                // level to 2, so a yellow tab can appear only when level 1 came in through
                // levelWarning.
                int levelHightLight = 0;
                levelWarning.TryGetValue(12, out levelHightLight);

                SheetView sheetView = winFpSpread.Sheets[12];
                // A hidden sheet is left untouched, including its tab colour.
                if (sheetView.Visible == true)
                {
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[12];

                    HTKKCMCTableInfo tableInfo1 = sheetInfo.Tables[0];
                    // The template start row is shifted down by one before it is used as a spread
                    // row index, the same minus-one offset applied to the column letters below.
                    int startrow = tableInfo1.Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo rowInfo = tableInfo1.RowsInfo;

                    #region "validate rows"


                    int colD = HTKKFormater.GetColunmIndexByColumName("D");
                    int colI = HTKKFormater.GetColunmIndexByColumName("I");
                    int colO = HTKKFormater.GetColunmIndexByColumName("O");
                    int colU = HTKKFormater.GetColunmIndexByColumName("U");
                    int colV = HTKKFormater.GetColunmIndexByColumName("V");
                    int colW = HTKKFormater.GetColunmIndexByColumName("W");
                    int colX = HTKKFormater.GetColunmIndexByColumName("X");
                    int colY = HTKKFormater.GetColunmIndexByColumName("Y");
                    int colZ = HTKKFormater.GetColunmIndexByColumName("Z");
                    int colAA = HTKKFormater.GetColunmIndexByColumName("AA");
                    int colAB = HTKKFormater.GetColunmIndexByColumName("AB");
                    int colAC = HTKKFormater.GetColunmIndexByColumName("AC");
                    int colAD = HTKKFormater.GetColunmIndexByColumName("AD");
                    int colAE = HTKKFormater.GetColunmIndexByColumName("AE");
                    int colAF = HTKKFormater.GetColunmIndexByColumName("AF");
                    int colAG = HTKKFormater.GetColunmIndexByColumName("AG");
                    string[] colCheck = new string[16];
                    for (int i = 0; i < tableInfo1.RowsValues.Count; i++)
                    {
                        colCheck[0] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colD);
                        colCheck[1] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colI);
                        colCheck[2] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colO);
                        colCheck[3] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colU);
                        colCheck[4] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colV);
                        colCheck[5] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colW);
                        colCheck[6] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colX);
                        colCheck[7] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colY);
                        colCheck[8] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colZ);
                        colCheck[9] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colAA);
                        colCheck[10] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colAB);
                        colCheck[11] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colAC);
                        colCheck[12] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colAD);
                        colCheck[13] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colAE);
                        colCheck[14] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colAF);
                        colCheck[15] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colAG);

                        // Passes the row's text values with the table's row metadata to decide
                        // whether this row must be validated.
                        var vldt = GeneralFunctions.HaveToValidateRow(rowInfo, colCheck);

                        if (!vldt)
                        {
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colO, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colU, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colV, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colW, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colX, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colY, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colZ, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colAA, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colAB, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colAC, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colAD, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colAE, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colAF, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colAG, false);
                        }
                        else
                        {
                            // The scan starts at slot 3, so only U to AG count, and the test is an
                            // exact, case-sensitive match on the text "True". For example, if all
                            // 13 cells read "False" or are empty, check stays false and all 13
                            // cells get message E_38.
                            var check = false;
                            for (int j = 3; j < colCheck.Length; j++)
                            {
                                if (colCheck[j].Equals("True")) check = true;
                            }
                            if (!check)
                            {
                                // The same E_38 message is applied to every cell from U to AG, so
                                // the user sees the whole group flagged rather than one cell.
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colU, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colV, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colW, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colX, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colY, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colZ, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colAA, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colAB, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colAC, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colAD, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colAE, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colAF, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colAG, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                // Level 2 turns the tab pink at the end.
                                levelHightLight = 2;
                            }
                            else
                            {
                                // One "True" anywhere in U to AG clears the marks on the whole
                                // group. Column O is not cleared on this path.
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colU, false);
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colV, false);
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colW, false);
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colX, false);
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colY, false);
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colZ, false);
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colAA, false);
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colAB, false);
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colAC, false);
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colAD, false);
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colAE, false);
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colAF, false);
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colAG, false);
                            }
                        }
                    }
                    #endregion
                    #region "Tổng số"
                    // Row 45 is a fixed index and is not shifted by the number of rows in table 0.
                    // By contrast, checkPL3_8 offsets its total row by the row count.
                    int row1 = 45; // Tổng số
                    // ConvertToDouble turns the cell value into a number. Only values below zero
                    // fail, so zero and empty cells pass. Negative M gets message E_56 and
                    // negative Y gets E_70.
                    double colM = ConvertHelpers.ConvertToDouble(sheetView.Cells[row1, HTKKFile.ColumnLettersToIndex("M") - 1].Value);
                    double colY1 = ConvertHelpers.ConvertToDouble(sheetView.Cells[row1, HTKKFile.ColumnLettersToIndex("Y") - 1].Value);
                    if (colM < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, row1, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_56")), 0);
                        levelHightLight = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, row1, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                    }
                    if (colY1 < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, row1, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelHightLight = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, row1, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                    }
                    #endregion
                    // Tables 1 and up get the same non-negative rule for column M. Table 0 is
                    // excluded because the loop starts at 1. Each table's rows start from its own
                    // template row, less one.
                    for (int step = 1; step < ToKhaiInfo.SheetInfos[12].Tables.Count; step++)
                    {
                        int startrow1 = ToKhaiInfo.SheetInfos[12].Tables[step].Location.DataLocationTemplateRowStart - 1;
                        int h = ToKhaiInfo.SheetInfos[12].Tables[step].RowsValues.Count;
                        for (int i = 0; i < h; i++)
                        {
                            double col1 = ConvertHelpers.ConvertToDouble(sheetView.Cells[i + startrow1, HTKKFile.ColumnLettersToIndex("M") - 1].Value);
                            if (col1 < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, i + startrow1, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_56")), 0);
                                levelHightLight = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, i + startrow1, HTKKFile.ColumnLettersToIndex("M") - 1, false);

                            }
                        }
                    }
                    // A second pass over the same tables and rows applies the non-negative rule to
                    // column Y with message E_70.
                    for (int step = 1; step < ToKhaiInfo.SheetInfos[12].Tables.Count; step++)
                    {
                        int startrow1 = ToKhaiInfo.SheetInfos[12].Tables[step].Location.DataLocationTemplateRowStart - 1;
                        int h = ToKhaiInfo.SheetInfos[12].Tables[step].RowsValues.Count;
                        for (int i = 0; i < h; i++)
                        {
                            double col1 = ConvertHelpers.ConvertToDouble(sheetView.Cells[i + startrow1, HTKKFile.ColumnLettersToIndex("Y") - 1].Value);
                            if (col1 < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, i + startrow1, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_70")), 0);
                                levelHightLight = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, i + startrow1, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                            }
                        }
                    }
                    // The tab shows the worst level: 2 is pink, 1 is yellow, and anything else is
                    // white.
                    if (levelHightLight == 2) winFpSpread.TabStrip[12].BackColor = System.Drawing.Color.Pink;
                    else if (levelHightLight == 1) winFpSpread.TabStrip[12].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[12].BackColor = System.Drawing.Color.White;
                }

            }
            catch (Exception ex)
            {
                // The exception is logged under the method name and swallowed. Marks already set
                // stay in place, and the tab colour may not have been updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL3_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelHightLight = 0;
                // Key 13 supplies the starting level. A missing key gives 0.
                levelWarning.TryGetValue(13, out levelHightLight);
                // This becomes true as soon as any row of table 0 needs validation. The
                // deducted-amount check below uses it to find an amount that no row supports.
                var flagCheck = false;
                SheetView sheetView = winFpSpread.Sheets[13];
                if (sheetView.Visible == true)
                {
                    // The count is the number of rows beyond the first. It shifts the row read
                    // further down, for example 3 rows give count 2, so row 42 + 2 = 44 is read.
                    int count = ToKhaiInfo.SheetInfos[13].Tables[0].RowsValues.Count - 1;
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[13];

                    HTKKCMCTableInfo tableInfo1 = sheetInfo.Tables[0];
                    int startrow = tableInfo1.Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo rowInfo = tableInfo1.RowsInfo;

                    #region "validate rows"

                    int colD = HTKKFormater.GetColunmIndexByColumName("D");
                    int colF = HTKKFormater.GetColunmIndexByColumName("F");
                    int colI = HTKKFormater.GetColunmIndexByColumName("I");
                    int colK = HTKKFormater.GetColunmIndexByColumName("K");
                    int colL = HTKKFormater.GetColunmIndexByColumName("L");
                    int colO = HTKKFormater.GetColunmIndexByColumName("O");
                    int colP = HTKKFormater.GetColunmIndexByColumName("P");
                    int colQ = HTKKFormater.GetColunmIndexByColumName("Q");
                    int colR = HTKKFormater.GetColunmIndexByColumName("R");
                    int colS = HTKKFormater.GetColunmIndexByColumName("S");
                    int colU = HTKKFormater.GetColunmIndexByColumName("U");
                    int colW = HTKKFormater.GetColunmIndexByColumName("W");
                    int colY = HTKKFormater.GetColunmIndexByColumName("Y");
                    int colZ = HTKKFormater.GetColunmIndexByColumName("Z");
                    string[] colCheck = new string[14];
                    for (int i = 0; i < tableInfo1.RowsValues.Count; i++)
                    {
                        colCheck[0] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colD);
                        colCheck[1] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colF);
                        colCheck[2] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colI);
                        colCheck[3] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colK);
                        colCheck[4] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colL);
                        colCheck[5] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colO);
                        colCheck[6] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colP);
                        colCheck[7] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colQ);
                        colCheck[8] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colR);
                        colCheck[9] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colS);
                        colCheck[10] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colU);
                        colCheck[11] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colW);
                        colCheck[12] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colY);
                        colCheck[13] = ConvertHelpers.ConvertCellValueToText(sheetView, startrow + i, colZ);

                        var vldt = GeneralFunctions.HaveToValidateRow(rowInfo, colCheck);

                        if (!vldt)
                        {
                            // A row that needs no validation has marks removed from all 14 columns
                            // it read.
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colF, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colD, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colI, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colK, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colL, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colO, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colP, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colQ, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colR, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colS, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colU, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colW, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colY, false);
                            HTKKFile.RemoveValidate(sheetView, startrow + i, colZ, false);
                        }
                        else
                        {
                            flagCheck = true;
                            #region "validate colF, colD, colI"
                            // F may be left empty. A non-empty value that fails CheckMaSoThue gets
                            // message E_30, and an empty or valid value is cleared.
                            if (!ValidateBase.CheckMaSoThue(colCheck[1]) && !string.IsNullOrEmpty(colCheck[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colF, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_30")), 0);
                                levelHightLight = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colF, false);
                            // D is required, and an empty value gets message E_88. This test uses
                            // the converted text in colCheck.
                            if (string.IsNullOrEmpty(colCheck[0]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colD, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                levelHightLight = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colD, false);

                            if (string.IsNullOrEmpty(sheetView.Cells[startrow + i, colI].Text))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colI, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                levelHightLight = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colI, false);
                            #endregion
                            #region "validate colK"

                            if (string.IsNullOrEmpty(sheetView.Cells[startrow + i, colK].Text))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startrow + i, colK, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                levelHightLight = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sheetView, startrow + i, colK, false);

                            #endregion
                        }
                    }

                    #endregion
                    #region "Check Số đã khấu trừ"
                    // Reads the amount at the fixed row 28, column K. Unlike the later total row,
                    // this index is not shifted by the row count of table 0.
                    double kq28 = ConvertHelpers.ConvertToDouble(sheetView.Cells[28, HTKKFile.ColumnLettersToIndex("K") - 1].Value);
                    // A non-zero amount fails when no row in table 0 needed validation. For
                    // example, 5,000,000 at K with every row empty gets message E_104, while 0
                    // always passes.
                    if (kq28 != 0 && !flagCheck)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, 28, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_104")), 0);
                        levelHightLight = 2;
                    }
                    else
                    {
                        // The pass path here clears the mark through RemoveValidateBackGround, not
                        // through the RemoveValidate call used elsewhere in this file.
                        HTKKFile.RemoveValidateBackGround(sheetView, 28, HTKKFile.ColumnLettersToIndex("K") - 1);
                    }
                    // The total in column U sits at row 42 plus the extra table rows, so with one
                    // row it is row 42 and with four rows it is row 45.
                    double kq42 = ConvertHelpers.ConvertToDouble(sheetView.Cells[42 + count, HTKKFile.ColumnLettersToIndex("U") - 1].Value);
                    // The U total must be 0 or exactly equal to the K amount, compared as doubles
                    // with no tolerance. For example, K = 100 and U = 80 gives message E_87, while
                    // U = 0 passes whatever K holds.
                    if (kq42 != kq28 && kq42 != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, 42 + count, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_87")), 0);
                        levelHightLight = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(sheetView, 42 + count, HTKKFile.ColumnLettersToIndex("U") - 1);
                    }
                    #endregion
                    // Sheet 13's tab gets the same colour mapping by level as sheet 12's.
                    if (levelHightLight == 2) winFpSpread.TabStrip[13].BackColor = System.Drawing.Color.Pink;
                    else if (levelHightLight == 1) winFpSpread.TabStrip[13].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[13].BackColor = System.Drawing.Color.White;
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller keeps running with whatever
                // marks were already applied.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
