/*
 * Configures the sheet at idxPL03_01GDLK_ND132 in a FarPoint Spread workbook. It hides or shows
 * rows marked "x", locks and unlocks input cells, and writes or clears cell formulas, all driven
 * by check-box values it reads back from the sheet through GeneralFunctions.ArrayCellId and by the
 * year in PeriodInfo.Nam. The sheet holds tables whose row counts vary, so fixed template row
 * numbers are shifted by offsets built from the RowsValues counts of sheetInfo.Tables. Later
 * blocks overwrite the Locked flag that earlier blocks set on the same cells, so the order of the
 * sections decides the final state. Lists of cells are then handed to
 * GeneralFunctions.changFormatCell, and cell types are saved last; any exception is logged and
 * skips every remaining step.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Cell = FarPoint.Win.Spread.Cell;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CellChangeFormulaUpdater
    {
        /// <summary>
        /// Reads the current cell values of the sheet to decide every lock and formula, so it only
        /// gives a meaningful result once the sheet holds its data. Steps run top to bottom and
        /// several of them write the same cells; moving a block changes which setting ends up on a
        /// cell.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // One try block covers the whole method: the first exception stops every following
            // step, including SaveAllCellTypeOfSheet, and is only logged. An out-of-range table
            // index or a failed conversion are examples.
            try
            {
                int sheetIdx = idxPL03_01GDLK_ND132;
                // spread and sheetInfo are picked by the same index and must describe the same
                // sheet: row positions come from sheetInfo while the changes are made on spread.
                SheetView spread = winFpSpread.Sheets[sheetIdx];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIdx];
                // offset0 is the full row count of Tables[0]; each later offset adds the next
                // table's row count minus one, so a table with one row adds nothing. Example:
                // counts 3, 1, 4 give offset0 = 3, offset1 = 3, offset2 = 6. Fixed row numbers
                // below add the offset of the table block that comes before them. At least 12
                // tables are needed or indexing throws.
                var offset0 = 0 + sheetInfo.Tables[0].RowsValues.Count;
                var offset1 = offset0 + sheetInfo.Tables[1].RowsValues.Count - 1;
                var offset2 = offset1 + sheetInfo.Tables[2].RowsValues.Count - 1;
                var offset3 = offset2 + sheetInfo.Tables[3].RowsValues.Count - 1;
                var offset4 = offset3 + sheetInfo.Tables[4].RowsValues.Count - 1;
                var offset5 = offset4 + sheetInfo.Tables[5].RowsValues.Count - 1;
                var offset6 = offset5 + sheetInfo.Tables[6].RowsValues.Count - 1;
                var offset7 = offset6 + sheetInfo.Tables[7].RowsValues.Count - 1;
                var offset8 = offset7 + sheetInfo.Tables[8].RowsValues.Count - 1;
                var offset9 = offset8 + sheetInfo.Tables[9].RowsValues.Count - 1;
                var offset10 = offset9 + sheetInfo.Tables[10].RowsValues.Count - 1;
                var offset11 = offset10 + sheetInfo.Tables[11].RowsValues.Count - 1;
                // The AF index goes into the list exactly as ColumnLettersToIndex returns it, and
                // the list is applied to Tables[0].
                List<int> dateColumnIdxs = new List<int>();
                dateColumnIdxs.Add(HTKKFile.ColumnLettersToIndex("AF"));
                // From 2024 on LockUnLockColsInTable is called with its default arguments; for
                // earlier years the two extra true arguments are passed. A Nam value that
                // Convert.ToInt32 cannot convert throws, and the method ends in the catch.
                if (Convert.ToInt32(PeriodInfo.Nam) >= 2024)
                    GeneralFunctions.LockUnLockColsInTable(spread, sheetInfo.Tables[0], dateColumnIdxs);
                else
                    GeneralFunctions.LockUnLockColsInTable(spread, sheetInfo.Tables[0], dateColumnIdxs, true, true);


                // Mục III
                if (ConvertHelpers.ConvertToBool(spread.Cells[38 + offset0, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                    for (int i = 51 + offset0; i < spread.NonEmptyRowCount; i++)
                    {
                        // Scans from row 51 + offset0 up to NonEmptyRowCount and touches only rows
                        // whose AS cell text is exactly "x"; with the N_40 box at row 38 + offset0
                        // ticked they are hidden. The code subtracts 1 from every
                        // ColumnLettersToIndex result before indexing Cells, and the whole method
                        // follows this pattern.
                        if (spread.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")// Mục II.4.1
                        {
                            // Only Visible changes; the values and locks of hidden cells stay as
                            // they are.
                            spread.Rows[i].Visible = false;
                        }
                    }
                else
                    for (int i = 51 + offset0; i < spread.NonEmptyRowCount; i++)
                    {
                        // Same scan with the box unticked, making the marked rows visible again,
                        // so clearing the box undoes an earlier hide; unmarked rows keep their
                        // visibility either way.
                        if (spread.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")// Mục II.4.1
                        {
                            spread.Rows[i].Visible = true;
                        }
                    }


                HTKKCMCCellInfo pathCt9, pathCt10;
                int rowIdex;
                bool isCheck;
                HTKKCMCCellInfo pathCt6;
                // The first branch runs when either box is ticked: the N_42 column at row 40 +
                // offset0 or the N_42 column at row 42 + offset0. The else branch handles the case
                // where neither is ticked.
                if (ConvertHelpers.ConvertToBool(spread.Cells[40 + offset0, GeneralFunctions.ArrayCellId("N_42")[0]].Value)
                    || ConvertHelpers.ConvertToBool(spread.Cells[42 + offset0, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                {
                    pathCt9 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                    pathCt10 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                    // Mục III - ND74
                    for (int i = 1; i < 9; i++)
                    {
                        // DataLocationTemplateRowStart minus 1 gives the zero-based first data row
                        // of each of Tables 1 to 8. Example: start 61 with 3 rows touches rows 60,
                        // 61 and 62. A table with zero rows is skipped.
                        rowIdex = sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1;
                        // The upper bound is start - 1 + RowsValues.Count, so the loop covers
                        // exactly the table's data rows.
                        for (int j = rowIdex; j < sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[i].RowsValues.Count; j++)
                        {
                            // In this branch the derived columns M, Y and AF lose their formulas.
                            // H, R and AG to AK are opened while J, N, V and AB are locked. The
                            // else branch restores the three formulas, so switching boxes back and
                            // forth needs both branches to run.
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;//Doanh thu tính thuế TNDN phát sinh
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;//Doanh thu tính thuế theo thuế suất
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";//Chênh lệch tăng (=J-H)
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;//Chi phí phát sinh
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;//Chi phí tính thuế TNDN phát sinh
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;//Chi phí tính thuế theo thuế suất
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";//Chênh lệch giảm (=R-V)
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;//Số tiền thuế TNDN phát sinh
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "";//Ghi giảm số tiền điều chỉnh =ABS(M)+ABS(Y)
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;//a
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;//b
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;//c
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;//d
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;//e, g
                        }
                    }
                    #region Mục IV

                    isCheck = ConvertHelpers.ConvertToBool(spread.Cells[100 + offset8, HTKKFile.ColumnLettersToIndex("U") - 1].Value);//Đến Điểm b
                    // Section IV under the row-40 box: rows 106 to 122 (+offset8) get M, N and R
                    // locked.
                    if (ConvertHelpers.ConvertToBool(spread.Cells[40 + offset0,
                        GeneralFunctions.ArrayCellId("N_42")[0]].Value))//Nguồn Xác định theo ND 320
                    {
                        for (int i = 106 + offset8; i < 123 + offset8; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }

                        // This range runs to row 131, past the locking loop above. V loses its
                        // formula and is opened, so V becomes typed input here.
                        for (int i = 106 + offset8; i < 132 + offset8; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }

                        // Under this box every Tables[9] row gets D, M, N, R and V locked.
                        rowIdex = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                        for (int i = rowIdex; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }

                    }
                    // This block runs after the one above, so when both boxes are ticked its
                    // settings win. It reads the N_44 column at row 42 + offset0. It differs from
                    // the block above only in Tables[9], where D and V are opened instead of
                    // locked.
                    if (ConvertHelpers.ConvertToBool(spread.Cells[42 + offset0,
                        GeneralFunctions.ArrayCellId("N_44")[0]].Value))//Nguồn Xác định theo ND 132
                    {
                        for (int i = 106 + offset8; i < 123 + offset8; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }

                        for (int i = 106 + offset8; i < 132 + offset8; i++)
                        {

                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }

                        // Tables[9] rows: D and V open, M, N and R locked.
                        rowIdex = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                        for (int i = rowIdex; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }

                    }

                    // Mục V

                    if (ConvertHelpers.ConvertToBool(spread.Cells[40 + offset0,
                        GeneralFunctions.ArrayCellId("N_42")[0]].Value))//Nguồn Xác định theo ND 320
                    {
                        // Section V under the row-40 box: rows 220 to 233 (+offset10) get M, R and
                        // N locked, except rows 224, 225, 226 and 233.
                        for (int i = 220 + offset10; i < 234 + offset10; i++)
                        {
                            // M, N and R of rows 224, 225, 226 and 233 (+offset10) are not set by
                            // any loop in this method, so they keep the state they had when it was
                            // called.
                            if (!(i == 224 + offset10
                                || i == 225 + offset10
                                || i == 226 + offset10
                                || i == 233 + offset10))
                            {
                                spread.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                spread.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }

                        // Every V cell from row 175 to 233 (+offset10) loses its formula and is
                        // opened under this box, including the rows the other block links to AN.
                        for (int i = 175 + offset10; i < 234 + offset10; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }


                        // Tables[11] rows get D, M, N and R locked; V there is left as it was.
                        rowIdex = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                        for (int i = rowIdex;
                            i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count;
                            i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }

                    }
                    // This test is the exact complement of the one above, so exactly one of the
                    // two section V blocks runs inside this branch.
                    if (!ConvertHelpers.ConvertToBool(spread.Cells[40 + offset0,
                        GeneralFunctions.ArrayCellId("N_42")[0]].Value))//Nguồn Xác định theo ND 320
                    {
                        for (int i = 220 + offset10; i < 234 + offset10; i++)
                        {
                            if (!(i == 224 + offset10
                                || i == 225 + offset10
                                || i == 226 + offset10
                                || i == 233 + offset10))
                            {
                                // Reopens M, N and R on the same rows that the other block locks,
                                // with the same four rows left out.
                                spread.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                spread.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }
                        }

                        for (int i = 175 + offset10; i < 234 + offset10; i++)
                        {
                            // Only these eleven rows get a V formula; the other V cells from 175
                            // to 233 keep what they had.
                            if (i == 175 + offset10
                                || i == 176 + offset10
                                || i == 190 + offset10
                                || i == 191 + offset10
                                || i == 206 + offset10
                                || i == 211 + offset10
                                || i == 219 + offset10
                                || i == 225 + offset10
                                || i == 226 + offset10
                                || i == 227 + offset10
                                || i == 233 + offset10)
                            {
                                // The formula is a bare reference to AN on the same sheet row. i
                                // is zero-based, so i + 1 is the sheet row: with offset10 = 5 and
                                // i = 180 the formula is "AN181". V is locked because its value
                                // comes from AN.
                                spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1);
                                spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }

                        }


                        // Tables[11] gets D, M and N opened and R locked, the reverse of the other
                        // block except for R.
                        rowIdex = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                        for (int i = rowIdex;
                            i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count;
                            i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                    #endregion

                }
                else
                {
                    // With neither box ticked, H and R at the fixed row 59 + offset0 are opened.
                    spread.Cells[59 + offset0, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                    spread.Cells[59 + offset0, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                    pathCt9 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                    pathCt10 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                    // Mục III - ND74
                    for (int i = 1; i < 9; i++)
                    {
                        // Walks the same Tables 1 to 8 rows as the first branch, but opens every
                        // input column and puts formulas back into the derived columns.
                        rowIdex = sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1;
                        for (int j = rowIdex; j < sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[i].RowsValues.Count; j++)
                        {
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                            // Formulas use 1-based sheet rows, hence j + 1. Example: j = 60 writes
                            // M as "J61-H61", Y as "V61-R61" and AF as "ABS(M61)+ABS(Y61)". AF
                            // therefore depends on M and Y of the same row.
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (j + 1).ToString());
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (j + 1).ToString());
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                            
                            // Both terms go through ABS, so AF is never negative, whatever the
                            // signs of M and Y.
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (j + 1).ToString());
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                            spread.Cells[j, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                        }
                    }

                    #region Mục IV

                    // Rows 109 and 111 (+offset8) fall into the empty if body and keep their M, N
                    // and R state. Below they get subtraction formulas in V instead.
                    for (int i = 106 + offset8; i < 114 + offset8; i++)
                    {
                        if (i == (109 + offset8) || i == 111 + offset8)
                        {
                        }
                        else
                        {
                            // These are the rows whose V becomes a sum of M, N and R further down.
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }

                    }

                    // The template row of this static cell is compared after subtracting 1. It
                    // picks the one row in 106 to 113 whose V formula is written but whose Locked
                    // flag is left unchanged.
                    string pathDong5 = "PL_GDLK2-01/Muc_IV/IV_1/Dong_5/ct06";
                    var cellDong5 = sheetInfo.StaticCells.FirstOrDefault(item => item.Path.Equals(pathDong5));
                    for (int i = 106 + offset8; i < 114 + offset8; i++)
                    {
                        // The placeholders are filled with the zero-based i, not i + 1, so the
                        // formula names sheet rows i - 2 and i. Example: offset8 = 0 and i = 109
                        // writes "V107-V109".
                        if (i == (109 + offset8))
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                            // For the Dong_5 row the continue skips the lock, leaving V's Locked
                            // flag as it was; every other row in the range gets V locked.
                            if (i == cellDong5.CellTemplate.RowIndex - 1)
                                continue;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (i == 111 + offset8)
                        {
                            // Same placeholder rule with a one-row gap: offset8 = 0 and i = 111
                            // writes "V110-V111".
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                            if (i == cellDong5.CellTemplate.RowIndex - 1)
                                continue;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else
                        {
                            // Here the row is i + 1, so each row sums its own M, N and R: i = 106
                            // writes "M107+N107+R107".
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
                            if (i == cellDong5.CellTemplate.RowIndex - 1)
                                continue;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    for (int i = 121 + offset8; i < 133 + offset8; i++)
                    {
                        // Only rows 121 to 125 and 131 (+offset8) pass this filter. Each gets V
                        // linked to AN on its own sheet row (i + 1) and locked.
                        if (!(i == 121 + offset8
                                   || i == 122 + offset8
                                   || i == 123 + offset8
                                   || i == 124 + offset8
                                   || i == 125 + offset8
                                   || i == 131 + offset8
                                   ))
                            continue;

                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1);
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                    }

                    // Tables[9] rows: D, M and N open for entry, R and V locked.
                    rowIdex = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                    for (int i = rowIdex; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                    {
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                    }

                    // Same rows and exclusions as the section V loops of the first branch, here
                    // with M, N and R opened.
                    for (int i = 220 + offset10; i < 234 + offset10; i++)
                    {
                        if (i == 224 + offset10
                            || i == 225 + offset10
                            || i == 226 + offset10
                            || i == 233 + offset10)
                            continue;
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                    }

                    // Same eleven AN-linked V rows as in the first branch when the row-40 box is
                    // unticked.
                    for (int i = 175 + offset10; i < 234 + offset10; i++)
                    {
                        if (i == 175 + offset10
                            || i == 176 + offset10
                            || i == 190 + offset10
                            || i == 191 + offset10
                            || i == 206 + offset10
                            || i == 211 + offset10
                            || i == 219 + offset10
                            || i == 225 + offset10
                            || i == 226 + offset10
                            || i == 227 + offset10
                            || i == 233 + offset10)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1);
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    // Tables[11]: D, M and N open, R locked.
                    rowIdex = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                    for (int i = rowIdex; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                    {
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                    }

                    #endregion

                }


                #region mục IV
                //Mục 6.2
                //kiểm dtxn chưa kê khai bổ sung từ n-1 chuyển sang
                if (ConvertHelpers.ConvertToBool(spread.Cells[100 + offset8, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                {
                    // This section runs after both branches above and overrides the N column's
                    // Locked flag. With the X_102 box at row 100 + offset8 ticked, N is locked in
                    // rows 106 to 113 except 109 and 111, in rows 126 to 131 and in every
                    // Tables[9] row.
                    for (int i = 106 + offset8; i < 114 + offset8; i++)
                    {
                        // Rows 109 and 111 (+offset8) are skipped by every N loop in this section.
                        if (i == 109 + offset8 || i == 111 + offset8)
                            continue;
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                    }

                    for (int i = 126 + offset8; i < 132 + offset8; i++)
                    {
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    rowIdex = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                    for (int i = rowIdex; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                    {
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // X_102 unticked but a source box ticked: N is locked in rows 106 to 113
                    // (except 109 and 111) and in Tables[9]. Rows 126 to 131 keep whatever N state
                    // earlier steps left.
                    if (ConvertHelpers.ConvertToBool(spread.Cells[40 + offset0, GeneralFunctions.ArrayCellId("N_42")[0]].Value)
                        || ConvertHelpers.ConvertToBool(spread.Cells[42 + offset0, GeneralFunctions.ArrayCellId("N_42")[0]].Value))//Nếu = true[320/132]
                    {
                        for (int i = 106 + offset8; i < 114 + offset8; i++)
                        {
                            if (i == 109 + offset8 || i == 111 + offset8)
                                continue;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        rowIdex = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                        for (int i = rowIdex; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else//[320/132]=false
                    {
                        // Nothing ticked: N is opened in all three groups, the same groups the
                        // X_102 case locks.
                        for (int i = 106 + offset8; i < 114 + offset8; i++)
                        {
                            if (i == 109 + offset8 || i == 111 + offset8)
                                continue;
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                        }

                        for (int i = 126 + offset8; i < 132 + offset8; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        rowIdex = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                        for (int i = rowIdex; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }

                //Mục 6.3

                if (ConvertHelpers.ConvertToBool(spread.Cells[139 + offset9, GeneralFunctions.ArrayCellId("X_141")[0]].Value))
                {
                    // The X_141 box at row 139 + offset9 locks N when ticked and opens it
                    // otherwise. This covers rows 145 to 159 (+offset9) except 147, 150 and 156,
                    // plus every Tables[10] row.
                    for (int i = 145 + offset9; i < 160 + offset9; i++)
                    {
                        if (i == 147 + offset9 || i == 150 + offset9 || i == 156 + offset9)
                            continue;
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    rowIdex = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1;
                    for (int i = rowIdex; i < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; i++)
                    {
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }


                }
                else
                {
                    // Mirror of the loop above with Locked = false and the same three rows
                    // skipped.
                    for (int i = 145 + offset9; i < 160 + offset9; i++)
                    {
                        if (i == 147 + offset9 || i == 150 + offset9 || i == 156 + offset9)
                            continue;
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }

                    rowIdex = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1;
                    for (int i = rowIdex; i < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; i++)
                    {
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }

                //Mục 6.4
                if (ConvertHelpers.ConvertToBool(spread.Cells[169 + offset10,
                    GeneralFunctions.ArrayCellId("X_171")[0]].Value))//chọn quyết toán năm
                {
                    // With the X_171 box at row 169 + offset10 ticked, N is locked in rows 220 to
                    // 223 and 228 to 232 (+offset10) and in Tables[11]. Rows 224 to 227 and 233
                    // are not touched by this section.
                    for (int i = 220 + offset10; i < 224 + offset10; i++)
                    {
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                    for (int i = 228 + offset10; i < 233 + offset10; i++)
                    {
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    rowIdex = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                    for (int i = rowIdex; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                    {
                        spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else//chọn quyết toán tạm nghỉ
                {
                    // X_171 unticked: the N_42 box at row 40 + offset0 decides instead. It locks
                    // the same rows when ticked and opens them otherwise.
                    if (ConvertHelpers.ConvertToBool(spread.Cells[40 + offset0, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int i = 220 + offset10; i < 224 + offset10; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int i = 228 + offset10; i < 233 + offset10; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        rowIdex = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                        for (int i = rowIdex; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        for (int i = 220 + offset10; i < 224 + offset10; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        for (int i = 228 + offset10; i < 233 + offset10; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        rowIdex = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                        for (int i = rowIdex; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {
                            spread.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }

                #endregion

                #region Quy định biểu thức toán

                // Each expression below is a list of tokens of the form column letters, underscore
                // and row, joined by "###". The trailing "###" is cut off before the list goes to
                // changFormatCell.
                string strExpression = "", strFormat = "";
                string[] nameExpression;

                #region cbi sdung sau

                // The same eleven column prefixes are used for Tables 1 to 8 and for the section
                // III static rows further down.
                nameExpression = new string[11] { "H_", "J_", "M_", "R_", "V_", "Y_", "AF_", "AG_", "AH_", "AI_", "AJ_" };
                for (int i = 1; i < 9; i++)
                {
                    var ct = sheetInfo.Tables[i];
                    // startRow is used without the -1 applied for Cells, so the tokens carry the
                    // same row numbering as DataLocationTemplateRowStart.
                    int startRow = ct.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < ct.RowsValues.Count; j++)
                    {
                        for (int col = 0; col < nameExpression.Length; col++)
                        {
                            // Each pass appends one token and a separator. Example: start 61 with
                            // 2 rows gives H_61###J_61###…###AJ_61###H_62###…###AJ_62###, which is
                            // 11 tokens per row before trimming.
                            strExpression = strExpression + nameExpression[col] + (startRow + j) + "###";
                        }
                    }
                }
                // If Tables 1 to 8 hold no rows at all, strExpression is empty and Substring with
                // length -3 throws, ending the method before the save.
                strExpression = strExpression.Substring(0, strExpression.Length - 3);
                // strFormat is read once from PeriodInfo.DonViTinhMa and reused for every
                // changFormatCell call in this region.
                strFormat = PeriodInfo.DonViTinhMa;
                GeneralFunctions.changFormatCell(spread, strExpression, strFormat);

                #endregion

                // Reset before the static rows of section III; the next assignments then replace
                // it with the first H token.
                strExpression = "";
                nameExpression = new string[11] { "H_", "J_", "M_", "R_", "V_", "Y_", "AF_", "AG_", "AH_", "AI_", "AJ_" };
                // H takes the row of ct3, while R and the eleven columns on the next three rows
                // take the row of ct7, because pathCt9 is reassigned in between. Example: ct3 at
                // row 40 and ct7 at row 41 give H_40###R_41###H_42###H_43###H_44###J_42… ending
                // with AJ_44.
                pathCt9 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_I/ct3");
                strExpression = "H_" + pathCt9.CellTemplate.RowIndex;
                pathCt9 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_I/ct7");
                strExpression = strExpression + "###" + "R_" + pathCt9.CellTemplate.RowIndex + "###";
                for (int i = 0; i < nameExpression.Length; i++)
                {
                    // Tokens are grouped by column: all three rows of H, then all three of J, and
                    // so on.
                    strExpression = strExpression + nameExpression[i] + (pathCt9.CellTemplate.RowIndex + 1) + "###";
                    strExpression = strExpression + nameExpression[i] + (pathCt9.CellTemplate.RowIndex + 2) + "###";
                    strExpression = strExpression + nameExpression[i] + (pathCt9.CellTemplate.RowIndex + 3) + "###";
                }
                // The trim removes the final separator; the list always has at least the H and R
                // tokens, so Substring cannot go negative here.
                strExpression = strExpression.Substring(0, strExpression.Length - 3);
                GeneralFunctions.changFormatCell(spread, strExpression, strFormat);

                // A single row: the eleven columns at this static cell's row.
                pathCt9 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct3");
                strExpression = "";
                for (int i = 0; i < nameExpression.Length; i++)
                {
                    strExpression = strExpression + nameExpression[i] + (pathCt9.CellTemplate.RowIndex) + "###";
                }
                strExpression = strExpression.Substring(0, strExpression.Length - 3);
                GeneralFunctions.changFormatCell(spread, strExpression, strFormat);


                // Two rows: each column at the static cell's row and the row after, interleaved
                // per column (H_r###H_r+1###J_r…).
                pathCt9 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_II_2/ct3");
                strExpression = "";
                for (int i = 0; i < nameExpression.Length; i++)
                {
                    strExpression = strExpression + nameExpression[i] + (pathCt9.CellTemplate.RowIndex) + "###";
                    strExpression = strExpression + nameExpression[i] + (pathCt9.CellTemplate.RowIndex + 1) + "###";
                }
                strExpression = strExpression.Substring(0, strExpression.Length - 3);
                GeneralFunctions.changFormatCell(spread, strExpression, strFormat);


                // One row each for this path and the next, built the same way as the single-row
                // case above.
                pathCt10 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct3");
                strExpression = "";
                for (int i = 0; i < nameExpression.Length; i++)
                {
                    strExpression = strExpression + nameExpression[i] + (pathCt10.CellTemplate.RowIndex) + "###";
                }
                strExpression = strExpression.Substring(0, strExpression.Length - 3);
                GeneralFunctions.changFormatCell(spread, strExpression, strFormat);

                pathCt10 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct3");
                strExpression = "";
                for (int i = 0; i < nameExpression.Length; i++)
                {
                    strExpression = strExpression + nameExpression[i] + (pathCt10.CellTemplate.RowIndex) + "###";
                }
                strExpression = strExpression.Substring(0, strExpression.Length - 3);
                GeneralFunctions.changFormatCell(spread, strExpression, strFormat);


                // Two rows again, like the Dong_II_2 case.
                pathCt10 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct3");
                strExpression = "";
                for (int i = 0; i < nameExpression.Length; i++)
                {
                    strExpression = strExpression + nameExpression[i] + (pathCt10.CellTemplate.RowIndex) + "###";
                    strExpression = strExpression + nameExpression[i] + (pathCt10.CellTemplate.RowIndex + 1) + "###";
                }
                strExpression = strExpression.Substring(0, strExpression.Length - 3);
                GeneralFunctions.changFormatCell(spread, strExpression, strFormat);

                // The last two section III paths each cover one row.
                pathCt10 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct3");
                strExpression = "";
                for (int i = 0; i < nameExpression.Length; i++)
                {
                    strExpression = strExpression + nameExpression[i] + (pathCt10.CellTemplate.RowIndex) + "###";
                }
                strExpression = strExpression.Substring(0, strExpression.Length - 3);
                GeneralFunctions.changFormatCell(spread, strExpression, strFormat);


                pathCt10 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct3");
                strExpression = "";
                for (int i = 0; i < nameExpression.Length; i++)
                {
                    strExpression = strExpression + nameExpression[i] + (pathCt10.CellTemplate.RowIndex) + "###";
                }
                strExpression = strExpression.Substring(0, strExpression.Length - 3);
                GeneralFunctions.changFormatCell(spread, strExpression, strFormat);

                //Mục IV
                //Phần 1

                pathCt6 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct03");
                // Section IV part 1 starts at ct03's row r and spans 26 rows. Offsets 0 to 7, 16
                // and 19 to 24 list all four columns, offsets 8 to 15 and 17 list only V, offset
                // 25 lists M, N and R but not V, and offset 18 lists none. That gives 16 tokens
                // each for M, N and R and 24 for V, 72 in all.
                strExpression = "";
                nameExpression = new string[4] { "M_", "N_", "R_", "V_" };
                for (int i = 0; i < nameExpression.Length; i++)
                {
                    for (int j = 0; j < 26; j++)
                    {
                        if (j <= 7 || j == 16 || (j >= 19 && j <= 24))
                        {
                            strExpression = strExpression + nameExpression[i] + (pathCt6.CellTemplate.RowIndex + j) + "###";
                        }
                        // The && binds tighter than ||, so this reads as offsets 8 to 15, or
                        // offset 17.
                        if (j >= 8 && j <= 15 || j == 17)
                        {
                            if (nameExpression[i] == "V_")
                            {
                                strExpression = strExpression + nameExpression[i] + (pathCt6.CellTemplate.RowIndex + j) + "###";
                            }
                        }
                        if (j == 25)
                        {
                            if (nameExpression[i] != "V_")
                            {
                                strExpression = strExpression + nameExpression[i] + (pathCt6.CellTemplate.RowIndex + j) + "###";
                            }
                        }
                    }
                }
                strExpression = strExpression.Substring(0, strExpression.Length - 3);
                GeneralFunctions.changFormatCell(spread, strExpression, strFormat);

                // Phần 2

                pathCt6 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_IV/IV_2/Dong_1/ct03");
                // Part 2 lists all four columns for 17 rows from ct03's row with no exceptions: 68
                // tokens, grouped by column.
                strExpression = "";
                nameExpression = new string[4] { "M_", "N_", "R_", "V_" };
                for (int i = 0; i < nameExpression.Length; i++)
                {
                    for (int j = 0; j < 17; j++)
                    {
                        strExpression = strExpression + nameExpression[i] + (pathCt6.CellTemplate.RowIndex + j) + "###";
                    }
                }
                strExpression = strExpression.Substring(0, strExpression.Length - 3);
                GeneralFunctions.changFormatCell(spread, strExpression, strFormat);

                // Phần 3
                pathCt6 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06");
                // Part 3 spans 58 rows from ct06's row r. V appears at every offset except 51 (57
                // tokens), while M, N and R appear only at offsets 45 to 48 and 52 to 57 (10
                // tokens each).
                strExpression = "";
                nameExpression = new string[4] { "M_", "N_", "R_", "V_" };
                for (int i = 0; i < nameExpression.Length; i++)
                {
                    for (int j = 0; j < 58; j++)
                    {
                        if ((nameExpression[i] == "V_") && (j != 51))
                        {
                            strExpression = strExpression + nameExpression[i] + (pathCt6.CellTemplate.RowIndex + j) + "###";
                        }
                        if (nameExpression[i] != "V_")
                        {
                            // Offset 51 is excluded for every column, so that row gets no token at
                            // all; offsets 49 and 50 get only V.
                            if (((j >= 45) && (j <= 48)) || ((j >= 52) && (j <= 57)))
                            {
                                strExpression = strExpression + nameExpression[i] + (pathCt6.CellTemplate.RowIndex + j) + "###";
                            }
                        }

                    }
                }
                strExpression = strExpression.Substring(0, strExpression.Length - 3);
                GeneralFunctions.changFormatCell(spread, strExpression, strFormat);
                #endregion

                // Runs only after every lock, formula and format step above has succeeded, so the
                // saved cell types reflect this method's final state of the sheet.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[idxPL03_01GDLK_ND132], ToKhaiInfo.SheetInfos[idxPL03_01GDLK_ND132], 1);

            }
            catch (Exception ex)
            {
                // Logs under the method's own name, obtained through reflection, and swallows the
                // exception, so callers cannot tell whether the setup finished.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }


}
