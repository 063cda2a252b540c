/*
 * Keeps the main sheet Sheets[0] of a FarPoint workbook linked to totals on its appendix sheets,
 * and runs the form's validation checks in a fixed order. Each Refresh_N method takes actionType 2
 * to mean "zero the total": it drops the total cell's formula on sheet N and writes 0. Any other
 * value puts the formula back. Most methods then rebuild the column O cell on Sheets[0] that reads
 * that total. For O61, O62 and O65 they also lock or unlock that cell depending on which source
 * sheets are visible. O31, O61 and O62 are written by several methods, but each writer builds the
 * same formula string, so call order does not change the result. Every refresh method catches and
 * logs its own exceptions, so a failure leaves the earlier steps of that call applied.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
    {
        #region Metheod
        #region cap nhat cong thuc
        /// <summary>
        /// actionType 2 zeroes E38 on Sheets[2]; any other value restores its formula. O31 on
        /// Sheets[0] is rebuilt in both cases, because it adds this sheet's E38 to the totals of
        /// Sheets[1] and Sheets[3].
        /// </summary>
        public static void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            try
            {
                #region Money
                if (actionType == 2)
                {
                    // Row 37 is zero-based, and the column helper's result is reduced by one to
                    // match, so this addresses E38. The main sheet reads the same cell as
                    // '...'!E38. The formula is removed before 0 is written, so the cell holds a
                    // fixed zero rather than a computed sum.
                    winFpSpread.Sheets[2].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    winFpSpread.Sheets[2].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else
                {
                    // Example: with E25=1000, E28=200, E36=50, E37=30 and the other terms 0, E38 =
                    // 1000+200-50-30 = 1120.
                    winFpSpread.Sheets[2].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E25+E28+E29+E30+E31+E34+E35-E36-E37";
                } 
                #endregion

                // Each sheet name is wrapped in single quotes so names containing spaces still
                // parse as sheet references. Example: E41=500 on Sheets[1], E38=1120 on Sheets[2]
                // and E50=0 on Sheets[3] give O31 = 1620.
                string sCTV7 = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                SheetView sheetView1 = winFpSpread.Sheets[0];
                // Zero-based row 30 is O31. The link is rebuilt on both branches, so a zeroed E38
                // still appears in the sum and contributes 0 rather than being left out of the
                // formula.
                sheetView1.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                sheetView1.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = sCTV7;
            }
            catch (Exception ex)
            {
                // The exception is logged under the method name and not rethrown. If the workbook
                // has fewer than four sheets, E38 has already been changed when the Sheets[3]
                // lookup fails.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same pattern as Refresh_2, but for the Sheets[3] total at zero-based row 49
        /// (E50). It rebuilds the same main-sheet link, so calling either method leaves O31 on
        /// Sheets[0] consistent.
        /// </summary>
        public static void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            try
            {
                #region Money
                if (actionType == 2)
                {
                    winFpSpread.Sheets[3].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    winFpSpread.Sheets[3].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else
                {
                    // Example: E46=300 and E49=100 give E50 = 400, which is the third term of O31.
                    winFpSpread.Sheets[3].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E46+E49";
                } 
                #endregion

                // This string is identical to the one Refresh_2 builds, so O31 comes out the same
                // whichever of the two methods ran last.
                string sCTV7 = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                SheetView sheetView1 = winFpSpread.Sheets[0];
                sheetView1.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                sheetView1.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = sCTV7;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// actionType 2 unlocks O51 on Sheets[0], clears its formula and zeroes M32 on Sheets[4].
        /// Other values restore M32's sum and link O51 to M32, but only when Sheets[4] is visible.
        /// </summary>
        public static void Refresh_4(FpSpread winFpSpread, int actionType)
        {
            try
            {
                #region Money
                if (actionType == 2)
                {
                    // No value is written to O51 on this branch, unlike the zeroed cells
                    // elsewhere. It is only unlocked and stripped of its formula.
                    winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    winFpSpread.Sheets[4].Cells[31, HTKKFile.ColumnLettersToIndex("M") - 1].ResetFormula();
                    winFpSpread.Sheets[4].Cells[31, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                }
                else
                {
                    SheetView sheetView1 = winFpSpread.Sheets[0];

                    // M32 sums the seven rows directly above it, so it never refers to itself.
                    // Example: 10, 20, 0, 0, 0, 0 and 5 give 35.
                    winFpSpread.Sheets[4].Cells[31, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "SUM(M25:M31)";

                    // When Sheets[4] is hidden, O51 is neither unlocked nor cleared here, so it
                    // keeps whatever lock state and formula it already had.
                    if (winFpSpread.Sheets[4].Visible == true)
                    {
                        string sCTV7 = "'" + winFpSpread.Sheets[4].SheetName + "'!M32";
                        sheetView1.Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                        sheetView1.Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = sCTV7;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
 
        /// <summary>
        /// Zeroes or restores U4 and U9 on Sheets[6], then relinks O61 and O62 on Sheets[0]. Both
        /// of those cells read from this sheet.
        /// </summary>
        public static void Refresh_6(FpSpread winFpSpread, int actionType)
        {
            try
            {
                #region Money
                if (actionType == 2)
                {
                    // Zero-based rows 3 and 8 are U4 and U9, the two cells the main sheet reads
                    // from Sheets[6].
                    winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;  
                    winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;
                }
                else
	            {
                    // U4 mirrors U50 and U9 mirrors U56 on the same sheet.
                    winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U50";
                    winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U56";
	            }

                SheetView sheetView1 = winFpSpread.Sheets[0];
                // O61 depends on Sheets[6] and Sheets[7] only. If either is visible, the link
                // covers both, and a hidden one still adds its cell's value. Example: U4=400 and
                // U7=100 give O61 = 500.
                if (winFpSpread.Sheets[6].Visible == true || winFpSpread.Sheets[7].Visible == true)
                {
                    // The cell is locked while it carries a computed link, and unlocked with its
                    // formula cleared when neither source sheet is visible.
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                // O62 adds five terms from four sheets, so it stays linked while any one of them
                // is visible.
                if (winFpSpread.Sheets[6].Visible == true || winFpSpread.Sheets[7].Visible == true
                    || winFpSpread.Sheets[8].Visible == true || winFpSpread.Sheets[25].Visible == true)
                {
                    // This branch leaves O62's Locked state as it was; only the else branch
                    // changes it. K45 and K46 are both read from Sheets[25].
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                }
                else
                {
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Sheets[8] and Sheets[25] are first touched after O61 has been written. If either
                // is missing, O61 keeps its new state and O62 is not updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Restores the Sheets[6] formulas unconditionally, with no zeroing option. It then
        /// reapplies the same main-sheet links as Refresh_6.
        /// </summary>
        public static void UpdateFormula_6(FpSpread winFpSpread)
        {
            try
            {
                #region Money
                // These are the same two formulas Refresh_6 restores for any actionType other than
                // 2.
                winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U50";
                winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U56";

                SheetView sheetView1 = winFpSpread.Sheets[0];
                if (winFpSpread.Sheets[6].Visible == true || winFpSpread.Sheets[7].Visible == true)
                {
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                if (winFpSpread.Sheets[6].Visible == true || winFpSpread.Sheets[7].Visible == true
                    || winFpSpread.Sheets[8].Visible == true || winFpSpread.Sheets[25].Visible == true)
                {
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                }
                else
                {
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Restores U7 = U60 and U11 = U65 on Sheets[7] with no zeroing option. It then reapplies
        /// the O61 and O62 links, which read exactly those two cells.
        /// </summary>
        public static void UpdateFormula_7(FpSpread winFpSpread)
        {
            try
            {
                #region Money
                // Zero-based rows 6 and 10 are U7 and U11. U7 is the second term of O61 and U11
                // the second term of O62.
                winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U60";
                winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U65";

                SheetView sheetView1 = winFpSpread.Sheets[0];
                if (winFpSpread.Sheets[6].Visible == true || winFpSpread.Sheets[7].Visible == true)
                {
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                if (winFpSpread.Sheets[6].Visible == true || winFpSpread.Sheets[7].Visible == true
                    || winFpSpread.Sheets[8].Visible == true || winFpSpread.Sheets[25].Visible == true)
                {
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                }
                else
                {
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheets[7] counterpart of Refresh_6: actionType 2 zeroes U7 and U11; other
        /// values restore their formulas.
        /// </summary>
        public static void Refresh_7(FpSpread winFpSpread, int actionType)
        {
            try
            {
                #region Money
                if (actionType == 2)
                {
                    // Zeroing U7 and U11 removes this sheet's share of O61 and O62 without
                    // changing the shape of those formulas.
                    winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;
                    winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U60";
                    winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U65";
                }

                SheetView sheetView1 = winFpSpread.Sheets[0];
                if (winFpSpread.Sheets[6].Visible == true || winFpSpread.Sheets[7].Visible == true)
                {
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetView1.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                if (winFpSpread.Sheets[6].Visible == true || winFpSpread.Sheets[7].Visible == true
                    || winFpSpread.Sheets[8].Visible == true || winFpSpread.Sheets[25].Visible == true)
                {
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                }
                else
                {
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets X4 = X43 on Sheets[8] and relinks only O62, because O61 does not read Sheets[8].
        /// </summary>
        public static void UpdateFormula_8(FpSpread winFpSpread, int actionType)
        {
            try
            {
                #region Money
                // Zero-based row 3 is X4, the third term of O62.
                winFpSpread.Sheets[8].Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Formula = "X43";

                SheetView sheetView1 = winFpSpread.Sheets[0];
                if (winFpSpread.Sheets[6].Visible == true || winFpSpread.Sheets[7].Visible == true
                    || winFpSpread.Sheets[8].Visible == true || winFpSpread.Sheets[25].Visible == true)
                {
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                }
                else
                {
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// actionType 2 zeroes X4 on Sheets[8]; other values restore it to X43. In either case O62
        /// is rebuilt afterwards.
        /// </summary>
        public static void Refresh_8(FpSpread winFpSpread, int actionType)
        {
            try
            {
                #region Money
                if (actionType == 2)
                {
                    winFpSpread.Sheets[8].Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].ResetFormula();
                    winFpSpread.Sheets[8].Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[8].Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Formula = "X43";
                }

                SheetView sheetView1 = winFpSpread.Sheets[0];
                if (winFpSpread.Sheets[6].Visible == true || winFpSpread.Sheets[7].Visible == true
                    || winFpSpread.Sheets[8].Visible == true || winFpSpread.Sheets[25].Visible == true)
                {
                    // The O62 formula is the same string the Sheets[6] and Sheets[7] methods
                    // write, so running any of them leaves O62 identical.
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                }
                else
                {
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetView1.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// actionType 2 zeroes AR28 on Sheets[9]; other values restore it. O65 on Sheets[0] is then
        /// linked to, or freed from, that sheet according to its visibility.
        /// </summary>
        public static void Refresh_9(FpSpread winFpSpread, int actionType)
        {
            try
            {
                #region Money
                SheetView sheetView1 = winFpSpread.Sheets[0];
                if (actionType == 2)
                {
                    // The column index for "AR" comes from the same letters-to-index helper used
                    // elsewhere, reduced by one; zero-based row 27 is AR28.
                    winFpSpread.Sheets[9].Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].ResetFormula();
                    winFpSpread.Sheets[9].Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].Value = 0;
                }
                else
                {
                    // Example: AR25=5, AR26=7 and AR27=0 give AR28 = 12.
                    winFpSpread.Sheets[9].Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].Formula = "SUM(AR25:AR27)";
                }

                if (winFpSpread.Sheets[9].Visible == true)
                {
                    // Zero-based row 64 is O65, and it is linked to AR19 on Sheets[9]. Only
                    // Sheets[9]'s visibility decides whether the link exists.
                    sheetView1.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    sheetView1.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!AR19";
                }
                else
                {
                    sheetView1.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheetView1.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Works only on Sheets[0]: it sets O46 from Sheets[10] and O45 from O44 and O46.
        /// actionType 2 zeroes both. This method does not lock or unlock anything.
        /// </summary>
        public static void Refresh_10(FpSpread winFpSpread, int actionType)
        {
            try
            {
                #region Money
                if (actionType == 2)
                {
                    // Zero-based rows 45 and 44 are O46 and O45. Both lose their formulas, so
                    // neither still refers to Sheets[10].
                    winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                }
                else
                {
                    // O46 takes E29 of Sheets[10], whatever that sheet's visibility.
                    string sCTV7 = "'" + winFpSpread.Sheets[10].SheetName + "'!E29";
                    winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = sCTV7;
                    // O45 depends on O46. Example: O44=100 and E29 on Sheets[10]=30 give O46=30
                    // and O45 = 100-30 = 70.
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// actionType 2 zeroes O54 on Sheets[0]; any other value links it to O18 on Sheets[11]. Its
        /// lock state is not changed.
        /// </summary>
        public static void Refresh_11(FpSpread winFpSpread, int actionType)
        {
            try
            {
                #region Money
                if (actionType == 2)
                {
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                }
                else
                {
                    string sCTV7 = "'" + winFpSpread.Sheets[11].SheetName + "'!O18";
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = sCTV7;
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only unlocks K45 and K46 on Sheets[25]; their values and formulas are left as they are.
        /// These are the two cells that O62 on Sheets[0] adds from that sheet.
        /// </summary>
        public static void ClearData_25(FpSpread winFpSpread)
        {
            try
            {
                #region Money
                SheetView sheetView1 = winFpSpread.Sheets[25];
                sheetView1.Cells[44, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = false;
                sheetView1.Cells[45, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = false;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region validate
        /// <summary>
        /// Runs every check in a fixed order on the same workbook and returns true once they have
        /// all run. The result never depends on what the checks found. There is no try/catch here,
        /// so an exception from any check ends the sequence and reaches the caller.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Control.ResumeLayout lets the spread control process pending layout again before the
            // checks read its cells.
            winFpSpread.ResumeLayout();

            // The main-sheet check is the only one that also receives HeaderInfo. Every check is
            // handed the same levelWarning dictionary, so they all share it in this call order.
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

            // checkPL3_2 runs after the whole PL3_1A–PL3_9 series rather than beside checkPL3_2A
            // and checkPL3_2B.
            checkPL3_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            checkPL3_1_ND20(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            checkPL3_1_ND132(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPLND114(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPLTT03(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // True is returned whenever control gets here, whatever the checks did.
            return true;
        }
        #endregion
        #endregion
    }
}
