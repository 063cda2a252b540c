/*
 * Reacts to the edit of a single cell on one sheet of a FarPoint spreadsheet. It keeps groups of
 * checkboxes consistent with one another, and it locks, unlocks, zeroes or rewrites formulas in
 * the cells that depend on them. Fixed template row numbers become live rows by adding offsets
 * built from the row counts of the sheet's repeating tables. Every block checks whether the edited
 * row and column match its own trigger, so one edit can run several blocks in source order, and
 * each block reads values that earlier blocks may have just written. Layout is suspended for the
 * whole pass, and any exception is logged rather than passed on to the caller.
 */
using System;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.Reflection;
using Newtonsoft.Json;
using System.IO;

using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business 
{
    public partial class SynevelCellPredicateCache
    {
        /// <summary>
        /// idxRow and idxCol are compared directly with sh.Cells indices, so they are the
        /// zero-based position of the cell that was just changed. ToKhaiInfo supplies the sheet
        /// metadata: table sizes, table start rows and static cell paths. The method returns
        /// nothing. All of its effects are writes to cell values, formulas and Locked flags on the
        /// sheet.
        /// </summary>
        public void ApplyPL03CellRules(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // An exception in any block stops every block after it. Cells changed before the
            // failure keep their new values, because nothing is rolled back.
            try
            {
                // The same index selects both the FarPoint sheet and its ToKhaiInfo.SheetInfos
                // entry. The two collections must therefore line up position for position.
                int idxSI = idxPL03_01GDLK_ND132;
                // Paired with ResumeLayout in the finally block, so layout is resumed even when an
                // exception is caught part way through.
                winFpSpread.SuspendLayout();
                SheetView sh = winFpSpread.Sheets[idxSI];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[idxSI];

                // dongIdxStart is the number of rows currently held by table 0. Every template row
                // in the first section is shifted down by this amount. For example, with 3 rows in
                // table 0, template row 38 is found at sheet row 41.
                int dongIdxStart = shInfo.Tables[0].RowsValues.Count;
                int dongIdxEnd = dongIdxStart + shInfo.Tables[1].RowsValues.Count - 1;
                // Each later anchor adds the next table's row count minus one to the previous
                // anchor. With tables 0 to 3 holding 3, 2, 1 and 4 rows, the anchors are
                // dongIdxStart=3, dongIdxEnd=4, dongIdxStart_2=4 and dongIdxEnd_2=7. At least
                // twelve tables must exist, or the indexer throws and the catch logs it.
                int dongIdxStart_2 = dongIdxEnd + shInfo.Tables[2].RowsValues.Count - 1;
                int dongIdxEnd_2 = dongIdxStart_2 + shInfo.Tables[3].RowsValues.Count - 1;
                int dongIdxStart_3 = dongIdxEnd_2 + shInfo.Tables[4].RowsValues.Count - 1;
                int dongIdxEnd_3 = dongIdxStart_3 + shInfo.Tables[5].RowsValues.Count - 1;
                int dongIdxStart_4 = dongIdxEnd_3 + shInfo.Tables[6].RowsValues.Count - 1;
                int dongIdxEnd_4 = dongIdxStart_4 + shInfo.Tables[7].RowsValues.Count - 1;
                int dongIdxStart_5 = dongIdxEnd_4 + shInfo.Tables[8].RowsValues.Count - 1;
                int dongIdxEnd_5 = dongIdxStart_5 + shInfo.Tables[9].RowsValues.Count - 1;
                int dongIdxStart_6 = dongIdxEnd_5 + shInfo.Tables[10].RowsValues.Count - 1;
                int dongIdxEnd_6 = dongIdxStart_6 + shInfo.Tables[11].RowsValues.Count - 1;

                // Runs when the checkbox at template row 38 is edited. In this file the column is
                // always the first element returned by GeneralFunctions.ArrayCellId for the given
                // cell id.
                if (idxRow == 38 + dongIdxStart && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    // The new state of row 38 is copied into row 37 in the same column, so the two
                    // rows always carry the same flag after this edit.
                    var val = ConvertHelpers.ConvertToBool(sh.Cells[38 + dongIdxStart, GeneralFunctions.ArrayCellId("N_40")[0]].Value);
                    sh.Cells[37 + dongIdxStart, GeneralFunctions.ArrayCellId("N_40")[0]].Value = val;
                }
                // Runs for an edit on any of rows 40 to 45, but only when the edited column equals
                // the N_44 column.
                if ((idxRow == 42 + dongIdxStart || idxRow == 41 + dongIdxStart || idxRow == 40 + dongIdxStart ||idxRow == 43 + dongIdxStart || idxRow == 44 + dongIdxStart || idxRow == 45 + dongIdxStart) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                { 
                    var val40 = ConvertHelpers.ConvertToBool(sh.Cells[40 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value);
                    var val41 = ConvertHelpers.ConvertToBool(sh.Cells[41 + dongIdxStart, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    var val42 = ConvertHelpers.ConvertToBool(sh.Cells[42 + dongIdxStart, GeneralFunctions.ArrayCellId("N_44")[0]].Value);
                    var val43 = ConvertHelpers.ConvertToBool(sh.Cells[43 + dongIdxStart, GeneralFunctions.ArrayCellId("N_45")[0]].Value);
                    var val44 = ConvertHelpers.ConvertToBool(sh.Cells[44 + dongIdxStart, GeneralFunctions.ArrayCellId("N_46")[0]].Value);
                    var val45 = ConvertHelpers.ConvertToBool(sh.Cells[45 + dongIdxStart, GeneralFunctions.ArrayCellId("N_47")[0]].Value);
                    // Row 39 becomes the logical OR of rows 40 to 45. For example, if rows 40 to
                    // 44 are false and row 45 is true, the ternary falls through to val45 and row
                    // 39 becomes true. The blocks below may clear some of these rows afterwards,
                    // so row 39 reflects the values as they stood before those clears.
                    sh.Cells[39 + dongIdxStart, GeneralFunctions.ArrayCellId("N_41")[0]].Value = ((val40 || val41 || val42 || val43 || val44) ? true : val45);
                }

                #region AnMuc_III_IV_ND132
                // AnMucIII_IV_ND132 is called with the row 38 checkbox position, the sheet and the
                // offset. This happens after the copy into row 37 and before any of rows 39 to 45
                // are cleared.
                if (idxRow == 38 + dongIdxStart && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    AnMucIII_IV_ND132(38 + dongIdxStart, GeneralFunctions.ArrayCellId("N_40")[0], sh, dongIdxStart);
                }
                // Ticking row 38 clears every checkbox from row 39 to row 45. Unticking it leaves
                // those rows unchanged.
                if (idxRow == 38 + dongIdxStart && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sh.Cells[38 + dongIdxStart, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                    {
                        sh.Cells[39 + dongIdxStart, GeneralFunctions.ArrayCellId("N_41")[0]].Value = false;
                        sh.Cells[40 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sh.Cells[41 + dongIdxStart, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sh.Cells[42 + dongIdxStart, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sh.Cells[43 + dongIdxStart, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sh.Cells[44 + dongIdxStart, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sh.Cells[45 + dongIdxStart, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }

                // Ticking row 40 makes it exclusive. Rows 37, 38 and 41 to 45 are all cleared, and
                // then AnMucIII_IV_ND132 is called again for the row 38 cell so it sees the
                // cleared state.
                if (idxRow == 40 + dongIdxStart && idxCol == GeneralFunctions.ArrayCellId("N_42")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sh.Cells[40 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        sh.Cells[37 + dongIdxStart, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sh.Cells[38 + dongIdxStart, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sh.Cells[41 + dongIdxStart, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sh.Cells[42 + dongIdxStart, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sh.Cells[43 + dongIdxStart, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sh.Cells[44 + dongIdxStart, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sh.Cells[45 + dongIdxStart, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        AnMucIII_IV_ND132(38 + dongIdxStart, GeneralFunctions.ArrayCellId("N_40")[0], sh, dongIdxStart);
                    }
                }

                // Ticking row 41 follows the same pattern. Row 40, rows 37 and 38, and rows 42 to
                // 45 are cleared before AnMucIII_IV_ND132 is called.
                if (idxRow == 41 + dongIdxStart && idxCol == GeneralFunctions.ArrayCellId("N_43")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sh.Cells[41 + dongIdxStart, GeneralFunctions.ArrayCellId("N_43")[0]].Value))
                    {
                        sh.Cells[40 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sh.Cells[37 + dongIdxStart, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sh.Cells[38 + dongIdxStart, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sh.Cells[42 + dongIdxStart, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sh.Cells[43 + dongIdxStart, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sh.Cells[44 + dongIdxStart, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sh.Cells[45 + dongIdxStart, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        AnMucIII_IV_ND132(38 + dongIdxStart, GeneralFunctions.ArrayCellId("N_40")[0], sh, dongIdxStart);
                    }
                }

                // Ticking row 42 clears only its peers, rows 40, 41, 37 and 38. Rows 43 to 45 keep
                // their values, so they can stay ticked only while row 42 is ticked.
                if (idxRow == 42 + dongIdxStart && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sh.Cells[42 + dongIdxStart, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        sh.Cells[40 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sh.Cells[41 + dongIdxStart, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sh.Cells[37 + dongIdxStart, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sh.Cells[38 + dongIdxStart, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        AnMucIII_IV_ND132(38 + dongIdxStart, GeneralFunctions.ArrayCellId("N_40")[0], sh, dongIdxStart);
                    }
                    else
                    {
                        // Unticking row 42 also clears rows 43 to 45. Row 39 is then recomputed
                        // from rows 40 and 41 alone, which overwrites the six-row OR written
                        // earlier in this pass.
                        sh.Cells[43 + dongIdxStart, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sh.Cells[44 + dongIdxStart, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sh.Cells[45 + dongIdxStart, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        sh.Cells[39 + dongIdxStart, GeneralFunctions.ArrayCellId("N_41")[0]].Value = ConvertHelpers.ConvertToBool(sh.Cells[40 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sh.Cells[41 + dongIdxStart, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    }
                }

                // Fires for rows 43 to 45 when the edited column equals the N_44 column. The check
                // reads the three checkboxes themselves, so the block acts when any one of them is
                // ticked after the edit.
                if ((idxRow == 43 + dongIdxStart || idxRow == 44 + dongIdxStart || idxRow == 45 + dongIdxStart) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sh.Cells[43 + dongIdxStart, GeneralFunctions.ArrayCellId("N_45")[0]].Value) || ConvertHelpers.ConvertToBool(sh.Cells[44 + dongIdxStart, GeneralFunctions.ArrayCellId("N_46")[0]].Value) || ConvertHelpers.ConvertToBool(sh.Cells[45 + dongIdxStart, GeneralFunctions.ArrayCellId("N_47")[0]].Value))
                    {
                        sh.Cells[40 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sh.Cells[41 + dongIdxStart, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sh.Cells[37 + dongIdxStart, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sh.Cells[38 + dongIdxStart, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        // Ticking any of rows 43 to 45 forces row 42 to true. This keeps the rule
                        // from the row 42 block that these rows require row 42.
                        sh.Cells[42 + dongIdxStart, GeneralFunctions.ArrayCellId("N_44")[0]].Value = true;
                        AnMucIII_IV_ND132(38 + dongIdxStart, GeneralFunctions.ArrayCellId("N_40")[0], sh, dongIdxStart);
                    }
                }

                // This block covers every row from 38 to 45 in the N_44 column, so it runs after
                // the checkbox blocks above have settled the values it reads.
                if (idxRow >= 38 + dongIdxStart && idxRow <= 45 + dongIdxStart && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    // XoaDLIII_IV_ND132 is called first, with the row 38 cell and ToKhaiInfo.
                    // Everything after it reads the sheet as that call leaves it.
                    XoaDLIII_IV_ND132(38 + dongIdxStart, GeneralFunctions.ArrayCellId("N_40")[0], sh, dongIdxStart, ToKhaiInfo);
                    // The branch depends on row 40 in the N_42 column, or row 42 read in the N_42
                    // column. If either is true, the detail tables lose their computed columns;
                    // otherwise the else branch restores them.
                    if (ConvertHelpers.ConvertToBool(sh.Cells[40 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sh.Cells[42 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // These two static cells are located by their exact path string. If Find
                        // yields null, reading CellTemplate throws, the catch logs it, and the
                        // rest of the method is skipped.
                        var cellPath1 = shInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                        var cellPath2 = shInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                        // Row 60 in columns AG to AJ becomes the sum of the two static rows. For
                        // example, with RowIndex values 61 and 62, AG gets the formula
                        // "AG61+AG62". The column helper's result is reduced by one because
                        // sh.Cells uses zero-based columns.
                        sh.Cells[60 + dongIdxStart, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(cellPath1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellPath2.CellTemplate.RowIndex));
                        sh.Cells[60 + dongIdxStart, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(cellPath1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellPath2.CellTemplate.RowIndex));
                        sh.Cells[60 + dongIdxStart, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(cellPath1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellPath2.CellTemplate.RowIndex));
                        sh.Cells[60 + dongIdxStart, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}", ConvertHelpers.ToStringOrDefault(cellPath1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellPath2.CellTemplate.RowIndex));
                        // Tables 1 to 8 are visited. Each table's rows start at
                        // DataLocationTemplateRowStart minus one and run for RowsValues.Count
                        // rows, so an empty table is skipped.
                        for (int t = 1; t < 9; t++)
                        {
                            for (int v = shInfo.Tables[t].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[t].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[t].RowsValues.Count; v++)
                            {
                                // In this mode the per-row difference formulas in M, Y and AF are
                                // removed. H, R and AG to AK are opened for input, and J, N, V and
                                // AB are locked.
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "";
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                            }
                        }
                        bool valOption = ConvertHelpers.ConvertToBool(sh.Cells[100 + dongIdxStart_5, HTKKFile.ColumnLettersToIndex("U") - 1].Value);
                        // Only an edit of row 40 itself, with row 40 ticked, reshapes the section
                        // anchored at dongIdxStart_5.
                        if (ConvertHelpers.ConvertToBool(sh.Cells[40 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + dongIdxStart)
                        {
                            // Covers rows 106 to 122 of the section, skipping rows 109 and 111. In
                            // each remaining row, columns M, N and R lose their formulas and are
                            // locked.
                            for (var j = 106 + dongIdxStart_5; j < 123 + dongIdxStart_5; j++)
                            {
                                if (j == 109 + dongIdxStart_5 || j == 111 + dongIdxStart_5)
                                {
                                }
                                else
                                {
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                }
                            }
                            // Rows 106 to 131 have their V formulas removed and V unlocked, so V
                            // takes typed values instead of computed ones.
                            for (var j = 106 + dongIdxStart_5; j < 132 + dongIdxStart_5; j++)
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            // Every row of table 9 is blanked in D and zeroed in M, N, R and V,
                            // and all five columns are locked.
                            for (int v = shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[9].RowsValues.Count; v++)
                            {
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // When row 42 is ticked and the edit came from rows 42 to 45, the same
                        // section is reshaped differently from the row 40 case. No rows are
                        // skipped in 106 to 122, and table 9 keeps D and V open while M, N and R
                        // are zeroed and locked.
                        if (ConvertHelpers.ConvertToBool(sh.Cells[42 + dongIdxStart, GeneralFunctions.ArrayCellId("N_44")[0]].Value) && (idxRow == 42 + dongIdxStart || idxRow == 43 + dongIdxStart || idxRow == 44 + dongIdxStart || idxRow == 45 + dongIdxStart))
                        {
                            for (var j = 106 + dongIdxStart_5; j < 123 + dongIdxStart_5; j++)
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                            for (var j = 106 + dongIdxStart_5; j < 132 + dongIdxStart_5; j++)
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            for (int v = shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[9].RowsValues.Count; v++)
                            {
                                // Unlike the row 40 case, D keeps its current text and is only
                                // unlocked.
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }
                        // For a row 40 edit with row 40 ticked, the section anchored at
                        // dongIdxStart_6 is also closed. Rows 220 to 233 zero and lock M, R and N,
                        // except rows 224, 225, 226 and 233.
                        if (ConvertHelpers.ConvertToBool(sh.Cells[40 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + dongIdxStart)
                        {
                            for (var j = 220 + dongIdxStart_6; j < 234 + dongIdxStart_6; j++)
                            {
                                if (j == 224 + dongIdxStart_6 || j == 225 + dongIdxStart_6 || j == 226 + dongIdxStart_6 || j == 233 + dongIdxStart_6)
                                {
                                }
                                else
                                {
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                }
                            }
                            // Rows 175 to 233 lose their V formulas and V is unlocked. This also
                            // affects the rows that the non-row-40 path gives "AN" formulas.
                            for (var j = 175 + dongIdxStart_6; j < 234 + dongIdxStart_6; j++)
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            // Table 11 is blanked in D, zeroed in M, N and R, and all four columns
                            // are locked.
                            for (int v = shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[11].RowsValues.Count; v++)
                            {
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                        // Row 40 being false here means this branch was reached through the second
                        // condition of the check above. The dongIdxStart_6 section is reopened: M,
                        // N and R are zeroed and unlocked on the same rows the row 40 case locks.
                        if (ConvertHelpers.ConvertToBool(sh.Cells[40 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value) == false)
                        {
                            for (var j = 220 + dongIdxStart_6; j < 234 + dongIdxStart_6; j++)
                            {
                                if (j == 224 + dongIdxStart_6 || j == 225 + dongIdxStart_6 || j == 226 + dongIdxStart_6 || j == 233 + dongIdxStart_6)
                                {
                                }
                                else
                                {
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                }
                            }
                            for (var j = 175 + dongIdxStart_6; j < 234 + dongIdxStart_6; j++)
                            {
                                // Only these eleven rows between 175 and 233 get a V formula. The
                                // other V cells keep whatever formula or value they already have.
                                if (j == 175 + dongIdxStart_6 || j == 176 + dongIdxStart_6 || j == 190 + dongIdxStart_6 || j == 191 + dongIdxStart_6 || j == 206 + dongIdxStart_6 || j == 211 + dongIdxStart_6 || j == 219 + dongIdxStart_6 || j == 225 + dongIdxStart_6 || j == 226 + dongIdxStart_6 || j == 227 + dongIdxStart_6 || j == 233 + dongIdxStart_6)
                                {
                                    // The formula points V at the AN cell of the same row,
                                    // converted to a one-based row number. For example, with
                                    // dongIdxStart_6 = 5, j = 180 gives "AN181".
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (j + 1).ToString();
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                            }
                            for (int v = shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[11].RowsValues.Count; v++)
                            {
                                // Table 11 unlocks D, M and N without changing their values. R is
                                // zeroed and locked.
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                    }
                    else
                    {
                        // This branch runs when neither flag is set. Row 59 opens columns H and R,
                        // and the row 60 totals are rebuilt the same way as in the other branch.
                        sh.Cells[59 + dongIdxStart, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                        sh.Cells[59 + dongIdxStart, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        var cellPath1 = shInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                        var cellPath2 = shInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                        sh.Cells[60 + dongIdxStart, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(cellPath1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellPath2.CellTemplate.RowIndex));
                        sh.Cells[60 + dongIdxStart, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(cellPath1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellPath2.CellTemplate.RowIndex));
                        sh.Cells[60 + dongIdxStart, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(cellPath1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellPath2.CellTemplate.RowIndex));
                        sh.Cells[60 + dongIdxStart, HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}", ConvertHelpers.ToStringOrDefault(cellPath1.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellPath2.CellTemplate.RowIndex));
                        // Tables 1 to 8 get their row formulas back and every input column is
                        // unlocked. This is the counterpart of the locking loop in the branch
                        // above.
                        for (int t = 1; t < 9; t++)
                        {
                            for (int v = shInfo.Tables[t].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[t].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[t].RowsValues.Count; v++)
                            {
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                                // Each formula uses v + 1 because spreadsheet formulas count rows
                                // from one while v counts from zero. For example, v = 70 gives
                                // "J71-H71" in M and "V71-R71" in Y.
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (v + 1).ToString());
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (v + 1).ToString());
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                                // AF adds the absolute values of the two differences. For example,
                                // with M = -5 and Y = 3, AF shows 8.
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (v + 1).ToString());
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                            }
                        }
                        // Rows 106 to 113 unlock M, N and R, except rows 109 and 111, which are
                        // the rows the next loop turns into subtotal formulas.
                        for (var j = 106 + dongIdxStart_5; j < 114 + dongIdxStart_5; j++)
                        {
                            if (j == 109 + dongIdxStart_5 || j == 111 + dongIdxStart_5)
                            {
                            }
                            else
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }
                        }
                        // V in rows 106 to 113 is formula-driven and locked. Rows 109 and 111 hold
                        // differences; every other row sums M, N and R of its own row.
                        for (var j = 106 + dongIdxStart_5; j < 114 + dongIdxStart_5; j++)
                        {
                            if (j == 109 + dongIdxStart_5)
                            {
                                // With dongIdxStart_5 = 10, j = 119, and the template is filled as
                                // "V117-V119".
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (j - 2).ToString()).Replace("@@@", j.ToString());
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (j == 111 + dongIdxStart_5)
                            {
                                // With dongIdxStart_5 = 10, j = 121, and the template becomes
                                // "V120-V121".
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (j - 1).ToString()).Replace("@@@", j.ToString());
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                // All three placeholders take the same one-based row. For example,
                                // j = 116 produces "M117+N117+R117".
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (j + 1).ToString());
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // Of rows 121 to 132, only rows 121 to 125 and 131 get a V formula
                        // pointing at their AN cell. For example, j = 141 with dongIdxStart_5 = 10
                        // gives "AN142".
                        for (var j = 121 + dongIdxStart_5; j < 133 + dongIdxStart_5; j++)
                        {
                            if (j == 121 + dongIdxStart_5 || j == 122 + dongIdxStart_5 || j == 123 + dongIdxStart_5 || j == 124 + dongIdxStart_5 || j == 125 + dongIdxStart_5 || j == 131 + dongIdxStart_5)
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (j + 1).ToString();
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // Table 9 opens D, M and N for input. R and V are zeroed and locked.
                        for (int v = shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[9].RowsValues.Count; v++)
                        {
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        // The dongIdxStart_6 section is reopened the same way as when row 40 is
                        // false in the branch above. Rows 224, 225, 226 and 233 are again left
                        // untouched.
                        for (var j = 220 + dongIdxStart_6; j < 234 + dongIdxStart_6; j++)
                        {
                            if (j == 224 + dongIdxStart_6 || j == 225 + dongIdxStart_6 || j == 226 + dongIdxStart_6 || j == 233 + dongIdxStart_6)
                            {
                            }
                            else
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }
                        }
                        // This applies the same eleven "AN" formulas to column V as in the branch
                        // above, so both paths end with identical V formulas on these rows.
                        for (var j = 175 + dongIdxStart_6; j < 234 + dongIdxStart_6; j++)
                        {
                            if (j == 175 + dongIdxStart_6 || j == 176 + dongIdxStart_6 || j == 190 + dongIdxStart_6 || j == 191 + dongIdxStart_6 || j == 206 + dongIdxStart_6 || j == 211 + dongIdxStart_6 || j == 219 + dongIdxStart_6 || j == 225 + dongIdxStart_6 || j == 226 + dongIdxStart_6 || j == 227 + dongIdxStart_6 || j == 233 + dongIdxStart_6)
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (j + 1).ToString();
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // Table 11 is fully reset. D is blanked and M and N are zeroed, with all
                        // three unlocked, and R is zeroed and locked.
                        for (int v = shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[11].RowsValues.Count; v++)
                        {
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                }
                // The X_102 and U_102 cells on row 100 of the dongIdxStart_5 section act as a
                // pair. Ticking one clears the other, and unticking one leaves the other as it is.
                if (idxRow == 100 + dongIdxStart_5 && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        // ToBoolOrDefault is passed false as its default. For example, ticking
                        // X_102 while U_102 is ticked sets U_102 to false.
                        if (ConvertHelpers.ToBoolOrDefault(sh.Cells[100 + dongIdxStart_5, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false)) sh.Cells[100 + dongIdxStart_5, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sh.Cells[100 + dongIdxStart_5, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false)) sh.Cells[100 + dongIdxStart_5, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }
                }
                // The same pairing applies to X_141 and U_141. This row is anchored on
                // dongIdxEnd_5 rather than a start anchor.
                if (idxRow == 139 + dongIdxEnd_5 && (idxCol == GeneralFunctions.ArrayCellId("X_141")[0] || idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_141")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sh.Cells[139 + dongIdxEnd_5, GeneralFunctions.ArrayCellId("X_141")[0]].Value, false)) sh.Cells[139 + dongIdxEnd_5, GeneralFunctions.ArrayCellId("U_141")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_141")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sh.Cells[139 + dongIdxEnd_5, GeneralFunctions.ArrayCellId("U_141")[0]].Value, false)) sh.Cells[139 + dongIdxEnd_5, GeneralFunctions.ArrayCellId("X_141")[0]].Value = false;
                    }
                }
                // The same pairing applies to X_171 and U_171 on row 169 of the dongIdxStart_6
                // section.
                if (idxRow == 169 + dongIdxStart_6 && (idxCol == GeneralFunctions.ArrayCellId("X_171")[0] || idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_171")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sh.Cells[169 + dongIdxStart_6, GeneralFunctions.ArrayCellId("X_171")[0]].Value, false)) sh.Cells[169 + dongIdxStart_6, GeneralFunctions.ArrayCellId("U_171")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_171")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sh.Cells[169 + dongIdxStart_6, GeneralFunctions.ArrayCellId("U_171")[0]].Value, false)) sh.Cells[169 + dongIdxStart_6, GeneralFunctions.ArrayCellId("X_171")[0]].Value = false;
                    }
                }

                // This block runs the row 100 pairing once more and then uses the settled X_102
                // value to decide whether column N of the dongIdxStart_5 section is open.
                if (idxRow == 100 + dongIdxStart_5 && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sh.Cells[100 + dongIdxStart_5, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false)) sh.Cells[100 + dongIdxStart_5, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sh.Cells[100 + dongIdxStart_5, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false)) sh.Cells[100 + dongIdxStart_5, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }
                    // When X_102 is ticked, N is zeroed and locked on rows 106 to 113 (except 109
                    // and 111), on rows 126 to 131, and on every row of table 9.
                    if (ConvertHelpers.ConvertToBool(sh.Cells[100 + dongIdxStart_5, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                    {
                        for (var j = 106 + dongIdxStart_5; j < 114 + dongIdxStart_5; j++)
                        {
                            if (j == 109 + dongIdxStart_5 || j == 111 + dongIdxStart_5)
                            {
                            }
                            else
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (var j = 126 + dongIdxStart_5; j < 132 + dongIdxStart_5; j++)
                        {
                            sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int v = shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[9].RowsValues.Count; v++)
                        {
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // When X_102 is unticked, the same flags used at the start of the large
                        // block decide the outcome. If either is set, N stays zeroed and locked on
                        // rows 106 to 113 and in table 9, while rows 126 to 131 are left as they
                        // are.
                        if (ConvertHelpers.ConvertToBool(sh.Cells[40 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sh.Cells[42 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (var j = 106 + dongIdxStart_5; j < 114 + dongIdxStart_5; j++)
                            {
                                if (j == 109 + dongIdxStart_5 || j == 111 + dongIdxStart_5)
                                {
                                }
                                else
                                {
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                }
                            }
                            for (int v = shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[9].RowsValues.Count; v++)
                            {
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // Otherwise N is only unlocked on those rows and in table 9. Existing
                            // values are kept, so zeroes written while the box was ticked remain
                            // until the user edits them.
                            for (var j = 106 + dongIdxStart_5; j < 114 + dongIdxStart_5; j++)
                            {
                                if (j == 109 + dongIdxStart_5 || j == 111 + dongIdxStart_5)
                                {
                                }
                                else sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (var j = 126 + dongIdxStart_5; j < 132 + dongIdxStart_5; j++)
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (int v = shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[9].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[9].RowsValues.Count; v++)
                            {
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
                // X_141 controls column N on rows 145 to 159 of the dongIdxEnd_5 section, and in
                // table 10. This decision does not depend on the row 40 or row 42 flags.
                if (idxRow == 139 + dongIdxEnd_5 && (idxCol == GeneralFunctions.ArrayCellId("X_141")[0] || idxCol == GeneralFunctions.ArrayCellId("U_141")[0]))
                {
                    // When X_141 is ticked, N is zeroed and locked on every row in range except
                    // 147, 150 and 156, and on every row of table 10.
                    if (ConvertHelpers.ConvertToBool(sh.Cells[139 + dongIdxEnd_5, GeneralFunctions.ArrayCellId("X_141")[0]].Value))
                    {
                        for (var j = 145 + dongIdxEnd_5; j < 160 + dongIdxEnd_5; j++)
                        {
                            if (j == 147 + dongIdxEnd_5 || j == 150 + dongIdxEnd_5 || j == 156 + dongIdxEnd_5)
                            {
                            }
                            else
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int v = shInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[10].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[10].RowsValues.Count; v++)
                        {
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // When X_141 is unticked, the same cells are unlocked without their values
                        // being reset.
                        for (var j = 145 + dongIdxEnd_5; j < 160 + dongIdxEnd_5; j++)
                        {
                            if (j == 147 + dongIdxEnd_5 || j == 150 + dongIdxEnd_5 || j == 156 + dongIdxEnd_5)
                            {
                            }
                            else sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        for (int v = shInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[10].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[10].RowsValues.Count; v++)
                        {
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
                // X_171 controls column N on rows 220 to 224 and 228 to 232 of the dongIdxStart_6
                // section, and in table 11.
                if (idxRow == 169 + dongIdxStart_6 && (idxCol == GeneralFunctions.ArrayCellId("X_171")[0] || idxCol == GeneralFunctions.ArrayCellId("U_171")[0]))
                {
                    if (ConvertHelpers.ConvertToBool(sh.Cells[169 + dongIdxStart_6, GeneralFunctions.ArrayCellId("X_171")[0]].Value))
                    {
                        // The first loop stops before row 225, so rows 225 to 227 and row 233 keep
                        // their N values and lock state.
                        for (var j = 220 + dongIdxStart_6; j < 225 + dongIdxStart_6; j++)
                        {
                            sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (var j = 228 + dongIdxStart_6; j < 233 + dongIdxStart_6; j++)
                        {
                            sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int v = shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[11].RowsValues.Count; v++)
                        {
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // When X_171 is unticked, row 40 decides the outcome. If it is ticked, N
                        // stays zeroed and locked, although this loop covers only rows 220 to 223.
                        if (ConvertHelpers.ConvertToBool(sh.Cells[40 + dongIdxStart, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (var j = 220 + dongIdxStart_6; j < 224 + dongIdxStart_6; j++)
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            for (var j = 228 + dongIdxStart_6; j < 233 + dongIdxStart_6; j++)
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                            // Here table 11 keeps its N values and only becomes locked.
                            for (int v = shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[11].RowsValues.Count; v++)
                            {
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // When row 40 is not ticked, N is zeroed and unlocked on rows 220 to
                            // 223, rows 228 to 232, and every row of table 11.
                            for (var j = 220 + dongIdxStart_6; j < 224 + dongIdxStart_6; j++)
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (var j = 228 + dongIdxStart_6; j < 233 + dongIdxStart_6; j++)
                            {
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sh.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (int v = shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; v < (shInfo.Tables[11].Location.DataLocationTemplateRowStart - 1) + shInfo.Tables[11].RowsValues.Count; v++)
                            {
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sh.Cells[v, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The exception is logged with the method name and not rethrown. The caller sees a
                // normal return even though some blocks may not have run.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // This runs after both a normal pass and a caught exception, so the spreadsheet
                // never stays with its layout suspended.
                winFpSpread.ResumeLayout();
            }
        }
    }
}
