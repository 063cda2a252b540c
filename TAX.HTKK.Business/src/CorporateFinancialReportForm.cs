/*
 * Drives a two-sheet tax declaration form in a FarPoint spreadsheet: it locks or unlocks input
 * cells from checkbox cells, flips signs on two entry cells, fills prior-year columns from an
 * earlier saved data file, and colours cells and sheet tabs to flag errors and warnings. Checkbox
 * clicks route through the ButtonClick handlers, which call getSoKyTruoc to copy or zero
 * prior-year figures. Validation runs through isValidDuLieuTK into Validate_0 and Validate_1,
 * which both call checkSoNamTruoc to compare current figures with the prior-year column. Both
 * prior-year methods find the earlier file through getPathDataFileOld. Tab colours follow one
 * shared rule: level 2 is pink, level 1 is yellow, level 0 is white.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using System.Drawing;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state the shown methods read; every method works only on the spreadsheet and the
    /// info objects passed to it, so the handlers can be called in any order.
    /// </summary>
    public class CorporateFinancialReportForm
    {
        #region "Private variable"
        HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();
        #endregion
        #region Validate Data
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            // The try block is empty, so this always returns true.
            bool returnValue = true;
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                returnValue = false;
            }
            return returnValue;
        }
        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread)
        {
            bool returnValue = true;
            try
            {
                // Only when the flags at row indexes 1 and 2 of the first column are both true
                // does the user get asked; a null or non-boolean cell makes the cast throw, and
                // the method then returns false.
                if ((bool)winFpSpread.Sheets[0].Cells[2, 0].Value == (bool)winFpSpread.Sheets[0].Cells[1, 0].Value && (bool)winFpSpread.Sheets[0].Cells[1, 0].Value)
                {
                    frmMessage frm = new frmMessage("0314", "2", "", "Thông báo");
                    frm.ShowDialog();
                    // The user's answer to the dialog decides whether the period passes.
                    return frm.Yes;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                returnValue = false;
            }
            return returnValue;
        }
        #endregion
        #region "Bind entity dll"
        public void AutoBindData_0(FpSpread winFpSpread,
                                         HTKKCMCToKhaiInfo ToKhaiInfo,
                                         HTKKCMCTTinChungInfo TTinChung,
                                         HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                // ArrayCellId gives column at index 0 and row at index 1, both zero-based;
                // GetValueCustom takes them plus one, so it works with one-based positions.
                int[] arrId = GeneralFunctions.ArrayCellId("D_15");
                string varD_15 = GeneralFunctions.GetValueCustom(sheet, arrId[1] + 1, arrId[0] + 1, "2");
                // Row index 14 of column R stays locked unless the D_15 checkbox is ticked;
                // ButtonClick_0 repeats this rule when D_15 is clicked.
                sheet.Cells[14, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(varD_15);

                arrId = GeneralFunctions.ArrayCellId("D_20");
                // D_20 starts unticked, which leaves its column P range as it is until the user
                // ticks it.
                winFpSpread.Sheets[0].Cells[arrId[1], arrId[0]].Value = false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void AutoBindData_1(FpSpread winFpSpread,
                                         HTKKCMCToKhaiInfo ToKhaiInfo,
                                         HTKKCMCTTinChungInfo TTinChung,
                                         HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int[] arrId = GeneralFunctions.ArrayCellId("D_18");
                // D_18 on the second sheet starts unticked; ButtonClick_1 uses it to unlock column
                // I.
                winFpSpread.Sheets[1].Cells[arrId[1], arrId[0]].Value = false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
                                   long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                int[] arrIdD_17 = GeneralFunctions.ArrayCellId("D_17");
                int[] arrIdD_20 = GeneralFunctions.ArrayCellId("D_20");
                int[] arrIdD_15 = GeneralFunctions.ArrayCellId("D_15");

                // The checkbox value is read before the clicked-cell test, so it already holds the
                // new state when the lock is applied.
                string varD_15 = GeneralFunctions.GetValueCustom(sheet, arrIdD_15[1] + 1, arrIdD_15[0] + 1, "2");
                if (idxCol == arrIdD_15[0] && idxRow == arrIdD_15[1])
                {
                    sheet.Cells[14, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(varD_15);
                    // Unticking D_15 also clears the column R cell, so a locked cell keeps no
                    // stale entry; Validate_0 then finds nothing to demand.
                    if (!Convert.ToBoolean(varD_15)) sheet.Cells[14, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "";
                }


                string varD_17 = GeneralFunctions.GetValueCustom(sheet, arrIdD_17[1] + 1, arrIdD_17[0] + 1, "2");
                string varD_20 = GeneralFunctions.GetValueCustom(sheet, arrIdD_20[1] + 1, arrIdD_20[0] + 1, "2");
                if (idxCol == arrIdD_20[0] && idxRow == arrIdD_20[1])
                {
                    // Rows 39 to 58 of column P follow the D_20 tick; row 46 is left as it is.
                    for (int i = 39; i < 59; i++)
                    {
                        //Chi tieu khoi loop
                        if (i == 46) { }
                        else sheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(varD_20);
                    }
                }
                if (idxCol == arrIdD_17[0] && idxRow == arrIdD_17[1])
                {
                    // Passing false for isReadDataFile means both the prior-year column and the
                    // current column W get the old values; with D_17 unticked, column W is zeroed
                    // instead.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(varD_17), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
                                   long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                int[] arrIdD_17 = GeneralFunctions.ArrayCellId("D_17");
                int[] arrIdD_18 = GeneralFunctions.ArrayCellId("D_18");

                string varD_17 = GeneralFunctions.GetValueCustom(sheet, arrIdD_17[1] + 1, arrIdD_17[0] + 1, "2");
                string varD_18 = GeneralFunctions.GetValueCustom(sheet, arrIdD_18[1] + 1, arrIdD_18[0] + 1, "2");
                if (idxCol == arrIdD_18[0] && idxRow == arrIdD_18[1])
                {
                    for (int i = 21; i < 28; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(varD_18);
                    }
                }
                if (idxCol == arrIdD_17[0] && idxRow == arrIdD_17[1])
                {
                    // Same fetch as on the first sheet, but getSoKyTruoc maps sheet 1 to columns
                    // J, K and M.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(varD_17), true);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region Cell_change
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The list is wrapped so each code sits between semicolons; this stops a partial
                // code such as R_7 from matching R_74.
                const string list = "R_74;W_74;";
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // Builds a key like R_74 from the one-based column letter and row, matching
                    // the list format.
                    string value = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow;
                    if ((";" + list).IndexOf(";" + value + ";") >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                    {
                        // A positive entry in R74 or W74 is stored negated, so typing 500 leaves
                        // -500; zero and negative values are kept.
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region Validate on form
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Each sheet is validated only when its sheet info exists, and these calls set tab
                // colours before the levelWarning pass below.
                if (ToKhaiInfo.SheetInfos[0] != null) Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null) Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                int key, value;
                // levelWarning maps a tab index to a level; a tab already at its level's colour is
                // skipped.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    key = item.Key; value = item.Value;
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor == System.Drawing.Color.Pink)
                        continue;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == System.Drawing.Color.Yellow)
                        continue;

                    // Level 2 always wins and turns the tab pink, level 1 turns it yellow only
                    // from white so pink is never weakened, and level 0 resets it to white.
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor != System.Drawing.Color.Pink)
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == System.Drawing.Color.White)
                    {
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Yellow;
                    }
                    else if (value == 0)
                    {
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int idxTabStrip = 0;
                SheetView sheet = winFpSpread.Sheets[0];

                int[] arrIdD_17 = GeneralFunctions.ArrayCellId("D_17");
                string valD_17 = GeneralFunctions.GetValueCustom(sheet, arrIdD_17[1] + 1, arrIdD_17[0] + 1, "2");
                // The prior-year comparison runs first and may already colour tab 0 yellow or
                // white, which the next line reads as the starting level.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, Convert.ToBoolean(valD_17));

                // Any non-white tab counts as level 1 here, so a warning set by checkSoNamTruoc
                // carries through unless this method finds an error.
                int checkValidate = winFpSpread.TabStrip[idxTabStrip].BackColor != System.Drawing.Color.White ? 1 : 0;
                int row = 15;
                int colIdx_R = HTKKFile.ColumnLettersToIndex("R");
                int colIdx_D = HTKKFile.ColumnLettersToIndex("D");


                // Row 15 is one-based, the same cell as row index 14 that AutoBindData_0 and
                // ButtonClick_0 lock; a ticked column D box makes the column R entry required.
                if (ConvertHelpers.ConvertToBool(sheet.Cells[row - 1, colIdx_D - 1].Value))
                {
                    if (string.IsNullOrEmpty(sheet.Cells[row - 1, colIdx_R - 1].Text))
                    {
                        // A missing entry turns the cell pink with the message text held in cell
                        // E_24 and raises the sheet to error level 2.
                        HTKKFile.SetNodeBackGroundPink(sheet, row - 1, colIdx_R - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_24")), 0);
                        checkValidate = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, row - 1, colIdx_R - 1, false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, row - 1, colIdx_R - 1, false);
                }

                // A hidden second sheet is itself treated as an error after the user is told.
                if (!winFpSpread.Sheets[1].Visible)
                {
                    winFpSpread.ResumeLayout();
                    Process[] pname = Process.GetProcessesByName("ProgressIndicatorTest");
                    foreach (Process p in pname)
                    {
                        p.Kill();
                    }
                    frmMessage frm = new frmMessage("0484", "3", "3", "Thông báo");
                    frm.ShowDialog();
                    checkValidate = 2;
                }

                // The tab colour is only changed when it does not already match the level, using
                // the same rule as isValidDuLieuTK.
                if (checkValidate == 2 && winFpSpread.TabStrip[idxTabStrip].BackColor == System.Drawing.Color.Pink)
                    return;
                else if (checkValidate == 1 && winFpSpread.TabStrip[idxTabStrip].BackColor == System.Drawing.Color.Yellow)
                    return;

                if (checkValidate == 2 && winFpSpread.TabStrip[idxTabStrip].BackColor != System.Drawing.Color.Pink)
                    winFpSpread.TabStrip[idxTabStrip].BackColor = System.Drawing.Color.Pink;
                else if (checkValidate == 1 && winFpSpread.TabStrip[idxTabStrip].BackColor == System.Drawing.Color.White)
                    winFpSpread.TabStrip[idxTabStrip].BackColor = System.Drawing.Color.Yellow;
                else if (checkValidate == 0)
                    winFpSpread.TabStrip[idxTabStrip].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                int[] arrIdD_17 = GeneralFunctions.ArrayCellId("D_17");
                string valD_17 = GeneralFunctions.GetValueCustom(sheet, arrIdD_17[1] + 1, arrIdD_17[0] + 1, "2");
                // The second sheet has no own checks beyond the prior-year comparison, driven by
                // its D_17 tick.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(valD_17));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region "Lay so lieu ky truoc"
        /// <summary>
        /// Lay Data ky truoc theo sheet
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread,
                                           HTKKCMCToKhaiInfo ToKhaiInfo,
                                           HTKKCMCTTinChungInfo TTinChung,
                                           HTKKPeriodInfo PeriodInfo,
                                           HTKKHeaderInfo HeaderInfo,
                                           int sheetIndex
                                         , bool isReadDataFile
                                         , bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                // Only the first path is used; if the path builder failed and returned an empty
                // list, this index throws and the catch logs it without touching the sheet.
                List<string> listDataFileOld = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string varPathDataFileOld = listDataFileOld[0];

                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int colIdx_D = 0, colIdx_G = 0, colIdx_I = 0;
                int colIdx_gtruoc = 0, colIdx_ngaytruoc = 0, colIdxSrc_AK = 0;
                int colIdx_ncuoi = 0, colIdx_ngaycuoi = 0, colIdxSrc_ngaycuoi = 0;
                // Column letters are converted to one-based indexes: sheets 0, 2 and 3 read source
                // R, write current W and prior-year AC; sheet 1 uses J, K and M; any other sheet
                // uses the P, T, AK, AS and AT set.
                if (sheetIndex == 0)
                {
                    colIdx_D = HTKKFile.ColumnLettersToIndex("R");
                    colIdx_G = HTKKFile.ColumnLettersToIndex("W");
                    colIdx_I = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 2 || sheetIndex == 3)
                {
                    colIdx_D = HTKKFile.ColumnLettersToIndex("R");
                    colIdx_G = HTKKFile.ColumnLettersToIndex("W");
                    colIdx_I = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    colIdx_D = HTKKFile.ColumnLettersToIndex("J");
                    colIdx_G = HTKKFile.ColumnLettersToIndex("K");
                    colIdx_I = HTKKFile.ColumnLettersToIndex("M");
                }
                else
                {
                    colIdx_ncuoi = HTKKFile.ColumnLettersToIndex("P");
                    colIdx_gtruoc = HTKKFile.ColumnLettersToIndex("T");
                    colIdxSrc_AK = HTKKFile.ColumnLettersToIndex("AK");
                    colIdx_ngaycuoi = HTKKFile.ColumnLettersToIndex("AS");
                    colIdx_ngaytruoc = HTKKFile.ColumnLettersToIndex("AT");
                }

                HTKKCMCSheetInfo _sheetOld;
                // Values are copied only when the earlier data file exists and the caller asked
                // for the fetch; otherwise the else branch zeroes the current column.
                if (File.Exists(varPathDataFileOld) && isCheckLayDl)
                {
                    _sheetOld = new HTKKCMCSheetInfo();
                    // Loads the saved static cells of the earlier file; their row and column
                    // indexes are one-based, hence the minus one when writing.
                    _sheetOld.GetDetailSheetInfo(varPathDataFileOld);

                    if(sheetIndex == 4)
                    {
                        
                        // The loop starts at 1, so the first static cell is never copied.
                        for (int i = 1; i < _sheetOld.StaticCells.Count; i++)
                        {
                            if (_sheetOld.StaticCells[i].CellTemplate.ColIndex == colIdxSrc_AK)
                            {
                                // The old value is always stored in the prior-year column; the
                                // current column only gets it when this call is not a data-file
                                // load.
                                sheet.Cells[_sheetOld.StaticCells[i].CellTemplate.RowIndex - 1, colIdx_ngaytruoc - 1].Value = ConvertHelpers.ConvertToDouble(_sheetOld.StaticCells[i].Value);
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[_sheetOld.StaticCells[i].CellTemplate.RowIndex - 1, colIdx_gtruoc - 1].Value = ConvertHelpers.ConvertToDouble(_sheetOld.StaticCells[i].Value);
                                }
                            }
                            if (_sheetOld.StaticCells[i].CellTemplate.ColIndex == colIdxSrc_ngaycuoi)
                            {
                                sheet.Cells[_sheetOld.StaticCells[i].CellTemplate.RowIndex - 1, colIdx_ngaycuoi - 1].Value = ConvertHelpers.ConvertToDouble(_sheetOld.StaticCells[i].Value);
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[_sheetOld.StaticCells[i].CellTemplate.RowIndex - 1, colIdx_ncuoi - 1].Value = ConvertHelpers.ConvertToDouble(_sheetOld.StaticCells[i].Value);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Example on sheet 0: an old cell at row 20 column R worth 1000 writes
                        // 1000 to row index 19 of AC and, unless loading a data file, also of W.
                        for (int i = 1; i < _sheetOld.StaticCells.Count; i++)
                        {
                            if (_sheetOld.StaticCells[i].CellTemplate.ColIndex == colIdx_D)
                            {
                                sheet.Cells[_sheetOld.StaticCells[i].CellTemplate.RowIndex - 1, colIdx_I - 1].Value = ConvertHelpers.ConvertToDouble(_sheetOld.StaticCells[i].Value);
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[_sheetOld.StaticCells[i].CellTemplate.RowIndex - 1, colIdx_G - 1].Value = ConvertHelpers.ConvertToDouble(_sheetOld.StaticCells[i].Value);
                                }
                            }
                        }
                    }
                   
                   
                  

                }
                else
                {
                    // Without an earlier file, the row list comes from the current form's own
                    // sheet info, since there is no old data to walk.
                    if (sheetIndex == 4)
                    {
                        
                        for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colIdxSrc_AK)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colIdx_gtruoc - 1].Value = 0;
                                }
                            }
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colIdxSrc_ngaycuoi)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colIdx_ncuoi - 1].Value = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colIdx_D)
                            {
                                if (!isReadDataFile)
                                {
                                    // Zeroes the current column only; the prior-year column keeps
                                    // whatever it held.
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colIdx_G - 1].Value = 0;
                                }
                            }
                        }
                    }
                   
                   
                   
                    
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo,
                                         HTKKCMCTTinChungInfo TTinChung,
                                         HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> lstFileOldPath = new List<string>();
            try
            {
                // The base path is the data-file folder, then the tax code folder, then the
                // sheet's data file name.
                string varPathDataFile = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string varPeriodCurent = "", varPeriodOld = "";
                // With either period date blank there is no period to shift, so the plain current
                // path is returned.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    lstFileOldPath.Add(varPathDataFile);
                    return lstFileOldPath;
                }

                // Each date is split on '/', its first two parts joined and its third part read as
                // a number and reduced by one; a third part of 25 gives 24, and one that cannot be
                // parsed gives -1.
                varPeriodCurent = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1);
                varPeriodOld = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1);
                // The name adds the year before Nam, the two shifted dates and the XML version
                // with dots and underscores removed, then .xml.
                varPathDataFile = varPathDataFile + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1) + "_" +
                                  varPeriodCurent + "_" + varPeriodOld + "_" +
                                  ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                lstFileOldPath.Add(varPathDataFile);
            }
            catch (Exception ex)
            {
                // On failure the list is returned empty, which callers that index it turn into a
                // logged exception.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return lstFileOldPath;
        }
        #endregion
        #region Kiem tra so lieu kỳ trước thay doi
        private void checkSoNamTruoc(FpSpread winFpSpread,
                                        HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo,
                                        HTKKHeaderInfo HeaderInfo, int sheetIndex,
                                        bool isCheck)
        {
            try
            {
                int checkValidate = 0;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                List<string> listDataFileOld = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);

                int colIdx_G = 0, colIdx_I = 0;

                if (sheetIndex == 0)
                {
                    colIdx_G = HTKKFile.ColumnLettersToIndex("W");
                    colIdx_I = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 2 || sheetIndex == 3)
                {
                    colIdx_G = HTKKFile.ColumnLettersToIndex("W");
                    colIdx_I = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    colIdx_G = HTKKFile.ColumnLettersToIndex("K");
                    colIdx_I = HTKKFile.ColumnLettersToIndex("M");
                }


                // The warning text comes from row index 25, column E of the last sheet, and is
                // attached to every yellow cell.
                string catcodetks = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;


                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                // The earlier file is checked per cell, so with no earlier file no cell is touched
                // and the tab ends white.
                for (int i = 1; i < sheetInfo.StaticCells.Count; i++)
                {
                    if (File.Exists(listDataFileOld[0]))
                    {
                        // Only unlocked cells of the current column are compared; locked rows are
                        // skipped, keeping their colour.
                        if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == colIdx_G && !sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colIdx_G - 1].Locked)
                        {
                            // The current value is read with one-based positions and compared with
                            // the prior-year column on the same row.
                            String data = GeneralFunctions.GetValueCustom(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex, colIdx_G, "NumberCellType");
                            object fileOld = sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colIdx_I - 1].Value;
                            // A difference is only flagged when the sheet's D_17 fetch is ticked;
                            // otherwise any earlier yellow mark on the cell is removed.
                            if (ConvertHelpers.ConvertToDouble(data) != ConvertHelpers.ConvertToDouble(fileOld) && isCheck)
                            {
                                // A pink cell already carries an error, so the yellow warning is
                                // not laid over it.
                                if (sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colIdx_G - 1].BackColor != Color.Pink)
                                {
                                    checkValidate = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colIdx_G - 1, catcodetks);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colIdx_G - 1, false);
                            }
                        }
                    }
                }

                if (checkValidate == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    return;
                else if (checkValidate == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    return;

                // Level 1 turns the tab yellow only from white, and level 0 resets it to white,
                // which can clear a warning from an earlier pass.
                if (checkValidate == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (checkValidate == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (checkValidate == 0)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
