/*
 * Keeps the cross-sheet formulas of a multi-sheet FarPoint Spread tax workbook in step, and runs
 * the form's validation checks in one pass. Each Refresh_N method sets a subsidiary sheet's total
 * cell in one of two ways: with actionType 2 it becomes a fixed 0, and otherwise its formula is
 * restored. Most then rewrite a column-O cell on sheet 0 as a formula that reads that total by
 * quoted sheet name. Where visibility is tested, a linked main-form cell is locked while a source
 * sheet is visible, and most methods unlock it and remove its formula once all its source sheets
 * are hidden. Several main-form cells are written by more than one method, so every copy of a
 * formula must agree or the last call decides the result.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
        #region ---- RefreshSheet2Total ----
        /// <summary>
        /// Sheet 2's subtotal sits in E38, zero-based row 37, which is why the main-form formula
        /// below reads it as E38. With actionType 2 the subtotal becomes a plain 0, and any other
        /// value restores the formula. The main-form link is rewritten in both cases, so after a
        /// clear it still points at E38 and simply adds the 0.
        /// </summary>
        public static void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {
                    // The formula is removed first so the cell holds a static 0 rather than a
                    // computed total.
                    winFpSpread.Sheets[2].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    winFpSpread.Sheets[2].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else
                {
                    // Worked example: E25=1000, E28 to E31 at 100 each, E34=E35=0, E36=50 and
                    // E37=20 give 1000+400-50-20 = 1330. None of the terms is E38 itself, so the
                    // total never refers to its own cell.
                    winFpSpread.Sheets[2].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E25+E28+E29+E30+E31+E34+E35-E36-E37";
                }

                // Sheet names are wrapped in single quotes so that names containing spaces or
                // punctuation still parse as cross-sheet references. This formula must stay
                // identical to the one in Refresh_3, because both methods rewrite the
                // same main-form cell.
                string strFomula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                FarPoint.Win.Spread.SheetView spread0 = winFpSpread.Sheets[0];
                // Row 30 in column O is O31 on the main form; its old formula is dropped before
                // the combined one is written.
                spread0.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                spread0.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = strFomula;
            }
            catch (Exception ex)
            {
                // The exception is logged under the method's own name and not rethrown, so cells
                // written before the failure keep their new state and the caller carries on.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region ---- RefreshSheet3Total ----
        /// <summary>
        /// This mirrors Refresh_2 for sheet 3. Its subtotal sits in E50, which is
        /// zero-based row 49.
        /// </summary>
        public static void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            // With actionType 2, E50 becomes a fixed 0, and the main-form O31 formula then adds
            // that 0 to the other two subtotals.
            try
            {
                if (actionType == 2)
                {
                    winFpSpread.Sheets[3].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    winFpSpread.Sheets[3].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else
                {
                    // For example, E46=300 and E49=45 give E50=345, and O31 on the main form rises
                    // by 345.
                    winFpSpread.Sheets[3].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E46+E49";
                }

                // This must match the main-form formula built in Refresh_2. Whichever
                // method runs last sets the same value.
                string strFomula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
                FarPoint.Win.Spread.SheetView spread0 = winFpSpread.Sheets[0];
                spread0.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                spread0.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = strFomula;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region ---- RefreshSheet4Sum ----
        /// <summary>
        /// Sheet 4's total M32, zero-based row 31, sums M25 through M31, the seven rows above it.
        /// The main-form cell O51 is handled unevenly. A clear unlocks O51 and drops its formula. A
        /// restore links O51 only when sheet 4 is visible, and when sheet 4 is hidden during a
        /// restore, O51 keeps whatever lock and formula it already had.
        /// </summary>
        public static void Refresh_4(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {
                    // O51 is unlocked and loses its link to sheet 4, but no value is written to it
                    // here, unlike M32 just below.
                    winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    winFpSpread.Sheets[4].Cells[31, HTKKFile.ColumnLettersToIndex("M") - 1].ResetFormula();
                    winFpSpread.Sheets[4].Cells[31, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                }
                else
                {
                    FarPoint.Win.Spread.SheetView spread0 = winFpSpread.Sheets[0];

                    winFpSpread.Sheets[4].Cells[31, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "SUM(M25:M31)";
                    // Only a visible sheet 4 feeds the main form; O51 is marked locked while it
                    // follows the formula.
                    if (winFpSpread.Sheets[4].Visible)
                    {
                        spread0.Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                        spread0.Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[4].SheetName + "'!M32";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region ---- RefreshSheet6Links ----
        /// <summary>
        /// On the main form, O61 (row 60) and O62 (row 61) aggregate totals from sheets 6, 7, 8 and
        /// 25. This block is repeated in UpdateFormula_6, UpdateFormula_7,
        /// Refresh_7, UpdateFormula_8 and Refresh_8, and all copies must
        /// stay in step.
        /// </summary>
        public static void Refresh_6(FpSpread winFpSpread, int actionType)
        {
            // U4 (row 3) takes U50 and U9 (row 8) takes U56; with actionType 2 both become fixed
            // zeros. The main-form block after the branch runs for both action types and depends
            // only on which sheets are visible. A clear on a visible sheet therefore leaves O61
            // and O62 linked, now reading those zeros.
            try
            {

                if (actionType == 2)
                {
                    winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;

                    winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U50";

                    winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U56";
                }


                FarPoint.Win.Spread.SheetView spread0 = winFpSpread.Sheets[0];
                // O61 depends only on sheets 6 and 7. If either is visible, both terms are
                // included, for example U4=200 on sheet 6 and U7=50 on sheet 7 give O61=250.
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible)
                {
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    // With sheets 6 and 7 both hidden, the link is dropped and O61 is opened for
                    // entry.
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }


                // O62 draws on five cells across sheets 6, 7, 8 and 25, so it stays linked while
                // any one of them is visible. For example U9=10, U11=20, X4=30, K45=5 and K46=5
                // give 70. This branch does not set the lock flag, so O62 keeps the lock it
                // already had; only the hidden branch changes it, to unlocked.
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible || winFpSpread.Sheets[25].Visible)
                {
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                }
                else
                {
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This does the same as Refresh_6 when actionType is not 2, but it never clears
        /// the links.
        /// </summary>
        public static void UpdateFormula_6(FpSpread winFpSpread)
        {
            try
            {

                // Rows 3 and 8 are U4 and U9, the two sheet 6 cells that the main-form formulas
                // below read.
                winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U50";
                winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U56";


                FarPoint.Win.Spread.SheetView spread0 = winFpSpread.Sheets[0];
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible)
                {
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }


                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible || winFpSpread.Sheets[25].Visible)
                {
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                }
                else
                {
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region ---- UpdateSheet7Formulas ----

        /// <summary>
        /// This does the same as Refresh_7 when actionType is not 2. It relinks U7 (row 6)
        /// to U60 and U11 (row 10) to U65.
        /// </summary>
        public static void UpdateFormula_7(FpSpread winFpSpread)
        {
            try
            {
                winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U60";
                winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U65";

                // The main-form block that follows is the same text as in Refresh_6; sheet 7 feeds
                // O61 through U7 and O62 through U11.
                FarPoint.Win.Spread.SheetView spread0 = winFpSpread.Sheets[0];
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible)
                {
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }


                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible || winFpSpread.Sheets[25].Visible)
                {
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                }
                else
                {
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// With actionType 2, U7 and U11 on sheet 7 become fixed zeros; otherwise they take U60 and
        /// U65. O61 and O62 are then rebuilt from sheet visibility exactly as in Refresh_6, so for
        /// the same visible sheets either method leaves the same main-form links.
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
                    winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U60";
                    winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U65";
                }

                FarPoint.Win.Spread.SheetView spread0 = winFpSpread.Sheets[0];
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible)
                {
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    spread0.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }


                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible || winFpSpread.Sheets[25].Visible)
                {
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                }
                else
                {
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region ---- RefreshSheet8Links ----
        /// <summary>
        /// Sheet 8 feeds only O62, through X4 (zero-based row 3), which takes X43. Unlike the sheet
        /// 6 and 7 methods, this one leaves O61 alone.
        /// </summary>
        public static void UpdateFormula_8(FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[8].Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Formula = "X43";
                FarPoint.Win.Spread.SheetView spread0 = winFpSpread.Sheets[0];
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible || winFpSpread.Sheets[25].Visible)
                {
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                }
                else
                {
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// This follows the same main-form rule as UpdateFormula_8 but adds a clear path. With
        /// actionType 2, X4 becomes a fixed 0, which O62 still adds in while any of sheets 6, 7, 8
        /// or 25 is visible.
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
                    winFpSpread.Sheets[8].Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Formula = "X43";
                }

                FarPoint.Win.Spread.SheetView spread0 = winFpSpread.Sheets[0];
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible || winFpSpread.Sheets[25].Visible)
                {
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                }
                else
                {
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    spread0.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region ---- RefreshSheet9Link ----
        /// <summary>
        /// Sheet 9's AR28, zero-based row 27, sums AR25 to AR27. The main-form step is separate and
        /// depends only on sheet 9 being visible, whatever actionType is.
        /// </summary>
        public static void Refresh_9(FpSpread winFpSpread, int actionType)
        {
            try
            {
                FarPoint.Win.Spread.SheetView spread0 = winFpSpread.Sheets[0];
                if (actionType == 2)
                {
                    winFpSpread.Sheets[9].Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].ResetFormula();
                    winFpSpread.Sheets[9].Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[9].Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].Formula = "SUM(AR25:AR27)";
                }

                // While sheet 9 is visible, O65 (row 64) is locked and reads AR19 of sheet 9. When
                // sheet 9 is hidden, O65 is unlocked and its formula removed.
                if (winFpSpread.Sheets[9].Visible)
                {
                    spread0.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    spread0.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!AR19";
                }
                else
                {
                    spread0.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    spread0.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region ---- RefreshSheet10Link ----
        /// <summary>
        /// This method writes only to the main form and tests no visibility or lock state. O46 (row
        /// 45) reads E29 of sheet 10, and O45 (row 44) is O44 minus O46. For example, O44=500 and
        /// E29=120 give O46=120 and O45=380. With actionType 2 both cells become fixed zeros, so
        /// O45 stops following O44 as well.
        /// </summary>
        public static void Refresh_10(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {
                    winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;

                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!E29";
                    // O46 is linked first, so that by the time O45 is set, the cell it subtracts
                    // already holds its new formula.
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region ---- RefreshSheet11Link ----
        /// <summary>
        /// Writes only main-form O54 (zero-based row 53), either as a link to O18 on sheet 11 or,
        /// with actionType 2, as a fixed 0. Neither lock state nor visibility is involved.
        /// </summary>
        public static void Refresh_11(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[11].SheetName + "'!O18";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region ---- UnlockSheet25Cells ----
        /// <summary>
        /// Sheet 25's K45 and K46, zero-based rows 44 and 45, are the two cells that O62 on the
        /// main form adds from that sheet. Only their lock flags change; their values and formulas
        /// stay as they are.
        /// </summary>
        public static void ClearData_25(FpSpread winFpSpread)
        {
            try
            {
                FarPoint.Win.Spread.SheetView spread25 = winFpSpread.Sheets[25];
                spread25.Cells[44, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = false;
                spread25.Cells[45, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Runs each checker once in the order listed and passes the same levelWarning dictionary
        /// to all of them; only checkTKChinh also receives HeaderInfo. Unlike the refresh methods,
        /// this method catches no exception, so a failing check stops the sequence and reaches the
        /// caller. Every path that finishes returns true, whatever the checks find.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Any layout held back by an earlier SuspendLayout on the control is carried out
            // before the checks read the sheets.
            winFpSpread.ResumeLayout();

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
            // The order is fixed: checkPL3_2 runs after checkPL3_9, and the ND20, ND132, ND114 and
            // TT03 checks come last.
            checkPL3_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_1_ND20(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            checkPL3_1_ND132(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            checkPLND114(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPLTT03(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            return true;
        }

    }
}
