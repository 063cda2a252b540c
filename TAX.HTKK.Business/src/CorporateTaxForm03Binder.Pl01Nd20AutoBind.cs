/*
 * Configures sheet 16 of a FarPoint spread after its data is loaded. It hides or shows rows marked
 * "x", makes cells locked or editable, clears or writes cell formulas, and forces some amounts to
 * zero. Every choice comes from flag cells on the same sheet, read through
 * ConvertHelpers.ConvertToBool. Row positions are fixed template numbers plus offsets built from
 * the row counts of the sheet's first twelve data tables, so each block moves down as earlier
 * tables grow. The steps run in a fixed order: row visibility, then a three-way choice on two
 * flags that lays out the table rows and fixed blocks, then three independent checks that rewrite
 * column N and so override earlier N settings.
 */
using System;
using System.Linq;
using System.Reflection;
using FarPoint.Win;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;


namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {

        #region[AutoBindData_sheet_16]
        /// <summary>
        /// Changes the sheet at index 16 of winFpSpread in place and returns nothing.
        /// SheetInfos[16] of ToKhaiInfo supplies each table's start row and row count. Every
        /// decision reads flag values already on the sheet, so the result depends on the sheet's
        /// current contents and must come after its data is loaded. Running the method again after
        /// a flag changes rewrites the lock and formula state of each cell the new path touches.
        /// Cells that only the previous path touched keep whatever it set.
        /// </summary>
        public void AutoBindData_16(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // All the work runs inside one try block. If any step throws, the remaining steps are
            // skipped and the exception is only logged. Cells changed before the failure keep
            // their new state, which can leave the sheet partly configured.
            try
            {
                // Index 16 is used both for the sheet view and for SheetInfos, so both collections
                // must hold this sheet at the same position. Row and column numbers passed to
                // Cells below are zero-based indices into this view.
                FarPoint.Win.Spread.SheetView svChiTieu = winFpSpread.Sheets[16];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[16];
                int variable;
                int variable1;
                int variable2;
                int variable3;
                int variable4;
                int variable5;
                int variable6;
                int variable7;
                int variable8;
                int variable9;
                int variable10;
                int variable11;
                // Worked example: table 0 with 4 rows gives variable = 4, and table 1 with 3 rows
                // gives variable1 = 4 + 3 - 1 = 6. If tables 2 to 8 each hold exactly 1 row, every
                // later step adds 1 - 1 = 0, so variable8 is also 6. A block written as 106 +
                // variable8 then starts at row 112. Only the first offset keeps a table's full
                // count; every later one subtracts one per table.
                variable = SheetInfo.Tables[0].RowsValues.Count;
                // Each step adds the next table's row count and subtracts one. A table holding a
                // single row leaves the offset unchanged, and each extra row moves every block
                // positioned by this or a later offset down by one row.
                variable1 = (variable + SheetInfo.Tables[1].RowsValues.Count) - 1;
                variable2 = (variable1 + SheetInfo.Tables[2].RowsValues.Count) - 1;
                variable3 = (variable2 + SheetInfo.Tables[3].RowsValues.Count) - 1;
                variable4 = (variable3 + SheetInfo.Tables[4].RowsValues.Count) - 1;
                variable5 = (variable4 + SheetInfo.Tables[5].RowsValues.Count) - 1;
                variable6 = (variable5 + SheetInfo.Tables[6].RowsValues.Count) - 1;
                variable7 = (variable6 + SheetInfo.Tables[7].RowsValues.Count) - 1;
                // variable8 positions the rows from 100 up to 122 plus this offset: the X_102 flag
                // row and the fixed block edited in each branch. variable9 places the rows from
                // 130 to 150, and variable10 the rows from 160 to 199. When a table's row count
                // changes, every block that uses its offset or a later one shifts with it.
                variable8 = (variable7 + SheetInfo.Tables[8].RowsValues.Count) - 1;
                variable9 = (variable8 + SheetInfo.Tables[9].RowsValues.Count) - 1;
                variable10 = (variable9 + SheetInfo.Tables[10].RowsValues.Count) - 1;
                variable11 = (variable10 + SheetInfo.Tables[11].RowsValues.Count) - 1;

                // Row 38 + variable holds a flag in the column given by the first element that
                // GeneralFunctions.ArrayCellId returns for "N_40". Every flag read in this method
                // follows the same pattern: a fixed row plus an offset, and a column from
                // ArrayCellId. Column letters elsewhere go through HTKKFile.ColumnLettersToIndex,
                // with 1 subtracted before the value is used as a Cells column.
                if (ConvertHelpers.ConvertToBool(svChiTieu.Cells[38 + variable, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                {
                    // Scanning starts at row 51 + variable and stops before NonEmptyRowCount, so
                    // marked rows past the last non-empty row are never visited. If
                    // NonEmptyRowCount is not above the start row, the loop does nothing.
                    for (int i = 51 + variable; i < svChiTieu.NonEmptyRowCount; i++)
                    {
                        // Only rows whose text in column AR is exactly a lower-case "x" are
                        // affected. Rows with any other text, or an empty cell, are left as they
                        // are in both branches.
                        if (svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                        {
                            // This loop changes only the row's Visible setting. The row's values
                            // and formulas are not changed here.
                            svChiTieu.Rows[i].Visible = false;
                        }
                    }
                }
                else
                {
                    // With the flag off, the same marked rows are made visible again, so clearing
                    // the flag and running the method once more undoes the hiding.
                    for (int i = 51 + variable; i < svChiTieu.NonEmptyRowCount; i++)
                    {
                        if (svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                        {
                            svChiTieu.Rows[i].Visible = true;
                        }
                    }
                }
                // Both tests read the "N_42" column, at rows 40 + variable and 42 + variable.
                // Inside this branch, block 2) and block 5) run when the row 40 flag is set, and
                // block 3) runs when the row 42 flag is set. Block 7) runs when the row 40 flag is
                // off. So both flags on runs 2), 3) and 5), and only the row 42 flag runs 3) and
                // 7). When neither flag is set, the else branch further down lays the sheet out
                // for direct entry instead.
                if (ConvertHelpers.ConvertToBool(svChiTieu.Cells[40 + variable, GeneralFunctions.ArrayCellId("N_42")[0]].Value) ||
                    ConvertHelpers.ConvertToBool(svChiTieu.Cells[42 + variable, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                {
                    //Mở khóa ô phụ lục 
                    for (int k = 1; k < 9; k++)
                    {
                        // For each of tables 1 to 8 (k stops before 9), j starts at
                        // DataLocationTemplateRowStart minus 1 and covers RowsValues.Count rows of
                        // that table. A table with no rows gives an empty range and is skipped.
                        for (int j = SheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[k].RowsValues.Count); j++)
                        {
                            //Ngay cap
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;

                            //Tong gia tri HH
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;

                            //Stt ct8
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            // Clearing the M, Y and AE formulas removes the J-H, V-R and
                            // ABS(M)+ABS(Y) calculations that the neither-flag branch installs, so
                            // those cells stop recalculating. In this branch J, N, V, AB and AJ
                            // are locked, while H, R and AF to AI stay open for entry.
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                            //Stt ct16
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                            //Tong gia tri HHDV
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;

                            //Thue GTGT
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;

                            //Gia tri tinh dieu chinh de nghi
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = "";
                            // AE loses its formula while AF next to it is unlocked, so AF is an
                            // entry cell in this branch.
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;

                            //Dien
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;

                            //Nuoc
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;

                            //TN
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            // AJ is the last column handled per row. Columns this loop does not
                            // name keep whatever lock state and formula they already had.
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = true;

                        }
                    }

                    bool isUsePhuLuc02 = ConvertHelpers.ConvertToBool(svChiTieu.Cells[100 + variable8, HTKKFile.ColumnLettersToIndex("U") - 1].Value);
                    // Block 2) depends on the row 40 flag alone. If the row 42 flag is also set,
                    // block 3) runs next and rewrites the same fixed rows the same way, and its
                    // table 9 settings replace these. V of table 9 then ends up unlocked, while D,
                    // which block 3) does not touch, stays locked as set here.
                    if (ConvertHelpers.ConvertToBool(svChiTieu.Cells[40 + variable, GeneralFunctions.ArrayCellId("N_42")[0]].Value)) //2)
                    {
                        //phu luc 02

                        //Mở  ô nhập dữ liệu phụ lục 02 
                        for (int i = 106 + variable8; i < 123 + variable8; i++)
                        {
                            // The loop covers 17 rows, 106 to 122 plus variable8. Rows 109 and 111
                            // hold difference formulas, 114 to 118 take V input, and 119 to 122
                            // hold V totals and a ratio. The remaining rows 106, 107, 108, 110,
                            // 112 and 113 take V input with M, N and R locked. Formulas are A1
                            // strings, whose row numbers are one more than the zero-based index,
                            // so a reference built from i - 2 points at zero-based row i - 3.
                            if (i == 109 + variable8)
                            {
                                // Worked example with variable8 = 0: the cell at zero-based row
                                // 109 (A1 row 110) gets M107-M109, which is zero-based row 106
                                // minus row 108. N, R and V follow the same pattern, and all four
                                // cells are locked because they are computed.
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 111 + variable8)
                            {
                                // With variable8 = 0, the cell at zero-based row 111 gets
                                // M110-M111. Those are the A1 rows of zero-based 109 and 110, so
                                // the formula subtracts row 110 from the difference computed in
                                // row 109.
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if ((i >= 114 + variable8) & (i < 119 + variable8))
                            {
                                // Rows 114 to 118 (plus variable8) are the V entry rows: any
                                // formula is removed and V is unlocked, while M, N and R are
                                // locked. The single & is a non-short-circuit AND of two bools,
                                // which gives the same result as && here.
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else if (i == 119 + variable8)
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                // With variable8 = 0, the cell at zero-based row 119 gets
                                // V112-V113-V114+V115-V117. That reads zero-based rows 111, 112,
                                // 113 and 114 and row 116, so row 115 of this block is left out of
                                // the total.
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 120 + variable8)
                            {
                                // With variable8 = 0, row 120 gets M112-M113-M114, and the same
                                // pattern in N, R and V. Each is zero-based row 111 minus rows 112
                                // and 113, and all four cells are locked.
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 121 + variable8)
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                // With variable8 = 0, row 121 gets V120+V119+V118. That adds
                                // zero-based row 119, which holds the computed total, to rows 118
                                // and 117, which are V entry rows.
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 122 + variable8)
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                // With variable8 = 0, row 122 gets
                                // IF(V122<>0,ROUND(V118/V122*100,3),0). This is zero-based row 117
                                // as a percentage of the row 121 total, rounded to three decimals,
                                // and 0 when that total is zero, so no division by zero occurs.
                                // V122 is the row above this cell, not the cell itself.
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", (i).ToString()).Replace("[2]", (i - 4).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                // Clearing V's formula removes the M+N+R sum that the neither-flag
                                // branch writes into these plain rows, so V becomes an entry cell
                                // here.
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }

                        //Mở phu luc 03
                        for (int j = SheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[9].RowsValues.Count); j++)
                        {
                            //TT
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            //ST CT08
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            //Số tiền
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            //STT ct16
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            //số tiền
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;

                        }
                    } //2)

                    // Block 3) depends on the row 42 flag and comes after block 2) when both flags
                    // are set. Its fixed-row loop repeats block 2)'s settings exactly, and the
                    // neither-flag branch repeats them too except for the plain rows. A change to
                    // this layout therefore has to be made in all three copies. Only its table 9
                    // loop differs: it unlocks V and leaves D alone.
                    if (ConvertHelpers.ConvertToBool(svChiTieu.Cells[42 + variable, GeneralFunctions.ArrayCellId("N_42")[0]].Value)) //3)
                    {
                        //phu luc 02

                        //Mở  ô nhập dữ liệu phụ lục 02 
                        for (int i = 106 + variable8; i < 123 + variable8; i++)
                        {
                            if (i == 109 + variable8)
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 111 + variable8)
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if ((i >= 114 + variable8) & (i < 119 + variable8))
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else if (i == 119 + variable8)
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 120 + variable8)
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 121 + variable8)
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 122 + variable8)
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", (i).ToString()).Replace("[2]", (i - 4).ToString());
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }

                        //Mở phu luc 03
                        for (int j = SheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[9].RowsValues.Count); j++)
                        {
                            //ST CT08
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            //Số tiền
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            //STT ct16
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            //số tiền
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;

                        }
                    } //3)

                    ///--------------------------- PHU LUC 05  ----------------------------------
                    if (ConvertHelpers.ConvertToBool(svChiTieu.Cells[40 + variable, GeneralFunctions.ArrayCellId("N_42")[0]].Value)) //5)
                    {
                        //phu luc 05

                        //Mở  ô nhập dữ liệu phụ lục 05 
                        for (int i = 166 + variable10; i < 200 + variable10; i++)
                        {
                            // Block 5) covers rows 166 to 199 plus variable10. Rows 166, 176, 186,
                            // 191 and 194 to 199 are skipped, so their cells keep the state they
                            // had before this method ran. Every other row gets M, N and R locked
                            // and V cleared and unlocked for entry.
                            if (i == 166 + variable10 || i == 176 + variable10 || i == 186 + variable10 || i == 191 + variable10 || i == 194 + variable10 || i == 195 + variable10 || i == 196 + variable10 || i == 197 + variable10 || i == 198 + variable10 || i == 199 + variable10)
                            {
                                continue;
                            }
                            else
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                // After this loop, the table 11 rows get D, M, N and R locked, and
                                // V in those rows is not touched by this block.
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }

                        //Mở phu luc 06
                        for (int j = SheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[11].RowsValues.Count); j++)
                        {
                            //TT
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            //ST CT08
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            //Số tiền
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            //STT ct16
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    } //5)

                    // Block 7) runs when the row 40 flag is off, which inside this branch means
                    // the row 42 flag is on. It skips the same ten rows as block 5) and keeps rows
                    // 179, 182, 187 and 188 as V entry rows. Every other row becomes an entry row
                    // for M, N and R, with V locked as their sum.
                    if (!ConvertHelpers.ConvertToBool(svChiTieu.Cells[40 + variable, GeneralFunctions.ArrayCellId("N_42")[0]].Value)) //7)
                    {
                        //phu luc 05

                        //Mở  ô nhập dữ liệu phụ lục 05 
                        for (int i = 166 + variable10; i < 200 + variable10; i++)
                        {
                            if (i == 166 + variable10 || i == 176 + variable10 || i == 186 + variable10 || i == 191 + variable10 || i == 194 + variable10 || i == 195 + variable10 || i == 196 + variable10 || i == 197 + variable10 || i == 198 + variable10 || i == 199 + variable10)
                            {
                                continue;
                            }
                            else if (i == 179 + variable10 || i == 182 + variable10 || i == 187 + variable10 || i == 188 + variable10)
                            {
                                // Rows 179, 182, 187 and 188 (plus variable10) get the same layout
                                // as in block 5): only V is editable.
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else
                            {
                                // Formulas are removed before unlocking, so M, R and N become
                                // plain entry cells that feed the V sum written next.
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                // The A1 row is i + 1, which is this same sheet row. With
                                // variable10 = 0, row 170 gets M171+N171+R171, so V becomes a
                                // locked total of the three entry cells of its own row.
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
                                // The table 11 loop that follows opens D, M and N and locks R, the
                                // reverse of block 5), which locks D, M and N there.
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        //Mở phu luc 06
                        for (int j = SheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[11].RowsValues.Count); j++)
                        {
                            //TT
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            //ST CT08
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            //Số tiền
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            //STT ct16
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                        }
                    } //7)
                }

                else
                {
                    // Neither flag is set. Tables 1 to 8 get every listed column unlocked and
                    // three row formulas installed. The fixed blocks are laid out for direct
                    // entry: plain rows of the 02 and 05 blocks take M, N and R with V as their
                    // sum. Table 9 opens D, M and N and locks R and V, and table 11 opens D, M and
                    // N.
                    for (int k = 1; k < 9; k++)
                    {
                        // This loop walks the same rows as the other branch, using the same "- 1".
                        // The formulas below then use j + 1 as the A1 row of
                        // zero-based row j.
                        for (int j = (SheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1); j < ((SheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1) + SheetInfo.Tables[k].RowsValues.Count); j++)
                        {
                            //Ngay cap
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;

                            //Tong gia tri HH
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;

                            //Stt ct8
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (j + 1).ToString());
                            // Worked example: for zero-based row j = 20, the strings become
                            // J21-H21 in M, V21-R21 in Y and ABS(M21)+ABS(Y21) in AE, all on the
                            // same sheet row. Unlike the flag branch, H, J, N, R, V, AB and AF to
                            // AJ are all unlocked here.
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                            //Stt ct16
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                            //Tong gia tri HHDV
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;

                            //Thue GTGT
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (j + 1).ToString());
                            // Y is V minus R on the same row, and AB next to it is opened for
                            // entry.
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;

                            //Gia tri tinh dieu chinh de nghi
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (j + 1).ToString());
                            // AE depends on the M and Y cells of its own row. These three formulas
                            // are written together here and removed together in the flag branch.
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;

                            //Dien
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;

                            //Nuoc
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;

                            //TN
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;

                        }

                    }

                    //Phu luc 02
                    for (int i = 106 + variable8; i < 123 + variable8; i++)
                    {
                        // In this branch, rows 109, 111 and 114 to 122 (plus variable8) get
                        // exactly the same formulas and locks as in blocks 2) and 3). Only the
                        // plain rows are handled differently.
                        if (i == 109 + variable8)
                        {
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (i == 111 + variable8)
                        {
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if ((i >= 114 + variable8) & (i < 119 + variable8))
                        {
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        else if (i == 119 + variable8)
                        {
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (i == 120 + variable8)
                        {
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (i == 121 + variable8)
                        {
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (i == 122 + variable8)
                        {
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", (i).ToString()).Replace("[2]", (i - 4).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else
                        {
                            // Plain rows 106, 107, 108, 110, 112 and 113 become entry rows: M, R
                            // and N are cleared and unlocked. V gets the locked same-row sum, for
                            // example M107+N107+R107 at zero-based row 106 when variable8 is 0.
                            // Column N of these rows is written again by the X_102 check further
                            // down.
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }


                    //Phu luc 03
                    for (int j = SheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[9].RowsValues.Count); j++)
                    {
                        //TT
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        //ST CT08
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        //Số tiền
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        //STT ct16
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        //số tiền
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;

                    }

                    //Phu luc 05
                    for (int i = 166 + variable10; i < 200 + variable10; i++)
                    {
                        // The 05 block here matches block 7): the same ten skipped rows, V entry
                        // on rows 179, 182, 187 and 188, and M, N, R entry with a V total on the
                        // rest. Columns are written in M, N, R order, which gives the same result
                        // as block 7)'s M, R, N order.
                        if (i == 166 + variable10 || i == 176 + variable10 || i == 186 + variable10 || i == 191 + variable10 || i == 194 + variable10 || i == 195 + variable10 || i == 196 + variable10 || i == 197 + variable10 || i == 198 + variable10 || i == 199 + variable10)
                        {
                            continue;
                        }
                        else if (i == 179 + variable10 || i == 182 + variable10 || i == 187 + variable10 || i == 188 + variable10)
                        {
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        else
                        {
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    //Phu luc 06
                    for (int j = SheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[11].RowsValues.Count); j++)
                    {
                        //TT
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        //ST CT08
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        //Số tiền
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }

                } //1)

                // The flag is at row 100 + variable8 in the X_102 column. This check and the two
                // after it run on every call, after the branch above, so their writes to column N
                // override the N locks and formulas set earlier. When the flag is set, N is forced
                // to 0 and locked in rows 106 to 113 except 109 and 111, and in every table 9 row.
                if (ConvertHelpers.ConvertToBool(svChiTieu.Cells[100 + variable8, GeneralFunctions.ArrayCellId("X_102")[0]].Value))//16
                {

                    for (int i = 106 + variable8; i < 114 + variable8; i++)
                    {
                        // Rows 109 and 111 hold the N difference formulas, so they are passed over
                        // rather than overwritten with 0.
                        if (i == 109 + variable8 || i == 111 + variable8)
                        {
                            continue;
                        }
                        else
                        {

                            // Assigning Value replaces whatever the cell held. In rows where V
                            // holds the M+N+R sum, a zero N leaves V equal to M+R.
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            // The zero is written before the cell is locked, so it cannot be
                            // edited while the sheet is protected.
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                    }

                    // Every table 9 row also gets N set to 0 and locked, and an empty table 9
                    // makes this loop do nothing.
                    for (int j = SheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[9].RowsValues.Count); j++)
                    {
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                    }

                } // 16)
                else
                {
                    // Without X_102, N is still zeroed and locked when either of two flags is set.
                    // The first is the row 40 flag in the "N_42" column. The second reads row 42 +
                    // variable in the column of "N_44", not the "N_42" column used for that row
                    // elsewhere in this method.
                    if (ConvertHelpers.ConvertToBool(svChiTieu.Cells[40 + variable, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(svChiTieu.Cells[42 + variable, GeneralFunctions.ArrayCellId("N_44")[0]].Value)) //14)
                    {
                        for (int i = 106 + variable8; i < 114 + variable8; i++)
                        {
                            if (i == 109 + variable8 || i == 111 + variable8)
                            {
                                continue;
                            }
                            else
                            {

                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }

                        }

                        for (int j = SheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[9].RowsValues.Count); j++)
                        {
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                        }
                    }
                    else
                    {
                        // With none of these flags set, N in the same rows is cleared of formulas
                        // and unlocked for entry.
                        for (int i = 106 + variable8; i < 114 + variable8; i++)
                        {
                            if (i == 109 + variable8 || i == 111 + variable8)
                            {
                                continue;
                            }
                            else
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                        }

                        // For table 9, only the lock on N is removed; its formula and value are
                        // not changed here.
                        for (int j = SheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[9].RowsValues.Count); j++)
                        {
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                        }
                    }

                }//14)

                // The flag is at row 130 + variable9 in the X_132 column. When it is set, N is
                // forced to 0 and locked in rows 136 to 150 (plus variable9) except 138, 141 and
                // 147, and in every table 10 row. Otherwise those same N cells are cleared and
                // unlocked. Unlike the other two N checks, this one has no fallback on the row 40
                // or row 42 flags.
                if (ConvertHelpers.ConvertToBool(svChiTieu.Cells[130 + variable9, GeneralFunctions.ArrayCellId("X_132")[0]].Value))//17
                {

                    for (int i = 136 + variable9; i < 151 + variable9; i++)
                    {
                        // Rows 138, 141 and 147 are excluded in both paths, so their N cells keep
                        // the state they had before this check.
                        if (i == 138 + variable9 || i == 141 + variable9 || i == 147 + variable9)
                        {
                            continue;
                        }
                        else
                        {

                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                        }

                    }

                    // Table 10 is edited only by this check and its else path; the three-way
                    // branch above never uses its location.
                    for (int j = SheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[10].RowsValues.Count); j++)
                    {
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                    }

                }//17
                else
                {
                    for (int i = 136 + variable9; i < 151 + variable9; i++)
                    {
                        if (i == 138 + variable9 || i == 141 + variable9 || i == 147 + variable9)
                        {
                            continue;
                        }
                        else
                        {
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                    }

                    // Table 10 N cells are both cleared and unlocked here, while the table 9 path
                    // that ends with all its flags off only unlocks them.
                    for (int j = SheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[10].RowsValues.Count); j++)
                    {
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                    }
                }
                // The flag is at row 160 + variable10 in the X_162 column. Rows 167 to 193 (plus
                // variable10) are walked, skipping 176, 179, 182, 186, 187, 188 and 191. When the
                // flag is set, N in the walked rows and in every table 11 row is zeroed and
                // locked. The 05 block's V entry rows 179, 182, 187 and 188 are among those
                // skipped, and rows 194 to 199 lie outside the range.
                if (ConvertHelpers.ConvertToBool(svChiTieu.Cells[160 + variable10, GeneralFunctions.ArrayCellId("X_162")[0]].Value))//18
                {
                    for (int i = 167 + variable10; i < 194 + variable10; i++)
                    {
                        if (i == 176 + variable10 || i == 179 + variable10 || i == 182 + variable10 || i == 186 + variable10 || i == 187 + variable10 || i == 188 + variable10 || i == 191 + variable10)
                        {
                            continue;
                        }
                        else
                        {

                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                        }

                    }

                    for (int j = SheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[11].RowsValues.Count); j++)
                    {
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                    }

                }//18
                else
                {
                    // Without X_162, the row 40 "N_42" flag alone, and not the row 42 flag, still
                    // zeroes and locks the same N cells. This agrees with block 5), which already
                    // locked N on these rows and in table 11.
                    if (ConvertHelpers.ConvertToBool(svChiTieu.Cells[40 + variable, GeneralFunctions.ArrayCellId("N_42")[0]].Value))//13
                    {
                        for (int i = 167 + variable10; i < 194 + variable10; i++)
                        {
                            if (i == 176 + variable10 || i == 179 + variable10 || i == 182 + variable10 || i == 186 + variable10 || i == 187 + variable10 || i == 188 + variable10 || i == 191 + variable10)
                            {
                                continue;
                            }
                            else
                            {

                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                            }

                        }

                        for (int j = SheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[11].RowsValues.Count); j++)
                        {
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                        }
                    }//13
                    else
                    {
                        // With both flags off, N in these rows and in table 11 is cleared of
                        // formulas and unlocked. This matches the entry layout that block 7) or
                        // the neither-flag branch gives these rows.
                        for (int i = 167 + variable10; i < 194 + variable10; i++)
                        {
                            if (i == 176 + variable10 || i == 179 + variable10 || i == 182 + variable10 || i == 186 + variable10 || i == 187 + variable10 || i == 188 + variable10 || i == 191 + variable10)
                            {
                                continue;
                            }
                            else
                            {
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                svChiTieu.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                        }

                        // Table 11 N gets the same clear and unlock as the fixed rows, which
                        // removes the lock set when X_162 or the row 40 flag was on in an earlier
                        // run.
                        for (int j = SheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; j < (SheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + SheetInfo.Tables[11].RowsValues.Count); j++)
                        {
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            svChiTieu.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                        }




                    }
                }




            }
            catch (Exception ex)
            {
                // The name passed to HTKKFile.Log comes from reflection on the running method. The
                // exception is not rethrown, so callers receive no sign that the sheet setup
                // stopped partway.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

    }
}
