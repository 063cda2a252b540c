/*
 * Reacts to a click on a checkbox cell of sheet 16 of a FarPoint spread. It keeps groups of
 * checkboxes mutually exclusive, then reshapes which cells of the sheet's data tables can be
 * edited, are reset to zero, or are driven by formulas. Row positions are fixed row numbers
 * shifted by cumulative offsets, computed from the row counts of the tables in
 * ToKhaiInfo.SheetInfos[16]. Columns come from GeneralFunctions.ArrayCellId and
 * HTKKFile.ColumnLettersToIndex. Each block tests the clicked row and column on its own, so one
 * click can run several blocks in sequence, and later blocks read checkbox values that earlier
 * blocks have just rewritten. Layout is suspended for the whole pass and resumed in a finally
 * block, and any exception is logged rather than rethrown.
 */
using System;
using System.IO;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Windows.Forms;
using System.Security.Cryptography;
using FarPoint.Win.Spread.Model;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public partial class CorporateIncomeTax03Form
    {
        /// <summary>
        /// idxRow and idxCol are compared directly with the indices passed to sheet16.Cells, so
        /// they must be the zero-based row and column of the clicked cell. The branches act on the
        /// value already stored in that cell, for example clearing siblings when it reads true, so
        /// the new checked state must already be in the cell when this runs.
        /// </summary>
        public void ButtonClick_16(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Everything after SuspendLayout sits inside this try, so a failure anywhere in the
            // cell updates still reaches the finally block that resumes layout.
            try
            {
                // Suspending layout batches the many value, lock and formula changes below. It is
                // paired with ResumeLayout in the finally block, so every exit path, normal or
                // exceptional, resumes it.
                winFpSpread.SuspendLayout();
                #region CheckBox Enable

                // The spread sheet and the template sheet are both taken at index 16. All row
                // arithmetic below assumes the template describes exactly this sheet, so the two
                // indices must stay in step.
                var sheet16 = winFpSpread.Sheets[16];
                var sheet16Template = ToKhaiInfo.SheetInfos[16];

                // Table 0's row count is used unchanged as the offset for the rows that follow it.
                // The checkbox rows 38 to 45 and the summing row 60 below are all shifted by this
                // value.
                int iTable0_length = sheet16Template.Tables[0].RowsValues.Count;
                // Each further offset adds the next table's row count minus one, so a single-row
                // table adds nothing and each extra row pushes every later fixed row down by one.
                // With table row counts 3, 2 and 4, iTable0_length is 3, iTable1_length is 3 + 2 -
                // 1 = 4 and iTable2_length is 4 + 4 - 1 = 7. Later blocks use the offset of the
                // table before the rows they touch, such as iTable8_length for rows 100 to 122 and
                // iTable10_length for rows 160 to 199.
                int iTable1_length = iTable0_length + sheet16Template.Tables[1].RowsValues.Count - 1;
                int iTable2_length = iTable1_length + sheet16Template.Tables[2].RowsValues.Count - 1;
                int iTable3_length = iTable2_length + sheet16Template.Tables[3].RowsValues.Count - 1;
                int iTable4_length = iTable3_length + sheet16Template.Tables[4].RowsValues.Count - 1;
                int iTable5_length = iTable4_length + sheet16Template.Tables[5].RowsValues.Count - 1;
                int iTable6_length = iTable5_length + sheet16Template.Tables[6].RowsValues.Count - 1;
                int iTable7_length = iTable6_length + sheet16Template.Tables[7].RowsValues.Count - 1;
                int iTable8_length = iTable7_length + sheet16Template.Tables[8].RowsValues.Count - 1;
                int iTable9_length = iTable8_length + sheet16Template.Tables[9].RowsValues.Count - 1;
                int iTable10_length = iTable9_length + sheet16Template.Tables[10].RowsValues.Count - 1;
                int iTable11_length = iTable10_length + sheet16Template.Tables[11].RowsValues.Count - 1;

                // A click on the N_40 checkbox, at row 38 shifted by table 0, always passes that
                // cell's position and the table 0 offset to ToggleAnnexRowVisibility. This happens
                // whether the box was just checked or unchecked; the sibling boxes are handled in
                // the next block.
                if (idxRow == (38 + iTable0_length) && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    ToggleAnnexRowVisibility(38 + iTable0_length, GeneralFunctions.ArrayCellId("N_40")[0], sheet16, iTable0_length);
                }
                // N_40, N_42, N_43 and N_44 act as one exclusive group together with the three
                // boxes N_45 to N_47 on the rows below N_44. Checking N_40 clears all six others,
                // while unchecking it leaves them as they are.
                if (idxRow == (38 + iTable0_length) && idxCol == GeneralFunctions.ArrayCellId("N_40")[0])
                {
                    // ConvertToBool reads the N_40 cell as it stands after the click, so only a
                    // transition to checked triggers the clearing.
                    if (ConvertHelpers.ConvertToBool(sheet16.Cells[38 + iTable0_length, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                    {
                        sheet16.Cells[40 + iTable0_length, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheet16.Cells[41 + iTable0_length, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheet16.Cells[42 + iTable0_length, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheet16.Cells[43 + iTable0_length, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheet16.Cells[44 + iTable0_length, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheet16.Cells[45 + iTable0_length, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }
                // Checking N_42 clears N_40, N_43, N_44 and N_45 to N_47, then calls
                // ToggleAnnexRowVisibility with the same N_40 position and offset that the N_40
                // click uses. Unchecking N_42 does nothing in this block.
                if (idxRow == (40 + iTable0_length) && idxCol == GeneralFunctions.ArrayCellId("N_42")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sheet16.Cells[40 + iTable0_length, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        sheet16.Cells[38 + iTable0_length, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sheet16.Cells[41 + iTable0_length, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheet16.Cells[42 + iTable0_length, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheet16.Cells[43 + iTable0_length, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheet16.Cells[44 + iTable0_length, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheet16.Cells[45 + iTable0_length, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        ToggleAnnexRowVisibility(38 + iTable0_length, GeneralFunctions.ArrayCellId("N_40")[0], sheet16, iTable0_length);
                    }
                }
                // N_43 follows the same rule as N_42: when it becomes checked, every other box of
                // the group is cleared before ToggleAnnexRowVisibility is called with the N_40
                // position.
                if (idxRow == (41 + iTable0_length) && idxCol == GeneralFunctions.ArrayCellId("N_43")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sheet16.Cells[41 + iTable0_length, GeneralFunctions.ArrayCellId("N_43")[0]].Value))
                    {
                        sheet16.Cells[40 + iTable0_length, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheet16.Cells[38 + iTable0_length, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        sheet16.Cells[42 + iTable0_length, GeneralFunctions.ArrayCellId("N_44")[0]].Value = false;
                        sheet16.Cells[43 + iTable0_length, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheet16.Cells[44 + iTable0_length, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheet16.Cells[45 + iTable0_length, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                        ToggleAnnexRowVisibility(38 + iTable0_length, GeneralFunctions.ArrayCellId("N_40")[0], sheet16, iTable0_length);
                    }
                }
                // N_44 behaves differently from its siblings. Checking it clears only N_40, N_42
                // and N_43 and leaves N_45 to N_47 as they were, because the next block ties those
                // three to N_44. Unchecking it clears those three instead.
                if (idxRow == (42 + iTable0_length) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sheet16.Cells[42 + iTable0_length, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        sheet16.Cells[40 + iTable0_length, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheet16.Cells[41 + iTable0_length, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheet16.Cells[38 + iTable0_length, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        ToggleAnnexRowVisibility(38 + iTable0_length, GeneralFunctions.ArrayCellId("N_40")[0], sheet16, iTable0_length);
                    }
                    else
                    {
                        // With N_44 off, none of N_45, N_46 or N_47 may stay checked.
                        // ToggleAnnexRowVisibility is not called on this path.
                        sheet16.Cells[43 + iTable0_length, GeneralFunctions.ArrayCellId("N_45")[0]].Value = false;
                        sheet16.Cells[44 + iTable0_length, GeneralFunctions.ArrayCellId("N_46")[0]].Value = false;
                        sheet16.Cells[45 + iTable0_length, GeneralFunctions.ArrayCellId("N_47")[0]].Value = false;
                    }
                }
                // A click on any of rows 43 to 45 (shifted by table 0) is matched against the N_44
                // column, while the values are read from the N_45, N_46 and N_47 columns. If at
                // least one of those three is checked, N_44 is forced on and the other top-level
                // boxes are cleared, so a sub-choice is not left checked without N_44. If all
                // three are off, nothing changes here and N_44 keeps its state.
                if ((idxRow == (43 + iTable0_length) || idxRow == (44 + iTable0_length) || idxRow == (45 + iTable0_length)) && idxCol ==
                    GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    if (ConvertHelpers.ConvertToBool(sheet16.Cells[43 + iTable0_length, GeneralFunctions.ArrayCellId("N_45")[0]].Value)
                    || ConvertHelpers.ConvertToBool(sheet16.Cells[44 + iTable0_length, GeneralFunctions.ArrayCellId("N_46")[0]].Value) || ConvertHelpers.ConvertToBool(sheet16.Cells[45 + iTable0_length, GeneralFunctions.ArrayCellId("N_47")[0]].Value))
                    {
                        sheet16.Cells[40 + iTable0_length, GeneralFunctions.ArrayCellId("N_42")[0]].Value = false;
                        sheet16.Cells[41 + iTable0_length, GeneralFunctions.ArrayCellId("N_43")[0]].Value = false;
                        sheet16.Cells[38 + iTable0_length, GeneralFunctions.ArrayCellId("N_40")[0]].Value = false;
                        // N_44 is written directly as true. Its siblings were cleared on the lines
                        // just above, so the group ends with N_44 and the chosen sub-choices
                        // checked.
                        sheet16.Cells[42 + iTable0_length, GeneralFunctions.ArrayCellId("N_44")[0]].Value = true;
                        ToggleAnnexRowVisibility(38 + iTable0_length, GeneralFunctions.ArrayCellId("N_40")[0], sheet16, iTable0_length);
                    }
                }
                // Any click in rows 38 to 45 (shifted by table 0) whose column equals the N_44
                // column rebuilds the layout of the sheet's tables. It reads the checkbox values
                // left by the exclusive-group blocks above, so those blocks must run first.
                if (idxRow >= (38 + iTable0_length) && idxRow <= (45 + iTable0_length) && idxCol == GeneralFunctions.ArrayCellId("N_44")[0])
                {
                    // ClearAnnexData runs before any lock or formula is changed. It receives the
                    // same N_40 position and table 0 offset that are passed to
                    // ToggleAnnexRowVisibility above.
                    ClearAnnexData(38 + iTable0_length, GeneralFunctions.ArrayCellId("N_40")[0], sheet16, iTable0_length, ToKhaiInfo);
                    // The locked layout is chosen when the N_42 column holds true at row 40 or at
                    // row 42 (both shifted by table 0). Otherwise the else branch restores the
                    // editable layout with its formulas. Both branches first give row 60 the same
                    // four summing formulas.
                    if (ConvertHelpers.ConvertToBool(sheet16.Cells[40 + iTable0_length, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheet16.Cells[42 + iTable0_length,
                            GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // The two static cells are found by exact path match in the template. Find
                        // returns null when no static cell carries the path, and reading
                        // CellTemplate from null throws. The exception goes to the catch below,
                        // and the rest of this call is skipped.
                        var cellAF = sheet16Template.StaticCells.Find(cell => cell.Path.Equals(@"PL_01_ND20/Muc_III/Dong_II_1/ct12a"));
                        var cellAD = sheet16Template.StaticCells.Find(cell => cell.Path.Equals(@"PL_01_ND20/Muc_III/Dong_II_2/ct12a"));
                        // Columns AF to AI of row 60 (shifted by table 0) each add the same column
                        // at the two template row indices. The indices are pasted in as text with
                        // no adjustment, so RowIndex values 63 and 64 give AF63+AF64, AG63+AG64
                        // and so on. An empty string is passed as the fallback text.
                        sheet16.Cells[60 + iTable0_length, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula =
                            string.Format("AF{0}+AF{1}", ConvertHelpers.ToStringOrDefault(cellAF.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellAD.CellTemplate.RowIndex, ""));
                        sheet16.Cells[60 + iTable0_length, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula =
                            string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(cellAF.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellAD.CellTemplate.RowIndex, ""));
                        sheet16.Cells[60 + iTable0_length, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula =
                            string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(cellAF.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellAD.CellTemplate.RowIndex, ""));
                        sheet16.Cells[60 + iTable0_length, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula =
                            string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(cellAF.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellAD.CellTemplate.RowIndex, ""));

                        // Tables 1 through 8 are walked over their data rows. The template row
                        // start is treated as one-based, so subtracting 1 gives the first
                        // zero-based sheet row, and the loop covers exactly RowsValues.Count rows.
                        // For example, a table starting at 50 with 3 rows touches rows 49, 50 and
                        // 51.
                        for (int tableIdx = 1; tableIdx < 9; tableIdx++)
                        {
                            for (int rowIdx = sheet16Template.Tables[tableIdx].Location.DataLocationTemplateRowStart - 1; rowIdx < sheet16Template.Tables[tableIdx].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[tableIdx].RowsValues.Count; rowIdx++)
                            {
                                // In this locked layout, H, R and AF to AI stay editable, while J,
                                // N, V, AB and AJ are locked. The M, Y and AE formulas are
                                // removed, so those cells stop deriving from J minus H, V minus R
                                // and their absolute sum; the else branch below sets these
                                // formulas up again.
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = "";
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = true;
                            }
                        }

                        // This block runs only when the row 40 N_42 box is true and the click
                        // itself came from row 40. A click on another row of the group leaves rows
                        // 106 to 122 and table 9 untouched here, even when that box is set.
                        if (ConvertHelpers.ConvertToBool(sheet16.Cells[40 + iTable0_length, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == (40 + iTable0_length))
                        {
                            // Rows 106 to 122 after the table 8 offset, 17 rows in all, lose their
                            // M, N and R formulas and are locked. Column V gets a row-specific
                            // treatment: fixed difference, sum and ratio formulas on some rows,
                            // free entry on the others.
                            for (int i = (106 + iTable8_length); i < (123 + iTable8_length); i++)
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                if (i == (109 + iTable8_length))
                                {
                                    // The row number inserted is the loop index i itself, with no
                                    // 1 added, and the value two rows up is i-2. With
                                    // iTable8_length 10, i is 119 and the formula is V117-V119.
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == (111 + iTable8_length))
                                {
                                    // This row uses i-1 instead of i-2. With iTable8_length 10, i
                                    // is 121 and the text is V120-V121.
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i >= (114 + iTable9_length) && i < (119 + iTable8_length))
                                {
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else if (i == 119 + iTable8_length)
                                {
                                    // Placeholders [1] to [5] are replaced in order with i-7, i-6,
                                    // i-5, i-4 and i-2. The inserted numbers contain no brackets,
                                    // so a later Replace cannot hit an earlier result. With
                                    // iTable8_length 10, i is 129 and the formula reads
                                    // V122-V123-V124+V125-V127.
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]"
                                        .Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 120 + iTable8_length)
                                {
                                    // With iTable8_length 10, i is 130 and this gives
                                    // V122-V123-V124.
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]"
                                                .Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 121 + iTable8_length)
                                {
                                    // With iTable8_length 10, i is 131 and this gives
                                    // V130+V129+V128.
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]"
                                        .Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 122 + iTable8_length)
                                {
                                    // The IF guard returns 0 when the divisor is zero instead of
                                    // raising a division error, and ROUND keeps three decimals of
                                    // the percentage. With iTable8_length 10, i is 132 and the
                                    // formula is IF(V132<>0,ROUND(V128/V132*100,3),0).
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)"
                                        .Replace("[1]", (i).ToString()).Replace("[2]", (i - 4).ToString());
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else
                                {
                                    // Every row in the range not matched above has V cleared of
                                    // any formula and unlocked for typing.
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }

                            // Table 9's data rows, located by the same one-based start as tables 1
                            // to 8, are wiped. D becomes an empty string, M, N, R and V become 0,
                            // and all five are locked.
                            for (int i = sheet16Template.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet16Template.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[9].RowsValues.Count; i++)
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // This block runs whenever the row 42 N_42 box is true, whichever row was
                        // clicked. It sets the same V formulas on rows 106 to 122 as the block
                        // above, but its range of freely typed V rows starts at 114 plus the table
                        // 8 offset.
                        if (ConvertHelpers.ConvertToBool(sheet16.Cells[42 + iTable0_length, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = (106 + iTable8_length); i < (123 + iTable8_length); i++)
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                if (i == (109 + iTable8_length))
                                {
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == (111 + iTable8_length))
                                {
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i >= (114 + iTable8_length) && i < (119 + iTable8_length))
                                {
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else if (i == 119 + iTable8_length)
                                {
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]"
                                        .Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 120 + iTable8_length)
                                {
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]"
                                                .Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 121 + iTable8_length)
                                {
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]"
                                        .Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else if (i == 122 + iTable8_length)
                                {
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)"
                                        .Replace("[1]", (i).ToString()).Replace("[2]", (i - 4).ToString());
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                                else
                                {
                                    // On the remaining rows, M, N and R stay formula-free and
                                    // locked, while V is opened with no formula.
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }

                            // Unlike the row 40 case above, table 9 keeps whatever text is in
                            // column D and unlocks it, and V is unlocked rather than zeroed. M, N
                            // and R are still set to 0 and locked.
                            for (int i = sheet16Template.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet16Template.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[9].RowsValues.Count; i++)
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }
                        // Rows 166 to 199 after the table 10 offset and the table 11 data rows are
                        // reset only when the row 40 N_42 box is true and the click came from row
                        // 40. This is the same gate used for rows 106 to 122 above.
                        if (ConvertHelpers.ConvertToBool(sheet16.Cells[40 + iTable0_length, GeneralFunctions.ArrayCellId("N_42")[0]].Value) && idxRow == (40 + iTable0_length))
                        {
                            for (int i = (166 + iTable10_length); i < (200 + iTable10_length); i++)
                            {
                                // Rows 166, 176, 186, 191 and 194 to 199 (after offset) are
                                // skipped, so whatever they hold is left unchanged by this loop.
                                if (i == (166 + iTable10_length) || i == (176 + iTable10_length) || i == (186 + iTable10_length) || i == (191 + iTable10_length)
                                     || i == (194 + iTable10_length) || i == (195 + iTable10_length) || i == (196 + iTable10_length) || i == (197 + iTable10_length) || i == (198 + iTable10_length)
                                     || i == (199 + iTable10_length))
                                {
                                }
                                else
                                {
                                    // Every other row gets M, R and N set to 0 and locked, with V
                                    // emptied of its formula and opened for typing.
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                            }

                            // Table 11's data rows lose their D text and have M, N and R set to 0.
                            // All four columns are locked, while V is not touched.
                            for (int i = sheet16Template.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet16Template.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[11].RowsValues.Count; i++)
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                        // Inside this branch, a false row 40 N_42 box means the row 42 box is the
                        // one set. In that case rows 166 to 199 and table 11 return to their
                        // editable form.
                        if (!ConvertHelpers.ConvertToBool(sheet16.Cells[40 + iTable0_length, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = (166 + iTable10_length); i < (200 + iTable10_length); i++)
                            {
                                if (i == (166 + iTable10_length) || i == (176 + iTable10_length) || i == (186 + iTable10_length) || i == (191 + iTable10_length)
                                     || i == (194 + iTable10_length) || i == (195 + iTable10_length) || i == (196 + iTable10_length) || i == (197 + iTable10_length) || i == (198 + iTable10_length)
                                     || i == (199 + iTable10_length))
                                {
                                }
                                else if (i == (179 + iTable10_length) || i == (182 + iTable10_length) || i == (187 + iTable10_length) || i == (188 + iTable10_length))
                                {
                                    // Rows 179, 182, 187 and 188 (after offset) keep M, N and R at
                                    // 0 and locked, and take V as a plain typed value without a
                                    // formula.
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                }
                                else
                                {
                                    // The other rows have M, N and R zeroed but unlocked, and V is
                                    // locked behind their sum.
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                    // The formula refers to the cell's own row: adding 1 turns the
                                    // zero-based index i into the one-based row number, so i = 170
                                    // produces M171+N171+R171.
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                                }
                            }

                            // Table 11 keeps its D text and its M and N values and unlocks them,
                            // while R is set to 0 and locked. Column V of these rows is not
                            // touched here.
                            for (int i = sheet16Template.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet16Template.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[11].RowsValues.Count; i++)
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            }
                        }
                    }
                    else
                    {
                        // With neither N_42 box set, the sheet goes back to its editable layout.
                        // It starts with H and R of row 59 (after the table 0 offset), which the
                        // locked branch does not touch.
                        sheet16.Cells[59 + iTable0_length, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                        sheet16.Cells[59 + iTable0_length, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                        // The same two static cells and the same AF to AI summing formulas are
                        // used as in the locked branch.
                        var cellAF = sheet16Template.StaticCells.Find(cell => cell.Path.Equals(@"PL_01_ND20/Muc_III/Dong_II_1/ct12a"));
                        var cellAD = sheet16Template.StaticCells.Find(cell => cell.Path.Equals(@"PL_01_ND20/Muc_III/Dong_II_2/ct12a"));
                        sheet16.Cells[60 + iTable0_length, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula =
                            string.Format("AF{0}+AF{1}", ConvertHelpers.ToStringOrDefault(cellAF.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellAD.CellTemplate.RowIndex, ""));
                        sheet16.Cells[60 + iTable0_length, HTKKFile.ColumnLettersToIndex("AG") - 1].Formula =
                            string.Format("AG{0}+AG{1}", ConvertHelpers.ToStringOrDefault(cellAF.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellAD.CellTemplate.RowIndex, ""));
                        sheet16.Cells[60 + iTable0_length, HTKKFile.ColumnLettersToIndex("AH") - 1].Formula =
                            string.Format("AH{0}+AH{1}", ConvertHelpers.ToStringOrDefault(cellAF.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellAD.CellTemplate.RowIndex, ""));
                        sheet16.Cells[60 + iTable0_length, HTKKFile.ColumnLettersToIndex("AI") - 1].Formula =
                            string.Format("AI{0}+AI{1}", ConvertHelpers.ToStringOrDefault(cellAF.CellTemplate.RowIndex, ""), ConvertHelpers.ToStringOrDefault(cellAD.CellTemplate.RowIndex, ""));

                        // Tables 1 to 8 are reopened: every listed column is unlocked, and the
                        // three derived columns get their formulas back, each pointing at its own
                        // one-based row. For rowIdx 49, M becomes J50-H50, Y becomes V50-R50 and
                        // AE becomes ABS(M50)+ABS(Y50).
                        for (int tableIdx = 1; tableIdx < 9; tableIdx++)
                        {
                            for (int rowIdx = sheet16Template.Tables[tableIdx].Location.DataLocationTemplateRowStart - 1; rowIdx < sheet16Template.Tables[tableIdx].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[tableIdx].RowsValues.Count; rowIdx++)
                            {
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (rowIdx + 1).ToString());
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (rowIdx + 1).ToString());
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (rowIdx + 1).ToString());
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                                sheet16.Cells[rowIdx, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                            }
                        }

                        // Rows 106 to 122 after the table 8 offset get the full set of formulas.
                        // Unlike the locked layouts, the difference rows and row 120 compute M, N
                        // and R as well as V, and ordinary rows open M, N and R and total them in
                        // V.
                        for (int i = (106 + iTable8_length); i < (123 + iTable8_length); i++)
                        {
                            if (i == (109 + iTable8_length))
                            {
                                // With iTable8_length 10, i is 119, and the four columns become
                                // M117-M119, N117-N119, R117-R119 and V117-V119. The next case
                                // uses i-1 instead of i-2.
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", (i).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == (111 + iTable8_length))
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", (i).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i >= (114 + iTable8_length) && i < (119 + iTable8_length))
                            {
                                // As in the locked layouts, V stays free on these rows, and M, N
                                // and R are not changed here.
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else if (i == 119 + iTable8_length)
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]"
                                    .Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 120 + iTable8_length)
                            {
                                // Row 120 subtracts the rows at i-8, i-7 and i-6 in each of M, N,
                                // R and V. With iTable8_length 10, i is 130 and M becomes
                                // M122-M123-M124.
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]"
                                            .Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]"
                                            .Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]"
                                            .Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]"
                                            .Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 121 + iTable8_length)
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]"
                                    .Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 122 + iTable8_length)
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)"
                                    .Replace("[1]", (i).ToString()).Replace("[2]", (i - 4).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                // Ordinary rows open M, N and R for typing and lock V behind their
                                // sum. With iTable8_length 10, i = 116 gives M117+N117+R117.
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // Table 9 unlocks D, M and N without changing their values, while R and V
                        // are set to 0 and locked.
                        for (int i = sheet16Template.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet16Template.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[9].RowsValues.Count; i++)
                        {
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }

                        // Rows 166 to 199 after the table 10 offset follow the same pattern as the
                        // row 42 case above. The listed rows are skipped, rows 179, 182, 187 and
                        // 188 take a typed V, and the rest sum M, N and R into V.
                        for (int i = (166 + iTable10_length); i < (200 + iTable10_length); i++)
                        {
                            if (i == (166 + iTable10_length) || i == (176 + iTable10_length) || i == (186 + iTable10_length) || i == (191 + iTable10_length)
                                 || i == (194 + iTable10_length) || i == (195 + iTable10_length) || i == (196 + iTable10_length) || i == (197 + iTable10_length) || i == (198 + iTable10_length)
                                 || i == (199 + iTable10_length))
                            {
                            }
                            else if (i == (179 + iTable10_length) || i == (182 + iTable10_length) || i == (187 + iTable10_length) || i == (188 + iTable10_length))
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                            else
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // Table 11 is cleared before reopening: D becomes an empty string and M
                        // and N become 0, all three editable, while R is set to 0 and locked.
                        for (int i = sheet16Template.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet16Template.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[11].RowsValues.Count; i++)
                        {
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Value = "";
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                }
                // muc 2 dong 3
                if (idxRow == (100 + iTable8_length) && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    // X_102 and U_102 on row 100 after the table 8 offset are mutually exclusive:
                    // if the box that was clicked is now checked, the other is cleared.
                    // ToBoolOrDefault is given false as its default value.
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet16.Cells[100 + iTable8_length, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
                            sheet16.Cells[100 + iTable8_length, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet16.Cells[100 + iTable8_length, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
                            sheet16.Cells[100 + iTable8_length, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }

                }
                // The same exclusion applies to X_132 and U_132 on row 130 after the table 9
                // offset.
                if (idxRow == (130 + iTable9_length) && (idxCol == GeneralFunctions.ArrayCellId("X_132")[0] || idxCol == GeneralFunctions.ArrayCellId("U_132")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet16.Cells[130 + iTable9_length, GeneralFunctions.ArrayCellId("X_132")[0]].Value, false))
                            sheet16.Cells[130 + iTable9_length, GeneralFunctions.ArrayCellId("U_132")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet16.Cells[130 + iTable9_length, GeneralFunctions.ArrayCellId("U_132")[0]].Value, false))
                            sheet16.Cells[130 + iTable9_length, GeneralFunctions.ArrayCellId("X_132")[0]].Value = false;
                    }
                }
                // The same exclusion applies to X_162 and U_162 on row 160 after the table 10
                // offset.
                if (idxRow == (160 + iTable10_length) && (idxCol == GeneralFunctions.ArrayCellId("X_162")[0] || idxCol == GeneralFunctions.ArrayCellId("U_162")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet16.Cells[160 + iTable10_length, GeneralFunctions.ArrayCellId("X_162")[0]].Value, false))
                            sheet16.Cells[160 + iTable10_length, GeneralFunctions.ArrayCellId("U_162")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet16.Cells[160 + iTable10_length, GeneralFunctions.ArrayCellId("U_162")[0]].Value, false))
                            sheet16.Cells[160 + iTable10_length, GeneralFunctions.ArrayCellId("X_162")[0]].Value = false;
                    }
                }

                // A click on X_102 or U_102 also enters this block. It applies the exclusion and
                // then sets the lock state of column N, for rows 106 to 113 and for table 9, from
                // the X_102 value that results.
                if (idxRow == (100 + iTable8_length) && (idxCol == GeneralFunctions.ArrayCellId("X_102")[0] || idxCol == GeneralFunctions.ArrayCellId("U_102")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet16.Cells[100 + iTable8_length, GeneralFunctions.ArrayCellId("X_102")[0]].Value, false))
                            sheet16.Cells[100 + iTable8_length, GeneralFunctions.ArrayCellId("U_102")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_102")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet16.Cells[100 + iTable8_length, GeneralFunctions.ArrayCellId("U_102")[0]].Value, false))
                            sheet16.Cells[100 + iTable8_length, GeneralFunctions.ArrayCellId("X_102")[0]].Value = false;
                    }

                    // With X_102 checked, N is zeroed and locked on rows 106 to 113 (after offset,
                    // except 109 and 111) and on every table 9 data row.
                    if (ConvertHelpers.ConvertToBool(sheet16.Cells[100 + iTable8_length, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                    {
                        for (int i = 106 + iTable8_length; i < 114 + iTable8_length; i++)
                        {
                            if (i == 109 + iTable8_length || i == 111 + iTable8_length)
                            {

                            }
                            else
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }

                        for (int i = sheet16Template.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet16Template.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[9].RowsValues.Count; i++)
                        {
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // With X_102 off, N still stays zeroed and locked while either N_42 box is
                        // set, so this click does not undo the locked layout chosen by the
                        // checkbox group above.
                        if (ConvertHelpers.ConvertToBool(sheet16.Cells[40 + iTable0_length, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheet16.Cells[42 + iTable0_length, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 106 + iTable8_length; i < 114 + iTable8_length; i++)
                            {
                                if (i == 109 + iTable8_length || i == 111 + iTable8_length)
                                {

                                }
                                else
                                {
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                }
                            }

                            for (int i = sheet16Template.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet16Template.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[9].RowsValues.Count; i++)
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // Only when X_102 and both N_42 boxes are off is N reopened on those
                            // rows and on table 9. The values already in the cells are kept.
                            for (int i = 106 + iTable8_length; i < 114 + iTable8_length; i++)
                            {
                                if (i == 109 + iTable8_length || i == 111 + iTable8_length)
                                {

                                }
                                else
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }

                            for (int i = sheet16Template.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheet16Template.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[9].RowsValues.Count; i++)
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }

                // For X_132, the lock state of N is decided on rows 136 to 150 after the table 9
                // offset, skipping 138, 141 and 147, and on the table 10 data rows. Unlike X_102,
                // the N_42 boxes are not consulted, so unchecking X_132 reopens these cells.
                if (idxRow == (130 + iTable9_length) && (idxCol == GeneralFunctions.ArrayCellId("X_132")[0] || idxCol == GeneralFunctions.ArrayCellId("U_132")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet16.Cells[130 + iTable9_length, GeneralFunctions.ArrayCellId("X_132")[0]].Value, false))
                            sheet16.Cells[130 + iTable9_length, GeneralFunctions.ArrayCellId("U_132")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_132")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet16.Cells[130 + iTable9_length, GeneralFunctions.ArrayCellId("U_132")[0]].Value, false))
                            sheet16.Cells[130 + iTable9_length, GeneralFunctions.ArrayCellId("X_132")[0]].Value = false;
                    }
                    if (ConvertHelpers.ConvertToBool(sheet16.Cells[130 + iTable9_length, GeneralFunctions.ArrayCellId("X_132")[0]].Value))
                    {
                        // Checked X_132 zeroes and locks N on every covered row.
                        for (int i = 136 + iTable9_length; i < 151 + iTable9_length; i++)
                        {
                            if (i == 138 + iTable9_length || i == 141 + iTable9_length || i == 147 + iTable9_length)
                            {

                            }
                            else
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }

                        for (int i = sheet16Template.Tables[10].Location.DataLocationTemplateRowStart - 1; i < sheet16Template.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[10].RowsValues.Count; i++)
                        {
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // Reopened cells keep their current values; nothing is zeroed on this
                        // path.
                        for (int i = 136 + iTable9_length; i < 151 + iTable9_length; i++)
                        {
                            if (i == 138 + iTable9_length || i == 141 + iTable9_length || i == 147 + iTable9_length)
                            {

                            }
                            else
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        for (int i = sheet16Template.Tables[10].Location.DataLocationTemplateRowStart - 1; i < sheet16Template.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[10].RowsValues.Count; i++)
                        {
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }


                // For X_162, the same decision covers rows 167 to 193 after the table 10 offset,
                // skipping 176, 179, 182, 186, 187, 188 and 191, and the table 11 data rows.
                if (idxRow == (160 + iTable10_length) && (idxCol == GeneralFunctions.ArrayCellId("X_162")[0] || idxCol == GeneralFunctions.ArrayCellId("U_162")[0]))
                {
                    if (idxCol == GeneralFunctions.ArrayCellId("X_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet16.Cells[160 + iTable10_length, GeneralFunctions.ArrayCellId("X_162")[0]].Value, false))
                            sheet16.Cells[160 + iTable10_length, GeneralFunctions.ArrayCellId("U_162")[0]].Value = false;
                    }
                    if (idxCol == GeneralFunctions.ArrayCellId("U_162")[0])
                    {
                        if (ConvertHelpers.ToBoolOrDefault(sheet16.Cells[160 + iTable10_length, GeneralFunctions.ArrayCellId("U_162")[0]].Value, false))
                            sheet16.Cells[160 + iTable10_length, GeneralFunctions.ArrayCellId("X_162")[0]].Value = false;
                    }

                    // Checked X_162 zeroes and locks N on every covered row.
                    if (ConvertHelpers.ConvertToBool(sheet16.Cells[160 + iTable10_length, GeneralFunctions.ArrayCellId("X_162")[0]].Value))
                    {
                        for (int i = 167 + iTable10_length; i < 194 + iTable10_length; i++)
                        {
                            if (i == 176 + iTable10_length || i == 179 + iTable10_length || i == 182 + iTable10_length || i == 186 + iTable10_length
                                 || i == 187 + iTable10_length || i == 188 + iTable10_length || i == 191 + iTable10_length)
                            {

                            }
                            else
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }

                        for (int i = sheet16Template.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet16Template.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[11].RowsValues.Count; i++)
                        {
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // With X_162 off but the row 40 N_42 box set, N stays locked with its
                        // current value. Only the row 40 box is read here, not the row 42 one.
                        if (ConvertHelpers.ConvertToBool(sheet16.Cells[40 + iTable0_length, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                        {
                            for (int i = 167 + iTable10_length; i < 194 + iTable10_length; i++)
                            {
                                if (i == 176 + iTable10_length || i == 179 + iTable10_length || i == 182 + iTable10_length || i == 186 + iTable10_length
                                     || i == 187 + iTable10_length || i == 188 + iTable10_length || i == 191 + iTable10_length)
                                {

                                }
                                else
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }

                            for (int i = sheet16Template.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet16Template.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[11].RowsValues.Count; i++)
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // With neither box set, N is reset to 0 and unlocked on the covered
                            // rows and on table 11.
                            for (int i = 167 + iTable10_length; i < 194 + iTable10_length; i++)
                            {
                                if (i == 176 + iTable10_length || i == 179 + iTable10_length || i == 182 + iTable10_length || i == 186 + iTable10_length
                                     || i == 187 + iTable10_length || i == 188 + iTable10_length || i == 191 + iTable10_length)
                                {

                                }
                                else
                                {
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                    sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                }
                            }

                            for (int i = sheet16Template.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheet16Template.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheet16Template.Tables[11].RowsValues.Count; i++)
                            {
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheet16.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception is logged under this method's name and not rethrown. The caller
                // sees no error, and cells changed before the failure stay changed.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // Runs on every exit and matches the SuspendLayout at the top, so the spread lays
                // out again with all applied changes.
                winFpSpread.ResumeLayout();
            }
        }
    }
}
