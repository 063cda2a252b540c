/*
 * Drives a three-sheet spreadsheet form. It locks and unlocks input columns, copies prior-year
 * figures from an earlier data file into the current sheet, and colours sheet tabs by warning
 * level. AutoBindData_N prepares each sheet and, when that sheet's checkbox is ticked, calls
 * getSoKyTruoc. ButtonClick_N reacts to clicks on the same checkbox or on a second unlock
 * checkbox. getSoKyTruoc and checkSoNamTruoc both take the old file's path from getPathDataFileOld
 * and share one column layout: R, W and AC on sheets 0 and 2, and J, K and M on sheet 1.
 */
using System;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state. Every method works on the FpSpread and info objects passed in, reaches
    /// sheets by the fixed indexes 0, 1 and 2, and mixes zero-based spread coordinates with
    /// one-based template coordinates.
    /// </summary>
    public class FinancialStatementForm3
    {
        #region Indicators
        /// <summary>
        /// Prepares sheet 0 by locking column P. If the D_16 checkbox is ticked, it also pulls
        /// prior-year figures in read mode, which fills only column AC and leaves W as it is.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo )
        {
            try
            {
                SheetView sheetViewActive=winFpSpread.Sheets[0];
                // Row is the zero-based spread index, so this covers one-based rows 42 to 81.
                // Zero-based row 67 is skipped and keeps whatever lock state the template gave it.
                for (int row = 41; row <= 80; row++)
                {
                    if (row == 67)
                    {

                    }
                    else
                    {
                        // ColumnLettersToIndex returns a one-based index, so 1 is subtracted to
                        // get the spread's zero-based column: P gives 16, and column 15 is locked.
                        sheetViewActive.Cells[row, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                    }
                    
                }
                    // ArrayCellId yields [column, row] as zero-based spread coordinates, as the
                    // Cells[row, col] use in AutoBindData_1 shows. GetValueCustom is given them
                    // one-based, hence the +1 on each.
                    int[] iArrCell = GeneralFunctions.ArrayCellId("D_16");
                    string strVal = GeneralFunctions.GetValueCustom(sheetViewActive, iArrCell[1] + 1, iArrCell[0] + 1, "2");
                    // Convert.ToBoolean returns false for a null string and throws for text other
                    // than true or false; the catch below logs any throw and passes it on.
                    if (Convert.ToBoolean(strVal))
                    {
                        // isReadDataFile true keeps column W from being overwritten with the old
                        // value. isCheckLayDl true lets the old file be read if it exists.
                        getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, true, true,true);
                    }
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and then passed on to the
                // caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Prepares sheet 1. It clears the D_13 unlock checkbox, locks column I, and, if D_11 is
        /// ticked, reads the prior-year file in read mode.
        /// </summary>
        public void AutoBindData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo )
        {
            try
            {
                // D_13 is reset to false before the lock loop so the checkbox matches the locked
                // state the loop produces. ButtonClick_1 unlocks the column again when D_13 is
                // ticked.
                winFpSpread.Sheets[1].Cells[GeneralFunctions.ArrayCellId("D_13")[1], GeneralFunctions.ArrayCellId("D_13")[0]].Value = false;

                SheetView sheetViewActive = winFpSpread.Sheets[1];
                // Zero-based rows 21 to 39 are all locked, with no rows skipped, unlike the gaps
                // left on sheets 0 and 2.
                for (int row = 21; row <= 39; row++)
                {
                    sheetViewActive.Cells[row, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = true;
                }
                int[] iArrCell = GeneralFunctions.ArrayCellId("D_11");
                string strVal = GeneralFunctions.GetValueCustom(sheetViewActive, iArrCell[1] + 1, iArrCell[0] + 1, "2");
                if (Convert.ToBoolean(strVal))
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1,true, true, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same sequence for sheet 2: D_35 is cleared, column P is locked, then D_34
        /// decides whether the prior-year read runs.
        /// </summary>
        public  void AutoBindData_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo )
        {
            try
            {
                winFpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;

                SheetView sheetViewActive = winFpSpread.Sheets[2];
                for (int row = 39; row <= 64; row++)
                {
                    // Zero-based rows 51 and 57 are skipped and keep their template lock state.
                    if (row == 51 || row == 57)
                    {
                    }
                    else
                    {
                        sheetViewActive.Cells[row, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                    }
                    
                }
                int[] iArrCell = GeneralFunctions.ArrayCellId("D_34");
                string strVal = GeneralFunctions.GetValueCustom(sheetViewActive, iArrCell[1] + 1, iArrCell[0] + 1, "2");
                if (Convert.ToBoolean(strVal))
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, true,true, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        /// <summary>
        /// Turns a positive value negative when the cell's name appears in soAmDuong. iRow and iCol
        /// are one-based: the name is the column letters, an underscore and the row (column C, row
        /// 12 gives C_12), and 1 is subtracted from both to reach the cell on the active sheet.
        /// </summary>
        public static void NhapAmDuong(string soAmDuong,FarPoint.Win.Spread.FpSpread winFpSpread, long iRow, long iCol)
        {
            string cellCheck = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
            // The lookarounds make the name stand alone. With soAmDuong "C_12,D_5", C_1 does not
            // match inside C_12, and C_12 does not match inside AC_12. Zero and negative values
            // are left alone, so a second call does not flip the sign back.
            if (Regex.IsMatch(soAmDuong, "(?<![A-Za-z0-9_])" + Regex.Escape(cellCheck) + "(?![A-Za-z0-9_])") && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
            {
                // With 250 in C_12 and C_12 listed in soAmDuong, the cell becomes -250.
                winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
            }
        }
        #region Cell Change
        /// <summary>
        /// The three CellChange handlers have empty bodies, so editing a cell on any of the three
        /// sheets triggers nothing here.
        /// </summary>
        public static void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }
        public static void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }
        public static void CellChange_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }
        #endregion

        #region Button Click
        /// <summary>
        /// Handles a click on sheet 0. idxRow and idxCol are zero-based and compared directly with
        /// ArrayCellId's output. Both checkbox values are read before the comparisons, so they are
        /// fetched on every click even when neither cell was hit.
        /// </summary>
        public  void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            SheetView sheetViewActive = winFpSpread.Sheets[0];

            int[] iArrCell = GeneralFunctions.ArrayCellId("D_16");
            string strVal = GeneralFunctions.GetValueCustom(sheetViewActive, iArrCell[1] + 1, iArrCell[0] + 1, "2");
            // A click on D_16 reruns the prior-year fetch in write mode. If ticked, the file's
            // column R values go into both W and AC. If unticked, W is set to 0 on each template
            // row of column R and AC is left as it was.
            if (idxCol == iArrCell[0] && idxRow == iArrCell[1])
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(strVal), true);
            }

            int[] iArrCellBSung = GeneralFunctions.ArrayCellId("D_22");
            string strValBSung = GeneralFunctions.GetValueCustom(sheetViewActive, iArrCellBSung[1] + 1, iArrCellBSung[0] + 1, "2");
            // A click on D_22 toggles editing of column P: ticked unlocks the cells and unticked
            // locks them.
            if (idxCol == iArrCellBSung[0] && idxRow == iArrCellBSung[1])
            {
                for (int row = 41; row <= 80; row++)
                {
                    // row+1 turns 67 into a one-based row number, so zero-based row 66 is the one
                    // whose lock state is left untouched.
                    if (new List<int> {  67}.Contains(row+1))
                    {
                    }
                    else
                    {
                        sheetViewActive.Cells[row, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(strValBSung);
                    }
                }
            }
        }

        public void ButtonClick_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            SheetView sheetViewActive = winFpSpread.Sheets[1];

            int[] iArrCell = GeneralFunctions.ArrayCellId("D_11");
            string strVal = GeneralFunctions.GetValueCustom(sheetViewActive, iArrCell[1]  + 1, iArrCell[0]  + 1, "2");
            if (idxCol == iArrCell[0] && idxRow == iArrCell[1] )
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(strVal), true);
            }

            int[] iArrCellTongSo = GeneralFunctions.ArrayCellId("D_13");
            string strValTongSo = GeneralFunctions.GetValueCustom(sheetViewActive, iArrCellTongSo[1] + 1, iArrCellTongSo[0] + 1, "2");
            if (idxCol == iArrCellTongSo[0] && idxRow == iArrCellTongSo[1])
            {
                for (int row = 21; row <= 39; row++)
                {
                    sheetViewActive.Cells[row, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(strValTongSo);
                }
            }
        }

        /// <summary>
        /// Sheet 2 counterpart: D_34 drives the prior-year fetch into W and AC, and D_35 toggles
        /// editing of column P.
        /// </summary>
        public void ButtonClick_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            SheetView sheetViewActive = winFpSpread.Sheets[2];

            int[] iArrCell = GeneralFunctions.ArrayCellId("D_34");
            string strVal = GeneralFunctions.GetValueCustom(sheetViewActive, iArrCell[1] + 1, iArrCell[0] + 1, "2");
            if (idxCol == iArrCell[0] && idxRow == iArrCell[1])
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(strVal), true);
            }

            int[] iArrCellBSung = GeneralFunctions.ArrayCellId("D_35");
            string strValBSung = GeneralFunctions.GetValueCustom(sheetViewActive, iArrCellBSung[1] + 1, iArrCellBSung[0] + 1, "2");
            if (idxCol == iArrCellBSung[0] && idxRow == iArrCellBSung[1])
            {
                for (int row = 39; row <= 64; row++)
                {
                    // row+1 makes 51 and 57 one-based row numbers, so zero-based rows 50 and 56
                    // keep their lock state.
                    if (new List<int> { 51, 57 }.Contains(row+1))
                    {
                    }
                    else
                    {
                        sheetViewActive.Cells[row, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(strValBSung);
                    }
                }
            }
        }

        #endregion

        #region Function

        #region Interview Data File
        /// <summary>
        /// Copies prior-year values from an earlier data file into the sheet. Static cells of the
        /// old file in the source column (R, or J on sheet 1) are matched by row, and each value
        /// goes into the same row of AC (or M). It also goes into W (or K) when isReadDataFile is
        /// false. When the file is missing or isCheckLayDl is false, only W or K is zeroed, and
        /// only outside read mode. Failures are logged and not rethrown.
        /// </summary>
        private void getSoKyTruoc(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                //Duong dan file
                List<string> paths = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                // Only the first path is used. If getPathDataFileOld failed before adding one, the
                // list is empty, this index throws, and the catch below only logs it.
                string path = paths[0];
                string pathNam = path;
                SheetView sheetViewActive = winFpSpread.Sheets[sheetIndex];

                int C07 = 0;
                int VND_BBCK = 0;
                int VND_BBNK = 0;
                // Template column indexes are one-based, so these values match
                // CellTemplate.ColIndex directly and need -1 only when used on the spread. Any
                // sheetIndex other than 0 to 2 leaves all three at 0.
                if (sheetIndex == 0 || sheetIndex == 2)
                {
                     C07 = HTKKFile.ColumnLettersToIndex("R");
                     VND_BBCK = HTKKFile.ColumnLettersToIndex("W");
                     VND_BBNK = HTKKFile.ColumnLettersToIndex("AC"); 
                }
                if (sheetIndex == 1)
                {
                    pathNam = path;
                     C07 = HTKKFile.ColumnLettersToIndex("J");       
                     VND_BBCK = HTKKFile.ColumnLettersToIndex("K");
                     VND_BBNK = HTKKFile.ColumnLettersToIndex("M"); 
                }
                // With isReadDataFile true and no file, the else branch writes nothing, so
                // AutoBindData calls leave the sheet untouched in that case.
                if (File.Exists(pathNam) && isCheckLayDl)
                {
                    // RowIndex values from the old file are applied unchanged, as one-based rows,
                    // to the current sheet.
                    HTKKCMCSheetInfo ToKhaiInfoOld = new HTKKCMCSheetInfo();
                    ToKhaiInfoOld.GetDetailSheetInfo(pathNam);

                    // The loop starts at 1, so the static cell at index 0 is never copied.
                    for (int k = 1; k < ToKhaiInfoOld.StaticCells.Count; k++)
                    {
                        if (ToKhaiInfoOld.StaticCells[k].CellTemplate.ColIndex == C07)
                        {
                            // The stored value is converted to a number. A file cell in one-based
                            // row 45, column R, holding 1200 writes 1200 into zero-based row 44 of
                            // AC.
                            sheetViewActive.Cells[ToKhaiInfoOld.StaticCells[k].CellTemplate.RowIndex - 1, VND_BBNK - 1].Value = ConvertHelpers.ConvertToDouble(ToKhaiInfoOld.StaticCells[k].Value);
                            if (!isReadDataFile)
                            {
                                // W (or K) is overwritten only outside read mode, that is, from a
                                // button click, so AutoBindData calls keep whatever W or K already
                                // holds.
                                sheetViewActive.Cells[ToKhaiInfoOld.StaticCells[k].CellTemplate.RowIndex - 1, VND_BBCK - 1].Value = ConvertHelpers.ConvertToDouble(ToKhaiInfoOld.StaticCells[k].Value);
                            }
                        }
                    }
                }
                else
                {
                    // The current template's static cells are walked here, only to find which rows
                    // belong to the source column.
                    for (int k = 1; k < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; k++)
                    {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[k].CellTemplate.ColIndex == C07)
                            {
                                if (!isReadDataFile)
                                {
                                    // Zeroes W (or K) on each source-column row, clearing values
                                    // that an earlier fetch copied in. AC or M is not cleared.
                                    sheetViewActive.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[k].CellTemplate.RowIndex - 1, VND_BBCK - 1].Value = 0;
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
        #endregion
       
        #endregion

        #region Validate
        /// <summary>
        /// Runs the per-sheet validators, then colours each tab from levelWarning: 2 gives Pink, 1
        /// gives Yellow only when the tab is White, 0 gives White, and any other value changes
        /// nothing. Each Validate_N first resets its tab to White, so a level 1 sheet turns Yellow
        /// here, and a Pink tab is never downgraded to Yellow.
        /// </summary>
        public void isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // SheetInfos must hold at least three entries. A null entry only skips that
                // sheet's validator.
                if (ToKhaiInfo.SheetInfos[0] != null) Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo );
                if (ToKhaiInfo.SheetInfos[1] != null) Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo );
                if (ToKhaiInfo.SheetInfos[2] != null) Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo );
                // Keys are TabStrip indexes. With {0:1, 2:2} after validation, tab 0 goes from
                // White to Yellow and tab 2 becomes Pink.
                foreach (KeyValuePair<int, int> kvp in levelWarning)
                {
                    int SheetIndex = kvp.Key;
                    int Level = kvp.Value;
                    if (Level == 2 && winFpSpread.TabStrip[SheetIndex].BackColor == System.Drawing.Color.Pink)
                    {
                        continue;
                    }
                    if (Level == 1 && winFpSpread.TabStrip[SheetIndex].BackColor == System.Drawing.Color.Yellow)
                    {
                        continue;
                    }

                    // Tabs already at the requested colour were skipped above, so this only
                    // changes a tab that differs, for example Yellow to Pink at level 2.
                    if (Level == 2 && winFpSpread.TabStrip[SheetIndex].BackColor != System.Drawing.Color.Pink)
                        winFpSpread.TabStrip[SheetIndex].BackColor = System.Drawing.Color.Pink;
                    else
                        if (Level == 1 && winFpSpread.TabStrip[SheetIndex].BackColor == System.Drawing.Color.White)
                    {
                        winFpSpread.TabStrip[SheetIndex].BackColor = System.Drawing.Color.Yellow;
                    }
                    else
                        if (Level == 0)
                    {
                        winFpSpread.TabStrip[SheetIndex].BackColor = System.Drawing.Color.White;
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
        /// Level is fixed at 0 and never raised, so the ladder below always reaches its last branch
        /// and sets tab 0 White; the Pink and Yellow branches cannot run.
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo )
        {
            try
            {
                int SheetIndex = 0;
                int Level = 0;
                //Kiem tra cho sheets
                SheetView sheetViewActive = winFpSpread.Sheets[0];

                if (Level == 2 && winFpSpread.TabStrip[SheetIndex].BackColor == System.Drawing.Color.Pink)
                {
                    return;
                }
                if (Level == 1 && winFpSpread.TabStrip[SheetIndex].BackColor == System.Drawing.Color.Yellow)
                {
                    return;
                }
                if (Level == 2 && winFpSpread.TabStrip[SheetIndex].BackColor != System.Drawing.Color.Pink)
                    winFpSpread.TabStrip[SheetIndex].BackColor = System.Drawing.Color.Pink;
                else
                    if (Level == 1 && winFpSpread.TabStrip[SheetIndex].BackColor == System.Drawing.Color.White)
                    winFpSpread.TabStrip[SheetIndex].BackColor = System.Drawing.Color.Yellow;
                else
                        if (Level == 0)
                    winFpSpread.TabStrip[SheetIndex].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Works the same as Validate_0 for tab 1: Level stays 0, so the tab is set White.
        /// </summary>
        public void Validate_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo )
        {
            try
            {
                int SheetIndex = 1;
                int Level = 0;
                //Kiem tra cho sheets
                SheetView sheetViewActive = winFpSpread.Sheets[1];
                if (Level == 2 && winFpSpread.TabStrip[SheetIndex].BackColor == System.Drawing.Color.Pink)
                {
                    return;
                }
                if (Level == 1 && winFpSpread.TabStrip[SheetIndex].BackColor == System.Drawing.Color.Yellow)
                {
                    return;
                }
                if (Level == 2 && winFpSpread.TabStrip[SheetIndex].BackColor != System.Drawing.Color.Pink)
                    winFpSpread.TabStrip[SheetIndex].BackColor = System.Drawing.Color.Pink;
                else
                    if (Level == 1 && winFpSpread.TabStrip[SheetIndex].BackColor == System.Drawing.Color.White)
                    winFpSpread.TabStrip[SheetIndex].BackColor = System.Drawing.Color.Yellow;
                else
                        if (Level == 0)
                    winFpSpread.TabStrip[SheetIndex].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Works the same as Validate_0 for tab 2: Level stays 0, so the tab is set White.
        /// </summary>
        public void Validate_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo )
        {
            try
            {
                int SheetIndex = 2;
                int Level = 0;
                //Kiem tra cho sheets
                SheetView sheetViewActive = winFpSpread.Sheets[2];
                if (Level == 2 && winFpSpread.TabStrip[SheetIndex].BackColor == System.Drawing.Color.Pink)
                {
                    return;
                }
                if (Level == 1 && winFpSpread.TabStrip[SheetIndex].BackColor == System.Drawing.Color.Yellow)
                {
                    return;
                }
                if (Level == 2 && winFpSpread.TabStrip[SheetIndex].BackColor != System.Drawing.Color.Pink)
                    winFpSpread.TabStrip[SheetIndex].BackColor = System.Drawing.Color.Pink;
                else
                    if (Level == 1 && winFpSpread.TabStrip[SheetIndex].BackColor == System.Drawing.Color.White)
                    winFpSpread.TabStrip[SheetIndex].BackColor = System.Drawing.Color.Yellow;
                else
                        if (Level == 0)
                    winFpSpread.TabStrip[SheetIndex].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
       
        #endregion

        #region Validate Function

        #region Set bien so ky truoc
        /// <summary>
        /// Builds the prior-year file path: DATAFILES, the mst folder and the sheet's DataFile.
        /// When both period dates are present, it appends the previous year, both dates shifted
        /// back a year with the slashes dropped, and the version with dots and underscores removed,
        /// then .xml. Nam 2023, TuNgay 01/01/2023 and DenNgay 31/12/2023 give
        /// _2022_01012022_31122022_, then the version and .xml.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> path = new List<string>();
            try
            {
 
                string pathCurrent = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile; 

                string datePeriodPrevious = "";
                string datePeriodNextPrevious = "";

                // Without both dates, the base path is returned with no suffix and no extension.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    path.Add(pathCurrent);
                    return path;
                }
                // Only the third part is parsed and decremented, and a non-numeric year becomes 0,
                // giving -1. A date with fewer than two slashes throws here, so the list comes
                // back empty.
                datePeriodPrevious = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1);
                datePeriodNextPrevious = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1);

                // Nam is decremented separately from the dates, so the year segment follows Nam,
                // not TuNgay.
                pathCurrent = pathCurrent + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + datePeriodPrevious + "_" + datePeriodNextPrevious + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                path.Add(pathCurrent);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

            }
            return path;
        }
        #endregion

        #region Bo qua ngung
        /// <summary>
        /// Compares each editable W (or K) cell with the prior-year value in AC (or M) on the same
        /// row. Cells that differ are marked yellow, with a message taken from the last sheet, and
        /// cells that match have their mark cleared. The tab is then coloured from the result.
        /// </summary>
        private void checkSoNamTruoc(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                int indexColorCell = 0;
                SheetView sheetViewActive = winFpSpread.Sheets[sheetIndex];

                //Duong dan file
                List<string> paths = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);

                int C07 = 0;
                int VND_BBCK = 0;
                int VND_BBNK = 0;
                if (sheetIndex == 0)
                {
                    C07 = HTKKFile.ColumnLettersToIndex("R");
                    VND_BBCK = HTKKFile.ColumnLettersToIndex("W");
                    VND_BBNK = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 2)
                {
                    C07 = HTKKFile.ColumnLettersToIndex("R");
                    VND_BBCK = HTKKFile.ColumnLettersToIndex("W");
                    VND_BBNK = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    C07 = HTKKFile.ColumnLettersToIndex("J");
                    VND_BBCK = HTKKFile.ColumnLettersToIndex("K");
                    VND_BBNK = HTKKFile.ColumnLettersToIndex("M");
                }
                // Text for the yellow mark comes from the last sheet, zero-based row 23, column E.
                string txtCell = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                HTKKCMCSheetInfo ToKhaiInfoCurrent = ToKhaiInfo.SheetInfos[sheetIndex];
                #region 3.
                for (int k = 1; k < ToKhaiInfoCurrent.StaticCells.Count; k++)
                {
                    // File.Exists is checked for every static cell. If the file is missing, every
                    // cell is skipped, indexColorCell stays 0 and the tab ends White.
                    if (File.Exists(paths[0]))
                    {
                        if (ToKhaiInfoCurrent.StaticCells[k].CellTemplate.ColIndex == VND_BBCK)
                        {
                            // Locked cells are skipped entirely, so they are neither marked nor
                            // cleared.
                            if (!sheetViewActive.Cells[ToKhaiInfoCurrent.StaticCells[k].CellTemplate.RowIndex - 1, VND_BBCK - 1].Locked)
                            {
                                // GetValueCustom takes one-based coordinates here, matching the
                                // template's RowIndex and the one-based VND_BBCK.
                                string val = GeneralFunctions.GetValueCustom(sheetViewActive, ToKhaiInfoCurrent.StaticCells[k].CellTemplate.RowIndex, VND_BBCK, "NumberCellType");
                                object ValNam = sheetViewActive.Cells[ToKhaiInfoCurrent.StaticCells[k].CellTemplate.RowIndex - 1, VND_BBNK - 1].Value;
                                // W holding 1000 against AC holding 1200 with isCheck true marks
                                // the W cell yellow. With isCheck false, every unlocked cell goes
                                // to the else branch and loses its mark even when the values
                                // differ.
                                if (ConvertHelpers.ConvertToDouble(val) != ConvertHelpers.ConvertToDouble(ValNam) && isCheck)
                                {
                                    // A cell that is already Pink keeps its colour and does not
                                    // set indexColorCell.
                                    if (sheetViewActive.Cells[ToKhaiInfoCurrent.StaticCells[k].CellTemplate.RowIndex - 1, VND_BBCK - 1].BackColor != System.Drawing.Color.Pink)
                                    {
                                        indexColorCell = 1;
                                        HTKKFile.SetNodeBackGroundYellow(sheetViewActive, ToKhaiInfoCurrent.StaticCells[k].CellTemplate.RowIndex - 1, VND_BBCK - 1, txtCell);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetViewActive, ToKhaiInfoCurrent.StaticCells[k].CellTemplate.RowIndex - 1, VND_BBCK - 1, false);
                                }
                            }
                        }
                    }
                }
                #endregion

                // indexColorCell only ever becomes 0 or 1, so the Pink branches never run. A value
                // of 1 turns a White tab Yellow, and 0 resets the tab to White.
                if (indexColorCell == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.Pink)
                {
                    return;
                }
                if (indexColorCell == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.Yellow)
                {
                    return;
                }
                if (indexColorCell == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != System.Drawing.Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                else
                    if (indexColorCell == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                else
                        if (indexColorCell == 0)
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion 
        #endregion
    }
}
