/*
 * Keeps the summary sheet (sheet 0) of a multi-sheet FarPoint spread in step with the appendix
 * sheets behind it, and asks the user to confirm when cell A3 of sheet 0 holds true. Each Refresh_
 * method takes an actionType. With 2 it strips an appendix total's formula and zeroes that cell;
 * any other value writes the formula back. The method then relinks the matching summary cell to
 * that total. The UpdateFormula_ methods restore the sheet 6 or sheet 7 totals and apply the same
 * linking, without a zeroing branch. All methods are static and share nothing but the spread
 * passed in, and each logs an exception under its own name and swallows it, so cells changed
 * before a failure stay changed.
 */
using FarPoint.Win.Spread;
using System;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateIncomeTax03Form
    {
        /// <summary>
        /// Static predicates over HTKKCMCCellInfo, named CellFilter01 to CellFilter82. Because they
        /// are static, each is shared by every instance of the form and holds null until it is
        /// assigned.
        /// </summary>
        private static Predicate<HTKKCMCCellInfo> CellFilter01;
        private static Predicate<HTKKCMCCellInfo> CellFilter02;
        private static Predicate<HTKKCMCCellInfo> CellFilter03;
        private static Predicate<HTKKCMCCellInfo> CellFilter04;
        private static Predicate<HTKKCMCCellInfo> CellFilter05;
        private static Predicate<HTKKCMCCellInfo> CellFilter06;
        private static Predicate<HTKKCMCCellInfo> CellFilter07;
        private static Predicate<HTKKCMCCellInfo> CellFilter08;
        private static Predicate<HTKKCMCCellInfo> CellFilter09;
        private static Predicate<HTKKCMCCellInfo> CellFilter10;
        private static Predicate<HTKKCMCCellInfo> CellFilter11;
        private static Predicate<HTKKCMCCellInfo> CellFilter12;
        private static Predicate<HTKKCMCCellInfo> CellFilter13;
        private static Predicate<HTKKCMCCellInfo> CellFilter14;
        private static Predicate<HTKKCMCCellInfo> CellFilter15;
        private static Predicate<HTKKCMCCellInfo> CellFilter16;
        private static Predicate<HTKKCMCCellInfo> CellFilter17;
        private static Predicate<HTKKCMCCellInfo> CellFilter18;
        private static Predicate<HTKKCMCCellInfo> CellFilter19;
        private static Predicate<HTKKCMCCellInfo> CellFilter20;
        private static Predicate<HTKKCMCCellInfo> CellFilter21;
        private static Predicate<HTKKCMCCellInfo> CellFilter22;
        private static Predicate<HTKKCMCCellInfo> CellFilter23;
        private static Predicate<HTKKCMCCellInfo> CellFilter24;
        private static Predicate<HTKKCMCCellInfo> CellFilter25;
        private static Predicate<HTKKCMCCellInfo> CellFilter26;
        private static Predicate<HTKKCMCCellInfo> CellFilter27;
        private static Predicate<HTKKCMCCellInfo> CellFilter28;
        private static Predicate<HTKKCMCCellInfo> CellFilter29;
        private static Predicate<HTKKCMCCellInfo> CellFilter30;
        private static Predicate<HTKKCMCCellInfo> CellFilter31;
        private static Predicate<HTKKCMCCellInfo> CellFilter32;
        private static Predicate<HTKKCMCCellInfo> CellFilter33;
        private static Predicate<HTKKCMCCellInfo> CellFilter34;
        private static Predicate<HTKKCMCCellInfo> CellFilter35;
        private static Predicate<HTKKCMCCellInfo> CellFilter36;
        private static Predicate<HTKKCMCCellInfo> CellFilter37;
        private static Predicate<HTKKCMCCellInfo> CellFilter38;
        private static Predicate<HTKKCMCCellInfo> CellFilter39;
        private static Predicate<HTKKCMCCellInfo> CellFilter40;
        private static Predicate<HTKKCMCCellInfo> CellFilter41;
        private static Predicate<HTKKCMCCellInfo> CellFilter42;
        private static Predicate<HTKKCMCCellInfo> CellFilter43;
        private static Predicate<HTKKCMCCellInfo> CellFilter44;
        private static Predicate<HTKKCMCCellInfo> CellFilter45;
        private static Predicate<HTKKCMCCellInfo> CellFilter46;
        private static Predicate<HTKKCMCCellInfo> CellFilter47;
        private static Predicate<HTKKCMCCellInfo> CellFilter48;
        private static Predicate<HTKKCMCCellInfo> CellFilter49;
        private static Predicate<HTKKCMCCellInfo> CellFilter50;
        private static Predicate<HTKKCMCCellInfo> CellFilter51;
        private static Predicate<HTKKCMCCellInfo> CellFilter52;
        private static Predicate<HTKKCMCCellInfo> CellFilter53;
        private static Predicate<HTKKCMCCellInfo> CellFilter54;
        private static Predicate<HTKKCMCCellInfo> CellFilter55;
        private static Predicate<HTKKCMCCellInfo> CellFilter56;
        private static Predicate<HTKKCMCCellInfo> CellFilter57;
        private static Predicate<HTKKCMCCellInfo> CellFilter58;
        private static Predicate<HTKKCMCCellInfo> CellFilter59;
        private static Predicate<HTKKCMCCellInfo> CellFilter60;
        private static Predicate<HTKKCMCCellInfo> CellFilter61;
        private static Predicate<HTKKCMCCellInfo> CellFilter62;
        private static Predicate<HTKKCMCCellInfo> CellFilter63;
        private static Predicate<HTKKCMCCellInfo> CellFilter64;
        private static Predicate<HTKKCMCCellInfo> CellFilter65;
        private static Predicate<HTKKCMCCellInfo> CellFilter66;
        private static Predicate<HTKKCMCCellInfo> CellFilter67;
        private static Predicate<HTKKCMCCellInfo> CellFilter68;
        private static Predicate<HTKKCMCCellInfo> CellFilter69;
        private static Predicate<HTKKCMCCellInfo> CellFilter70;
        private static Predicate<HTKKCMCCellInfo> CellFilter71;
        private static Predicate<HTKKCMCCellInfo> CellFilter72;
        private static Predicate<HTKKCMCCellInfo> CellFilter73;
        private static Predicate<HTKKCMCCellInfo> CellFilter74;
        private static Predicate<HTKKCMCCellInfo> CellFilter75;
        private static Predicate<HTKKCMCCellInfo> CellFilter76;
        private static Predicate<HTKKCMCCellInfo> CellFilter77;
        private static Predicate<HTKKCMCCellInfo> CellFilter78;
        private static Predicate<HTKKCMCCellInfo> CellFilter79;
        private static Predicate<HTKKCMCCellInfo> CellFilter80;
        private static Predicate<HTKKCMCCellInfo> CellFilter81;
        private static Predicate<HTKKCMCCellInfo> CellFilter82;

        /// <summary>
        /// Returns true with no prompt when sheet 0 cell A3 holds false. When A3 holds true, the
        /// user sees message 0482 for years before 2017 or 0483 from 2017 on, and the dialog's Yes
        /// decides the result.
        /// </summary>
        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            // flag is never changed, so both fall-through paths return true.
            bool flag = true;
            try
            {
                // A converted year of 0 falls in the pre-2017 branch along with, for example,
                // 2016; a year of 2017 or later takes the check below.
                if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2017)
                {
                    // The unboxing cast needs a bool in the cell. A null value throws
                    // NullReferenceException and a non-bool value throws InvalidCastException; the
                    // catch below turns either into false.
                    if ((bool)winFpSpread.Sheets[0].Cells[2, 0].Value)
                    {
                        frmMessage message = new frmMessage("0482", "2", "", "Thông báo");
                        message.ShowDialog();
                        // ShowDialog is modal, so Yes is read only after the user has closed the
                        // message.
                        return message.Yes;
                    }
                    return flag;
                }
                if ((bool)winFpSpread.Sheets[0].Cells[2, 0].Value)
                {
                    frmMessage message2 = new frmMessage("0483", "2", "", "Thông báo");
                    message2.ShowDialog();
                    return message2.Yes;
                }
            }
            catch (Exception exception)
            {
                // Any failure, including the cast on A3, is logged and answered with false, the
                // same result as a No from the dialog.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                return false;
            }
            return flag;
        }

        /// <summary>
        /// Maintains E41 on sheet 1 (zero-based row 40, since FarPoint rows count from 0) and the
        /// total O31 on sheet 0. With actionType 2, E41 holds a plain 0, so sheet 1 adds nothing to
        /// O31. Any other value restores E41 = E37+E40.
        /// </summary>
        public static void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {
                    // The formula is cleared first; otherwise the cell would keep computing
                    // E37+E40 instead of holding the 0 written next.
                    winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E37+E40";
                }
                // Sheet names are read at run time and wrapped in single quotes, so names
                // containing spaces still form valid references, giving
                // 'name1'!E41+'name2'!E38+'name3'!E50.
                string str = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                SheetView view = winFpSpread.Sheets[0];
                // O31 is reset and rebuilt on every call, whatever actionType is, so its link
                // always uses the current sheet names.
                view.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                view.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = str;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Works like Refresh_1, but targets E38 on sheet 2 (row index 0x25 = 37).
        /// </summary>
        public static void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // With actionType 2, sheet 2 contributes 0 to O31 until a later call with another
                // actionType restores the formula.
                if (actionType == 2)
                {
                    winFpSpread.Sheets[2].Cells[0x25, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    winFpSpread.Sheets[2].Cells[0x25, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else
                {
                    // E38 nets E25, E28 to E31, E34 and E35, less E36 and E37. For example, E25 =
                    // 100, E35 = 20, E36 = 30 and all the rest 0 give E38 = 90.
                    winFpSpread.Sheets[2].Cells[0x25, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E25+E28+E29+E30+E31+E34+E35-E36-E37";
                }
                // Builds the same three-sheet total for O31 as Refresh_1 and Refresh_3, so
                // whichever refresh runs last leaves an identical link.
                string str = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                SheetView view = winFpSpread.Sheets[0];
                view.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                view.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = str;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Works like Refresh_1, but targets E50 on sheet 3 (row index 0x31 = 49).
        /// </summary>
        public static void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {
                    winFpSpread.Sheets[3].Cells[0x31, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    winFpSpread.Sheets[3].Cells[0x31, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else
                {
                    // E50 adds E46 and E49. For example, 40 and 15 give 55, which then flows into
                    // O31 on sheet 0.
                    winFpSpread.Sheets[3].Cells[0x31, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E46+E49";
                }
                string str = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                SheetView view = winFpSpread.Sheets[0];
                view.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                view.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = str;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Maintains M32 on sheet 4 and the summary cell O51 on sheet 0. Unlike Refresh_1 to
        /// Refresh_3, the link here is conditional. O51 is locked and pointed at sheet 4's M32 only
        /// while sheet 4 is visible. If sheet 4 is hidden and actionType is not 2, O51 keeps
        /// whatever lock and formula it already had.
        /// </summary>
        public static void Refresh_4(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {
                    // actionType 2 releases O51: it is unlocked and its formula cleared. M32 on
                    // sheet 4 (zero-based row 0x1f = 31, so row 32) is zeroed.
                    winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    winFpSpread.Sheets[4].Cells[0x1f, HTKKFile.ColumnLettersToIndex("M") - 1].ResetFormula();
                    winFpSpread.Sheets[4].Cells[0x1f, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                }
                else
                {
                    SheetView view = winFpSpread.Sheets[0];
                    // M32 totals the seven rows M25 to M31. This formula is restored even when
                    // sheet 4 is hidden.
                    winFpSpread.Sheets[4].Cells[0x1f, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "SUM(M25:M31)";
                    if (winFpSpread.Sheets[4].Visible)
                    {
                        // Lock and formula are set together here and removed together in the
                        // actionType 2 branch.
                        view.Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                        view.Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[4].SheetName + "'!M32";
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Maintains U4 and U9 on sheet 6 and the summary cells O61 and O62 on sheet 0. actionType
        /// 2 zeroes both totals; any other value restores U4 = U50 and U9 = U56. O61 and O62 are
        /// then linked or released according to which sheets are visible.
        /// </summary>
        public static void Refresh_6(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {
                    // Zero-based rows 3 and 8 are U4 and U9, the two sheet 6 cells that O61 and
                    // O62 read.
                    winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;
                    winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;
                }
                else
                {
                    // U4 mirrors U50 and U9 mirrors U56. For example, U50 = 1200 makes sheet 6's
                    // share of O61 equal to 1200.
                    winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U50";
                    winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U56";
                }
                SheetView view = winFpSpread.Sheets[0];
                // The single | evaluates both Visible properties; on bools it gives the same
                // result as ||. If either sheet 6 or sheet 7 is visible, O61 sums both sheets'
                // cells, the hidden one included.
                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible)
                {
                    view.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    view.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    // With sheets 6 and 7 both hidden, O61 is unlocked and its formula cleared,
                    // leaving the cell for direct entry.
                    view.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    view.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                // O62 (zero-based row 0x3d = 61) depends on three sheets. For example, if only
                // sheet 8 is visible, O62 is still linked to sheet 6 U9 + sheet 7 U11 + sheet 8
                // X4.
                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible | winFpSpread.Sheets[8].Visible)
                {
                    view.Cells[0x3d, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    view.Cells[0x3d, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                }
                else
                {
                    view.Cells[0x3d, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    view.Cells[0x3d, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Does the same as the non-2 path of Refresh_6: it always restores the sheet 6
        /// total formulas before relinking O61 and O62.
        /// </summary>
        public static void UpdateFormula_6(FpSpread winFpSpread)
        {
            try
            {
                winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U50";
                winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U56";
                SheetView view = winFpSpread.Sheets[0];
                // Visible is read at the moment of the call. A sheet shown or hidden afterwards
                // leaves O61 and O62 as set here until one of these methods runs again.
                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible)
                {
                    view.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    view.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    view.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    view.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible | winFpSpread.Sheets[8].Visible)
                {
                    view.Cells[0x3d, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    view.Cells[0x3d, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                }
                else
                {
                    view.Cells[0x3d, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    view.Cells[0x3d, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// The sheet 7 counterpart of UpdateFormula_6. It restores U7 and U11, which O61 and
        /// O62 read, then applies the same visibility-based linking.
        /// </summary>
        public static void UpdateFormula_7(FpSpread winFpSpread)
        {
            try
            {
                // Zero-based rows 6 and 10 are U7 and U11, which take the totals in U60 and U65.
                // These are the sheet 7 cells that O61 and O62 read.
                winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U60";
                winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U65";
                SheetView view = winFpSpread.Sheets[0];
                // From here the handling of O61 and O62 matches UpdateFormula_6 and Refresh_6
                // exactly, so a change to that linking has to be made in all three methods.
                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible)
                {
                    view.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    view.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    view.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    view.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                if (winFpSpread.Sheets[6].Visible | winFpSpread.Sheets[7].Visible | winFpSpread.Sheets[8].Visible)
                {
                    view.Cells[0x3d, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    view.Cells[0x3d, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                }
                else
                {
                    view.Cells[0x3d, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    view.Cells[0x3d, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }
    }
}
