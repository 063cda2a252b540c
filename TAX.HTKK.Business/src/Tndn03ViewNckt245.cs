/*
 * Supports a FarPoint spreadsheet form with two routines: a period check that asks the user to
 * confirm when a flag cell on the first sheet holds true, and a refresh that rewires totals across
 * the first four sheets. ValidatePeriod_axfpsPhuLuc reads the year from HTKKPeriodInfo and picks
 * one of two message codes depending on whether that year is before 2017, then returns the user's
 * answer. Refresh_1 is static and takes actionType. It either zeroes one subtotal on the second
 * sheet or recomputes it, then rebuilds a cross-sheet sum on the first sheet that reads that
 * subtotal. Both methods catch every exception, log it through HTKKFile.Log with the method name,
 * and do not rethrow.
 */
using System;
using System.Windows.Forms;
using FarPoint.Win.Spread;

using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;

using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {
        /// <summary>
        /// Returns true when the flag cell at row 2, column 0 of the first sheet is false, because
        /// then no dialog is shown. When the flag is true, the result is the user's choice taken
        /// from frmMessage.Yes. Any exception also yields false, so a caller cannot tell a failure
        /// apart from the user declining.
        /// </summary>
        public bool ValidatePeriod_axfpsPhuLuc(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            bool result = true;
            try
            {
                // The year decides only which message code is shown. For example, Nam "2016"
                // converts to 2016, which is below 2017, so message 0482 appears. Nam "2017" fails
                // this test and falls to the else branch, which uses message 0483.
                if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2017)
                {
                    // The cast unboxes the cell value. An empty cell (null) or a value that is not
                    // a bool throws here. The catch then returns false and no dialog is shown.
                    if ((bool)winFpSpread.Sheets[0].Cells[2, 0].Value)
                    {
                        // ShowDialog blocks until the user closes the message. Only after that is
                        // Yes read, so the returned value reflects the button the user pressed.
                        frmMessage msgMEST = new frmMessage("0482","2","","Thông báo");
                        msgMEST.ShowDialog();
                        return msgMEST.Yes;
                    }
                }
                else
                {
                    // This is the same flag test as the earlier branch; only the message code
                    // differs between the two year ranges.
                    if ((bool)winFpSpread.Sheets[0].Cells[2, 0].Value)
                    {
                        frmMessage msgMEST = new frmMessage("0483", "2", "", "Thông báo");
                        msgMEST.ShowDialog();
                        return msgMEST.Yes;
                    }
                }
            }
            catch (Exception ex)
            {
                // The logged name comes from reflection on the running method, so log entries
                // carry this method's name even when the exception began inside frmMessage or the
                // grid.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            // This line is reached only when the flag cell is false, whichever year branch ran.
            return result;
        }
        /// <summary>
        /// These predicates are static, so every instance of the class shares the same delegates;
        /// each one, once assigned, tests an HTKKCMCCellInfo.
        /// </summary>
        private static Predicate<HTKKCMCCellInfo> CellPredicate1;
        private static Predicate<HTKKCMCCellInfo> CellPredicate2;
        private static Predicate<HTKKCMCCellInfo> CellPredicate3;
        private static Predicate<HTKKCMCCellInfo> CellPredicate4;
        private static Predicate<HTKKCMCCellInfo> CellPredicate5;
        private static Predicate<HTKKCMCCellInfo> CellPredicate6;
        private static Predicate<HTKKCMCCellInfo> CellPredicate7;
        private static Predicate<HTKKCMCCellInfo> CellPredicate8;
        private static Predicate<HTKKCMCCellInfo> CellPredicate9;
        private static Predicate<HTKKCMCCellInfo> CellPredicate10;
        private static Predicate<HTKKCMCCellInfo> CellPredicate11;
        private static Predicate<HTKKCMCCellInfo> CellPredicate12;
        private static Predicate<HTKKCMCCellInfo> CellPredicate13;
        private static Predicate<HTKKCMCCellInfo> CellPredicate14;
        private static Predicate<HTKKCMCCellInfo> CellPredicate15;
        private static Predicate<HTKKCMCCellInfo> CellPredicate16;
        private static Predicate<HTKKCMCCellInfo> CellPredicate17;
        private static Predicate<HTKKCMCCellInfo> CellPredicate18;
        private static Predicate<HTKKCMCCellInfo> CellPredicate19;
        private static Predicate<HTKKCMCCellInfo> CellPredicate20;
        private static Predicate<HTKKCMCCellInfo> CellPredicate21;
        private static Predicate<HTKKCMCCellInfo> CellPredicate22;
        private static Predicate<HTKKCMCCellInfo> CellPredicate23;
        private static Predicate<HTKKCMCCellInfo> CellPredicate24;
        private static Predicate<HTKKCMCCellInfo> CellPredicate25;
        private static Predicate<HTKKCMCCellInfo> CellPredicate26;
        private static Predicate<HTKKCMCCellInfo> CellPredicate27;
        private static Predicate<HTKKCMCCellInfo> CellPredicate28;
        private static Predicate<HTKKCMCCellInfo> CellPredicate29;
        private static Predicate<HTKKCMCCellInfo> CellPredicate30;
        private static Predicate<HTKKCMCCellInfo> CellPredicate31;
        private static Predicate<HTKKCMCCellInfo> CellPredicate32;
        private static Predicate<HTKKCMCCellInfo> CellPredicate33;
        private static Predicate<HTKKCMCCellInfo> CellPredicate34;
        private static Predicate<HTKKCMCCellInfo> CellPredicate35;
        private static Predicate<HTKKCMCCellInfo> CellPredicate36;
        private static Predicate<HTKKCMCCellInfo> CellPredicate37;
        private static Predicate<HTKKCMCCellInfo> CellPredicate38;
        private static Predicate<HTKKCMCCellInfo> CellPredicate39;
        private static Predicate<HTKKCMCCellInfo> CellPredicate40;
        private static Predicate<HTKKCMCCellInfo> CellPredicate41;
        private static Predicate<HTKKCMCCellInfo> CellPredicate42;
        private static Predicate<HTKKCMCCellInfo> CellPredicate43;
        private static Predicate<HTKKCMCCellInfo> CellPredicate44;
        private static Predicate<HTKKCMCCellInfo> CellPredicate45;
        private static Predicate<HTKKCMCCellInfo> CellPredicate46;
        private static Predicate<HTKKCMCCellInfo> CellPredicate47;
        private static Predicate<HTKKCMCCellInfo> CellPredicate48;
        private static Predicate<HTKKCMCCellInfo> CellPredicate49;
        private static Predicate<HTKKCMCCellInfo> CellPredicate50;
        private static Predicate<HTKKCMCCellInfo> CellPredicate51;
        private static Predicate<HTKKCMCCellInfo> CellPredicate52;
        private static Predicate<HTKKCMCCellInfo> CellPredicate53;
        private static Predicate<HTKKCMCCellInfo> CellPredicate54;
        private static Predicate<HTKKCMCCellInfo> CellPredicate55;
        private static Predicate<HTKKCMCCellInfo> CellPredicate56;
        private static Predicate<HTKKCMCCellInfo> CellPredicate57;
        private static Predicate<HTKKCMCCellInfo> CellPredicate58;
        private static Predicate<HTKKCMCCellInfo> CellPredicate59;
        private static Predicate<HTKKCMCCellInfo> CellPredicate60;
        private static Predicate<HTKKCMCCellInfo> CellPredicate61;
        private static Predicate<HTKKCMCCellInfo> CellPredicate62;
        private static Predicate<HTKKCMCCellInfo> CellPredicate63;
        private static Predicate<HTKKCMCCellInfo> CellPredicate64;
        private static Predicate<HTKKCMCCellInfo> CellPredicate65;
        private static Predicate<HTKKCMCCellInfo> CellPredicate66;
        private static Predicate<HTKKCMCCellInfo> CellPredicate67;
        private static Predicate<HTKKCMCCellInfo> CellPredicate68;
        private static Predicate<HTKKCMCCellInfo> CellPredicate69;
        private static Predicate<HTKKCMCCellInfo> CellPredicate70;
        private static Predicate<HTKKCMCCellInfo> CellPredicate71;
        private static Predicate<HTKKCMCCellInfo> CellPredicate72;
        private static Predicate<HTKKCMCCellInfo> CellPredicate73;
        private static Predicate<HTKKCMCCellInfo> CellPredicate74;
        private static Predicate<HTKKCMCCellInfo> CellPredicate75;
        private static Predicate<HTKKCMCCellInfo> CellPredicate76;
        private static Predicate<HTKKCMCCellInfo> CellPredicate77;
        private static Predicate<HTKKCMCCellInfo> CellPredicate78;
        private static Predicate<HTKKCMCCellInfo> CellPredicate79;
        private static Predicate<HTKKCMCCellInfo> CellPredicate80;
        private static Predicate<HTKKCMCCellInfo> CellPredicate81;
        private static Predicate<HTKKCMCCellInfo> CellPredicate82;
        private static Predicate<HTKKCMCCellInfo> CellPredicate83;
        private static Predicate<HTKKCMCCellInfo> CellPredicate84;
        private static Predicate<HTKKCMCCellInfo> CellPredicate85;
        private static Predicate<HTKKCMCCellInfo> CellPredicate86;
        private static Predicate<HTKKCMCCellInfo> CellPredicate87;
        private static Predicate<HTKKCMCCellInfo> CellPredicate88;
        private static Predicate<HTKKCMCCellInfo> CellPredicate89;
        private static Predicate<HTKKCMCCellInfo> CellPredicate90;
        private static Predicate<HTKKCMCCellInfo> CellPredicate91;
        private static Predicate<HTKKCMCCellInfo> CellPredicate92;
        private static Predicate<HTKKCMCCellInfo> CellPredicate93;
        private static Predicate<HTKKCMCCellInfo> CellPredicate94;
        private static Predicate<HTKKCMCCellInfo> CellPredicate95;
        private static Predicate<HTKKCMCCellInfo> CellPredicate96;
        private static Predicate<HTKKCMCCellInfo> CellPredicate97;
        private static Predicate<HTKKCMCCellInfo> CellPredicate98;
        private static Predicate<HTKKCMCCellInfo> CellPredicate99;
        private static Predicate<HTKKCMCCellInfo> CellPredicate100;
        private static Predicate<HTKKCMCCellInfo> CellPredicate101;
        private static Predicate<HTKKCMCCellInfo> CellPredicate102;
        private static Predicate<HTKKCMCCellInfo> CellPredicate103;
        private static Predicate<HTKKCMCCellInfo> CellPredicate104;
        private static Predicate<HTKKCMCCellInfo> CellPredicate105;
        private static Predicate<HTKKCMCCellInfo> CellPredicate106;
        private static Predicate<HTKKCMCCellInfo> CellPredicate107;
        private static Predicate<HTKKCMCCellInfo> CellPredicate108;
        private static Predicate<HTKKCMCCellInfo> CellPredicate109;
        private static Predicate<HTKKCMCCellInfo> CellPredicate110;
        private static Predicate<HTKKCMCCellInfo> CellPredicate111;
        private static Predicate<HTKKCMCCellInfo> CellPredicate112;
        private static Predicate<HTKKCMCCellInfo> CellPredicate113;
        private static Predicate<HTKKCMCCellInfo> CellPredicate114;
        private static Predicate<HTKKCMCCellInfo> CellPredicate115;
        private static Predicate<HTKKCMCCellInfo> CellPredicate116;
        private static Predicate<HTKKCMCCellInfo> CellPredicate117;
        private static Predicate<HTKKCMCCellInfo> CellPredicate118;
        private static Predicate<HTKKCMCCellInfo> CellPredicate119;
        private static Predicate<HTKKCMCCellInfo> CellPredicate120;
        private static Predicate<HTKKCMCCellInfo> CellPredicate121;
        private static Predicate<HTKKCMCCellInfo> CellPredicate122;
        private static Predicate<HTKKCMCCellInfo> CellPredicate123;
        private static Predicate<HTKKCMCCellInfo> CellPredicate124;
        private static Predicate<HTKKCMCCellInfo> CellPredicate125;
        private static Predicate<HTKKCMCCellInfo> CellPredicate126;
        private static Predicate<HTKKCMCCellInfo> CellPredicate127;
        private static Predicate<HTKKCMCCellInfo> CellPredicate128;
        private static Predicate<HTKKCMCCellInfo> CellPredicate129;
        private static Predicate<HTKKCMCCellInfo> CellPredicate130;
        private static Predicate<HTKKCMCCellInfo> CellPredicate131;
        private static Predicate<HTKKCMCCellInfo> CellPredicate132;
        private static Predicate<HTKKCMCCellInfo> CellPredicate133;
        private static Predicate<HTKKCMCCellInfo> CellPredicate134;
        private static Predicate<HTKKCMCCellInfo> CellPredicate135;
        private static Predicate<HTKKCMCCellInfo> CellPredicate136;
        private static Predicate<HTKKCMCCellInfo> CellPredicate137;
        private static Predicate<HTKKCMCCellInfo> CellPredicate138;
        private static Predicate<HTKKCMCCellInfo> CellPredicate139;
        private static Predicate<HTKKCMCCellInfo> CellPredicate140;
        private static Predicate<HTKKCMCCellInfo> CellPredicate141;
        private static Predicate<HTKKCMCCellInfo> CellPredicate142;
        private static Predicate<HTKKCMCCellInfo> CellPredicate143;
        private static Predicate<HTKKCMCCellInfo> CellPredicate144;
        private static Predicate<HTKKCMCCellInfo> CellPredicate145;
        private static Predicate<HTKKCMCCellInfo> CellPredicate146;
        private static Predicate<HTKKCMCCellInfo> CellPredicate147;
        private static Predicate<HTKKCMCCellInfo> CellPredicate148;
        private static Predicate<HTKKCMCCellInfo> CellPredicate149;
        private static Predicate<HTKKCMCCellInfo> CellPredicate150;
        private static Predicate<HTKKCMCCellInfo> CellPredicate151;
        private static Predicate<HTKKCMCCellInfo> CellPredicate152;
        private static Predicate<HTKKCMCCellInfo> CellPredicate153;
        private static Predicate<HTKKCMCCellInfo> CellPredicate154;
        private static Predicate<HTKKCMCCellInfo> CellPredicate155;
        private static Predicate<HTKKCMCCellInfo> CellPredicate156;
        private static Predicate<HTKKCMCCellInfo> CellPredicate157;
        private static Predicate<HTKKCMCCellInfo> CellPredicate158;
        private static Predicate<HTKKCMCCellInfo> CellPredicate159;
        private static Predicate<HTKKCMCCellInfo> CellPredicate160;
        private static Predicate<HTKKCMCCellInfo> CellPredicate161;
        private static Predicate<HTKKCMCCellInfo> CellPredicate162;
        private static Predicate<HTKKCMCCellInfo> CellPredicate163;
        private static Predicate<HTKKCMCCellInfo> CellPredicate164;
        private static Predicate<HTKKCMCCellInfo> CellPredicate165;
        private static Predicate<HTKKCMCCellInfo> CellPredicate166;
        /// <summary>
        /// The method needs at least four sheets, indexed 0 to 3. A missing sheet throws, and the
        /// error is logged. Any cells already changed before that point keep their new state, so
        /// the E41 subtotal can be updated while the O31 total is not.
        /// </summary>
        public static void Refresh_1(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                // actionType 2 forces the second sheet's E41 subtotal to a fixed 0. Any other
                // value makes E41 a live formula again.
                if (actionType == 2)
                {
                    // FarPoint rows are zero-based, so row index 40 is the row that A1-style
                    // formulas call 41, which is E41. ResetFormula runs first so that no formula
                    // recalculates over the 0 written on the next line.
                    winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else
                {
                    // The relative references point at the same second sheet. For example, E37 =
                    // 100 and E40 = 25 make E41 = 125.
                    winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E37+E40";
                }
                // Each sheet name is wrapped in single quotes, so names containing spaces or
                // punctuation still parse as sheet references. For sheets named A, B and C, the
                // string is 'A'!E41+'B'!E38+'C'!E50. The first term is the E41 cell set above, so
                // under actionType 2 it adds 0 to the total.
                string str = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName
                + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                SheetView sheetView1 = winFpSpread.Sheets[0];
                // Row index 30 is spreadsheet row 31, so the target is O31 on the first sheet. Any
                // earlier formula is cleared before the rebuilt sum is assigned, and the names are
                // read fresh on every call, so a renamed sheet is picked up the next time this
                // runs.
                sheetView1.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                sheetView1.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = str;
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so the caller gets no signal that the
                // refresh stopped partway.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
