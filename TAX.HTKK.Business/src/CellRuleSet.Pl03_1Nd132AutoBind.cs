/*
 * Sets which input cells of one declaration sheet can be edited, based on boolean cells read from
 * that same sheet. It locks or unlocks cells, clears or rebuilds formulas, and hides or shows rows
 * marked "x". Fixed row numbers are shifted by running offsets built from the row counts of the
 * sheet's repeating tables, so each rule still lands on the right row after a table grows. The
 * blocks run in a fixed order and later blocks overwrite earlier Locked flags, notably the column
 * N rules near the end. Any exception is logged and swallowed, so a failure leaves the sheet only
 * partly updated.
 */
using System;
using System.Reflection;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {

        /// <summary>
        /// Works only by side effects on cells and rows of winFpSpread, using the table layout held
        /// in ToKhaiInfo for the same sheet; it returns nothing and reports no failure to the
        /// caller.
        /// </summary>
        public void AutoBindData_17(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The same index selects both the spread sheet and its layout in
                // ToKhaiInfo.SheetInfos, so both collections must hold this form at the same
                // position.
                int tableId = idxPL03_01GDLK_ND132;
                SheetView sv = winFpSpread.Sheets[tableId];
                HTKKCMCSheetInfo csa = ToKhaiInfo.SheetInfos[tableId];
                // cerr1 is the full row count of table 0, and each later offset adds its own
                // table's row count minus one. So cerr21 covers tables 0 to 8, cerr22 adds table 9
                // and cerr23 adds table 10. Example: table 0 with 2 rows and table 1 with 4 give
                // cerr1 = 2 and cerr2 = 2 + 4 - 1 = 5. If tables 2 to 8 hold one row each, cerr21
                // is also 5. Tables must have at least 12 entries, or the indexing throws into the
                // catch.
                int cerr1 = csa.Tables[0].RowsValues.Count;
                int cerr2 = cerr1 + csa.Tables[1].RowsValues.Count - 1;
                int cerr3 = cerr2 + csa.Tables[2].RowsValues.Count - 1;
                int cerr12 = cerr3 + csa.Tables[3].RowsValues.Count - 1;
                int cerr15 = cerr12 + csa.Tables[4].RowsValues.Count - 1;
                int cerr13 = cerr15 + csa.Tables[5].RowsValues.Count - 1;
                int cerr17 = cerr13 + csa.Tables[6].RowsValues.Count - 1;
                int cerr18 = cerr17 + csa.Tables[7].RowsValues.Count - 1;
                int cerr21 = cerr18 + csa.Tables[8].RowsValues.Count - 1;
                int cerr22 = cerr21 + csa.Tables[9].RowsValues.Count - 1;
                int cerr23 = cerr22 + csa.Tables[10].RowsValues.Count - 1;
                int cerr24 = cerr23 + csa.Tables[11].RowsValues.Count - 1;
                // The boolean at row 38 + cerr1, in the column ArrayCellId returns for "N_40",
                // decides whether the marked rows below are hidden or shown again. Both branches
                // act on the same rows, so clearing the value undoes the hiding.
                if (ConvertHelpers.ConvertToBool(sv.Cells[38 + cerr1, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                {
                    // Scans from row 51 + cerr1 to the last non-empty row. Only rows whose AS text
                    // is exactly "x" are touched; the comparison is case-sensitive.
                    for (int ii = 51 + cerr1; ii < sv.NonEmptyRowCount; ii++)
                    {
                        // Every letter lookup in this method is reduced by one before it indexes
                        // the zero-based Cells collection.
                        if (sv.Cells[ii, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                        {
                            sv.Rows[ii].Visible = false;
                        }
                    }
                }
                else
                {
                    // Only rows marked "x" are made visible, so any unmarked row that is hidden
                    // stays hidden.
                    for (int ii = 51 + cerr1; ii < sv.NonEmptyRowCount; ii++)
                    {
                        if (sv.Cells[ii, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                        {
                            sv.Rows[ii].Visible = true;
                        }
                    }
                }
                // A true value at either row 40 + cerr1 or row 42 + cerr1, both read from the N_42
                // column, selects the restricted layout. The else branch further down rebuilds the
                // open layout and its formulas.
                if (ConvertHelpers.ConvertToBool(sv.Cells[40 + cerr1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sv.Cells[42 + cerr1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                {
                    // For every data row of tables 1 to 8, H, R and AG to AK stay editable, while
                    // J, N, V and AB are locked. The difference formulas in M, Y and AF are
                    // removed.
                    for (int i = 1; i < 9; i++)
                    {
                        // Data rows start at the table's one-based template row minus one and span
                        // RowsValues.Count rows. For example, a start of 62 with 3 rows covers
                        // indexes 61, 62 and 63.
                        for (int j = csa.Tables[i].Location.DataLocationTemplateRowStart - 1; j < csa.Tables[i].Location.DataLocationTemplateRowStart - 1 + csa.Tables[i].RowsValues.Count; j++)
                        {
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
                    // When row 40 + cerr1 is set, M, N and R are locked in rows 106 to 122 past
                    // cerr21. V in rows 106 to 131 loses its formula and becomes editable, and in
                    // table 9 the D, M, N, R and V cells are all locked.
                    if (ConvertHelpers.ConvertToBool(sv.Cells[40 + cerr1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int i = 106 + cerr21; i < 123 + cerr21; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                        // The V range runs to row 131, past the 122 where the M, N and R locks
                        // stop. Rows 123 to 131 therefore gain an editable V while their other
                        // cells keep their current state.
                        for (int i = 106 + cerr21; i < 132 + cerr21; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        for (int i = csa.Tables[9].Location.DataLocationTemplateRowStart - 1; i < csa.Tables[9].Location.DataLocationTemplateRowStart - 1 + csa.Tables[9].RowsValues.Count; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // This check reads row 42 + cerr1 in the N_44 column. It runs after the block
                    // above, so when both values are true its settings win for table 9, where D
                    // and V end up unlocked.
                    if (ConvertHelpers.ConvertToBool(sv.Cells[42 + cerr1, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        for (int i = 106 + cerr21; i < 123 + cerr21; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                        for (int i = 106 + cerr21; i < 132 + cerr21; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        for (int i = csa.Tables[9].Location.DataLocationTemplateRowStart - 1; i < csa.Tables[9].Location.DataLocationTemplateRowStart - 1 + csa.Tables[9].RowsValues.Count; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                    }
                    // When row 40 + cerr1 is set, M, R and N are locked in rows 220 to 233 past
                    // cerr23. Offsets 224, 225, 226 and 233 are skipped and keep their existing
                    // lock state.
                    if (ConvertHelpers.ConvertToBool(sv.Cells[40 + cerr1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int i = 220 + cerr23; i < 234 + cerr23; i++)
                        {
                            if (i == 224 + cerr23 || i == 225 + cerr23 || i == 226 + cerr23 || i == 233 + cerr23)
                            {
                                continue;
                            }
                            else
                            {
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        // Clears the formula and unlocks V across the whole range 175 to 233, so
                        // every V cell there becomes direct input.
                        for (int i = 175 + cerr23; i < 234 + cerr23; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        // Table 11 rows lock D, M, N and R; V is left as it was.
                        for (int i = csa.Tables[11].Location.DataLocationTemplateRowStart - 1; i < csa.Tables[11].Location.DataLocationTemplateRowStart - 1 + csa.Tables[11].RowsValues.Count; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }

                    }
                    // Mirrors the block above for the case where row 40 + cerr1 is false, which
                    // within this branch means only row 42 + cerr1 is set. It reopens M, N and R
                    // on the same rows.
                    if (!ConvertHelpers.ConvertToBool(sv.Cells[40 + cerr1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int i = 220 + cerr23; i < 234 + cerr23; i++)
                        {
                            if (i == 224 + cerr23 || i == 225 + cerr23 || i == 226 + cerr23 || i == 233 + cerr23) continue;
                            else
                            {
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }
                        }
                        // Only the listed rows get a V formula, pointing at column AN on the same
                        // row, and are locked. For example, index 175 with cerr23 = 0 gets
                        // "AN176". The other V cells in the range are not changed.
                        for (int i = 175 + cerr23; i < 234 + cerr23; i++)
                        {
                            if (i == 175 + cerr23 || i == 176 + cerr23 || i == 190 + cerr23 || i == 191 + cerr23 ||
                            i == 206 + cerr23 || i == 211 + cerr23 || i == 219 + cerr23 || i == 225 + cerr23 || i == 226 + cerr23 || i == 227 + cerr23 || i == 233 + cerr23)
                            {
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;

                            }
                        }
                        // Table 11 rows reopen D, M and N for input and keep R locked.
                        for (int i = csa.Tables[11].Location.DataLocationTemplateRowStart - 1; i < csa.Tables[11].Location.DataLocationTemplateRowStart - 1 + csa.Tables[11].RowsValues.Count; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }

                }
                else
                {
                    // ko có:  mở khóa cột H, cột R ct01
                    // tab 1
                    sv.Cells[59 + cerr1, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                    sv.Cells[59 + cerr1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                    // Open layout for tables 1 to 8: every input column is unlocked and the
                    // per-row formulas are rebuilt with A1 row j + 1. For example, index 60 gets M
                    // = "J61-H61", Y = "V61-R61" and AF = "ABS(M61)+ABS(Y61)", replacing what the
                    // restricted branch cleared.
                    for (int i = 1; i < 9; i++)
                    {
                        for (int j = csa.Tables[i].Location.DataLocationTemplateRowStart - 1; j < csa.Tables[i].Location.DataLocationTemplateRowStart - 1 + csa.Tables[i].RowsValues.Count; j++)
                        {
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = (string.Format(@"J{0}-H{0}", (j + 1).ToString()));
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = (string.Format(@"V{0}-R{0}", (j + 1).ToString()));
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = (string.Format(@"ABS(M{0})+ABS(Y{0})", (j + 1).ToString()));
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                            sv.Cells[j, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                        }
                    }

                    // Rows 106 to 113 past cerr21 get M, N and R unlocked, except offsets 109 and
                    // 111, which receive subtraction formulas in V in the next loop.
                    for (int i = 106 + cerr21; i < 114 + cerr21; i++)
                    {
                        if (i == 109 + cerr21 || i == 111 + cerr21) continue;
                        else
                        {  // mở khóa cột ct 5 ct6, 
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }

                    }
                    string pathCt6 = "PL_GDLK2-01/Muc_IV/IV_1/Dong_5/ct06";
                    // Finds the first static cell whose path contains pathCt6. Its one-based
                    // template row, minus one, is the single V row the next loop never locks. If
                    // no cell matches, ct6 is null and reading CellTemplate throws. The catch then
                    // logs it, and every later step is skipped.
                    HTKKCMCCellInfo ct6 = csa.StaticCells.FirstOrDefault(cell => cell.Path.Contains(pathCt6));
                    // Rebuilds V for rows 106 to 113 past cerr21. With cerr21 = 0, index 109 gets
                    // "V107-V109" and index 111 gets "V110-V111". Every other row sums its own
                    // cells, e.g. index 106 gets "M107+N107+R107".
                    for (int i = 106 + cerr21; i < 114 + cerr21; i++)
                    {
                        if (i == 109 + cerr21)
                        {// dòng 8
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = ("V" + (i - 2) + "-V" + i);
                            if (i != ct6.CellTemplate.RowIndex - 1)
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else
                            if (i == 111 + cerr21)
                        {//dong 9
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = ("V" + (i - 1) + "-V" + i);
                            if (i != ct6.CellTemplate.RowIndex - 1)
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = ("M" + (i + 1) + "+N" + (i + 1) + "+R" + (i + 1));
                            if (i != ct6.CellTemplate.RowIndex - 1)
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // In rows 121 to 132 past cerr21, only offsets 121 to 125 and 131 get V copied
                    // from AN on the same row and locked. Offsets 126 to 130 and 132 keep their V
                    // state.
                    for (int i = 121 + cerr21; i < 133 + cerr21; i++)
                    {
                        if (i == 121 + cerr21 || i == 122 + cerr21 || i == 123 + cerr21 || i == 124 + cerr21 ||
                            i == 125 + cerr21 || i == 131 + cerr21)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    // tab 3
                    for (int i = csa.Tables[9].Location.DataLocationTemplateRowStart - 1; i < csa.Tables[9].Location.DataLocationTemplateRowStart - 1 + csa.Tables[9].RowsValues.Count; i++)
                    {
                        // Table 9 rows open D, M and N for input and lock R and V. The column N
                        // rules below may lock N again.
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                    }
                    // tab 4
                    for (int i = 220 + cerr23; i < 234 + cerr23; i++)
                    {
                        // Skips the same offsets 224, 225, 226 and 233 as the restricted branch,
                        // so those rows keep whatever lock state they already had.
                        if (i == 224 + cerr23 || i == 225 + cerr23 || i == 226 + cerr23 || i == 233 + cerr23) continue;
                        else
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }
                    }
                    // Restores the locked V-equals-AN formulas on the same rows as the restricted
                    // path with row 40 + cerr1 false. For example, index 190 with cerr23 = 0 gets
                    // "AN191".
                    for (int i = 175 + cerr23; i < 234 + cerr23; i++)
                    {
                        if (i == 175 + cerr23 || i == 176 + cerr23 || i == 190 + cerr23 || i == 191 + cerr23 ||
                            i == 206 + cerr23 || i == 211 + cerr23 || i == 219 + cerr23 || i == 225 + cerr23 || i == 226 + cerr23 || i == 227 + cerr23 || i == 233 + cerr23)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // Table 11 rows: D, M and N are open, R is locked.
                    for (int i = csa.Tables[11].Location.DataLocationTemplateRowStart - 1; i < csa.Tables[11].Location.DataLocationTemplateRowStart - 1 + csa.Tables[11].RowsValues.Count; i++)
                    {
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                    }


                }//end if k có check box ct2 và ct4

                // The column N rules run after the layout blocks and overwrite their N locks. A
                // true value at row 100 + cerr21 (X_102 column) locks N in rows 106 to 113 except
                // 109 and 111, in rows 126 to 131, and in every table 9 row.
                if (ConvertHelpers.ConvertToBool(sv.Cells[100 + cerr21, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                {
                    for (int i = 106 + cerr21; i < 114 + cerr21; i++) // Gdlk7
                    {
                        if (i == 109 + cerr21 || i == 111 + cerr21) continue;
                        else
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                    // Gdlk10
                    for (int i = 126 + cerr21; i < 132 + cerr21; i++)
                    {
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                    // GDLK11
                    for (int i = csa.Tables[9].Location.DataLocationTemplateRowStart - 1; i < csa.Tables[9].Location.DataLocationTemplateRowStart - 1 + csa.Tables[9].RowsValues.Count; i++)
                    {
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // Without that value, the restricted layout still locks N in the first group
                    // and in table 9 but leaves rows 126 to 131 untouched. Otherwise all three
                    // groups are unlocked.
                    if (ConvertHelpers.ConvertToBool(sv.Cells[40 + cerr1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sv.Cells[42 + cerr1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int i = 106 + cerr21; i < 114 + cerr21; i++) // Gdlk7
                        {
                            if (i == 109 + cerr21 || i == 111 + cerr21) continue;
                            else
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        // GDLK11
                        for (int i = csa.Tables[9].Location.DataLocationTemplateRowStart - 1; i < csa.Tables[9].Location.DataLocationTemplateRowStart - 1 + csa.Tables[9].RowsValues.Count; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        for (int i = 106 + cerr21; i < 114 + cerr21; i++) // Gdlk7
                        {
                            if (i == 109 + cerr21 || i == 111 + cerr21) continue;
                            else
                                sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        // Gdlk10
                        for (int i = 126 + cerr21; i < 132 + cerr21; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        // GDLK11
                        for (int i = csa.Tables[9].Location.DataLocationTemplateRowStart - 1; i < csa.Tables[9].Location.DataLocationTemplateRowStart - 1 + csa.Tables[9].RowsValues.Count; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }

                // Row 139 + cerr22 (X_141 column) locks or unlocks N in rows 145 to 159 past
                // cerr22, skipping offsets 147, 150 and 156, and in every table 10 row.
                if (ConvertHelpers.ConvertToBool(sv.Cells[139 + cerr22, GeneralFunctions.ArrayCellId("X_141")[0]].Value))
                {
                    for (int i = 145 + cerr22; i < 160 + cerr22; i++) // Gdlk13
                    {
                        // Skipped rows keep their N lock state in both branches.
                        if (i == 147 + cerr22 || i == 150 + cerr22 || i == 156 + cerr22) continue;
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                    for (int i = csa.Tables[10].Location.DataLocationTemplateRowStart - 1; i < csa.Tables[10].Location.DataLocationTemplateRowStart - 1 + csa.Tables[10].RowsValues.Count; i++)
                    {
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else //no
                {
                    for (int i = 145 + cerr22; i < 160 + cerr22; i++) // Gdlk13
                    {
                        if (i == 147 + cerr22 || i == 150 + cerr22 || i == 156 + cerr22) continue;
                        else
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                    for (int i = csa.Tables[10].Location.DataLocationTemplateRowStart - 1; i < csa.Tables[10].Location.DataLocationTemplateRowStart - 1 + csa.Tables[10].RowsValues.Count; i++)
                    {
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
                // Row 169 + cerr23 (X_171 column) locks N in rows 220 to 223 and 228 to 232 past
                // cerr23 and in table 11. When it is false, the same cells are unlocked only if
                // row 40 + cerr1 is also false.
                if (ConvertHelpers.ConvertToBool(sv.Cells[169 + cerr23, GeneralFunctions.ArrayCellId("X_171")[0]].Value))
                {
                    for (int i = 220 + cerr23; i < 224 + cerr23; i++) // Gdlk15
                    {
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                    for (int i = 228 + cerr23; i < 233 + cerr23; i++) // Gdlk14
                    {
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                    for (int i = csa.Tables[11].Location.DataLocationTemplateRowStart - 1; i < csa.Tables[11].Location.DataLocationTemplateRowStart - 1 + csa.Tables[11].RowsValues.Count; i++)
                    {
                        sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                }
                else //no
                {
                    // Even with that value clear, a true value at row 40 + cerr1 keeps these N
                    // cells locked, in line with the restricted layout's locks on M, N and R in
                    // rows 220 to 233.
                    if (ConvertHelpers.ConvertToBool(sv.Cells[40 + cerr1, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int i = 220 + cerr23; i < 224 + cerr23; i++) // Gdlk15
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int i = 228 + cerr23; i < 233 + cerr23; i++) // Gdlk14
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int i = csa.Tables[11].Location.DataLocationTemplateRowStart - 1; i < csa.Tables[11].Location.DataLocationTemplateRowStart - 1 + csa.Tables[11].RowsValues.Count; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        for (int i = 220 + cerr23; i < 224 + cerr23; i++) // Gdlk15
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        for (int i = 228 + cerr23; i < 233 + cerr23; i++) // Gdlk14
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        for (int i = csa.Tables[11].Location.DataLocationTemplateRowStart - 1; i < csa.Tables[11].Location.DataLocationTemplateRowStart - 1 + csa.Tables[11].RowsValues.Count; i++)
                        {
                            sv.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an index beyond the sheet, a missing table or a null ct6,
                // is logged under this method's name and swallowed. Steps that ran before it stay
                // applied and later ones are skipped.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
