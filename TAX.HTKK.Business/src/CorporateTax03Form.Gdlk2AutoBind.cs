/*
 * Adjusts the editing state of sheet 20 of a FarPoint spreadsheet after its data has been bound.
 * Depending on flag cells read from that sheet, it hides or shows marked rows, locks or unlocks
 * input cells, and removes or rebuilds cell formulas. Row positions are fixed template offsets
 * shifted by the extra rows in the sheet's list tables, so those shifts are computed from the
 * table sizes in ToKhaiInfo before any cell is touched. The sections run in a fixed order, and
 * later ones rewrite column N locks set by earlier ones, so the last section to touch a cell
 * decides its state. Any exception is logged and swallowed.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
    {
        /// <summary>
        /// Recomputes locks, formulas and row visibility on sheet 20 from the current values of its
        /// flag cells, so it can be called again after a flag changes to move the sheet between
        /// states. Most branches set cells both ways (locked and unlocked, formula cleared and
        /// formula rebuilt), so the result depends only on the flags and not on the earlier state.
        /// The sheet's layout is assumed to match the list tables in ToKhaiInfo.
        /// </summary>
        public void AutoBindData_20(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The same index selects both the spreadsheet sheet and the matching entry in
                // ToKhaiInfo.SheetInfos, so the two collections must stay aligned. Otherwise the
                // row offsets below would be computed from the wrong tables.
                const int sheetIndex = 20;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                // Tables is indexed from 0 to 11 below, so the sheet info must carry at least
                // twelve tables. A shorter list throws, and the catch block only logs it.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                //Thong ke luu tru tokhai theo tung bang danh sach
                int dm1Count1 = sheetInfo.Tables[0].RowsValues.Count;
                // Each dm1CountN is a running offset: the first table adds its full row count, and
                // every later table adds its row count minus one. A table with exactly one row
                // therefore shifts nothing, and an empty table shifts the rows below it up by one.
                // Example: table 0 has 3 rows and table 1 has 2, so dm1Count1 = 3 and dm1Count2 =
                // 3 + 2 - 1 = 4. Only dm1Count1, dm1Count9, dm1Count10 and dm1Count11 are used to
                // place rows below.
                int dm1Count2 = dm1Count1 + sheetInfo.Tables[1].RowsValues.Count - 1;
                int dm1Count3 = dm1Count2 + sheetInfo.Tables[2].RowsValues.Count - 1;
                int dm1Count4 = dm1Count3 + sheetInfo.Tables[3].RowsValues.Count - 1;
                int dm1Count5 = dm1Count4 + sheetInfo.Tables[4].RowsValues.Count - 1;
                int dm1Count6 = dm1Count5 + sheetInfo.Tables[5].RowsValues.Count - 1;
                int dm1Count7 = dm1Count6 + sheetInfo.Tables[6].RowsValues.Count - 1;
                int dm1Count8 = dm1Count7 + sheetInfo.Tables[7].RowsValues.Count - 1;
                int dm1Count9 = dm1Count8 + sheetInfo.Tables[8].RowsValues.Count - 1;
                int dm1Count10 = dm1Count9 + sheetInfo.Tables[9].RowsValues.Count - 1;
                int dm1Count11 = dm1Count10 + sheetInfo.Tables[10].RowsValues.Count - 1;
                int dm1Count12 = dm1Count11 + sheetInfo.Tables[11].RowsValues.Count - 1;

                // The flag is read at template row 38, shifted by table 0. Its column is the first
                // element returned by ArrayCellId for the given id. When the flag is set, every
                // row from 51 + dm1Count1 down to the last non-empty row that carries an "x" in
                // column AS is hidden. Otherwise those same rows are shown again, so clearing the
                // flag reverses the hiding.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[38 + dm1Count1, GeneralFunctions.ArrayCellId("N_40")[0]].Value) == true)
                {
                    for (int i = 51 + dm1Count1; i < sheetView.NonEmptyRowCount; i++)
                    {
                        // Column letters are converted and then reduced by one, because the
                        // conversion is treated as one-based while FarPoint's Cells indexer is
                        // zero-based. The same minus one appears on every column lookup in this
                        // method.
                        if (sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AS")-1].Text == "x")
                        {
                            sheetView.Rows[i].Visible = false;
                        }
                    }
                }
                else
                {
                    for (int i = 51 + dm1Count1; i < sheetView.NonEmptyRowCount; i++)
                    {
                        if (sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AS")-1].Text == "x")
                        {
                            sheetView.Rows[i].Visible = true;
                        }
                    }
                }
                // The two flag rows at 38+2 and 38+4 of the shifted template are tested. If either
                // is set, the list tables and the fixed blocks below are switched to their
                // restricted state. If neither is set, the else branch restores the editable state
                // and the derived formulas.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + dm1Count1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) == true
                    || ConvertHelpers.ConvertToBool(sheetView.Cells[42 + dm1Count1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) == true)
                {
                    HTKKCMCCellInfo param1 = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                    { return (cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a")); });
                    HTKKCMCCellInfo param2 = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                    { return (cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a")); });
                    // Loops over tables 1 through 8 (the loop variable indexes Tables, not
                    // sheets). For each table it walks its rows, starting at
                    // DataLocationTemplateRowStart - 1 to turn the stored row start into a
                    // zero-based index, and covering RowsValues.Count rows.
                    for (int sheet = 1; sheet < 9; sheet++)
                    {
                        for (int i = sheetInfo.Tables[sheet].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[sheet].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[sheet].RowsValues.Count; i++)
                        {
                            // In this state H, R and AG through AK stay editable, while J, N, V
                            // and AB are locked. The formulas in M, Y and AF are removed, so those
                            // cells no longer derive from the row. The else branch puts the same
                            // three formulas back.
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("H")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("J")-1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M")-1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V")-1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("Y")-1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AB")-1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AF")-1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AG")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AH")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AI")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AJ")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AK")-1].Locked = false;
                        }
                    }
                    bool daplieb = ConvertHelpers.ConvertToBool(sheetView.Cells[100 + dm1Count9, HTKKFile.ColumnLettersToIndex("U") - 1].Value);

                    // Handles the case where the first flag row is set. It locks M, N and R on
                    // rows 106 to 122 of the shifted block. It also clears the formula and unlocks
                    // V on rows 106 to 131, so V becomes a typed value instead of a sum.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + dm1Count1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) == true)
                    {
                        for (int i = 106 + dm1Count9; i < 123 + dm1Count9; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M")-1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R")-1].Locked = true;
                        }
                        for (int i = 106 + dm1Count9; i < 132 + dm1Count9; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        // Table 9 rows lock every input column, D, M, N, R and V, while the first
                        // flag is set.
                        for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    // This test reads the second flag row through the N_44 column id, while the
                    // outer condition read that same row through N_42. If both flags are set, this
                    // block runs after the one above, and its settings on table 9 (D and V
                    // unlocked) are the ones that remain.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[42 + dm1Count1, GeneralFunctions.ArrayCellId("N_44")[0]].Value) == true)
                    {
                        for (int i = 106 + dm1Count9; i < 123 + dm1Count9; i++)
                        {

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M")-1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R")-1].Locked = true;
                        }
                        for (int i = 106 + dm1Count9; i < 132 + dm1Count9; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        // Unlike the block for the first flag, table 9 here keeps D and V editable
                        // and locks only M, N and R.
                        for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M")-1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R")-1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V")-1].Locked = false;
                        }
                    }

                    // The checks on the first flag row here and below are opposites of the same
                    // cell value. Within this branch, exactly one of the two blocks decides rows
                    // 175 to 233 of the table 11 region.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + dm1Count1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) == true)
                    {
                        for (int i = 220 + dm1Count11; i < 234 + dm1Count11; i++)
                        {
                            // Rows 224, 225, 226 and 233 of this block are skipped here. The
                            // formula loop below assigns an AN reference to V on those rows when
                            // the flag is off.
                            if (i != (224 + dm1Count11) && i != (225 + dm1Count11) && i != (226 + dm1Count11) && i != (233 + dm1Count11))
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        // V is cleared and unlocked on the whole range from 175 to 233, shifted by
                        // dm1Count11, including the rows that hold AN formulas when the flag is
                        // off.
                        for (int i = 175 + dm1Count11; i < 234 + dm1Count11; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D")-1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M")-1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R")-1].Locked = true;
                        }
                    }

                    // Runs when the second flag led into this branch and the first is off. It puts
                    // back the editable, zero-filled inputs and the AN-linked V cells that the
                    // block above removes.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + dm1Count1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) == false)
                    {
                        for (int i = 220 + dm1Count11; i < 234 + dm1Count11; i++)
                        {
                            if (i != (224 + dm1Count11) && i != (225 + dm1Count11) && i != (226 + dm1Count11) && i != (233 + dm1Count11))
                            {
                                // Zeroing M, N and R before unlocking them discards whatever was
                                // entered, or computed while the first flag was set. The rows
                                // start again from 0.
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }
                        }
                        for (int i = 175 + dm1Count11; i < 234 + dm1Count11; i++)
                        {
                            // Only these eleven offsets get a formula. Each V cell mirrors column
                            // AN of its own row, converted to a one-based A1 row number. Example:
                            // with dm1Count11 = 2, i = 177 gets "AN178". The other rows in the
                            // range keep whatever V state they had before.
                            if (i == 175 + dm1Count11 || i == 176 + dm1Count11 || i == 190 + dm1Count11 || i == 191 + dm1Count11 ||
                                        i == 206 + dm1Count11 || i == 211 + dm1Count11 || i == 219 + dm1Count11 || i == 225 + dm1Count11 ||
                                        i == 226 + dm1Count11 || i == 227 + dm1Count11 || i == 233 + dm1Count11)
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // Table 11 rows in this state leave D, M and N editable and lock R.
                        for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R")-1].Locked = true;
                        }
                    }
                }
                //Neu ko co 2 danh sach con tham gia -> khoa bao cáo cngt vs gdqsndpt
                else
                {
                    // Unlocks H and R on the single fixed row 59 of the shifted template. Neither
                    // branch of the flag test locks them again.
                    sheetView.Cells[59 + dm1Count1, HTKKFile.ColumnLettersToIndex("H")-1].Locked = false;
                    sheetView.Cells[59 + dm1Count1, HTKKFile.ColumnLettersToIndex("R")-1].Locked = false;

                    HTKKCMCCellInfo param1 = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                    { return (cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a")); });
                    HTKKCMCCellInfo param2 = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                    { return (cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a")); });
                    // Restores the editable state of tables 1 through 8. It rebuilds the derived
                    // formulas with one-based row numbers: with i = 60, M becomes "J61-H61", Y
                    // becomes "V61-R61" and AF becomes "ABS(M61)+ABS(Y61)". This undoes the
                    // cleared formulas and locks set in the branch above.
                    for (int sheet = 1; sheet < 9; sheet++)
                    {
                        for (int i = sheetInfo.Tables[sheet].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[sheet].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[sheet].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("H")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("J")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M")-1].Formula = "J" + (i + 1).ToString() + "-H" + (i + 1).ToString();
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("Y")-1].Formula = "V" + (i + 1).ToString() + "-R" + (i + 1).ToString();
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AB")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AF")-1].Formula = "ABS(M" + (i + 1).ToString() + ")+" + "ABS(Y" + (i + 1).ToString() + ")";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AG")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AH")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AI")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AJ")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AK")-1].Locked = false;
                        }
                    }
                    //Khoa muc 2.2
                    for (int i = 106 + dm1Count9; i < 114 + dm1Count9; i++)
                    {
                        // Rows 109 and 111 of this block are left alone here because they receive
                        // difference formulas in V in the next loop. The other rows from 106 to
                        // 113 get editable M, N and R.
                        if (i == (109 + dm1Count9) || i == (111 + dm1Count9))
                        { }
                        else
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R")-1].Locked = false;
                        }
                    }
                    for (int i = 106 + dm1Count9; i < 114 + dm1Count9; i++)
                    {
                        if (i == (109 + dm1Count9))
                        {
                            // Row 109 becomes a difference of two cells above it. The formula text
                            // uses i - 2 and i, which are one-based row numbers for the rows three
                            // above and one above. Example: with dm1Count9 = 0, the cell at
                            // zero-based row 109 gets "V107-V109".
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V" + ((i) - 2).ToString() + "-" + "V" + (i).ToString();
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (i == (111 + dm1Count9))
                        {
                            // Row 111 subtracts the row directly above from the row two above.
                            // Example: with dm1Count9 = 0, the cell at zero-based row 111 gets
                            // "V110-V111".
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V" + ((i) - 1).ToString() + "-" + "V" + (i).ToString();
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else
                        {
                            // The remaining rows from 106 to 113 sum their own M, N and R. With
                            // dm1Count9 = 0 and i = 106, the formula is "M107+N107+R107". V is
                            // locked because it is computed.
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M" + (i + 1).ToString() + "+" + "N" + (i + 1).ToString() + "+" + "R" + (i + 1).ToString();
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // Of rows 121 to 132, only 121 to 125 and 131 are linked to column AN on their
                    // own row. The rows in between are left unchanged by this loop.
                    for (int i = 121 + dm1Count9; i < 133 + dm1Count9; i++)
                    {
                        if (i == (121 + dm1Count9) || i == (122 + dm1Count9) || i == (123 + dm1Count9) || i == (124 + dm1Count9) ||
                                i == (125 + dm1Count9) || i == (131 + dm1Count9))
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    // Table 9 rows return to editable D, M and N, with R and V locked.
                    for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D")-1].Locked = false;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M")-1].Locked = false;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = false;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R")-1].Locked = true;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V")-1].Locked = true;
                    }
                    // Same zero-and-unlock reset of rows 220 to 233, shifted by dm1Count11, that
                    // the restricted branch applies when only the second flag is set. It excludes
                    // the four rows that get AN formulas.
                    for (int i = 220 + dm1Count11; i < 234 + dm1Count11; i++)
                    {
                        if (i != (224 + dm1Count11) && i != (225 + dm1Count11) && i != (226 + dm1Count11) && i != (233 + dm1Count11))
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }
                    }
                    for (int i = 175 + dm1Count11; i < 234 + dm1Count11; i++)
                    {
                        if (i == 175 + dm1Count11 || i == 176 + dm1Count11 || i == 190 + dm1Count11 || i == 191 + dm1Count11 ||
                                    i == 206 + dm1Count11 || i == 211 + dm1Count11 || i == 219 + dm1Count11 || i == 225 + dm1Count11 ||
                                    i == 226 + dm1Count11 || i == 227 + dm1Count11 || i == 233 + dm1Count11)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // Table 11 rows end with D, M and N editable and R locked, the same as in the
                    // matching restricted case.
                    for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D")-1].Locked = false;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M")-1].Locked = false;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = false;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R")-1].Locked = true;
                    }

                }

                // PHAN BO DOANH THU
                //Khong xuat khau
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[100 + dm1Count9, GeneralFunctions.ArrayCellId("X_102")[0]].Value) == true)
                {
                    for (int i = 106 + dm1Count9; i < 114 + dm1Count9; i++)
                    {
                        // Rows 109 and 111 are skipped because they hold the difference rows set
                        // up in the editable branch.
                        if (i == (109 + dm1Count9) || i == (111 + dm1Count9))
                        { }
                        else
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = true;
                    }
                    for (int i = 126 + dm1Count9; i < 132 + dm1Count9; i++)
                    {

                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = true;
                    }
                    for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = true;
                    }
                }
                else
                {
                    // When the X_102 flag is off but either of the two flag rows is set, N stays
                    // locked on rows 106 to 113 and on table 9. Rows 126 to 131 keep the lock
                    // state set earlier in the method.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + dm1Count1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) == true
                        || ConvertHelpers.ConvertToBool(sheetView.Cells[42 + dm1Count1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) == true)
                    {
                        for (int i = 106 + dm1Count9; i < 114 + dm1Count9; i++)
                        {
                            if (i == (109 + dm1Count9) || i == (111 + dm1Count9))
                            { }
                            else
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = true;
                        }

                        for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = true;
                        }
                    }
                    else
                    {
                        // Only when all three flags are off is N unlocked on the block rows, on
                        // rows 126 to 131 and on table 9.
                        for (int i = 106 + dm1Count9; i < 114 + dm1Count9; i++)
                        {
                            if (i == (109 + dm1Count9) || i == (111 + dm1Count9))
                            { }
                            else
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = false;
                        }

                        for (int i = 126 + dm1Count9; i < 132 + dm1Count9; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = false;
                        }

                        for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = false;
                        }
                    }
                }

                //Phan bo chi phi:

                //Khong xuat khau
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[139 + dm1Count10, GeneralFunctions.ArrayCellId("X_141")[0]].Value) == true)
                {
                    for (int i = 145 + dm1Count10; i < 160 + dm1Count10; i++)
                    {
                        if (i == (147 + dm1Count10) || i == (150 + dm1Count10) || i == (156 + dm1Count10))
                        { }
                        else
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = true;
                    }

                    for (int i = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = true;
                    }
                }
                else
                {
                    for (int i = 145 + dm1Count10; i < 160 + dm1Count10; i++)
                    {
                        if (i == (147 + dm1Count10) || i == (150 + dm1Count10) || i == (156 + dm1Count10))
                        { }
                        else
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = false;
                    }

                    for (int i = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N")-1].Locked = false;
                    }
                }

                // The flag at row 169, shifted by dm1Count11, is read from the X_171 column. It
                // controls column N on rows 220 to 223, rows 228 to 232 and table 11. Rows 224 to
                // 227 and 233 are not touched. Because this section runs last, its choice for N
                // overrides the unlocks done in the earlier reset loops on the same rows.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[169 + dm1Count11, GeneralFunctions.ArrayCellId("X_171")[0]].Value) == true)
                {
                    for (int i = 220 + dm1Count11; i < 224 + dm1Count11; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                    for (int i = 228 + dm1Count11; i < 233 + dm1Count11; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // When the X_171 flag is off, only the first flag row decides column N here.
                    // The revenue section above tests both flag rows, so the two sections can end
                    // in different states when only the second flag row is set.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + dm1Count1, GeneralFunctions.ArrayCellId("N_42")[0]].Value) == true)
                    {
                        for (int i = 220 + dm1Count11; i < 224 + dm1Count11; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int i = 228 + dm1Count11; i < 233 + dm1Count11; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        for (int i = 220 + dm1Count11; i < 224 + dm1Count11; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        for (int i = 228 + dm1Count11; i < 233 + dm1Count11; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and not rethrown. A failure
                // part way through leaves only the locks, formulas and visibility applied before
                // the throwing line.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
