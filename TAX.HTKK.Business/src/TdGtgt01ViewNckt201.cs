/*
 * Validates and recalculates a two-sheet FarPoint spreadsheet form. Sheet 0 is the main
 * declaration, and sheet 1 holds a list of tables, each with a header row and detail rows.
 * isValidDuLieuTK runs the sheet checks in order, and each check colours its sheet tab pink,
 * yellow or white from a warning level that starts at the value stored in levelWarning for that
 * sheet. On sheet 1 any failed cell raises that level to 2. CellChange_1 and UpdateFormula_1 work
 * on the active sheet: they add up every table's header value into the tongCong cell, and they
 * spread a table's value over its rows by the percentage in column R, writing the result to column
 * U. Row and column indexes from cell templates and from ColumnLettersToIndex are treated as
 * one-based, so each is reduced by one before it indexes the sheet.
 */
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state of its own; every method reads the form layout from HTKKCMCToKhaiInfo and
    /// reads or writes cells on the FpSpread it is given.
    /// </summary>
    public class TdGtgt01ViewNckt201
    {
        #region Validate

        #region Check validate Tong Hop

        /// <summary>
        /// Runs the main-sheet check and then the sheet 1 check, passing each sheet by position, so
        /// sheet 0 must be the main form and sheet 1 the table sheet.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // sheet Tong hop
                checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);

                //pl1-2
                checkPL1_2TD(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                // Returns true whenever nothing escapes the two calls, so the validation result is
                // shown only through cell marks and tab colours. checkPL1_2TD logs its own
                // exceptions, so they do not reach the catch below.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The exception is logged first and then handed on to the caller.
                throw ex;
            }
        }
        /// <summary>
        /// Checks no cells. It only sets the colour of tab 0 from the level stored under key 0.
        /// </summary>
        public void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelWarningTab = 0;

                // When key 0 is absent, TryGetValue leaves 0, so the tab turns white.
                levelWarning.TryGetValue(0, out levelWarningTab);
                if (levelWarningTab == 2) sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelWarningTab == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #endregion

        #region CellChange


        /// <summary>
        /// Handles an edit on the active sheet. An edit to column U on a table's header row
        /// recomputes the grand total and every row share of that table. An edit to column R in a
        /// detail row recomputes that row's share and the table's percentage total.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {


                // iCol is compared with the one-based index from ColumnLettersToIndex, so callers
                // pass one-based columns here.
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    double gia = 0;
                    bool isTable = false;
                    int indexDong = -1;
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                    {
                        HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];

                        // The table is found by matching the edited row to the row of its header
                        // static cell 5, which holds the table's value.
                        if (iRow == table.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            indexDong = i;
                            isTable = true;
                        }
                        // Adds every table's value, not only the edited one. Points are removed as
                        // thousands separators first, so "1.500.000" becomes 1500000.
                        gia += ConvertHelpers.ConvertToDouble(table.Header.StaticCells[5].Value.Replace(".", ""));

                    }

                    if (isTable)
                    {
                        HTKKCMCCellInfo c = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[c.CellTemplate.RowIndex - 1, c.CellTemplate.ColIndex - 1].Value = gia;

                        HTKKCMCTableInfo tableIcrease = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[indexDong];

                        // endRow is exclusive. For a table that is not the last, rows stop before
                        // the row just above the next table's data start: with data starts at 10
                        // and 20, the first table covers rows 10 to 18. The last table covers its
                        // start plus its RowsValues count, so a start of 20 with 3 rows gives 20
                        // to 22.
                        int endRow = (ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1) > indexDong ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[indexDong + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[indexDong].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[indexDong].RowsValues.Count;
                        for (int i = tableIcrease.Location.DataLocationTemplateRowStart; i < endRow; i++)
                        {
                            // Column R holds a percentage. A comma is turned into a point before
                            // conversion.
                            double tile = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double giaCan = ConvertHelpers.ConvertToDouble(tableIcrease.Header.StaticCells[5].Value.Replace(".", ""));
                            // Each row gets value × percentage / 100. For example, 2000000 with 25
                            // in column R gives 500000 in column U.
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = giaCan * (tile / 100);
                        }
                    }
                }
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    // Walks every table, summing its percentages, and acts only on the table that
                    // contains the edited row.
                    for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                    {
                        double tongTile = 0;
                        int indexDong = -1;
                        HTKKCMCTableInfo tableIcrease = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];
                        int endRow = (ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1) > i ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i].RowsValues.Count;
                        for (int j = tableIcrease.Location.DataLocationTemplateRowStart; j < endRow; j++)
                        {
                            double tile = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[j - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double giaCan = ConvertHelpers.ConvertToDouble(tableIcrease.Header.StaticCells[5].Value.Replace(".", ""));
                            // The sum takes in all rows of the table, not only the edited one, so
                            // it is the table's full percentage total.
                            tongTile += tile;
                            if (iRow == j)
                            {
                                indexDong = i;
                                // Only the edited row's column U is recomputed, from the table's
                                // header value and the new percentage.
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = giaCan * (tile / 100);
                            }

                        }
                        // The percentage total goes into column R on the row of header static cell
                        // 4, and only for the table that held the edited row.
                        if (indexDong > -1)
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[indexDong].Header.StaticCells[4].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = tongTile;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed recalculation never interrupts
                // editing.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Recomputes only the grand total in the tongCong cell, with the same sum as the column U
        /// branch of CellChange_1, and leaves the row shares untouched.
        /// </summary>
        public void UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                double gia = 0;
                for (int i = 0; i < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; i++)
                {
                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[i];

                    gia += ConvertHelpers.ConvertToDouble(table.Header.StaticCells[5].Value.Replace(".", ""));
                }
                HTKKCMCCellInfo c = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[c.CellTemplate.RowIndex - 1, c.CellTemplate.ColIndex - 1].Value = gia;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region check PL1-2

        /// <summary>
        /// Validates every table on sheet 1, marking failed cells pink with a message and clearing
        /// marks on cells that pass, then colours tab 1.
        /// </summary>
        public void checkPL1_2TD(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelWarningTab = 0;

                // Starts from the stored level for key 1, or 0 when the key is absent. The level
                // is only ever raised to 2 below and never lowered.
                levelWarning.TryGetValue(1, out levelWarningTab);

                // A hidden sheet returns before the tab colour is set, so its tab keeps whatever
                // colour it had.
                if (!sView.FpSpread.Sheets[1].Visible) return;
                #region Fields
                // Layout always comes from SheetInfos[1], whatever sheet is passed as sView.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];

                List<HTKKCMCTableInfo> tables = sheetInfo.Tables;
                #endregion

                // With no tables, no cell is checked and the tab colour comes from the stored
                // level alone.
                if (tables.Count > 0)
                {
                    //Header
                    HTKKCMCStaticOfTable tableHeaderDefault = tables[0].Header;
                    // Reference array for HaveToValidateHeaderRow. Slots 0, 3, 6 and 7 always hold
                    // table 0's default values. Slots 1, 2, 4 and 5 are filled from the sheet for
                    // each table.
                    string[] arrayHeaderDefault = new string[8];
                    arrayHeaderDefault[0] = tables[0].Header.StaticCells[0].DefaultValue;
                    arrayHeaderDefault[3] = tables[0].Header.StaticCells[3].DefaultValue;
                    arrayHeaderDefault[6] = tables[0].Header.StaticCells[6].DefaultValue;
                    arrayHeaderDefault[7] = tables[0].Header.StaticCells[7].DefaultValue;

                    //Row
                    string[] rowDefault = new string[8];
                    // Reference array for HaveToValidateRow. Slots 0 and 7 keep table 0's
                    // defaults. Slot 6 is overwritten with the sheet value for each row, and slots
                    // 1 to 6 are read from the sheet.
                    rowDefault[0] = tables[0].RowsInfo.Cells[0].DefaultValue;
                    rowDefault[6] = tables[0].RowsInfo.Cells[6].DefaultValue;
                    rowDefault[7] = tables[0].RowsInfo.Cells[7].DefaultValue;

                    HTKKCMCStaticOfTable tableHeader = new HTKKCMCStaticOfTable();
                    HTKKCMCRowInfo rowValue = new HTKKCMCRowInfo();
                    int indexStartRowChiTieu = 0;
                    for (int k = 0; k < tables.Count; k++)
                    {
                        tableHeader = tables[k].Header;
                        rowValue = tables[k].RowsInfo;
                        // Zero-based sheet row of the table's first detail row.
                        indexStartRowChiTieu = tables[k].Location.DataLocationTemplateRowStart - 1;

                        // Header slots 1, 2, 4 and 5 are read from the cells at the template
                        // positions of the matching header static cells.
                        arrayHeaderDefault[1] = ConvertHelpers.ConvertToString(sView.Cells[tableHeader.StaticCells[1].CellTemplate.RowIndex - 1, tableHeader.StaticCells[1].CellTemplate.ColIndex - 1].Value);
                        arrayHeaderDefault[2] = ConvertHelpers.ConvertToString(sView.Cells[tableHeader.StaticCells[2].CellTemplate.RowIndex - 1, tableHeader.StaticCells[2].CellTemplate.ColIndex - 1].Value);
                        arrayHeaderDefault[4] = ConvertHelpers.ConvertToString(sView.Cells[tableHeader.StaticCells[4].CellTemplate.RowIndex - 1, tableHeader.StaticCells[4].CellTemplate.ColIndex - 1].Value);
                        arrayHeaderDefault[5] = ConvertHelpers.ConvertToString(sView.Cells[tableHeader.StaticCells[5].CellTemplate.RowIndex - 1, tableHeader.StaticCells[5].CellTemplate.ColIndex - 1].Value);

                        //kiem tra co phai mac dinh hay ko nhung neu co 1 dong khac mac dinh thi validate tat ca
                        bool isDefaultHeader = GeneralFunctions.HaveToValidateHeaderRow(tableHeaderDefault, arrayHeaderDefault);

                        // Becomes true when at least one visible row differs from its defaults.
                        // Together with the header flag, it decides whether the header and the
                        // percentage total are checked.
                        bool isValidateRowAtLeast = false;
                        // Decimal is used so that the total can be compared exactly with 100.
                        decimal tongTiLe = 0;

                        for (int i = 0; i < tables[k].RowsValues.Count; i++)
                        {
                            rowDefault[1] = ConvertHelpers.ConvertToString(sView.Cells[indexStartRowChiTieu + i, rowValue.Cells[1].CellTemplate.ColIndex - 1].Value);
                            rowDefault[2] = ConvertHelpers.ConvertToString(sView.Cells[indexStartRowChiTieu + i, rowValue.Cells[2].CellTemplate.ColIndex - 1].Value);
                            rowDefault[3] = ConvertHelpers.ConvertToString(sView.Cells[indexStartRowChiTieu + i, rowValue.Cells[3].CellTemplate.ColIndex - 1].Value);
                            rowDefault[4] = ConvertHelpers.ConvertToString(sView.Cells[indexStartRowChiTieu + i, rowValue.Cells[4].CellTemplate.ColIndex - 1].Value);
                            rowDefault[5] = ConvertHelpers.ConvertToString(sView.Cells[indexStartRowChiTieu + i, rowValue.Cells[5].CellTemplate.ColIndex - 1].Value);
                            rowDefault[6] = ConvertHelpers.ConvertToString(sView.Cells[indexStartRowChiTieu + i, rowValue.Cells[6].CellTemplate.ColIndex - 1].Value);
                            // A hidden row never counts as filled in, whatever its values.
                            bool isShow = sView.Cells[indexStartRowChiTieu + i, rowValue.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;
                            if ((GeneralFunctions.HaveToValidateRow(rowValue, rowDefault) && isShow))
                            {
                                isValidateRowAtLeast = true;
                            }
                            else if (isDefaultHeader)
                            {
                                HTKKFile.RemoveValidate(sView, indexStartRowChiTieu + i, rowValue.Cells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, indexStartRowChiTieu + i, rowValue.Cells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, indexStartRowChiTieu + i, rowValue.Cells[3].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, indexStartRowChiTieu + i, rowValue.Cells[4].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidateBackGround(sView, indexStartRowChiTieu + i, rowValue.Cells[5].CellTemplate.ColIndex - 1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, indexStartRowChiTieu + i, rowValue.Cells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, indexStartRowChiTieu + i, rowValue.Cells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, indexStartRowChiTieu + i, rowValue.Cells[3].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, indexStartRowChiTieu + i, rowValue.Cells[4].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidateBackGround(sView, indexStartRowChiTieu + i, rowValue.Cells[5].CellTemplate.ColIndex - 1);
                                // The row is left out of all checks and out of the percentage
                                // total.
                                continue;
                            }

                            #region MST

                            // Tax code is optional, but a value that is present must pass
                            // CheckMaSoThue.
                            if (!string.IsNullOrEmpty(rowDefault[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(rowDefault[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, indexStartRowChiTieu + i, rowValue.Cells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                                    levelWarningTab = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, indexStartRowChiTieu + i, rowValue.Cells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, indexStartRowChiTieu + i, rowValue.Cells[2].CellTemplate.ColIndex - 1, false);
                            }
                            #endregion

                            #region Ky hieu Hoa don

                            // Invoice symbol is required. An empty cell is marked with message
                            // E_21.
                            if (string.IsNullOrEmpty(rowDefault[3]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, indexStartRowChiTieu + i, rowValue.Cells[3].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21")), 0);
                                levelWarningTab = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, indexStartRowChiTieu + i, rowValue.Cells[3].CellTemplate.ColIndex - 1, false);
                            }
                            #endregion

                            #region Ty le phan bo
                            // Percentages are summed as decimals converted from double, so the
                            // total below is checked on the rows that were validated.
                            tongTiLe += Convert.ToDecimal(ConvertHelpers.ConvertToDouble(rowDefault[4]));
                            #endregion



                            #region so dua vao
                            // Any value that converts to 0 is marked with the same message E_21 as
                            // an empty required cell.
                            if (ConvertHelpers.ConvertToDouble(rowDefault[5]) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, indexStartRowChiTieu + i, rowValue.Cells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21")), 0);
                                levelWarningTab = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidateBackGround(sView, indexStartRowChiTieu + i, rowValue.Cells[5].CellTemplate.ColIndex - 1);
                            }
                            #endregion
                        }



                        //Header
                        if (!isValidateRowAtLeast && !isDefaultHeader)
                        {
                            // No visible row was filled in and the header flag is false, so the
                            // table counts as empty. Header cells 1, 2 and 5 are cleared, and the
                            // percentage, name, tax code and value checks are skipped. Percentage
                            // marks on the rows are left as they are.
                            HTKKFile.RemoveValidate(sView, tableHeader.StaticCells[1].CellTemplate.RowIndex - 1, tableHeader.StaticCells[1].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, tableHeader.StaticCells[2].CellTemplate.RowIndex - 1, tableHeader.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, tableHeader.StaticCells[5].CellTemplate.RowIndex - 1, tableHeader.StaticCells[5].CellTemplate.ColIndex - 1, false);
                            continue;
                        }
                        else
                        {
                            // This is an exact decimal comparison. For example, 33.33 +
                            // 33.33 + 33.34 must add to exactly 100, and three rows of 33.33
                            // (99.99) fail. On failure, every row's ratio cell is marked,
                            // including rows that were skipped above.
                            if (tongTiLe != 100)
                            {
                                for (int i = 0; i < tables[k].RowsValues.Count; i++)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, indexStartRowChiTieu + i, rowValue.Cells[4].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")), 0);
                                    levelWarningTab = 2;
                                }
                            }
                            else
                            {
                                // With a total of exactly 100, the percentage marks are cleared on
                                // every row, including skipped ones.
                                for (int i = 0; i < tables[k].RowsValues.Count; i++)
                                {
                                    HTKKFile.RemoveValidate(sView, indexStartRowChiTieu + i, rowValue.Cells[4].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            #region Ten Hoa don
                            // The invoice name in header cell 1 is required.
                            if (string.IsNullOrEmpty(arrayHeaderDefault[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, tableHeader.StaticCells[1].CellTemplate.RowIndex - 1, tableHeader.StaticCells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21")), 0);
                                levelWarningTab = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, tableHeader.StaticCells[1].CellTemplate.RowIndex - 1, tableHeader.StaticCells[1].CellTemplate.ColIndex - 1, false);
                            #endregion

                            #region MST
                            // The header tax code follows the same rule as the row tax code:
                            // optional, but it must be valid when present.
                            if (!string.IsNullOrEmpty(arrayHeaderDefault[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(arrayHeaderDefault[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, tableHeader.StaticCells[2].CellTemplate.RowIndex - 1, tableHeader.StaticCells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                                    levelWarningTab = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, tableHeader.StaticCells[2].CellTemplate.RowIndex - 1, tableHeader.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, tableHeader.StaticCells[2].CellTemplate.RowIndex - 1, tableHeader.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            }
                            #endregion

                            #region Gia tri
                            // The header value must not be 0. This is the same value that
                            // CellChange_1 and UpdateFormula_1 add into tongCong and spread over
                            // the rows.
                            if (ConvertHelpers.ConvertToDouble(arrayHeaderDefault[5]) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, tableHeader.StaticCells[5].CellTemplate.RowIndex - 1, tableHeader.StaticCells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21")), 0);
                                levelWarningTab = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, tableHeader.StaticCells[5].CellTemplate.RowIndex - 1, tableHeader.StaticCells[5].CellTemplate.ColIndex - 1, false);
                            #endregion
                        }
                    }
                }
                // The local level is not written back into levelWarning. A stored 2 keeps the tab
                // pink even when every cell passes.
                if (levelWarningTab == 2) sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (levelWarningTab == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. The tab colour is then not updated for this
                // run.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }



        #endregion
    }
}
