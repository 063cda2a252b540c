/*
 * Runs the cell checks for one sheet of a tax declaration spreadsheet. Each check either marks an
 * offending cell pink with a message or clears the mark from a cell that passes, and the sheet's
 * tab is colored by the worst level found. Entered values come mostly from the sheet's table
 * metadata (HTKKCMCSheetInfo tables and static cells), with a few read straight from the FarPoint
 * cells; marks are written through HTKKFile.SetNodeBackGroundPink and HTKKFile.RemoveValidate. The
 * checks run in a fixed order: the first table's required fields, then a checkbox block below it,
 * then, only when ct1 is not set, the numeric rules of tables 1 to 8, the Muc IV groups and the D
 * column of tables 9 to 11. A single level variable starts from the caller's levelWarning entry,
 * is raised to 2 by any mark, and decides the tab color at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        #region checkPL.3-1-ND-132

        /// <summary>
        /// Both the spread sheet and the matching ToKhaiInfo.SheetInfos entry are taken at the same
        /// index. levelWarning is only read here: the level reached changes the tab color but is
        /// not written back into the dictionary.
        /// </summary>
        private void checkPL3_1_ND132(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The same index addresses winFpSpread.Sheets, winFpSpread.TabStrip and
                // ToKhaiInfo.SheetInfos, so all three must list their sheets in the same order.
                var index = idxPL03_01GDLK_ND132;

                // A missing or hidden sheet is skipped entirely, and its tab color and cell marks
                // stay as they were.
                if (winFpSpread.Sheets[index] == null || !winFpSpread.Sheets[index].Visible)
                    return;

                int level = 0;

                // With no entry for this sheet, TryGetValue leaves level at 0. Otherwise the
                // stored level is the starting point, for example 1 for a yellow tab, and the
                // checks in this method only ever set it to 2.
                levelWarning.TryGetValue(index, out level);

                bool RemoveAdd1 = false;

                SheetView sh = winFpSpread.Sheets[index];

                var sheetInfo = ToKhaiInfo.SheetInfos[index];

                // Row offsets for the fixed blocks under each growable table. MS2 is table 0's row
                // count, and each later value adds the next table's row count minus one. Example:
                // with 3 rows in table 0 and 4 in table 1, MS2 = 3 and MS4 = 3 + 4 - 1 = 6.
                int TableIndex_MS2 = sheetInfo.Tables[0].RowsValues.Count;
                int TableIndex_MS4 = TableIndex_MS2 + sheetInfo.Tables[1].RowsValues.Count - 1;
                int TableIndex_MS6 = TableIndex_MS4 + sheetInfo.Tables[2].RowsValues.Count - 1;
                int TableIndex_MS8 = TableIndex_MS6 + sheetInfo.Tables[3].RowsValues.Count - 1;
                int TableIndex_MS10 = TableIndex_MS8 + sheetInfo.Tables[4].RowsValues.Count - 1;
                int TableIndex_MS12 = TableIndex_MS10 + sheetInfo.Tables[5].RowsValues.Count - 1;
                int TableIndex_MS14 = TableIndex_MS12 + sheetInfo.Tables[6].RowsValues.Count - 1;
                int TableIndex_MS16 = TableIndex_MS14 + sheetInfo.Tables[7].RowsValues.Count - 1;
                int TableIndex_MS18 = TableIndex_MS16 + sheetInfo.Tables[8].RowsValues.Count - 1;
                int TableIndex_MS20 = TableIndex_MS18 + sheetInfo.Tables[9].RowsValues.Count - 1;
                int TableIndex_MS22 = TableIndex_MS20 + sheetInfo.Tables[10].RowsValues.Count - 1;
                int TableIndex_MS24 = TableIndex_MS22 + sheetInfo.Tables[11].RowsValues.Count - 1;

                if (sh.Visible)
                {

                    HTKKCMCSheetInfo awspl05_1 = ToKhaiInfo.SheetInfos[index];

                    int CountTable05_1 = ToKhaiInfo.SheetInfos[index].Tables[0].RowsValues.Count - 1;

                    HTKKCMCTableInfo table = awspl05_1.Tables[0];
                    // The template row start is reduced by one before it is used as a sheet row
                    // index; the same one-off adjustment is applied to every column letter and
                    // CellTemplate index in this method. Data row k of table 0 sits on sheet row
                    // tableRow + k.
                    int tableRow = table.Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo RowInfoMaster = table.RowsInfo;
                    int iRow = 0;
                    // Every column this loop can mark is cleared first and then rechecked, so a
                    // mark left from an earlier pass disappears once its value is corrected.
                    for (; iRow < table.RowsValues.Count; iRow++)
                    {
                        
                        //remove validate default
                        HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                        HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                        HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("I") - 1, false);
                        HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                        HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                        HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                        HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("W") - 1, false);
                        HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("X") - 1, false);
                        HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                        HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                         
                                    HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("AA") - 1, false);
                                    HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("AB") - 1, false);

                                    HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("AC") - 1, false);
                                    HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                                    HTKKFile.RemoveValidate(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("AE") - 1, false);

                        var rows05_1 = table.RowsValues[iRow].RowValue.ToArray();
                        // An empty value at position 0 marks column D with E_29, the message used
                        // for every required-but-empty check in this method, and sets the level to
                        // 2.
                        if (string.IsNullOrEmpty(rows05_1[0]))
                        {
                                HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("D") - 1,
                                    HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                                level = 2;
                         }

                        // Position 2 is required whatever position 1 holds.
                        if (string.IsNullOrEmpty(rows05_1[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("O") - 1,
                                 HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                            level = 2;
                        }

                        // A filled position 1 triggers two further checks: position 14 must then
                        // be filled as well, and when position 1 is exactly the text Việt Nam,
                        // position 2 must pass ValidateBase.CheckMaSoThue.
                        if (string.IsNullOrEmpty(rows05_1[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("I") - 1,
                                 HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                            level = 2;
                        }
                        else
                        {
                            // A missing position 14 is reported on column I, next to position 1,
                            // with E_122, since it has no column of its own in the cleared set.
                            if (string.IsNullOrEmpty(rows05_1[14]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("I") - 1,
                                     HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_122")));
                                level = 2;
                            }

                            // The comparison is exact and case-sensitive, so any other spelling of
                            // the text skips the CheckMaSoThue test.
                            if (rows05_1[1] == "Việt Nam")
                            {
                                // An empty position 2 was already marked on O with E_29 above, so
                                // only a filled value is passed to CheckMaSoThue. O therefore
                                // never receives both E_29 and E_30 in one pass.
                                if (!string.IsNullOrEmpty(rows05_1[2]))
                                {
                                    if (!ValidateBase.CheckMaSoThue(rows05_1[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("O") - 1,
                                             HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_30")));
                                        level = 2;
                                    }
                                }
                            }
                        }
                        // A3.4
                        if (!ConvertHelpers.ConvertToBool(rows05_1[3]) && !ConvertHelpers.ConvertToBool(rows05_1[4]) && !ConvertHelpers.ConvertToBool(rows05_1[5]) && !ConvertHelpers.ConvertToBool(rows05_1[6]) &&
                            !ConvertHelpers.ConvertToBool(rows05_1[7]) && !ConvertHelpers.ConvertToBool(rows05_1[8]) && !ConvertHelpers.ConvertToBool(rows05_1[9]) && !ConvertHelpers.ConvertToBool(rows05_1[10]) &&
                            !ConvertHelpers.ConvertToBool(rows05_1[11]) && !ConvertHelpers.ConvertToBool(rows05_1[12]) && !ConvertHelpers.ConvertToBool(rows05_1[13]))
                        {
                            // Here none of the eleven flags at positions 3 to 13 is true, so all
                            // eleven columns U to AE are marked. A single true flag leaves them in
                            // the cleared state set at the top of the loop.
                            HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("U") - 1,
                                 HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("V") - 1,
                                 HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("W") - 1,
                                 HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("X") - 1,
                                 HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("Y") - 1,
                                 HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("Z") - 1,
                                 HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("AA") - 1,
                                 HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                             HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("AB") - 1,
                                 HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));

                            HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("AC") - 1,
                                 HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("AD") - 1,
                                 HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sh, tableRow + iRow, HTKKFile.ColumnLettersToIndex("AE") - 1,
                                 HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));

                            level = 2;
                           
                            

                        }

                    }
                    // Checkbox block below table 0. Its rows are counted from TableIndex_MS2, so
                    // they move down as table 0 gains rows; with 2 rows in table 0, the checks
                    // read sheet rows 44 to 47. When the N cell on row MS2 + 42 is checked, at
                    // least one of the three N cells on the next rows must be checked.
                    if (ConvertHelpers.ConvertToBool(sh.Cells[TableIndex_MS2 + 42, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                    {
                        if (ConvertHelpers.ConvertToBool(sh.Cells[TableIndex_MS2 + 43, HTKKFile.ColumnLettersToIndex("N") - 1].Value) ||
                            ConvertHelpers.ConvertToBool(sh.Cells[TableIndex_MS2 + 44, HTKKFile.ColumnLettersToIndex("N") - 1].Value) ||
                            ConvertHelpers.ConvertToBool(sh.Cells[TableIndex_MS2 + 45, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                        {
                            // One checked option satisfies the rule, so the marks on all three
                            // options are cleared.
                            HTKKFile.RemoveValidate(sh, TableIndex_MS2 + 43, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                            HTKKFile.RemoveValidate(sh, TableIndex_MS2 + 44, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                            HTKKFile.RemoveValidate(sh, TableIndex_MS2 + 45, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                             
                        }
                        else
                        {
                            //set mandatory
                            HTKKFile.SetNodeBackGroundPink(sh, TableIndex_MS2 + 43, HTKKFile.ColumnLettersToIndex("N") - 1,
                             HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sh, TableIndex_MS2 + 44, HTKKFile.ColumnLettersToIndex("N") - 1,
                             HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sh, TableIndex_MS2 + 45, HTKKFile.ColumnLettersToIndex("N") - 1,
                             HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                            level = 2;

                        }
                    }
                    else
                    {
                        // With the controlling cell unchecked, none of the three options is
                        // required, and any earlier marks on them are removed.
                        HTKKFile.RemoveValidate(sh, TableIndex_MS2 + 43, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        HTKKFile.RemoveValidate(sh, TableIndex_MS2 + 44, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        HTKKFile.RemoveValidate(sh, TableIndex_MS2 + 45, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                    }


                    #region CheckCot6  //check PL3-1 vs ps 3-5 
                    // These lookups match the exact Path text. ct1 gates the whole block below,
                    // while ct2a and ct2c relax the N and AB rules of tables 1 to 8.
                    HTKKCMCCellInfo ct1 = ToKhaiInfo.SheetInfos[index].StaticCells.Find(cell =>
                    {
                        return cell.Path.Equals("PL_GDLK2-01/Muc_II/ct1");
                    });
                    HTKKCMCCellInfo ct2a = ToKhaiInfo.SheetInfos[index].StaticCells.Find(cell =>
                    {
                        return cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2a");
                    });
                    HTKKCMCCellInfo ct2c = ToKhaiInfo.SheetInfos[index].StaticCells.Find(cell =>
                    {
                        return cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2c");
                    });
                    // Everything up to the end of this region runs only when ct1 converts to
                    // false. When ct1 is set, none of these cells are marked or cleared here, so
                    // marks from an earlier pass stay as they were.
                    if (ConvertHelpers.ConvertToBool(ct1.Value) == false)
                    {
                        // These are shared by both table loops below, and each iteration assigns
                        // them before reading them.
                        int startRowDataLocation;
                        string[] Rows_ms;
                        bool isValidateRow;
                        // Tables 1 to 8 go through the same per-row rules. Rows that
                        // HaveToValidateRow rejects get M, Y, N, AB and AG to AJ cleared.
                        for (int iIndex = 1; iIndex < 9; iIndex++)
                        {
                            // Each table is walked by sheet row, starting at its template start
                            // minus one and covering exactly RowsValues.Count rows.
                            startRowDataLocation = awspl05_1.Tables[iIndex].Location.DataLocationTemplateRowStart - 1;

                            while (startRowDataLocation < awspl05_1.Tables[iIndex].Location.DataLocationTemplateRowStart - 1 + awspl05_1.Tables[iIndex].RowsValues.Count)
                            {
                                // The sheet row is mapped back to a RowsValues index by
                                // subtracting the template start and adding one. Example: with a
                                // template start of 20 and 3 rows, sheet rows 19, 20 and 21 read
                                // entries 0, 1 and 2.
                                Rows_ms = awspl05_1.Tables[iIndex].RowsValues[startRowDataLocation - awspl05_1.Tables[iIndex].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                // HaveToValidateRow decides, from the table's RowsInfo and this
                                // row's values, whether the row is checked at all.
                                isValidateRow = GeneralFunctions.HaveToValidateRow(awspl05_1.Tables[iIndex].RowsInfo, Rows_ms);

                                if (!isValidateRow)
                                {
                                    HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                                    HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                                    HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                                    HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                    HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                                    HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("AH") - 1, false);
                                    HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                                    HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("AJ") - 1, false);
                                }
                                else
                                {
                                    // Position 3 may not be negative: a value below zero marks M
                                    // with E_117, and zero or more clears it.
                                    if (ConvertHelpers.ConvertToDouble(Rows_ms[3]) < 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("M") - 1
                                            , HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_117")));
                                        level = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                                    }

                                    // Position 7 works the other way round: any positive value
                                    // marks Y with E_118, so only zero or negative values pass.
                                    if (ConvertHelpers.ConvertToDouble(Rows_ms[7]) > 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("Y") - 1
                                            , HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_118")));
                                        level = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                                    }
                                    // A positive amount at position 1 with position 4 treated as
                                    // empty by ConvertHelpers.IsNullOrEmpty puts N under check,
                                    // unless ct2a or ct2c is set. Every branch either marks or
                                    // clears N, so the cell never keeps a stale mark.
                                    if (ConvertHelpers.ConvertToDouble(Rows_ms[1]) > 0 && ConvertHelpers.IsNullOrEmpty(Rows_ms[4], ""))
                                    {
                                        // ToBoolOrDefault is given false as its default, and
                                        // either ct2a or ct2c being true is enough to clear N
                                        // instead of marking it with E_88.
                                        if (!ConvertHelpers.ToBoolOrDefault(ct2a.Value, false) && !ConvertHelpers.ToBoolOrDefault(ct2c.Value, false))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("N") - 1
                                                , HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_88")));
                                            level = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                                        }
                                        
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                                    }

                                    // Same rule as for N, applied to positions 5 and 8 and
                                    // reported on AB.
                                    if (ConvertHelpers.ConvertToDouble(Rows_ms[5]) > 0 && ConvertHelpers.IsNullOrEmpty(Rows_ms[8], ""))
                                    {
                                        if (!ConvertHelpers.ToBoolOrDefault(ct2a.Value, false) && !ConvertHelpers.ToBoolOrDefault(ct2c.Value, false))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("AB") - 1
                                                , HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_88")));
                                            level = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                    }
                                }
                                // The counter advances in both branches; the while condition is
                                // the loop's only exit.
                                startRowDataLocation++;
                            }

                        }

                        // These three flags are read by position in StaticCells (entries 3, 4 and
                        // 5), not by Path, so they depend on the order of the static cells in the
                        // sheet metadata. The first gates the Muc IV totals, the second the
                        // co/khong groups, and the third the D check of table 9 rows that
                        // HaveToValidateRow rejects.
                        bool ct1p31 = ConvertHelpers.ToBoolOrDefault(awspl05_1.StaticCells[3].Value, false);
                        bool ct2p31 = ConvertHelpers.ToBoolOrDefault(awspl05_1.StaticCells[4].Value, false);
                        bool ct3p31 = ConvertHelpers.ToBoolOrDefault(awspl05_1.StaticCells[5].Value, false);
                        // Muc IV cells are located by Path. Their CellTemplate row and column,
                        // each reduced by one, address the sheet cells that are cleared below.
                        HTKKCMCCellInfo ps31Ct6_406p35 = awspl05_1.StaticCells.Find(cell =>
                        {
                            return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06");
                        });
                        HTKKCMCCellInfo ps35Ct6_501p31 = awspl05_1.StaticCells.Find(cell =>
                        {
                            return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06");
                        });
                        HTKKCMCCellInfo ps31Ct6_407p35 = awspl05_1.StaticCells.Find(cell =>
                        {
                            return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_2/ct06");
                        });
                        HTKKCMCCellInfo ps35Ct6_502p31 = awspl05_1.StaticCells.Find(cell =>
                        {
                            return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06");
                        });                                                                                                              
                        HTKKCMCCellInfo ps31Ct6_408p35 = awspl05_1.StaticCells.Find(cell =>
                        {
                            return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06");
                        });
                        HTKKCMCCellInfo ps35Ct6_503p31 = awspl05_1.StaticCells.Find(cell =>
                        {
                            return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06");
                        });
                        HTKKCMCCellInfo ps31Ct61Co = awspl05_1.StaticCells.Find(cell =>
                        {
                            return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06");
                        });
                        HTKKCMCCellInfo ps31Ct61Mst = awspl05_1.StaticCells.Find(cell =>
                        {
                            return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06");
                        });
                        HTKKCMCCellInfo ps31Ct61CdKt = awspl05_1.StaticCells.Find(cell =>
                        {
                            return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06");
                        });
                        HTKKCMCCellInfo ps35Ct6_504p31Khong = awspl05_1.StaticCells.Find(cell =>
                        {
                            return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06");
                        });
                        // The Dong_2 ct06 cell is cleared before either branch. So when ct1p31 is
                        // set, any mark it ends up with has to come from
                        // CheckTongCot6MucIVP1P3_ND132.
                        HTKKFile.RemoveValidate(sh, ps31Ct6_407p35.CellTemplate.RowIndex - 1, ps31Ct6_407p35.CellTemplate.ColIndex - 1, true);
                        if (ct1p31)
                        {
                            // The totals check receives the current level, and its return value
                            // replaces level, so what it returns feeds the tab color along with
                            // the later checks.
                            level = CheckTongCot6MucIVP1P3_ND132(level, sh, awspl05_1);
                        }
                        else
                        {
                            // With the first flag unset, the Muc IV totals cells are not checked,
                            // so any earlier marks on them are removed.
                            HTKKFile.RemoveValidate(sh, ps35Ct6_501p31.CellTemplate.RowIndex - 1, ps35Ct6_501p31.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sh, ps35Ct6_502p31.CellTemplate.RowIndex - 1, ps35Ct6_502p31.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sh, ps31Ct6_408p35.CellTemplate.RowIndex - 1, ps31Ct6_408p35.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sh, ps35Ct6_503p31.CellTemplate.RowIndex - 1, ps35Ct6_503p31.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sh, ps31Ct61Co.CellTemplate.RowIndex - 1, ps31Ct61Co.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sh, ps31Ct61Mst.CellTemplate.RowIndex - 1, ps31Ct61Mst.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sh, ps31Ct61CdKt.CellTemplate.RowIndex - 1, ps31Ct61CdKt.CellTemplate.ColIndex - 1, true);
                        }
                        // The second flag requires an answer among the co/khong pairs of IV_1,
                        // IV_2 and IV_3. The rule passes when any one of the six boxes is checked,
                        // not one per pair.
                        if (ct2p31)
                        {
                            HTKKCMCCellInfo ps31Ct62Co = awspl05_1.StaticCells.Find(cell =>
                            {
                                return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/co");
                            });
                            HTKKCMCCellInfo ps31Ct62Khong = awspl05_1.StaticCells.Find(cell =>
                            {
                                return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/khong");
                            });
                            HTKKCMCCellInfo ps31Ct63Co = awspl05_1.StaticCells.Find(cell =>
                            {
                                return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/co");
                            });
                            HTKKCMCCellInfo ps31Ct63Khong = awspl05_1.StaticCells.Find(cell =>
                            {
                                return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/khong");
                            });
                            HTKKCMCCellInfo ps31Ct64Co = awspl05_1.StaticCells.Find(cell =>
                            {
                                return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/co");
                            });
                            HTKKCMCCellInfo ps31Ct64Khong = awspl05_1.StaticCells.Find(cell =>
                            {
                                return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/khong");
                            });


                            if (!ConvertHelpers.ToBoolOrDefault(ps31Ct62Co.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ps31Ct62Khong.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ps31Ct63Co.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ps31Ct63Khong.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ps31Ct64Co.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ps31Ct64Khong.Value, false)
                                )
                            {
                                // All six boxes are marked with E_88, so the whole group needing
                                // an answer is highlighted rather than a single box.
                                HTKKFile.SetNodeBackGroundPink(sh, ps31Ct62Co.CellTemplate.RowIndex - 1, ps31Ct62Co.CellTemplate.ColIndex - 1
                                   , HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sh, ps31Ct62Khong.CellTemplate.RowIndex - 1, ps31Ct62Khong.CellTemplate.ColIndex - 1
                                   , HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sh, ps31Ct63Co.CellTemplate.RowIndex - 1, ps31Ct63Co.CellTemplate.ColIndex - 1
                                   , HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sh, ps31Ct63Khong.CellTemplate.RowIndex - 1, ps31Ct63Khong.CellTemplate.ColIndex - 1
                                   , HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sh, ps31Ct64Co.CellTemplate.RowIndex - 1, ps31Ct64Co.CellTemplate.ColIndex - 1
                                   , HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sh, ps31Ct64Khong.CellTemplate.RowIndex - 1, ps31Ct64Khong.CellTemplate.ColIndex - 1
                                   , HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_88")));
                                level = 2;
                            }
                            else
                            {
                                // Any single checked box clears the marks on all six.
                                HTKKFile.RemoveValidate(sh, ps31Ct62Co.CellTemplate.RowIndex - 1, ps31Ct62Co.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sh, ps31Ct62Khong.CellTemplate.RowIndex - 1, ps31Ct62Khong.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sh, ps31Ct63Co.CellTemplate.RowIndex - 1, ps31Ct63Co.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sh, ps31Ct63Khong.CellTemplate.RowIndex - 1, ps31Ct63Khong.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sh, ps31Ct64Co.CellTemplate.RowIndex - 1, ps31Ct64Co.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sh, ps31Ct64Khong.CellTemplate.RowIndex - 1, ps31Ct64Khong.CellTemplate.ColIndex - 1, true);

                            }
                        }
                        //CHECK 9,10,11  ps31 ct3
                        for (int iIndex = 9; iIndex < 12; iIndex++)
                        {
                            startRowDataLocation = awspl05_1.Tables[iIndex].Location.DataLocationTemplateRowStart - 1;

                            // Same row walk and index mapping as in the loop over tables 1 to 8.
                            while (startRowDataLocation < awspl05_1.Tables[iIndex].Location.DataLocationTemplateRowStart - 1 + awspl05_1.Tables[iIndex].RowsValues.Count)
                            {
                                Rows_ms = awspl05_1.Tables[iIndex].RowsValues[startRowDataLocation - awspl05_1.Tables[iIndex].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                isValidateRow = GeneralFunctions.HaveToValidateRow(awspl05_1.Tables[iIndex].RowsInfo, Rows_ms);

                                // A rejected row is still checked when it belongs to table 9 and
                                // the third flag is set. Every other rejected row has D and V
                                // cleared and is skipped.
                                if (isValidateRow == false)
                                {
                                    if (ct3p31 == true && iIndex == 9)
                                    {
                                        //Không validate d
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                                        HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                                        // The counter must advance before continue, or the while
                                        // loop would test the same row forever.
                                        startRowDataLocation++;
                                        continue;
                                    }
                                }

                                //CHECK tiếp d: 9,10,11
                                if (string.IsNullOrEmpty(sh.Cells[startRowDataLocation, HTKKFile.ColumnLettersToIndex("D") - 1].Text)
                                    && !sh.Cells[startRowDataLocation, HTKKFile.ColumnLettersToIndex("D") - 1].Locked)
                                {
                                    // The test above reads D's displayed Text from the sheet
                                    // rather than RowsValues, and skips locked cells, so an empty
                                    // but locked D never gets this E_29 mark.
                                    HTKKFile.SetNodeBackGroundPink(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sh, GeneralFunctions.ArrayCellId("E_29")));
                                    level = 2;
                                }
                                else
                                {
                                    // A filled or locked D is cleared. V is cleared only for
                                    // skipped rows and is not marked in this loop.
                                    HTKKFile.RemoveValidate(sh, startRowDataLocation, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                                }

                                // Advancing here covers rows that were checked; skipped rows
                                // advance before their continue.
                                startRowDataLocation++;
                            }

                        }
                                  
                    }
                    #endregion Check cot 6

                }



                // Tab color follows the final level: 2 gives pink, 1 yellow, and any other value,
                // 0 included, white. Apart from the value returned by
                // CheckTongCot6MucIVP1P3_ND132, the checks only set level to 2, so a starting
                // level of 1 stays yellow when nothing is marked.
                if (level == 2)
                    winFpSpread.TabStrip[index].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[index].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[index].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                // An exception from any check is only logged under this method's name. The tab
                // color step is then skipped, and cells marked before the failure keep their
                // marks.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        #endregion
    }
}
