/*
 * Rebuilds the entry layout of sheet 20 from its checkbox cells. Rows marked "x" are hidden or
 * shown, cells are locked or opened, derived cells get formulas or are left for typed values, and
 * some fixed amounts are reset to zero. Fixed rows are found as a template offset plus a running
 * end value built from the row counts of tables 0 to 10, so fixed rows below a table move down as
 * that table grows. Each table's own data rows come from its template start and its row count. The
 * checkbox cells at rows 40 and 42 choose between a manual layout and the default formula layout
 * for tables 1 to 8, the table 9 block and the table 11 block. The X_102, X_141 and X_171
 * checkboxes then set the N column locks of the table 9, 10 and 11 regions, and this later step
 * overrides N locks set earlier; the sheet info is read for sizes and positions but never written.
 */
using System;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using DataTable = System.Data.DataTable;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
        /// <summary>
        /// Reapplies every lock, formula and visibility rule on this sheet from the current
        /// checkbox values. Each branch sets both states explicitly, so the method can run again
        /// after any checkbox changes.
        /// </summary>
        public void AutoBindData_20(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // The method needs at least twelve entries in sheetInfo.Tables. Tables 0 to 10 are
            // read up front, before any cell is changed, while Tables[11] is first reached inside
            // the branches, after earlier cells have already been rewritten.
            try
            {
                // The same index selects both the spread sheet and its SheetInfos entry, so the
                // two collections must stay in the same order.
                int sheetIndex = 20;

                // Every Locked, Formula, Value and Visible change below is made on this view.
                // Nothing is copied back into sheetInfo here, so the model keeps its values until
                // other code syncs it.
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                // sheetInfo only supplies row counts and one-based template start rows. Its tables
                // are reached by fixed positions 0 to 11, so reordering the tables in the template
                // changes which rows each block edits.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                // Tính chỉ số dòng kết thúc của từng bảng
                int indexRowEndBang1 = sheetInfo.Tables[0].RowsValues.Count;
                // From the second table on, each table adds its row count minus one, so the later
                // fixed-row offsets shift by how much each dynamic table has grown. For example, 3
                // rows in table 0 and 4 in table 1 give 3 + 4 - 1 = 6.
                int indexRowEndBang2 = indexRowEndBang1 + sheetInfo.Tables[1].RowsValues.Count - 1;
                // A table with one row adds nothing to the running end, and an empty table
                // subtracts one. For example, end1 = 5 and an empty table 2 give end3 = 5 + 0 - 1
                // = 4. Only end1, end9, end10 and end11 are used as offsets later: end1 shifts
                // rows 38 to 59, end9 rows 100 to 132, end10 rows 139 to 159 and end11 rows 169 to
                // 233.
                int indexRowEndBang3 = indexRowEndBang2 + sheetInfo.Tables[2].RowsValues.Count - 1;
                int indexRowEndBang4 = indexRowEndBang3 + sheetInfo.Tables[3].RowsValues.Count - 1;
                int indexRowEndBang5 = indexRowEndBang4 + sheetInfo.Tables[4].RowsValues.Count - 1;
                int indexRowEndBang6 = indexRowEndBang5 + sheetInfo.Tables[5].RowsValues.Count - 1;
                int indexRowEndBang7 = indexRowEndBang6 + sheetInfo.Tables[6].RowsValues.Count - 1;
                int indexRowEndBang8 = indexRowEndBang7 + sheetInfo.Tables[7].RowsValues.Count - 1;
                int indexRowEndBang9 = indexRowEndBang8 + sheetInfo.Tables[8].RowsValues.Count - 1;
                int indexRowEndBang10 = indexRowEndBang9 + sheetInfo.Tables[9].RowsValues.Count - 1;
                // This end stops at Tables[10]. Tables[11] is reached only through its own
                // template start row, so its growth shifts none of the fixed offsets used in this
                // method.
                int indexRowEndBang11 = indexRowEndBang10 + sheetInfo.Tables[10].RowsValues.Count - 1;

                // The checkbox is read from a row that shifts with the first table's length. The
                // first element returned by ArrayCellId is used as the column.
                if ((ConvertHelpers.ConvertToBool(sheet.Cells[38 + indexRowEndBang1, GeneralFunctions.ArrayCellId("N_40")[0]].Value)))
                {
                    // Only rows marked "x" in column AS, from this row down to the last non-empty
                    // row, are hidden. Unmarked rows are never touched.
                    for (int rowIndex = 51 + indexRowEndBang1; rowIndex < sheet.NonEmptyRowCount; rowIndex++)
                    {
                        // The compare is an exact ordinal match on the displayed text, so "X" or "
                        // x" does not count as a mark. The upper bound is NonEmptyRowCount, so
                        // rows after the last non-empty row are not visited.
                        if (sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                        {
                            // Hiding changes only visibility. The cell values in the row stay in
                            // the sheet and are still there for any later reading.
                            sheet.Rows[rowIndex].Visible = false;
                        }
                    }
                }
                else
                {
                    // This mirror branch shows the marked rows again, so clearing the checkbox
                    // undoes the hiding.
                    for (int rowIndex = 51 + indexRowEndBang1; rowIndex < sheet.NonEmptyRowCount; rowIndex++)
                    {
                        if (sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                        {
                            // Rows without the mark are not touched here, so a row hidden by other
                            // code stays hidden when this branch runs.
                            sheet.Rows[rowIndex].Visible = true;
                        }
                    }
                }

                // Either of the two checkbox rows switches tables 1 to 8 to manual entry. The
                // derived columns then lose their formulas and become editable.
                if ((ConvertHelpers.ConvertToBool(sheet.Cells[40 + indexRowEndBang1, GeneralFunctions.ArrayCellId("N_42")[0]].Value)) ||
                    (ConvertHelpers.ConvertToBool(sheet.Cells[42 + indexRowEndBang1, GeneralFunctions.ArrayCellId("N_42")[0]].Value)))
                {
                    // Only tables 1 through 8 are covered here. Tables 9 and 11 are handled
                    // separately below.
                    for (int i = 1; i < 9; i++)
                    {
                        // DataLocationTemplateRowStart is one-based, so subtracting 1 gives the
                        // sheet row index. An empty table gives no iterations.
                        for (int rowIndex = sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[i].RowsValues.Count; rowIndex++)
                        {
                            // In manual mode H, R and AG to AK are opened for typing, while J, N,
                            // V and AB are locked. The default branch further down unlocks all of
                            // these and rebuilds M, Y and AF.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                            // Clearing the formula leaves M as a plain value cell, where the user
                            // enters the figure directly.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            // Y and AF lose their formulas as M does. The difference and
                            // absolute-sum columns then hold plain values until the default branch
                            // writes the formulas back.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "";
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                            // AG to AK are unlocked in both the manual and the default layout, so
                            // these five columns stay editable whichever checkbox is set.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                        }
                    }

                    // Only this row-40 branch locks D and V in the table 9 data rows. The branch
                    // that follows unlocks both again.
                    if ((ConvertHelpers.ConvertToBool(sheet.Cells[40 + indexRowEndBang1, GeneralFunctions.ArrayCellId("N_42")[0]].Value)))
                    {
                        for (int rowIndex = 106 + indexRowEndBang9; rowIndex < 123 + indexRowEndBang9; rowIndex++)
                        {
                            // The fixed table 9 rows run from 106 to 122 past end9. With end9 at 2
                            // that is sheet rows 108 to 124, where M, N and R are locked in this
                            // mode.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }

                        // In column V the range up to 132 is wider than the M/N/R range up to 123.
                        // The V formulas are removed and the cells unlocked, so these rows take
                        // typed totals.
                        for (int rowIndex = 106 + indexRowEndBang9; rowIndex < 132 + indexRowEndBang9; rowIndex++)
                        {
                            // Rows 123 to 131 past end9 have only V changed. Their M, N and R keep
                            // whatever lock state they had before.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }

                        for (int rowIndex = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; rowIndex++)
                        {
                            // Every column touched in the table 9 data rows ends locked here, so
                            // the detail lines are read-only in row-40 mode, while the fixed V
                            // cells above are open for typing.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    // This branch runs after the row-40 branch and writes the same cells, so when
                    // both checkboxes are set, its lock states are the ones that remain.
                    if ((ConvertHelpers.ConvertToBool(sheet.Cells[42 + indexRowEndBang1, GeneralFunctions.ArrayCellId("N_44")[0]].Value)))
                    {
                        for (int rowIndex = 106 + indexRowEndBang9; rowIndex < 123 + indexRowEndBang9; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }

                        for (int rowIndex = 106 + indexRowEndBang9; rowIndex < 132 + indexRowEndBang9; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }

                        // The M, N and R locks and the V clearing repeat the row-40 branch. Only D
                        // and V of the table 9 data rows come out differently: both are unlocked
                        // here.
                        for (int rowIndex = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                    }

                    // The row-40 checkbox alone decides this table 11 handling. When it is set,
                    // the fixed table 11 rows take typed V amounts with M, N and R locked.
                    if ((ConvertHelpers.ConvertToBool(sheet.Cells[40 + indexRowEndBang1, GeneralFunctions.ArrayCellId("N_42")[0]].Value)))
                    {
                        // The skipped offsets +5, +6, +7 and +14 keep whatever lock state they had
                        // before.
                        for (int rowIndex = 220 + indexRowEndBang11; rowIndex < 234 + indexRowEndBang11; rowIndex++)
                        {
                            // Relative to 219, the skipped rows are 224, 225, 226 and 233 past
                            // end11. The loop starts at 220, so offset +1 is the first row
                            // handled.
                            if (rowIndex == 219 + indexRowEndBang11 + 5
                                || rowIndex == 219 + indexRowEndBang11 + 6
                                || rowIndex == 219 + indexRowEndBang11 + 7
                                || rowIndex == 219 + indexRowEndBang11 + 14)
                            {
                                continue;
                            }
                            // With end11 at 0, this locks M, R and N on rows 220 to 223 and 227 to
                            // 232.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        // Every V cell from 175 to 233 has its formula cleared and is unlocked.
                        // The opposite branch below restores formulas on listed rows only.
                        for (int rowIndex = 175 + indexRowEndBang11; rowIndex < 234 + indexRowEndBang11; rowIndex++)
                        {
                            // This loop starts at 175, well above the M, N and R loop at 220, so
                            // rows 175 to 219 have only V changed.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }

                        // The table 11 data rows lock D, M, N and R here, and V is not touched.
                        for (int rowIndex = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }

                    // This branch runs only when row 42 alone is set. In that case tables 1 to 8
                    // are unlocked, but table 11 keeps its default entry rules.
                    if (!(ConvertHelpers.ConvertToBool(sheet.Cells[40 + indexRowEndBang1, GeneralFunctions.ArrayCellId("N_42")[0]].Value)))
                    {
                        // The skip list is the same as in the row-40 loop, so rows 224, 225, 226
                        // and 233 past end11 keep their state on this path too.
                        for (int rowIndex = 220 + indexRowEndBang11; rowIndex < 234 + indexRowEndBang11; rowIndex++)
                        {
                            if (rowIndex == 219 + indexRowEndBang11 + 5
                                || rowIndex == 219 + indexRowEndBang11 + 6
                                || rowIndex == 219 + indexRowEndBang11 + 7
                                || rowIndex == 219 + indexRowEndBang11 + 14)
                            {
                                continue;
                            }
                            // Values are zeroed before unlocking, so no stale figure stays in a
                            // cell the user can now edit.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            // Zeroing happens on every pass through this branch, so any amounts
                            // typed into these M, N and R cells are reset each time the layout is
                            // reapplied.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }

                        for (int rowIndex = 175 + indexRowEndBang11; rowIndex < 234 + indexRowEndBang11; rowIndex++)
                        {
                            // Only these rows get V linked back to AN on the same row. All other V
                            // cells in the range keep the cleared, unlocked state set earlier.
                            if (rowIndex == 175 + indexRowEndBang11 ||
                                rowIndex == 176 + indexRowEndBang11 ||
                                rowIndex == 190 + indexRowEndBang11 ||
                                rowIndex == 191 + indexRowEndBang11 ||
                                rowIndex == 206 + indexRowEndBang11 ||
                                rowIndex == 211 + indexRowEndBang11 ||
                                rowIndex == 219 + indexRowEndBang11 ||
                                rowIndex == 219 + indexRowEndBang11 + 6 ||
                                rowIndex == 219 + indexRowEndBang11 + 7 ||
                                rowIndex == 219 + indexRowEndBang11 + 8 ||
                                rowIndex == 219 + indexRowEndBang11 + 14)
                            {
                                // Spreadsheet references are one-based, hence rowIndex + 1. For
                                // example, rowIndex 175 gives "AN176".
                                sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (rowIndex + 1).ToString();
                                // With end11 at 0, offsets +6, +7 and +8 are rows 225, 226 and
                                // 227. The last one gets "AN228", and each listed row is locked so
                                // its value cannot be typed over.
                                sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // D, M and N open and R locks for the table 11 data rows. The default
                        // branch further down sets these same four states.
                        for (int rowIndex = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                }
                else
                {
                    // This row is unlocked only in the default branch. The branch above never
                    // relocks it.
                    sheet.Cells[59 + indexRowEndBang1, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                    sheet.Cells[59 + indexRowEndBang1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                    // The default loop covers the same tables 1 to 8 as manual mode and writes
                    // each affected column back, so clearing both checkboxes undoes the manual
                    // layout on every data row.
                    for (int i = 1; i < 9; i++)
                    {
                        for (int rowIndex = sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[i].RowsValues.Count; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                            // Restores the default difference formula. rowIndex 10 becomes
                            // "J11-H11", because A1 references count from 1.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (rowIndex + 1).ToString());
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            // Y is V minus R on the same row. For example, rowIndex 10 gives
                            // "V11-R11".
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (rowIndex + 1).ToString());
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                            // AF holds the sum of the absolute values of the two differences. For
                            // example, M = -5 and Y = 3 give AF = 8.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (rowIndex + 1).ToString());
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                        }
                    }

                    // Fixed table 9 rows 106 to 113 past end9 reopen M, N and R. With end9 at 0
                    // these are rows 106, 107, 108, 110, 112 and 113.
                    for (int rowIndex = 106 + indexRowEndBang9; rowIndex < 114 + indexRowEndBang9; rowIndex++)
                    {
                        // Offsets +3 and +5 are formula rows, built in the next loop, so they must
                        // stay locked.
                        if (rowIndex == 106 + indexRowEndBang9 + 3 || rowIndex == 106 + indexRowEndBang9 + 5)
                        {
                            continue;
                        }

                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                    }

                    // Each of the eight V cells in this range receives a formula and is locked, so
                    // V in this block is computed in the default layout.
                    for (int rowIndex = 106 + indexRowEndBang9; rowIndex < 114 + indexRowEndBang9; rowIndex++)
                    {
                        if (rowIndex == 106 + indexRowEndBang9 + 3)
                        {
                            // The A1 references here are one-based. At offset 0, rowIndex 109
                            // gives "V107-V109", which reads zero-based rows 106 and 108.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (rowIndex - 2).ToString()).Replace("@@@", rowIndex.ToString());
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (rowIndex == 106 + indexRowEndBang9 + 5)
                        {
                            // At offset 0, rowIndex 111 gives "V110-V111", the zero-based rows at
                            // offsets +3 and +4.
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (rowIndex - 1).ToString()).Replace("@@@", rowIndex.ToString());
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else
                        {
                            // Every other row totals its own M, N and R. For example, rowIndex 106
                            // gives "M107+N107+R107".
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (rowIndex + 1).ToString());
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    // Offsets +20 to +24 (rows 126 to 130 when end9 is 0) and row 132 are not
                    // matched. Their V keeps whatever formula and lock state it already had,
                    // including a state set by the manual branch.
                    for (int rowIndex = 121 + indexRowEndBang9; rowIndex < 133 + indexRowEndBang9; rowIndex++)
                    {
                        // These offsets are written relative to 106 but fall inside the loop's 121
                        // to 132 range. For example, +15 is row 121.
                        if (rowIndex == 106 + indexRowEndBang9 + 15 || rowIndex == 106 + indexRowEndBang9 + 16 || rowIndex == 106 + indexRowEndBang9 + 17 || rowIndex == 106 + indexRowEndBang9 + 18 || rowIndex == 106 + indexRowEndBang9 + 19 || rowIndex == 106 + indexRowEndBang9 + 25)
                        {
                            // For example, with end9 at 0, row 131 (offset +25) gets "AN132" and
                            // row 121 (offset +15) gets "AN122".
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (rowIndex + 1).ToString();
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    // The default table 9 detail rows open D, M and N while R and V are locked.
                    // Row-40 mode locks all five.
                    for (int rowIndex = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; rowIndex++)
                    {
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                    }

                    // The fixed table 11 rows are handled exactly as in the row-42-only branch.
                    // Any amounts typed into these M, N and R cells are reset to 0 each time the
                    // default layout is applied.
                    for (int rowIndex = 220 + indexRowEndBang11; rowIndex < 234 + indexRowEndBang11; rowIndex++)
                    {
                        if (rowIndex == 219 + indexRowEndBang11 + 5
                            || rowIndex == 219 + indexRowEndBang11 + 6
                            || rowIndex == 219 + indexRowEndBang11 + 7
                            || rowIndex == 219 + indexRowEndBang11 + 14)
                        {
                            continue;
                        }
                        // This zeroes the same cells as the row-42-only branch above, so both
                        // default paths leave table 11 in the same state.
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                    }

                    // The formula text depends only on rowIndex, so repeated passes write the same
                    // string and lock state to each listed row.
                    for (int rowIndex = 175 + indexRowEndBang11; rowIndex < 234 + indexRowEndBang11; rowIndex++)
                    {
                        if (rowIndex == 175 + indexRowEndBang11 ||
                            rowIndex == 176 + indexRowEndBang11 ||
                            rowIndex == 190 + indexRowEndBang11 ||
                            rowIndex == 191 + indexRowEndBang11 ||
                            rowIndex == 206 + indexRowEndBang11 ||
                            rowIndex == 211 + indexRowEndBang11 ||
                            rowIndex == 219 + indexRowEndBang11 ||
                            rowIndex == 219 + indexRowEndBang11 + 6 ||
                            rowIndex == 219 + indexRowEndBang11 + 7 ||
                            rowIndex == 219 + indexRowEndBang11 + 8 ||
                            rowIndex == 219 + indexRowEndBang11 + 14)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (rowIndex + 1).ToString();
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    for (int rowIndex = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; rowIndex++)
                    {
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                    }
                }

                // This runs after the block above and overrides only the N column locks set there.
                // Moving it earlier would let those locks be overwritten.
                if (ConvertHelpers.ConvertToBool(sheet.Cells[100 + indexRowEndBang9, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                {
                    // Offsets +3 and +5 are skipped in every branch of this step, so their N lock
                    // is never changed by the X_102 logic.
                    for (int rowIndex = 106 + indexRowEndBang9; rowIndex < 114 + indexRowEndBang9; rowIndex++)
                    {
                        if (rowIndex == 106 + indexRowEndBang9 + 3 || rowIndex == 106 + indexRowEndBang9 + 5)
                        {
                            continue;
                        }
                        else
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    // Rows 126 to 131 are relocked only when this checkbox is set. The row-40/42
                    // path below leaves them as the block above set them.
                    for (int rowIndex = 126 + indexRowEndBang9; rowIndex < 132 + indexRowEndBang9; rowIndex++)
                    {
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    for (int rowIndex = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; rowIndex++)
                    {
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // Even with the X_102 checkbox cleared, N stays locked while either row-40/42
                    // checkbox is set, matching the manual-entry mode above.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + indexRowEndBang1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) ||
                    ConvertHelpers.ConvertToBool(sheet.Cells[42 + indexRowEndBang1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int rowIndex = 106 + indexRowEndBang9; rowIndex < 114 + indexRowEndBang9; rowIndex++)
                        {
                            if (rowIndex == 106 + indexRowEndBang9 + 3 || rowIndex == 106 + indexRowEndBang9 + 5)
                            {
                                continue;
                            }
                            else
                                sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (int rowIndex = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // N is unlocked only when none of the three checkboxes is set.
                        for (int rowIndex = 106 + indexRowEndBang9; rowIndex < 114 + indexRowEndBang9; rowIndex++)
                        {
                            if (rowIndex == 106 + indexRowEndBang9 + 3 || rowIndex == 106 + indexRowEndBang9 + 5)
                            {
                                continue;
                            }
                            else
                                sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        for (int rowIndex = 126 + indexRowEndBang9; rowIndex < 132 + indexRowEndBang9; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        for (int rowIndex = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }

                // Offsets 147, 150 and 156 are never touched in either branch, so their lock state
                // comes from the sheet template.
                if ((ConvertHelpers.ConvertToBool(sheet.Cells[139 + indexRowEndBang10, GeneralFunctions.ArrayCellId("X_141")[0]].Value)))
                {
                    // With end10 at 0, the rows handled are 145 to 159, except 147, 150 and 156.
                    for (int rowIndex = 145 + indexRowEndBang10; rowIndex < 160 + indexRowEndBang10; rowIndex++)
                    {
                        if (rowIndex == 147 + indexRowEndBang10 || rowIndex == 150 + indexRowEndBang10 || rowIndex == 156 + indexRowEndBang10)
                        {
                            continue;
                        }
                        else
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    // Unlike the table 9 and table 11 steps, this one does not consult the row-40
                    // or row-42 checkboxes. X_141 alone chooses locked or open.
                    for (int rowIndex = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; rowIndex++)
                    {
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    for (int rowIndex = 145 + indexRowEndBang10; rowIndex < 160 + indexRowEndBang10; rowIndex++)
                    {
                        if (rowIndex == 147 + indexRowEndBang10 || rowIndex == 150 + indexRowEndBang10 || rowIndex == 156 + indexRowEndBang10)
                        {
                            continue;
                        }
                        else
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }

                    for (int rowIndex = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; rowIndex++)
                    {
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }

                // In column N, two ranges are locked: 220 to 223 and 228 to 232. Rows 224 to 227
                // are left alone.
                if ((ConvertHelpers.ConvertToBool(sheet.Cells[169 + indexRowEndBang11, GeneralFunctions.ArrayCellId("X_171")[0]].Value)))
                {
                    for (int rowIndex = 220 + indexRowEndBang11; rowIndex < 224 + indexRowEndBang11; rowIndex++)
                    {
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    // Row 233 past end11 lies outside this range, although the earlier steps work
                    // on the 220 to 233 block.
                    for (int rowIndex = 228 + indexRowEndBang11; rowIndex < 233 + indexRowEndBang11; rowIndex++)
                    {
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    for (int rowIndex = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; rowIndex++)
                    {
                        sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // With X_171 cleared, the row-40 checkbox still forces these N cells locked.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + indexRowEndBang1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // Only the row-40 checkbox counts here, while the table 9 step also
                        // accepts row 42. With only row 42 set and X_171 cleared, these N cells
                        // are unlocked.
                        for (int rowIndex = 220 + indexRowEndBang11; rowIndex < 224 + indexRowEndBang11; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (int rowIndex = 228 + indexRowEndBang11; rowIndex < 233 + indexRowEndBang11; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (int rowIndex = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // The N cells opened here match the open state the default and row-42-only
                        // layouts give the fixed table 11 rows.
                        for (int rowIndex = 220 + indexRowEndBang11; rowIndex < 224 + indexRowEndBang11; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        for (int rowIndex = 228 + indexRowEndBang11; rowIndex < 233 + indexRowEndBang11; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        for (int rowIndex = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; rowIndex < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; rowIndex++)
                        {
                            sheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
                
            }
            catch (Exception exception)
            {
                // Any exception is logged and swallowed. Changes made before the failure stay
                // applied, leaving the sheet partly updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }
    }
}
