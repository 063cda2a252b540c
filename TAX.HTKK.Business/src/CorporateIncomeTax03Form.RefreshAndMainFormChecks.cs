/*
 * Links totals on the appendix sheets into column O of the main sheet (sheet 0) and validates the
 * main sheet's own entries. The static Refresh_ and UpdateFormula_ methods rewrite formulas on an
 * appendix sheet. They then lock a main-sheet cell and point it at appendix cells while those
 * sheets are visible, or unlock it and clear its formula when they are not. isValidDuLieuTK runs
 * checkTKChinh and then the appendix checks in a fixed order. checkTKChinh marks cells pink
 * (error) or yellow (warning) and colours the first tab by the worst level found. The methods
 * share state only through the spreadsheet, and every method but isValidDuLieuTK logs and swallows
 * its exceptions.
 */
using System;
using System.Reflection;
using FarPoint.Win.Spread;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public partial class CorporateIncomeTax03Form
    {

        /// <summary>
        /// Resets the two totals on sheet 7 that the main sheet reads, then rebuilds the main-sheet
        /// cells O61 and O62 from sheets 6, 7 and 8. Cell indexes are zero-based, so row 6 is
        /// spreadsheet row 7, and the -1 turns the one-based column number from
        /// ColumnLettersToIndex into an index (column O becomes 14).
        /// </summary>
        public static void Refresh_7(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                // When actionType is 2, the formulas in U7 and U11 are dropped and the cells hold
                // a plain 0, so anything summing them gets nothing from sheet 7. Any other value
                // restores the links.
                if (actionType == 2)
                {
                    winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;


                    winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;

                }
                else
                {
                    // U7 copies U60 and U11 copies U65. These are exactly the cells the main-sheet
                    // formulas below read as U7 and U11.
                    winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U60";
                    winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U65";
                }
                SheetView mainsheet = winFpSpread.Sheets[0];


                // Main-sheet row 60 is O61. While sheet 6 or 7 is shown, it is locked and computed
                // as U4 of sheet 6 plus U7 of sheet 7. When neither is shown, it is unlocked and
                // its formula removed so a value can be typed. Sheet names are wrapped in single
                // quotes so names with spaces still form a valid reference.
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible)
                {
                    mainsheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    mainsheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    mainsheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    mainsheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }

                // O62 sums U9 of sheet 6, U11 of sheet 7 and X4 of sheet 8. UpdateFormula_8 and
                // Refresh_8 build the same formula and visibility test, so a change here must be
                // made in all three places.
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible)
                {
                    mainsheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    mainsheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                }
                else
                {
                    mainsheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    mainsheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                // Any cells already changed before an exception keep their new state; the error is
                // only logged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Unlike Refresh_8, this never reads actionType. It always restores X4 on sheet 8 to copy
        /// X43, then rebuilds O62 on the main sheet from the current visibility of sheets 6 to 8.
        /// </summary>
        public static void UpdateFormula_8(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[8].Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Formula = "X43";
                SheetView mainsheet = winFpSpread.Sheets[0];
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible)
                {
                    mainsheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    mainsheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                }
                else
                {
                    mainsheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    mainsheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet 8 counterpart of Refresh_7. When actionType is 2, X4 is zeroed and loses its
        /// formula; otherwise it copies X43 again. Either way, O62 on the main sheet is then
        /// relinked or released by visibility.
        /// </summary>
        public static void Refresh_8(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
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
                SheetView mainsheet = winFpSpread.Sheets[0];
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible)
                {
                    mainsheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    mainsheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                }
                else
                {
                    mainsheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    mainsheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// AR28 on sheet 9 is zeroed when actionType is 2; otherwise it becomes the sum of AR25 to
        /// AR27. Main-sheet O65 (row 64) is locked to AR19 of sheet 9 only while sheet 9 is
        /// visible. Otherwise it is unlocked with no formula.
        /// </summary>
        public static void Refresh_9(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                SheetView mainsheet = winFpSpread.Sheets[0];

                if (actionType == 2)
                {
                    winFpSpread.Sheets[9].Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].ResetFormula();
                    winFpSpread.Sheets[9].Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[9].Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].Formula = "SUM(AR25:AR27)";
                }
                if (winFpSpread.Sheets[9].Visible)
                {
                    mainsheet.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    mainsheet.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!AR19";
                }
                else
                {
                    mainsheet.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    mainsheet.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Works only on the main sheet. O46 (row 45) takes E29 of sheet 10, and O45 (row 44)
        /// becomes O44 minus O46. For example, O44 = 500 and E29 = 120 give O46 = 120 and O45 =
        /// 380. When actionType is 2, both cells become plain zeros instead.
        /// </summary>
        public static void Refresh_10(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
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
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Main-sheet O54 (row 53) copies O18 of sheet 11, or is zeroed without a formula when
        /// actionType is 2.
        /// </summary>
        public static void Refresh_11(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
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
        /// <summary>
        /// Runs the main-sheet check first and then each appendix check, all against the same
        /// spread, declaration data and warning-level dictionary. Results are shown by colouring
        /// cells and tabs, not through the return value.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Resumes the spread control's layout before the checks start recolouring cells and
            // opening dialogs.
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
            checkPL3_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_1_ND20(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // The result is true whatever the checks found.
            return true;
        }
        /// <summary>
        /// Validates the main sheet and keeps a running level in flagErr: 0 means no problem, 1
        /// means a warning (yellow) and 2 means an error (pink). Each rule either marks its cell
        /// with a message or clears the mark through RemoveValidate. At the end, the first tab is
        /// coloured by the level reached.
        /// </summary>
        private void checkTKChinh(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int flagErr = 0;
                // TryGetValue leaves flagErr at 0 when key 0 is missing, so the level then starts
                // clean.
                levelWarning.TryGetValue(0, out flagErr);

                FarPoint.Win.Spread.SheetView mainsheet = winFpSpread.Sheets[0];

                // The two checkbox rules and the O31 rule run only when the declaration type is
                // "C". The numeric and date rules below run for every type.
                if (PeriodInfo.LoaiToKhai == "C")
                {
                    // Value is cast straight to bool. If this cell holds null the cast throws, and
                    // the catch block skips every remaining check and the tab colouring.
                    if ((bool)mainsheet.Cells[9, 3].Value)
                    {
                        if (ToKhaiInfo.SheetInfos[13] == null)
                        {
                            // The cell is marked before the modal dialog opens, so the highlight
                            // is already in place while the message is read.
                            frmMessage frm1 = new frmMessage("0337", "3", "", "Thông báo");
                            HTKKFile.SetNodeBackGroundPink(mainsheet, 9, 3, HTKKFile.GetMessage("0337"), 0);
                            flagErr = 2;
                            frm1.ShowDialog();
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(mainsheet, 9, 3, false);
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(mainsheet, 9, 3, false);
                    }

                    if ((bool)mainsheet.Cells[11, 3].Value)
                    {
                        // An unparsable year converts to 0, which is below 2017, so the
                        // appendix-12 requirement still applies in that case.
                        if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2017)
                        {
                            if (ToKhaiInfo.SheetInfos[12] == null)
                            {
                                frmMessage frm2 = new frmMessage("0338", "3", "", "Thông báo");
                                HTKKFile.SetNodeBackGroundPink(mainsheet, 11, 3, HTKKFile.GetMessage("0338"), 0);
                                flagErr = 2;
                                frm2.ShowDialog();
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(mainsheet, 11, 3, false);
                            }
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(mainsheet, 11, 3, false);
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(mainsheet, 11, 3, false);
                    }


                    // O31 is the cell that ClearData_1 to ClearData_3 set to the sum of sheets 1
                    // to 3. A non-zero value needs at least one of those appendices to exist in
                    // SheetInfos.
                    var o30 = ConvertHelpers.ConvertToDouble(mainsheet.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Value);
                    if (o30 != 0)
                    {
                        if (ToKhaiInfo.SheetInfos[1] == null && ToKhaiInfo.SheetInfos[2] == null
                      && ToKhaiInfo.SheetInfos[3] == null)
                        {
                            frmMessage frm3 = new frmMessage("0347", "3", "", "Thông báo");
                            HTKKFile.SetNodeBackGroundPink(mainsheet, 30, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage("0347"), 0);
                            flagErr = 2;
                            frm3.ShowDialog();
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(mainsheet, 30, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                    }
                }
                double o50 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(mainsheet, "O_50"));
                double o51 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(mainsheet, "O_51"));
                double o52 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(mainsheet, "O_52"));
                double o48 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(mainsheet, "O_48"));
                double o49 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(mainsheet, "O_49"));
                // The rule fires only when O48 minus O49 is zero or negative and O50 exceeds that
                // difference. For example, O48 = 100, O49 = 150 and O50 = 0 give -50, and 0 > -50,
                // so positive O51 or O52 values are flagged.
                if (o50 > o48 - o49 && o48 - o49 <= 0)
                {
                    if (o51 > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(mainsheet, 50, 14, HTKKFile.GetMessage(mainsheet, GeneralFunctions.ArrayCellId("E_120")), 0);
                        flagErr = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(mainsheet, 50, 14, false);
                    }
                    if (o52 > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(mainsheet, 51, 14, HTKKFile.GetMessage(mainsheet, GeneralFunctions.ArrayCellId("E_121")), 0);
                        flagErr = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(mainsheet, 51, 14, false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(mainsheet, 50, 14, false);
                    HTKKFile.RemoveValidate(mainsheet, 51, 14, false);
                }


                double o53 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(mainsheet, "O_53"));
                if (o53 > 0)
                {
                    double o54 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(mainsheet, "O_54"));
                    // Flags O54 when it is more than ten percent of O53, compared without
                    // division. With O53 = 1000, O54 = 150 gives 15000 > 10000 and is flagged,
                    // while O54 = 100 gives 10000, which passes.
                    if (o54 * 100 > o53 * 10)
                    {
                        HTKKFile.SetNodeBackGroundPink(mainsheet, 53, 14, HTKKFile.GetMessage(mainsheet, GeneralFunctions.ArrayCellId("E_37")), 0);
                        flagErr = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(mainsheet, 53, 14, false);
                }
                else
                    HTKKFile.RemoveValidate(mainsheet, 53, 14, false);

                double o59 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(mainsheet, "O_59"));
                // ArrayCellId returns the column at [0] and the row at [1], which is why the
                // indexes are swapped when passed as row and column.
                int[] index59 = GeneralFunctions.ArrayCellId("O_59");
                // The allowed range includes both ends, so 0 and 100 pass and 100.5 fails.
                if (o59 < 0 || o59 > 100)
                {
                    HTKKFile.SetNodeBackGroundPink(mainsheet, index59[1], index59[0], HTKKFile.GetMessage(mainsheet, GeneralFunctions.ArrayCellId("E_49")), 0);
                    flagErr = 2;
                }
                else
                    HTKKFile.RemoveValidate(mainsheet, index59[1], index59[0], false);

                double o62 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(mainsheet, "O_62"));
                double o63 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(mainsheet, "O_63"));
                double o64 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(mainsheet, "O_64"));
                // For example, O62 = 50, O63 = 30 and O64 = 40 give 50 < 70, which is an error
                // only while sheet 6 or 7 is visible. When both are hidden, the mark is cleared.
                if (o62 < o63 + o64 && (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible))
                {
                    HTKKFile.SetNodeBackGroundPink(mainsheet, 61, 14, HTKKFile.GetMessage(mainsheet, GeneralFunctions.ArrayCellId("E_51")), 0);
                    flagErr = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(mainsheet, 61, 14, false);
                }

                int row1 = 82;
                int coladd1 = HTKKFile.ColumnLettersToIndex("F") - 1;
                int datacol = HTKKFile.ColumnLettersToIndex("I") - 1;
                bool so3ND244byck = false;
                if (mainsheet.Cells[row1, coladd1] != null)
                {
                    so3ND244byck = (bool)mainsheet.Cells[row1, coladd1].Value;
                }

                int[] arradd1 = new int[] { 84, 86, 88, 90 };
                for (int i = 0; i < arradd1.Length; i++)
                {
                    mainsheet.Cells[arradd1[i], datacol].Locked = !so3ND244byck;
                    // Row 90 follows the lock state but is never required to hold a value.
                    if (arradd1[i]!=90)
                    {
                        // A cell counts as missing when its text is empty or when it is a number
                        // cell holding 0. A text cell holding "0" therefore passes.
                        if ((string.IsNullOrEmpty(ConvertHelpers.ConvertToString(mainsheet.Cells[arradd1[i], datacol].Value)) || (mainsheet.Cells[arradd1[i], datacol].CellType.ToString() == "NumberCellType" && ConvertHelpers.ConvertToDouble(mainsheet.Cells[arradd1[i], datacol].Value) == 0)) && so3ND244byck)
                        {
                            HTKKFile.SetNodeBackGroundPink(mainsheet, arradd1[i], datacol, HTKKFile.GetMessage(mainsheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            flagErr = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(mainsheet, arradd1[i], datacol, false);
                        }
                    }
                }



                int[] arr87 = GeneralFunctions.ArrayCellId("I_87");
                // The displayed text is parsed as a date. An empty cell skips the check, and any
                // earlier mark on it is left as it was.
                var cau87 = mainsheet.Cells[arr87[1], arr87[0]].Text;
                bool duDk = false;
                if (!string.IsNullOrEmpty(cau87))
                {
                    var chuoicau87 = HTKKFormater.ConvertToDateTime(cau87, out duDk);
                    var denhanNopTK1 = GeneralFunctions.GetHanNopToKhai(PeriodInfo, null);
                    // The else-if pairs with "if (duDk)". A parsed date on or before the filing
                    // deadline gives a warning. Text that cannot be parsed gets a yellow mark with
                    // message 0403 but raises the level to 2, so the tab turns pink.
                    if (duDk)
                        if (DateTime.Compare(chuoicau87, denhanNopTK1) <= 0)
                        {
                            HTKKFile.SetNodeBackGroundYellow(mainsheet, arr87[1], arr87[0], HTKKFile.GetMessage(mainsheet, GeneralFunctions.ArrayCellId("E_52")));
                            // A warning raises the level to 1 only when nothing worse has been
                            // found.
                            if (flagErr == 0)
                                flagErr = 1;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(mainsheet, arr87[1], arr87[0], false);
                        }
                    else if (!duDk)
                    {
                        HTKKFile.SetNodeBackGroundYellow(mainsheet, arr87[1], arr87[0], HTKKFile.GetMessage( "0403"));
                        flagErr = 2;
                    }
                }

                int[] arrN95 = GeneralFunctions.ArrayCellId("N_95");
                var NT251 = mainsheet.Cells[arrN95[1], arrN95[0]].Text;
                // Each date is compared only if its text parsed. The defaults matter only for the
                // success flags, which stay false when the cell is empty.
                DateTime ngayNT25 = DateTime.MinValue;
                bool id1 = false;
                bool chuoiTime = false;
                if (!string.IsNullOrEmpty(NT251))
                {
                    ngayNT25 = HTKKFormater.ConvertToDateTime(NT251, out id1);
                }
                int[] arrJ95 = GeneralFunctions.ArrayCellId("J_95");
                var NT252 = mainsheet.Cells[arrJ95[1], arrJ95[0]].Text;
                DateTime ngayNT26 = new DateTime(1900, 1, 1);
                if (!string.IsNullOrEmpty(NT252))
                {
                    ngayNT26 = HTKKFormater.ConvertToDateTime(NT252, out chuoiTime);
                }

                // Both N95 and J95 must hold parsable dates. Otherwise neither rule runs and no
                // mark is cleared.
                if (chuoiTime && id1)
                {
                    // A J95 date later than the N95 date is an error.
                    if (DateTime.Compare(ngayNT26, ngayNT25) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(mainsheet, arrN95[1], arrN95[0], HTKKFile.GetMessage(mainsheet, GeneralFunctions.ArrayCellId("E_92")), 0);
                        flagErr = 2;
                    }
                    else
                    {

                        // A cutoff date is built from the fiscal-year start and the period year.
                        // An N95 date after that cutoff is a warning. If the cutoff text cannot be
                        // parsed, N95 is neither marked nor cleared.
                        string ngayNC = getDenNgayNC(HeaderInfo.NgayBatDauNamTaiChinh, ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0));
                        bool chuoiCheck = false;
                        var NT25 = HTKKFormater.ConvertToDateTime(ngayNC, out chuoiCheck);
                        if (chuoiCheck)
                        {
                            if (DateTime.Compare(NT25, ngayNT25) < 0)
                            {
                                HTKKFile.SetNodeBackGroundYellow(mainsheet, arrN95[1], arrN95[0], HTKKFile.GetMessage(mainsheet, GeneralFunctions.ArrayCellId("E_91")));
                                if (flagErr == 0) flagErr = 1;
                            }
                            else
                                HTKKFile.RemoveValidate(mainsheet, arrN95[1], arrN95[0], false);
                        }
                    }
                }

                // The tab shows the worst level reached, and white means no problem was recorded.
                if (flagErr == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (flagErr == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Only the exception is logged; the tab colour is left as it was before this call.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Restores main-sheet O31 (row 30) to E41 of sheet 1 plus E38 of sheet 2 plus E50 of sheet
        /// 3. This is the total that checkTKChinh requires to be backed by at least one of those
        /// appendices.
        /// </summary>
        public void ClearData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes exactly the same O31 formula as ClearData_1.
        /// </summary>
        public void ClearData_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes exactly the same O31 formula as ClearData_1 and ClearData_2.
        /// </summary>
        public void ClearData_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }




    }
}
