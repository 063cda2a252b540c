/*
 * Drives per-sheet behaviour of a FarPoint spreadsheet form with sheets 0 to 4: starting values
 * set after binding, lock changes and data loads when set checkbox cells are clicked, sign flips
 * on listed cells after edits, and validation that colours cells and tabs. A checkbox click calls
 * getSoKyTruoc, which finds an earlier data file through getPathDataFileOld and copies its values
 * into an editable column and a reference column of the same rows. Validation then runs
 * checkSoNamTruoc, which derives the same path and columns and flags editable cells that no longer
 * match their reference copy. Failures are logged through HTKKFile.Log; most public methods
 * rethrow, while the private helpers only log.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Each method works only on the FpSpread and info objects passed to it; the CellChange methods
    /// are static and need no instance.
    /// </summary>
    public class FinancialStatementBinder
    {
        #region Khai bớt 
        private HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();
        #endregion

        #region Hàm

        /// <summary>
        /// The result starts as true and becomes false only if the guarded block throws; the
        /// exception is logged and never reaches the caller.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            bool IsValid = true;
            try
            {

            }
            catch (Exception exception)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                IsValid = false;
            }
            return IsValid;
        }

        /// <summary>
        /// Reads the first column of zero-based rows 1 and 2 on sheet 0 as booleans. When both are
        /// true, a confirmation dialog is shown and its Yes flag becomes the result; in every other
        /// case the method returns true. A null or non-bool value makes the unboxing cast throw,
        /// which is logged and gives false.
        /// </summary>
        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread)
        {
            bool IsValid = true;
            try
            {
                // Equality plus the check on the row 1 cell holds only when both cells are true;
                // true/false, false/true and false/false all fall through.
                if ((bool)winFpSpread.Sheets[0].Cells[2, 0].Value == (bool)winFpSpread.Sheets[0].Cells[1, 0].Value && (bool)winFpSpread.Sheets[0].Cells[1, 0].Value)
                {
                    // ShowDialog blocks until the dialog closes, so frm.Yes is read only after the
                    // user has answered.
                    frmMessage frm = new frmMessage("0314", "2", "", "Thông báo");
                    frm.ShowDialog();
                    // Returning here bypasses IsValid, so the dialog answer alone decides the
                    // result.
                    return frm.Yes;
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                IsValid = false;
            }
            return IsValid;
        }

        /// <summary>
        /// Puts sheet 0 into its starting state after binding. The zero-based row 11 cell in column
        /// R is unlocked only while the D_12 checkbox reads true. The D_20 checkbox is then set to
        /// false and formulas are recalculated.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];

                string CoVeViecKKBS = "D_12";
                int[] ArrayCoVeViecKKBS = GeneralFunctions.ArrayCellId(CoVeViecKKBS);
                // ArrayCellId's pair is used directly as zero-based Cells indices elsewhere in
                // this class, while GetValueCustom, like its calls with one-based RowIndex further
                // down, is given row and column each plus one.
                string Check_CoVeViecKKBS = GeneralFunctions.GetValueCustom(sheetView, ArrayCoVeViecKKBS[1] + 1, ArrayCoVeViecKKBS[0] + 1, "2");


                // Row index 11 is the same cell Validate_0 reaches as rowIdx 12 minus one;
                // ColumnLettersToIndex results are one-based, hence the minus one.
                // Convert.ToBoolean throws on text other than true or false, which lands in the
                // catch and is rethrown.
                sheetView.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(Check_CoVeViecKKBS);



                // D_20 is the checkbox ButtonClick_0 watches to lock column P; only that click
                // handler changes those locks, so setting it here does not relock the cells.
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("D_20")[1], GeneralFunctions.ArrayCellId("D_20")[0]].Value = false;
                // Recalculation runs after the checkbox write, so formulas that depend on D_20 see
                // the new value.
                winFpSpread.Sheets[0].RecalculateAll();

            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sets the D_12 checkbox on sheet 1 to false; ButtonClick_1 uses that cell to lock or
        /// unlock zero-based rows 21 to 36 of column I.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                winFpSpread.Sheets[1].Cells[GeneralFunctions.ArrayCellId("D_12")[1], GeneralFunctions.ArrayCellId("D_12")[0]].Value = false;

            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sets D_35 on sheet 2 to false; ButtonClick_2 uses that cell for its column P locks.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                winFpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;

            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sets D_35 on sheet 3 to false, the cell ButtonClick_3 watches for its longer column P
        /// range.
        /// </summary>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                winFpSpread.Sheets[3].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Handles a click at zero-based (idxRow, idxCol) on sheet 0 by matching it against three
        /// checkbox cells. D_12 controls the row 11 column R cell, D_20 controls a block of column
        /// P rows, and D_14 triggers loading or zeroing of earlier figures through getSoKyTruoc.
        /// All three values are read before the position checks, so every click reads every
        /// checkbox even though at most one branch runs.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];

                string SoLieuNamTruoc = "D_14";
                int[] ArraySoLieuNamTruoc = GeneralFunctions.ArrayCellId(SoLieuNamTruoc);
                string Check_SoLieuNamTruoc = GeneralFunctions.GetValueCustom(sheetView, ArraySoLieuNamTruoc[1] + 1, ArraySoLieuNamTruoc[0] + 1, "2");

                string CoVeViecKKBS = "D_12";
                int[] ArrayCoVeViecKKBS = GeneralFunctions.ArrayCellId(CoVeViecKKBS);
                string Check_CoVeViecKKBS = GeneralFunctions.GetValueCustom(sheetView, ArrayCoVeViecKKBS[1] + 1, ArrayCoVeViecKKBS[0] + 1, "2");

                string CheckSoNTString = "D_20";
                int[] ArrayCheckSoNT = GeneralFunctions.ArrayCellId(CheckSoNTString);
                // Unlike the D_12 branch, this one never clears text, so column P cells keep their
                // values when they become locked.
                string Check_SubNT = GeneralFunctions.GetValueCustom(sheetView, ArrayCheckSoNT[1] + 1, ArrayCheckSoNT[0] + 1, "2");


                // Index 0 of the ArrayCellId pair is compared with the column and index 1 with the
                // row, so only a click on that exact cell takes this branch.
                if (idxCol == ArrayCoVeViecKKBS[0] && idxRow == ArrayCoVeViecKKBS[1])
                {
                    sheetView.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(Check_CoVeViecKKBS);
                    
                    // Unchecking also blanks the cell text, so the locked cell holds no value;
                    // checking again unlocks it empty, and Validate_0 then requires text in it.
                    if (!Convert.ToBoolean(Check_CoVeViecKKBS))
                        sheetView.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "";
                }
                if (idxCol == ArrayCheckSoNT[0] && idxRow == ArrayCheckSoNT[1])
                {
                    // Zero-based rows 39 to 104 in column P follow the D_20 checkbox: 66 rows,
                    // with row 77 skipped, so 65 cells change lock state and row 77 keeps whatever
                    // lock it had.
                    for (int i = 39; i < 105; i++)
                    {
                        if (i == 77) continue;
                        else sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(Check_SubNT);
                    }
                }
                if (idxCol == ArraySoLieuNamTruoc[0] && idxRow == ArraySoLieuNamTruoc[1])
                {
                    // isReadDataFile is false, so getSoKyTruoc writes both the editable and the
                    // reference column; isCheckLayDl is the checkbox value, so unchecking zeroes
                    // the editable column instead of reading the file.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(Check_SoLieuNamTruoc), true);
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sheet 1 follows the same pattern with two checkboxes: D_12 locks column I, and D_10
        /// drives getSoKyTruoc with sheet index 1, which works with columns J, K and M.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[1];

                string SoLieuNamTruoc = "D_10";
                int[] ArraySoLieuNamTruoc = GeneralFunctions.ArrayCellId(SoLieuNamTruoc);
                string Check_SoLieuNamTruoc = GeneralFunctions.GetValueCustom(sheetView, ArraySoLieuNamTruoc[1] + 1, ArraySoLieuNamTruoc[0] + 1, "2");

                string CheckSoNTString = "D_12";
                int[] ArrayCheckSoNT = GeneralFunctions.ArrayCellId(CheckSoNTString);
                string Check_Sub_NT = GeneralFunctions.GetValueCustom(sheetView, ArrayCheckSoNT[1] + 1, ArrayCheckSoNT[0] + 1, "2");

                if (idxCol == ArrayCheckSoNT[0] && idxRow == ArrayCheckSoNT[1])
                {
                    // Zero-based rows 21 to 36, 16 cells, with no skipped row.
                    for (int i = 21; i < 37; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(Check_Sub_NT);
                    }
                }
                if (idxCol == ArraySoLieuNamTruoc[0] && idxRow == ArraySoLieuNamTruoc[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(Check_SoLieuNamTruoc), true);
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sheet 2 counterpart: D_35 locks column P, and D_34 loads or zeroes earlier figures
        /// through getSoKyTruoc.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[2];
                string SoLieuNamTruoc = "D_34";
                int[] ArraySoLieuNamTruoc = GeneralFunctions.ArrayCellId(SoLieuNamTruoc);
                string Check_SoLieuNamTruoc = GeneralFunctions.GetValueCustom(sheetView, ArraySoLieuNamTruoc[1] + 1, ArraySoLieuNamTruoc[0] + 1, "2");

                string CheckSoNTString = "D_35";
                int[] ArrayCheckSoNT = GeneralFunctions.ArrayCellId(CheckSoNTString);
                string Check_Sub_NT = GeneralFunctions.GetValueCustom(sheetView, ArrayCheckSoNT[1] + 1, ArrayCheckSoNT[0] + 1, "2");


                if (idxCol == ArrayCheckSoNT[0] && idxRow == ArrayCheckSoNT[1])
                {
                    // Rows 39 to 64 give 26 cells; skipping 47 and 54 leaves 24 whose lock follows
                    // D_35.
                    for (int i = 39; i < 65; i++)
                    {
                        if (i == 47 || i == 54) continue;
                        else sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(Check_Sub_NT);
                    }
                }
                if (idxCol == ArraySoLieuNamTruoc[0] && idxRow == ArraySoLieuNamTruoc[1])
                {
                    // Index 2 selects the R, W and AC column set that sheet 2 shares with sheets 0
                    // and 3.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(Check_SoLieuNamTruoc), true);
                }

            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sheet 3 uses the same cell names as sheet 2, D_34 and D_35, but a longer column P range.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[3];

                string SoLieuNamTruoc = "D_34";
                int[] ArraySoLieuNamTruoc = GeneralFunctions.ArrayCellId(SoLieuNamTruoc);
                string Check_SoLieuNamTruoc = GeneralFunctions.GetValueCustom(sheetView, ArraySoLieuNamTruoc[1] + 1, ArraySoLieuNamTruoc[0] + 1, "2");

                string CheckSoNTString = "D_35";
                int[] ArrayCheckSoNT = GeneralFunctions.ArrayCellId(CheckSoNTString);
                string Check_Sub_NT = GeneralFunctions.GetValueCustom(sheetView, ArrayCheckSoNT[1] + 1, ArrayCheckSoNT[0] + 1, "2");


                if (idxCol == ArrayCheckSoNT[0] && idxRow == ArrayCheckSoNT[1])
                {
                    // Rows 39 to 75 give 37 cells; skipping 58 and 65 leaves 35.
                    for (int i = 39; i < 76; i++)
                    {
                        if (i == 58  || i == 65) continue;
                        else sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(Check_Sub_NT);
                    }
                }
                if (idxCol == ArraySoLieuNamTruoc[0] && idxRow == ArraySoLieuNamTruoc[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, false, Convert.ToBoolean(Check_SoLieuNamTruoc), true);
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sheet 4 has only the C_34 checkbox and no lock toggle; getSoKyTruoc takes its sheet 4
        /// branch, working with columns P, T, AF, AK, AS and AT instead of the R, W and AC set.
        /// </summary>
        public void ButtonClick_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[4];

                string SoLieuNamTruoc = "C_34";
                int[] ArraySoLieuNamTruoc = GeneralFunctions.ArrayCellId(SoLieuNamTruoc);
                string Check_SoLieuNamTruoc = GeneralFunctions.GetValueCustom(sheetView, ArraySoLieuNamTruoc[1] + 1, ArraySoLieuNamTruoc[0] + 1, "2");

                if (idxCol == ArraySoLieuNamTruoc[0] && idxRow == ArraySoLieuNamTruoc[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 4, false, Convert.ToBoolean(Check_SoLieuNamTruoc), true);
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Runs after a cell edit with one-based iRow and iCol, as the minus one on every Cells
        /// index shows. When sheet 0 is active and the edited cell is a listed R or W cell holding
        /// a positive number, the value is replaced by its negation. Example: 250 typed into R44
        /// becomes -250, while -250 or 0 stay as they are.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Each entry is "column_row" using the sheet's one-based row, each ended by ';';
                // the match below is on a whole entry.
                string CheckCellString = "R_44;W_44;R_51;W_51;R_54;W_54;R_64;W_64;R_67;W_67;R_70;W_70;R_101;W_101;";

                // The check uses ActiveSheetIndex and then reads ActiveSheet, so an edit reported
                // while another sheet is active changes nothing.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    string CelltoName = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + (iRow).ToString();
                    // Wrapping both sides in semicolons stops partial matches: R_4 gives ';R_4;',
                    // which is absent from the list even though 'R_44' is in it. Requiring a value
                    // above zero means a second edit of an already negative amount does not flip
                    // it back.
                    if ((";" + CheckCellString).IndexOf(";" + CelltoName + ";") >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                    {
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception exception)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sheet 2 counterpart of CellChange_0: listed R and W cells in one-based rows between 41
        /// and 60 have positive values negated while sheet 2 is active.
        /// </summary>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Each row appears once for R and once for W; the trailing ';' lets the last entry
                // match too.
                string CheckCellString = "R_41;W_41;R_42;W_42;R_43;W_43;R_44;W_44;R_46;W_46;R_49;W_49;R_51;W_51;R_57;W_57;R_59;W_59;R_60;W_60;";

                if (winFpSpread.ActiveSheetIndex == 2)
                {
                    string CelltoName = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + (iRow).ToString();
                    if ((";" + CheckCellString).IndexOf(";" + CelltoName + ";") >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                    {
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sheet 3 counterpart; its listed rows run from 54 to 71 and the change applies only while
        /// ActiveSheetIndex is 3.
        /// </summary>
        public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                string CheckCellString = "R_54;W_54;R_55;W_55;R_57;W_57;R_60;W_60;R_62;W_62;R_68;W_68;R_70;W_70;R_71;W_71;";

                if (winFpSpread.ActiveSheetIndex == 3)
                {
                    string CelltoName = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + (iRow).ToString();
                    if ((";" + CheckCellString).IndexOf(";" + CelltoName + ";") >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                    {
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
                    }
                }

            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Runs the validator of each sheet whose SheetInfos entry among indices 0 to 4 is not
        /// null, then applies levelWarning, a map from tab index to level, to the tab colours. The
        /// levels are applied after the validators, so a level can overrule a colour a validator
        /// has just set; level 0 turns any tab white, pink included.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region Các hàm valildate riêng từng sheet
                // SheetInfos is indexed at 0 through 4 with no length check, so it needs at least
                // five slots; a null slot only skips that sheet's validator.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null)
                    Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[3] != null)
                    Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[4] != null)
                    Validate_4(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                #endregion
                #region Thay đôi màu của các tab sheet để cảnh bảo cho người sử dụng biết
                int index;
                int level;
                // Worked cases: a yellow tab with level 2 becomes pink; a pink tab with level 1
                // stays pink because level 1 only recolours a white tab; a pink tab with level 0
                // becomes white; a level other than 0, 1 or 2 leaves the tab unchanged.
                foreach (KeyValuePair<int, int> kvp in levelWarning)
                {
                    index = kvp.Key; level = kvp.Value;

                    // These two checks skip tabs already showing the colour their level would set;
                    // the chain below leaves those tabs unchanged as well, so the result is the
                    // same either way.
                    if (level == 2 && winFpSpread.TabStrip[index].BackColor == Color.Pink)
                        continue;
                    if (level == 1 && winFpSpread.TabStrip[index].BackColor == Color.Yellow)
                        continue;
                    if (level == 2 && winFpSpread.TabStrip[index].BackColor != Color.Pink)
                        winFpSpread.TabStrip[index].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[index].BackColor == Color.White)
                        winFpSpread.TabStrip[index].BackColor = Color.Yellow;
                    else if (level == 0)
                        winFpSpread.TabStrip[index].BackColor = Color.White;
                }
                #endregion
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Validates sheet 0 in three steps: checkSoNamTruoc compares edited amounts with earlier
        /// figures under the D_14 checkbox, then the D12 and R12 pair is checked, then the
        /// visibility of sheets 1 and 4. The last two steps can only raise level 2, which turns the
        /// tab pink at the end.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 0;
                #region THE MINH KHAI BO SO LIEU NAM TRUOC
                SheetView sheetView = winFpSpread.Sheets[0];

                string SoLieuNamTruoc = "D_14";
                int[] ArraySoLieuNamTruoc = GeneralFunctions.ArrayCellId(SoLieuNamTruoc);
                string Check_SoLieuNamTruoc = GeneralFunctions.GetValueCustom(sheetView, ArraySoLieuNamTruoc[1] + 1, ArraySoLieuNamTruoc[0] + 1, "2");

                // checkSoNamTruoc sets the tab colour on its own, so it runs before the tab logic
                // at the end of this method, which may then overrule it.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, Convert.ToBoolean(Check_SoLieuNamTruoc));
                #endregion
                int checkValiDate = 0;

                int rowIdx = 12;

                int ArrayCheckCoVeViecKKBS = HTKKFile.ColumnLettersToIndex("R");
                int checkClickCoVeViecKKBS = HTKKFile.ColumnLettersToIndex("D");
                // R12 is the cell ButtonClick_0 locks and clears through the D_12 checkbox. While
                // D12 is true, an empty R12 is marked pink with the message taken from the cell
                // named E_475 and the sheet gets level 2; a filled R12 or an unchecked D12 removes
                // the mark.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[rowIdx - 1, checkClickCoVeViecKKBS - 1].Value))
                {
                    if (string.IsNullOrEmpty(sheetView.Cells[rowIdx - 1, ArrayCheckCoVeViecKKBS - 1].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIdx - 1, ArrayCheckCoVeViecKKBS - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_475")), 0);
                        checkValiDate = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheetView, rowIdx - 1, ArrayCheckCoVeViecKKBS - 1);
                }
                else
                    HTKKFile.RemoveValidate(sheetView, rowIdx - 1, ArrayCheckCoVeViecKKBS - 1);

                // If sheet 1 or sheet 4 is hidden, layout is resumed, every running process named
                // ProgressIndicatorTest is ended, and a modal message is shown before the sheet
                // gets level 2. Process.Kill errors land in the catch and are rethrown.
                if (!winFpSpread.Sheets[1].Visible || !winFpSpread.Sheets[4].Visible)
                {
                    winFpSpread.ResumeLayout();
                    Process[] testRunning = Process.GetProcessesByName("ProgressIndicatorTest");
                    foreach (Process p in testRunning)
                    {
                        p.Kill();
                    }
                    frmMessage frm = new frmMessage("0485", "3", "3", "Thông báo");
                    frm.ShowDialog();
                    checkValiDate = 2;
                }

                // The same tab-colour precedence as in isValidDuLieuTK. checkValiDate here never
                // becomes 1, so the result is pink, or white unless checkSoNamTruoc set yellow.
                if (checkValiDate == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    return;
                if (checkValiDate == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    return;
                if (checkValiDate == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (checkValiDate == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (checkValiDate == 0 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Yellow)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sheet 1 only runs the comparison with earlier figures, keyed on the D_10 checkbox; its
        /// tab colour comes from checkSoNamTruoc alone.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region THE MINH KHAI BO SO LIEU NAM TRUOC
                SheetView sheetView = winFpSpread.Sheets[1];

                string SoLieuNamTruoc = "D_10";
                int[] ArraySoLieuNamTruoc = GeneralFunctions.ArrayCellId(SoLieuNamTruoc);
                string Check_SoLieuNamTruoc = GeneralFunctions.GetValueCustom(sheetView, ArraySoLieuNamTruoc[1] + 1, ArraySoLieuNamTruoc[0] + 1, "2");

                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(Check_SoLieuNamTruoc));
                #endregion
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sheet 2 runs only the comparison with earlier figures, keyed on D_34.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region THE MINH KHAI BO SO LIEU NAM TRUOC
                SheetView sheetView = winFpSpread.Sheets[2];

                string SoLieuNamTruoc = "D_34";
                int[] ArraySoLieuNamTruoc = GeneralFunctions.ArrayCellId(SoLieuNamTruoc);
                string Check_SoLieuNamTruoc = GeneralFunctions.GetValueCustom(sheetView, ArraySoLieuNamTruoc[1] + 1, ArraySoLieuNamTruoc[0] + 1, "2");

                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(Check_SoLieuNamTruoc));
                #endregion
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sheet 3 reads the same D_34 cell name as sheet 2, but on its own sheet.
        /// </summary>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region THE MINH KHAI BO SO LIEU NAM TRUOC
                SheetView sheetView = winFpSpread.Sheets[3];

                string SoLieuNamTruoc = "D_34";
                int[] ArraySoLieuNamTruoc = GeneralFunctions.ArrayCellId(SoLieuNamTruoc);
                string Check_SoLieuNamTruoc = GeneralFunctions.GetValueCustom(sheetView, ArraySoLieuNamTruoc[1] + 1, ArraySoLieuNamTruoc[0] + 1, "2");

                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, Convert.ToBoolean(Check_SoLieuNamTruoc));
                #endregion
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Sheet 4 is keyed on C_34, and checkSoNamTruoc takes its two-pair branch for P against AS
        /// and T against AT.
        /// </summary>
        public void Validate_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region THE MINH KHAI BO SO LIEU NAM TRUOC
                SheetView sheetView = winFpSpread.Sheets[4];

                string SoLieuNamTruoc = "C_34";
                int[] ArraySoLieuNamTruoc = GeneralFunctions.ArrayCellId(SoLieuNamTruoc);
                string Check_SoLieuNamTruoc = GeneralFunctions.GetValueCustom(sheetView, ArraySoLieuNamTruoc[1] + 1, ArraySoLieuNamTruoc[0] + 1, "2");

                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 4, Convert.ToBoolean(Check_SoLieuNamTruoc));
                #endregion
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

        /// <summary>
        /// Fills a sheet with figures from an earlier data file or, when that file is missing or
        /// isCheckLayDl is false, zeroes the editable column. It picks the source, editable and
        /// reference columns for the sheet index, then walks the old file's static cells to load or
        /// the current template's static cells to zero, writing by each cell's one-based RowIndex.
        /// Exceptions are only logged, so the click handler that called it carries on.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                // Only the first path in the list is used; when the period dates are blank, that
                // path is the base data file without a year suffix.
                List<string> ListPathFile = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);

                string PathFileOld = ListPathFile[0];
                SheetView sheet = winFpSpread.Sheets[sheetIndex];

                // Columns stay 0 unless their sheet branch sets them; each branch below reads only
                // the columns its own sheet index set.
                int column1 = 0; int column1_1 = 0;

                int column1_1_1 = 0;
                int column4_1 = 0, column4_2 = 0, column4_3 = 0, column4 = 0;
                int column4_31 = 0, column4_41 = 0;

                #region Get column
                // Sheets 0, 2 and 3 share R as the source column in the old file, W as the
                // editable column and AC as the reference column; sheet 1 uses J, K and M in those
                // roles; index 4, from ButtonClick_4, falls to the last branch with two column
                // pairs.
                if (sheetIndex == 0)
                {
                    column1 = HTKKFile.ColumnLettersToIndex("R");//R
                    column1_1 = HTKKFile.ColumnLettersToIndex("W");//W

                    column1_1_1 = HTKKFile.ColumnLettersToIndex("AC");//AC
                }
                else if (sheetIndex == 2 || sheetIndex == 3)
                {
                    column1 = HTKKFile.ColumnLettersToIndex("R");//R
                    column1_1 = HTKKFile.ColumnLettersToIndex("W");//W

                    column1_1_1 = HTKKFile.ColumnLettersToIndex("AC");//AC
                }
                else if (sheetIndex == 1)
                {
                    column1 = HTKKFile.ColumnLettersToIndex("J");//J
                    column1_1 = HTKKFile.ColumnLettersToIndex("K");//K

                    column1_1_1 = HTKKFile.ColumnLettersToIndex("M");//M
                }
                else
                {
                    // For sheet 4, old AF values go to AS and P, and old AK values go to AT and T;
                    // AS and AT are the references that checkSoNamTruoc compares P and T against.
                    column4 = HTKKFile.ColumnLettersToIndex("P");//P
                    column4_1 = HTKKFile.ColumnLettersToIndex("T");//T

                    column4_2 = HTKKFile.ColumnLettersToIndex("AF");//AF
                    column4_3 = HTKKFile.ColumnLettersToIndex("AK");//AK

                    column4_31 = HTKKFile.ColumnLettersToIndex("AS");
                    column4_41 = HTKKFile.ColumnLettersToIndex("AT");
                }
                #endregion
                #region Load file
                // Loading needs both an existing file and a checked box; otherwise the else branch
                // zeroes values, so unchecking never reads the file.
                if (File.Exists(PathFileOld) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo SheetInfoOld = new HTKKCMCSheetInfo();
                    // SheetInfoOld is populated from PathFileOld; the loops then read its
                    // StaticCells, each with a Value and a CellTemplate holding one-based RowIndex
                    // and ColIndex.
                    SheetInfoOld.GetDetailSheetInfo(PathFileOld);

                    if (sheetIndex == 4)
                    {
                        // The loop starts at index 1, so the first static cell is never copied.
                        // Each value passes through ConvertToDouble, so the sheet receives numbers
                        // even when the stored value is text.
                        for (int icell = 1; icell < SheetInfoOld.StaticCells.Count; icell++)
                        {
                            if (SheetInfoOld.StaticCells[icell].CellTemplate.ColIndex == column4_3)
                            {
                                // Reference column AT always gets the old value; T is written only
                                // when isReadDataFile is false. Example: an old AK cell in row 20
                                // holding 1500 sets AT20 and T20 to 1500, and checkSoNamTruoc
                                // later flags T20 yellow if the user changes it.
                                sheet.Cells[SheetInfoOld.StaticCells[icell].CellTemplate.RowIndex - 1, column4_41 - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfoOld.StaticCells[icell].Value);
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[SheetInfoOld.StaticCells[icell].CellTemplate.RowIndex - 1, column4_1 - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfoOld.StaticCells[icell].Value);
                                }
                            }
                            if (SheetInfoOld.StaticCells[icell].CellTemplate.ColIndex == column4_2)
                            {
                                sheet.Cells[SheetInfoOld.StaticCells[icell].CellTemplate.RowIndex - 1, column4_31 - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfoOld.StaticCells[icell].Value);
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[SheetInfoOld.StaticCells[icell].CellTemplate.RowIndex - 1, column4 - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfoOld.StaticCells[icell].Value);
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int icell = 1; icell < SheetInfoOld.StaticCells.Count; icell++)
                        {
                            // Example for sheet 0: an old R cell in row 45 holding 800 sets AC45
                            // and, with isReadDataFile false, W45 to 800, so W and AC start equal
                            // and raise no warning.
                            if (SheetInfoOld.StaticCells[icell].CellTemplate.ColIndex == column1)
                            {
                                sheet.Cells[SheetInfoOld.StaticCells[icell].CellTemplate.RowIndex - 1, column1_1_1 - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfoOld.StaticCells[icell].Value);
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[SheetInfoOld.StaticCells[icell].CellTemplate.RowIndex - 1, column1_1 - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfoOld.StaticCells[icell].Value);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Zeroing walks the current sheet's template rather than the old file, and
                    // only the editable columns (T and P, or W or K) become 0; the reference
                    // columns keep whatever they held before.
                    if (sheetIndex == 4)
                    {
                        for (int icell = 1; icell < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; icell++)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[icell].CellTemplate.ColIndex == column4_3)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[icell].CellTemplate.RowIndex - 1, column4_1 - 1].Value = 0;
                                }
                            }
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[icell].CellTemplate.ColIndex == column4_2)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[icell].CellTemplate.RowIndex - 1, column4 - 1].Value = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int icell = 1; icell < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; icell++)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[icell].CellTemplate.ColIndex == column1)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[icell].CellTemplate.RowIndex - 1, column1_1 - 1].Value = 0;
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Builds the earlier data file path from HTKKConfig.DATAFILES, the folder named by
        /// TTinChung.mst and the sheet's DataFile name, joined with backslashes. The result is a
        /// one-element list; if an exception is logged partway, for example because SheetInfos has
        /// no entry at sheetIndex, the list comes back empty.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> rs = new List<string>();
            try
            {
                string PathFile = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string ngayfomat1;
                string ngayfomat2;
                string sVersion;
                ngayfomat1 = "";
                ngayfomat2 = "";
                sVersion = "";
                #region lấy ngày của năm trước
                // With no start or end date the base path is returned without any suffix, so the
                // caller looks for a file of exactly that name.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    rs.Add(PathFile);
                    return rs;
                }

                // Each date is split on '/', its first two parts are joined with no separator, and
                // the third part is converted to a number and reduced by one: parts p, q and y
                // give p + q + (y - 1) as text. A date with fewer than three parts throws
                // IndexOutOfRangeException, which is logged and leaves the list empty.
                ngayfomat1 = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2]) - 1);

                ngayfomat2 = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2]) - 1);

                #endregion

                // Final form: base + '_' + (Nam - 1) + '_' + start segment + '_' + end segment +
                // '_' + VersionXML with every dot and underscore removed + '.xml'.
                PathFile = PathFile + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam) - 1) + "_" + ngayfomat1 + "_" + ngayfomat2 + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                rs.Add(PathFile);

            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
            return rs;
        }

        /// <summary>
        /// Flags editable amounts that no longer match the earlier figures loaded by getSoKyTruoc.
        /// Using the same column roles per sheet, it compares each unlocked static cell in the
        /// editable column with the reference column of the same row. When isCheck is true and they
        /// differ, the cell turns yellow with message 0060 and the sheet gets level 1; otherwise
        /// any mark on the cell is removed. Nothing is flagged when the earlier data file is
        /// absent.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                int checkValiDate = 0;

                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                // Same path derivation as getSoKyTruoc, so both methods look at the same file.
                List<string> ListPathFile = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);

                int column1 = 0; int column1_1 = 0;

                int column1_1_1 = 0;
                int column4_1 = 0, column4_2 = 0, column4_3 = 0, column4 = 0;
                int column4_31 = 0, column4_41 = 0;
                string strWarning = "";

                if (sheetIndex == 0)
                {
                    column1 = HTKKFile.ColumnLettersToIndex("R");
                    column1_1 = HTKKFile.ColumnLettersToIndex("W");

                    column1_1_1 = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 2 || sheetIndex == 3)
                {
                    column1 = HTKKFile.ColumnLettersToIndex("R");
                    column1_1 = HTKKFile.ColumnLettersToIndex("W");

                    column1_1_1 = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    column1 = HTKKFile.ColumnLettersToIndex("J");
                    column1_1 = HTKKFile.ColumnLettersToIndex("K");

                    column1_1_1 = HTKKFile.ColumnLettersToIndex("M");
                }
                else
                {
                    column4 = HTKKFile.ColumnLettersToIndex("P");
                    column4_1 = HTKKFile.ColumnLettersToIndex("T");

                    column4_2 = HTKKFile.ColumnLettersToIndex("AF");
                    column4_3 = HTKKFile.ColumnLettersToIndex("AK");

                    column4_31 = HTKKFile.ColumnLettersToIndex("AS");
                    column4_41 = HTKKFile.ColumnLettersToIndex("AT");
                }
                // The warning text is fetched once and reused for every flagged cell.
                strWarning = HTKKFile.GetMessage("0060");
                // The loop walks the current template, not the old file, so only rows defined on
                // the current sheet are compared.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                // File.Exists is evaluated for each static cell; if the file is absent no cell is
                // touched and checkValiDate stays 0, which turns the tab white below.
                for (int icell = 1; icell < sheetInfo.StaticCells.Count; icell++)
                {
                    if (File.Exists(ListPathFile[0]))
                    {
                        #region đổi màu
                        if (sheetIndex == 4)
                        {
                            // Only template cells in column P that are unlocked are compared;
                            // locked P cells keep their marks, neither added nor removed.
                            if ((sheetInfo.StaticCells[icell].CellTemplate.ColIndex == column4 && !sheetView.Cells[sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column4 - 1].Locked))
                            {
                                // The displayed value comes through GetValueCustom with a
                                // one-based row and column, while the reference is the raw Value
                                // of the AS cell; both pass through ConvertToDouble before the
                                // comparison.
                                string cellValue_1 = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[icell].CellTemplate.RowIndex, column4, "NumberCellType");//P
                                var valCell_1 = sheetView.Cells[sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column4_31 - 1].Value;//AS

                                // The condition reduces to 'isCheck and the values differ'.
                                // Example: P20 shows 1200 while AS20 holds 1500 with isCheck true,
                                // so P20 turns yellow; with isCheck false the mark is removed
                                // whatever the values.
                                if (!((ConvertHelpers.ConvertToDouble(cellValue_1) == ConvertHelpers.ConvertToDouble(valCell_1)) || !isCheck))
                                {
                                    // A cell that is already pink keeps its pink mark and does not
                                    // raise the sheet level; only cells that are not pink turn
                                    // yellow.
                                    if (sheetView.Cells[sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column4 - 1].BackColor != Color.Pink)
                                    {
                                        checkValiDate = 1;
                                        HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column4 - 1, strWarning);
                                    }
                                }
                                else
                                    HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column4 - 1);
                            }
                            if ((sheetInfo.StaticCells[icell].CellTemplate.ColIndex == column4_1 && !sheetView.Cells[sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column4_1 - 1].Locked))
                            {
                                string cellValue_1 = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[icell].CellTemplate.RowIndex, column4_1, "NumberCellType");//T
                                var valCell_1 = sheetView.Cells[sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column4_41 - 1].Value;//AT

                                if (!((ConvertHelpers.ConvertToDouble(cellValue_1) == ConvertHelpers.ConvertToDouble(valCell_1)) || !isCheck))
                                {
                                    if (sheetView.Cells[sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column4_1 - 1].BackColor != Color.Pink)
                                    {
                                        checkValiDate = 1;
                                        HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column4_1 - 1, strWarning);
                                    }
                                }
                                else
                                    HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column4_1 - 1);
                            }
                        }
                        else
                        {
                            // Sheets 0 to 3 compare the editable column (W or K) with the
                            // reference column (AC or M) in the same row; the source column that
                            // getSoKyTruoc uses is not read here.
                            if (sheetInfo.StaticCells[icell].CellTemplate.ColIndex == column1_1 && !sheetView.Cells[sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column1_1 - 1].Locked)
                            {
                                string cellValue_1 = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[icell].CellTemplate.RowIndex, column1_1, "NumberCellType");
                                var valCell_1 = sheetView.Cells[sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column1_1_1 - 1].Value;

                                if (!((ConvertHelpers.ConvertToDouble(cellValue_1) == ConvertHelpers.ConvertToDouble(valCell_1)) || !isCheck))
                                {
                                    if (sheetView.Cells[sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column1_1 - 1].BackColor != Color.Pink)
                                    {
                                        checkValiDate = 1;
                                        HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column1_1 - 1, strWarning);
                                    }
                                }
                                else
                                    HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[icell].CellTemplate.RowIndex - 1, column1_1 - 1);
                            }
                        }
                        #endregion
                    }
                }

                #region ChangeColorTabPage
                // Only levels 0 and 1 arise in this method: level 1 turns a white tab yellow and
                // leaves a pink or yellow tab as it is, and level 0 makes the tab white whatever
                // its colour.
                if (checkValiDate == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    return;
                if (checkValiDate == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    return;
                if (checkValiDate == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (checkValiDate == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (checkValiDate == 0)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                #endregion
            }
            catch (Exception exception)
            {
                // Errors are only logged, so a failure here lets the calling Validate method carry
                // on with its own checks.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
            }
        }
        #endregion
    }
}
