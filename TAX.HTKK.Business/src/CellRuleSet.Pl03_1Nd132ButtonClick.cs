/*
 * Handles a click on one sheet of a FarPoint Spread form. It keeps groups of tick boxes mutually
 * exclusive, derives a summary tick from its sub-options, and then locks, unlocks, zeroes or
 * rewrites formulas in input cells further down the sheet, depending on which boxes are now
 * ticked. Every address is a hard-coded template row plus a running offset built from the row
 * counts of the sheet's tables at indexes 0 to 11. The handler reads and writes the live sheet
 * directly and hands parts of the work to AnMucIII_IV_ND132 and XoaDLIII_IV_ND132 of the same
 * partial class. Layout is suspended for the whole run and resumed in a finally block, and
 * exceptions are logged rather than propagated.
 */
using FarPoint.Win.Spread;
using System;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        /// <summary>
        /// Runs the click rules for the sheet at idxPL03_01GDLK_ND132. idxRow and idxCol are the
        /// 0-based coordinates of the clicked cell and are compared against sv.Cells indexes. Each
        /// block below tests them on its own, so one click can trigger several blocks; they run top
        /// to bottom and each sees the values earlier blocks wrote. For each cell id, only the
        /// first element that GeneralFunctions.ArrayCellId returns is used as the column index.
        /// </summary>
        public void ButtonClick_17(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Everything, including the table lookups and SuspendLayout, is inside the try, so the
            // catch logs any exception and the finally still resumes layout. An exception partway
            // through leaves on the sheet every write made before it.
            try
            {
                // The same index selects both the Spread sheet and its HTKKCMCSheetInfo in
                // ToKhaiInfo.SheetInfos. The two lists must therefore line up for the row offsets
                // to describe the sheet being edited.
                int idxSheet = this.idxPL03_01GDLK_ND132;
                // Suspending layout batches the many cell writes below into one update. The
                // matching ResumeLayout is in the finally block, so it runs on every exit path.
                winFpSpread.SuspendLayout();
                var sv = winFpSpread.Sheets[idxSheet];
                HTKKCMCSheetInfo pl03 = ToKhaiInfo.SheetInfos[idxSheet];
                // soDongTable1 is the number of rows table 0 currently holds. It shifts every
                // fixed row addressed below that table.
                int soDongTable1 = pl03.Tables[0].RowsValues.Count;
                // Each later offset adds the next table's row count minus one, so a table with a
                // single row adds nothing and each extra row moves everything below it down by
                // one. Example: table 0 with 3 rows and table 1 with 4 rows give soDongTable1 = 3
                // and soDongTable2 = 3 + 4 - 1 = 6. Because the offsets accumulate, soDongTable9,
                // soDongTable10 and soDongTable11 account for every table above the blocks they
                // address.
                int soDongTable2 = soDongTable1 + pl03.Tables[1].RowsValues.Count - 1;
                int soDongTable3 = soDongTable2 + pl03.Tables[2].RowsValues.Count - 1;
                int soDongTable4 = soDongTable3 + pl03.Tables[3].RowsValues.Count - 1;
                int soDongTable5 = soDongTable4 + pl03.Tables[4].RowsValues.Count - 1;
                int soDongTable6 = soDongTable5 + pl03.Tables[5].RowsValues.Count - 1;
                int soDongTable7 = soDongTable6 + pl03.Tables[6].RowsValues.Count - 1;
                int soDongTable8 = soDongTable7 + pl03.Tables[7].RowsValues.Count - 1;
                int soDongTable9 = soDongTable8 + pl03.Tables[8].RowsValues.Count - 1;
                int soDongTable10 = soDongTable9 + pl03.Tables[9].RowsValues.Count - 1;
                int soDongTable11 = soDongTable10 + pl03.Tables[10].RowsValues.Count - 1;
                int soDongTable12 = soDongTable11 + pl03.Tables[11].RowsValues.Count - 1;
                #region Mục 4.-5. Chỉ tiêu 39, chỉ tiêu 40
                // Clicking the tick box at row 38 + soDongTable1 copies its state, converted to
                // bool, into the cell one row above in the same column. After such a click the two
                // rows hold the same value.
                if (idxRow == 38 + soDongTable1 && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    var ch39vao40 = ConvertHelpers.ConvertToBool(sv.Cells[38 + soDongTable1, GeneralFunctions.ArrayCellId("N_40")[0]].Value);
                    sv.Cells[37 + soDongTable1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = ch39vao40;
                }

                // Ra 41
                if ((idxRow == 42 + soDongTable1 || idxRow == 41 + soDongTable1 || idxRow == 40 + soDongTable1 || idxRow == 43 + soDongTable1 || idxRow == 44 + soDongTable1 || idxRow == 45 + soDongTable1)
                 && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    // Any click on rows 40 to 45 + soDongTable1 in the N_44 column recomputes the
                    // summary tick at row 39 from the six option cells below it. These values are
                    // read before the exclusion blocks further down clear any of them.
                    var ch45 = ConvertHelpers.ConvertToBool(sv.Cells[40 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value);
                    var m4_1 = ConvertHelpers.ConvertToBool(sv.Cells[41 + soDongTable1, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    var m4_2 = ConvertHelpers.ConvertToBool(sv.Cells[42 + soDongTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value);
                    var m4_3 = ConvertHelpers.ConvertToBool(sv.Cells[43 + soDongTable1, GeneralFunctions.ArrayCellId("N_45")[0]].Value);
                    var m4_4 = ConvertHelpers.ConvertToBool(sv.Cells[44 + soDongTable1, GeneralFunctions.ArrayCellId("N_46")[0]].Value);
                    var m4_5 = ConvertHelpers.ConvertToBool(sv.Cells[45 + soDongTable1, GeneralFunctions.ArrayCellId("N_47")[0]].Value);
                    // Row 39 becomes true when at least one of the six options is ticked, and
                    // false only when all six are unticked. Example: with only row 43 ticked, the
                    // OR is false || true || false || false || false || false = true.
                    sv.Cells[39 + soDongTable1, GeneralFunctions.ArrayCellId("N_41")[0]].Value = ch45 || m4_1 || m4_2 || m4_3 || m4_4 || m4_5 ? true : false;
                }
                #endregion
            

                #region Mục III, IV ND132
                // Clicking the box at row 38 + soDongTable1 passes that cell's position, the sheet
                // and the offset to AnMucIII_IV_ND132. This call runs before the next block clears
                // rows 39 to 45, so those options are still as the user left them when it runs.
                if ((idxRow == 38 + soDongTable1 ) &&
                  idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    AnMucIII_IV_ND132(38 + soDongTable1, GeneralFunctions.ArrayCellId("N_40")[0], sv, soDongTable1);
                }

                // Same trigger as above: a ticked row 38 excludes every option on rows 39 to 45.
                // Unticking row 38 changes nothing here, so no other option is re-ticked
                // automatically.
                if (idxRow ==  38 + soDongTable1 &&
                    idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sv.Cells[ 38 + soDongTable1, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                    {
                        sv.Cells[39 + soDongTable1, GeneralFunctions.ArrayCellId("N_41")[0]].Value = false;
                        sv.Cells[40 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sv.Cells[41 + soDongTable1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sv.Cells[42 + soDongTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sv.Cells[43 + soDongTable1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sv.Cells[44 + soDongTable1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sv.Cells[45 + soDongTable1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }
                // Ticking the option at row 40 unticks rows 37 and 38 and every option from row 41
                // to 45. It then calls AnMucIII_IV_ND132 on row 38 again, because row 38 has just
                // changed. Row 39 is not written in this block.
                if (idxRow == 40 + soDongTable1 &&
                   idxCol == GeneralFunctions.ArrayCellId("N_42")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sv.Cells[40 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        sv.Cells[37 + soDongTable1, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sv.Cells[38 + soDongTable1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sv.Cells[41 + soDongTable1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sv.Cells[42 + soDongTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sv.Cells[43 + soDongTable1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sv.Cells[44 + soDongTable1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sv.Cells[45 + soDongTable1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        AnMucIII_IV_ND132(38 + soDongTable1, GeneralFunctions.ArrayCellId("N_40")[0], sv, soDongTable1);
                    }

                }
                // Ticking row 41 follows the same pattern as row 40. It unticks rows 37, 38, 40
                // and 42 to 45, then lets AnMucIII_IV_ND132 act on row 38.
                if (idxRow == 41 + soDongTable1 &&
                   idxCol == GeneralFunctions.ArrayCellId("N_43")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sv.Cells[41 + soDongTable1, GeneralFunctions.ArrayCellId("N_43")[0]].Value))
                    {
                        sv.Cells[40 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sv.Cells[37 + soDongTable1, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sv.Cells[38 + soDongTable1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sv.Cells[42 + soDongTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sv.Cells[43 + soDongTable1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sv.Cells[44 + soDongTable1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sv.Cells[45 + soDongTable1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        AnMucIII_IV_ND132(38 + soDongTable1, GeneralFunctions.ArrayCellId("N_40")[0], sv, soDongTable1);
                    }
                }
                // Ticking row 42 unticks the other top-level options at rows 37, 38, 40 and 41. It
                // leaves rows 43 to 45 as they are, because the block after this one ticks row 42
                // whenever one of them is ticked.
                if (idxRow == 42 + soDongTable1 &&
                   idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sv.Cells[42 + soDongTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        sv.Cells[40 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sv.Cells[41 + soDongTable1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sv.Cells[37 + soDongTable1, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sv.Cells[38 + soDongTable1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        AnMucIII_IV_ND132(38 + soDongTable1, GeneralFunctions.ArrayCellId("N_40")[0], sv, soDongTable1);


                    }
                    else
                    {
                        // Unticking row 42 also unticks rows 43 to 45. Row 39 is then recomputed
                        // from rows 40 and 41 only, because the summary above ran before these
                        // rows were cleared. Example: rows 42 and 44 are ticked and the user
                        // unticks 42. The earlier OR still sees row 44 and writes true; this
                        // branch then clears row 44 and, with rows 40 and 41 unticked, sets row 39
                        // back to false.
                        sv.Cells[43 + soDongTable1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sv.Cells[44 + soDongTable1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sv.Cells[45 + soDongTable1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        sv.Cells[39 + soDongTable1, GeneralFunctions.ArrayCellId("N_41")[0]].Value = ConvertHelpers.ConvertToBool(sv.Cells[40 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sv.Cells[41 + soDongTable1, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    }
                }
                // A click on rows 43 to 45 in the N_44 column, when any of those three boxes is
                // now ticked, ticks row 42 and unticks rows 37, 38, 40 and 41. When all three are
                // unticked nothing here changes, so row 42 stays ticked until the user clears it.
                if ((idxRow == 43 + soDongTable1 || idxRow == 44 + soDongTable1 || idxRow == 45 + soDongTable1) &&
                  idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sv.Cells[43 + soDongTable1, GeneralFunctions.ArrayCellId("N_45")[0]].Value) ||
                           ConvertHelpers.ConvertToBool(sv.Cells[44 + soDongTable1, GeneralFunctions.ArrayCellId("N_46")[0]].Value) ||
                           ConvertHelpers.ConvertToBool(sv.Cells[45 + soDongTable1, GeneralFunctions.ArrayCellId("N_47")[0]].Value))
                    {
                        sv.Cells[40 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sv.Cells[41 + soDongTable1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sv.Cells[37 + soDongTable1, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sv.Cells[38 + soDongTable1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        // Row 42 is set to true directly rather than toggled, so clicking a
                        // sub-option re-ticks it even if the user had unticked it.
                        sv.Cells[42 + soDongTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = true;
                       
                        // Row 38 was unticked just above, so AnMucIII_IV_ND132 sees its new state.
                        AnMucIII_IV_ND132(38 + soDongTable1, GeneralFunctions.ArrayCellId("N_40")[0], sv, soDongTable1);
                    }
                }
                // Any click on rows 38 to 45 + soDongTable1 in the N_44 column runs after all the
                // exclusion blocks above and sees their results. It then reapplies the lock and
                // formula layout of the tables and fixed rows below, according to the boxes now
                // ticked.
                if ((idxRow >= 38 + soDongTable1) && (idxRow <= 45 + soDongTable1) &&
                 idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    // XoaDLIII_IV_ND132 also receives ToKhaiInfo. It runs before any lock or
                    // formula is rewritten in this block.
                    XoaDLIII_IV_ND132(38 + soDongTable1, GeneralFunctions.ArrayCellId("N_40")[0], sv, soDongTable1, ToKhaiInfo);

                    #region Lock cell mục 4.1
                    // The first branch runs when the cell at row 40 or the cell at row 42, both in
                    // the N_42 column, is ticked. The else branch restores the layout used when
                    // neither is. Inside the first branch, later tests tell the row-40 and row-42
                    // cases apart again.
                    if (ConvertHelpers.ConvertToBool(sv.Cells[40 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sv.Cells[42 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // Both static cells are found by exact path. Their template row indexes
                        // become the row numbers in the formulas written next, in columns AG to AJ
                        // of row 60 + soDongTable1.
                        var ct12a253 = pl03.StaticCells.Find(cell => cell.Path.Equals($"PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                        var ct12a254 = pl03.StaticCells.Find(cell => cell.Path.Equals($"PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                        // ColumnLettersToIndex is treated as 1-based, so - 1 gives the 0-based
                        // Spread column. Each formula sums the same column of the two static rows,
                        // for example AG plus the Dong_II_1 row number, then + AG plus the
                        // Dong_II_2 row number. RowIndex is inserted as written.
                        sv.Cells[60 + soDongTable1, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = $"AG{ConvertHelpers.ToStringOrDefault(ct12a253.CellTemplate.RowIndex, "")}+AG{ConvertHelpers.ToStringOrDefault(ct12a254.CellTemplate.RowIndex, "")}";
                        sv.Cells[60 + soDongTable1, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = $"AH{ConvertHelpers.ToStringOrDefault(ct12a253.CellTemplate.RowIndex, "")}+AH{ConvertHelpers.ToStringOrDefault(ct12a254.CellTemplate.RowIndex, "")}";
                        sv.Cells[60 + soDongTable1, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = $"AI{ConvertHelpers.ToStringOrDefault(ct12a253.CellTemplate.RowIndex, "")}+AI{ConvertHelpers.ToStringOrDefault(ct12a254.CellTemplate.RowIndex, "")}";
                        sv.Cells[60 + soDongTable1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = $"AJ{ConvertHelpers.ToStringOrDefault(ct12a253.CellTemplate.RowIndex, "")}+AJ{ConvertHelpers.ToStringOrDefault(ct12a254.CellTemplate.RowIndex, "")}";
                        // Tables 1 to 8 get the same treatment. The loop stops before 9, so table
                        // 0 and tables 9 onwards are not touched here.
                        for (var i = 1; i < 9; i++)
                        {
                            // j walks the data rows of table i. DataLocationTemplateRowStart is
                            // treated as 1-based, so - 1 gives the first 0-based sheet row, and
                            // the range covers RowsValues.Count rows. Example: a table with three
                            // rows and template start 70 covers sheet rows 69, 70 and 71.
                            for (var j = pl03.Tables[i].Location.DataLocationTemplateRowStart - 1;
                                j < pl03.Tables[i].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[i].RowsValues.Count; j++)
                            {
                                // In this layout H, R and AG to AK stay editable, while J, N, V
                                // and AB are locked. The difference formulas in M, Y and AF are
                                // blanked.
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "";
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                            }
                        }
                        // This part runs only when the click itself was on row 40 and row 40 is
                        // ticked. Fixed rows 106 to 122 + soDongTable9 lose their M, N and R
                        // formulas and are locked, and column V is opened for input.
                        if (ConvertHelpers.ConvertToBool(sv.Cells[40 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + soDongTable1)
                        {
                            // Rows 109 and 111 are skipped here, as in the restoring loop of the
                            // else branch, which gives them difference formulas in V instead of
                            // M+N+R sums.
                            for (var i = 106 + soDongTable9; i < 123 + soDongTable9; i++)
                            {
                                if (i ==  109 + soDongTable9 || i ==  111 + soDongTable9)
                                    continue;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                            // V is cleared of its formula and unlocked over a longer span, rows
                            // 106 to 131. This span includes rows 121 to 125 and 131, which the
                            // else branch binds to AN.
                            for (var i = 106 + soDongTable9; i < 132 + soDongTable9; i++)
                            {
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            // Every data row of table 9 is emptied and locked. D is blanked and M,
                            // N, R and V are set to 0, so no entries remain in that table while
                            // this layout holds.
                            for (var j = pl03.Tables[9].Location.DataLocationTemplateRowStart - 1;
                                        j < pl03.Tables[9].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[9].RowsValues.Count; j++)
                            {
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }

                        }
                        // When the click was on rows 42 to 45 and row 42 in the N_44 column is
                        // ticked, fixed rows 106 to 122 are locked, this time including rows 109
                        // and 111. V is unlocked over rows 106 to 131.
                        if (ConvertHelpers.ConvertToBool(sv.Cells[42 + soDongTable1, GeneralFunctions.ArrayCellId("N_44")[0]].Value)
                            && (idxRow == 42 + soDongTable1
                            || idxRow == 43 + soDongTable1 || idxRow == 44 + soDongTable1 || idxRow == 45 + soDongTable1))
                        {
                            for (var i = 106 + soDongTable9; i < 123 + soDongTable9; i++)
                            {
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                            for (var i = 106 + soDongTable9; i < 132 + soDongTable9; i++)
                            {
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            for (var j = pl03.Tables[9].Location.DataLocationTemplateRowStart - 1;
                                     j < pl03.Tables[9].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[9].RowsValues.Count; j++)
                            {
                                // Unlike the row-40 case, table 9 keeps D and V open. D keeps its
                                // value and is unlocked, and V is unlocked without a reset. Only
                                // M, N and R are forced to 0 and locked.
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }
                        // The row-40 case also closes part of the block below row 175 +
                        // soDongTable11. In rows 220 to 233, M, N and R are zeroed and locked. V
                        // over rows 175 to 233 loses its formula and is unlocked, and the data
                        // rows of table 11 are emptied and locked.
                        if (ConvertHelpers.ConvertToBool(sv.Cells[40 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + soDongTable1)
                        {
                            for (var i = 220 + soDongTable11; i < 234 + soDongTable11; i++)
                            {
                                // Rows 224, 225, 226 and 233 are skipped. Rows 225, 226 and 233
                                // are among the rows whose V the restoring loops bind to an AN
                                // formula.
                                if (i == 224 + soDongTable11 || i == 225 + soDongTable11 || i == 226 + soDongTable11 || i == 233 + soDongTable11)
                                    continue;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                            }
                            // Clearing V over the whole span 175 to 233 also removes the AN
                            // formulas that the restoring loops place on the listed rows.
                            for (var i = 175 + soDongTable11; i < 234 + soDongTable11; i++)
                            {
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            // As with table 9, table 11's data rows are blanked in D and zeroed in
                            // M, N and R, and all of these are locked. V is not written by this
                            // loop.
                            for (var j = pl03.Tables[11].Location.DataLocationTemplateRowStart - 1;
                                     j < pl03.Tables[11].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[11].RowsValues.Count; j++)
                            {
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }

                        }
                        // This test ignores the clicked row. Whenever row 40 is not ticked (inside
                        // this branch that means only the row-42 cell in the N_42 column is), the
                        // table 11 area is reopened. M, N and R of rows 220 to 233 are zeroed but
                        // unlocked, the listed V cells get their AN formulas back, and table 11
                        // rows open D, M and N.
                        if (!ConvertHelpers.ConvertToBool(sv.Cells[40 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (var i = 220 + soDongTable11; i < 234 + soDongTable11; i++)
                            {
                                if (i == 224 + soDongTable11 || i == 225 + soDongTable11 || i == 226 + soDongTable11 || i == 233 + soDongTable11)
                                    continue;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                            }
                            for (var i = 175 + soDongTable11; i < 234 + soDongTable11; i++)
                            {
                                // Only the eleven listed rows are rewritten. The other rows
                                // between 175 and 233 keep the V formula and lock they already
                                // have.
                                if (i == 175 + soDongTable11 || i == 176 + soDongTable11 || i == 190 + soDongTable11 || i == 191 + soDongTable11 ||
                                    i == 206 + soDongTable11 || i == 211 + soDongTable11 || i ==  219 + soDongTable11 || i ==  225 + soDongTable11 || i == 226 + soDongTable11
                                    || i == 227 + soDongTable11 || i == 233 + soDongTable11)
                                {
                                    // Each listed V cell points at the AN cell of its own row. i
                                    // is 0-based and A1 references are 1-based, so i + 1 is used.
                                    // Example: with soDongTable11 = 2, row i = 177 gets the
                                    // formula AN178.
                                    sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i +1).ToString();
                                    sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }

                            }
                            // Table 11 data rows reopen D, M and N without resetting them, while R
                            // is pinned to 0 and locked.
                            for (var j = pl03.Tables[11].Location.DataLocationTemplateRowStart - 1;
                                     j < pl03.Tables[11].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[11].RowsValues.Count; j++)
                            {
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                            }
                        }


                    }
                    else
                    {
                        // Neither tick is set, so the manual-entry layout is restored. Row 59 +
                        // soDongTable1 has H and R unlocked, and the AG to AJ sum formulas at row
                        // 60 are written as in the first branch.
                        sv.Cells[59 + soDongTable1, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                        
                        sv.Cells[59 + soDongTable1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        // These are the same two path lookups as in the first branch, repeated
                        // because that branch's locals are out of scope here.
                        var ct12a253 = pl03.StaticCells.Find(cell => cell.Path.Equals($"PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                        var ct12a254 = pl03.StaticCells.Find(cell => cell.Path.Equals($"PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                        sv.Cells[60 + soDongTable1, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = $"AG{ConvertHelpers.ToStringOrDefault(ct12a253.CellTemplate.RowIndex, "")}+AG{ConvertHelpers.ToStringOrDefault(ct12a254.CellTemplate.RowIndex, "")}";
                        sv.Cells[60 + soDongTable1, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = $"AH{ConvertHelpers.ToStringOrDefault(ct12a253.CellTemplate.RowIndex, "")}+AH{ConvertHelpers.ToStringOrDefault(ct12a254.CellTemplate.RowIndex, "")}";
                        sv.Cells[60 + soDongTable1, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = $"AI{ConvertHelpers.ToStringOrDefault(ct12a253.CellTemplate.RowIndex, "")}+AI{ConvertHelpers.ToStringOrDefault(ct12a254.CellTemplate.RowIndex, "")}";
                        sv.Cells[60 + soDongTable1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = $"AJ{ConvertHelpers.ToStringOrDefault(ct12a253.CellTemplate.RowIndex, "")}+AJ{ConvertHelpers.ToStringOrDefault(ct12a254.CellTemplate.RowIndex, "")}";
                        for (var i = 1; i < 9; i++)
                        {
                            for (var j = pl03.Tables[i].Location.DataLocationTemplateRowStart - 1;
                                j < pl03.Tables[i].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[i].RowsValues.Count; j++)
                            {
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                                // Each data row of tables 1 to 8 gets every input column unlocked
                                // and its derived formulas back. The formulas use j + 1 to turn
                                // the 0-based row into an A1 row number. Example: j = 99 gives M =
                                // J100-H100 and Y = V100-R100.
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = $"J{(j + 1).ToString()}-H{(j + 1).ToString()}";
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = $"V{(j + 1).ToString()}-R{(j + 1).ToString()}";
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                                // AF adds the absolute sizes of the row's two differences.
                                // Example: J = 5, H = 8, V = 10 and R = 4 give M = -3, Y = 6 and
                                // AF = 3 + 6 = 9.
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = $"ABS(M{(j + 1).ToString()})+ABS(Y{(j + 1).ToString()})";
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                            }
                        }
                        // Rows 106 to 113 + soDongTable9, except rows 109 and 111, get M, N and R
                        // unlocked again. This loop stops at row 113, so rows 114 to 122, which
                        // the first branch locked, are not unlocked here.
                        for (var i = 106 + soDongTable9; i < 114 + soDongTable9; i++)
                        {
                            if (i == 109 + soDongTable9 || i == 111 + soDongTable9)
                                continue;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }
                        // Column V in rows 106 to 113 is rebuilt and locked. Rows 109 and 111 hold
                        // differences of earlier V cells, and every other row holds the M+N+R sum
                        // of its own row.
                        for (var i = 106 + soDongTable9; i < 114 + soDongTable9; i++)
                        {
                            if (i == 109 + soDongTable9)
                            {
                                // ### and @@@ are placeholders replaced with A1 row numbers. With
                                // soDongTable9 = 0, 0-based row 109 is A1 row 110 and its formula
                                // becomes V107-V109, that is, V of 0-based row 106 minus V of row
                                // 108.
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = $"V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 111 + soDongTable9)
                            {
                                // With soDongTable9 = 0, 0-based row 111 (A1 row 112) gets
                                // V110-V111: the result at row 109 minus the V of row 110.
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = $"V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                // Every other row sums its own M, N and R. Example: with
                                // soDongTable9 = 0, row 106 gets M107+N107+R107.
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = $"M###+N###+R###".Replace("###", (i + 1).ToString());
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                           
                        }
                        // Within the loop over rows 121 to 131, only rows 121 to 125 and 131 are
                        // rewritten. Each of their V cells points at the AN cell of its own row
                        // and is locked.
                        for (var i = 121 + soDongTable9; i < 133 + soDongTable9; i++)
                        {
                            if (i == 121 + soDongTable9 || i == 122 + soDongTable9 || i == 123 + soDongTable9 || i == 124 + soDongTable9 || i == 125 + soDongTable9 || i == 131 + soDongTable9)
                            {
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // Table 9 rows reopen D, M and N with their values kept, while R and V are
                        // reset to 0 and locked.
                        for (var j = pl03.Tables[9].Location.DataLocationTemplateRowStart - 1;
                                  j < pl03.Tables[9].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[9].RowsValues.Count; j++)
                        {
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        // The table 11 area is reopened as in the first branch when row 40 is not
                        // ticked. Rows 220 to 233, except 224 to 226 and 233, have M, N and R
                        // zeroed and unlocked.
                        for (var i = 220 + soDongTable11; i < 234 + soDongTable11; i++)
                        {
                            if (i == 224 + soDongTable11 || i == 225 + soDongTable11 || i == 226 + soDongTable11 || i == 233 + soDongTable11)
                                continue;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }

                        // The eleven listed rows from 175 to 233 are bound back to their AN cells,
                        // exactly as in the first branch when row 40 is not ticked.
                        for (var i = 175 + soDongTable11; i < 234 + soDongTable11; i++)
                        {
                            if ( i == 175 + soDongTable11 || i == 176 + soDongTable11 || i == 190 + soDongTable11 || i == 191 + soDongTable11 ||
                                    i == 206 + soDongTable11 || i == 211 + soDongTable11 || i ==  219 + soDongTable11 || i ==  225 + soDongTable11 || i == 226 + soDongTable11
                                    || i == 227 + soDongTable11 || i == 233 + soDongTable11)
                            {
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }

                        }
                        // Unlike the first branch, this loop blanks D and zeroes M and N as well
                        // as unlocking them, so earlier entries in table 11 are discarded. R stays
                        // 0 and locked.
                        for (var j = pl03.Tables[11].Location.DataLocationTemplateRowStart - 1;
                                 j < pl03.Tables[11].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[11].RowsValues.Count; j++)
                        {
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }

                    }
                    #endregion


                }
                #endregion

                #region Mục 3.6-4-Chỉ tiêu 48-2
                // The X_102 and U_102 boxes on row 100 + soDongTable9 exclude each other: ticking
                // one unticks the other. Unticking either leaves the other unchanged, so both may
                // be empty at once.
                if (idxRow == 100 + soDongTable9 && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        // The false passed to ToBoolOrDefault is the default used when the cell's
                        // value gives no bool. Only a value read as true clears the partner box.
                        if (ConvertHelpers.ToBoolOrDefault(sv.Cells[100 + soDongTable9, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
                            sv.Cells[100 + soDongTable9, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;                        
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sv.Cells[100 + soDongTable9, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
                            sv.Cells[100 + soDongTable9, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;                        
                    }
                }
                // The same exclusion applies to X_141 and U_141 on row 139 + soDongTable10.
                if (idxRow == 139 + soDongTable10 && (idxCol == GeneralFunctions.ArrayCellId("X_141")[0] || idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_141")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sv.Cells[139 + soDongTable10, GeneralFunctions.ArrayCellId("X_141")[0]].Value, false))
                            sv.Cells[139 + soDongTable10, GeneralFunctions.ArrayCellId("U_141")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_141")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sv.Cells[139 + soDongTable10, GeneralFunctions.ArrayCellId("U_141")[0]].Value, false))
                            sv.Cells[139 + soDongTable10, GeneralFunctions.ArrayCellId("X_141")[0]].Value = false;
                    }
                }
                // The same exclusion applies again to X_171 and U_171 on row 169 + soDongTable11.
                if (idxRow == 169 + soDongTable11 && (idxCol == GeneralFunctions.ArrayCellId("X_171")[0] || idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_171")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sv.Cells[169 + soDongTable11, GeneralFunctions.ArrayCellId("X_171")[0]].Value, false))
                            sv.Cells[169 + soDongTable11, GeneralFunctions.ArrayCellId("U_171")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_171")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sv.Cells[169 + soDongTable11, GeneralFunctions.ArrayCellId("U_171")[0]].Value, false))
                            sv.Cells[169 + soDongTable11, GeneralFunctions.ArrayCellId("X_171")[0]].Value = false;
                    }
                }
                // A second pass over the X_102/U_102 click. Its exclusion step repeats the one
                // above. The part after it sets the N column of the table 9 area from the
                // resulting X_102 state.
                if (idxRow == 100 + soDongTable9 && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {

                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sv.Cells[100 + soDongTable9, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
                            sv.Cells[100 + soDongTable9, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                        
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sv.Cells[100 + soDongTable9, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
                            sv.Cells[100 + soDongTable9, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                        
                    }
                    // With X_102 ticked, N is forced to 0 and locked in rows 106 to 113 (except
                    // 109 and 111), in rows 126 to 131 and in every data row of table 9.
                    if (ConvertHelpers.ConvertToBool(sv.Cells[100 + soDongTable9, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                    {
                        for (var i = 106 + soDongTable9; i < 114 + soDongTable9; i++)
                        {
                            if (i == 109 + soDongTable9 || i == 111 + soDongTable9)
                                continue;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (var i = 126 + soDongTable9; i < 132 + soDongTable9; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (var j = pl03.Tables[9].Location.DataLocationTemplateRowStart - 1;
                                 j < pl03.Tables[9].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[9].RowsValues.Count; j++)
                        {
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {

                        // With X_102 unticked, the state of the section III boxes decides. If the
                        // row-40 or row-42 cell in the N_42 column is ticked, N stays 0 and locked
                        // in rows 106 to 113 and in table 9. Rows 126 to 131 are not touched in
                        // this case.
                        if (ConvertHelpers.ConvertToBool(sv.Cells[40 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sv.Cells[42 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (var i = 106 + soDongTable9; i < 114 + soDongTable9; i++)
                            {
                                if (i == 109 + soDongTable9 || i == 111 + soDongTable9)
                                    continue;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (var j = pl03.Tables[9].Location.DataLocationTemplateRowStart - 1;
                                     j < pl03.Tables[9].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[9].RowsValues.Count; j++)
                            {
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }

                        }
                        else
                        {
                            // Otherwise N is unlocked in all three ranges and keeps its current
                            // value, which is 0 if an earlier X_102 pass zeroed it.
                            for (var i = 106 + soDongTable9; i < 114 + soDongTable9; i++)
                            {
                                if (i == 109 + soDongTable9 || i == 111 + soDongTable9)
                                    continue;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (var i = 126 + soDongTable9; i < 132 + soDongTable9; i++)
                            {
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (var j = pl03.Tables[9].Location.DataLocationTemplateRowStart - 1;
                                     j < pl03.Tables[9].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[9].RowsValues.Count; j++)
                            {
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                        }
                    }
                }

                // The X_141/U_141 click reads only X_141, which the exclusion block above has
                // already settled. When X_141 is ticked, N is zeroed and locked in rows 145 to 159
                // + soDongTable10 and in every table 10 data row. Otherwise those N cells are
                // unlocked and keep their values.
                if (idxRow == 139 + soDongTable10 && (idxCol == GeneralFunctions.ArrayCellId("X_141")[0] || idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))
                {
                    if (ConvertHelpers.ConvertToBool(sv.Cells[139 + soDongTable10, GeneralFunctions.ArrayCellId("X_141")[0]].Value))
                    {
                        // Rows 147, 150 and 156 are left out in both branches of this click.
                        for (var i = 145 + soDongTable10; i < 160 + soDongTable10; i++)
                        {
                            if (i == 147 + soDongTable10 || i == 150 + soDongTable10 || i == 156 + soDongTable10)
                                continue;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (var j = pl03.Tables[10].Location.DataLocationTemplateRowStart - 1;
                                 j < pl03.Tables[10].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[10].RowsValues.Count; j++)
                        {
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                    }
                    else
                    {
                        for (var i = 145 + soDongTable10; i < 160 + soDongTable10; i++)
                        {
                            if (i == 147 + soDongTable10 || i == 150 + soDongTable10 || i == 156 + soDongTable10)
                                continue;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        for (var j = pl03.Tables[10].Location.DataLocationTemplateRowStart - 1;
                                 j < pl03.Tables[10].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[10].RowsValues.Count; j++)
                        {
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                    }
                }

                // The X_171 click works the same way for rows 220 to 223 and 228 to 232 +
                // soDongTable11 and for the data rows of table 11. The difference comes when X_171
                // is unticked.
                if (idxRow == 169 + soDongTable11 && (idxCol == GeneralFunctions.ArrayCellId("X_171")[0] || idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))
                {
                    // Rows 224 to 227 are left out of both ranges.
                    if (ConvertHelpers.ConvertToBool(sv.Cells[169 + soDongTable11, GeneralFunctions.ArrayCellId("X_171")[0]].Value))
                    {
                        for (var i = 220 + soDongTable11; i < 224 + soDongTable11; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (var i = 228 + soDongTable11; i < 233 + soDongTable11; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (var j = pl03.Tables[11].Location.DataLocationTemplateRowStart - 1;
                                 j < pl03.Tables[11].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[11].RowsValues.Count; j++)
                        {
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                    }
                    else
                    {
                        // If the row-40 cell in the N_42 column is ticked, the fixed rows stay
                        // zeroed and locked. The table 11 N cells are locked but not reset here.
                        if (ConvertHelpers.ConvertToBool(sv.Cells[40 + soDongTable1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (var i = 220 + soDongTable11; i < 224 + soDongTable11; i++)
                            {
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (var i = 228 + soDongTable11; i < 233 + soDongTable11; i++)
                            {
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (var j = pl03.Tables[11].Location.DataLocationTemplateRowStart - 1;
                                     j < pl03.Tables[11].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[11].RowsValues.Count; j++)
                            {
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }

                        }
                        else
                        {
                            // With neither box steering it, N in all three ranges is set to 0 and
                            // unlocked. Entries are discarded even though the cells become
                            // editable again.
                            for (var i = 220 + soDongTable11; i < 224 + soDongTable11; i++)
                            {
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (var i = 228 + soDongTable11; i < 233 + soDongTable11; i++)
                            {
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (var j = pl03.Tables[11].Location.DataLocationTemplateRowStart - 1;
                                     j < pl03.Tables[11].Location.DataLocationTemplateRowStart - 1 + pl03.Tables[11].RowsValues.Count; j++)
                            {
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and not rethrown. The caller
                // sees a normal return, and the sheet keeps whatever changes were made before the
                // failure.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // Runs on both normal and failing paths, pairing with the SuspendLayout at the
                // start of the try so the spread is laid out again with the changes.
                winFpSpread.ResumeLayout();
            }
        }
    }
}
