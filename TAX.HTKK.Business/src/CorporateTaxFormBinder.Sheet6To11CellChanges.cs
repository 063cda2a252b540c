/*
 * Keeps sheets 6 to 11 of a spread workbook consistent after an edit by recomputing stored totals,
 * rewriting formulas and pointing summary cells in column O of sheet 0 at the edited sheets. Each
 * handler first checks whether the active cell is one of its trigger cells and writes nothing
 * otherwise. Sheets 6 to 8 turn addresses such as "U50" into positions in the first table header's
 * static cell list, test the active cell against those positions in each table, and on a hit store
 * the result of SumChiTieuCellTable as a plain value in a fixed cell that the sheet 0 formulas
 * read. The sheet 9 and 11 handlers test the active column and data-row range, and sheet 10 locks
 * or zeroes cells by sign. Every handler logs any exception through HTKKFile.Log and returns
 * without rethrowing.
 */
namespace TAX.HTKK.Business
{
    using FarPoint.Win.Spread;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    public partial class CorporateTaxFormBinder
    {
        /// <summary>
        /// Handles an edit on sheet 6 in three independent blocks, each building its own trigger
        /// list and acting only when the active cell is on it. The first two blocks overwrite U4
        /// and U9 with values from SumChiTieuCellTable and repoint sheet 0's O61 and O62 at them;
        /// the third writes a percentage formula. Each block tests the active cell again, so one
        /// edit can run more than one block. Unlike the other handlers it is static.
        /// </summary>
        public static void CellChange_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[6];
                HTKKCMCSheetInfo synevelSheetInfo = ToKhaiInfo.SheetInfos[6];

                string[] allCell;
                List<int> idxStaticCells;
                int i, row_index;
                bool isCellId;
                double sumTableCheckU50;

                // Addresses are matched as column letters plus the 1-based RowIndex, so "U50" is
                // the static cell whose ColIndex maps to U and whose RowIndex is 50. An address
                // not in the header is skipped, so later positions move down and position 0 is the
                // first address found.
                allCell = new string[4] { "U50", "U49", "U47", "Q37" };
                idxStaticCells = new List<int>();
                for (i = 0; i < allCell.Length; i++)
                {
                    // Positions come from Tables[0] only and are reused for every table below, so
                    // each table must have at least as many static cells in the same order, or the
                    // lookup throws and ends in the catch.
                    for (row_index = 0; row_index < synevelSheetInfo.Tables[0].Header.StaticCells.Count; row_index++)
                    {
                        if (allCell[i] == HTKKFile.ColumnIndexToLetters(synevelSheetInfo.Tables[0].Header.StaticCells[row_index].CellTemplate.ColIndex) + synevelSheetInfo.Tables[0].Header.StaticCells[row_index].CellTemplate.RowIndex)
                        {
                            idxStaticCells.Add(row_index);
                            break;
                        }
                    }
                }

                isCellId = false;
                for (i = 0; i < synevelSheetInfo.Tables.Count; i++)
                {
                    for (row_index = 0; row_index < idxStaticCells.Count; row_index++)
                    {
                        // ActiveCell indices are 0-based while CellTemplate indices are 1-based,
                        // hence the + 1; for example the active cell at row index 49, column index
                        // 20 matches U50.
                        if (sheetView.ActiveCell.Column.Index + 1 == synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[row_index]].CellTemplate.ColIndex &&
                            sheetView.ActiveCell.Row.Index + 1 == synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[row_index]].CellTemplate.RowIndex)
                        {
                            isCellId = true;
                            break;
                        }
                    }

                    // isCellId stays true after the inner break, so the first table holding the
                    // active cell is handled and the outer loop stops; a table without a hit moves
                    // on to the next.
                    if (isCellId)
                    {
                        sumTableCheckU50 = SumChiTieuCellTable(sheetView, synevelSheetInfo, idxStaticCells[0]);
                        // Row index 3 is sheet row 4, the U4 read by the sheet 0 formula below;
                        // ResetFormula drops any formula there so the cell holds the plain number
                        // written next.
                        sheetView.Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        sheetView.Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Value = sumTableCheckU50;
                        // O61 on sheet 0 (row index 60) becomes sheet 6's U4 plus sheet 7's U7;
                        // sheet names are quoted so names with spaces still parse. CellChange_7
                        // writes the same formula.
                        winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                        break;
                    }
                }

                // Any of U52 to U56 triggers the second total; position 4 is U56 when all five
                // addresses exist, and its entry is what SumChiTieuCellTable receives, so all five
                // must be present in the header.
                allCell = new string[5] { "U52", "U53", "U54", "U55", "U56" };
                idxStaticCells.Clear();
                for (i = 0; i < allCell.Length; i++)
                {
                    for (row_index = 0; row_index < synevelSheetInfo.Tables[0].Header.StaticCells.Count; row_index++)
                    {
                        if (allCell[i] == HTKKFile.ColumnIndexToLetters(synevelSheetInfo.Tables[0].Header.StaticCells[row_index].CellTemplate.ColIndex) + synevelSheetInfo.Tables[0].Header.StaticCells[row_index].CellTemplate.RowIndex)
                        {
                            idxStaticCells.Add(row_index);
                            break;
                        }
                    }
                }
                isCellId = false;
                for (i = 0; i < synevelSheetInfo.Tables.Count; i++)
                {
                    for (row_index = 0; row_index < idxStaticCells.Count; row_index++)
                    {
                        if (sheetView.ActiveCell.Column.Index + 1 == synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[row_index]].CellTemplate.ColIndex &&
                            sheetView.ActiveCell.Row.Index + 1 == synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[row_index]].CellTemplate.RowIndex)
                        {
                            isCellId = true;
                            break;
                        }
                    }

                    if (isCellId)
                    {
                        double sumTableCheckU52 = SumChiTieuCellTable(sheetView, synevelSheetInfo, idxStaticCells[4]);
                        // The result goes to U9 (row index 8), one of the three terms of the O62
                        // formula set next.
                        sheetView.Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        sheetView.Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Value = sumTableCheckU52;
                        // O62 sums sheet 6 U9, sheet 7 U11 and sheet 8 X4; CellChange_7 and
                        // CellChange_8 write this identical formula, so whichever runs last leaves
                        // the same content.
                        winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                        break;
                    }
                }

                // Only U52 and U53 act as triggers here because the loop below stops at Count - 1;
                // when all three are found, the last address, U54, is the target cell.
                allCell = new string[] { "U52", "U53", "U54" };
                idxStaticCells.Clear();
                for (i = 0; i < allCell.Length; i++)
                {
                    for (row_index = 0; row_index < synevelSheetInfo.Tables[0].Header.StaticCells.Count; row_index++)
                    {
                        if (allCell[i] == HTKKFile.ColumnIndexToLetters(synevelSheetInfo.Tables[0].Header.StaticCells[row_index].CellTemplate.ColIndex) + synevelSheetInfo.Tables[0].Header.StaticCells[row_index].CellTemplate.RowIndex)
                        {
                            idxStaticCells.Add(row_index);
                            break;
                        }
                    }
                }
                isCellId = false;
                for (i = 0; i < synevelSheetInfo.Tables.Count; i++)
                {
                    for (row_index = 0; row_index < idxStaticCells.Count - 1; row_index++)
                    {
                        if (sheetView.ActiveCell.Column.Index + 1 == synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[row_index]].CellTemplate.ColIndex &&
                            sheetView.ActiveCell.Row.Index + 1 == synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[row_index]].CellTemplate.RowIndex)
                        {
                            isCellId = true;
                            break;
                        }
                    }
                    if (isCellId)
                    {
                        // The target is the row of the last position, and the formula multiplies
                        // the rows of the first two positions, divides by 100 and rounds to whole
                        // units. Example: U52 = 5,000,000 and U53 = 20 give U54 =
                        // ROUND(5000000*20/100,0) = 1,000,000.
                        int resultRow = synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[idxStaticCells.Count - 1]].CellTemplate.RowIndex;
                        int columnLetterFrom = HTKKFile.ColumnLettersToIndex("U");
                        // Unlike the totals above, this cell keeps a live formula, so it follows
                        // later changes to the two input cells when the sheet recalculates.
                        winFpSpread.Sheets[6].Cells[resultRow - 1, columnLetterFrom - 1].Formula = "ROUND(U" + synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[0]].CellTemplate.RowIndex + "*U" + synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[1]].CellTemplate.RowIndex + "/100,0)";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing sheet or header position, is logged under this
                // method's name and swallowed, so blocks after the failing one do not run and the
                // caller sees no error.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same scheme as CellChange_6 for sheet 7: two blocks store totals from
        /// SumChiTieuCellTable in U7 and U11 and refresh sheet 0's O61 and O62, and a third writes
        /// a ratio formula.
        /// </summary>
        public void CellChange_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[7];
                HTKKCMCSheetInfo synevelSheetInfo = ToKhaiInfo.SheetInfos[7];

                string[] allCell;
                List<int> idxStaticCells;
                int i, row_index;
                bool isCellId;
                double sumTableCheckU60;

                // Position 0 is U60 when found, and only that entry feeds the total; the other
                // addresses just widen the set of triggers. U53 appears twice, which adds the same
                // position twice and only repeats a comparison.
                allCell = new string[] { "U60", "U58", "U59", "U56", "Q43", "U53", "U54", "U53", "U55" };
                idxStaticCells = new List<int>();
                for (i = 0; i < allCell.Length; i++)
                {
                    for (row_index = 0; row_index < synevelSheetInfo.Tables[0].Header.StaticCells.Count; row_index++)
                    {
                        if (allCell[i] == HTKKFile.ColumnIndexToLetters(synevelSheetInfo.Tables[0].Header.StaticCells[row_index].CellTemplate.ColIndex) + synevelSheetInfo.Tables[0].Header.StaticCells[row_index].CellTemplate.RowIndex)
                        {
                            idxStaticCells.Add(row_index);
                            break;
                        }
                    }
                }
                isCellId = false;
                for (i = 0; i < synevelSheetInfo.Tables.Count; i++)
                {
                    for (row_index = 0; row_index < idxStaticCells.Count; row_index++)
                    {
                        if (sheetView.ActiveCell.Column.Index + 1 == synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[row_index]].CellTemplate.ColIndex &&
                            sheetView.ActiveCell.Row.Index + 1 == synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[row_index]].CellTemplate.RowIndex)
                        {
                            isCellId = true;
                            break;
                        }
                    }
                    if (isCellId)
                    {
                        sumTableCheckU60 = SumChiTieuCellTable(sheetView, synevelSheetInfo, idxStaticCells[0]);
                        // Row index 6 is U7, the sheet 7 term of the O61 formula written below.
                        sheetView.Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        sheetView.Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Value = sumTableCheckU60;
                        winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                        break;
                    }
                }
                // Here position 0 is U65, and the total lands in U11 (row index 10), the sheet 7
                // term of O62.
                allCell = new string[] { "U65", "U64", "U63", "U62", "U56", "U53", "U54", "U53", "U55" };
                idxStaticCells.Clear();
                for (i = 0; i < allCell.Length; i++)
                {
                    for (row_index = 0; row_index < synevelSheetInfo.Tables[0].Header.StaticCells.Count; row_index++)
                    {
                        if (allCell[i] == HTKKFile.ColumnIndexToLetters(synevelSheetInfo.Tables[0].Header.StaticCells[row_index].CellTemplate.ColIndex) + synevelSheetInfo.Tables[0].Header.StaticCells[row_index].CellTemplate.RowIndex)
                        {
                            idxStaticCells.Add(row_index);
                            break;
                        }
                    }
                }

                isCellId = false;
                for (i = 0; i < synevelSheetInfo.Tables.Count; i++)
                {
                    for (row_index = 0; row_index < idxStaticCells.Count; row_index++)
                    {
                        if (sheetView.ActiveCell.Column.Index + 1 == synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[row_index]].CellTemplate.ColIndex &&
                            sheetView.ActiveCell.Row.Index + 1 == synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[row_index]].CellTemplate.RowIndex)
                        {
                            isCellId = true;
                            break;
                        }
                    }
                    if (isCellId)
                    {
                        double sumTableCheckU65 = SumChiTieuCellTable(sheetView, synevelSheetInfo, idxStaticCells[0]);
                        sheetView.Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        sheetView.Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Value = sumTableCheckU65;
                        winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                        break;
                    }
                }
                // Any of U53, U54 or U55 triggers the third block; its target is not looked up by
                // address but fixed as static cell 21 of the matching table.
                allCell = new string[] { "U53", "U54", "U55" };
                idxStaticCells.Clear();
                for (i = 0; i < allCell.Length; i++)
                {
                    for (row_index = 0; row_index < synevelSheetInfo.Tables[0].Header.StaticCells.Count; row_index++)
                    {
                        if (allCell[i] == HTKKFile.ColumnIndexToLetters(synevelSheetInfo.Tables[0].Header.StaticCells[row_index].CellTemplate.ColIndex) + synevelSheetInfo.Tables[0].Header.StaticCells[row_index].CellTemplate.RowIndex)
                        {
                            idxStaticCells.Add(row_index);
                            break;
                        }
                    }
                }
                isCellId = false;
                for (i = 0; i < synevelSheetInfo.Tables.Count; i++)
                {
                    for (row_index = 0; row_index < idxStaticCells.Count; row_index++)
                    {
                        if (sheetView.ActiveCell.Column.Index + 1 == synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[row_index]].CellTemplate.ColIndex &&
                            sheetView.ActiveCell.Row.Index + 1 == synevelSheetInfo.Tables[i].Header.StaticCells[idxStaticCells[row_index]].CellTemplate.RowIndex)
                        {
                            isCellId = true;
                            break;
                        }
                    }
                    if (isCellId)
                    {
                        // With r the RowIndex of static cell 21, the formula is written into sheet
                        // row r and reads the three rows above it. Example: if r is 56, U56
                        // becomes ROUND(IF(U53=0,0,(U54/U53)*U55),0), so U53 = 200, U54 = 50 and
                        // U55 = 1,000 give 250, and a zero U53 gives 0 instead of a division
                        // error.
                        winFpSpread.Sheets[7].Cells[synevelSheetInfo.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        winFpSpread.Sheets[7].Cells[synevelSheetInfo.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = string.Format("ROUND(IF(U{0} = 0, 0, (U{1} / U{0}) *U{2}), 0)", synevelSheetInfo.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 3, synevelSheetInfo.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 2, synevelSheetInfo.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 1);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed here as well, skipping any block still to run.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reacts to an edit of X43 on sheet 8: stores the value from SumChiTieuCellTable in X4,
        /// repoints sheet 0's O62 at it, then rewrites the percentage formulas in column U of every
        /// data row on sheet 13.
        /// </summary>
        public void CellChange_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // With a single address, idxStaticCells holds at most one entry, so position 0 is
                // X43 whenever a match is possible.
                string[] allCell = new string[1] { "X43" };
                List<int> idxStaticCells = new List<int>();
                SheetView activeSheet = winFpSpread.Sheets[8];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[8];

                int i;
                for (i = 0; i < allCell.Length; i++)
                {
                    int j;
                    for (j = 0; j < sheetInfo.Tables[0].Header.StaticCells.Count; j++)
                    {
                        if (allCell[i] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex)
                        {
                            idxStaticCells.Add(j);
                            break;
                        }
                    }
                }
                bool isCellId = false;
                for (i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    for (int j = 0; j < idxStaticCells.Count; j++)
                    {
                        if (activeSheet.ActiveCell.Column.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[idxStaticCells[j]].CellTemplate.ColIndex && activeSheet.ActiveCell.Row.Index + 1 == sheetInfo.Tables[i].Header.StaticCells[idxStaticCells[j]].CellTemplate.RowIndex)
                        {
                            isCellId = true;
                            break;
                        }
                    }
                    // A table without the active cell is skipped with continue; the steps below
                    // run for the first matching table, and the break at the end stops the loop.
                    if (!isCellId)
                    {
                        continue;
                    }
                    double sumTableCheckX43 = SumChiTieuCellTable(activeSheet, sheetInfo, idxStaticCells[0]);
                    // Row index 3 is X4, the sheet 8 term of the O62 formula.
                    activeSheet.Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].ResetFormula();
                    activeSheet.Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Value = sumTableCheckX43;
                    winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                    // When sheet 13 has no info the formulas there are left as they are; with no
                    // data rows the loop writes nothing.
                    if (ToKhaiInfo.SheetInfos[13] != null)
                    {
                        List<HTKKCMCRowValue> rowsValues = ToKhaiInfo.SheetInfos[13].Tables[0].RowsValues;
                        for (int j = 0; j < rowsValues.Count; j++)
                        {
                            // DataLocationTemplateRowStart is a 1-based sheet row, so data row j
                            // sits at 0-based index sheetRow - 1.
                            int sheetRow = ToKhaiInfo.SheetInfos[13].Tables[0].Location.DataLocationTemplateRowStart + j;
                            // The absolute $K$29 keeps every row pointing at the same cell while L
                            // follows the row; e.g. data starting at row 20 gives U20 =
                            // ROUND($K$29*L20/100,0), so K29 = 20 and L20 = 300,000 yield 60,000.
                            winFpSpread.Sheets[13].Cells[sheetRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = string.Format("ROUND($K$29*L{0}/100,0)", sheetRow);
                        }
                    }
                    break;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Works on winFpSpread.ActiveSheet rather than Sheets[9], using sheet 9's table info only
        /// for the row range. Editing column Z inside the data rows points sheet 0's O37 and O54 at
        /// sheet 9's Z19; editing column AR points O65 at sheet 9's AR19.
        /// </summary>
        public void CellChange_9(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) == "Z")
                {
                    HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[9].Tables[0];
                    // Turns the 0-based row index into a 1-based row number so it can be compared
                    // with DataLocationTemplateRowStart.
                    long rowNumber = long.Parse(winFpSpread.ActiveSheet.ActiveCell.Row.Index.ToString()) + 1;
                    // The range spans one row per RowsValues entry: start 15 with 3 rows accepts
                    // rows 15 to 17. With no rows the upper bound falls below the start and
                    // nothing matches.
                    if (tableInfo.Location.DataLocationTemplateRowStart <= rowNumber && rowNumber <= tableInfo.Location.DataLocationTemplateRowStart + tableInfo.RowsValues.Count - 1)
                    {
                        winFpSpread.Sheets[0].Cells[36, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!Z19";
                        // O54 adds sheet 11's R18 to sheet 9's Z19; CellChange_11 writes O54 with
                        // a different formula, so the last of the two handlers to run decides its
                        // content.
                        winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!Z19+'" + winFpSpread.Sheets[11].SheetName + "'!R18";
                    }
                }
                // Column AR has no row-range check, so any edit in that column, outside the data
                // rows too, refreshes O65.
                if (HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) == "AR")
                {
                    winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!AR19";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Applies sign rules to sheet 10 amounts, locking and zeroing dependent cells in column E,
        /// then reacts to the edited cell by refreshing sheet 0's O45, O46, O52 and O69 and
        /// restoring the E36 formula. The lock rules run on every call, whatever cell was edited.
        /// </summary>
        public void CellChange_10(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Cells[29, 4] below is zero-based, i.e. column E of sheet row 30. A negative
                // amount forces that cell to 0 and locks it; otherwise it is unlocked, so the lock
                // follows the sign on each call.
                double valueE29 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_29"));
                if (valueE29 < 0.0)
                {
                    winFpSpread.Sheets[10].Cells[29, 4].Value = 0;
                    winFpSpread.Sheets[10].Cells[29, 4].Locked = true;
                }
                else
                {
                    winFpSpread.Sheets[10].Cells[29, 4].Locked = false;
                }
                // This is converted like the amount above, so any cell content gives a number and
                // the steps after this one still run.
                double valueE31 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_31"));
                // A positive amount locks row index 31 of column E; zero or negative leaves it
                // editable.
                if (valueE31 > 0.0)
                {
                    // Locked only blocks input while the sheet is protected, so each branch turns
                    // on Protect for the active sheet along with the lock change.
                    winFpSpread.ActiveSheet.Protect = true;
                    winFpSpread.Sheets[10].Cells[31, 4].Locked = true;
                }
                else
                {
                    if (valueE31 <= 0.0)
                    {
                        winFpSpread.ActiveSheet.Protect = true;
                        winFpSpread.Sheets[10].Cells[31, 4].Locked = false;
                    }
                }
                // A negative amount also forces row index 32 to 0 and locks it; zero or positive
                // unlocks it.
                if (valueE31 < 0.0)
                {
                    winFpSpread.ActiveSheet.Protect = true;
                    winFpSpread.Sheets[10].Cells[32, 4].Value = 0;
                    winFpSpread.Sheets[10].Cells[32, 4].Locked = true;
                }
                else
                {
                    winFpSpread.ActiveSheet.Protect = true;
                    winFpSpread.Sheets[10].Cells[32, 4].Locked = false;
                }
                // This value is read after the writes above. Row index 33 is zeroed and locked
                // only when the first amount is negative and this one positive; e.g. -100 and 50
                // lock it, while -100 and 0, or 100 and 50, unlock it.
                double valueE32 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_32"));
                if (valueE31 < 0.0 && valueE32 > 0.0)
                {
                    winFpSpread.ActiveSheet.Protect = true;
                    winFpSpread.Sheets[10].Cells[33, 4].Value = 0;
                    winFpSpread.Sheets[10].Cells[33, 4].Locked = true;
                }
                else
                {
                    winFpSpread.ActiveSheet.Protect = true;
                    winFpSpread.Sheets[10].Cells[33, 4].Locked = false;
                }
                // Any edit in E21 to E28 points sheet 0's O46 at sheet 10's E29 and then makes O45
                // the difference O44 - O46.
                string[] triggerCells = new string[8] { "E21", "E22", "E23", "E24", "E25", "E26", "E27", "E28" };
                // Built as letters plus 1-based row, so column index 4 with row index 20 gives
                // "E21", the form the trigger lists use.
                string activeCellAddress = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1);
                for (int i = 0; i < triggerCells.Length; i++)
                {
                    if (activeCellAddress != triggerCells[i])
                    {
                        continue;
                    }
                    winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!E29";
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                    break;
                }
                // The E36 formula rounds E34*E35/100 and clamps a negative result to 0; e.g. E34 =
                // 1,000,000 and E35 = 20 give 200,000, while E34 = -500 gives 0.
                string formulaE36 = "IF(ROUND(E34*E35/100,0)>=0,ROUND(E34*E35/100,0),0)";
                // The result is used with element 1 as the row and element 0 as the column of the
                // cell that receives formulaE36.
                int[] cellIdE36 = GeneralFunctions.ArrayCellId("E_36");
                triggerCells = new string[15]
                {
                    "E31", "E33", "E34", "E35", "E36", "E29", "E30", "E21", "E22", "E23",
                    "E24", "E25", "E26", "E27", "E28"
                };
                for (int i = 0; i < triggerCells.Length; i++)
                {
                    if (activeCellAddress != triggerCells[i])
                    {
                        continue;
                    }
                    winFpSpread.Sheets[0].Cells[68, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!E36";
                    // When E36 itself was edited the entered value is kept; any other trigger in
                    // the list overwrites E36 with the formula again.
                    if (activeCellAddress != "E36")
                    {
                        winFpSpread.Sheets[10].Cells[cellIdE36[1], cellIdE36[0]].ResetFormula();
                        winFpSpread.Sheets[10].Cells[cellIdE36[1], cellIdE36[0]].Formula = formulaE36;
                    }
                    break;
                }
                // E32 is handled apart from the lists above and only repoints sheet 0's O52.
                if (activeCellAddress == "E32")
                {
                    winFpSpread.Sheets[0].Cells[51, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!E32";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Editing column O within sheet 11's data rows points sheet 0's O54 at sheet 11's O18,
        /// replacing the formula CellChange_9 writes there.
        /// </summary>
        public void CellChange_11(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) == "O")
                {
                    HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[11].Tables[0];
                    long rowNumber = long.Parse(winFpSpread.ActiveSheet.ActiveCell.Row.Index.ToString()) + 1;
                    // The data-row range is computed as in CellChange_9: one 1-based row per
                    // RowsValues entry starting at DataLocationTemplateRowStart.
                    if (tableInfo.Location.DataLocationTemplateRowStart <= rowNumber && rowNumber <= tableInfo.Location.DataLocationTemplateRowStart + tableInfo.RowsValues.Count - 1)
                    {
                        winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[11].SheetName + "'!O18";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
