/*
 * Checks two appendix sheets of the tax declaration grid, sheet index 13 and sheet index 14. Cells
 * that fail a check are painted pink with a message, and cells that pass have their marks cleared.
 * Each check reads the sheet's table layout from the declaration info to find where data rows
 * start, decides per row whether the row must be checked, applies required-field and tax-code
 * checks, and then checks totals. A per-sheet level starts from that sheet's levelWarning entry,
 * is raised to 2 by any failure, and at the end sets the tab color. Exceptions are logged and
 * swallowed, so marks already painted stay in place.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
	{
		/// <summary>
		/// Validates the single table on sheet index 13 row by row, then cross-checks two fixed
		/// total cells against each other and against whether any row held data.
		/// </summary>
		private void checkPL3_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelSheet1 = 0;
                // TryGetValue leaves the level at 0 when the dictionary has no entry for this
                // sheet. From here the level can only be raised to 2, never lowered.
                levelWarning.TryGetValue(13, out levelSheet1);
                // Becomes true once any data row needs validation; the total check on column K
                // uses it to tell a filled table from an empty one.
                bool validate = false;
                SheetView fpS = winFpSpread.Sheets[13];
                // A hidden sheet is skipped entirely, so its cells and tab color keep whatever
                // state they already had.
                if (fpS.Visible)
                {
                    // d is the number of data rows minus one, so the fixed total row used further
                    // down shifts with the table size.
                    int d = ToKhaiInfo.SheetInfos[13].Tables[0].RowsValues.Count - 1;
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[13];
                    HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                    // The template's row start is converted to the zero-based row index used by
                    // the sheet cells; data row i sits at startIndex + i.
                    int startIndex = tInfo.Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo rInfo = tInfo.RowsInfo;
                    // The fourteen columns are taken in this order, and the cells array below is
                    // filled in the same order, so position n of the array must match what rInfo
                    // expects at position n.
                    int col0 = HTKKFormater.GetColunmIndexByColumName("D");
                    int col1 = HTKKFormater.GetColunmIndexByColumName("F");
                    int col2 = HTKKFormater.GetColunmIndexByColumName("I");
                    int col3 = HTKKFormater.GetColunmIndexByColumName("K");
                    int col4 = HTKKFormater.GetColunmIndexByColumName("L");
                    int col5 = HTKKFormater.GetColunmIndexByColumName("O");
                    int col6 = HTKKFormater.GetColunmIndexByColumName("P");
                    int col7 = HTKKFormater.GetColunmIndexByColumName("Q");
                    int col8 = HTKKFormater.GetColunmIndexByColumName("R");
                    int col9 = HTKKFormater.GetColunmIndexByColumName("S");
                    int col10 = HTKKFormater.GetColunmIndexByColumName("U");
                    int col11 = HTKKFormater.GetColunmIndexByColumName("W");
                    int col12 = HTKKFormater.GetColunmIndexByColumName("Y");
                    int col13 = HTKKFormater.GetColunmIndexByColumName("Z");
                    string[] cells = new string[14];
                    for (int i = 0; i < tInfo.RowsValues.Count; i++)
                    {
                        cells[0] = ConvertHelpers.ConvertCellValueToText(fpS, startIndex + i, col0);
                        cells[1] = ConvertHelpers.ConvertCellValueToText(fpS, startIndex + i, col1);
                        cells[2] = ConvertHelpers.ConvertCellValueToText(fpS, startIndex + i, col2);
                        cells[3] = ConvertHelpers.ConvertCellValueToText(fpS, startIndex + i, col3);
                        cells[4] = ConvertHelpers.ConvertCellValueToText(fpS, startIndex + i, col4);
                        cells[5] = ConvertHelpers.ConvertCellValueToText(fpS, startIndex + i, col5);
                        cells[6] = ConvertHelpers.ConvertCellValueToText(fpS, startIndex + i, col6);
                        cells[7] = ConvertHelpers.ConvertCellValueToText(fpS, startIndex + i, col7);
                        cells[8] = ConvertHelpers.ConvertCellValueToText(fpS, startIndex + i, col8);
                        cells[9] = ConvertHelpers.ConvertCellValueToText(fpS, startIndex + i, col9);
                        cells[10] = ConvertHelpers.ConvertCellValueToText(fpS, startIndex + i, col10);
                        cells[11] = ConvertHelpers.ConvertCellValueToText(fpS, startIndex + i, col11);
                        cells[12] = ConvertHelpers.ConvertCellValueToText(fpS, startIndex + i, col12);
                        cells[13] = ConvertHelpers.ConvertCellValueToText(fpS, startIndex + i, col13);
                        // Decides from the row template and the fourteen cell texts whether this
                        // row has to be checked. A row that does not is treated as unused.
                        bool isValidated = GeneralFunctions.HaveToValidateRow(rInfo, cells);
                        if (isValidated == false)
                        {
                            // For an unused row, any earlier mark is removed from all fourteen
                            // columns, so a row the user has emptied stops showing old errors.
                            HTKKFile.RemoveValidate(fpS, startIndex + i, col1, false);
                            HTKKFile.RemoveValidate(fpS, startIndex + i, col0, false);
                            HTKKFile.RemoveValidate(fpS, startIndex + i, col2, false);
                            HTKKFile.RemoveValidate(fpS, startIndex + i, col3, false);
                            HTKKFile.RemoveValidate(fpS, startIndex + i, col4, false);
                            HTKKFile.RemoveValidate(fpS, startIndex + i, col5, false);
                            HTKKFile.RemoveValidate(fpS, startIndex + i, col6, false);
                            HTKKFile.RemoveValidate(fpS, startIndex + i, col7, false);
                            HTKKFile.RemoveValidate(fpS, startIndex + i, col8, false);
                            HTKKFile.RemoveValidate(fpS, startIndex + i, col9, false);
                            HTKKFile.RemoveValidate(fpS, startIndex + i, col10, false);
                            HTKKFile.RemoveValidate(fpS, startIndex + i, col11, false);
                            HTKKFile.RemoveValidate(fpS, startIndex + i, col12, false);
                            HTKKFile.RemoveValidate(fpS, startIndex + i, col13, false);
                        }
                        else
                        {
                            validate = true;
                            // Column F is only checked when filled: an empty F passes, and a
                            // non-empty value that fails the tax-code check gets message E_30.
                            if (!ValidateBase.CheckMaSoThue(cells[1]) && !string.IsNullOrEmpty(cells[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(fpS, startIndex + i, col1, HTKKFile.GetMessage(fpS, GeneralFunctions.ArrayCellId("E_30")), 0);
                                levelSheet1 = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(fpS, startIndex + i, col1, false);
                            }
                            // Column D is required in every checked row.
                            if (string.IsNullOrEmpty(cells[0]))
                            {
                                HTKKFile.SetNodeBackGroundPink(fpS, startIndex + i, col0, HTKKFile.GetMessage(fpS, GeneralFunctions.ArrayCellId("E_88")), 0);
                                levelSheet1 = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(fpS, startIndex + i, col0, false);
                            }
                            if (string.IsNullOrEmpty(fpS.Cells[startIndex + i, col2].Text))
                            {
                                HTKKFile.SetNodeBackGroundPink(fpS, startIndex + i, col2, HTKKFile.GetMessage(fpS, GeneralFunctions.ArrayCellId("E_88")), 0);
                                levelSheet1 = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(fpS, startIndex + i, col2, false);
                            }
                            if (string.IsNullOrEmpty(fpS.Cells[startIndex + i, col3].Text))
                            {
                                HTKKFile.SetNodeBackGroundPink(fpS, startIndex + i, col3, HTKKFile.GetMessage(fpS, GeneralFunctions.ArrayCellId("E_88")), 0);
                                levelSheet1 = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(fpS, startIndex + i, col3, false);
                            }
                        }
                    }
                    // Reads the total in column K at fixed row index 28. Subtracting one turns the
                    // column number into the zero-based column index the sheet uses.
                    double col3Total = ConvertHelpers.ConvertToDouble(fpS.Cells[28, HTKKFile.ColumnLettersToIndex("K") - 1].Value);
                    // A non-zero total with no checked data row is flagged with E_104. If the
                    // total is zero, or some row was checked, the mark is cleared.
                    if (col3Total != 0 && validate == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpS, 28, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(fpS, GeneralFunctions.ArrayCellId("E_104")), 0);
                        levelSheet1 = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(fpS, 28, HTKKFile.ColumnLettersToIndex("K") - 1);
                    }
                    // The column U total sits at row 42 + d. For example, with 3 data rows d is 2,
                    // so the cell read is row index 44.
                    double col9Total = ConvertHelpers.ConvertToDouble(fpS.Cells[42 + d, HTKKFile.ColumnLettersToIndex("U") - 1].Value);
                    // A zero in U always passes. Otherwise U must equal the K total: K 500 with U
                    // 450 is flagged E_87, and K 500 with U 500 is cleared.
                    if (col9Total != col3Total && col9Total != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpS, 42 + d, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(fpS, GeneralFunctions.ArrayCellId("E_87")), 0);
                        levelSheet1 = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(fpS, 42 + d, HTKKFile.ColumnLettersToIndex("U") - 1);
                    }
                    // Tab color follows the final level: 2 gives pink, 1 (only possible if the
                    // dictionary supplied it) gives yellow, and anything else gives white.
                    if (levelSheet1 == 2)
                        winFpSpread.TabStrip[13].BackColor = System.Drawing.Color.Pink;
                    else if (levelSheet1 == 1)
                        winFpSpread.TabStrip[13].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[13].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged under the method name and not rethrown, so the tab color
                // may not be updated for this run.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates sheet index 14. That sheet can hold several tables, each with header cells and
        /// data rows; row checks run first and then table-level checks on the share total and the
        /// header cells.
        /// </summary>
        private void checkPL3_9(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelSheet1 = 0;
                // Starts from this sheet's levelWarning entry, or 0 if the dictionary has none.
                levelWarning.TryGetValue(14, out levelSheet1);
                SheetView sheet = winFpSpread.Sheets[14];
                if (sheet.Visible)
                {
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[14];
                    List<HTKKCMCTableInfo> tInfos = sInfo.Tables;
                    // With no tables the checks are skipped, but the tab color is still set from
                    // the starting level.
                    if (tInfos.Count > 0)
                    {
                        HTKKCMCStaticOfTable item = tInfos[0].Header;
                        string[] staticCells = new string[8];
                        // Slots 0, 3, 6 and 7 of the header array hold template defaults taken
                        // from the first table and are the same for every table. Slots 1, 2, 4 and
                        // 5 are refilled from the sheet for each table.
                        string No2 = tInfos[0].Header.StaticCells[0].DefaultValue;
                        string No4 = tInfos[0].Header.StaticCells[3].DefaultValue;
                        string No7 = tInfos[0].Header.StaticCells[6].DefaultValue;
                        string No8 = tInfos[0].Header.StaticCells[7].DefaultValue;
                        staticCells[0] = No2;
                        staticCells[3] = No4;
                        staticCells[6] = No7;
                        staticCells[7] = No8;
                        // Row slots 0 and 7 keep template defaults. Slot 6 starts as a default,
                        // but the row loop overwrites it with sheet text on every row.
                        string[] rowCells = new string[8];
                        string No2Chidinh = tInfos[0].RowsInfo.Cells[0].DefaultValue;
                        string No7Chidinh = tInfos[0].RowsInfo.Cells[6].DefaultValue;
                        string No8Chidinh = tInfos[0].RowsInfo.Cells[7].DefaultValue;
                        rowCells[0] = No2Chidinh;
                        rowCells[6] = No7Chidinh;
                        rowCells[7] = No8Chidinh;
                        // These instances are replaced by the current table's header and row
                        // layout on the first loop pass.
                        HTKKCMCStaticOfTable itemFinal = new HTKKCMCStaticOfTable();
                        HTKKCMCRowInfo rowinfoFinal = new HTKKCMCRowInfo();
                        int startIndex = 0;
                        // Each table has its own header cell positions and data start row, read
                        // from its own layout.
                        for (int x = 0; x < tInfos.Count; x++)
                        {
                            itemFinal = tInfos[x].Header;
                            rowinfoFinal = tInfos[x].RowsInfo;
                            startIndex = tInfos[x].Location.DataLocationTemplateRowStart - 1;
                            // Set staticCells
                            staticCells[1] = sheet.Cells[itemFinal.StaticCells[1].CellTemplate.RowIndex - 1, itemFinal.StaticCells[1].CellTemplate.ColIndex - 1].Text;
                            staticCells[2] = sheet.Cells[itemFinal.StaticCells[2].CellTemplate.RowIndex - 1, itemFinal.StaticCells[2].CellTemplate.ColIndex - 1].Text;
                            // Header slots 4 and 5 go through ConvertCellValueToText, while slots
                            // 1 and 2 use the raw cell Text.
                            staticCells[4] = ConvertHelpers.ConvertCellValueToText(sheet, itemFinal.StaticCells[4].CellTemplate.RowIndex - 1, itemFinal.StaticCells[4].CellTemplate.ColIndex - 1);
                            staticCells[5] = ConvertHelpers.ConvertCellValueToText(sheet, itemFinal.StaticCells[5].CellTemplate.RowIndex - 1, itemFinal.StaticCells[5].CellTemplate.ColIndex - 1);
                            // Decides whether the header has to be checked. The comparison always
                            // uses the first table's header layout together with the current
                            // table's header values.
                            bool isStaticValidated = GeneralFunctions.HaveToValidateHeaderRow(item, staticCells);
                            bool isValidate = false;
                            // The running share total and the "any row checked" flag are reset for
                            // each table.
                            decimal totalPercent = 0;
                            for (int i = 0; i < tInfos[x].RowsValues.Count; i++)
                            {
                                rowCells[1] = sheet.Cells[startIndex + i, rowinfoFinal.Cells[1].CellTemplate.ColIndex - 1].Text;
                                rowCells[2] = sheet.Cells[startIndex + i, rowinfoFinal.Cells[2].CellTemplate.ColIndex - 1].Text;
                                rowCells[3] = sheet.Cells[startIndex + i, rowinfoFinal.Cells[3].CellTemplate.ColIndex - 1].Text;
                                rowCells[4] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, rowinfoFinal.Cells[4].CellTemplate.ColIndex - 1);
                                rowCells[5] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, rowinfoFinal.Cells[5].CellTemplate.ColIndex - 1);
                                rowCells[6] = sheet.Cells[startIndex + i, rowinfoFinal.Cells[6].CellTemplate.ColIndex - 1].Text;
                                // A row hidden in the grid is never treated as a row to check,
                                // whatever it contains.
                                bool isVisibleRow = sheet.Cells[startIndex + i, rowinfoFinal.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;
                                bool isValidatedRow = GeneralFunctions.HaveToValidateRow(rowinfoFinal, rowCells) && isVisibleRow;
                                if (isValidatedRow == true)
                                {
                                    isValidate = true;
                                }
                                else
                                {
                                    // If the header must be checked, an unchecked row still falls
                                    // through to the checks below after its old marks are cleared,
                                    // so it is checked and its share counted like any other row.
                                    if (isStaticValidated == true)
                                    {
                                        HTKKFile.RemoveValidate(sheet, startIndex + i, rowinfoFinal.Cells[1].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidate(sheet, startIndex + i, rowinfoFinal.Cells[2].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidate(sheet, startIndex + i, rowinfoFinal.Cells[3].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidate(sheet, startIndex + i, rowinfoFinal.Cells[4].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidate(sheet, startIndex + i, rowinfoFinal.Cells[6].CellTemplate.ColIndex - 1, false);
                                    }
                                    else
                                    {
                                        // When neither the header nor the row needs checking, the
                                        // row's marks are cleared, including the background of
                                        // slot 5, and the row is skipped without adding to the
                                        // share total.
                                        HTKKFile.RemoveValidate(sheet, startIndex + i, rowinfoFinal.Cells[1].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidate(sheet, startIndex + i, rowinfoFinal.Cells[2].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidate(sheet, startIndex + i, rowinfoFinal.Cells[3].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidate(sheet, startIndex + i, rowinfoFinal.Cells[4].CellTemplate.ColIndex - 1, false);
                                        HTKKFile.RemoveValidateBackGround(sheet, startIndex + i, rowinfoFinal.Cells[5].CellTemplate.ColIndex - 1);
                                        continue;
                                    }
                                }

                                // Slot 3 is required in every row that reaches this point.
                                if (string.IsNullOrEmpty(rowCells[3]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, startIndex + i, rowinfoFinal.Cells[3].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                                    levelSheet1 = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheet, startIndex + i, rowinfoFinal.Cells[3].CellTemplate.ColIndex - 1, false);
                                }
                                // Slot 2 is only checked when filled; a non-empty value that fails
                                // the tax-code check gets E_89.
                                if (ValidateBase.CheckMaSoThue(rowCells[2]) == false && !string.IsNullOrEmpty(rowCells[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, startIndex + i, rowinfoFinal.Cells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_89")), 0);
                                    levelSheet1 = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheet, startIndex + i, rowinfoFinal.Cells[2].CellTemplate.ColIndex - 1, false);
                                }
                                // Tinh tỷ lệ vốn góp
                                totalPercent = totalPercent + Convert.ToDecimal(ConvertHelpers.ConvertToDouble(rowCells[4]));
                                // Kiểm tra giá trị
                                if (rowCells[5] == rowinfoFinal.Cells[5].DefaultValue || string.IsNullOrEmpty(rowCells[5]))
                                {
                                    // Slot 5 fails when it is empty or still equals the template
                                    // default, so a cell left at its default value counts as not
                                    // filled.
                                    HTKKFile.SetNodeBackGroundPink(sheet, startIndex + i, rowinfoFinal.Cells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                                    levelSheet1 = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidateBackGround(sheet, startIndex + i, rowinfoFinal.Cells[5].CellTemplate.ColIndex - 1);
                                }
                            }
                            // A table with no checked row and no header to check is treated as
                            // unused, and the marks on header cells 1, 2 and 5 are cleared.
                            if (isValidate == false && isStaticValidated == false)
                            {
                                HTKKFile.RemoveValidate(sheet, itemFinal.StaticCells[1].CellTemplate.RowIndex - 1, itemFinal.StaticCells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sheet, itemFinal.StaticCells[2].CellTemplate.RowIndex - 1, itemFinal.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sheet, itemFinal.StaticCells[5].CellTemplate.RowIndex - 1, itemFinal.StaticCells[5].CellTemplate.ColIndex - 1, false);
                            }
                            else
                            {
                                // The shares are summed as decimals, so shares such as 33.3, 33.3
                                // and 33.4 add up to exactly 100. On failure every row of the
                                // table is marked, hidden or skipped rows included.
                                if (totalPercent != 100)
                                {
                                    // Every row's share cell gets E_107. For example, shares of 40
                                    // and 50 sum to 90, so both rows are marked.
                                    for (int i = 0; i < tInfos[x].RowsValues.Count; i++)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, startIndex + i, rowinfoFinal.Cells[4].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_107")), 0);
                                        levelSheet1 = 2;
                                    }     
                                }
                                else
                                {
                                    for (int i = 0; i < tInfos[x].RowsValues.Count; i++)
                                    {
                                        // When the sum is exactly 100, the share marks are cleared
                                        // on every row of the table.
                                        HTKKFile.RemoveValidate(sheet, startIndex + i, rowinfoFinal.Cells[4].CellTemplate.ColIndex - 1, false);
                                    }
                                }
                                // Header slot 1 is required once the table is in use.
                                if (string.IsNullOrEmpty(staticCells[1]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, itemFinal.StaticCells[1].CellTemplate.RowIndex - 1, itemFinal.StaticCells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                                    levelSheet1 = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheet, itemFinal.StaticCells[1].CellTemplate.RowIndex - 1, itemFinal.StaticCells[1].CellTemplate.ColIndex - 1, false);
                                }
                                // Header slot 2 follows the same rule as the row tax code: empty
                                // passes, and a filled value must pass CheckMaSoThue, otherwise
                                // E_89.
                                if (ValidateBase.CheckMaSoThue(staticCells[2]) == false && !string.IsNullOrEmpty(staticCells[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, itemFinal.StaticCells[2].CellTemplate.RowIndex - 1, itemFinal.StaticCells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_89")), 0);
                                    levelSheet1 = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheet, itemFinal.StaticCells[2].CellTemplate.RowIndex - 1, itemFinal.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                }
                                // Header slot 5, like row slot 5, fails when empty or when it
                                // still equals its template default.
                                if ((staticCells[5] == itemFinal.StaticCells[5].DefaultValue) || string.IsNullOrEmpty(staticCells[5]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, itemFinal.StaticCells[5].CellTemplate.RowIndex - 1, itemFinal.StaticCells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                                    levelSheet1 = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheet, itemFinal.StaticCells[5].CellTemplate.RowIndex - 1, itemFinal.StaticCells[5].CellTemplate.ColIndex - 1, false);
                                }
                            }
                        }
                    }
                    // Same tab coloring as the other sheet: level 2 pink, 1 yellow, otherwise
                    // white.
                    if (levelSheet1 == 2)
                        winFpSpread.TabStrip[14].BackColor = System.Drawing.Color.Pink;
                    else if (levelSheet1 == 1)
                        winFpSpread.TabStrip[14].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[14].BackColor = System.Drawing.Color.White;
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failure in one table leaves later
                // tables unchecked and the tab color unchanged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
