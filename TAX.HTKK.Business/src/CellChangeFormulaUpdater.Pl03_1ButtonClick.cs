/*
 * Keeps one FarPoint sheet consistent after a single cell edit. It reacts to checkbox-like flags
 * and their knock-on effects, switching values, formulas and locks across dependent row ranges.
 * Fixed template row numbers are shifted by offsets built from the row counts of the sheet's
 * growable tables, and the edited row and column are compared against those shifted positions. The
 * rule blocks are independent ifs run top to bottom, so one edit can trigger several of them, and
 * later blocks read cells that earlier blocks have just written. Sheet layout is suspended for the
 * whole pass, and any exception is logged instead of propagating.
 */
namespace TAX.HTKK.Business
{
    public partial class CellChangeFormulaUpdater
    {
        /// <summary>
        /// Handles one edited cell, given as zero-based idxRow and idxCol, on the sheet chosen by
        /// idxPL03_01GDLK_ND132. ToKhaiInfo supplies the table row counts, template start rows and
        /// static cell paths used for the row arithmetic. Every change is written straight into
        /// sheet cells and nothing is returned. Because the blocks below are separate ifs rather
        /// than an else-if chain, reordering them changes which values later blocks see.
        /// </summary>
        public void ButtonClick_2(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The same index selects both the spreadsheet sheet and the matching SheetInfos
                // entry. The two collections must therefore be in the same order, or the offsets
                // computed from the metadata will not match the rows shown on the sheet.
                int idxMuc_PL03_01GDLK_ND132 = idxPL03_01GDLK_ND132;
                // Paired with ResumeLayout in the finally block so the many cell writes below are
                // applied as one batch. Because this call sits inside try, the finally block
                // resumes layout even when a later line throws.
                winFpSpread.SuspendLayout();
                FarPoint.Win.Spread.SheetView sheetPL03_01 = winFpSpread.Sheets[idxMuc_PL03_01GDLK_ND132];
                // PL0301Info holds the table and static-cell metadata for this sheet. Tables must
                // hold at least twelve entries, because indexes up to 11 are read below. A shorter
                // list throws, and the exception ends in the catch block.
                Utilities.Entity.HTKKCMCSheetInfo PL0301Info = ToKhaiInfo.SheetInfos[idxMuc_PL03_01GDLK_ND132];
                // Each offset shifts a fixed template row by the extra rows of the tables above
                // it. OFFSET_290A is table 0's full row count, while each later offset adds its
                // table's count minus one, so a table holding a single row adds nothing. Example:
                // tables 0, 1 and 2 with 1, 1 and 3 rows give OFFSET_290A = 1, OFFSET_290B = 1 + 1
                // - 1 = 1 and OFFSET_290C = 1 + 3 - 1 = 3.
                int OFFSET_290A = PL0301Info.Tables[0].RowsValues.Count;
                int OFFSET_290B = (OFFSET_290A + PL0301Info.Tables[1].RowsValues.Count) - 1;
                int OFFSET_290C = (OFFSET_290B + PL0301Info.Tables[2].RowsValues.Count) - 1;
                int OFFSET_290D = (OFFSET_290C + PL0301Info.Tables[3].RowsValues.Count) - 1;
                int OFFSET_294D1 = (OFFSET_290D + PL0301Info.Tables[4].RowsValues.Count) - 1;
                int OFFSET_294D2 = (OFFSET_294D1 + PL0301Info.Tables[5].RowsValues.Count) - 1;
                int OFFSET_294DK = (OFFSET_294D2 + PL0301Info.Tables[6].RowsValues.Count) - 1;
                int OFFSET_294E = (OFFSET_294DK + PL0301Info.Tables[7].RowsValues.Count) - 1;
                // Of the chain, only OFFSET_290A, OFFSET_294G1, OFFSET_294G2 and OFFSET_294K shift
                // rows directly below; the other offsets only feed the next sum. OFFSET_294G1
                // shifts rows 100 to 132, OFFSET_294G2 shifts rows 139 to 159, and OFFSET_294K
                // shifts rows 169 and later. Each offset depends on all tables before it, so
                // adding rows to table 2 moves every later group.
                int OFFSET_294G1 = (OFFSET_294E + PL0301Info.Tables[8].RowsValues.Count) - 1;
                int OFFSET_294G2 = (OFFSET_294G1 + PL0301Info.Tables[9].RowsValues.Count) - 1;
                int OFFSET_294K = (OFFSET_294G2 + PL0301Info.Tables[10].RowsValues.Count) - 1;
                // ArrayCellId is called with a cell id, and only the first element of its result
                // is compared with idxCol, so that element acts as the column index. This block
                // fires only when the row-38 N_40 cell itself was edited.
                if (idxRow == 38 + OFFSET_290A && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    // The row-38 flag is converted to bool and copied into row 37 of the same
                    // column, so the two cells hold the same boolean after this edit.
                    bool pNgayTT = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[38 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_40")[0]].Value);
                    sheetPL03_01.Cells[37 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_40")[0]].Value = pNgayTT;
                }

                // An edit on rows 40 to 45 in the N_44 column recomputes the row-39 N_41 flag as
                // the OR of six flags. Each of the six is read from its own row and column pair,
                // from row 40 N_42 through row 45 N_47. Later blocks may overwrite row 39 again
                // during the same call.
                if (((idxRow == 42 + OFFSET_290A) || (idxRow == 41 + OFFSET_290A) || (idxRow == 40 + OFFSET_290A) || (idxRow == 43 + OFFSET_290A) || (idxRow == 44 + OFFSET_290A) || (idxRow == 45 + OFFSET_290A)) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    bool isf = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[40 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value);
                    bool isn = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[41 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    bool ist = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[42 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_44")[0]].Value);
                    bool isap = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[43 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_45")[0]].Value);
                    bool isehb = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[44 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_46")[0]].Value);
                    bool isck = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[45 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_47")[0]].Value);
                    // Example: if only row 43's N_45 flag is true, row 39 becomes true; if all six
                    // flags are false, it becomes false.
                    sheetPL03_01.Cells[39 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_41")[0]].Value = isf || isn || ist || isap || isehb || isck;
                }

                // ToggleSectionIIIIVRows receives the row-38 N_40 coordinates, the sheet and
                // OFFSET_290A. It runs before the next block resets rows 39 to 45, so any value it
                // reads there is still the pre-reset one.
                if (idxRow == 38 + OFFSET_290A && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    ToggleSectionIIIIVRows(38 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_40")[0], sheetPL03_01, OFFSET_290A);
                }

                // Checking row 38's N_40 flag makes it exclusive with rows 39 to 45: all seven
                // flags there are set to false. Unchecking row 38 leaves them as they are.
                if (idxRow == 38 + OFFSET_290A && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[38 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                    {
                        sheetPL03_01.Cells[39 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_41")[0]].Value = false;
                        sheetPL03_01.Cells[40 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheetPL03_01.Cells[41 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheetPL03_01.Cells[42 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheetPL03_01.Cells[43 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheetPL03_01.Cells[44 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheetPL03_01.Cells[45 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }

                // Turning on row 40's N_42 flag clears the flags at rows 37, 38 and 41 to 45,
                // leaving row 40 as the only set choice among them. ToggleSectionIIIIVRows then
                // receives the row-38 coordinates, and by then that cell has just been set to
                // false. Turning row 40 off changes nothing in this block.
                if (idxRow == 40 + OFFSET_290A && idxCol == GeneralFunctions.ArrayCellId("N_42")[0])
                {
                    if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[40 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        sheetPL03_01.Cells[37 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sheetPL03_01.Cells[38 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sheetPL03_01.Cells[41 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheetPL03_01.Cells[42 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheetPL03_01.Cells[43 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheetPL03_01.Cells[44 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheetPL03_01.Cells[45 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        ToggleSectionIIIIVRows(38 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_40")[0], sheetPL03_01, OFFSET_290A);
                    }
                }

                // Mirrors the row-40 rule for row 41's N_43 flag: the flags at rows 37, 38, 40 and
                // 42 to 45 are cleared, and then the toggle runs with the row-38 cell already
                // false.
                if (idxRow == 41 + OFFSET_290A && idxCol == GeneralFunctions.ArrayCellId("N_43")[0])
                {
                    if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[41 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_43")[0]].Value))
                    {
                        sheetPL03_01.Cells[40 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheetPL03_01.Cells[37 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sheetPL03_01.Cells[38 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sheetPL03_01.Cells[42 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheetPL03_01.Cells[43 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheetPL03_01.Cells[44 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheetPL03_01.Cells[45 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        ToggleSectionIIIIVRows(38 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_40")[0], sheetPL03_01, OFFSET_290A);
                    }
                }

                // Turning on row 42's N_44 flag clears rows 37, 38, 40 and 41 but keeps rows 43 to
                // 45, which may stay set alongside row 42. The toggle then runs with row 38 false.
                if (idxRow == 42 + OFFSET_290A && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[42 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        sheetPL03_01.Cells[40 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheetPL03_01.Cells[41 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheetPL03_01.Cells[37 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sheetPL03_01.Cells[38 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        ToggleSectionIIIIVRows(38 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_40")[0], sheetPL03_01, OFFSET_290A);
                    }
                    else
                    {
                        // Turning row 42 off clears rows 43 to 45 and recomputes row 39 from rows
                        // 40 and 41 only, since row 42 is now false and rows 43 to 45 were just
                        // cleared. Example: row 40 false and row 41 true give row 39 true.
                        sheetPL03_01.Cells[43 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheetPL03_01.Cells[44 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheetPL03_01.Cells[45 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        sheetPL03_01.Cells[39 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_41")[0]].Value = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[40 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[41 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_43")[0]].Value);
                    }
                }

                // Handles edits on rows 43 to 45 in the N_44 column. If any of row 43 N_45, row 44
                // N_46 or row 45 N_47 is set, row 42's N_44 flag is forced on, and rows 37, 38, 40
                // and 41 are cleared. So those three flags end up set only together with row 42.
                // If all three are false, nothing changes here and row 42 keeps its value.
                if (((idxRow == 43 + OFFSET_290A) || (idxRow == 44 + OFFSET_290A) || (idxRow == 45 + OFFSET_290A)) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[43 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_45")[0]].Value) || TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[44 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_46")[0]].Value) || TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[45 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_47")[0]].Value))
                    {
                        sheetPL03_01.Cells[40 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheetPL03_01.Cells[41 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheetPL03_01.Cells[37 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_39")[0]].Value = false;
                        sheetPL03_01.Cells[38 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sheetPL03_01.Cells[42 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_44")[0]].Value = true;
                        ToggleSectionIIIIVRows(38 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_40")[0], sheetPL03_01, OFFSET_290A);
                    }
                }

                // Any edit on rows 38 to 45 in the N_44 column first calls ClearSectionIIIIVData
                // with the row-38 coordinates, OFFSET_290A and ToKhaiInfo. The dependent tables
                // are then rebuilt. The branch depends on row 40's N_42 flag and on row 42 read in
                // the N_42 column: if either is true, formulas are stripped and inputs locked;
                // otherwise the else branch reinstates per-row formulas and unlocks inputs.
                if (((idxRow >= 38 + OFFSET_290A) && (idxRow <= 45 + OFFSET_290A)) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    ClearSectionIIIIVData(38 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_40")[0], sheetPL03_01, OFFSET_290A, ToKhaiInfo);
                    if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[40 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[42 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // The two static cells are looked up by their full Path string in
                        // StaticCells. Their template RowIndex values are pasted into the formula
                        // text as row numbers, with "" passed as the fallback text.
                        Utilities.Entity.HTKKCMCCellInfo PL0301_ct12a_Dong_II_1 = PL0301Info.StaticCells.Find((Utilities.Entity.HTKKCMCCellInfo cell) => { return cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"); });
                        Utilities.Entity.HTKKCMCCellInfo PL0301_ct12a_Dong_II_2 = PL0301Info.StaticCells.Find((Utilities.Entity.HTKKCMCCellInfo cell) => { return cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"); });
                        // Row 60 receives the same AG to AJ sum formulas in both branches, so this
                        // total follows the two ct12a rows whichever branch runs. Example:
                        // RowIndex values 62 and 63 give AG the formula "AG62+AG63".
                        sheetPL03_01.Cells[60 + OFFSET_290A, Utilities.Core.HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_1.CellTemplate.RowIndex, ""), Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_2.CellTemplate.RowIndex, ""));
                        sheetPL03_01.Cells[60 + OFFSET_290A, Utilities.Core.HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_1.CellTemplate.RowIndex, ""), Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_2.CellTemplate.RowIndex, ""));
                        sheetPL03_01.Cells[60 + OFFSET_290A, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_1.CellTemplate.RowIndex, ""), Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_2.CellTemplate.RowIndex, ""));
                        sheetPL03_01.Cells[60 + OFFSET_290A, Utilities.Core.HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}", Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_1.CellTemplate.RowIndex, ""), Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_2.CellTemplate.RowIndex, ""));
                        // Covers tables 1 to 8, since the bound 9 is exclusive. For each table,
                        // DataLocationTemplateRowStart minus one is the zero-based first row, and
                        // RowsValues.Count rows are visited from there. Example: start 70 with 3
                        // rows visits indexes 69, 70 and 71.
                        for (int iRowTable = 1; iRowTable < 9; iRowTable++)
                        {
                            for (int idRow = PL0301Info.Tables[iRowTable].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[iRowTable].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[iRowTable].RowsValues.Count); idRow++)
                            {
                                // In this branch the computed M, Y and AF formulas are removed,
                                // and J, N, V and AB are locked. H, R and AG to AK stay editable,
                                // so each row takes direct inputs instead of derived differences.
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "";
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                            }
                        }

                        // This path runs only when the edit itself was on row 40 and row 40's N_42
                        // flag is set. Editing rows 41 to 45 with row 40 set skips it.
                        if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[40 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + OFFSET_290A)
                        {
                            // Rows 109 and 111 are skipped here and in every loop below that walks
                            // this row range, so their M, N and R cells keep the formula and lock
                            // they already had. The loop stops before row 123.
                            for (int i = 106 + OFFSET_294G1; i < 123 + OFFSET_294G1; i++)
                            {
                                if (i == 109 + OFFSET_294G1 || i == 111 + OFFSET_294G1)
                                {
                                    continue;
                                }

                                // Clearing the formula before locking leaves M, N and R as plain
                                // values that the user cannot edit.
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }

                            // V runs further, from row 106 up to 131. Its formulas are dropped and
                            // it is unlocked, so V turns from a computed total into a direct input
                            // on these rows.
                            for (int i = 106 + OFFSET_294G1; i < 132 + OFFSET_294G1; i++)
                            {
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                            // Table 9's rows get an empty D and zeroes in M, N, R and V, all
                            // locked, so that table carries no data in this mode.
                            for (int idRow = PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[9].RowsValues.Count); idRow++)
                            {
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // The row-42 path fires when row 42's N_44 flag is set and the edit was on
                        // rows 42 to 45. Rows 106 to 131 are handled as in the row-40 path. Table
                        // 9 differs: D keeps its value and is unlocked, V is unlocked without
                        // being zeroed, and only M, N and R are zeroed and locked.
                        if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[42 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_44")[0]].Value) && (((idxRow == 42 + OFFSET_290A) || (idxRow == 43 + OFFSET_290A) || (idxRow == 44 + OFFSET_290A) || (idxRow == 45 + OFFSET_290A))))
                        {
                            for (int i = 106 + OFFSET_294G1; i < 123 + OFFSET_294G1; i++)
                            {
                                if (i == 109 + OFFSET_294G1 || i == 111 + OFFSET_294G1)
                                {
                                    continue;
                                }

                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }

                            for (int i = 106 + OFFSET_294G1; i < 132 + OFFSET_294G1; i++)
                            {
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                            for (int idRow = PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[9].RowsValues.Count); idRow++)
                            {
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }

                        // This is the K-section part of the row-40 path, again only for an edit on
                        // row 40 itself. Rows 224, 225, 226 and 233 are skipped, so rows 220 to
                        // 223 and 227 to 232 get M, R and N zeroed and locked.
                        if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[40 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == 40 + OFFSET_290A)
                        {
                            for (int i = 220 + OFFSET_294K; i < 234 + OFFSET_294K; i++)
                            {
                                if (i == (224 + OFFSET_294K) || i == (225 + OFFSET_294K) || i == (226 + OFFSET_294K) || i == (233 + OFFSET_294K))
                                {
                                    continue;
                                }
                                else
                                {
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                }
                            }

                            // V on rows 175 to 233 loses its formula and becomes editable,
                            // including the rows that the other branches tie to column AN.
                            for (int i = 175 + OFFSET_294K; i < 234 + OFFSET_294K; i++)
                            {
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                            // Table 11's rows get an empty D and zeroed M, N and R, all locked.
                            for (int idRow = PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[11].RowsValues.Count); idRow++)
                            {
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }

                        // Runs whenever row 40's flag is off. Inside the enclosing test, that
                        // means the row-42 cell read in the N_42 column was set, whatever row was
                        // edited. The K-section M, N and R cells are zeroed but stay editable.
                        if (!TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[40 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 220 + OFFSET_294K; i < 234 + OFFSET_294K; i++)
                            {
                                if (i == (224 + OFFSET_294K) || i == (225 + OFFSET_294K) || i == (226 + OFFSET_294K) || i == (233 + OFFSET_294K))
                                {
                                    continue;
                                }
                                else
                                {
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                }
                            }

                            for (int i = 175 + OFFSET_294K; i < 234 + OFFSET_294K; i++)
                            {
                                // Eleven listed rows get a locked V formula; the other rows in 175
                                // to 233 keep whatever V currently holds.
                                if (i == (175 + OFFSET_294K) || i == (176 + OFFSET_294K) || i == (190 + OFFSET_294K) || i == (191 + OFFSET_294K) || i == (206 + OFFSET_294K) || i == (211 + OFFSET_294K) || i == (219 + OFFSET_294K) || i == (225 + OFFSET_294K) || i == (226 + OFFSET_294K) || i == (227 + OFFSET_294K) || i == (233 + OFFSET_294K))
                                {
                                    // The formula points at column AN on the same row, because A1
                                    // row numbers are one more than zero-based indexes. Example:
                                    // with OFFSET_294K = 0, i = 175 gives "AN176".
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                            }

                            // Table 11's D, M and N are unlocked without touching their values,
                            // while R is zeroed and locked.
                            for (int idRow = PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[11].RowsValues.Count); idRow++)
                            {
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                    }
                    else
                    {
                        // This branch runs when neither flag that selects the first branch is set.
                        // It unlocks H and R on row 59 and rebuilds the same row-60 totals as the
                        // other branch.
                        sheetPL03_01.Cells[59 + OFFSET_290A, Utilities.Core.HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                        sheetPL03_01.Cells[59 + OFFSET_290A, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        Utilities.Entity.HTKKCMCCellInfo PL0301_ct12a_Dong_II_1 = PL0301Info.StaticCells.Find((Utilities.Entity.HTKKCMCCellInfo cell) => { return cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"); });
                        Utilities.Entity.HTKKCMCCellInfo PL0301_ct12a_Dong_II_2 = PL0301Info.StaticCells.Find((Utilities.Entity.HTKKCMCCellInfo cell) => { return cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"); });
                        sheetPL03_01.Cells[60 + OFFSET_290A, Utilities.Core.HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_1.CellTemplate.RowIndex, ""), Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_2.CellTemplate.RowIndex, ""));
                        sheetPL03_01.Cells[60 + OFFSET_290A, Utilities.Core.HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_1.CellTemplate.RowIndex, ""), Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_2.CellTemplate.RowIndex, ""));
                        sheetPL03_01.Cells[60 + OFFSET_290A, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_1.CellTemplate.RowIndex, ""), Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_2.CellTemplate.RowIndex, ""));
                        sheetPL03_01.Cells[60 + OFFSET_290A, Utilities.Core.HTKKFile.ColumnLettersToIndex("AJ") - 1].Formula = string.Format("AJ{0}+AJ{1}", Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_1.CellTemplate.RowIndex, ""), Utilities.Core.ConvertHelpers.ToStringOrDefault(PL0301_ct12a_Dong_II_2.CellTemplate.RowIndex, ""));
                        // Restores per-row formulas in tables 1 to 8: M = J - H, Y = V - R and AF
                        // = ABS(M) + ABS(Y). Row numbers are idRow + 1 because A1 rows start at
                        // one. Example: idRow 69 gives "J70-H70", "V70-R70" and
                        // "ABS(M70)+ABS(Y70)".
                        for (int iRowTable = 1; iRowTable < 9; iRowTable++)
                        {
                            for (int idRow = PL0301Info.Tables[iRowTable].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[iRowTable].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[iRowTable].RowsValues.Count); idRow++)
                            {
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (idRow + 1).ToString());
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (idRow + 1).ToString());
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (idRow + 1).ToString());
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                            }
                        }

                        // Only rows 106 to 113 are unlocked here, skipping 109 and 111. Their M, N
                        // and R are the inputs that the V formulas below add up.
                        for (int i = 106 + OFFSET_294G1; i < 114 + OFFSET_294G1; i++)
                        {
                            if (i == 109 + OFFSET_294G1 || i == 111 + OFFSET_294G1)
                            {
                                continue;
                            }

                            sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }

                        // Rows 109 and 111 become differences and the other rows become M + N + R
                        // sums; every V here is locked as a computed cell. Row 111's formula reads
                        // row 109's V, so the two depend on each other in sequence.
                        for (int i = 106 + OFFSET_294G1; i < 114 + OFFSET_294G1; i++)
                        {
                            if (i == 109 + OFFSET_294G1)
                            {
                                // With OFFSET_294G1 = 0, i = 109 gives "V107-V109". In zero-based
                                // terms that is V at row 106 minus V at row 108.
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 111 + OFFSET_294G1)
                            {
                                // With OFFSET_294G1 = 0, i = 111 gives "V110-V111". That is V at
                                // row 109, itself a difference, minus V at row 110.
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                // Same-row sum. Example: i = 106 with OFFSET_294G1 = 0 gives
                                // "M107+N107+R107".
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // Of rows 121 to 132, only the six listed rows are tied to column AN and
                        // locked. Rows 126 to 130 are left as they are, and rows 114 to 120 are
                        // not visited at all.
                        for (int i = 121 + OFFSET_294G1; i < 133 + OFFSET_294G1; i++)
                        {
                            if (i == 121 + OFFSET_294G1 || i == 122 + OFFSET_294G1 || i == 123 + OFFSET_294G1 || i == 124 + OFFSET_294G1 || i == 125 + OFFSET_294G1 || i == 131 + OFFSET_294G1)
                            {
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // Table 9's D, M and N become editable, while R and V are zeroed and
                        // locked.
                        for (int idRow = PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[9].RowsValues.Count); idRow++)
                        {
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }

                        // The K-section rows get zeroed M, N and R that stay editable, matching
                        // the row-42 path above.
                        for (int i = 220 + OFFSET_294K; i < 234 + OFFSET_294K; i++)
                        {
                            if (i == (224 + OFFSET_294K) || i == (225 + OFFSET_294K) || i == (226 + OFFSET_294K) || i == (233 + OFFSET_294K))
                            {
                                continue;
                            }
                            else
                            {
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }
                        }

                        // Sets the same eleven AN links as the row-42 path.
                        for (int i = 175 + OFFSET_294K; i < 234 + OFFSET_294K; i++)
                        {
                            if (i == (175 + OFFSET_294K) || i == (176 + OFFSET_294K) || i == (190 + OFFSET_294K) || i == (191 + OFFSET_294K) || i == (206 + OFFSET_294K) || i == (211 + OFFSET_294K) || i == (219 + OFFSET_294K) || i == (225 + OFFSET_294K) || i == (226 + OFFSET_294K) || i == (227 + OFFSET_294K) || i == (233 + OFFSET_294K))
                            {
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // Unlike the row-42 path, this also empties table 11's D and zeroes M and
                        // N while unlocking them. R is zeroed and locked in both paths.
                        for (int idRow = PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[11].RowsValues.Count); idRow++)
                        {
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                }

                // X_102 and U_102 on row 100 act as a mutually exclusive pair. Setting one clears
                // the other, and clearing one leaves the other alone. ToBoolOrDefault is given
                // false as the fallback.
                if (idxRow == 100 + OFFSET_294G1 && ((idxCol == GeneralFunctions.ArrayCellId("X_102")[0]) || (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (TAX.HTKK.Utilities.Core.ConvertHelpers.ToBoolOrDefault(sheetPL03_01.Cells[100 + OFFSET_294G1, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
                            sheetPL03_01.Cells[100 + OFFSET_294G1, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (TAX.HTKK.Utilities.Core.ConvertHelpers.ToBoolOrDefault(sheetPL03_01.Cells[100 + OFFSET_294G1, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
                            sheetPL03_01.Cells[100 + OFFSET_294G1, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }
                }

                // The same X/U exclusion for row 139, shifted by OFFSET_294G2. It runs before the
                // lock rules for row 139 further down, which then read the settled X_141 value.
                if (idxRow == 139 + OFFSET_294G2 && ((idxCol == GeneralFunctions.ArrayCellId("X_141")[0]) || (idxCol == GeneralFunctions.ArrayCellId("U_141")[0])))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_141")[0])
                    {
                        if (TAX.HTKK.Utilities.Core.ConvertHelpers.ToBoolOrDefault(sheetPL03_01.Cells[139 + OFFSET_294G2, GeneralFunctions.ArrayCellId("X_141")[0]].Value, false))
                            sheetPL03_01.Cells[139 + OFFSET_294G2, GeneralFunctions.ArrayCellId("U_141")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_141")[0])
                    {
                        if (TAX.HTKK.Utilities.Core.ConvertHelpers.ToBoolOrDefault(sheetPL03_01.Cells[139 + OFFSET_294G2, GeneralFunctions.ArrayCellId("U_141")[0]].Value, false))
                            sheetPL03_01.Cells[139 + OFFSET_294G2, GeneralFunctions.ArrayCellId("X_141")[0]].Value = false;
                    }
                }

                // The same X/U exclusion for row 169, shifted by OFFSET_294K. It runs before the
                // row-169 lock rules at the end.
                if (idxRow == 169 + OFFSET_294K && ((idxCol == GeneralFunctions.ArrayCellId("X_171")[0]) || (idxCol == GeneralFunctions.ArrayCellId("U_171")[0])))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_171")[0])
                    {
                        if (TAX.HTKK.Utilities.Core.ConvertHelpers.ToBoolOrDefault(sheetPL03_01.Cells[169 + OFFSET_294K, GeneralFunctions.ArrayCellId("X_171")[0]].Value, false))
                            sheetPL03_01.Cells[169 + OFFSET_294K, GeneralFunctions.ArrayCellId("U_171")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_171")[0])
                    {
                        if (TAX.HTKK.Utilities.Core.ConvertHelpers.ToBoolOrDefault(sheetPL03_01.Cells[169 + OFFSET_294K, GeneralFunctions.ArrayCellId("U_171")[0]].Value, false))
                            sheetPL03_01.Cells[169 + OFFSET_294K, GeneralFunctions.ArrayCellId("X_171")[0]].Value = false;
                    }
                }

                // Applies the row-100 exclusion again, then sets column N's lock from the
                // resulting X_102 state. Only X_102 is read; U_102 matters only through the
                // clearing above.
                if (idxRow == 100 + OFFSET_294G1 && ((idxCol == GeneralFunctions.ArrayCellId("X_102")[0]) || (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (TAX.HTKK.Utilities.Core.ConvertHelpers.ToBoolOrDefault(sheetPL03_01.Cells[100 + OFFSET_294G1, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
                            sheetPL03_01.Cells[100 + OFFSET_294G1, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (TAX.HTKK.Utilities.Core.ConvertHelpers.ToBoolOrDefault(sheetPL03_01.Cells[100 + OFFSET_294G1, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
                            sheetPL03_01.Cells[100 + OFFSET_294G1, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }

                    // With X_102 set, N is zeroed and locked on rows 106 to 113 (except 109 and
                    // 111), on rows 126 to 131 and on every table-9 row.
                    if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[100 + OFFSET_294G1, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                    {
                        for (int i = 106 + OFFSET_294G1; i < 114 + OFFSET_294G1; i++)
                        {
                            if (i == 109 + OFFSET_294G1 || i == 111 + OFFSET_294G1)
                            {
                                continue;
                            }
                            else
                            {
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }

                        for (int i = 126 + OFFSET_294G1; i < 132 + OFFSET_294G1; i++)
                        {
                            sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (int idRow = PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[9].RowsValues.Count); idRow++)
                        {
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // With X_102 clear, the section-III flags decide. If row 40's N_42 flag or
                        // the row-42 cell in the N_42 column is set, N stays zeroed and locked on
                        // rows 106 to 113 and in table 9. Rows 126 to 131 are not touched in that
                        // case.
                        if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[40 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[42 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 106 + OFFSET_294G1; i < 114 + OFFSET_294G1; i++)
                            {
                                if (i == 109 + OFFSET_294G1 || i == 111 + OFFSET_294G1)
                                {
                                    continue;
                                }
                                else
                                {
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                }
                            }

                            for (int idRow = PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[9].RowsValues.Count); idRow++)
                            {
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // Otherwise the same N cells, plus rows 126 to 131, are unlocked and
                            // keep their current values.
                            for (int i = 106 + OFFSET_294G1; i < 114 + OFFSET_294G1; i++)
                            {
                                if (i == 109 + OFFSET_294G1 || i == 111 + OFFSET_294G1)
                                {
                                    continue;
                                }

                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                            for (int i = 126 + OFFSET_294G1; i < 132 + OFFSET_294G1; i++)
                            {
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                            for (int idRow = PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[9].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[9].RowsValues.Count); idRow++)
                            {
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }

                // Depends only on X_141 and, unlike row 100, does not consult rows 40 or 42. Edits
                // to either X_141 or U_141 trigger it.
                if (idxRow == 139 + OFFSET_294G2 && ((idxCol == GeneralFunctions.ArrayCellId("X_141")[0]) || (idxCol == GeneralFunctions.ArrayCellId("U_141")[0])))
                {
                    if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[139 + OFFSET_294G2, GeneralFunctions.ArrayCellId("X_141")[0]].Value))
                    {
                        // Rows 147, 150 and 156 are skipped. The other rows from 145 to 159, and
                        // every table-10 row, get N zeroed and locked.
                        for (int i = 145 + OFFSET_294G2; i < 160 + OFFSET_294G2; i++)
                        {
                            if (i == 147 + OFFSET_294G2 || i == 150 + OFFSET_294G2 || i == 156 + OFFSET_294G2)
                            {
                                continue;
                            }
                            else
                            {
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }

                        for (int idRow = PL0301Info.Tables[10].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[10].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[10].RowsValues.Count); idRow++)
                        {
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // With X_141 clear, the same N cells are unlocked without being reset, so
                        // values typed earlier reappear as editable.
                        for (int i = 145 + OFFSET_294G2; i < 160 + OFFSET_294G2; i++)
                        {
                            if (i == 147 + OFFSET_294G2 || i == 150 + OFFSET_294G2 || i == 156 + OFFSET_294G2)
                            {
                                continue;
                            }

                            sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        for (int idRow = PL0301Info.Tables[10].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[10].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[10].RowsValues.Count); idRow++)
                        {
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }

                // Fires on edits to either X_171 or U_171 at row 169, after the exclusion above
                // has settled the pair.
                if (idxRow == 169 + OFFSET_294K && ((idxCol == GeneralFunctions.ArrayCellId("X_171")[0]) || (idxCol == GeneralFunctions.ArrayCellId("U_171")[0])))
                {
                    // When X is checked on row 169, column N is zeroed and locked on K rows
                    // 220–223 and 228–232, and on every table-11 row.
                    if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[169 + OFFSET_294K, GeneralFunctions.ArrayCellId("X_171")[0]].Value))
                    {
                        for (int i = 220 + OFFSET_294K; i < 224 + OFFSET_294K; i++)
                        {
                            sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (int i = 228 + OFFSET_294K; i < 233 + OFFSET_294K; i++)
                        {
                            sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (int idRow = PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[11].RowsValues.Count); idRow++)
                        {
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // With X_171 clear, row 40's N_42 flag decides. If it is set, N on rows
                        // 220 to 223 and 228 to 232 is zeroed and locked, and table 11's N is
                        // locked without being reset.
                        if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sheetPL03_01.Cells[40 + OFFSET_290A, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 220 + OFFSET_294K; i < 224 + OFFSET_294K; i++)
                            {
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }

                            for (int i = 228 + OFFSET_294K; i < 233 + OFFSET_294K; i++)
                            {
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }

                            for (int idRow = PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[11].RowsValues.Count); idRow++)
                            {
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // With both X_171 and the row-40 flag clear, those N cells and table
                            // 11's N are zeroed and made editable.
                            for (int i = 220 + OFFSET_294K; i < 224 + OFFSET_294K; i++)
                            {
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                            for (int i = 228 + OFFSET_294K; i < 233 + OFFSET_294K; i++)
                            {
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetPL03_01.Cells[i, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                            for (int idRow = PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1; idRow < ((PL0301Info.Tables[11].Location.DataLocationTemplateRowStart - 1) + PL0301Info.Tables[11].RowsValues.Count); idRow++)
                            {
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetPL03_01.Cells[idRow, Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // An exception is logged under this method's name and not rethrown. Cells written
                // before the failure keep their new values, and the caller sees no error.
                Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // Runs on both normal and failing paths, ending the SuspendLayout begun at the top
                // of the try block.
                winFpSpread.ResumeLayout();
            }
        }
    }
}
