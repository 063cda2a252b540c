/*
 * Recalculates dependent cells on sheets 6, 7, 8, 9, 10 and 25 of a FarPoint Spread workbook after
 * an edit, and re-points formulas on the main sheet (sheet 0) at the totals those sheets hold.
 * Sheets 6, 7 and 8 share one pattern. A list of cell addresses is mapped to positions in the
 * first table's header static cells, and the active cell is tested against those positions. On a
 * hit, a sum from SumChiTieuCellTable is written as a plain value into a fixed total cell, and
 * then a main-sheet formula or a per-row formula is rewritten. Sheets 9 and 10 key on the active
 * cell's column or address, and sheet 25 on the passed iRow and iCol, to lock, zero or unlock
 * paired input cells and to set main-sheet formulas. Every method catches any exception and passes
 * it to HTKKFile.Log, so a failure leaves the grid as far as the method got.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
        /// <summary>
        /// Handles an edit on sheet 6 by running three independent blocks in turn, each checking
        /// the active cell against its own address list. One edit can trigger more than one block:
        /// U52 or U53 triggers both the second and the third. The method takes no row or column, so
        /// it reads the position only from sheetView.ActiveCell.
        /// </summary>
        public static void CellChange_6(FarPoint.Win.Spread.FpSpread winFpSpread,
                                        HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // sheetView and thisSheetInfo must describe the same sheet, because the grid is
                // read and written through one while cell positions come from the other's
                // templates.
                SheetView sheetView = winFpSpread.Sheets[6];
                HTKKCMCSheetInfo thisSheetInfo = ToKhaiInfo.SheetInfos[6];

                //U50,U49,U47,Q37
                string[] cellIds_TableInfo_Chitieu1 =
                    {
                        "U50",
                        "U49",
                        "U47",
                        "Q37"
                    };

                // Holds positions in Tables[0].Header.StaticCells, not grid coordinates; it is
                // cleared and reused by each later block.
                List<int> cellLstIndexs_TableInfo_Chitieu1 = new List<int>();
                // Template column and row are 1-based, so a static cell at ColIndex 21, RowIndex
                // 50 yields the string U50. The inner break keeps only the first matching
                // position. An address with no match adds nothing, so later entries shift down and
                // the list can be shorter than the address array.
                for (int i = 0; i < cellIds_TableInfo_Chitieu1.Length; i++)
                    for (int j = 0; j < thisSheetInfo.Tables[0].Header.StaticCells.Count; j++)
                        if (cellIds_TableInfo_Chitieu1[i]
                            == HTKKFile.ColumnIndexToLetters(
                                thisSheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex)
                            + thisSheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex.ToString())
                        {
                            cellLstIndexs_TableInfo_Chitieu1.Add(j);
                            break;
                        }

                bool isInTableRanger = false;
                // Positions found in Tables[0] are used to index the header of every table in
                // turn, and the loop stops after the first table that contains the active cell.
                for (int i = 0; i < thisSheetInfo.Tables.Count; i++)
                {
                    for (int j = 0; j < cellLstIndexs_TableInfo_Chitieu1.Count; j++)
                    {
                        // The grid's ActiveCell indices are zero-based, so 1 is added to compare
                        // them with the 1-based template values.
                        if (
                                    1 + sheetView.ActiveCell.Column.Index
                                        == thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[j]].CellTemplate.ColIndex
                                    && 1 + sheetView.ActiveCell.Row.Index
                                        == thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[j]].CellTemplate.RowIndex
                            )
                        {
                            isInTableRanger = true;//check is in table range
                            break;
                        }
                    }
                    if (isInTableRanger == true)
                    {
                        // Position [0] is the first address that matched, which is U50 when all
                        // four were found; SumChiTieuCellTable computes the total starting from
                        // it.
                        double gsDuocGiam_TableInfo_Chitieu1 =
                            SumChiTieuCellTable(sheetView, thisSheetInfo, cellLstIndexs_TableInfo_Chitieu1[0]
                        );

                        // Zero-based row 3 in column U is U4. Clearing any formula first leaves U4
                        // holding the computed number rather than a formula.
                        sheetView.Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        sheetView.Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Value = gsDuocGiam_TableInfo_Chitieu1;

                        // Main sheet row 60 (zero-based) is O61. It is reset to add U4 on this
                        // sheet and U7 on sheet 7, the cell that CellChange_7 fills.
                        winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                              "'" + winFpSpread.Sheets[6].SheetName + "'!U4+"
                            + "'" + winFpSpread.Sheets[7].SheetName + "'!U7";

                        break;
                    }
                }

                //U52->U56
                string[] cellIds_TableInfo_Chitieu2 =
                    {
                        "U52",
                        "U53",
                        "U54",
                        "U55",
                        "U56",
                    };

                // Reuses the list from the first block; without Clear, the first set's positions
                // would come first and shift every index used below.
                cellLstIndexs_TableInfo_Chitieu1.Clear();
                for (int i = 0; i < cellIds_TableInfo_Chitieu2.Length; i++)
                    for (int j = 0; j < thisSheetInfo.Tables[0].Header.StaticCells.Count; j++)
                        if (cellIds_TableInfo_Chitieu2[i]
                            == HTKKFile.ColumnIndexToLetters(
                                thisSheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex)
                            + thisSheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex.ToString())
                        {
                            cellLstIndexs_TableInfo_Chitieu1.Add(j);
                            break;
                        }

                // Reset so that a hit in the first block does not count as a hit here.
                isInTableRanger = false;
                for (int i = 0; i < thisSheetInfo.Tables.Count; i++)
                {
                    for (int j = 0; j < cellLstIndexs_TableInfo_Chitieu1.Count; j++)
                    {
                        if (
                                    1 + sheetView.ActiveCell.Column.Index
                                        == thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[j]].CellTemplate.ColIndex
                                    && 1 + sheetView.ActiveCell.Row.Index
                                        == thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[j]].CellTemplate.RowIndex
                            )
                        {
                            isInTableRanger = true;//check is in table range
                            break;
                        }
                    }
                    if (isInTableRanger == true)
                    {
                        // Position [4] is U56 only when all five addresses were matched. With
                        // fewer matches this index is out of range, the exception is logged and
                        // the third block does not run.
                        double gsDuocGiam_TableInfo_Chitieu1 =
                            SumChiTieuCellTable(sheetView, thisSheetInfo, cellLstIndexs_TableInfo_Chitieu1[4]
                        );

                        // Zero-based row 8 in column U is U9, the term the main-sheet O62 formula
                        // takes from this sheet.
                        sheetView.Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        sheetView.Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Value = gsDuocGiam_TableInfo_Chitieu1;

                        // The O62 formula on the main sheet is written identically in
                        // CellChange_7, CellChange_8 and CellChange_25. It must
                        // be kept the same in all four places, because whichever runs last wins.
                        winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                              "'" + winFpSpread.Sheets[6].SheetName + "'!U9+"
                            + "'" + winFpSpread.Sheets[7].SheetName + "'!U11+"
                            + "'" + winFpSpread.Sheets[8].SheetName + "'!X4+"
                            + "'" + winFpSpread.Sheets[25].SheetName + "'!K45+"
                            + "'" + winFpSpread.Sheets[25].SheetName + "'!K46";

                        break;
                    }
                }

                //U52->U54 col U
                string[] cellIds_TableInfo_Chitieu3 =
                    {
                        "U52",
                        "U53",
                        "U54"
                    };

                cellLstIndexs_TableInfo_Chitieu1.Clear();
                for (int i = 0; i < cellIds_TableInfo_Chitieu3.Length; i++)
                    for (int j = 0; j < thisSheetInfo.Tables[0].Header.StaticCells.Count; j++)
                        if (cellIds_TableInfo_Chitieu3[i]
                            == HTKKFile.ColumnIndexToLetters(
                                thisSheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex)
                            + thisSheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex.ToString())
                        {
                            cellLstIndexs_TableInfo_Chitieu1.Add(j);
                            break;
                        }

                isInTableRanger = false;
                for (int i = 0; i < thisSheetInfo.Tables.Count; i++)
                {
                    // Stops one short of the end, so only U52 and U53 trigger this block. The last
                    // matched address, U54, is the formula's target, and editing it does nothing
                    // here.
                    for (int j = 0; j < cellLstIndexs_TableInfo_Chitieu1.Count - 1; j++)
                    {
                        if (
                                    1 + sheetView.ActiveCell.Column.Index
                                        == thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[j]].CellTemplate.ColIndex
                                    && 1 + sheetView.ActiveCell.Row.Index
                                        == thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[j]].CellTemplate.RowIndex
                            )
                        {
                            isInTableRanger = true;//check is in table range
                            break;
                        }
                    }
                    if (isInTableRanger == true)
                    {
                        // iRowSum is the 1-based row of the last matched address and iColSum the
                        // 1-based column U, so both are reduced by one for the grid.
                        int iRowSum = thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[cellLstIndexs_TableInfo_Chitieu1.Count - 1]].CellTemplate.RowIndex;
                        int iColSum = HTKKFile.ColumnLettersToIndex("U");
                        // With the three cells at rows 52, 53 and 54, this writes
                        // ROUND(U52*U53/100,0) into U54: the first value times the second as a
                        // percentage, rounded to a whole number.
                        sheetView.Cells[iRowSum - 1, iColSum - 1].Formula =
                            string.Concat(new string[]
                            {
                                "ROUND("
                                ,"U"
                                ,thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[0]].CellTemplate.RowIndex.ToString()
                                ,"*U"
                                ,thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[1]].CellTemplate.RowIndex.ToString()
                                ,"/100,0)"
                            });

                        break;
                    }
                }
            }
            catch (Exception exp) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exp); }

        }

        /// <summary>
        /// Same pattern as CellChange_6, for sheet 7. iRow and iCol are not read here,
        /// because the active cell decides which block runs.
        /// </summary>
        public void CellChange_7(FarPoint.Win.Spread.FpSpread winFpSpread, 
                                        HTKKCMCToKhaiInfo ToKhaiInfo, 
                                        HTKKCMCTTinChungInfo TTinChung, 
                                        HTKKPeriodInfo PeriodInfo,
                                        long iRow,
                                        long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[7];
                HTKKCMCSheetInfo thisSheetInfo = ToKhaiInfo.SheetInfos[7];

                //U60,U58,U59
                string[] cellIds_TableInfo_Chitieu1 =
                    {
                        "U60",
                        "U58",
                        "U59",
                        "U56",
                        "Q43",
                        "U53",
                        "U54",
                        "U53",
                        "U55",
                    };

                // The address list contains U53 twice, so the same position can be added twice. A
                // duplicate only repeats a comparison and does not change position [0].
                List<int> cellLstIndexs_TableInfo_Chitieu1 = new List<int>();
                for (int i = 0; i < cellIds_TableInfo_Chitieu1.Length; i++)
                    for (int j = 0; j < thisSheetInfo.Tables[0].Header.StaticCells.Count; j++)
                        if (cellIds_TableInfo_Chitieu1[i]
                            == HTKKFile.ColumnIndexToLetters(
                                thisSheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex)
                            + thisSheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex.ToString())
                        {
                            cellLstIndexs_TableInfo_Chitieu1.Add(j);
                            break;
                        }

                bool isInTableRanger = false;
                for (int i = 0; i < thisSheetInfo.Tables.Count; i++)
                {
                    for (int j = 0; j < cellLstIndexs_TableInfo_Chitieu1.Count; j++)
                    {
                        if (
                                    1 + sheetView.ActiveCell.Column.Index
                                        == thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[j]].CellTemplate.ColIndex
                                    && 1 + sheetView.ActiveCell.Row.Index
                                        == thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[j]].CellTemplate.RowIndex
                            )
                        {
                            isInTableRanger = true;//check is in table range
                            break;
                        }
                    }
                    if (isInTableRanger == true)
                    {
                        // Sums from the first matched address, U60 when found, and stores the
                        // result as a value in U7 (zero-based row 6), which the main-sheet O61
                        // formula adds to U4 of sheet 6.
                        double gsDuocGiam_TableInfo_Chitieu1 =
                            SumChiTieuCellTable(sheetView, thisSheetInfo, cellLstIndexs_TableInfo_Chitieu1[0]
                        );

                        sheetView.Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        sheetView.Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Value = gsDuocGiam_TableInfo_Chitieu1;

                        //check cell dependences
                        winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                              "'" + winFpSpread.Sheets[6].SheetName + "'!U4+"
                            + "'" + winFpSpread.Sheets[7].SheetName + "'!U7";

                        break;
                    }
                }

                //U62->U65,U56,U53->U55
                string[] cellIds_TableInfo_Chitieu2 =
                    {
                        "U65",
                        "U64",
                        "U63",
                        "U62",
                        "U56",
                        "U53",
                        "U54",
                        "U53",
                        "U55",
                    };

                // Cleared so only this set's positions are searched; U65 is listed first, so
                // position [0] is U65 when it matches.
                cellLstIndexs_TableInfo_Chitieu1.Clear();
                for (int i = 0; i < cellIds_TableInfo_Chitieu2.Length; i++)
                    for (int j = 0; j < thisSheetInfo.Tables[0].Header.StaticCells.Count; j++)
                        if (cellIds_TableInfo_Chitieu2[i]
                            == HTKKFile.ColumnIndexToLetters(
                                thisSheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex)
                            + thisSheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex.ToString())
                        {
                            cellLstIndexs_TableInfo_Chitieu1.Add(j);
                            break;
                        }

                isInTableRanger = false;
                for (int i = 0; i < thisSheetInfo.Tables.Count; i++)
                {
                    for (int j = 0; j < cellLstIndexs_TableInfo_Chitieu1.Count; j++)
                    {
                        if (
                                    1 + sheetView.ActiveCell.Column.Index
                                        == thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[j]].CellTemplate.ColIndex
                                    && 1 + sheetView.ActiveCell.Row.Index
                                        == thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[j]].CellTemplate.RowIndex
                            )
                        {
                            isInTableRanger = true;//check is in table range
                            break;
                        }
                    }
                    if (isInTableRanger == true)
                    {
                        // The total goes into U11 (zero-based row 10), one of the five terms the
                        // main-sheet O62 formula adds.
                        double gsDuocGiam_TableInfo_Chitieu1 =
                            SumChiTieuCellTable(sheetView, thisSheetInfo, cellLstIndexs_TableInfo_Chitieu1[0]
                        );

                        sheetView.Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        sheetView.Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Value = gsDuocGiam_TableInfo_Chitieu1;

                        //check cell dependences
                        winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                              "'" + winFpSpread.Sheets[6].SheetName + "'!U9+"
                            + "'" + winFpSpread.Sheets[7].SheetName + "'!U11+"
                            + "'" + winFpSpread.Sheets[8].SheetName + "'!X4+"
                            + "'" + winFpSpread.Sheets[25].SheetName + "'!K45+"
                            + "'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                        break;
                    }
                }

                // Placeholder {0} is the divisor row, {1} the dividend row and {2} the multiplier
                // row. The IF returns 0 when the divisor cell is 0, so the formula never divides
                // by zero.
                string templateAutoCalculated = "ROUND(IF(U{0} = 0, 0, (U{1} / U{0}) *U{2}), 0)";
                string[] cellIds_TableInfo_Chitieu4 =
                    {
                        "U53",
                        "U54",
                        "U55",
                    };

                // Edits to U53, U54 or U55 trigger this block.
                cellLstIndexs_TableInfo_Chitieu1.Clear();
                for (int i = 0; i < cellIds_TableInfo_Chitieu4.Length; i++)
                    for (int j = 0; j < thisSheetInfo.Tables[0].Header.StaticCells.Count; j++)
                        if (cellIds_TableInfo_Chitieu4[i]
                            == HTKKFile.ColumnIndexToLetters(
                                thisSheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex)
                            + thisSheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex.ToString())
                        {
                            cellLstIndexs_TableInfo_Chitieu1.Add(j);
                            break;
                        }

                isInTableRanger = false;
                for (int i = 0; i < thisSheetInfo.Tables.Count; i++)
                {
                    for (int j = 0; j < cellLstIndexs_TableInfo_Chitieu1.Count; j++)
                    {
                        if (
                                    1 + sheetView.ActiveCell.Column.Index
                                        == thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[j]].CellTemplate.ColIndex
                                    && 1 + sheetView.ActiveCell.Row.Index
                                        == thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[j]].CellTemplate.RowIndex
                            )
                        {
                            isInTableRanger = true;//check is in table range
                            break;
                        }
                    }
                    if (isInTableRanger == true)
                    {
                        // Rows come from the header static cell at position 21, not from the
                        // matched list. With that cell at RowIndex 56, iRow51_1 is 55, iRow51_ is
                        // 54 and iRow51 is 53.
                        int iRow51_1 = thisSheetInfo.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 1;
                        int iRow51_ = thisSheetInfo.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 2;
                        int iRow51 = thisSheetInfo.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 3;
                        int iCol19 = HTKKFile.ColumnLettersToIndex("U");

                        // iRow51_1 serves both as the zero-based grid row and as a 1-based row in
                        // the formula text. So with RowIndex 56, cell U56 receives ROUND(IF(U53 =
                        // 0, 0, (U54 / U53) *U55), 0), built from the three rows directly above
                        // it.
                        winFpSpread.Sheets[7].Cells[iRow51_1, iCol19 - 1].ResetFormula();
                        winFpSpread.Sheets[7].Cells[iRow51_1, iCol19 - 1].Formula =
                            String.Format(templateAutoCalculated,
                                iRow51,
                                iRow51_,
                                iRow51_1
                            );

                        break;
                    }
                }
            }
            catch (Exception exp) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exp); }

        }

        /// <summary>
        /// Handles an edit on sheet 8. Only X43 triggers work: its table sum goes into X4, the
        /// main-sheet O62 formula is restated, and the per-row formulas of sheet 13's first table
        /// are rebuilt. iRow and iCol are not read; the active cell decides.
        /// </summary>
        public void CellChange_8(FarPoint.Win.Spread.FpSpread winFpSpread,
                                        HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo,
                                        long iRow,
                                        long iCol)
        {
            try
            {
                //X43
                string[] cellIds_TableInfo_Chitieu1 =
                    {
                        "X43",
                    };
                List<int> cellLstIndexs_TableInfo_Chitieu1 = new List<int>();
                SheetView sheetView = winFpSpread.Sheets[8];
                HTKKCMCSheetInfo thisSheetInfo = ToKhaiInfo.SheetInfos[8];

                for (int i = 0; i < cellIds_TableInfo_Chitieu1.Length; i++)
                    for (int j = 0; j < thisSheetInfo.Tables[0].Header.StaticCells.Count; j++)
                        if (cellIds_TableInfo_Chitieu1[i]
                            == HTKKFile.ColumnIndexToLetters(
                                thisSheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex)
                            + thisSheetInfo.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex.ToString())
                        {
                            cellLstIndexs_TableInfo_Chitieu1.Add(j);
                            break;
                        }

                bool isInTableRanger = false;
                for (int i = 0; i < thisSheetInfo.Tables.Count; i++)
                {
                    for (int j = 0; j < cellLstIndexs_TableInfo_Chitieu1.Count; j++)
                    {
                        if (
                                    1 + sheetView.ActiveCell.Column.Index
                                        == thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[j]].CellTemplate.ColIndex
                                    && 1 + sheetView.ActiveCell.Row.Index
                                        == thisSheetInfo.Tables[i].Header.StaticCells[cellLstIndexs_TableInfo_Chitieu1[j]].CellTemplate.RowIndex
                            )
                        {
                            isInTableRanger = true;//check is in table range
                            break;
                        }
                    }
                    if (isInTableRanger == true)
                    {
                        double gsDuocGiam_TableInfo_Chitieu1 =
                            SumChiTieuCellTable(sheetView, thisSheetInfo, cellLstIndexs_TableInfo_Chitieu1[0]
                        );

                        // Zero-based row 3 of column X is X4, the term the O62 formula takes from
                        // this sheet.
                        sheetView.Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].ResetFormula();
                        sheetView.Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Value = gsDuocGiam_TableInfo_Chitieu1;

                        winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                              "'" + winFpSpread.Sheets[6].SheetName + "'!U9+"
                            + "'" + winFpSpread.Sheets[7].SheetName + "'!U11+"
                            + "'" + winFpSpread.Sheets[8].SheetName + "'!X4+"
                            + "'" + winFpSpread.Sheets[25].SheetName + "'!K45+"
                            + "'" + winFpSpread.Sheets[25].SheetName + "'!K46";

                        // Sheet 13 is rebuilt only when its sheet info exists; otherwise the
                        // method ends with just the sheet 8 total and the main-sheet formula
                        // updated.
                        if (ToKhaiInfo.SheetInfos[13] != null)
                        {
                            List<HTKKCMCRowValue> dataLocationTemplatesTable_T1 = ToKhaiInfo.SheetInfos[13].Tables[0].RowsValues;
                            // One formula is written per data row, so the count follows
                            // RowsValues.Count; with zero rows nothing is written.
                            for (int k = 0; k < dataLocationTemplatesTable_T1.Count; k++)
                            {
                                // thisRow is 1-based: with DataLocationTemplateRowStart 20, k = 0
                                // gives row 20, which is written at zero-based index 19.
                                int thisRow = ToKhaiInfo.SheetInfos[13].Tables[0].Location.DataLocationTemplateRowStart + k;

                                // For row 20 this gives ROUND($K$29*L20/100,0). The absolute $K$29
                                // keeps every row pointed at the same percentage cell, while L
                                // follows the row.
                                winFpSpread.Sheets[13].Cells[thisRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula =
                                    string.Format("ROUND($K$29*L{0}/100,0)", thisRow);
                            }
                        }

                        break;
                    }
                }
            }
            catch (Exception exp) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exp); }

        }

        /// <summary>
        /// Reads the active cell from winFpSpread.ActiveSheet rather than from Sheets[9], so the
        /// position tested is that of whichever sheet is active when the method is called.
        /// </summary>
        public void CellChange_9(FarPoint.Win.Spread.FpSpread winFpSpread,
                                        HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region check cell here
                if (HTKKFile.ColumnIndexToLetters(1 + winFpSpread.ActiveSheet.ActiveCell.Column.Index) == "Z")
                {
                    HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[9].Tables[0];
                    // Converts the zero-based row to 1-based so it can be compared with the
                    // template row range.
                    long rowIndex = long.Parse(winFpSpread.ActiveSheet.ActiveCell.Row.Index.ToString()) + 1;

                    // The range covers the table's data rows: a start of 15 with 3 rows accepts
                    // rows 15 to 17. With no rows, the upper bound falls below the start and
                    // nothing is changed.
                    if (tableInfo.Location.DataLocationTemplateRowStart <= rowIndex && rowIndex <= tableInfo.Location.DataLocationTemplateRowStart + tableInfo.RowsValues.Count - 1)
                    {
                        // Zero-based rows 36 and 53 are O37 and O54 on the main sheet. O54 adds
                        // sheet 11's R18 to the same Z19 total that O37 shows.
                        winFpSpread.Sheets[0].Cells[36, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!Z19";
                        winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                                    "'" + winFpSpread.Sheets[9].SheetName + "'!Z19+" +
                                    "'" + winFpSpread.Sheets[11].SheetName + "'!R18";
                    }
                }

                // Column AR is checked on any row, with no table range test, and points main-sheet
                // O65 at AR19.
                if (HTKKFile.ColumnIndexToLetters(1 + winFpSpread.ActiveSheet.ActiveCell.Column.Index) == "AR")
                {
                    winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!AR19";
                }
                #endregion
            }
            catch (Exception exp) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exp); }


        }

        /// <summary>
        /// Keeps ctB2 and ctB3 on sheet 25 mutually exclusive: a positive entry in one clears and
        /// locks the other, and a zero or negative entry unlocks it. iRow and iCol are compared
        /// with 1-based template indices, so the caller must pass the edited cell in 1-based terms.
        /// </summary>
        public void CellChange_25(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region check cell here

                // The two cells are located by their Path in the sheet's static cells, and their
                // grid positions then come from each cell's template.
                string pathCT_B2 = "PL_TT03/ctB2";
                string pathCT_B3 = "PL_TT03/ctB3";

                double doubleCT_B2 = 0;
                double doubleCT_B3 = 0;

                HTKKCMCSheetInfo ThisSheetInfo = ToKhaiInfo.SheetInfos[25];
                SheetView ThisSheetView = winFpSpread.Sheets[25];

                // Find returns null when a Path is missing. The property access that follows
                // then throws, and the exception is only logged.
                HTKKCMCCellInfo cellCT_B2 = ThisSheetInfo.StaticCells.Find(cell => cell.Path == pathCT_B2);
                HTKKCMCCellInfo cellCT_B3 = ThisSheetInfo.StaticCells.Find(cell => cell.Path == pathCT_B3);

                // Example: ctB2 holding 500 locks ctB3 and sets it to 0. ctB2 holding 0 or a
                // negative number leaves ctB3 editable but keeps its current value.
                if (iCol == cellCT_B2.CellTemplate.ColIndex
                    && iRow == cellCT_B2.CellTemplate.RowIndex)
                {
                    // Template indices are 1-based, hence the minus one for the grid.
                    doubleCT_B2 = ConvertHelpers.ConvertToDouble(
                        ThisSheetView.Cells[cellCT_B2.CellTemplate.RowIndex - 1, cellCT_B2.CellTemplate.ColIndex - 1].Value);

                    if (doubleCT_B2 > 0)
                    {
                        ThisSheetView.Cells[cellCT_B3.CellTemplate.RowIndex - 1, cellCT_B3.CellTemplate.ColIndex - 1].Locked = true;
                        ThisSheetView.Cells[cellCT_B3.CellTemplate.RowIndex - 1, cellCT_B3.CellTemplate.ColIndex - 1].Value = 0;
                    }
                    else
                    {
                        ThisSheetView.Cells[cellCT_B3.CellTemplate.RowIndex - 1, cellCT_B3.CellTemplate.ColIndex - 1].Locked = false;
                    }

                    // Restated after each ctB2 edit because K45 and K46 on this sheet are terms of
                    // the main-sheet O62 formula.
                    winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                          "'" + winFpSpread.Sheets[6].SheetName + "'!U9+"
                        + "'" + winFpSpread.Sheets[7].SheetName + "'!U11+"
                        + "'" + winFpSpread.Sheets[8].SheetName + "'!X4+"
                        + "'" + winFpSpread.Sheets[25].SheetName + "'!K45+"
                        + "'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                }

                // Mirror of the ctB2 block with the roles of the two cells swapped.
                if (iCol == cellCT_B3.CellTemplate.ColIndex
                    && iRow == cellCT_B3.CellTemplate.RowIndex)
                {
                    doubleCT_B3 = ConvertHelpers.ConvertToDouble(
                        ThisSheetView.Cells[cellCT_B3.CellTemplate.RowIndex - 1, cellCT_B3.CellTemplate.ColIndex - 1].Value);

                    if (doubleCT_B3 > 0)
                    {
                        ThisSheetView.Cells[cellCT_B2.CellTemplate.RowIndex - 1, cellCT_B2.CellTemplate.ColIndex - 1].Locked = true;
                        ThisSheetView.Cells[cellCT_B2.CellTemplate.RowIndex - 1, cellCT_B2.CellTemplate.ColIndex - 1].Value = 0;
                    }
                    else
                    {
                        ThisSheetView.Cells[cellCT_B2.CellTemplate.RowIndex - 1, cellCT_B2.CellTemplate.ColIndex - 1].Locked = false;
                    }

                    winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                          "'" + winFpSpread.Sheets[6].SheetName + "'!U9+"
                        + "'" + winFpSpread.Sheets[7].SheetName + "'!U11+"
                        + "'" + winFpSpread.Sheets[8].SheetName + "'!X4+"
                        + "'" + winFpSpread.Sheets[25].SheetName + "'!K45+"
                        + "'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                }

                #endregion
            }
            catch (Exception exp) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exp); }

        }

        /// <summary>
        /// Applies fixed rules to column E of sheet 10 on every call, whichever cell changed. It
        /// then uses the active cell's address to re-point main-sheet formulas and rebuild a
        /// computed formula. Cells[r, 4] is column E at zero-based row r, so Cells[29, 4] is E30.
        /// </summary>
        public void CellChange_10(FarPoint.Win.Spread.FpSpread winFpSpread,
                                        HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region check cell here
                #region Xử lý dòng 29 và 32
                //29, 32
                double doubleE29 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_29"));
                // A negative E_29 value forces E30 (zero-based row 29) to 0 and locks it; any
                // other value unlocks it.
                if (doubleE29 < 0)
                {
                    winFpSpread.Sheets[10].Cells[29, 4].Value = 0;
                    winFpSpread.Sheets[10].Cells[29, 4].Locked = true;
                }
                else winFpSpread.Sheets[10].Cells[29, 4].Locked = false;

                //31 va 33
                double doubleE31 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_31"));
                // Each branch turns on protection of the active sheet, because the grid blocks
                // editing of locked cells only while the sheet is protected. A positive E_31 locks
                // E32 (zero-based row 31); zero or a negative value unlocks it.
                if (doubleE31 > 0)
                {
                    winFpSpread.ActiveSheet.Protect = true;
                    winFpSpread.Sheets[10].Cells[31, 4].Locked = true;
                }
                else
                    if (doubleE31 <= 0)
                    {
                        winFpSpread.ActiveSheet.Protect = true;
                        winFpSpread.Sheets[10].Cells[31, 4].Locked = false;
                    }

                // A negative E_31 also sets E33 (zero-based row 32) to 0 and locks it; otherwise
                // E33 is unlocked and keeps its value.
                if (doubleE31 < 0)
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

                double doubleE32 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_32"));
                // E34 (zero-based row 33) is cleared and locked only when both conditions hold.
                // For example, E_31 = -5 with E_32 = 10 clears it, while E_31 = -5 with E_32 = 0
                // unlocks it.
                if (doubleE31 < 0 && doubleE32 > 0)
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

                #endregion
                #region Xử lý 45, 46
                // Edits to E21 through E28 re-point the main sheet's O45 and O46.
                string[] arrRowMuaVao = new string[] {
                                                         "E21",
                                                         "E22",
                                                         "E23",
                                                         "E24",
                                                         "E25",
                                                         "E26",
                                                         "E27",
                                                         "E28"
                                                    };
                // Built 1-based from the active sheet's active cell: zero-based column 4, row 20
                // gives E21.
                string ActiveCellName = HTKKFile.ColumnIndexToLetters(1 + winFpSpread.ActiveSheet.ActiveCell.Column.Index)
                    + (1 + winFpSpread.ActiveSheet.ActiveCell.Row.Index).ToString();     

                for (int i = 0; i < arrRowMuaVao.Length; i++)
                {
                    if (ActiveCellName == arrRowMuaVao[i])
                    {
                        // Zero-based rows 45 and 44 are O46 and O45. O46 shows sheet 10's E29, and
                        // O45 becomes O44 minus that value, both within the main sheet.
                        winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                            "'" + winFpSpread.Sheets[10].SheetName + "'!E29";

                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                            "O44-O46";
                        break;
                    }
                }
                #endregion
                #region Xử lý 51, 68
                // E34 times E35 as a percentage, rounded and floored at zero: E34 = 1000 and E35 =
                // 20 give 200, while any negative result gives 0.
                string templateAutoCalculatedBP = "IF(ROUND(E34*E35/100,0)>=0,ROUND(E34*E35/100,0),0)";
                // The returned array is used with [1] as the zero-based row and [0] as the column.
                int[] bpArrayCellId = GeneralFunctions.ArrayCellId("E_36");

                string[] arrRowCheck68 = new string[] {
                                                         "E31", "E33","E34", "E35", "E36",
                                                         "E29",
                                                         "E30",
                                                         "E21",
                                                         "E22",
                                                         "E23",
                                                         "E24",
                                                         "E25",
                                                         "E26",
                                                         "E27",
                                                         "E28"
                                                    };
                // When the active cell is in the list, main-sheet O69 (zero-based row 68) is
                // pointed at sheet 10's E36.
                for (int i = 0; i < arrRowCheck68.Length; i++)
                {
                    if (ActiveCellName == arrRowCheck68[i])
                    {
                        winFpSpread.Sheets[0].Cells[68, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                            "'" + winFpSpread.Sheets[10].SheetName + "'!E36";

                        // The formula is rewritten for every listed cell except E36 itself, so a
                        // value typed into E36 is not replaced by the computed one on that edit.
                        if (ActiveCellName != "E36")
                        {
                            winFpSpread.Sheets[10].Cells[bpArrayCellId[1], bpArrayCellId[0]].ResetFormula();
                            winFpSpread.Sheets[10].Cells[bpArrayCellId[1], bpArrayCellId[0]].Formula = templateAutoCalculatedBP;
                        }
                        break;
                    }
                }

                #endregion
                #region Xử lý 51
                // Only an edit to E32 points main-sheet O52 (zero-based row 51) at sheet 10's E32.
                if (ActiveCellName == "E32")
                {
                    winFpSpread.Sheets[0].Cells[51, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                        "'" + winFpSpread.Sheets[10].SheetName + "'!E32";
                }
                #endregion
                #endregion
            }
            catch (Exception exp) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exp); }

        }
    }
}
