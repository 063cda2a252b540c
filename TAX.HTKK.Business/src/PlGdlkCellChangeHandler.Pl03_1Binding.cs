/*
 * Sets up one Spread sheet of the declaration to match the boolean cells the user has filled in.
 * Those cells are read through ConvertHelpers.ConvertToBool. The method shows or hides rows
 * flagged in column AS. It locks or unlocks input columns, and sets or clears their formulas, in
 * the blocks of tables 1 to 8 and of the fixed rows and tables 9 to 11. It then applies the number
 * format chosen by PeriodInfo.DonViTinhMa to lists of cell ids. It ends by handing the sheet to
 * GeneralFunctions.SaveAllCellTypeOfSheet. Fixed template rows are shifted by offsets built from
 * the row counts of the dynamic tables. Later regions can overwrite lock states set by earlier
 * ones, so the order of the regions matters.
 */
using System;
using System.Linq;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;

using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class PlGdlkCellChangeHandler 
    {

        /// <summary>
        /// Works entirely by side effects on the sheet and returns nothing. winFpSpread and
        /// ToKhaiInfo must both hold the sheet at idxPL03_01GDLK_ND132. ToKhaiInfo must describe
        /// the same rows that the sheet currently shows, because every row position is derived from
        /// the table row counts in it.
        /// </summary>
        public void AutoBindData_2(FarPoint.Win.Spread.FpSpread winFpSpread,HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Any exception is logged and swallowed by the catch at the end. Cells changed before
            // the failing step keep their new state, so a failure can leave the sheet partly
            // reconfigured.
            try
            {
                // The same index selects both the visible sheet and its metadata, so the two
                // collections must be ordered alike.
                int sheetindex = idxPL03_01GDLK_ND132;
                SheetView sheet = winFpSpread.Sheets[sheetindex];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetindex];
                // Table 0 contributes its full row count, while each later table adds only its
                // rows beyond the first. Each row added to a dynamic table pushes everything below
                // it down by one row. For example, table 0 with 2 rows and table 1 with 3 rows
                // give _1a = 2 and _1a2 = 2 + 2 = 4.
                int _1a = sheetInfo.Tables[0].RowsValues.Count;//2.2
                // Each offset is cumulative, so a table that still has only its single template
                // row adds 0. A fixed row written as "100 + _2e" is therefore template row 100
                // moved down by all the extra rows of tables 1 to 8 plus table 0's count.
                int _1a2 = _1a + (sheetInfo.Tables[1].RowsValues.Count - 1);//2.3
                int _1b = _1a2 + (sheetInfo.Tables[2].RowsValues.Count - 1);//2.4
                int _1b1 = _1b + (sheetInfo.Tables[3].RowsValues.Count - 1);//2.4.1
                int _1b2 = _1b1 + (sheetInfo.Tables[4].RowsValues.Count - 1);//2.4.2
                int _1c = _1b2 + (sheetInfo.Tables[5].RowsValues.Count - 1);//2.5
                int _2en1 = _1c + (sheetInfo.Tables[6].RowsValues.Count - 1);//3.2
                int _2en2 = _2en1 + (sheetInfo.Tables[7].RowsValues.Count - 1);//3en
                // _2e shifts the fixed rows after table 8 (roughly 100 to 132). _2m1 shifts the
                // rows after table 9 (139 to 160), and _2m2 shifts the rows after table 10 (169 to
                // 233).
                int _2e = _2en2 + (sheetInfo.Tables[8].RowsValues.Count - 1);//3
                int _2m1 = _2e + (sheetInfo.Tables[9].RowsValues.Count - 1);//4.1
                int _2m2 = _2m1 + (sheetInfo.Tables[10].RowsValues.Count - 1);//4.2
                int _2m3 = _2m2 + (sheetInfo.Tables[11].RowsValues.Count - 1);//4.3
                #region Muc (2 & 2.1.nvl)
                // The flag sits at zero-based row 38 + _1a, in the column returned first by
                // ArrayCellId for "N_40". With _1a = 1 that is row 39. When the flag is true,
                // every row from 51 + _1a downward whose column AS text is exactly "x" is hidden.
                // When it is false, those rows are shown again.
                if (ConvertHelpers.ConvertToBool(sheet.Cells[38 + _1a, GeneralFunctions.ArrayCellId("N_40")[0]].Value))//ct11
                {
                    // The scan stops at NonEmptyRowCount, so flagged rows below the last non-empty
                    // row are never reached. Rows without the "x" mark are not touched in either
                    // branch.
                    for (int j = 51 + _1a; j < sheet.NonEmptyRowCount; j++)
                    {
                        if (sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                        {
                            sheet.Rows[j].Visible = false;
                        }
                    }
                }
                else
                {
                    // This mirrors the loop above so that clearing the flag brings back exactly
                    // the rows it hid.
                    for (int j = 51 + _1a; j < sheet.NonEmptyRowCount; j++)
                    {
                        if (sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                        {
                            sheet.Rows[j].Visible = true;
                        }
                    }
                }
                #endregion
                #region m,2.3 ,visible
                // The branch is taken if either of two flags is true: the one at row 40 + _1a or
                // the one at row 42 + _1a, both in the "N_42" column. The else branch below
                // restores the formulas and lock states that this branch removes.
                if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + _1a, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheet.Cells[42 + _1a, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                {
                    HTKKCMCCellInfo _ct12a_21 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                    HTKKCMCCellInfo _ct12a_22 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                    //gioi han
                    for (int j = 1; j < 9; j++)//muc 2 c7 -> c10
                    {
                        // The loop walks every data row of tables 1 to 8.
                        // DataLocationTemplateRowStart is treated as one-based, so a table
                        // starting at 60 with 3 rows covers zero-based rows 59, 60 and 61.
                        for (int i = sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[j].RowsValues.Count; i++)
                        {
                            // Each column index is ColumnLettersToIndex minus one, the form the
                            // Cells indexer takes throughout this method.
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                            // This branch clears the formulas in M, Y and AF that the else branch
                            // sets to J−H, V−R and ABS(M)+ABS(Y), and it locks J, N, V and AB.
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = ""; sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = ""; sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = ""; sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                        }
                    }
                    //muc 4
                    bool _1hh = ConvertHelpers.ConvertToBool(sheet.Cells[100 + _2e, HTKKFile.ColumnLettersToIndex("U") - 1].Value);//c4.1
                    // Handles the row 40 + _1a flag. It locks M, N and R in fixed rows 106 to 122
                    // (plus _2e) and turns V in rows 106 to 131 into a plain unlocked input.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + _1a, GeneralFunctions.ArrayCellId("N_42")[0]].Value))//p4.1
                    {
                        for (int i = 106 + _2e; i < 123 + _2e; i++)//locked
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                        for (int i = 106 + _2e; i < 132 + _2e; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = ""; sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        // In table 9 this locks D, M, N, R and V. The block that follows may
                        // unlock D and V again.
                        for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // Runs after the block above. When both flags are set, its settings in table 9
                    // win, leaving D and V unlocked. This test reads row 42 + _1a in the "N_44"
                    // column.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[42 + _1a, GeneralFunctions.ArrayCellId("N_44")[0]].Value))//p4.2
                    {
                        for (int i = 106 + _2e; i < 123 + _2e; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                        for (int i = 106 + _2e; i < 132 + _2e; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        // Table 9 ends up with D and V editable and M, N and R locked.
                        for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                    }
                    //muc 6
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + _1a, GeneralFunctions.ArrayCellId("N_42")[0]].Value))//morcd185
                    {
                        for (int i = 220 + _2m2; i < 234 + _2m2; i++)
                        {
                            // Rows 224, 225, 226 and 233 (plus _2m2) are skipped. Every other row
                            // falls through into the bare block, which always runs for it.
                            if (i == 224 + _2m2 || i == 225 + _2m2 || i == 226 + _2m2 || i == 233 + _2m2) { continue; }
                            {
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        // V becomes a plain unlocked input in every row from 175 to 233 (plus
                        // _2m2), including the rows the previous loop skipped.
                        for (int i = 175 + _2m2; i < 234 + _2m2; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = ""; sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                    // Inside the outer branch, this case is reached only when the outer test
                    // passed through the row 42 + _1a flag alone.
                    if (!ConvertHelpers.ConvertToBool(sheet.Cells[40 + _1a, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int i = 220 + _2m2; i < 234 + _2m2; i++)
                        {
                            if (i == 224 + _2m2 || i == 225 + _2m2 || i == 226 + _2m2 || i == 233 + _2m2) { continue; }
                            {
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            }
                        }
                        // Only the eleven listed rows are changed here. Every other V cell in 175
                        // to 233 keeps whatever formula and lock it already had.
                        for (int i = 175 + _2m2; i < 234 + _2m2; i++)
                        {
                            if (i == 175 + _2m2 || i == 176 + _2m2 || i == 190 + _2m2 || i == 191 + _2m2 || i == 206 + _2m2 || i == 211 + _2m2 || i == 219 + _2m2 || i == 225 + _2m2 ||
                                i == 226 + _2m2 || i == 227 + _2m2 || i == 233 + _2m2)
                            {
                                // Formula rows are one-based while i is zero-based, hence i + 1.
                                // For example, i = 175 with _2m2 = 0 gives "AN176", which copies
                                // column AN of the same row into V.
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }
                        // In table 11, D, M and N are unlocked and R is locked. V is not changed
                        // here.
                        for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                }
                else //khac
                {
                    #region khac
                    // Unlocks H and R in fixed row 59 + _1a. Only this branch touches that row.
                    sheet.Cells[59 + _1a, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                    sheet.Cells[59 + _1a, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                    HTKKCMCCellInfo @ct12a_21 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                    HTKKCMCCellInfo @ct12a_22 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
                    //gioi han
                    for (int j = 1; j < 9; j++)//muc 2
                    {
                        // This restores the editable layout of tables 1 to 8 and rebuilds the
                        // per-row formulas that the other branch cleared.
                        for (int i = sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[j].RowsValues.Count; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;
                            // For zero-based row 59 this sets M to "J60-H60", column J minus
                            // column H on the same row.
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "J" + (i + 1).ToString() + "-H" + (i + 1).ToString();
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            // Y is V minus R on the same row. For row 59 that is "V60-R60".
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "V" + (i + 1).ToString() + "-R" + (i + 1).ToString();
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;
                            // AF adds the absolute values of the two differences above. With M =
                            // -5 and Y = 3, AF is 8.
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "ABS(M" + (i + 1).ToString() + ")+ABS(Y" + (i + 1).ToString() + ")";
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                        }
                    }
                    //muc4
                    for (int i = 106 + _2e; i < 114 + _2e; i++)
                    {
                        if (i == 109 + _2e || i == 111 + _2e) { continue; }
                        else
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }
                    }
                    // ct6_41 is used only to leave one V cell unlocked. If no static cell has this
                    // path, FirstOrDefault returns null, the next access throws, and the catch
                    // logs it.
                    string pathCt6 = "PL_GDLK2-01/Muc_IV/IV_1/Dong_5/ct06";
                    HTKKCMCCellInfo ct6_41 = sheetInfo.StaticCells.FirstOrDefault(cell => cell.Path == pathCt6);
                    for (int i = 106 + _2e; i < 114 + _2e; i++)
                    {
                        // Rows 109 and 111 get difference formulas built from rows above them,
                        // while every other row gets M+N+R.
                        if (i == 109 + _2e)
                        {
                            // With _2e = 0 and i = 109, the formula is "V107-V109", meaning
                            // zero-based row 106 minus zero-based row 108.
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V" + (i - 2).ToString() + "-V" + (i).ToString();
                            // The V cell whose zero-based row equals ct6_41's template RowIndex
                            // minus one keeps its current lock state. Every other V cell in this
                            // range is locked.
                            if (i != ct6_41.CellTemplate.RowIndex - 1) sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (i == 111 + _2e)
                        {
                            // With _2e = 0 and i = 111, the formula is "V110-V111", meaning
                            // zero-based row 109 minus zero-based row 110.
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V" + (i - 1).ToString() + "-V" + (i).ToString();
                            if (i != ct6_41.CellTemplate.RowIndex - 1) sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else
                        {
                            // For i = 106 the formula is "M107+N107+R107".
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M" + (i + 1).ToString() + "+N" + (i + 1).ToString() + "+R" + (i + 1).ToString();
                            if (i != ct6_41.CellTemplate.RowIndex - 1) sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // Only rows 121 to 125 and row 131 (plus _2e) take their V value from AN. Rows
                    // 126 to 130 and row 132 keep their current V.
                    for (int i = 121 + _2e; i < 133 + _2e; i++)
                    {
                        if (i == 121 + _2e || i == 122 + _2e || i == 123 + _2e || i == 124 + _2e || i == 125 + _2e || i == 131 + _2e)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // Table 9 gets D, M and N editable and R and V locked.
                    for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                    }
                    //muc6
                    for (int i = 220 + _2m2; i < 234 + _2m2; i++)//ko visi
                    {
                        // These are the same four rows skipped in the first branch, so both
                        // branches leave them alone.
                        if (i == 224 + _2m2 || i == 225 + _2m2 || i == 226 + _2m2 || i == 233 + _2m2) { continue; }
                        else
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }
                    }
                    // This is the same AN copy as in the other branch, applied to the same eleven
                    // rows.
                    for (int i = 175 + _2m2; i < 234 + _2m2; i++)
                    {
                        if (i == 175 + _2m2 || i == 176 + _2m2 || i == 190 + _2m2 || i == 191 + _2m2 || i == 206 + _2m2 || i == 211 + _2m2 || i == 219 + _2m2 || i == 225 + _2m2 ||
                                i == 226 + _2m2 || i == 227 + _2m2 || i == 233 + _2m2)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                    // Table 11 gets D, M and N editable and R locked, just as in the negated block
                    // of the first branch.
                    for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                    }
                    #endregion
                }
                #endregion
                #region chuyen sang czon
                // Runs after the region above, so its N settings replace the ones set there. The
                // flag is read at row 100 + _2e in the column ArrayCellId gives for "X_102".
                if (ConvertHelpers.ConvertToBool(sheet.Cells[100 + _2e, GeneralFunctions.ArrayCellId("X_102")[0]].Value))//c4.2
                {
                    // Rows 109 and 111 are skipped because they hold the difference formulas.
                    for (int i = 106 + _2e;i < 114 + _2e; i++)//lock
                    {
                        if (i == 109 + _2e || i == 111 + _2e) { continue; }
                        else sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;                        
                    } 
                    // Rows 126 to 131 (plus _2e) are locked only in this branch and in the fully
                    // unlocked case below. The middle case leaves their N as the region above set
                    // it.
                    for (int i = 126 + _2e;i < 132 + _2e;i++)//muc683 #4
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;                      
                    }
                    /*muc185*/
                    for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // When the X_102 flag is false, N is locked if either row 40 / 42 flag is set,
                    // which is the same test that opened the region above, and unlocked otherwise.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + _1a, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheet.Cells[42 + _1a, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // Fixed rows 106 to 113 and table 9 are locked. Rows 126 to 131 are not
                        // touched here.
                        for (int i = 106 + _2e;i < 114 + _2e; i++)//locked muc4
                        {
                            if (i == 109 + _2e || i == 111 + _2e) { continue; }
                            else sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;                            
                        } 
                        /*muc185*/
                        for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // Every N cell that the other branches lock is made editable here.
                        for (int i = 106 + _2e; i < 114 + _2e; i++)//locked muc4
                        {
                            if (i == 109 + _2e || i == 111 + _2e) { continue; }
                            else sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;                            
                        }                       
                        for (int i = 126 + _2e; i < 132 + _2e; i++)//muc683 #4
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        /*muc185*/
                        for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }

                //muc503
                if (ConvertHelpers.ConvertToBool(sheet.Cells[139 + _2m1, GeneralFunctions.ArrayCellId("X_141")[0]].Value))//c5
                {
                    // Rows 147, 150 and 156 (plus _2m1) are skipped, so their N keeps its current
                    // lock in both cases.
                    for (int i = 145 + _2m1; i < 160 + _2m1; i++)
                    {
                        if (i == 147 + _2m1 || i == 150 + _2m1 || i == 156 + _2m1) { continue; }
                        else sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                    // Table 10's N cells follow the same flag as the fixed rows above.
                    for (int i = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    for (int i = 145 + _2m1; i < 160 + _2m1; i++)
                    {
                        if (i == 147 + _2m1 || i == 150 + _2m1 || i == 156 + _2m1) { continue; }
                        else sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                    for (int i = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
                //muc6
                if (ConvertHelpers.ConvertToBool(sheet.Cells[169 + _2m2, GeneralFunctions.ArrayCellId("X_171")[0]].Value))
                {
                    // The gap from 224 to 227 and row 233 are left out. This matches the rows the
                    // earlier block skips.
                    for (int i = 220 + _2m2; i < 224 + _2m2; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                    for (int i = 228 + _2m2; i < 233 + _2m2; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                    for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // Falls back to the row 40 + _1a flag, so N stays locked whenever either flag
                    // is true.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + _1a, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int i = 220 + _2m2; i < 224 + _2m2; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int i = 228 + _2m2; i < 233 + _2m2; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                        for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // N in this block becomes editable only when both flags are false.
                        for (int i = 220 + _2m2; i < 224 + _2m2; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        for (int i = 228 + _2m2; i < 233 + _2m2; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                        for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
                #endregion
                #region change foramat

                // colAll collects cell ids in the form column letter, underscore, one-based row,
                // such as "H_60". The ids are separated by "###", which changFormatCell receives
                // as one string.
                string colAll = ""; string[] arrayColAll = { "H_", "J_", "M_", "R_", "V_", "Y_", "AF_", "AG_", "AH_", "AI_", "AJ_"};

                // Builds the ids for all data rows of tables 1 to 8 across the eleven listed
                // columns. A table starting at one-based row 60 with 2 rows adds 22 ids for rows
                // 60 and 61.
                for (int j = 1; j < 9; j++)//muc2
                {
                    HTKKCMCTableInfo xx = sheetInfo.Tables[j];
                    int startRowText = xx.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < xx.RowsValues.Count; i++)
                    {
                        // DataLocationTemplateRowStart is used as it stands here, not minus one,
                        // because the ids are one-based.
                        for (int k = 0; k < arrayColAll.Length; k++) { colAll += arrayColAll[k] + (startRowText + i) + "###"; }
                    }
                }
                // Drops the trailing "###" separator. If no id was appended, the length becomes
                // negative, Substring throws, and the catch logs the error.
                colAll = colAll.Substring(0, colAll.Length - 3);
                // The same type value is passed to every changFormatCell call below.
                string type = PeriodInfo.DonViTinhMa;
                // Each changFormatCell call formats only the ids built just before it, so colAll
                // is reset before each new list.
                GeneralFunctions.changFormatCell(sheet, colAll, type);



                // The remaining calls format fixed cells found by their template path, so their
                // rows follow the template rather than the offsets.
                colAll = "";//cell muc2
                string[] arrayColAllMuc2 = { "H_", "J_", "M_", "R_", "V_", "Y_", "AF_", "AG_", "AH_", "AI_", "AJ_"};
                HTKKCMCCellInfo ct3_3 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_I/ct3");
                // CellTemplate.RowIndex is used directly as a one-based row in the id. If no
                // static cell has the path, Find returns null and the access throws into the
                // catch.
                colAll = "H_" + ct3_3.CellTemplate.RowIndex;
                HTKKCMCCellInfo ct7_37 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_I/ct7");
                // The list starts with H on ct3's row and R on ct7's row, followed by all eleven
                // columns on the three rows after ct7.
                colAll += "###R_" + ct7_37.CellTemplate.RowIndex + "###";
                // With ct7 on row 40, this adds the ids from "H_41" through "AJ_43", 33 in all.
                for (int k = 0; k < arrayColAllMuc2.Length; k++)
                {
                    colAll += arrayColAllMuc2[k] + (ct7_37.CellTemplate.RowIndex + 1) + "###";
                    colAll += arrayColAllMuc2[k] + (ct7_37.CellTemplate.RowIndex + 2) + "###";
                    colAll += arrayColAllMuc2[k] + (ct7_37.CellTemplate.RowIndex + 3) + "###";
                }
                colAll = colAll.Substring(0, colAll.Length - 3);
                GeneralFunctions.changFormatCell(sheet, colAll, type);

                //2.2
                HTKKCMCCellInfo ct3_31 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct3");
                colAll = "";
                for (int k = 0; k < arrayColAllMuc2.Length; k++)
                {
                    // This formats one row, ct3_31's, across all eleven columns.
                    colAll += arrayColAllMuc2[k] + (ct3_31.CellTemplate.RowIndex) + "###";
                }
                colAll = colAll.Substring(0, colAll.Length - 3);
                GeneralFunctions.changFormatCell(sheet, colAll, type);

                //2.3

                HTKKCMCCellInfo ct3_32 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_II_2/ct3");
                colAll = "";
                for (int k = 0; k < arrayColAllMuc2.Length; k++)
                {
                    colAll += arrayColAllMuc2[k] + (ct3_32.CellTemplate.RowIndex) + "###";
                    // The 2.3 block covers two rows, ct3_32's and the row below it.
                    colAll += arrayColAllMuc2[k] + (ct3_32.CellTemplate.RowIndex + 1) + "###";
                }
                colAll = colAll.Substring(0, colAll.Length - 3);
                GeneralFunctions.changFormatCell(sheet, colAll, type);

                //2.4
                HTKKCMCCellInfo ct3_321 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct3");
                // The same one-row pattern is repeated for each 2.4 and 2.5 path. The ct3_323
                // block is the exception and also formats the row below.
                colAll = "";

                for (int k = 0; k < arrayColAllMuc2.Length; k++)
                {
                    colAll += arrayColAllMuc2[k] + (ct3_321.CellTemplate.RowIndex) + "###";
                }
                colAll = colAll.Substring(0, colAll.Length - 3);
                GeneralFunctions.changFormatCell(sheet, colAll, type);
                // Path matching uses string equality on the whole path, so any difference in the
                // template path returns null.
                HTKKCMCCellInfo ct3_322 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct3");
                colAll = "";

                for (int k = 0; k < arrayColAllMuc2.Length; k++)
                {
                    colAll += arrayColAllMuc2[k] + (ct3_322.CellTemplate.RowIndex) + "###";
                }
                colAll = colAll.Substring(0, colAll.Length - 3);
                GeneralFunctions.changFormatCell(sheet, colAll, type);
                HTKKCMCCellInfo ct3_323 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct3");
                colAll = "";

                for (int k = 0; k < arrayColAllMuc2.Length; k++)
                {
                    colAll += arrayColAllMuc2[k] + (ct3_323.CellTemplate.RowIndex) + "###";
                    // The second row is added here for the ct3_323 block only.
                    colAll += arrayColAllMuc2[k] + (ct3_323.CellTemplate.RowIndex + 1) + "###";
                }
                colAll = colAll.Substring(0, colAll.Length - 3);
                GeneralFunctions.changFormatCell(sheet, colAll, type);
                // This is a single row again, for the nested 2.4.2 path.
                HTKKCMCCellInfo ct3_324 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct3");
                colAll = "";

                for (int k = 0; k < arrayColAllMuc2.Length; k++)
                {
                    colAll += arrayColAllMuc2[k] + (ct3_324.CellTemplate.RowIndex) + "###";
                }
                colAll = colAll.Substring(0, colAll.Length - 3);
                GeneralFunctions.changFormatCell(sheet, colAll, type);
                HTKKCMCCellInfo ct3_325 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct3");
                colAll = "";
 
                for (int k = 0; k < arrayColAllMuc2.Length; k++)
                {
                    colAll += arrayColAllMuc2[k] + (ct3_325.CellTemplate.RowIndex) + "###";
                }
                colAll = colAll.Substring(0, colAll.Length - 3);
                GeneralFunctions.changFormatCell(sheet, colAll, type);
                //3.1
                HTKKCMCCellInfo ct3_46 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct03");
                // Covers 26 rows starting at ct3_46's row, with a different column set per row
                // offset.
                colAll = "";
                // The four columns are M, N, R and V. The trailing comma in the initializer adds
                // no element.
                string[] colAllMuc183 = { "M_", "N_", "R_", "V_", };
                for (int k = 0; k < colAllMuc183.Length; k++)
                {
                    // Offsets 0–7, 16 and 19–24 get all four columns. Offsets 8–15 and 17 get only
                    // V, and offset 25 gets every column except V. Offset 18 gets none, so M, N
                    // and R each get 16 ids and V gets 24.
                    for (int i = 0; i < 26; i++)
                    {
                        if ((i >= 0 && i <= 7) || i == 16 || (i >= 19 && i <= 24))
                        {
                            colAll += colAllMuc183[k] + (ct3_46.CellTemplate.RowIndex + i) + "###";
                        }
                        // This is the V-only group of offsets.
                        if ((i >= 8 && i <= 15) || i == 17)
                        {
                            if (colAllMuc183[k] == "V_")
                            {
                                colAll += colAllMuc183[k] + (ct3_46.CellTemplate.RowIndex + i) + "###";
                            }
                        }
                        // The last row is formatted in M, N and R but not in V.
                        if (i == 25)
                        {
                            if (colAllMuc183[k] != "V_")
                            {
                                colAll += colAllMuc183[k] + (ct3_46.CellTemplate.RowIndex + i) + "###";
                            }
                        }
                    }
                }
                // Trims the final separator before the call, the same way as every list above.
                colAll = colAll.Substring(0, colAll.Length - 3);
                GeneralFunctions.changFormatCell(sheet, colAll, type);

                //3.2
                HTKKCMCCellInfo ct3_47 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_IV/IV_2/Dong_1/ct03");
                // Formats 17 rows starting at ct3_47's row in all four columns, 68 ids in total.
                colAll = "";
                string[] colAllMuc185 = { "M_", "N_", "R_", "V_", };

                for (int k = 0; k < colAllMuc185.Length; k++)
                {
                    // There are no exceptions in this block, so the whole range is formatted.
                    for (int i = 0; i < 17; i++)
                    {
                        colAll += colAllMuc185[k] + (ct3_47.CellTemplate.RowIndex + i) + "###";
                    }
                }
                colAll = colAll.Substring(0, colAll.Length - 3);
                GeneralFunctions.changFormatCell(sheet, colAll, type);
                //3.en

                HTKKCMCCellInfo ct303en = sheetInfo.StaticCells.Find(cell => cell.Path == "PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06");
                // Spans 58 rows starting at ct303en's row.
                colAll = "";
                string[] arrayAD_183 = { "M_", "N_", "R_", "V_", };

                for (int k = 0; k < arrayAD_183.Length; k++)
                {
                    // V is formatted on every offset except 51, which gives 57 ids. M, N and R are
                    // formatted only on offsets 45–48 and 52–57, which gives 10 ids each.
                    for (int i = 0; i < 58; i++)
                    {
                        // Offset 51 is skipped for V only.
                        if (arrayAD_183[k] == "V_" && i != 51)
                        {
                            colAll += arrayAD_183[k] + (ct303en.CellTemplate.RowIndex + i) + "###";
                        }
                        if (arrayAD_183[k] != "V_")
                        {
                            // For the other three columns, offsets 49 to 51 and everything below
                            // 45 are left unformatted.
                            if ((i >= 45 && i <= 48) || (i >= 52 && i <= 57))
                            {
                                colAll += arrayAD_183[k] + (ct303en.CellTemplate.RowIndex + i) + "###";
                            }
                        }
                    }
                }

                // Trims the separator, then applies the last format list.
                colAll = colAll.Substring(0, colAll.Length - 3);
                GeneralFunctions.changFormatCell(sheet, colAll, type);

                #endregion
                // Called after every visibility, lock, formula and format change above, so it
                // receives the sheet in its final state for this pass. The sheet and metadata are
                // fetched again by the same index rather than through the sheet and sheetInfo
                // locals.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[idxPL03_01GDLK_ND132], ToKhaiInfo.SheetInfos[idxPL03_01GDLK_ND132],1);//set and save static and dynamic cell type
            }
            catch (Exception ex)
            {
                // Logs the exception under this method's name, read through reflection, and
                // continues without rethrowing. Callers get no signal that the sheet was only
                // partly updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
