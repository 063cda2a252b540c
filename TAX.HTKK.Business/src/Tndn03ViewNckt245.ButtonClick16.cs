/*
 * Handles a click on grid sheet 16 of this tax-form view. It keeps groups of checkboxes mutually
 * exclusive and reshapes which cells in the following sections are editable, zeroed or driven by
 * formulas. Every row position is a fixed template offset shifted by an rb_item_* value built from
 * the row counts of the sheet's dynamic tables, so all positions move when a table grows. The
 * option rows 38 to 45 (plus rb_item_1) call AnMucIII_IV and XoaDLIII_IV, which live elsewhere in
 * the class, and then relock three fixed row blocks and tables 1 to 11. Three X/U checkbox pairs
 * then lock or unlock column N in their own sections. All edits run with layout suspended, and any
 * exception is logged instead of rethrown.
 */
using System;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {
        /// <summary>
        /// idxRow and idxCol are the clicked cell in the sheet's own indexes. Each block below
        /// compares them with a computed position and acts only on a match. The blocks run in
        /// sequence and none returns early, so one click can fire several of them, and a later
        /// block sees the cell values an earlier one just wrote.
        /// </summary>
        public void ButtonClick_16(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Everything inside the try shares one catch and one finally, so a failure part way
            // through leaves the edits made before it on the sheet.
            try
            {
                // Layout stays suspended while the hundreds of cell edits below are made; the
                // finally block resumes it on success and on failure.
                winFpSpread.SuspendLayout();
                // The grid sheet and the metadata sheet are both taken at index 16 and must
                // describe the same form page. Table locations are read from the metadata, while
                // values, formulas and locks are written to the grid.
                SheetView sheet = winFpSpread.Sheets[16];
                // Tables[0] to Tables[11] are indexed directly below, so this sheet's metadata
                // must hold at least twelve tables.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[16];

                //Row start of to khai item list
                int rb_item_1 = sheetInfo.Tables[0].RowsValues.Count;
                // Each offset adds the next table's row count minus one to the previous offset.
                // Example: if tables 0, 1 and 2 hold 3, 1 and 4 rows, then rb_item_1 = 3,
                // rb_item_2 = 3 + 1 - 1 = 3 and rb_item_3 = 3 + 4 - 1 = 6, so a one-row table adds
                // no shift.
                int rb_item_2 = rb_item_1 + sheetInfo.Tables[1].RowsValues.Count - 1;
                int rb_item_3 = rb_item_2 + sheetInfo.Tables[2].RowsValues.Count - 1;
                int rb_item_4 = rb_item_3 + sheetInfo.Tables[3].RowsValues.Count - 1;
                int rb_item_5 = rb_item_4 + sheetInfo.Tables[4].RowsValues.Count - 1;
                int rb_item_6 = rb_item_5 + sheetInfo.Tables[5].RowsValues.Count - 1;
                int rb_item_7 = rb_item_6 + sheetInfo.Tables[6].RowsValues.Count - 1;
                int rb_item_8 = rb_item_7 + sheetInfo.Tables[7].RowsValues.Count - 1;
                int rb_item_9 = rb_item_8 + sheetInfo.Tables[8].RowsValues.Count - 1;
                // rb_item_9, rb_item_10 and rb_item_11 are the bases for the sections that start
                // around template rows 100, 130 and 160. Any row count that changes in tables 9 to
                // 11 moves those sections.
                int rb_item_10 = rb_item_9 + sheetInfo.Tables[9].RowsValues.Count - 1;
                int rb_item_11 = rb_item_10 + sheetInfo.Tables[10].RowsValues.Count - 1;
                int rb_item_12 = rb_item_11 + sheetInfo.Tables[11].RowsValues.Count - 1;
                /*------------- THÔNG TIN III,IV --------------------------------------*/

                if (idxRow == (38 + rb_item_1) && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    // This call is made with the state that exists before the sibling options are
                    // cleared below. Every AnMucIII_IV call in this method passes the N_40 cell as
                    // its anchor, whichever option was clicked.
                    AnMucIII_IV((38 + rb_item_1), GeneralFunctions.ArrayCellId("N_40")[0], sheet, rb_item_1);
                }
                // With N_40 checked, the options on rows 40 to 45 are all cleared, so N_40 becomes
                // the only choice. Unchecking N_40 leaves the other options untouched.
                if (idxRow == (38 + rb_item_1) && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[38 + rb_item_1, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                    {
                        // The six clears pair each row with its own column id, from row 40/N_42 up
                        // to row 45/N_47.
                        sheet.Cells[40 + rb_item_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheet.Cells[41 + rb_item_1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheet.Cells[42 + rb_item_1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheet.Cells[43 + rb_item_1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheet.Cells[44 + rb_item_1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheet.Cells[45 + rb_item_1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }
                // A click on N_42 is handled only if the box is now checked. Unchecking it changes
                // nothing in this block.
                if (idxRow == (40 + rb_item_1) && idxCol == GeneralFunctions.ArrayCellId("N_42")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + rb_item_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // N_40 and every other option in the block are cleared, and AnMucIII_IV
                        // then runs again with the new single choice.
                        sheet.Cells[38 + rb_item_1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sheet.Cells[41 + rb_item_1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheet.Cells[42 + rb_item_1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheet.Cells[43 + rb_item_1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheet.Cells[44 + rb_item_1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheet.Cells[45 + rb_item_1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        AnMucIII_IV((38 + rb_item_1), GeneralFunctions.ArrayCellId("N_40")[0], sheet, rb_item_1);
                    }
                }
                // N_43 follows the same rule as N_42: once checked, it is the only option set in
                // rows 38 to 45.
                if (idxRow == (41 + rb_item_1) && idxCol == GeneralFunctions.ArrayCellId("N_43")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[41 + rb_item_1, GeneralFunctions.ArrayCellId("N_43")[0]].Value))
                    {
                        sheet.Cells[40 + rb_item_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheet.Cells[38 + rb_item_1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sheet.Cells[42 + rb_item_1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheet.Cells[43 + rb_item_1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheet.Cells[44 + rb_item_1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheet.Cells[45 + rb_item_1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        AnMucIII_IV((38 + rb_item_1), GeneralFunctions.ArrayCellId("N_40")[0], sheet, rb_item_1);
                    }
                }
                // N_44 is a parent option. Checking it clears only N_40, N_42 and N_43 and keeps
                // its sub-options on rows 43 to 45.
                if (idxRow == (42 + rb_item_1) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[42 + rb_item_1, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        sheet.Cells[40 + rb_item_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheet.Cells[41 + rb_item_1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheet.Cells[38 + rb_item_1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        AnMucIII_IV((38 + rb_item_1), GeneralFunctions.ArrayCellId("N_40")[0], sheet, rb_item_1);
                    }
                    else
                    {
                        // Unchecking N_44 clears its sub-options N_45, N_46 and N_47, so no
                        // sub-option stays ticked under an unchecked parent.
                        sheet.Cells[43 + rb_item_1, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheet.Cells[44 + rb_item_1, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheet.Cells[45 + rb_item_1, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }
                // A click on rows 43 to 45 is matched against the N_44 column, but the values read
                // are the N_45 to N_47 cells. If any sub-option is set, the parent is forced on.
                // Example: ticking N_46 on row 44 sets N_44 on row 42 to true and clears N_40,
                // N_42 and N_43.
                if ((idxRow == (43 + rb_item_1) || idxRow == (44 + rb_item_1) || idxRow == (45 + rb_item_1)) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[43 + rb_item_1, GeneralFunctions.ArrayCellId("N_45")[0]].Value)
                        || ConvertHelpers.ConvertToBool(sheet.Cells[44 + rb_item_1, GeneralFunctions.ArrayCellId("N_46")[0]].Value)
                        || ConvertHelpers.ConvertToBool(sheet.Cells[45 + rb_item_1, GeneralFunctions.ArrayCellId("N_47")[0]].Value))
                    {
                        sheet.Cells[40 + rb_item_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheet.Cells[41 + rb_item_1, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheet.Cells[38 + rb_item_1, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        // Writing true here does not re-enter the N_44 handler above, because that
                        // handler already ran earlier in this same call and only matches row 42.
                        sheet.Cells[42 + rb_item_1, GeneralFunctions.ArrayCellId("N_44")[0]].Value = true;
                        AnMucIII_IV((38 + rb_item_1), GeneralFunctions.ArrayCellId("N_40")[0], sheet, rb_item_1);
                    }
                }
                // Any click in the N_44 column on rows 38 to 45 rebuilds the dependent sections.
                // The branch reads the option state as the earlier blocks left it.
                if ((idxRow >= (38 + rb_item_1) && idxRow <= (45 + rb_item_1) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0]))
                {
                    // XoaDLIII_IV runs first with the same anchor as AnMucIII_IV. The locks and
                    // formulas set below are applied after whatever it changes.
                    XoaDLIII_IV((38 + rb_item_1), GeneralFunctions.ArrayCellId("N_40")[0], sheet, rb_item_1, ToKhaiInfo);
                    // Restricted mode is chosen when N_42 on row 40 is checked, or when the row-42
                    // cell in the N_42 column is true. Otherwise the else branch restores full
                    // entry.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + rb_item_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheet.Cells[42 + rb_item_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {

                        // The two static cells are looked up by their exact Path strings. Their
                        // CellTemplate.RowIndex values become the row numbers in the totals
                        // formulas on row 60 plus rb_item_1.
                        var cellItem_12a = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12a"));
                        var cellItem_13a = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12a"));
                        
                        // The RowIndex values go into the formula text unchanged. Example: with
                        // RowIndex values 58 and 59, the AF cell gets AF58+AF59, and AG, AH and AI
                        // follow the same pattern. The else branch builds the same four formulas.
                        sheet.Cells[60 + rb_item_1, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("AF{0}+AF{1}", ConvertHelpers.ToStringOrDefault(cellItem_12a.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellItem_13a.CellTemplate.RowIndex));
                        sheet.Cells[60 + rb_item_1, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(cellItem_12a.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellItem_13a.CellTemplate.RowIndex));
                        sheet.Cells[60 + rb_item_1, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(cellItem_12a.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellItem_13a.CellTemplate.RowIndex));
                        sheet.Cells[60 + rb_item_1, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(cellItem_12a.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellItem_13a.CellTemplate.RowIndex));

                        // Tables 1 to 8 are walked over their data rows. Each walk starts at
                        // DataLocationTemplateRowStart minus one and covers RowsValues.Count rows,
                        // so an empty table is skipped.
                        for (int k = 1; k < 9; k++)
                        {
                            for (int i = sheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1; i < (sheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[k].RowsValues.Count); i++)
                            {
                                // In restricted mode, H, R and AF to AI stay editable. J, N, V, AB
                                // and AJ are locked, and the M, Y and AE difference formulas are
                                // removed.
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                                // Setting Formula to an empty string detaches M from J-H, which
                                // the full-entry branch sets again.
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = "";
                                // The four AF to AI columns stay open in both modes. The row-60
                                // totals built above add them up.
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = true;
                            }
                        }
                        // This part runs only when the clicked row is the N_42 row itself, so it
                        // is not repeated when another option in the block is toggled.
                        if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + rb_item_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == (40 + rb_item_1))
                        {
                            // The fixed block is rows 106 to 122 plus rb_item_9. M, N and R lose
                            // their formulas and are locked, and the V column is set row by row by
                            // the chain below.
                            for (int k = 106 + rb_item_9; k < 123 + rb_item_9; k++)
                            {
                                // M, N and R are handled before the V chain, so each row in the
                                // block ends with those three columns locked whichever V case
                                // applies.
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                if (k == (109 + rb_item_9))
                                {
                                    // Formula text uses one-based A1 row numbers, so a reference
                                    // to row k points at zero-based row k - 1. Example with
                                    // rb_item_9 = 2: k = 111 gives V109-V111, the zero-based rows
                                    // 108 and 110, so this row is row 106 minus row 108 (plus
                                    // rb_item_9).
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (k - 2).ToString()).Replace("@@@", k.ToString());
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (k == (111 + rb_item_9))
                                {
                                    // Example with rb_item_9 = 2: k = 113 gives V112-V113, the
                                    // zero-based rows 111 and 112. This row is therefore row 109
                                    // minus row 110 (plus rb_item_9).
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (k - 1).ToString()).Replace("@@@", k.ToString());
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (k >= (114 + rb_item_10) & k< (119 + rb_item_9))
                                {
                                    // In this band V has no formula and is left open for direct
                                    // entry.
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else if (k == (119 + rb_item_9))
                                {
                                    // Example with rb_item_9 = 2: k = 121 gives
                                    // V114-V115-V116+V117-V119. These are zero-based rows 111,
                                    // 112, 113, 114 and 116 plus rb_item_9, with the fourth added
                                    // and the others subtracted.
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (k - 7).ToString()).Replace("[2]", (k - 6).ToString()).Replace("[3]", (k - 5).ToString()).Replace("[4]", (k - 4).ToString()).Replace("[5]", (k - 2).ToString());
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (k == (120 + rb_item_9))
                                {
                                    // Example with rb_item_9 = 2: k = 122 gives V114-V115-V116,
                                    // which is row 111 minus rows 112 and 113 (plus rb_item_9).
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (k - 8).ToString()).Replace("[2]", (k - 7).ToString()).Replace("[3]", (k - 6).ToString());
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                // Sửa ngày 2013-03-15
                                else if (k == (121 + rb_item_9))
                                {
                                    // Example with rb_item_9 = 2: k = 123 gives V122+V121+V120,
                                    // the sum of zero-based rows 117 to 119 plus rb_item_9.
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (k - 1).ToString()).Replace("[2]", (k - 2).ToString()).Replace("[3]", (k - 3).ToString());
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (k == (122 + rb_item_9))
                                {
                                    // The IF prevents division by zero. The result is row 117
                                    // divided by row 121 (both plus rb_item_9), times 100 and
                                    // rounded to three decimals, or 0 when the divisor is 0.
                                    // Example with rb_item_9 = 2:
                                    // IF(V124<>0,ROUND(V120/V124*100,3),0).
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", k.ToString()).Replace("[2]", (k - 4).ToString());
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else
                                {
                                    // Every other row in the block gets V with no formula, left
                                    // open for entry.
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }

                            // The data rows of table 9 are blanked. D becomes an empty string, M,
                            // N, R and V become 0, and all five are locked.
                            for (int k = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; k < (sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count); k++)
                            {
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // This part depends only on the row-42 cell in the N_42 column, not on
                        // which option row was clicked. When both conditions hold it runs after
                        // the row-40 part and overwrites its settings on the same rows.
                        if (ConvertHelpers.ConvertToBool(sheet.Cells[42 + rb_item_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            // This walks the same fixed block and uses the same V formulas as the
                            // row-40 part above. Only the fallback branch differs.
                            for (int k = 106 + rb_item_9; k < 123 + rb_item_9; k++)
                            {
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                if (k == (109 + rb_item_9))
                                {
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (k - 2).ToString()).Replace("@@@", k.ToString());
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (k == (111 + rb_item_9))
                                {
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (k - 1).ToString()).Replace("@@@", k.ToString());
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (k >= (114 + rb_item_9) & k < (119 + rb_item_9))
                                {
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else if (k == (119 + rb_item_9))
                                {
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (k - 7).ToString()).Replace("[2]", (k - 6).ToString()).Replace("[3]", (k - 5).ToString()).Replace("[4]", (k - 4).ToString()).Replace("[5]", (k - 2).ToString());
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (k == (120 + rb_item_9))
                                {
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (k - 8).ToString()).Replace("[2]", (k - 7).ToString()).Replace("[3]", (k - 6).ToString());
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (k == (121 + rb_item_9))
                                {
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (k - 1).ToString()).Replace("[2]", (k - 2).ToString()).Replace("[3]", (k - 3).ToString());
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (k == (122 + rb_item_9))
                                {
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", k.ToString()).Replace("[2]", (k - 4).ToString());
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else
                                {
                                    // In the fallback, M, N and R are cleared and locked once
                                    // more, and V is opened with no formula.
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }

                            // Unlike the row-40 part, table 9 keeps its D text and D is unlocked.
                            // V is also unlocked, while M, N and R are zeroed and locked.
                            for (int k = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; k < (sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count); k++)
                            {
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }
                        // The third section is rows 166 to 199 plus rb_item_11. The ten listed
                        // rows are skipped and keep their current setup.
                        if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + rb_item_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == (40 + rb_item_1))
                        {
                            for (int k = 166 + rb_item_11; k < 200 + rb_item_11; k++)
                            {
                                if ((k == (166 + rb_item_11))
                                    || (k == (176 + rb_item_11))
                                    || (k == (186 + rb_item_11))
                                    || (k == (191 + rb_item_11))
                                    || (k == (194 + rb_item_11))
                                    || (k == (195 + rb_item_11))
                                    || (k == (196 + rb_item_11))
                                    || (k == (197 + rb_item_11))
                                    || (k == (198 + rb_item_11))
                                    || (k == (199 + rb_item_11)))
                                {
                                }
                                else
                                {
                                    // Each row that is not skipped has M, R and N zeroed and
                                    // locked. Its V formula is dropped and V is opened.
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }
                            // Table 11's data rows are blanked and locked like table 9 above: D
                            // gets an empty string and M, N and R become 0. V is not touched here.
                            for (int k = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; k < (sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count); k++)
                            {
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                        // Whenever N_42 on row 40 is unchecked, the third section gets its entry
                        // layout back, even if the click came from another option row.
                        if (!ConvertHelpers.ConvertToBool(sheet.Cells[40 + rb_item_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int k = 166 + rb_item_11; k < 200 + rb_item_11; k++)
                            {
                                // The same ten rows as in the restricted layout are left as they
                                // are.
                                if ((k == (166 + rb_item_11)) //Kỳ này
                                    || (k == (176 + rb_item_11)) // Kỳ sau chuyển sang
                                    || (k == (186 + rb_item_11))// Số thuế còn được khấu trừ của nhiều dỳ
                                    || (k == (191 + rb_item_11))
                                    || (k == (194 + rb_item_11))
                                    || (k == (195 + rb_item_11))
                                    || (k == (196 + rb_item_11))
                                    || (k == (197 + rb_item_11))
                                    || (k == (198 + rb_item_11))
                                    || (k == (199 + rb_item_11)))
                                {
                                }
                                else if (k == (179 + rb_item_11) || k == (182 + rb_item_11)
                                    || k == (187 + rb_item_11)
                                    || k == (188 + rb_item_11))
                                {
                                        // Rows 179, 182, 187 and 188 plus rb_item_11 keep M, N and
                                        // R at 0 and locked. V has no formula and is open for
                                        // direct entry.
                                        sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                        sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                        sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                        sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                        sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                        sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                        sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                        sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else
                                {
                                    // The remaining rows accept M, N and R, each reset to 0, and V
                                    // totals them.
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                    // k + 1 is the one-based number of this same row. Example: k =
                                    // 170 gives M171+N171+R171.
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (k + 1).ToString());
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                            }
                            // Table 11's data rows reopen D, M and N with their current values,
                            // while R is forced to 0 and locked.
                            for (int k = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; k < (sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count); k++)
                            {
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                    }
                    else
                    {
                        // Full entry mode. The H and R cells on row 59 plus rb_item_1 are
                        // reopened, and the row-60 totals are rebuilt exactly as in restricted
                        // mode.
                        sheet.Cells[(59 + rb_item_1), HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                        sheet.Cells[(59 + rb_item_1), HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                        var cellItem_12a = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_1/ct12a"));
                        var cellItem_13a = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_III/Dong_II_2/ct12a"));
                        
                        sheet.Cells[60 + rb_item_1, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("AF{0}+AF{1}", ConvertHelpers.ToStringOrDefault(cellItem_12a.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellItem_13a.CellTemplate.RowIndex));
                        sheet.Cells[60 + rb_item_1, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula = string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(cellItem_12a.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellItem_13a.CellTemplate.RowIndex));
                        sheet.Cells[60 + rb_item_1, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula = string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(cellItem_12a.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellItem_13a.CellTemplate.RowIndex));
                        sheet.Cells[60 + rb_item_1, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula = string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(cellItem_12a.CellTemplate.RowIndex), ConvertHelpers.ToStringOrDefault(cellItem_13a.CellTemplate.RowIndex));

                        // Tables 1 to 8 become fully editable. M, Y and AE are recomputed per row
                        // from the entered columns.
                        for (int k = 1; k < 9; k++)
                        {
                            for (int i = sheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1; i < (sheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[k].RowsValues.Count); i++)
                            {
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                                // i + 1 turns the zero-based row into the one-based formula row.
                                // Example: for i = 20, M gets J21-H21, Y gets V21-R21 and AE gets
                                // ABS(M21)+ABS(Y21), so AE adds the sizes of both differences.
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = String.Format("J{0}-H{0}", (i + 1).ToString());
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = String.Format("V{0}-R{0}", (i + 1).ToString());
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = String.Format("ABS(M{0})+ABS(Y{0})", (i + 1).ToString());
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                            }
                        }
                        // In full mode the fixed block gets difference formulas in M, N, R and V.
                        // Restricted mode gave only V formulas.
                        for (int k = 106 + rb_item_9; k < 123 + rb_item_9; k++)
                        {
                            if (k == (109 + rb_item_9))
                            {
                                // Row 109 plus rb_item_9 becomes row 106 minus row 108 in each of
                                // M, N, R and V, and all four are locked.
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (k - 2).ToString()).Replace("@@@", k.ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (k - 2).ToString()).Replace("@@@", k.ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (k - 2).ToString()).Replace("@@@", k.ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (k - 2).ToString()).Replace("@@@", k.ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (k == (111 + rb_item_9))
                            {
                                // Row 111 plus rb_item_9 becomes row 109 minus row 110 in each of
                                // the four columns, and all four are locked.
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (k - 1).ToString()).Replace("@@@", k.ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (k - 1).ToString()).Replace("@@@", k.ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (k - 1).ToString()).Replace("@@@", k.ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (k - 1).ToString()).Replace("@@@", k.ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (k >= (114 + rb_item_9) &&k<(119 + rb_item_9))
                            {
                                // Rows 114 to 118 plus rb_item_9 open V for entry. M, N and R on
                                // these rows keep whatever state they already had.
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else if (k == (119 + rb_item_9))
                            {
                                // Only V gets a formula on this row. M, N and R are not touched.
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (k - 7).ToString()).Replace("[2]", (k - 6).ToString()).Replace("[3]", (k - 5).ToString()).Replace("[4]", (k - 4).ToString()).Replace("[5]", (k - 2).ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (k == (120 + rb_item_9))
                            {
                                // Row 120 plus rb_item_9 is row 111 minus rows 112 and 113, in all
                                // four columns. Example with rb_item_9 = 0: k = 120 gives
                                // M112-M113-M114.
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (k - 8).ToString()).Replace("[2]", (k - 7).ToString()).Replace("[3]", (k - 6).ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (k - 8).ToString()).Replace("[2]", (k - 7).ToString()).Replace("[3]", (k - 6).ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (k - 8).ToString()).Replace("[2]", (k - 7).ToString()).Replace("[3]", (k - 6).ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (k - 8).ToString()).Replace("[2]", (k - 7).ToString()).Replace("[3]", (k - 6).ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                                // Sửa ngày 2013-03-15
                            else if (k == (121 + rb_item_9))
                            {
                                // As in restricted mode, V sums rows 117 to 119 plus rb_item_9. M,
                                // N and R on this row are not touched.
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (k - 1).ToString()).Replace("[2]", (k - 2).ToString()).Replace("[3]", (k - 3).ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (k == (122 + rb_item_9))
                            {
                                // This uses the same guarded percentage as restricted mode: row
                                // 117 over row 121 (plus rb_item_9), times 100, or 0 for a zero
                                // divisor.
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", k.ToString()).Replace("[2]", (k - 4).ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                // Input rows of the block reopen M, N and R with their values
                                // kept. V is locked as their total on the same row.
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (k + 1).ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }

                        }
                        // Table 9's data rows reopen D, M and N, while R and V are zeroed and
                        // locked.
                        for (int k = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; k < (sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count); k++)
                        {
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        // The third section gets the same layout as the unchecked-N_42 case above,
                        // with the same skipped rows and the same four zero-only rows.
                        for (int k = 166 + rb_item_11; k < 200 + rb_item_11; k++)
                        {
                            if ((k == (166 + rb_item_11)) //Kỳ này
                                || (k == (176 + rb_item_11)) // Kỳ sau chuyển sang
                                || (k == (186 + rb_item_11))// Số thuế còn được khấu trừ của nhiều dỳ
                                || (k == (191 + rb_item_11))
                                || (k == (194 + rb_item_11))
                                || (k == (195 + rb_item_11))
                                || (k == (196 + rb_item_11))
                                || (k == (197 + rb_item_11))
                                || (k == (198 + rb_item_11))
                                || (k == (199 + rb_item_11)))
                            {
                            }
                            else if (k == (179 + rb_item_11) || k == (182 + rb_item_11)
                                || k == (187 + rb_item_11)
                                || k == (188 + rb_item_11))
                            {
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else
                            {
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (k + 1).ToString());
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // Table 11's data rows are cleared: D becomes empty and M, N and R become
                        // 0. D, M and N are editable and R stays locked.
                        for (int k = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; k < (sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count); k++)
                        {
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }

                }
      


                //hanlde checkbox X_102
                if ((idxRow == (100 + rb_item_9)) && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    //loại trừ trường hợp tích X & U cùng lúc
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        // Checking X_102 clears U_102 so the pair never shows both. Unchecking
                        // X_102 leaves U_102 as it is.
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[100 + rb_item_9, GeneralFunctions.ArrayCellId("X_102")[0]].Value,false))
                            sheet.Cells[100 + rb_item_9, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        // This mirrors the rule above: checking U_102 clears X_102.
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[100 + rb_item_9, GeneralFunctions.ArrayCellId("U_102")[0]].Value,false))
                            sheet.Cells[100 + rb_item_9, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }
                }

                // The same X/U rule applies to the pair on row 130 plus rb_item_10.
                if ((idxRow == (130 + rb_item_10)) && (idxCol == GeneralFunctions.ArrayCellId("X_132")[0] || idxCol == GeneralFunctions.ArrayCellId("U_132")[0]))
                {
                    //loại trừ trường hợp tích X & U cùng lúc
                    if (idxCol == GeneralFunctions.ArrayCellId("X_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[130 + rb_item_10, GeneralFunctions.ArrayCellId("X_132")[0]].Value,false))
                            sheet.Cells[130 + rb_item_10, GeneralFunctions.ArrayCellId("U_132")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[130 + rb_item_10, GeneralFunctions.ArrayCellId("U_132")[0]].Value,false))
                            sheet.Cells[130 + rb_item_10, GeneralFunctions.ArrayCellId("X_132")[0]].Value = false;
                    }
                }

                // The same X/U rule applies to the pair on row 160 plus rb_item_11.
                if ((idxRow == (160 + rb_item_11)) && (idxCol == GeneralFunctions.ArrayCellId("X_162")[0] || idxCol == GeneralFunctions.ArrayCellId("U_162")[0]))
                {
                    //loại trừ trường hợp tích X & U cùng lúc
                    if (idxCol == GeneralFunctions.ArrayCellId("X_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[ 160 + rb_item_11, GeneralFunctions.ArrayCellId("X_162")[0]].Value,false))
                            sheet.Cells[ 160 + rb_item_11, GeneralFunctions.ArrayCellId("U_162")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[ 160 + rb_item_11, GeneralFunctions.ArrayCellId("U_162")[0]].Value,false))
                            sheet.Cells[ 160 + rb_item_11, GeneralFunctions.ArrayCellId("X_162")[0]].Value = false;
                    }
                }

                // For an X_102 or U_102 click, the exclusivity rule is applied again, and then
                // column N in the section after row 100 follows the final X_102 state.
                if ((idxRow == (100 + rb_item_9)) && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0]
                        || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    //loại trừ trường hợp tích X & U cùng lúc
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[100 + rb_item_9, GeneralFunctions.ArrayCellId("X_102")[0]].Value,false))
                            sheet.Cells[100 + rb_item_9, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[100 + rb_item_9, GeneralFunctions.ArrayCellId("U_102")[0]].Value,false))
                            sheet.Cells[100 + rb_item_9, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }
                    // With X_102 checked, N is zeroed and locked on rows 106 to 113 plus rb_item_9
                    // and on every table 9 data row. Rows 109 and 111 are excluded because they
                    // hold difference formulas in full entry mode.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[100 + rb_item_9, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                    {
                        for (int k = 106 + rb_item_9; k < 114 + rb_item_9; k++)
                        {
                            // continue skips the two formula rows. The two lines after it run for
                            // every other row.
                            if (k == (109 + rb_item_9) || k == (111 + rb_item_9)) continue;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int k = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; k < (sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count); k++)
                        {
                                // Table 9's N cells are zeroed and locked on every data row, with
                                // no rows skipped.
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // With X_102 unchecked, N stays zeroed and locked while either
                        // restricted-mode condition from rows 40 or 42 holds. It is reopened only
                        // when neither holds.
                        if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + rb_item_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheet.Cells[42 + rb_item_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int k = 106 + rb_item_9; k < 114 + rb_item_9; k++)
                            {
                                // The braces after continue form a plain block, so its two lines
                                // run for each row that is not skipped.
                                if (k == (109 + rb_item_9) || k == (111 + rb_item_9)) continue;
                                {
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                }
                            }
                            for (int k = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; k < (sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count); k++)
                            {
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // Reopening N keeps its current values and does not reset them to 0.
                            for (int k = 106 + rb_item_9; k < 114 + rb_item_9; k++)
                            {
                                if (k == (109 + rb_item_9) || k == (111 + rb_item_9)) continue;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                            for (int k = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; k < (sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count); k++)
                            {
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }


                        }
                    }
                }
                // For an X_132 or U_132 click, exclusivity is applied again, and then column N in
                // the section after row 130 follows X_132.
                if ((idxRow == (130 + rb_item_10)) && (idxCol == GeneralFunctions.ArrayCellId("X_132")[0] || idxCol == GeneralFunctions.ArrayCellId("U_132")[0]))
                {
                    //loại trừ trường hợp tích X & U cùng lúc
                    if (idxCol == GeneralFunctions.ArrayCellId("X_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[130 + rb_item_10, GeneralFunctions.ArrayCellId("X_132")[0]].Value,false))
                            sheet.Cells[130 + rb_item_10, GeneralFunctions.ArrayCellId("U_132")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[130 + rb_item_10, GeneralFunctions.ArrayCellId("U_132")[0]].Value,false))
                            sheet.Cells[130 + rb_item_10, GeneralFunctions.ArrayCellId("X_132")[0]].Value = false;
                    }
                    // With X_132 checked, N is zeroed and locked on rows 136 to 150 plus
                    // rb_item_10, except rows 138, 141 and 147, and on table 10's data rows.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[130 + rb_item_10, GeneralFunctions.ArrayCellId("X_132")[0]].Value))
                    {
                        for (int k = 136 + rb_item_10; k < 151 + rb_item_10; k++)
                        {
                            // The three skipped rows keep whatever N setup they already have, in
                            // both the checked and unchecked cases.
                            if (k == (138 + rb_item_10) || k == (141 + rb_item_10)
                                || k == (147 + rb_item_10))
                                continue;
                            {
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        // Table 10 is used only here, for this section's N column.
                        for (int k = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; k < (sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count); k++)
                        {
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // Unchecking X_132 only unlocks N on the same rows. Unlike the X_102 case,
                        // no restricted-mode check applies.
                        for (int k = 136 + rb_item_10; k < 151 + rb_item_10; k++)
                        {
                            if (k == (138 + rb_item_10) || k == (141 + rb_item_10)
                                || k == (147 + rb_item_10))
                                continue;
                            {
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                        for (int k = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; k < (sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count); k++)
                        {
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }


                    }
                }
                // For an X_162 or U_162 click, exclusivity is applied again, and then column N in
                // the section after row 160 follows X_162.
                if ((idxRow == (160 + rb_item_11)) && (idxCol == GeneralFunctions.ArrayCellId("X_162")[0] || idxCol == GeneralFunctions.ArrayCellId("U_162")[0]))
                {
                    //loại trừ trường hợp tích X & U cùng lúc
                    if (idxCol == GeneralFunctions.ArrayCellId("X_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[160 + rb_item_11, GeneralFunctions.ArrayCellId("X_162")[0]].Value,false))
                            sheet.Cells[160 + rb_item_11, GeneralFunctions.ArrayCellId("U_162")[0]].Value = false;
                    }

                    if (idxCol == GeneralFunctions.ArrayCellId("U_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet.Cells[160 + rb_item_11, GeneralFunctions.ArrayCellId("U_162")[0]].Value,false))
                            sheet.Cells[160 + rb_item_11, GeneralFunctions.ArrayCellId("X_162")[0]].Value = false;
                    }
                    // With X_162 checked, N is zeroed and locked on rows 167 to 193 plus
                    // rb_item_11, except the seven listed rows, and on table 11's data rows.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[160 + rb_item_11, GeneralFunctions.ArrayCellId("X_162")[0]].Value))
                    {
                        for (int k = 167 + rb_item_11; k < 194 + rb_item_11; k++)
                        {
                            // This skip list differs from the ten-row list used by the option
                            // block: it adds rows 179, 182, 187 and 188 and drops rows 166 and 194
                            // to 199.
                            if ((k == (176 + rb_item_11)) //Kỳ sau chuyển sang
                                || (k == (179 + rb_item_11)) //Kỳ trước chuyển sang
                                || (k == (182 + rb_item_11))//Chưa đủ điều kiện khấu trừ
                                || (k == (186 + rb_item_11))// Số thuế còn được khấu trừ của hàng nhập khẩu
                                || (k == (187 + rb_item_11))
                                || (k == (188 + rb_item_11))
                                || (k == (191 + rb_item_11))
                                  )
                                continue;
                            {
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int k = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; k < (sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count); k++)
                        {
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                    }
                    else
                    {
                        // X_162 is unchecked here. When N_42 on row 40 is checked, N is locked on
                        // the same rows with its values left unchanged.
                        if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + rb_item_1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int k = 167 + rb_item_11; k < 194 + rb_item_11; k++)
                            {
                                if ((k == (176 + rb_item_11)) //Kỳ sau chuyển sang
                                || (k == (179 + rb_item_11)) //Kỳ trước chuyển sang
                                || (k == (182 + rb_item_11))//Chưa đủ điều kiện khấu trừ
                                || (k == (186 + rb_item_11))// Số thuế còn được khấu trừ của hàng nhập khẩu
                                || (k == (187 + rb_item_11))
                                || (k == (188 + rb_item_11))
                                || (k == (191 + rb_item_11)))
                                    continue;
                                {
                                // Only the lock is set here. Values stay as the restricted layout
                                // or earlier entries left them.
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                }
                            }
                            for (int k = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; k < (sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count); k++)
                            {
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // When N_42 is also unchecked, N is reset to 0 and reopened on those
                            // rows and on table 11's data rows.
                            for (int k = 167 + rb_item_11; k < 194 + rb_item_11; k++)
                            {
                                if (k == (176 + rb_item_11) //Kỳ sau chuyển sang
                                || (k == (179 + rb_item_11)) //Kỳ trước chuyển sang
                                || (k == (182 + rb_item_11))//Chưa đủ điều kiện khấu trừ
                                || (k == (186 + rb_item_11))// Số thuế còn được khấu trừ của hàng nhập khẩu
                                || (k == (187 + rb_item_11))
                                || (k == (188 + rb_item_11))
                                || (k == (191 + rb_item_11)))
                                    continue;
                                {
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                }
                            }
                            for (int k = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; k < (sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count); k++)
                            {
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet.Cells[k, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged under this method's name and not rethrown, so the click
                // handler returns normally and the edits made before the failure remain.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // This pairs with the SuspendLayout call at the start and runs whether the body
                // finished or failed.
                winFpSpread.ResumeLayout();
            }
        }
    }
}
