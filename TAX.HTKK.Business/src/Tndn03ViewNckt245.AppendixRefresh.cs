/*
 * Rewrites the spreadsheet formulas that tie appendix sheets of a FarPoint workbook to total cells
 * on its first sheet (index 0), and runs a fixed sequence of per-sheet checks. Each Refresh_N
 * method takes an actionType: 2 turns a computed total on sheet N into a plain zero, and any other
 * value reinstalls its formula. Most of them then re-point a sheet-0 cell at that total, locking
 * it while the source sheet is visible and unlocking it and dropping its formula when it is not.
 * The UpdateFormula_N methods reinstall the same formulas without the clear option, and several
 * methods write identical text into shared sheet-0 cells (O31, O61, O62), so those copies must be
 * changed together. Cell indexes passed to Cells are zero-based while the formula text uses
 * one-based A1 rows, so Cells[37, E] is the cell a formula calls E38.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {

        /// <param name="winFpSpread">Đối tượng đang tham chiếu đến control Spread</param>
        /// <param name="actionType">1.Tính hồi quy; 2.Clear chỉ số</param>
        public static void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Sheet 2 holds its total at E38 (row index 37), which sheet 0's O31 later adds
                // in.
                SheetView sheetBoSung = winFpSpread.Sheets[2];
                // Clear mode: ResetFormula removes the formula before the zero is assigned,
                // leaving a plain value in the cell.
                if (actionType == 2)
                {
                    sheetBoSung.Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    sheetBoSung.Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else
                {
                    // Any actionType other than 2 lands here. E38 =
                    // E25+E28+E29+E30+E31+E34+E35-E36-E37; every term is a row above the cell
                    // itself, so the formula never refers to its own cell.
                    sheetBoSung.Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E" + 25
                        + "+E" + 28
                        + "+E" + 29
                        + "+E" + 30
                        + "+E" + 31
                        + "+E" + 34
                        + "+E" + 35
                        + "-E" + 36
                        + "-E" + 37;
                }

                // Sheet names are wrapped in single quotes and suffixed with '!' to build
                // cross-sheet references; a sheet named X gives 'X'!E41.
                string sheet1 = "'" + winFpSpread.Sheets[1].SheetName + "'!";
                string sheet2 = "'" + winFpSpread.Sheets[2].SheetName + "'!";
                string sheet3 = "'" + winFpSpread.Sheets[3].SheetName + "'!";

                // O31 on sheet 0 becomes sheet1!E41 + sheet2!E38 + sheet3!E50. It is rewritten in
                // both modes, so after a clear it still sums, with sheet 2's part now 0.
                string sumNCKT = sheet1 + "E41" + "+" + sheet2 + "E38" + "+" + sheet3 + "E50";

                // Row index 30 is A1 row 31 of column O; Refresh_3 writes the same formula there,
                // so the two strings must stay identical.
                SheetView sheetMS01TNDN = winFpSpread.Sheets[0];
                sheetMS01TNDN.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                sheetMS01TNDN.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = sumNCKT;
            }
            catch (Exception ex)
            {
                // Exceptions are logged under this method's name and not rethrown; cells written
                // before the failure keep their new content.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same pattern as Refresh_2, but for sheet 3, whose total lives at E50 (row index 49).
        /// </summary>
        public static void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SheetView sheetPL_03_1B = winFpSpread.Sheets[3];

                if (actionType == 2)
                {
                    sheetPL_03_1B.Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    sheetPL_03_1B.Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else
                {
                    // E50 = E46 + E49; in clear mode E50 instead holds a plain 0, which the O31
                    // sum below then picks up.
                    sheetPL_03_1B.Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E" + 46 + "+E" + 49;
                }

                string sheet1 = "'" + winFpSpread.Sheets[1].SheetName + "'!";
                string sheet2 = "'" + winFpSpread.Sheets[2].SheetName + "'!";
                string sheet3 = "'" + winFpSpread.Sheets[3].SheetName + "'!";

                // Identical to the sum built in Refresh_2, so calling either method leaves sheet
                // 0's O31 in the same state.
                string sumNCKT = sheet1 + "E41" + "+" + sheet2 + "E38" + "+" + sheet3 + "E50";

                SheetView sheetMS01TNDN = winFpSpread.Sheets[0];
                sheetMS01TNDN.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                sheetMS01TNDN.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = sumNCKT;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Links sheet 4's M32 total to sheet 0's O51. Unlike Refresh_2 and Refresh_3, the sheet-0
        /// cell is changed in clear mode always, but in compute mode only while sheet 4 is visible.
        /// </summary>
        public static void Refresh_4(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SheetView sheet1_MS01_TNDN = winFpSpread.Sheets[0];
                SheetView sheetPL_03_2_2A = winFpSpread.Sheets[4];

                if (actionType == 2)
                {
                    // Clear mode makes O51 editable and drops its formula; no value is assigned to
                    // O51 here, only M32 on sheet 4 is zeroed.
                    sheet1_MS01_TNDN.Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheet1_MS01_TNDN.Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();

                    sheetPL_03_2_2A.Cells[31, HTKKFile.ColumnLettersToIndex("M") - 1].ResetFormula();
                    sheetPL_03_2_2A.Cells[31, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                }
                else
                {
                    // M32 (row index 31) = SUM(M25:M31), the seven rows directly above it.
                    sheetPL_03_2_2A.Cells[31, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "SUM(" + "M" + 25 + ":" + "M" + 31 + ")";

                    // When sheet 4 is hidden in compute mode, O51 keeps whatever lock state and
                    // content it already had.
                    if (winFpSpread.Sheets[4].Visible)
                    {
                        sheet1_MS01_TNDN.Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                        // Locked so the user cannot type over a value that is supplied by sheet
                        // 4's M32.
                        sheet1_MS01_TNDN.Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[4].SheetName + "'!" + "M" + 32;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet 6's totals at U4 and U9 feed sheet 0's O61 and O62, which also read sheets 7, 8
        /// and 25. The sheet-0 part runs in both modes and is decided only by which of those sheets
        /// are visible.
        /// </summary>
        public static void Refresh_6(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SheetView sheetPL_03_3A = winFpSpread.Sheets[6];

                if (actionType == 2)
                {
                    sheetPL_03_3A.Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    sheetPL_03_3A.Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;

                    sheetPL_03_3A.Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    sheetPL_03_3A.Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;
                }
                else
                {
                    // Row index 3 is U4, set to mirror U50; row index 8 is U9, set to mirror U56.
                    // These are the two cells the sheet-0 formulas below read from sheet 6.
                    sheetPL_03_3A.Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U" + 50;

                    sheetPL_03_3A.Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U" + 56;
                }

                SheetView sheetMS01TNDN = winFpSpread.Sheets[0];

                // The non-short-circuit | reads every Visible property, so each listed sheet index
                // is accessed on every call; the boolean result is the same as with ||.
                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible)
                {
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    // O61 = sheet6!U4 + sheet7!U7, locked because its value is derived.
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                        "'" + winFpSpread.Sheets[6].SheetName + "'!"
                        + "U" + 4 + "+" + "'" + winFpSpread.Sheets[7].SheetName + "'!"
                        + "U" + 7;
                }
                else
                {
                    // With neither sheet 6 nor sheet 7 shown, O61 becomes an editable cell without
                    // a formula.
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }

                // O62 is formula-driven if any one of sheets 6, 7, 8 or 25 is visible; in that
                // case the hidden ones still contribute their cells to the sum.
                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible
                    | winFpSpread.Sheets[8].Visible | winFpSpread.Sheets[25].Visible)
                {
                    // O62 = sheet6!U9 + sheet7!U11 + sheet8!X4 + sheet25!K45 + sheet25!K46. Unlike
                    // O61 it is not locked in this branch, so its lock state stays as it was.
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                        "'" + winFpSpread.Sheets[6].SheetName + "'!"
                        + "U" + 9 + "+" + "'" + winFpSpread.Sheets[7].SheetName + "'!"
                        + "U" + 11 + "+" + "'" + winFpSpread.Sheets[8].SheetName + "'!"
                        + "X" + 4 + "+" + "'" + winFpSpread.Sheets[25].SheetName + "'!"
                        + "K" + 45 + "+" + "'" + winFpSpread.Sheets[25].SheetName + "'!"
                        + "K" + 46;
                }
                else
                {
                    // No listed sheet is visible: O62 is unlocked and loses its formula.
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reinstalls sheet 6's U4 and U9 formulas and the O61/O62 links exactly as Refresh_6 does
        /// for an actionType other than 2.
        /// </summary>
        public static void UpdateFormula_6(FpSpread winFpSpread)
        {
            try
            {
                SheetView sheetPL_03_3A = winFpSpread.Sheets[6];

                sheetPL_03_3A.Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U" + 50;
                sheetPL_03_3A.Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U" + 56;

                SheetView sheetMS01TNDN = winFpSpread.Sheets[0];

                // Same visibility rules and formula text as Refresh_6; a change to one copy has to
                // be repeated in the others.
                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible)
                {
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                        "'" + winFpSpread.Sheets[6].SheetName + "'!"
                        + "U" + 4 + "+" + "'" + winFpSpread.Sheets[7].SheetName + "'!"
                        + "U" + 7;
                }
                else
                {
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }

                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible
                    | winFpSpread.Sheets[8].Visible | winFpSpread.Sheets[25].Visible)
                {
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                        "'" + winFpSpread.Sheets[6].SheetName + "'!"
                        + "U" + 9 + "+" + "'" + winFpSpread.Sheets[7].SheetName + "'!"
                        + "U" + 11 + "+" + "'" + winFpSpread.Sheets[8].SheetName + "'!"
                        + "X" + 4 + "+" + "'" + winFpSpread.Sheets[25].SheetName + "'!"
                        + "K" + 45 + "+" + "'" + winFpSpread.Sheets[25].SheetName + "'!"
                        + "K" + 46;
                }
                else
                {
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Compute-only counterpart of Refresh_7: reinstalls sheet 7's U7 and U11 totals, then
        /// rebuilds the shared O61 and O62 links on sheet 0.
        /// </summary>
        public static void UpdateFormula_7(FpSpread winFpSpread)
        {
            try
            {
                // Row index 6 is U7 (= U60) and row index 10 is U11 (= U65), the two cells that
                // O61 and O62 read from sheet 7.
                winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U" + 60;
                winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U" + 65;

                SheetView sheetMS01TNDN = winFpSpread.Sheets[0];

                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible)
                {
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                        "'" + winFpSpread.Sheets[6].SheetName + "'!"
                        + "U" + 4 + "+" + "'" + winFpSpread.Sheets[7].SheetName + "'!"
                        + "U" + 7;
                }
                else
                {
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }

                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible
                    | winFpSpread.Sheets[8].Visible | winFpSpread.Sheets[25].Visible)
                {
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                        "'" + winFpSpread.Sheets[6].SheetName + "'!"
                        + "U" + 9 + "+" + "'" + winFpSpread.Sheets[7].SheetName + "'!"
                        + "U" + 11 + "+" + "'" + winFpSpread.Sheets[8].SheetName + "'!"
                        + "X" + 4 + "+" + "'" + winFpSpread.Sheets[25].SheetName + "'!"
                        + "K" + 45 + "+" + "'" + winFpSpread.Sheets[25].SheetName + "'!"
                        + "K" + 46;
                }
                else
                {
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same as UpdateFormula_7, except that actionType 2 replaces U7 and U11 with plain zeros;
        /// the sheet-0 links are rebuilt either way, so after a clear they point at the zeroed
        /// cells.
        /// </summary>
        public static void Refresh_7(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {
                    winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;

                    winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U" + 60;
                    winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U" + 65;
                }

                // From here the code matches Refresh_6 and UpdateFormula_6, which write the same
                // two sheet-0 cells.
                SheetView sheetMS01TNDN = winFpSpread.Sheets[0];

                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible)
                {
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                        "'" + winFpSpread.Sheets[6].SheetName + "'!"
                        + "U" + 4 + "+" + "'" + winFpSpread.Sheets[7].SheetName + "'!"
                        + "U" + 7;
                }
                else
                {
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetMS01TNDN.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }

                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible
                    | winFpSpread.Sheets[8].Visible | winFpSpread.Sheets[25].Visible)
                {
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                        "'" + winFpSpread.Sheets[6].SheetName + "'!"
                        + "U" + 9 + "+" + "'" + winFpSpread.Sheets[7].SheetName + "'!"
                        + "U" + 11 + "+" + "'" + winFpSpread.Sheets[8].SheetName + "'!"
                        + "X" + 4 + "+" + "'" + winFpSpread.Sheets[25].SheetName + "'!"
                        + "K" + 45 + "+" + "'" + winFpSpread.Sheets[25].SheetName + "'!"
                        + "K" + 46;
                }
                else
                {
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reinstalls sheet 8's X4 total and the O62 link on sheet 0, whatever the sheet's current
        /// contents.
        /// </summary>
        public static void UpdateFormula_8(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SheetView sheetPLV_03_3C1 = winFpSpread.Sheets[8];

                // X4 (row index 3) mirrors X43 and is the sheet-8 term of O62.
                sheetPLV_03_3C1.Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Formula = "X" + 43;

                SheetView sheetMS01TNDN = winFpSpread.Sheets[0];

                // Only O62 depends on sheet 8, so O61 is not touched here.
                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible
                    | winFpSpread.Sheets[8].Visible | winFpSpread.Sheets[25].Visible)
                {
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                        "'" + winFpSpread.Sheets[6].SheetName + "'!"
                        + "U" + 9 + "+" + "'" + winFpSpread.Sheets[7].SheetName + "'!"
                        + "U" + 11 + "+" + "'" + winFpSpread.Sheets[8].SheetName + "'!"
                        + "X" + 4 + "+" + "'" + winFpSpread.Sheets[25].SheetName + "'!"
                        + "K" + 45 + "+" + "'" + winFpSpread.Sheets[25].SheetName + "'!"
                        + "K" + 46;
                }
                else
                {
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Clearable version of UpdateFormula_8: actionType 2 puts a plain 0 in sheet 8's X4,
        /// otherwise it gets the X43 formula back.
        /// </summary>
        public static void Refresh_8(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {
                    winFpSpread.Sheets[8].Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].ResetFormula();
                    winFpSpread.Sheets[8].Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[8].Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Formula = "X" + 43;
                }

                // The O62 rebuild below is the same text used by the sheet 6 and sheet 7 methods.
                SheetView sheetMS01TNDN = winFpSpread.Sheets[0];

                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible
                    | winFpSpread.Sheets[8].Visible | winFpSpread.Sheets[25].Visible)
                {
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                        "'" + winFpSpread.Sheets[6].SheetName + "'!"
                        + "U" + 9 + "+" + "'" + winFpSpread.Sheets[7].SheetName + "'!"
                        + "U" + 11 + "+" + "'" + winFpSpread.Sheets[8].SheetName + "'!"
                        + "X" + 4 + "+" + "'" + winFpSpread.Sheets[25].SheetName + "'!"
                        + "K" + 45 + "+" + "'" + winFpSpread.Sheets[25].SheetName + "'!"
                        + "K" + 46;
                }
                else
                {
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetMS01TNDN.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles sheet 9's AR28 total and the link from sheet 0's O65, which follows sheet 9's
        /// visibility.
        /// </summary>
        public static void Refresh_9(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SheetView sheetMS01TNDN = winFpSpread.Sheets[0];
                SheetView sheetPL_03_4_1C = winFpSpread.Sheets[9];

                if (actionType == 2)
                {
                    sheetPL_03_4_1C.Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].ResetFormula();
                    sheetPL_03_4_1C.Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].Value = 0;
                }
                else
                {
                    // AR28 (row index 27) = SUM(AR25:AR27), the three rows above it.
                    sheetPL_03_4_1C.Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].Formula = "SUM(" + "AR" + 25 + ":" + "AR" + 27 + ")";
                }

                // The visibility check runs in clear mode too, so clearing does not by itself
                // unlock O65.
                if (winFpSpread.Sheets[9].Visible)
                {
                    sheetMS01TNDN.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    // O65 reads sheet9!AR19 and is locked while sheet 9 is shown.
                    sheetMS01TNDN.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!" + "AR" + 19;
                }
                else
                {
                    sheetMS01TNDN.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetMS01TNDN.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Works only on cells of sheet 0: O46 pulls sheet10!E29 and O45 is derived from O44 and
        /// O46.
        /// </summary>
        public static void Refresh_10(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SheetView sheetMS01TNDN = winFpSpread.Sheets[0];

                if (actionType == 2)
                {
                    // Clear mode turns both O46 and O45 into plain zeros.
                    sheetMS01TNDN.Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    sheetMS01TNDN.Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;

                    sheetMS01TNDN.Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    sheetMS01TNDN.Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                }
                else
                {
                    sheetMS01TNDN.Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!" + "E" + 29;
                    // O45 = O44 - O46; for example O44 = 100 and sheet10!E29 = 30 give O46 = 30
                    // and O45 = 70.
                    sheetMS01TNDN.Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O" + 44 + "-" + "O" + 46;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Links sheet 0's O54 (row index 53) to sheet 11's O18, or replaces it with a plain zero
        /// when actionType is 2.
        /// </summary>
        public static void Refresh_11(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SheetView sheetMS01TNDN = winFpSpread.Sheets[0];

                if (actionType == 2)
                {
                    sheetMS01TNDN.Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    sheetMS01TNDN.Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                }
                else
                {
                    // Sheet 11 is looked up only in compute mode, so the clear branch does not
                    // read it.
                    SheetView sheetPL_TT03 = winFpSpread.Sheets[11];
                    sheetMS01TNDN.Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + sheetPL_TT03.SheetName + "'!" + "O" + 18;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Unlocks K45 and K46 on sheet 25 (row indexes 44 and 45) so they accept input; these are
        /// the two sheet-25 terms summed into sheet 0's O62. Their values and formulas are left
        /// unchanged.
        /// </summary>
        public static void ClearData_25(FpSpread winFpSpread)
        {
            try
            {
                SheetView sheetPL3_5 = winFpSpread.Sheets[25];

                sheetPL3_5.Cells[44, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = false;
                sheetPL3_5.Cells[45, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = false;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the checks for the main sheet and each appendix in the listed order, all sharing
        /// the same levelWarning dictionary. Unlike the static methods above there is no try/catch,
        /// so an exception from one check stops the remaining ones and reaches the caller.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // ResumeLayout is the WinForms Control call that resumes layout logic held back by
            // SuspendLayout on the spread.
            winFpSpread.ResumeLayout();
            // Only the main-sheet check also receives HeaderInfo; every appendix check gets the
            // same four remaining arguments.
            checkTKChinh(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL3_1A(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_1B(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_1C(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_2A(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_2B(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_3A(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_3B(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_3C(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_4(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_5(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_6(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_7(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_8(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_9(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // checkPL3_2 runs after checkPL3_9, not beside checkPL3_2A and checkPL3_2B, and the
            // last four checks follow it in this fixed order.
            checkPL3_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_1_ND20(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_1_ND132(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPLND114(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPLTT03(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // Returns true on every path; nothing the checks produce is folded into the result.
            return true;


        }
    }
}
