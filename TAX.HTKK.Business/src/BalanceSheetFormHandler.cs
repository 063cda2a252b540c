/*
 * Drives a spreadsheet form whose sheets 0 to 4 are each handled by the methods carrying that
 * suffix. Those handlers set initial checkbox states, lock or unlock input columns when a checkbox
 * is clicked, force listed cells negative, and validate sheets by colouring cells and tab strips.
 * Prior-period figures come from an XML data file whose path getPathDataFileOld builds from
 * TTinChung.mst, the sheet's DataFile, the period with its year parts lowered by one, and
 * VersionXML. getSoKyTruoc copies that file's source-column values into a reference column and an
 * input column, and checkSoNamTruoc later marks input cells yellow where they differ from the
 * reference. Tab colours follow one scheme of level 0 white, 1 yellow and 2 pink in Validate_0,
 * checkSoNamTruoc and isValidDuLieuTK. Most handlers log and rethrow errors, while getSoKyTruoc,
 * checkSoNamTruoc and getPathDataFileOld only log them.
 */
namespace TAX.HTKK.Business
{
    using FarPoint.Win.Spread;
    using FarPoint.Win.Spread.CellType;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using TAX.HTKK.Utilities.Control;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;
    public class BalanceSheetFormHandler
    {
        private HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();

        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            bool rs = true;
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                rs = false;
            }
            return rs;
        }

        /// <summary>
        /// Returns the user's answer to a confirmation dialog when the sheet 0 cells at zero-based
        /// (row 2, column 0) and (row 1, column 0) are both true, and returns true otherwise. If
        /// either cell holds null or a non-boolean, the cast throws, the exception is logged and
        /// the result is false.
        /// </summary>
        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread)
        {
            bool rs = true;
            try
            {
                // The equality test plus the second operand means both cells must be true. Both
                // false, or one of each, skips the dialog.
                if ((bool)winFpSpread.Sheets[0].Cells[2, 0].Value == (bool)winFpSpread.Sheets[0].Cells[1, 0].Value && (bool)winFpSpread.Sheets[0].Cells[1, 0].Value)
                {
                    frmMessage frmMessage1 = new frmMessage("0314", "2", string.Empty, "Thông báo");
                    frmMessage1.ShowDialog();
                    // Returning from inside the try gives the dialog's Yes flag directly as the
                    // result, bypassing rs.
                    return frmMessage1.Yes;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                rs = false;
            }
            return rs;
        }

        /// <summary>
        /// Sets the initial lock state of R12 from the D_12 checkbox so it matches what
        /// ButtonClick_0 sets. Then it clears the D_20 checkbox.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                // ArrayCellId yields a zero-based pair with the column at [0] and the row at [1].
                // GetValueCustom takes a one-based row and then a column, hence the swapped order
                // and the +1 on each.
                int[] arrCellId_D_12 = GeneralFunctions.ArrayCellId("D_12");
                string value = GeneralFunctions.GetValueCustom(sheet, arrCellId_D_12[1] + 1, arrCellId_D_12[0] + 1, "2");
                // ColumnLettersToIndex is one-based (R gives 18), so the -1 and the literal row 11
                // address R12 in zero-based form. A ticked D12 unlocks it.
                sheet.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(value);
                // Only the value is reset here. The locks that ButtonClick_0 ties to D_20 on
                // column P keep whatever state they already had.
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("D_20")[1], GeneralFunctions.ArrayCellId("D_20")[0]].Value = false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Clears D_12 on sheet 1, the checkbox that ButtonClick_1 reads to lock or unlock
                // column I. The locks themselves are not touched here.
                winFpSpread.Sheets[1].Cells[GeneralFunctions.ArrayCellId("D_12")[1], GeneralFunctions.ArrayCellId("D_12")[0]].Value = false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Clears D_35, the checkbox that ButtonClick_2 uses to lock or unlock column
                // P.
                winFpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Clears D_35 on sheet 3, the checkbox that ButtonClick_3 reads to lock or unlock
                // column P. As on sheet 2, the locks are not changed here.
                winFpSpread.Sheets[3].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reacts to a click on sheet 0. D_12 toggles the lock on R12, D_20 toggles the locks on a
        /// block of column P, and D_14 loads or zeroes the prior-period figures.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                int[] arrCellId_D_14 = GeneralFunctions.ArrayCellId("D_14");
                int[] arrCellId_D_20 = GeneralFunctions.ArrayCellId("D_20");
                int[] arrCellId_D_12 = GeneralFunctions.ArrayCellId("D_12");
                // All three checkbox values are read on every call, but each is acted on only when
                // idxRow and idxCol match that checkbox's address. Convert.ToBoolean gives false
                // for a null string and throws FormatException for any text other than true or
                // false, and that exception is logged and rethrown.
                string value = GeneralFunctions.GetValueCustom(sheet, arrCellId_D_12[1] + 1, arrCellId_D_12[0] + 1, "2");
                // idxRow and idxCol are compared with ArrayCellId's numbers unchanged, so callers
                // must pass zero-based coordinates.
                if (idxCol == arrCellId_D_12[0] && idxRow == arrCellId_D_12[1])
                {
                    sheet.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(value);
                    // Unticking D_12 also empties R12. This keeps the required-field check in
                    // Validate_0 from flagging a locked cell.
                    if (!Convert.ToBoolean(value))
                    {
                        sheet.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "";
                    }
                }
                string value2 = GeneralFunctions.GetValueCustom(sheet, arrCellId_D_14[1] + 1, arrCellId_D_14[0] + 1, "2");
                string value3 = GeneralFunctions.GetValueCustom(sheet, arrCellId_D_20[1] + 1, arrCellId_D_20[0] + 1, "2");
                if (idxCol == arrCellId_D_20[0] && idxRow == arrCellId_D_20[1])
                {
                    // Zero-based rows 39 to 86 of column P follow D_20: ticked unlocks them and
                    // unticked locks them. Row 66 is skipped and keeps its own lock.
                    for (int i = 39; i < 87; i++)
                    {
                        if (i == 66)
                        {
                            continue;
                        }
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(value3);
                    }
                }
                // A ticked D_14 with an existing prior-period file copies the file's R values into
                // AC and W. An unticked box, or a missing file, sets W to 0 for every static cell
                // in column R instead.
                if (idxCol == arrCellId_D_14[0] && idxRow == arrCellId_D_14[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, isReadDataFile: false, Convert.ToBoolean(value2), callIsCheck: true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                int[] arrCellId_D_10 = GeneralFunctions.ArrayCellId("D_10");
                int[] arrCellId_D_12 = GeneralFunctions.ArrayCellId("D_12");
                string value = GeneralFunctions.GetValueCustom(sheet, arrCellId_D_10[1] + 1, arrCellId_D_10[0] + 1, "2");
                string value2 = GeneralFunctions.GetValueCustom(sheet, arrCellId_D_12[1] + 1, arrCellId_D_12[0] + 1, "2");
                if (idxCol == arrCellId_D_12[0] && idxRow == arrCellId_D_12[1])
                {
                    for (int i = 21; i < 37; i++)
                    {
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(value2);
                    }
                }
                // The D_10 state becomes isCheckLayDl, so unticking it zeroes column K for the
                // static cells found in column J.
                if (idxCol == arrCellId_D_10[0] && idxRow == arrCellId_D_10[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, isReadDataFile: false, Convert.ToBoolean(value), callIsCheck: true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles a click on sheet 2. D_35 drives the locks on column P, and D_34 drives the
        /// prior-period load, which maps R to AC and W.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[2];
                int[] arrCellId_D_34 = GeneralFunctions.ArrayCellId("D_34");
                int[] arrCellId_D_35 = GeneralFunctions.ArrayCellId("D_35");
                string value = GeneralFunctions.GetValueCustom(sheet, arrCellId_D_34[1] + 1, arrCellId_D_34[0] + 1, "2");
                string value2 = GeneralFunctions.GetValueCustom(sheet, arrCellId_D_35[1] + 1, arrCellId_D_35[0] + 1, "2");
                if (idxCol == arrCellId_D_35[0] && idxRow == arrCellId_D_35[1])
                {
                    // Zero-based rows 39 to 64 of column P follow D_35. Rows 47 and 54 are skipped
                    // and keep their own lock.
                    for (int i = 39; i < 65; i++)
                    {
                        if (i == 47 || i == 54)
                        {
                            continue;
                        }
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(value2);
                    }
                }
                if (idxCol == arrCellId_D_34[0] && idxRow == arrCellId_D_34[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, isReadDataFile: false, Convert.ToBoolean(value), callIsCheck: true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles a click on sheet 3 with the same checkboxes and column mapping as sheet 2, over
        /// a longer block of rows.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[3];
                int[] arrCellId_D_34 = GeneralFunctions.ArrayCellId("D_34");
                int[] arrCellId_D_35 = GeneralFunctions.ArrayCellId("D_35");
                string value = GeneralFunctions.GetValueCustom(sheet, arrCellId_D_34[1] + 1, arrCellId_D_34[0] + 1, "2");
                string value2 = GeneralFunctions.GetValueCustom(sheet, arrCellId_D_35[1] + 1, arrCellId_D_35[0] + 1, "2");
                if (idxCol == arrCellId_D_35[0] && idxRow == arrCellId_D_35[1])
                {
                    // Zero-based rows 39 to 75 of column P follow D_35. Rows 58 and 65 are
                    // skipped.
                    for (int i = 39; i < 76; i++)
                    {
                        if (i == 58 || i == 65)
                        {
                            continue;
                        }
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(value2);
                    }
                }
                if (idxCol == arrCellId_D_34[0] && idxRow == arrCellId_D_34[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, isReadDataFile: false, Convert.ToBoolean(value), callIsCheck: true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles a click on sheet 4, where only C_34 matters. It triggers the two-pair mapping in
        /// getSoKyTruoc: AF to AS and P, and AK to AT and T.
        /// </summary>
        public void ButtonClick_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[4];
                int[] arrCellId_C_34 = GeneralFunctions.ArrayCellId("C_34");
                string value = GeneralFunctions.GetValueCustom(sheet, arrCellId_C_34[1] + 1, arrCellId_C_34[0] + 1, "2");
                if (idxCol == arrCellId_C_34[0] && idxRow == arrCellId_C_34[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 4, isReadDataFile: false, Convert.ToBoolean(value), callIsCheck: true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Forces the listed sheet 0 cells to be non-positive after an edit. iRow and iCol are
        /// one-based here, unlike the zero-based coordinates that the ButtonClick handlers receive.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Each entry is a column letter, an underscore and a one-based row number, and
                // each entry ends in a semicolon.
                string negativeCells = "R_45;W_45;R_52;W_52;R_55;W_55;R_58;W_58;R_61;W_61;R_83;W_83;";
                // The guard uses the active sheet because the cell is read and written through
                // ActiveSheet. An edit on another sheet that happens to share coordinates is
                // therefore ignored.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    string cellKey = string.Concat(HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow);
                    // Wrapping the key in semicolons stops partial matches. For example, "R_5"
                    // becomes ";R_5;", which does not occur inside ";R_55;", while "R_45" matches
                    // the first entry thanks to the prepended semicolon.
                    if ((";" + negativeCells).IndexOf(";" + cellKey + ";") >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0.0)
                    {
                        // Only strictly positive values flip, so 500 becomes -500, while 0 and
                        // values that are already negative stay as they are. A repeated change
                        // event therefore never flips a value back to positive.
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1.0;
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

        /// <summary>
        /// Applies the same negative-forcing rule as CellChange_0 to its own list of R and W cells
        /// on sheet 2.
        /// </summary>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string negativeCells = "R_41;W_41;R_42;W_42;R_43;W_43;R_44;W_44;R_46;W_46;R_49;W_49;R_51;W_51;R_57;W_57;R_59;W_59;R_60;W_60;";
                if (winFpSpread.ActiveSheetIndex == 2)
                {
                    string cellKey = string.Concat(HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow);
                    if ((";" + negativeCells).IndexOf(";" + cellKey + ";") >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0.0)
                    {
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1.0;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Applies the same negative-forcing rule to a separate list of R and W cells on sheet 3.
        /// </summary>
        public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string negativeCells = "R_54;W_54;R_55;W_55;R_57;W_57;R_60;W_60;R_62;W_62;R_68;W_68;R_70;W_70;R_71;W_71;";
                if (winFpSpread.ActiveSheetIndex == 3)
                {
                    string cellKey = string.Concat(HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow);
                    if ((";" + negativeCells).IndexOf(";" + cellKey + ";") >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0.0)
                    {
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1.0;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates every sheet that has a SheetInfos entry, then applies the colour levels from
        /// levelWarning to the tab strip. Because the dictionary comes last, it has the final say
        /// over the colours that the Validate methods set.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // SheetInfos must hold at least five entries, since indexes 0 to 4 are read. A
                // null entry skips that sheet's validation.
                if (ToKhaiInfo.SheetInfos[0] != null)
                {
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                }
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                }
                if (ToKhaiInfo.SheetInfos[2] != null)
                {
                    Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                }
                if (ToKhaiInfo.SheetInfos[3] != null)
                {
                    Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                }
                if (ToKhaiInfo.SheetInfos[4] != null)
                {
                    Validate_4(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                }
                // Each key is a tab index and each value a level. Level 2 turns the tab pink,
                // level 0 turns it white, and level 1 turns it yellow only if it is white, so a
                // pink tab stays pink. For example, {2: 1} leaves a pink tab 2 unchanged and turns
                // a white one yellow. Any other value is ignored.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int key = item.Key;
                    int value = item.Value;
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor == Color.Pink)
                    {
                        continue;
                    }
                    if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.Yellow)
                    {
                        continue;
                    }
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                    {
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    }
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                    }
                    else if (value == 0)
                    {
                        winFpSpread.TabStrip[key].BackColor = Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates sheet 0. It runs the prior-period comparison, requires R12 when D12 is ticked,
        /// and raises a message when sheet 1 or sheet 4 is hidden. Any of the last two sets level 2
        /// and turns the tab pink.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int tabIndex = 0;
                SheetView sheet = winFpSpread.Sheets[0];
                int[] arrCellId_D_14 = GeneralFunctions.ArrayCellId("D_14");
                string value = GeneralFunctions.GetValueCustom(sheet, arrCellId_D_14[1] + 1, arrCellId_D_14[0] + 1, "2");
                // This runs first and sets the tab white or yellow. The code below can only raise
                // the tab to pink or keep a yellow tab from going white.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, Convert.ToBoolean(value));
                int warningLevel = 0;
                // columnIndex actually holds row number 12. Combined with columns R and D, it
                // addresses R12 and D12 directly instead of going through ArrayCellId.
                int columnIndex = 12;
                int columnIndex2 = HTKKFile.ColumnLettersToIndex("R");
                int columnIndex3 = HTKKFile.ColumnLettersToIndex("D");
                // When D12 is ticked, R12 becomes required. An empty R12 is marked pink, with the
                // message text taken from the cell that E_475 points to. When D12 is unticked, any
                // mark on R12 is removed.
                if (ConvertHelpers.ConvertToBool(sheet.Cells[columnIndex - 1, columnIndex3 - 1].Value))
                {
                    if (string.IsNullOrEmpty(sheet.Cells[columnIndex - 1, columnIndex2 - 1].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, columnIndex - 1, columnIndex2 - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_475")));
                        warningLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, columnIndex - 1, columnIndex2 - 1);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, columnIndex - 1, columnIndex2 - 1);
                }
                // A hidden sheet 1 or sheet 4 counts as an error at level 2, whatever the other
                // checks found.
                if (!winFpSpread.Sheets[1].Visible || !winFpSpread.Sheets[4].Visible)
                {
                    winFpSpread.ResumeLayout();
                    // GetProcessesByName returns every local process with that name, and each one
                    // is ended before the modal message opens. If Kill throws, the exception is
                    // logged and rethrown, and the message is never shown.
                    System.Diagnostics.Process[] processesByName = System.Diagnostics.Process.GetProcessesByName("ProgressIndicatorTest");
                    for (int i = 0; i < processesByName.Length; i++)
                    {
                        System.Diagnostics.Process process = processesByName[i];
                        process.Kill();
                    }
                    frmMessage frmMessage1 = new frmMessage("0485", "3", "3", "Thông báo");
                    frmMessage1.ShowDialog();
                    warningLevel = 2;
                }
                // Same colour rule as in isValidDuLieuTK. Pink only ever comes from level 2, and
                // level 0 sets the tab back to white unless checkSoNamTruoc set it yellow.
                if (warningLevel == 2 && winFpSpread.TabStrip[tabIndex].BackColor == Color.Pink)
                {
                    return;
                }
                if (warningLevel == 1 && winFpSpread.TabStrip[tabIndex].BackColor == Color.Yellow)
                {
                    return;
                }
                if (warningLevel == 2 && winFpSpread.TabStrip[tabIndex].BackColor != Color.Pink)
                {
                    winFpSpread.TabStrip[tabIndex].BackColor = Color.Pink;
                }
                else if (warningLevel == 1 && winFpSpread.TabStrip[tabIndex].BackColor == Color.White)
                {
                    winFpSpread.TabStrip[tabIndex].BackColor = Color.Yellow;
                }
                else if (warningLevel == 0 && winFpSpread.TabStrip[tabIndex].BackColor != Color.Yellow)
                {
                    winFpSpread.TabStrip[tabIndex].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sheet 1 has no check of its own beyond the prior-period comparison, run with the D_10
        /// state as isCheck.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                int[] arrCellId_D_10 = GeneralFunctions.ArrayCellId("D_10");
                string value = GeneralFunctions.GetValueCustom(sheet, arrCellId_D_10[1] + 1, arrCellId_D_10[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(value));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs the prior-period comparison for sheet 2, with the D_34 state as isCheck.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[2];
                int[] arrCellId_D_34 = GeneralFunctions.ArrayCellId("D_34");
                string value = GeneralFunctions.GetValueCustom(sheet, arrCellId_D_34[1] + 1, arrCellId_D_34[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(value));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs the prior-period comparison for sheet 3, with the D_34 state as isCheck.
        /// </summary>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[3];
                int[] arrCellId_D_34 = GeneralFunctions.ArrayCellId("D_34");
                string value = GeneralFunctions.GetValueCustom(sheet, arrCellId_D_34[1] + 1, arrCellId_D_34[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, Convert.ToBoolean(value));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs the prior-period comparison for sheet 4, with the C_34 state as isCheck.
        /// </summary>
        public void Validate_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[4];
                int[] arrCellId_C_34 = GeneralFunctions.ArrayCellId("C_34");
                string value = GeneralFunctions.GetValueCustom(sheet, arrCellId_C_34[1] + 1, arrCellId_C_34[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 4, Convert.ToBoolean(value));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Fills a sheet from the prior-period data file, or clears its input column. Every call in
        /// this class passes isReadDataFile false, so the input column is always written, and
        /// callIsCheck is not read. Errors are only logged, so a failing load leaves the click
        /// handler to finish normally.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                // The path uses the current SheetInfos entry's DataFile, so
                // ToKhaiInfo.SheetInfos[sheetIndex] must be non-null. An empty list from a failed
                // build makes [0] throw, and that is logged below.
                List<string> pathDataFileOld = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string oldDataFilePath = pathDataFileOld[0];
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int sourceColumn = 0;
                int inputColumn = 0;
                int referenceColumn = 0;
                int inputColumnP = 0;
                int inputColumnT = 0;
                int sourceColumnAF = 0;
                int sourceColumnAK = 0;
                int referenceColumnAS = 0;
                int referenceColumnAT = 0;
                // Sheets 0, 2 and 3 share R as source, W as input and AC as reference. Sheet 1
                // uses J, K and M. Any other index falls to the sheet 4 pairs: AF into AS and P,
                // and AK into AT and T.
                if (sheetIndex == 0)
                {
                    sourceColumn = HTKKFile.ColumnLettersToIndex("R");
                    inputColumn = HTKKFile.ColumnLettersToIndex("W");
                    referenceColumn = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 2 || sheetIndex == 3)
                {
                    sourceColumn = HTKKFile.ColumnLettersToIndex("R");
                    inputColumn = HTKKFile.ColumnLettersToIndex("W");
                    referenceColumn = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    sourceColumn = HTKKFile.ColumnLettersToIndex("J");
                    inputColumn = HTKKFile.ColumnLettersToIndex("K");
                    referenceColumn = HTKKFile.ColumnLettersToIndex("M");
                }
                else
                {
                    inputColumnP = HTKKFile.ColumnLettersToIndex("P");
                    inputColumnT = HTKKFile.ColumnLettersToIndex("T");
                    sourceColumnAF = HTKKFile.ColumnLettersToIndex("AF");
                    sourceColumnAK = HTKKFile.ColumnLettersToIndex("AK");
                    referenceColumnAS = HTKKFile.ColumnLettersToIndex("AS");
                    referenceColumnAT = HTKKFile.ColumnLettersToIndex("AT");
                }
                int cellIndex;
                // The file is read only when it exists and the checkbox is ticked. Otherwise the
                // else branches zero the input column and leave the reference column as it was.
                if (File.Exists(oldDataFilePath) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo oldSheetInfo = new HTKKCMCSheetInfo();
                    // Loads the prior period's static cells. Each entry carries a one-based
                    // RowIndex and ColIndex from its template, which is why the writes below
                    // subtract 1.
                    oldSheetInfo.GetDetailSheetInfo(oldDataFilePath);
                    if (sheetIndex == 4)
                    {
                        // The scan starts at index 1, so the entry at index 0 is never copied.
                        cellIndex = 1;
                        while (cellIndex < oldSheetInfo.StaticCells.Count)
                        {
                            if (oldSheetInfo.StaticCells[cellIndex].CellTemplate.ColIndex == sourceColumnAK)
                            {
                                // Source values are copied row for row. An old AK20 of 1500 writes
                                // 1500 to AT20 and T20, and an old AF20 writes to AS20 and P20.
                                sheetView.Cells[oldSheetInfo.StaticCells[cellIndex].CellTemplate.RowIndex - 1, referenceColumnAT - 1].Value = ConvertHelpers.ConvertToDouble(oldSheetInfo.StaticCells[cellIndex].Value);
                                if (!isReadDataFile)
                                {
                                    sheetView.Cells[oldSheetInfo.StaticCells[cellIndex].CellTemplate.RowIndex - 1, inputColumnT - 1].Value = ConvertHelpers.ConvertToDouble(oldSheetInfo.StaticCells[cellIndex].Value);
                                }
                            }
                            if (oldSheetInfo.StaticCells[cellIndex].CellTemplate.ColIndex == sourceColumnAF)
                            {
                                sheetView.Cells[oldSheetInfo.StaticCells[cellIndex].CellTemplate.RowIndex - 1, referenceColumnAS - 1].Value = ConvertHelpers.ConvertToDouble(oldSheetInfo.StaticCells[cellIndex].Value);
                                if (!isReadDataFile)
                                {
                                    sheetView.Cells[oldSheetInfo.StaticCells[cellIndex].CellTemplate.RowIndex - 1, inputColumnP - 1].Value = ConvertHelpers.ConvertToDouble(oldSheetInfo.StaticCells[cellIndex].Value);
                                }
                            }
                            cellIndex++;
                        }
                    }
                    else
                    {
                        cellIndex = 1;
                        while (cellIndex < oldSheetInfo.StaticCells.Count)
                        {
                            if (oldSheetInfo.StaticCells[cellIndex].CellTemplate.ColIndex == sourceColumn)
                            {
                                // For example, an old R30 of 1200 sets AC30 and W30 to 1200 on
                                // sheets 0, 2 and 3, and an old J30 sets M30 and K30 on sheet 1.
                                sheetView.Cells[oldSheetInfo.StaticCells[cellIndex].CellTemplate.RowIndex - 1, referenceColumn - 1].Value = ConvertHelpers.ConvertToDouble(oldSheetInfo.StaticCells[cellIndex].Value);
                                if (!isReadDataFile)
                                {
                                    sheetView.Cells[oldSheetInfo.StaticCells[cellIndex].CellTemplate.RowIndex - 1, inputColumn - 1].Value = ConvertHelpers.ConvertToDouble(oldSheetInfo.StaticCells[cellIndex].Value);
                                }
                            }
                            cellIndex++;
                        }
                    }
                }
                else if (sheetIndex == 4)
                {
                    // Without file data, the current form's own static cells decide the rows. T is
                    // zeroed for rows with a static cell in AK, and P for rows with one in AF. AS
                    // and AT keep their old values.
                    cellIndex = 1;
                    while (cellIndex < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[cellIndex].CellTemplate.ColIndex == sourceColumnAK)
                        {
                            if (!isReadDataFile)
                            {
                                sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[cellIndex].CellTemplate.RowIndex - 1, inputColumnT - 1].Value = 0;
                            }
                        }
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[cellIndex].CellTemplate.ColIndex == sourceColumnAF)
                        {
                            if (!isReadDataFile)
                            {
                                sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[cellIndex].CellTemplate.RowIndex - 1, inputColumnP - 1].Value = 0;
                            }
                        }
                        cellIndex++;
                    }
                }
                else
                {
                    // Zeroes the input column on each row where the current form has a static cell
                    // in the source column. The reference column is left as it was.
                    cellIndex = 1;
                    while (cellIndex < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[cellIndex].CellTemplate.ColIndex == sourceColumn)
                        {
                            if (!isReadDataFile)
                            {
                                sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[cellIndex].CellTemplate.RowIndex - 1, inputColumn - 1].Value = 0;
                            }
                        }
                        cellIndex++;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds the prior-period file path. The base is DATAFILES\mst\DataFile, and when both
        /// period dates are present it is extended to base_{Nam-1}_{from}_{to}_{version}.xml.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> list = new List<string>();
            try
            {
                string value = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string str = string.Empty;
                string str2 = string.Empty;
                // Without both dates, the bare base path is returned with no suffix or extension.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    list.Add(value);
                    return list;
                }
                // Each date is split on '/'. Parts 0 and 1 are kept as text and joined, and part 2
                // is converted to an int and lowered by one. Dates with fewer than three parts
                // throw, and the exception below leaves the list empty.
                str = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2]) - 1).ToString();
                str2 = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2]) - 1).ToString();
                // VersionXML loses its dots and underscores, so a value like "x.y_z" becomes
                // "xyz". Nam is lowered by one, like the year parts of both dates.
                value = value + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam) - 1) + "_" + str + "_" + str2 + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                list.Add(value);
            }
            catch (Exception ex)
            {
                // On failure the list is returned empty rather than null. The callers' [0] then
                // throws inside their own try blocks.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return list;
        }

        /// <summary>
        /// Compares each unlocked input cell with its reference cell and marks differences yellow
        /// using message 0060. Cells that match, while isCheck is true, have their mark removed.
        /// Only cells listed in the current SheetInfos entry and lying in the input column are
        /// examined.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                int warningLevel = 0;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                List<string> pathDataFileOld = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                int sourceColumn = 0;
                int inputColumn = 0;
                int referenceColumn = 0;
                int inputColumnP = 0;
                int inputColumnT = 0;
                int sourceColumnAK = 0;
                int referenceColumnAS = 0;
                int referenceColumnAT = 0;
                if (sheetIndex == 0)
                {
                    sourceColumn = HTKKFile.ColumnLettersToIndex("R");
                    inputColumn = HTKKFile.ColumnLettersToIndex("W");
                    referenceColumn = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 2 || sheetIndex == 3)
                {
                    sourceColumn = HTKKFile.ColumnLettersToIndex("R");
                    inputColumn = HTKKFile.ColumnLettersToIndex("W");
                    referenceColumn = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    sourceColumn = HTKKFile.ColumnLettersToIndex("J");
                    inputColumn = HTKKFile.ColumnLettersToIndex("K");
                    referenceColumn = HTKKFile.ColumnLettersToIndex("M");
                }
                else
                {
                    inputColumnP = HTKKFile.ColumnLettersToIndex("P");
                    inputColumnT = HTKKFile.ColumnLettersToIndex("T");
                    // Because of the overwrite below, sheet 4 uses P against AS and T against AT
                    // here, with no source column at all.
                    sourceColumnAK = HTKKFile.ColumnLettersToIndex("AF");
                    // Overwrites the AF index set just above. sourceColumnAK is not read in this method.
                    sourceColumnAK = HTKKFile.ColumnLettersToIndex("AK");
                    referenceColumnAS = HTKKFile.ColumnLettersToIndex("AS");
                    referenceColumnAT = HTKKFile.ColumnLettersToIndex("AT");
                }
                string message = HTKKFile.GetMessage("0060");
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                // The file check is repeated on every row. When the file is missing, no cell is
                // changed and warningLevel stays 0, so the tab is reset to white.
                for (int i = 1; i < sheetInfo.StaticCells.Count; i++)
                {
                    if (!File.Exists(pathDataFileOld[0]))
                    {
                        continue;
                    }
                    if (sheetIndex == 4)
                    {
                        // Locked cells are skipped entirely, so a column that a checkbox keeps
                        // locked is never marked or cleared.
                        if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == inputColumnP && !sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, inputColumnP - 1].Locked)
                        {
                            // GetValueCustom takes the template's one-based RowIndex and the
                            // one-based column unchanged, while Cells needs -1 on both.
                            string valueCustom = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex, inputColumnP, "NumberCellType");
                            object value = sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, referenceColumnAS - 1].Value;
                            // For example, with isCheck true, P20 of 1500 against AS20 of 1200
                            // marks P20 yellow, while equal values remove the mark. With isCheck
                            // false, every unlocked P cell is marked even when its values match.
                            if (ConvertHelpers.ConvertToDouble(valueCustom) != ConvertHelpers.ConvertToDouble(value) || !isCheck)
                            {
                                // A pink cell keeps its pink mark and does not raise the level, so
                                // an error from another check is not downgraded to a warning.
                                if (sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, inputColumnP - 1].BackColor != Color.Pink)
                                {
                                    warningLevel = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, inputColumnP - 1, message);
                                }
                            }
                            else
                            {
                                // The mark is removed even when the cell is pink, so a matching
                                // value clears a mark that another check had set.
                                HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, inputColumnP - 1);
                            }
                        }
                        // Applies the same comparison to column T against AT.
                        if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == inputColumnT && !sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, inputColumnT - 1].Locked)
                        {
                            string valueCustom2 = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex, inputColumnT, "NumberCellType");
                            object value2 = sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, referenceColumnAT - 1].Value;
                            if (ConvertHelpers.ConvertToDouble(valueCustom2) != ConvertHelpers.ConvertToDouble(value2) || !isCheck)
                            {
                                if (sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, inputColumnT - 1].BackColor != Color.Pink)
                                {
                                    warningLevel = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, inputColumnT - 1, message);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, inputColumnT - 1);
                            }
                        }
                        continue;
                    }
                    // For sheets 0 to 3, the input column W or K is compared with AC or M on the
                    // same row.
                    if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == inputColumn && !sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, inputColumn - 1].Locked)
                    {
                        string valueCustom3 = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex, inputColumn, "NumberCellType");
                        object value3 = sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, referenceColumn - 1].Value;
                        // Any difference, even a fraction after conversion to double, counts as a
                        // mismatch.
                        if (ConvertHelpers.ConvertToDouble(valueCustom3) != ConvertHelpers.ConvertToDouble(value3) || !isCheck)
                        {
                            if (sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, inputColumn - 1].BackColor != Color.Pink)
                            {
                                warningLevel = 1;
                                HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, inputColumn - 1, message);
                            }
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, inputColumn - 1);
                        }
                    }
                }
                // warningLevel is only ever set to 0 or 1 in this method. A yellow warning therefore does
                // not replace a pink tab, and a clean pass turns the tab white.
                if (warningLevel == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                {
                    return;
                }
                if (warningLevel == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                {
                    return;
                }
                if (warningLevel == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                {
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                }
                else if (warningLevel == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                {
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                }
                else if (warningLevel == 0)
                {
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After an XML import, copies TTinChung.mstDLyThue into the cell on sheet 0 that G_10
        /// points to, replacing whatever value that cell held.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                sheetView.Cells[GeneralFunctions.ArrayCellId("G_10")[1], GeneralFunctions.ArrayCellId("G_10")[0]].Value = TTinChung.mstDLyThue;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
