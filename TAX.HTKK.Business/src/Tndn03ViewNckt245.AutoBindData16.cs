/*
 * Configures sheet 16 of a FarPoint grid after its data is bound. Depending on flag cells on the
 * same sheet, read through ConvertHelpers.ConvertToBool, it hides or shows marked rows, locks or
 * unlocks cells, writes or clears cell formulas, and forces some cells to zero. Each fixed row
 * block is found by shifting a base row by the extra rows of the tables above it, using the row
 * counts in ToKhaiInfo.SheetInfos[16]. Section 2.1 runs first and sets columns D through AJ from
 * two flags at rows 40 + sl1 and 42 + sl1. Section 2.2 runs after it and rewrites column N in
 * several of the same rows, so for N the later section decides. Any exception is logged and
 * swallowed, and cells already changed stay changed.
 */
using System;
using System.Reflection;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;


namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {
        //=============
        //NOTE:TAB 16
        public void AutoBindData_16(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // All steps share one try block. An exception part way through, such as an index past
            // the end of Sheets, SheetInfos or Tables, skips everything after it and keeps the
            // cell changes made before it.
            try
            {
                // Sheets[16] on the grid and SheetInfos[16] in the model are used as a pair. If
                // they describe different sheets, every row offset below lands on the wrong rows.
                SheetView sheetView = winFpSpread.Sheets[16];

                // The model must hold at least twelve tables, indices 0 to 11, because all of them
                // are indexed below. A shorter list throws, and the catch block only logs it.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[16];
                // sl1 is the full row count of table 0, not count minus one, so rows after table 0
                // move down by all of its rows. With two rows in table 0, the flag tested at 38 +
                // sl1 is zero-based row 40.
                int sl1 = sheetInfo.Tables[0].RowsValues.Count;
                // Each later offset adds one more table's rows beyond its first (count minus one)
                // to the previous offset, so a table with one row adds nothing. Example: table 0
                // with 2 rows, table 4 with 3 rows and tables 1 to 8 otherwise at 1 row give sl1 =
                // 2 and sl9 = 2 + 2 = 4, so the block at 106 + sl9 starts at row 110.
                int sl2 = sl1 + sheetInfo.Tables[1].RowsValues.Count - 1;
                int sl3 = sl2 + sheetInfo.Tables[2].RowsValues.Count - 1;
                int sl4 = sl3 + sheetInfo.Tables[3].RowsValues.Count - 1;
                int sl5 = sl4 + sheetInfo.Tables[4].RowsValues.Count - 1;
                int sl6 = sl5 + sheetInfo.Tables[5].RowsValues.Count - 1;
                int sl7 = sl6 + sheetInfo.Tables[6].RowsValues.Count - 1;
                int sl8 = sl7 + sheetInfo.Tables[7].RowsValues.Count - 1;
                int sl9 = sl8 + sheetInfo.Tables[8].RowsValues.Count - 1;
                int sl10 = sl9 + sheetInfo.Tables[9].RowsValues.Count - 1;
                int sl11 = sl10 + sheetInfo.Tables[10].RowsValues.Count - 1;
                // sl1 anchors the flag cells and the hideable rows, sl9 the 17-row block from 106,
                // sl10 the block from 136 and sl11 the rows from 160 to 199. All are shifts of
                // zero-based row indexes passed to the Cells indexer.
                int sl12 = sl11 + sheetInfo.Tables[11].RowsValues.Count - 1;
                //2.1
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[38 + sl1, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                {
                    // When the flag at row 38 + sl1 (column from the N_40 cell id) is true, marked
                    // rows are hidden. Only rows from 51 + sl1 up to, but not including,
                    // NonEmptyRowCount are scanned, so marked rows below the last non-empty row
                    // are never reached.
                    for (int iRowCell = 51 + sl1; iRowCell < sheetView.NonEmptyRowCount; iRowCell ++)
                    {
                        // A row is selected only by the exact text "x" in column AR. Any other
                        // text, including a blank cell, leaves that row's visibility as it was in
                        // both branches.
                        if (sheetView.Cells[iRowCell, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                        {
                            // Hiding sets only Visible; values, locks and formulas in the row are
                            // left unchanged.
                            sheetView.Rows[iRowCell].Visible = false;
                        }
                    }
                }
                else
                {
                    // The false branch walks the same range and shows the same marked rows again,
                    // so clearing the flag and rebinding reverses the hiding. Rows without the
                    // marker keep whatever visibility they already had.
                    for (int iRowCell = 51 + sl1; iRowCell < sheetView.NonEmptyRowCount; iRowCell ++)
                    {
                        
                        if (sheetView.Cells[iRowCell, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                        {
                            sheetView.Rows[iRowCell].Visible = true;
                        }
                    }
                }

                // Below, flag A means the cell at row 40 + sl1 and flag B the cell at row 42 +
                // sl1, both in the column from the N_42 cell id. This branch runs if either is
                // true; the else branch further down covers both false and sets the opposite lock
                // and formula layout.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + sl1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheetView.Cells[42 + sl1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                {
                    // Tables 1 through 8 all get the same column settings. Table 0 is not touched,
                    // and tables 9 and 11 get their own steps below.
                    for (int iTable = 1; iTable < 9; iTable++)
                    {
                        // DataLocationTemplateRowStart minus one gives the first zero-based row,
                        // and the loop covers one row per entry in RowsValues. Example: a start of
                        // 60 with 3 values visits rows 59, 60 and 61; a table with no values
                        // visits none.
                        for (int irow = sheetInfo.Tables[iTable].Location.DataLocationTemplateRowStart -1; irow < sheetInfo.Tables[iTable].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[iTable].RowsValues.Count; irow++)
                        {
                            // With a flag set, H and R stay editable while J, N, V and AB are
                            // locked. The computed columns M, Y and AE lose their formulas, so
                            // their contents are no longer derived from the row.
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                            // Clearing M removes the J minus H formula the no-flag branch writes
                            // into this cell, so turning a flag on and rebinding breaks that link.
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            // Y and AE are cleared the same way, removing V minus R and
                            // ABS(M)+ABS(Y) from the no-flag layout.
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = "";
                            

                            // AF through AI are editable in both branches. AJ is the only one of
                            // the five that differs: locked here, unlocked when no flag is set.
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = true;
                        }
                    }

                    bool c = ConvertHelpers.ConvertToBool(sheetView.Cells[100 + sl9, HTKKFile.ColumnLettersToIndex("U") - 1].Value);
                    // Under flag A, the 17 rows from 106 + sl9 to 122 + sl9 get their formulas and
                    // locks, and table 9's D, M, N, R and V are locked. If flag B is also true,
                    // the block at 188 runs later and its table 9 settings replace these for N, R
                    // and V.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + sl1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // iRow is zero-based, but every formula written in this loop uses
                        // one-based row numbers. So a reference built from iRow itself points at
                        // the row directly above iRow.
                        for (int iRow = 106 + sl9; iRow < 123 + sl9; iRow++)
                        {
                            if (iRow == 109 + sl9)
                            {
                                // With sl9 = 0 and iRow = 109 this writes M107-M109, the
                                // difference of zero-based rows 106 and 108. N, R and V get the
                                // same shape, and all four cells are locked so the results cannot
                                // be typed over.
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (iRow - 2).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (iRow - 2).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (iRow - 2).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (iRow - 2).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (iRow == 111 + sl9)
                            {
                                // With sl9 = 0 and iRow = 111 this writes M110-M111: zero-based
                                // row 109, itself the difference computed above, minus row 110. N,
                                // R and V repeat it, so this row depends on the row 109 formulas.
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (iRow - 1).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (iRow - 1).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (iRow - 1).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (iRow - 1).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (iRow >= 114 + sl9 & iRow < 119 + sl9)
                            {
                                // Rows 114 to 118 relative to sl9 leave only V open for input. M,
                                // N and R are locked, and any formula in V is removed before it is
                                // unlocked.
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else if (iRow == 119 + sl9)
                            {
                                // Row 119 relative to sl9 gets a formula only in V. M, N and R are
                                // locked with their contents left as they are.
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                // With sl9 = 0 this gives V112-V113-V114+V115-V117, which uses
                                // zero-based rows 111, 112, 113, 114 and 116. Row 115 (one-based
                                // 116) is not part of the result.
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (iRow - 7).ToString()).Replace("[2]", (iRow - 6).ToString()).Replace("[3]", (iRow - 5).ToString()).Replace("[4]", (iRow - 4).ToString()).Replace("[5]", (iRow - 2).ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (iRow == 120 + sl9)
                            {
                                // Row 120 relative to sl9 subtracts the two rows below row 111
                                // from row 111. With sl9 = 0 the M formula is M112-M113-M114,
                                // meaning zero-based rows 111, 112 and 113; N, R and V follow the
                                // same pattern.
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (iRow - 8).ToString()).Replace("[2]", (iRow - 7).ToString()).Replace("[3]", (iRow - 6).ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (iRow - 8).ToString()).Replace("[2]", (iRow - 7).ToString()).Replace("[3]", (iRow - 6).ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (iRow - 8).ToString()).Replace("[2]", (iRow - 7).ToString()).Replace("[3]", (iRow - 6).ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (iRow - 8).ToString()).Replace("[2]", (iRow - 7).ToString()).Replace("[3]", (iRow - 6).ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (iRow == 121 + sl9)
                            {
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                // Row 121 relative to sl9 sums V of the three rows above it. With
                                // sl9 = 0 the formula is V120+V119+V118, meaning zero-based rows
                                // 119, 118 and 117.
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (iRow - 1).ToString()).Replace("[2]", (iRow - 2).ToString()).Replace("[3]", (iRow - 3).ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (iRow == 122 + sl9)
                            {
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                // Row 122 relative to sl9 is the percentage, to three decimals, of
                                // row 117 over row 121. With sl9 = 0 it reads
                                // IF(V122<>0,ROUND(V118/V122*100,3),0), which returns 0 instead of
                                // dividing when the row-121 total is zero. Example: 25 over 200
                                // gives 12.5.
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", iRow.ToString()).Replace("[2]", (iRow - 4).ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                // In this branch the remaining rows 106, 107, 108, 110, 112 and
                                // 113 relative to sl9 are set like rows 114 to 118. M, N and R are
                                // locked, and V is a plain editable cell.
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                // Removing the V formula before unlocking means any V = M+N+R sum
                                // set earlier by the no-flag layout is dropped here.
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }
                        
                        // Under flag A, each data row of table 9 locks D, M, N, R and V, so none
                        // of these five columns can be edited.
                        for (int irow = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; irow++)
                        {
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // Flag B rebuilds the same 17-row block with the same formulas and locks as
                    // flag A. It differs only in table 9, where D is not set and V is unlocked.
                    // When A and B are both true, this block runs second, so its table 9 settings
                    // are the ones kept.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[42 + sl1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // Each row case here repeats the flag A block and the no-flag block. A
                        // formula changed in one copy must be changed in all three, or the sheet
                        // will depend on which flag is set.
                        for (int iRow = 106 + sl9; iRow < 123 + sl9; iRow++)
                        {
                            if (iRow == 109 + sl9)
                            {
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (iRow - 2).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (iRow - 2).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (iRow - 2).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (iRow - 2).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (iRow == 111 + sl9)
                            {
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (iRow - 1).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (iRow - 1).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (iRow - 1).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (iRow - 1).ToString()).Replace("@@@", iRow.ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (iRow >= 114 + sl9 & iRow < 119 + sl9)
                            {
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else if (iRow == 119 + sl9)
                            {
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (iRow - 7).ToString()).Replace("[2]", (iRow - 6).ToString()).Replace("[3]", (iRow - 5).ToString()).Replace("[4]", (iRow - 4).ToString()).Replace("[5]", (iRow - 2).ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (iRow == 120 + sl9)
                            {
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (iRow - 8).ToString()).Replace("[2]", (iRow - 7).ToString()).Replace("[3]", (iRow - 6).ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (iRow - 8).ToString()).Replace("[2]", (iRow - 7).ToString()).Replace("[3]", (iRow - 6).ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (iRow - 8).ToString()).Replace("[2]", (iRow - 7).ToString()).Replace("[3]", (iRow - 6).ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (iRow - 8).ToString()).Replace("[2]", (iRow - 7).ToString()).Replace("[3]", (iRow - 6).ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (iRow == 121 + sl9)
                            {
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (iRow - 1).ToString()).Replace("[2]", (iRow - 2).ToString()).Replace("[3]", (iRow - 3).ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (iRow == 122 + sl9)
                            {
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", iRow.ToString()).Replace("[2]", (iRow - 4).ToString());
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }
                        
                        // Under flag B, table 9's data rows lock M, N and R and open V for input.
                        // D keeps whatever lock it had, including the lock set by the flag A block
                        // when both flags are true.
                        for (int irow = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; irow++)
                        {
                            
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            // This unlock replaces the lock the flag A block put on V when both
                            // flags are set.
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                    }
                    // Flag A also decides the 34 rows from 166 + sl11 to 199 + sl11 and table 11's
                    // data rows. The test at 315 reads the same cell and negates it.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + sl1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int iRow1 = 166 + sl11; iRow1 < 200 + sl11; iRow1++)
                        {
                            // Ten rows are skipped and keep their current formulas and locks: 166,
                            // 176, 186, 191 and 194 to 199, relative to sl11. Every other row in
                            // the range is reset.
                            if (iRow1 == 166 + sl11 || iRow1 == 176 + sl11 || iRow1 == 186 + sl11 || iRow1 == 191 + sl11 || iRow1 == 194 + sl11 || iRow1 == 195 + sl11 || iRow1 == 196 + sl11 || iRow1 == 197 + sl11 || iRow1 == 198 + sl11 || iRow1 == 199 + sl11)
                            {

                            }
                            else
                            {
                                // Under flag A, the reset rows lock M, N and R and make V a plain
                                // editable cell.
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                // The V formula is cleared before V is unlocked, which removes the
                                // M+N+R sum the other layouts put there.
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }

                        // Under flag A, table 11's data rows lock D, M, N and R; V is not set by
                        // this loop.
                        for (int irow = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; irow++)
                        {
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                    // This branch is inside the flagged branch, so when flag A is false flag B
                    // must be true. The rows are then set the same way the no-flag branch sets
                    // them.
                    if (!ConvertHelpers.ConvertToBool(sheetView.Cells[40 + sl1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int iRow1 = 166 + sl11; iRow1 < 200 + sl11; iRow1++)
                        {
                            // The same ten rows as under flag A are skipped.
                            if (iRow1 == 166 + sl11 || iRow1 == 176 + sl11 || iRow1 == 186 + sl11 || iRow1 == 191 + sl11 || iRow1 == 194 + sl11 || iRow1 == 195 + sl11 || iRow1 == 196 + sl11 || iRow1 == 197 + sl11 || iRow1 == 198 + sl11 || iRow1 == 199 + sl11)
                            {

                            }
                            else if (iRow1 == 179 + sl11 || iRow1 == 182 + sl11 || iRow1 == 187 + sl11 || iRow1 == 188 + sl11)
                            {
                                // Rows 179, 182, 187 and 188 relative to sl11 are exceptions. They
                                // lock M, N and R and keep V as the editable input cell, the same
                                // as under flag A.
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else
                            {
                                // Each other row gets M, R and N as editable inputs with their
                                // formulas removed, and V becomes their sum.
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                                // V refers to one-based row iRow1 + 1, which is its own row. With
                                // sl11 = 0 and iRow1 = 167 the formula is M168+N168+R168.
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (iRow1 + 1).ToString());
                                sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // Under flag B without flag A, table 11's data rows open D, M and N for
                        // input and lock R.
                        for (int irow = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; irow++)
                        {
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;

                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                }
                else
                {
                    // With neither flag set, the cells locked or stripped of formulas by the
                    // flagged branch get the editable, formula-driven layout.
                    for (int iTable = 1; iTable < 9; iTable++)
                    {
                        for (int irow = sheetInfo.Tables[iTable].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[iTable].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[iTable].RowsValues.Count; irow++)
                        {
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                            // M becomes J minus H of the same row. For irow 59 the formula is
                            // J60-H60, because formulas use one-based rows.
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "J" + (irow + 1).ToString() + "-H" + (irow + 1).ToString();
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            // Y is V minus R of the same row, in the same one-based form as M.
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "V" + (irow + 1).ToString() + "-R" + (irow + 1).ToString();
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                            // AE adds the absolute values of M and Y, so it is zero only when both
                            // differences are zero. Example: M = -5 and Y = 3 give AE = 8.
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = "ABS(M" + (irow + 1).ToString() + ")+ABS(Y" + (irow + 1).ToString() + ")";
                            
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            // Unlike the flagged branch, AJ is unlocked here together with AF
                            // through AI.
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                        }
                    }
                    // Rows 109, 111 and 119 to 122 relative to sl9 get the same formulas as in the
                    // flagged branch, and rows 114 to 118 again keep V as plain input. Only the
                    // rows in the final else case differ.
                    for (int iRow = 106 + sl9; iRow < 123 + sl9; iRow++)
                    {
                        if (iRow == 109 + sl9)
                        {
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (iRow - 2).ToString()).Replace("@@@", iRow.ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (iRow - 2).ToString()).Replace("@@@", iRow.ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (iRow - 2).ToString()).Replace("@@@", iRow.ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (iRow - 2).ToString()).Replace("@@@", iRow.ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (iRow == 111 + sl9)
                        {
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (iRow - 1).ToString()).Replace("@@@", iRow.ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (iRow - 1).ToString()).Replace("@@@", iRow.ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (iRow - 1).ToString()).Replace("@@@", iRow.ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (iRow - 1).ToString()).Replace("@@@", iRow.ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (iRow >= 114 + sl9 & iRow < 119 + sl9)
                        {
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        else if (iRow == 119 + sl9)
                        {
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (iRow - 7).ToString()).Replace("[2]", (iRow - 6).ToString()).Replace("[3]", (iRow - 5).ToString()).Replace("[4]", (iRow - 4).ToString()).Replace("[5]", (iRow - 2).ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (iRow == 120 + sl9)
                        {
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (iRow - 8).ToString()).Replace("[2]", (iRow - 7).ToString()).Replace("[3]", (iRow - 6).ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (iRow - 8).ToString()).Replace("[2]", (iRow - 7).ToString()).Replace("[3]", (iRow - 6).ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (iRow - 8).ToString()).Replace("[2]", (iRow - 7).ToString()).Replace("[3]", (iRow - 6).ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (iRow - 8).ToString()).Replace("[2]", (iRow - 7).ToString()).Replace("[3]", (iRow - 6).ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (iRow == 121 + sl9)
                        {
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (iRow - 1).ToString()).Replace("[2]", (iRow - 2).ToString()).Replace("[3]", (iRow - 3).ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (iRow == 122 + sl9)
                        {
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", iRow.ToString()).Replace("[2]", (iRow - 4).ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else
                        {
                            // Rows 106, 107, 108, 110, 112 and 113 relative to sl9 take M, N and R
                            // as editable inputs with no formula. V is locked as their sum, and
                            // the difference rows 109 and 111 then subtract from these rows.
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            // With sl9 = 0 and iRow = 106, V is M107+N107+R107, the sum of its own
                            // row.
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (iRow + 1).ToString());
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // With neither flag set, table 9's data rows open D, M and N for input and
                    // lock R and V.
                    for (int irow = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; irow++)
                    {
                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;

                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        
                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                    }
                    // Rows 166 to 199 relative to sl11 follow the same rules as the flag B case.
                    // Ten rows are skipped; rows 179, 182, 187 and 188 keep V as input; the rest
                    // take M, N and R as inputs and V as their sum.
                    for (int iRow1 = 166 + sl11; iRow1 < 200 + sl11; iRow1++)
                    {
                        if (iRow1 == 166 + sl11 || iRow1 == 176 + sl11 || iRow1 == 186 + sl11 || iRow1 == 191 + sl11 || iRow1 == 194 + sl11 || iRow1 == 195 + sl11 || iRow1 == 196 + sl11 || iRow1 == 197 + sl11 || iRow1 == 198 + sl11 || iRow1 == 199 + sl11)
                        {

                        }
                        else if (iRow1 == 179 + sl11 || iRow1 == 182 + sl11 || iRow1 == 187 + sl11 || iRow1 == 188 + sl11)
                        {
                            sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        else
                        {
                            sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                            sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                            // As above, V sums M, N and R of its own one-based row iRow1 + 1.
                            sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (iRow1 + 1).ToString());
                            sheetView.Cells[iRow1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // Table 11's data rows open D, M and N for input. R and V keep whatever lock
                    // they already had.
                    for (int irow = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; irow++)
                    {
                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;

                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
                //2.2
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[100 + sl9, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                {
                    // Section 2.2 runs after section 2.1 and can override column N in rows 2.1 has
                    // just set. When the flag at row 100 + sl9 (column from the X_102 cell id) is
                    // true, N is set to 0 and locked in rows 106 to 113 relative to sl9.
                    for (int iRow = 106 + sl9; iRow < 114 + sl9; iRow++)
                    {
                        // Rows 109 and 111 relative to sl9 are skipped, so their N cells keep the
                        // difference formulas set in section 2.1.
                        if (iRow == 109+sl9 || iRow==111 + sl9)
                        {

                        }
                        else
                        {
                            // Writing 0 replaces whatever was entered in N for that row. Locking
                            // it afterwards keeps the zero in place.
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    // Every data row of table 9 gets the same zero and lock in N.
                    for (int irow = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; irow++)
                    {
                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // Without the X_102 flag, N is still zeroed and locked if flag A is true or if
                    // the cell at row 42 + sl1, in the column from the N_44 cell id, is true. N is
                    // reopened only when both are false.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + sl1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheetView.Cells[42 + sl1, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        for (int iRow = 106 + sl9; iRow < 114 + sl9; iRow++)
                        {
                            if (iRow == 109 + sl9 || iRow == 111 + sl9)
                            {

                            }
                            else
                            {
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int irow = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; irow++)
                        {
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // Reopening removes any N formula in the fixed rows and unlocks them,
                        // again skipping rows 109 and 111.
                        for (int iRow = 106 + sl9; iRow < 114 + sl9; iRow++)
                        {
                            if (iRow == 109 + sl9 || iRow == 111 + sl9)
                            {

                            }
                            else
                            {
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                        // In table 9's data rows only the lock is removed. The N formula is not
                        // cleared here, unlike the fixed rows and unlike the matching step for
                        // table 10.
                        for (int irow = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; irow++)
                        {
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
                // The flag at row 130 + sl10 (column from the X_132 cell id) alone decides N in
                // rows 136 to 150 relative to sl10 and in table 10's data rows; flags A and B play
                // no part.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[130 + sl10, GeneralFunctions.ArrayCellId("X_132")[0]].Value))
                {
                    for (int iRow = 136 + sl10; iRow < 151 + sl10; iRow++)
                    {
                        // Rows 138, 141 and 147 relative to sl10 are skipped in both branches, so
                        // their N cells are left as they are.
                        if (iRow == 138+sl10 || iRow == 141 + sl10 || iRow == 147 + sl10)
                        {

                        }
                        else
                        {
                            // N is set to 0 and then locked, so the zero cannot be edited until a
                            // rebind with the flag cleared.
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    // Table 10's data rows get the same zero and lock in N.
                    for (int irow = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; irow++)
                    {
                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // With the flag false, N becomes an editable cell with no formula in the same
                    // rows, skipping the same three.
                    for (int iRow = 136 + sl10; iRow < 151 + sl10; iRow++)
                    {
                        if (iRow == 138 + sl10 || iRow == 141 + sl10 || iRow == 147 + sl10)
                        {

                        }
                        else
                        {
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                    // Table 10's data rows also have their N formula removed and N unlocked.
                    for (int irow = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; irow++)
                    {
                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
                // The flag at row 160 + sl11 (column from the X_162 cell id) zeroes and locks N in
                // rows 167 to 193 relative to sl11 and in table 11's data rows. This replaces the
                // N lock section 2.1 set on table 11.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[160 + sl11, GeneralFunctions.ArrayCellId("X_162")[0]].Value))
                {
                    for (int iRow = 167 + sl11; iRow < 194 + sl11; iRow++)
                    {
                        // Rows 176, 179, 182, 186, 187, 188 and 191 relative to sl11 are skipped
                        // and keep their current N state.
                        if (iRow == 176 + sl11 || iRow == 179 + sl11 || iRow == 182 + sl11 || iRow == 186 + sl11 || iRow == 187+sl11 || iRow == 188 + sl11 || iRow == 191 + sl11)
                        {

                        }
                        else
                        {
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    // Table 11's data rows get N set to 0 and locked.
                    for (int irow = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; irow++)
                    {
                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // Without the X_162 flag, flag A alone produces the same zero and lock. Flag B
                    // does not affect this block.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + sl1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int iRow = 167 + sl11; iRow < 194 + sl11; iRow++)
                        {
                            if (iRow == 176 + sl11 || iRow == 179 + sl11 || iRow == 182 + sl11 || iRow == 186 + sl11 || iRow == 187 + sl11 || iRow == 188 + sl11 || iRow == 191 + sl11)
                            {

                            }
                            else
                            {
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int irow = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; irow++)
                        {
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // With neither flag A nor the X_162 flag, N becomes editable with no
                        // formula in the same rows, skipping the same seven.
                        for (int iRow = 167 + sl11; iRow < 194 + sl11; iRow++)
                        {
                            if (iRow == 176 + sl11 || iRow == 179 + sl11 || iRow == 182 + sl11 || iRow == 186 + sl11 || iRow == 187 + sl11 || iRow == 188 + sl11 || iRow == 191 + sl11)
                            {

                            }
                            else
                            {
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheetView.Cells[iRow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                        // Table 11's data rows also have N cleared of formulas and unlocked.
                        for (int irow = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; irow < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; irow++)
                        {
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sheetView.Cells[irow, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and not rethrown. The caller
                // gets no sign of failure, and the sheet may be left only partly configured.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        
    }
}
