/*
 * Adjusts sheet 20 of the spread after its data is bound. It reads flag cells near the top of the
 * sheet as booleans and, depending on which are set, hides or shows marked rows, locks or unlocks
 * input cells, writes or clears formulas and zeroes some amounts. Each row position is a fixed
 * template row plus an offset built from how many data rows the earlier dynamic tables hold, so
 * rows below a grown table move down with it. The sections run in a fixed order and several touch
 * the same cells, so a later section's lock state replaces an earlier one. Any exception is logged
 * and swallowed, and changes made before it stay in place.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {
        /// <summary>
        /// Reads flag cells and table row counts from sheet 20 and rewrites visibility, lock,
        /// formula and value state on that same sheet. It returns nothing and reports failures only
        /// through the log.
        /// </summary>
        public void AutoBindData_20(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The same index selects both the spread sheet and its description in ToKhaiInfo,
                // so both collections must hold at least 21 sheets in matching order.
                int sheetId = 20;
                // Sheets[20] is indexed directly, so a spread with fewer sheets throws at once and
                // lands in the catch below before any cell is changed.
                SheetView sheet = winFpSpread.Sheets[sheetId];
                // The sheet description supplies each table's DataLocationTemplateRowStart and
                // RowsValues count, and every dynamic range below is derived from these two
                // values.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetId];

                // Offsets that shift the fixed template rows. Table 0 contributes its full row
                // count, and every later table adds its count minus one, so a later table with a
                // single row leaves the running offset unchanged. Example: table 0 with 3 rows and
                // table 1 with 2 rows give offsets of 3 and 3 + 2 - 1 = 4.
                int indexTable1RowEndInfo = sheetInfo.Tables[0].RowsValues.Count;
                int indexTable2RowEndInfo = indexTable1RowEndInfo + sheetInfo.Tables[1].RowsValues.Count - 1;
                int indexTable3RowEndInfo = indexTable2RowEndInfo + sheetInfo.Tables[2].RowsValues.Count - 1;
                int indexTable4RowEndInfo = indexTable3RowEndInfo + sheetInfo.Tables[3].RowsValues.Count - 1;
                int indexTable5RowEndInfo = indexTable4RowEndInfo + sheetInfo.Tables[4].RowsValues.Count - 1;
                int indexTable6RowEndInfo = indexTable5RowEndInfo + sheetInfo.Tables[5].RowsValues.Count - 1;
                int indexTable7RowEndInfo = indexTable6RowEndInfo + sheetInfo.Tables[6].RowsValues.Count - 1;
                int indexTable8RowEndInfo = indexTable7RowEndInfo + sheetInfo.Tables[7].RowsValues.Count - 1;
                // If every table holds exactly one row, each of these offsets equals 1, so
                // template row 106 in the table 9 sections below becomes row 107.
                int indexTable9RowEndInfo = indexTable8RowEndInfo + sheetInfo.Tables[8].RowsValues.Count - 1;
                int indexTable10RowEndInfo = indexTable9RowEndInfo + sheetInfo.Tables[9].RowsValues.Count - 1;
                int indexTable11RowEndInfo = indexTable10RowEndInfo + sheetInfo.Tables[10].RowsValues.Count - 1;
                int indexTable12RowEndInfo = indexTable11RowEndInfo + sheetInfo.Tables[11].RowsValues.Count - 1;

                //=========================================VISIBLE=================================

                // Mẫu 03-3A/TNDN
                if (ConvertHelpers.ConvertToBool(sheet.Cells[38 + indexTable1RowEndInfo, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                {
                    // When the flag at row 38 plus the table 0 offset is true, rows from 51 plus
                    // that offset up to the last non-empty row are hidden if their AS column is
                    // marked. Otherwise the same rows are shown again. Rows without the marker are
                    // never touched, and the loop stops before row index NonEmptyRowCount.
                    for (int i = 51 + indexTable1RowEndInfo; i < sheet.NonEmptyRowCount; i++)
                    {
                        // This is an exact, case-sensitive comparison with the cell's displayed
                        // text, so text such as "X" or " x" is not treated as a marker. As
                        // everywhere in this method, the column index is ColumnLettersToIndex
                        // minus one.
                        if (sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                        {
                            // Only Visible changes here, and the values and lock state of the
                            // hidden row are left as they were.
                            sheet.Rows[i].Visible = false;
                        }
                    }
                }
                else
                {
                    // This walks the same range with the same marker test, so every marked row
                    // becomes visible, including any row hidden by other code.
                    for (int i = 51 + indexTable1RowEndInfo; i < sheet.NonEmptyRowCount; i++)
                    {
                        if (sheet.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
                        {
                            sheet.Rows[i].Visible = true;
                        }
                    }
                }

                // 03-5/TNDN
                if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + indexTable1RowEndInfo, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheet.Cells[42 + indexTable1RowEndInfo, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                {
                    // This branch is entered when either the flag at row 40 or the one at row 42
                    // (both read through the N_42 column) is true. The else branch further down
                    // handles the case where both are false.
                    HTKKCMCCellInfo cellCt12aDong2113;
                    HTKKCMCCellInfo cellCt12aDong22;
                    // Bảng 1
                    cellCt12aDong2113 = sheetInfo.StaticCells.Find(cell =>
                        cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                    // Bang 2
                    cellCt12aDong22 = sheetInfo.StaticCells.Find(cell =>
                            cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));

                    #region === Mở khóa ===

                    // Tables 1 through 8 are walked, and table 0 is not. In this branch the
                    // difference columns M, Y and AF lose their formulas, J, N, V and AB are
                    // locked, and H, R and AG to AK are unlocked.
                    for (int i = 1; i < 9; i++)
                    {
                        // Bat dau dong du lieu o bang thu i
                        int indexRowStart = sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1;
                        // Ket thuc dong du lieu o bang thu i
                        int indexRowEnd = sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[i].RowsValues.Count;
                        // Data rows run from DataLocationTemplateRowStart minus one, taken as a
                        // zero-based row, for RowsValues.Count rows. For example, a start of 60
                        // with 3 rows touches rows 59, 60 and 61, and a table with 0 rows touches
                        // nothing.
                        for (int j = indexRowStart; j < indexRowEnd; j++)
                        {
                            // Bảng 1
                            // Cột 1
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                            // Cột 2
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                            // Cột 3
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            // Cột 4
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            // Cột 5
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;


                            // Bảng 2
                            // Cột 1
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            // Cột 2
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                            // Cột 3
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;

                            // Cột 4
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = "";

                            // Cột 5
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            // Cột 6
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            // Cột 7
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            // Cột 8
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                            // Cột 9
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                        }
                    }

                    // Bang 3
                    bool isInputFormulaRow111 = ConvertHelpers.ConvertToBool(sheet.Cells[100 + indexTable9RowEndInfo, HTKKFile.ColumnLettersToIndex("U") - 1].Value);
                    // With the flag at row 40 set, M, N and R are locked on rows 106 to 122 plus
                    // the table 9 offset. V on rows 106 to 131 loses its formula and is unlocked,
                    // so that amount is typed rather than computed. Rows 123 to 131 keep whatever
                    // M, N and R lock state they already had.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + indexTable1RowEndInfo, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // Cột 1, 2, 5
                        for (int i = 106 + indexTable9RowEndInfo; i < 123 + indexTable9RowEndInfo; i++)
                        {
                            // Cột 1, 2, 5
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }

                        // Cot 3
                        for (int i = 106 + indexTable9RowEndInfo; i < 132 + indexTable9RowEndInfo; i++)
                        {
                            // This removes any formula in V, such as the M+N+R or AN formulas the
                            // other branch writes, so the cell holds a plain value.
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            // V becomes editable on all 26 rows from 106 to 131, a wider range
                            // than the 17 rows locked just above.
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }

                        // Bang 4
                        // Bat dau dong du lieu o bang thu 10 - 1
                        int indexRowStart = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                        // Ket thuc dong du lieu o bang thu 10
                        int indexRowEnd = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count;
                        // For table 9's data rows under the row-40 flag, all five columns D, M, N,
                        // R and V are locked.
                        for (int j = indexRowStart; j < indexRowEnd; j++)
                        {
                            // D and V are locked here, but the next block unlocks them again when
                            // its flag is also true.
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    // This test reads row 42 through the N_44 column, not the N_42 column used in
                    // the outer condition. It runs after the row-40 block, so when both flags are
                    // true its table 9 settings win. Its handling of rows 106 to 131 is the same
                    // as in that block.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[42 + indexTable1RowEndInfo, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        // Cột 1, 2, 5
                        for (int i = 106 + indexTable9RowEndInfo; i < 123 + indexTable9RowEndInfo; i++)
                        {
                            // Cột 1, 2, 5
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }

                        // Cot 3
                        for (int i = 106 + indexTable9RowEndInfo; i < 132 + indexTable9RowEndInfo; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }

                        // Bang 4
                        // Bat dau dong du lieu o bang thu 10 - 1
                        int indexRowStart = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                        // Ket thuc dong du lieu o bang thu 10
                        int indexRowEnd = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count;
                        // Under this flag table 9 keeps D and V editable, while M, N and R are
                        // locked.
                        for (int j = indexRowStart; j < indexRowEnd; j++)
                        {
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                    }

                    // Rows 220 to 233 plus the table 11 offset form a fixed 14-row block. Offsets
                    // 4, 5, 6 and 13 inside it are skipped in this loop and in the matching loops
                    // below, so those rows are left alone. Example with an offset of 1: rows 221
                    // to 234 are walked, and 225, 226, 227 and 234 are skipped.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + indexTable1RowEndInfo, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int i = 220 + indexTable11RowEndInfo; i < (220 + indexTable11RowEndInfo) + 14; i++)
                        {
                            if (i == 220 + indexTable11RowEndInfo + 4 || i == 220 + indexTable11RowEndInfo + 5 || i == 220 + indexTable11RowEndInfo + 6 || i == 220 + indexTable11RowEndInfo + 13)
                            {
                                continue;
                            }

                            // Bang 6
                            // Cot 1
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                            // Cot 2
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                            // Cot 3
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        // Cot 4
                        for (int i = 175 + indexTable11RowEndInfo; i < 234 + indexTable11RowEndInfo; i++)
                        {
                            // Under the row-40 flag, V on rows 175 to 233 plus the offset loses
                            // its formula and is unlocked. This replaces any AN formulas written
                            // by the other paths.
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }

                        // Bang 7
                        // Bat dau dong du lieu o bang thu 12 - 1
                        int indexRowStart = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                        // Ket thuc dong du lieu o bang thu 12
                        int indexRowEnd = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count;
                        // Under the row-40 flag, table 11's data rows have all four columns D, M,
                        // N and R locked.
                        for (int i = indexRowStart; i < indexRowEnd; i++)
                        {
                            // Cot 1
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;

                            // Cot 2
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                            // Cot 3
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                            // Cot 4
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }

                    // This is the exact complement of the previous test, so inside the 03-5 branch
                    // exactly one of the two blocks runs. Reaching it means only the row-42 flag
                    // was true.
                    if (!ConvertHelpers.ConvertToBool(sheet.Cells[40 + indexTable1RowEndInfo, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int i = 220 + indexTable11RowEndInfo; i < (220 + indexTable11RowEndInfo) + 14; i++)
                        {
                            if (i == 220 + indexTable11RowEndInfo + 4 || i == 220 + indexTable11RowEndInfo + 5 || i == 220 + indexTable11RowEndInfo + 6 || i == 220 + indexTable11RowEndInfo + 13)
                            {
                                continue;
                            }

                            // Bang 6
                            // Cot 1
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                            // M, N and R on the non-skipped block rows are each set to 0 and
                            // unlocked, discarding whatever those cells held before.
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                            // Cot 2
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                            // Cot 3
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                        }

                        // Cot 4
                        for (int i = 175 + indexTable11RowEndInfo; i < 234 + indexTable11RowEndInfo; i++)
                        {
                            // Only eleven offsets from row 175 get a formula: 0, 1, 15, 16, 31,
                            // 36, 44, 50, 51, 52 and 58. Other V cells in the range keep their
                            // current formula and lock state.
                            if (i == 175 + indexTable11RowEndInfo || i == 175 + indexTable11RowEndInfo + 1 || i == 175 + indexTable11RowEndInfo + 15 || i == 175 + indexTable11RowEndInfo + 16 || i == 175 + indexTable11RowEndInfo + 31 ||
                                i == 175 + indexTable11RowEndInfo + 36 || i == 175 + indexTable11RowEndInfo + 44 || i == 175 + indexTable11RowEndInfo + 50 || i == 175 + indexTable11RowEndInfo + 51 ||
                                i == 175 + indexTable11RowEndInfo + 52 || i == 175 + indexTable11RowEndInfo + 58)
                            {
                                // The formula points at column AN of the same row, written with
                                // the one-based row number i + 1. With an offset of 0, row 175
                                // gets "AN176". V then follows AN and is locked against typing.
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                                sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // Bang 7
                        // Bat dau dong du lieu o bang thu 12 - 1
                        int indexRowStart = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                        // Ket thuc dong du lieu o bang thu 12
                        int indexRowEnd = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count;
                        // In this path table 11 leaves D, M and N editable and locks R. The row-40
                        // path locks all four columns instead.
                        for (int i = indexRowStart; i < indexRowEnd; i++)
                        {
                            // Cot 1
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;

                            // Cot 2
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                            // Cot 3
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                            // Cot 4
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }

                    #endregion
                }
                else
                {
                    #region === Mở khóa ===
                    // 03-5K/TNDN
                    sheet.Cells[59 + indexTable1RowEndInfo, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                    // Runs when neither the row-40 flag nor the row-42 flag is set. The single row
                    // at 59 plus the table 0 offset gets H and R unlocked.
                    sheet.Cells[59 + indexTable1RowEndInfo, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                    HTKKCMCCellInfo cellCt12aDong2113;
                    HTKKCMCCellInfo cellCt12aDong22;
                    // Bảng 1
                    cellCt12aDong2113 = sheetInfo.StaticCells.Find(cell =>
                        cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
                    // Bang 2
                    cellCt12aDong22 = sheetInfo.StaticCells.Find(cell =>
                            cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));

                    // This is the same table walk as in the flagged branch, but the input columns
                    // are unlocked and the difference columns receive formulas built from the
                    // one-based row number j + 1.
                    for (int i = 1; i < 9; i++)
                    {
                        // Bat dau dong du lieu o bang thu i
                        int indexRowStart = sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1;
                        // Ket thuc dong du lieu o bang thu i
                        int indexRowEnd = sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[i].RowsValues.Count;
                        // For zero-based row 59 the formulas are "J60-H60" in M, "V60-R60" in Y
                        // and "ABS(M60)+ABS(Y60)" in AF. So AF totals the sizes of the two
                        // differences in that row, whatever their signs.
                        for (int j = indexRowStart; j < indexRowEnd; j++)
                        {
                            // Bảng 1
                            // Cột 1
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;

                            // Cột 2
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false;

                            // Cột 3
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = string.Format("J{0}-H{0}", (j + 1).ToString());

                            // Cột 4
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                            // Cột 5
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;

                            // Bảng 2
                            // Cột 1
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;

                            // Cột 2
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = string.Format("V{0}-R{0}", (j + 1).ToString());

                            // Cột 3
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;

                            // Cột 4
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AF") - 1].Formula = string.Format("ABS(M{0})+ABS(Y{0})", (j + 1).ToString());

                            // Cột 5
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            // Cột 6
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            // Cột 7
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            // Cột 8
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;
                            // Cột 9
                            sheet.Cells[j, HTKKFile.ColumnLettersToIndex("AK") - 1].Locked = false;
                        }
                    }

                    // Bang 3
                    for (int i = 106 + indexTable9RowEndInfo; i < 114 + indexTable9RowEndInfo; i++)
                    {
                        // Rows 106 to 113 plus the table 9 offset get M, N and R unlocked, except
                        // rows 109 and 111. The V cells on those two rows are computed from other
                        // rows in the next loop.
                        if (i == 109 + indexTable9RowEndInfo || i == 111 + indexTable9RowEndInfo)
                        {
                            // Skipping these rows leaves their M, N and R lock state as it already
                            // was.
                            continue;
                        }

                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                    }

                    // V on every row from 106 to 113 is computed and locked. The row decides which
                    // formula it gets.
                    for (int i = 106 + indexTable9RowEndInfo; i < 114 + indexTable9RowEndInfo; i++)
                    {
                        if (i == 109 + indexTable9RowEndInfo)
                        {
                            // The "###" and "@@@" placeholders are replaced with plain row
                            // numbers. With an offset of 0, i = 109 yields "V107-V109", one-based
                            // rows that are zero-based rows 106 and 108, three rows and one row
                            // above this one.
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (i == 111 + indexTable9RowEndInfo)
                        {
                            // With an offset of 0, i = 111 yields "V110-V111", the V cells of the
                            // two rows directly above (zero-based rows 109 and 110).
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else
                        {
                            // Every other row sums its own M, N and R. With an offset of 0, i =
                            // 106 gives "M107+N107+R107".
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    // Among rows 121 to 132, only offsets 121 to 125 and 131 are changed. On those
                    // rows V mirrors column AN of the same row and is locked. With an offset of 0,
                    // row 121 gets "AN122", and row 132 is walked but left alone.
                    for (int i = 121 + indexTable9RowEndInfo; i < 133 + indexTable9RowEndInfo; i++)
                    {
                        if (i == 121 + indexTable9RowEndInfo
                            || i == 122 + indexTable9RowEndInfo
                            || i == 123 + indexTable9RowEndInfo
                            || i == 124 + indexTable9RowEndInfo
                            || i == 125 + indexTable9RowEndInfo
                            || i == 131 + indexTable9RowEndInfo)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    // Bang 4
                    // Bat dau dong du lieu o bang thu 10 - 1
                    int indexRowStartTable10 = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                    // Ket thuc dong du lieu o bang thu 10
                    int indexRowEndTable10 = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count;
                    // In this branch table 9's data rows keep D, M and N editable, while R and V
                    // are locked.
                    for (int j = indexRowStartTable10; j < indexRowEndTable10; j++)
                    {
                        sheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        sheet.Cells[j, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sheet.Cells[j, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        sheet.Cells[j, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        sheet.Cells[j, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                    }

                    // This uses the same 14-row block and the same skipped offsets as the flagged
                    // paths. M, N and R are zeroed and unlocked, as in the row-42-only path.
                    for (int i = 220 + indexTable11RowEndInfo; i < (220 + indexTable11RowEndInfo) + 14; i++)
                    {
                        if (i == 220 + indexTable11RowEndInfo + 4 || i == 220 + indexTable11RowEndInfo + 5 || i == 220 + indexTable11RowEndInfo + 6 || i == 220 + indexTable11RowEndInfo + 13)
                        {
                            continue;
                        }

                        // Bang 6
                        // Cot 1
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                        // Cot 2
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                        // Cot 3
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Value = 0;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                    }

                    // These are the same eleven offsets as in the row-42-only path, and V gets the
                    // same AN formula and lock.
                    for (int i = 175 + indexTable11RowEndInfo; i < 234 + indexTable11RowEndInfo; i++)
                    {
                        if (i == 175 + indexTable11RowEndInfo || i == 175 + indexTable11RowEndInfo + 1 || i == 175 + indexTable11RowEndInfo + 15 || i == 175 + indexTable11RowEndInfo + 16 || i == 175 + indexTable11RowEndInfo + 31 ||
                                i == 175 + indexTable11RowEndInfo + 36 || i == 175 + indexTable11RowEndInfo + 44 || i == 175 + indexTable11RowEndInfo + 50 || i == 175 + indexTable11RowEndInfo + 51
                                || i == 175 + indexTable11RowEndInfo + 52 || i == 175 + indexTable11RowEndInfo + 58)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "AN" + (i + 1).ToString();
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    // Bang 7
                    // Bat dau dong du lieu o bang thu 12 - 1
                    int indexRowStart12 = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                    // Ket thuc dong du lieu o bang thu 12
                    int indexRowEnd12 = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count;
                    // Table 11 leaves D, M and N editable and R locked, matching the row-42-only
                    // path.
                    for (int i = indexRowStart12; i < indexRowEnd12; i++)
                    {
                        // Cot 1
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;

                        // Cot 2
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;

                        // Cot 3
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;

                        // Cot 4
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                    }
                    #endregion
                }

                #region === Mở khóa ===
                // Mẫu 03-3B/TNDN : Mở khóa cột 1 tại bảng 03-5B/TNDN
                if (ConvertHelpers.ConvertToBool(sheet.Cells[100 + indexTable9RowEndInfo, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                {
                    // Dòng 6
                    for (int i = 106 + indexTable9RowEndInfo; i < 114 + indexTable9RowEndInfo; i++)
                    {
                        // This section runs after the 03-5 block and decides only the N column's
                        // lock, so its result replaces the N lock that block set on the same
                        // cells. With the flag at row 100 plus the table 9 offset (column X_102)
                        // set, rows 109 and 111 are skipped here as well.
                        if (i == 109 + indexTable9RowEndInfo || i == 111 + indexTable9RowEndInfo)
                        {
                            continue;
                        }

                        // N is locked on rows 106 to 113 except 109 and 111, whatever the 03-5
                        // branch chose for them.
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    // Dòng 7
                    for (int i = 126 + indexTable9RowEndInfo; i < 132 + indexTable9RowEndInfo; i++)
                    {
                        // Rows 126 to 131 are changed only in this branch and in the final else
                        // below. The middle path leaves them as the 03-5 block set them.
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    // Dòng 10
                    int indexRow10Start = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                    // Table 9's data range is computed the same way as above, and zero rows leave
                    // it empty.
                    int indexRow10End = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count;
                    for (int i = indexRow10Start; i < indexRow10End; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // Without the row-100 flag, the 03-5 condition decides. If either the row-40
                    // or row-42 flag is set, N stays locked on rows 106 to 113 (except 109 and
                    // 111) and on table 9's rows. Rows 126 to 131 are not touched in that case.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + indexTable1RowEndInfo, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheet.Cells[42 + indexTable1RowEndInfo, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // Dòng 6
                        for (int i = 106 + indexTable9RowEndInfo; i < 114 + indexTable9RowEndInfo; i++)
                        {
                            if (i == 109 + indexTable9RowEndInfo || i == 111 + indexTable9RowEndInfo)
                            {
                                continue;
                            }

                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        // Dòng 10
                        int indexRow10Start = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                        int indexRow10End = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count;
                        for (int i = indexRow10Start; i < indexRow10End; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // Dòng 6
                        for (int i = 106 + indexTable9RowEndInfo; i < 114 + indexTable9RowEndInfo; i++)
                        {
                            // With none of these flags set, N is unlocked on the same rows, on
                            // rows 126 to 131 and on table 9's rows. This matches the unlocked M
                            // and R inputs of the 03-5 else branch.
                            if (i == 109 + indexTable9RowEndInfo || i == 111 + indexTable9RowEndInfo)
                            {
                                continue;
                            }

                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        // Dòng 7
                        for (int i = 126 + indexTable9RowEndInfo; i < 132 + indexTable9RowEndInfo; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        // Dòng 10
                        int indexRow10Start = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1;
                        int indexRow10End = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count;
                        for (int i = indexRow10Start; i < indexRow10End; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
                // Mẫu 03-3B/TNDN : Mở khóa cột 3 tại bảng 03-5B/TNDN
                if (ConvertHelpers.ConvertToBool(sheet.Cells[139 + indexTable10RowEndInfo, GeneralFunctions.ArrayCellId("X_141")[0]].Value))
                {
                    // With the flag at row 139 plus the table 10 offset (column X_141) set, N is
                    // locked on rows 145 to 159 except offsets 147, 150 and 156, and on table 10's
                    // data rows. Otherwise the same cells are unlocked. Example with an offset of
                    // 2: rows 147 to 161 are walked, and 149, 152 and 158 are skipped.
                    for (int i = 145 + indexTable10RowEndInfo; i < 160 + indexTable10RowEndInfo; i++)
                    {
                        if (i == 147 + indexTable10RowEndInfo || i == 150 + indexTable10RowEndInfo || i == 156 + indexTable10RowEndInfo)
                        {
                            continue;
                        }

                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    // Bảng 11
                    int indexRow11Start = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1;
                    // Table 10's data rows follow the same start-minus-one and count rule as every
                    // other table range.
                    int indexRow11End = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count;
                    for (int i = indexRow11Start; i < indexRow11End; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // This unlock branch walks exactly the cells the lock branch walks, so
                    // toggling the flag and rerunning flips all of them together.
                    for (int i = 145 + indexTable10RowEndInfo; i < 160 + indexTable10RowEndInfo; i++)
                    {
                        if (i == 147 + indexTable10RowEndInfo || i == 150 + indexTable10RowEndInfo || i == 156 + indexTable10RowEndInfo)
                        {
                            continue;
                        }

                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }

                    // Bảng 11
                    int indexRow11Start = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1;
                    int indexRow11End = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count;
                    for (int i = indexRow11Start; i < indexRow11End; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }

                // Mẫu 03-3B/TNDN : Mở khóa từ dòng 221 đến dòng 233
                if (ConvertHelpers.ConvertToBool(sheet.Cells[169 + indexTable11RowEndInfo, GeneralFunctions.ArrayCellId("X_171")[0]].Value))
                {
                    // Dòng 6
                    for (int i = 220 + indexTable11RowEndInfo; i < 220 + indexTable11RowEndInfo + 4; i++)
                    {
                        // With the flag at row 169 plus the table 11 offset (column X_171) set, N
                        // is locked on rows 220 to 223 and 228 to 232 plus the offset, and on
                        // table 11's rows. Block offsets 4 to 7 and 13 are not touched in this
                        // section.
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    // Dòng 8
                    for (int i = 220 + indexTable11RowEndInfo + 8; i < 220 + indexTable11RowEndInfo + 13; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }

                    // Bảng 12
                    int indexRow12Start = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                    int indexRow12End = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count;
                    for (int i = indexRow12Start; i < indexRow12End; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // Without the row-169 flag, the row-40 flag alone keeps the same N cells
                    // locked. Unlike the row-100 section, the row-42 flag plays no part here.
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[40 + indexTable1RowEndInfo, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        // Dòng 6
                        for (int i = 220 + indexTable11RowEndInfo; i < 220 + indexTable11RowEndInfo + 4; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        // Dòng 8
                        for (int i = 220 + indexTable11RowEndInfo + 8; i < 220 + indexTable11RowEndInfo + 13; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }

                        // Bảng 12
                        int indexRow12Start = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                        int indexRow12End = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count;
                        for (int i = indexRow12Start; i < indexRow12End; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // Dòng 6
                        for (int i = 220 + indexTable11RowEndInfo; i < 220 + indexTable11RowEndInfo + 4; i++)
                        {
                            // With neither flag set, N is unlocked on the same block rows. This
                            // matches the M and R cells of those rows, which the 03-5 paths unlock
                            // when the row-40 flag is off.
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        // Dòng 8
                        for (int i = 220 + indexTable11RowEndInfo + 8; i < 220 + indexTable11RowEndInfo + 13; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }

                        // Bảng 12
                        int indexRow12Start = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1;
                        int indexRow12End = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count;
                        // Table 11's N column is unlocked over its data rows, alongside the D and
                        // M columns the earlier paths left editable.
                        for (int i = indexRow12Start; i < indexRow12End; i++)
                        {
                            sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception, for example a table index beyond the tables the sheet description
                // holds, is logged with this method's name and swallowed. Cells changed before the
                // failure keep their new state, and the caller gets no signal.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
