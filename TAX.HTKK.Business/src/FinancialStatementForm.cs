/*
 * Runs a three-sheet FarPoint Spread form. Checkbox clicks lock or unlock cell ranges and pull
 * figures from an earlier data file. Cell edits force listed cells negative or rebuild the AF/AK
 * formulas, and validation colours cells and sheet tabs. The ButtonClick_n handlers send data
 * requests to getSoKyTruoc, which asks getPathDataFileOld for a file path built with
 * PeriodInfo.Nam and the last '/'-part of each period bound reduced by one. It copies each
 * source-column value into a reference column and, unless isReadDataFile is set, into an editable
 * column. Later the Validate_n methods call checkSoNamTruoc, which compares those two columns and
 * paints changed unlocked cells yellow. State passes between methods only through cell values,
 * locks and tab colours: pink (level 2) outranks yellow (level 1), and white (level 0) clears.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{                  
    /// <summary>
    /// Two coordinate conventions meet here. GeneralFunctions.ArrayCellId returns [column, row] as
    /// zero-based indices that go straight into Cells[row, column]. GetValueCustom, CellChange_n,
    /// NhapAmDuong and the CellTemplate indices all use one-based numbers, so each crossing adds or
    /// subtracts 1.
    /// </summary>
    public class FinancialStatementForm
    {
        private HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();

        /// <summary>
        /// Zero-based index of column P. ColumnLettersToIndex is treated as one-based throughout
        /// this class, since every Cells access subtracts 1 from it. CellChange_2 compares these
        /// properties with iCol - 1.
        /// </summary>
        static int idxCol_P
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("P") - 1;
            }
        }

        /// <summary>
        /// Zero-based index of column T, one of the four input columns watched by CellChange_2.
        /// </summary>
        static int idxCol_T
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("T") - 1;
            }
        }

        /// <summary>
        /// Zero-based index of column X, an input column in the CellChange_2 formulas.
        /// </summary>
        static int idxCol_X
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("X") - 1;
            }
        }

        /// <summary>
        /// Zero-based index of column AB, an input column in the CellChange_2 formulas.
        /// </summary>
        static int idxCol_AB
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AB") - 1;
            }
        }

        /// <summary>
        /// Zero-based index of column AF, which receives formulaCol5 in CellChange_2.
        /// </summary>
        static int idxCol_AF
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AF") - 1;
            }
        }

        /// <summary>
        /// Zero-based index of column AK, which receives formulaCol6 in CellChange_2.
        /// </summary>
        static int idxCol_AK
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AK") - 1;
            }
        }

        //<summary>
        //Auto bind data to spreadsheet
        //</summary>
        //<returns></returns>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView Sheet = winFpSpread.Sheets[0];

                // ArrayCellId gives zero-based [column, row], so both get +1 before going to
                // GetValueCustom, which takes one-based coordinates.
                int[] arrCellIdNam = GeneralFunctions.ArrayCellId("D_12");
                var noChungTu = GeneralFunctions.GetValueCustom(Sheet, arrCellIdNam[1] + 1, arrCellIdNam[0] + 1, "2");
                // Row index 11 is spreadsheet row 12 of column R. It is editable only while D_12
                // holds true, as in ButtonClick_0, but any text already in the cell is kept here
                // rather than cleared.
                Sheet.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(noChungTu);

                // Checkbox D_20 always starts unticked. It controls the lock on column P of sheet
                // 0 through ButtonClick_0.
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("D_20")[1], GeneralFunctions.ArrayCellId("D_20")[0]].Value = false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        //<summary>
        //Auto bind data to spreadsheet
        //</summary>
        //<returns></returns>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {               
                // Only the D_12 checkbox value of sheet 1 is reset. The column-I lock loop in
                // ButtonClick_1 runs only when that cell is clicked, so the current lock state of
                // rows 22 to 40 is left as it is.
                winFpSpread.Sheets[1].Cells[GeneralFunctions.ArrayCellId("D_12")[1], GeneralFunctions.ArrayCellId("D_12")[0]].Value = false;                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        //<summary>
        //Auto bind data to spreadsheet
        //</summary>
        //<returns></returns>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        
        /// <summary>
        /// Click handler for sheet 0. idxRow and idxCol are zero-based and compared directly with
        /// ArrayCellId results, so each branch fires only for its own cell (D_12, D_20 or D_14). A
        /// click elsewhere just reads the three values and changes nothing.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView Sheet = winFpSpread.Sheets[0];

                int[] arrCellIdLayDuLieu = GeneralFunctions.ArrayCellId("D_14");
                int[] arrCellIdChungTuGoc = GeneralFunctions.ArrayCellId("D_20");
                int[] arrCellIdNam = GeneralFunctions.ArrayCellId("D_12");
                var noChungTu = GeneralFunctions.GetValueCustom(Sheet, arrCellIdNam[1] + 1, arrCellIdNam[0] + 1, "2");

                if (idxCol == arrCellIdNam[0] && idxRow == arrCellIdNam[1])
                {
                    // When D_12 reads false, R12 is locked and its text cleared, so a value typed
                    // earlier does not stay in a cell the user can no longer edit. When true, R12
                    // unlocks and keeps its text.
                    Sheet.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(noChungTu);
                    if (!Convert.ToBoolean(noChungTu))
                        Sheet.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "";
                }

                var layDuLieu = GeneralFunctions.GetValueCustom(Sheet, arrCellIdLayDuLieu[1] + 1, arrCellIdLayDuLieu[0] + 1, "2");
                var chungTuGoc = GeneralFunctions.GetValueCustom(Sheet, arrCellIdChungTuGoc[1] + 1, arrCellIdChungTuGoc[0] + 1, "2");

                //khoa mở dữ liệu cho fsheet 0
                if (idxCol == arrCellIdChungTuGoc[0] && idxRow == arrCellIdChungTuGoc[1])
                {
                    // Zero-based rows 39 to 91 are spreadsheet rows 40 to 92 of column P. They
                    // become editable when D_20 is true and locked when false.
                    for (int i = 39; i < 92; i++)
                    {
                        // Index 67 (spreadsheet row 68) is skipped, so its lock state never
                        // follows this checkbox.
                        if (i == 67)
                            continue;
                        
                        Sheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(chungTuGoc);
                    }
                }

                if (idxCol == arrCellIdLayDuLieu[0] && idxRow == arrCellIdLayDuLieu[1])
                {
                    // Sheet 0, isReadDataFile false. A ticked D_14 with an existing earlier file
                    // fills both AC and W from column R. Otherwise the W cells of rows that carry
                    // an R template cell are set to 0.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(layDuLieu), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Click handler for sheet 1. D_12 drives the lock of column I, and D_10 drives
        /// getSoKyTruoc. Coordinates are zero-based, as in ButtonClick_0.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView Sheet = winFpSpread.Sheets[1];

                int[] arrCellIdLayDuLieu = GeneralFunctions.ArrayCellId("D_10");
                int[] arrCellIdChungTuGoc = GeneralFunctions.ArrayCellId("D_12");

                var layDuLieu = GeneralFunctions.GetValueCustom(Sheet, arrCellIdLayDuLieu[1] + 1, arrCellIdLayDuLieu[0] + 1, "2");
                var chungTuGoc = GeneralFunctions.GetValueCustom(Sheet, arrCellIdChungTuGoc[1] + 1, arrCellIdChungTuGoc[0] + 1, "2");
                //khoa mở dữ liệu cho fsheet 1
                if (idxCol == arrCellIdChungTuGoc[0] && idxRow == arrCellIdChungTuGoc[1])
                {
                    for (int i = 21; i < 40; i++)
                    {
                        Sheet.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(chungTuGoc);
                    }
                }

                if (idxCol == arrCellIdLayDuLieu[0] && idxRow == arrCellIdLayDuLieu[1])
                {
                    // Sheet 1: with a ticked D_10 and an existing file, column J fills M and K.
                    // Otherwise K is zeroed for rows that carry a J template cell.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(layDuLieu), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Click handler for sheet 2. It has no lock checkbox; only C_34 triggers getSoKyTruoc.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView Sheet = winFpSpread.Sheets[2];
                int[] arrCellIdLayDuLieu = GeneralFunctions.ArrayCellId("C_34");

                var layDuLieu = GeneralFunctions.GetValueCustom(Sheet, arrCellIdLayDuLieu[1] + 1, arrCellIdLayDuLieu[0] + 1, "2");

                if (idxCol == arrCellIdLayDuLieu[0] && idxRow == arrCellIdLayDuLieu[1])
                {
                    // Sheet 2 maps two sources: AK fills AT and T, and AF fills AS and P. When
                    // C_34 is unticked or the file is missing, T and P are zeroed instead.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(layDuLieu), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// iRow and iCol are one-based. The method reads and writes ActiveSheet, not a sheet chosen
        /// by index, so callers must make sure the intended sheet is active.
        /// </summary>
        public static void NhapAmDuong(string ctNhapAm, FpSpread winFpSpread, long iRow, long iCol)
        {
            // Builds the key in the list's format; for example column R, row 45 gives "R_45".
            string maSoCol = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();

            // The lookarounds demand that no letter, digit or underscore sits next to the key. So
            // "R_4" does not match inside "R_45", and "R_45" would not match inside "AR_45".
            // Regex.Escape keeps the key literal.
            if (Regex.IsMatch(ctNhapAm, "(?<![A-Za-z0-9_])" + Regex.Escape(maSoCol) + "(?![A-Za-z0-9_])") && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
            {
                // Only strictly positive values are negated, e.g. 500 becomes -500. Zero and
                // negative values pass through unchanged, so a later change event on the
                // now-negative value leaves it alone.
                winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * (-1);
            }
        }

        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Keys for columns R and W at rows 45, 52, 56, 59, 62 and 87, separated by
                // semicolons. NhapAmDuong matches whole keys, so the trailing semicolon does not
                // matter.
                string ctNhapAm = "R_45;W_45;R_52;W_52;R_56;W_56;R_59;W_59;R_62;W_62;R_87;W_87;";

                // NhapAmDuong works on ActiveSheet, so this guard keeps the sign rule on sheet 0.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    NhapAmDuong(ctNhapAm, winFpSpread, iRow, iCol);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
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
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Edit handler for sheet 2 with one-based iRow/iCol. An edit in P, T, X or AB on a listed
        /// row rewrites that row's AF and AK formulas. It writes to Sheets[2] whatever sheet is
        /// active.
        /// </summary>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var sheetView = winFpSpread.Sheets[2];

                // One-based row numbers with a tilde on each side. Wrapping iRow the same way
                // makes matches whole-number only: row 5 becomes "~5~" and does not hit "~50~".
                var ctTinhThue = "~50~63~64~65~98~106~107~108~109~110~111~112~113~115~116~117~118~124~125~126~127~128~129~130~131~158~159~";

                if (ctTinhThue.IndexOf("~" + iRow + "~") >= 0)
                {
                    // iCol is one-based, hence the -1 before comparing with the zero-based idxCol
                    // properties.
                    if (iCol - 1 == idxCol_P || iCol - 1 == idxCol_T 
                        || iCol - 1 == idxCol_X || iCol - 1 == idxCol_AB)
                    {
                        // {0} becomes the row number. With P=100, X=20, AB=30 and T=50 on row 98,
                        // AF gets 100+20-30-50 = 40. AK gets 50+30-20-100 = -40, clamped to 0. The
                        // two expressions are negatives of each other, so at most one of AF and AK
                        // is non-zero.
                        sheetView.Cells[(int)iRow - 1, idxCol_AF].Formula = string.Format(formulaCol5, iRow + "");

                        sheetView.Cells[(int)iRow - 1, idxCol_AK].Formula = string.Format(formulaCol6, iRow + "");
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike most handlers in this class, the exception is only logged and not
                // rethrown, so an edit never fails the caller.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the per-sheet checks, then applies levelWarning, which maps a tab index to a level
        /// of 0, 1 or 2. Since the map is applied last, it has the final say over colours the
        /// Validate_n calls set.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Each Validate_n runs only when its SheetInfos entry is non-null. checkSoNamTruoc
                // reads StaticCells from that entry.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null)
                    Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                foreach (KeyValuePair<int, int> levelItem in levelWarning)
                {
                    int sheetIndex = levelItem.Key;
                    int levelValue = levelItem.Value;

                    // Level 2 with an already pink tab, or level 1 with an already yellow tab,
                    // needs no change.
                    if (levelValue == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    {
                        continue;
                    }
                    else if (levelValue == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    {
                        continue;
                    }
                    else if (levelValue == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    {
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    }
                    else if (levelValue == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    }
                    else if (levelValue == 0)
                    {
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 0. It first runs the earlier-data comparison with D_14 as its switch, then
        /// requires R12 to be filled whenever D12 is ticked.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                var iSheetIndex = 0;

                SheetView Sheet = winFpSpread.Sheets[0];

                int[] arrCellIdLayDuLieu = GeneralFunctions.ArrayCellId("D_14");

                var layDuLieu = GeneralFunctions.GetValueCustom(Sheet, arrCellIdLayDuLieu[1] + 1, arrCellIdLayDuLieu[0] + 1, "2");

                // This comes first so a yellow tab set by the comparison is already in place when
                // the tab colour logic below runs.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, Convert.ToBoolean(layDuLieu));

                #region Check bắt buộc nhập đối với bảng kê

                int required = 0;

                SheetView sheetViewCheck = winFpSpread.Sheets[0];
                // One-based row 12 with columns R and D. The -1 adjustments below turn them into
                // zero-based cell indices.
                int idxRow = 12;
                int col = HTKKFile.ColumnLettersToIndex("R");
                int colCheck = HTKKFile.ColumnLettersToIndex("D");
                bool valueCheck = ConvertHelpers.ConvertToBool(sheetViewCheck.Cells[idxRow - 1, colCheck - 1].Value);
                
                if (valueCheck == true)
                {
                    // A ticked D12 with an empty R12 turns R12 pink with the message looked up for
                    // cell E_101 and raises required to 2. Any other case removes the cell's
                    // validation.
                    if (string.IsNullOrEmpty(sheetViewCheck.Cells[idxRow - 1, col - 1].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetViewCheck, idxRow - 1, col - 1, HTKKFile.GetMessage(sheetViewCheck, GeneralFunctions.ArrayCellId("E_101")), 0);
                        required = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetViewCheck, idxRow - 1, col - 1, false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetViewCheck, idxRow - 1, col - 1, false);
                }

                // required is 0 or 2 at this point. A value of 2 makes the tab pink. A value of 0
                // whitens the tab unless it is yellow, so a mismatch warning from checkSoNamTruoc
                // survives while a stale pink clears.
                if (required == 2 && winFpSpread.TabStrip[iSheetIndex].BackColor == Color.Pink)
                {
                    return;
                }
                if (required == 1 && winFpSpread.TabStrip[iSheetIndex].BackColor == Color.Yellow)
                {
                    return;
                }
                if (required == 2 && winFpSpread.TabStrip[iSheetIndex].BackColor != Color.Pink)
                {
                    winFpSpread.TabStrip[iSheetIndex].BackColor = Color.Pink;
                }
                else if (required == 1 && winFpSpread.TabStrip[iSheetIndex].BackColor == Color.White)
                {
                    winFpSpread.TabStrip[iSheetIndex].BackColor = Color.Yellow;
                }
                else if (required == 0 && winFpSpread.TabStrip[iSheetIndex].BackColor != Color.Yellow)
                {
                    winFpSpread.TabStrip[iSheetIndex].BackColor = Color.White;
                }

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 1 with D_10 as the comparison switch. levelWarning is never changed after
        /// it is set to 0, so of the colour branches only the last can run: the tab turns white
        /// unless it is already yellow.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int levelWarning = 0;

                var iSheetIndex = 1;

                SheetView Sheet = winFpSpread.Sheets[1];

                int[] arrCellIdLayDuLieu = GeneralFunctions.ArrayCellId("D_10");

                var layDuLieu = GeneralFunctions.GetValueCustom(Sheet, arrCellIdLayDuLieu[1] + 1, arrCellIdLayDuLieu[0] + 1, "2");

                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(layDuLieu));

                if (levelWarning == 2 && winFpSpread.TabStrip[iSheetIndex].BackColor == Color.Pink)
                {
                    return;
                }
                if (levelWarning == 1 && winFpSpread.TabStrip[iSheetIndex].BackColor == Color.Yellow)
                {
                    return;
                }
                if (levelWarning == 2 && winFpSpread.TabStrip[iSheetIndex].BackColor != Color.Pink)
                {
                    winFpSpread.TabStrip[iSheetIndex].BackColor = Color.Pink;
                }
                else if (levelWarning == 1 && winFpSpread.TabStrip[iSheetIndex].BackColor == Color.White)
                {
                    winFpSpread.TabStrip[iSheetIndex].BackColor = Color.Yellow;
                }
                else if (levelWarning == 0 && winFpSpread.TabStrip[iSheetIndex].BackColor != Color.Yellow)
                {
                    winFpSpread.TabStrip[iSheetIndex].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 2 with C_34 as the switch. As in Validate_1, levelWarning stays 0, so the
        /// tab ends white unless it is already yellow.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int levelWarning = 0;

                var iSheetIndex = 2;

                SheetView Sheet = winFpSpread.Sheets[2];

                int[] arrCellIdLayDuLieu = GeneralFunctions.ArrayCellId("C_34");

                var layDuLieu = GeneralFunctions.GetValueCustom(Sheet, arrCellIdLayDuLieu[1] + 1, arrCellIdLayDuLieu[0] + 1, "2");

                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(layDuLieu));

                if (levelWarning == 2 && winFpSpread.TabStrip[iSheetIndex].BackColor == Color.Pink)
                {
                    return;
                }
                if (levelWarning == 1 && winFpSpread.TabStrip[iSheetIndex].BackColor == Color.Yellow)
                {
                    return;
                }
                if (levelWarning == 2 && winFpSpread.TabStrip[iSheetIndex].BackColor != Color.Pink)
                {
                    winFpSpread.TabStrip[iSheetIndex].BackColor = Color.Pink;
                }
                else if (levelWarning == 1 && winFpSpread.TabStrip[iSheetIndex].BackColor == Color.White)
                {
                    winFpSpread.TabStrip[iSheetIndex].BackColor = Color.Yellow;
                }
                else if (levelWarning == 0 && winFpSpread.TabStrip[iSheetIndex].BackColor != Color.Yellow)
                {
                    winFpSpread.TabStrip[iSheetIndex].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region phần layr dữ liệu hồ sơ năm trước
        /// <summary>
        /// Fills one sheet from the earlier data file. callIsCheck is not read.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                List<string> arrPathDataFoder = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                // If getPathDataFileOld failed before adding a path, the list is empty, and this
                // index throws into the catch below.
                string dataPath = arrPathDataFoder[0];

                SheetView SheetView = winFpSpread.Sheets[sheetIndex];

                int column = 0;
                int column4 = 0;
                int column6 = 0;
                int column12 = 0;
                int column16 = 0;
                int column17_33 = 0;
                int column35 = 0;
                int column36 = 0;
                int column37 = 0;

                // Sheets 0 and 1 have one source column (R or J), one reference column (AC or M)
                // and one editable column (W or K). Any other index uses sheet 2's pairs: AK to
                // AT/T and AF to AS/P.
                if (sheetIndex == 0)
                {
                    column = HTKKFile.ColumnLettersToIndex("R");
                    column6 = HTKKFile.ColumnLettersToIndex("W");
                    column12 = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    column = HTKKFile.ColumnLettersToIndex("J");
                    column6 = HTKKFile.ColumnLettersToIndex("K");
                    column12 = HTKKFile.ColumnLettersToIndex("M");
                }
                else
                {
                    column16 = HTKKFile.ColumnLettersToIndex("P");
                    column17_33 = HTKKFile.ColumnLettersToIndex("T");
                    column35 = HTKKFile.ColumnLettersToIndex("AF");
                    column37 = HTKKFile.ColumnLettersToIndex("AK");
                    column36 = HTKKFile.ColumnLettersToIndex("AS");
                    column4 = HTKKFile.ColumnLettersToIndex("AT");
                }

                // Data is copied only when the file exists and the checkbox is ticked. Either
                // condition failing leads to the zeroing branch.
                if (File.Exists(dataPath) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo htkkTkFill_6_1 = new HTKKCMCSheetInfo();
                    htkkTkFill_6_1.GetDetailSheetInfo(dataPath);

                    if (sheetIndex == 2)
                    {
                        // The loop starts at 1, so StaticCells[0] is never copied.
                        for (int i = 1; i < htkkTkFill_6_1.StaticCells.Count; i++)
                        {
                            // ColIndex is compared with one-based ColumnLettersToIndex values, and
                            // RowIndex gets -1 for Cells, so both template indices are one-based.
                            // Values land on the same row they had in the file.
                            if (htkkTkFill_6_1.StaticCells[i].CellTemplate.ColIndex == column37)
                            {
                                SheetView.Cells[htkkTkFill_6_1.StaticCells[i].CellTemplate.RowIndex - 1, column4 - 1].Value = ConvertHelpers.ConvertToDouble(htkkTkFill_6_1.StaticCells[i].Value);

                                // The reference column (AT or AS) is always written. The editable
                                // column (T or P) is written only when isReadDataFile is false, so
                                // earlier data can be loaded for comparison without overwriting
                                // user input.
                                if (!isReadDataFile)
                                {
                                    SheetView.Cells[htkkTkFill_6_1.StaticCells[i].CellTemplate.RowIndex - 1, column17_33 - 1].Value = ConvertHelpers.ConvertToDouble(htkkTkFill_6_1.StaticCells[i].Value);
                                }
                            }

                            if (htkkTkFill_6_1.StaticCells[i].CellTemplate.ColIndex == column35)
                            {
                                SheetView.Cells[htkkTkFill_6_1.StaticCells[i].CellTemplate.RowIndex - 1, column36 - 1].Value = ConvertHelpers.ConvertToDouble(htkkTkFill_6_1.StaticCells[i].Value);

                                if (!isReadDataFile)
                                {
                                    SheetView.Cells[htkkTkFill_6_1.StaticCells[i].CellTemplate.RowIndex - 1, column16 - 1].Value = ConvertHelpers.ConvertToDouble(htkkTkFill_6_1.StaticCells[i].Value);
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 1; i < htkkTkFill_6_1.StaticCells.Count; i++)
                        {
                            if (htkkTkFill_6_1.StaticCells[i].CellTemplate.ColIndex == column)
                            {
                                // For example, a value 1500 at R20 in the file puts 1500 into AC20
                                // and, when isReadDataFile is false, into W20.
                                SheetView.Cells[htkkTkFill_6_1.StaticCells[i].CellTemplate.RowIndex - 1, column12 - 1].Value = ConvertHelpers.ConvertToDouble(htkkTkFill_6_1.StaticCells[i].Value);

                                if (!isReadDataFile)
                                {
                                    SheetView.Cells[htkkTkFill_6_1.StaticCells[i].CellTemplate.RowIndex - 1, column6 - 1].Value = ConvertHelpers.ConvertToDouble(htkkTkFill_6_1.StaticCells[i].Value);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The file is missing or the box is unticked. Editable cells are set to 0,
                    // while the reference columns keep their last values.
                    if (sheetIndex == 2)
                    {
                        // Rows come from the current form's own template cells here, since no file
                        // was loaded.
                        for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == column37)
                            {
                                if (!isReadDataFile)
                                {
                                    SheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, column17_33 - 1].Value = 0;
                                }
                            }

                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == column35)
                            {
                                if (!isReadDataFile)
                                {
                                    SheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, column16 - 1].Value = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == column)
                            {
                                if (!isReadDataFile)
                                {
                                    SheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, column6 - 1].Value = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // Errors are logged and swallowed, so the click handlers see no failure and the
                // sheet may be only partly filled.
                return;
            }
        }

        /// <summary>
        /// Returns a one-element list holding the path of the earlier data file for a sheet. The
        /// list is empty only if an exception occurs before the path is added.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> arrPathDataFolder = new List<string>();
            try
            {
                // Base path: the configured data folder, then the mst folder, then the sheet's
                // DataFile name.
                string dataPath = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string tuNgay = "";
                string denNgay = "";

                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    // When either period bound is empty, the base path is returned without any
                    // suffix.
                    arrPathDataFolder.Add(dataPath);
                    return arrPathDataFolder;
                }

                // Each bound is split on '/'. The first two parts are joined unchanged and the
                // third is reduced by one, so a bound written A/B/N becomes A + B + (N-1).
                tuNgay = (PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString());
                denNgay = (PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString());

                // Final name: base_(Nam-1)_tuNgay_denNgay_version.xml, where VersionXML loses
                // every '.' and '_' ("a.b_c" becomes "abc").
                dataPath = dataPath + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + tuNgay + "_" + denNgay + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                arrPathDataFolder.Add(dataPath);
            }
            catch (Exception ex)
            {
                // Logged only. The caller receives whatever the list holds, possibly nothing.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

            return arrPathDataFolder;
        }

        /// <summary>
        /// Compares each unlocked editable cell with its reference cell on one sheet and marks
        /// differences yellow when isCheck is true. It also sets the sheet's tab colour.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                int levelWarning = 0;

                SheetView SheetView = winFpSpread.Sheets[sheetIndex];

                List<string> arrPathDataFoder = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);

                int column = 0;
                int column4 = 0;
                int column6 = 0;
                int column12 = 0;
                int column16 = 0;
                int column17_33 = 0;
                int column35 = 0;
                int column36 = 0;
                int column37 = 0;

                string khacTK0 = "";

                if (sheetIndex == 0)
                {
                    column = HTKKFile.ColumnLettersToIndex("R");
                    column6 = HTKKFile.ColumnLettersToIndex("W");
                    column12 = HTKKFile.ColumnLettersToIndex("AC");

                    // The warning text is read from column E of the last sheet: row index 101 for
                    // sheet 0, 102 for sheet 1 and 103 for sheet 2 (rows 102 to 104).
                    khacTK0 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[101, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                }
                else if (sheetIndex == 1)
                {
                    column = HTKKFile.ColumnLettersToIndex("J");
                    column6 = HTKKFile.ColumnLettersToIndex("K");
                    column12 = HTKKFile.ColumnLettersToIndex("M");

                    khacTK0 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[102, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                }
                else
                {
                    column16 = HTKKFile.ColumnLettersToIndex("P");
                    column17_33 = HTKKFile.ColumnLettersToIndex("T");
                    column35 = HTKKFile.ColumnLettersToIndex("AF");
                    column37 = HTKKFile.ColumnLettersToIndex("AK");
                    column36 = HTKKFile.ColumnLettersToIndex("AS");
                    column4 = HTKKFile.ColumnLettersToIndex("AT");

                    khacTK0 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[103, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                }

                HTKKCMCSheetInfo htkktkInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                for (int i = 1; i < htkktkInfo.StaticCells.Count; i++)
                {
                    // The file check sits inside the loop. When the file is absent, no cell is
                    // touched, levelWarning stays 0 and the tab is set to white below.
                    if (File.Exists(arrPathDataFoder[0]))
                    {
                        if (sheetIndex == 2)
                        {
                            // Only template cells in column P whose sheet cell is unlocked are
                            // checked. P is compared with AS, the column getSoKyTruoc fills from
                            // the same AF source.
                            if (htkktkInfo.StaticCells[i].CellTemplate.ColIndex == column16 && !SheetView.Cells[htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column16 - 1].Locked)
                            {
                                // GetValueCustom takes the one-based row and column directly, so
                                // no +1 is added here.
                                var n_sctk0 = GeneralFunctions.GetValueCustom(SheetView, htkktkInfo.StaticCells[i].CellTemplate.RowIndex, column16, "NumberCellType");

                                var n_sctk1 = SheetView.Cells[htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column36 - 1].Value;

                                // getSoKyTruoc writes the same value into both columns, so a
                                // difference means the editable value was changed afterwards. When
                                // isCheck is false, any earlier yellow mark is removed instead.
                                if (ConvertHelpers.ConvertToDouble(n_sctk0) != ConvertHelpers.ConvertToDouble(n_sctk1) && isCheck)
                                {
                                    // A pink cell keeps its pink mark and does not raise
                                    // levelWarning, so the more severe error stays visible.
                                    if (SheetView.Cells[htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column16 - 1].BackColor != Color.Pink)
                                    {
                                        levelWarning = 1;

                                        HTKKFile.SetNodeBackGroundYellow(SheetView, htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column16 - 1, khacTK0);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(SheetView, htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column16 - 1, false);
                                }
                            }

                            // T is compared with AT, its counterpart filled from column AK.
                            if (htkktkInfo.StaticCells[i].CellTemplate.ColIndex == column17_33 && !SheetView.Cells[htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column17_33 - 1].Locked)
                            {
                                var n_sctk0 = GeneralFunctions.GetValueCustom(SheetView, htkktkInfo.StaticCells[i].CellTemplate.RowIndex, column17_33, "NumberCellType");

                                var n_sctk1 = SheetView.Cells[htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column4 - 1].Value;

                                if (ConvertHelpers.ConvertToDouble(n_sctk0) != ConvertHelpers.ConvertToDouble(n_sctk1) && isCheck)
                                {
                                    if (SheetView.Cells[htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column17_33 - 1].BackColor != Color.Pink)
                                    {
                                        levelWarning = 1;

                                        HTKKFile.SetNodeBackGroundYellow(SheetView, htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column17_33 - 1, khacTK0);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(SheetView, htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column17_33 - 1, false);
                                }
                            }
                        }
                        else
                        {
                            // Sheets 0 and 1 have one pair: W against AC, or K against M.
                            if (htkktkInfo.StaticCells[i].CellTemplate.ColIndex == column6 && !SheetView.Cells[htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column6 - 1].Locked)
                            {
                                var n_sctk0 = GeneralFunctions.GetValueCustom(SheetView, htkktkInfo.StaticCells[i].CellTemplate.RowIndex, column6, "NumberCellType");

                                var n_sctk1 = SheetView.Cells[htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column12 - 1].Value;

                                if (ConvertHelpers.ConvertToDouble(n_sctk0) != ConvertHelpers.ConvertToDouble(n_sctk1) && isCheck)
                                {
                                    if (SheetView.Cells[htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column6 - 1].BackColor != Color.Pink)
                                    {
                                        levelWarning = 1;

                                        HTKKFile.SetNodeBackGroundYellow(SheetView, htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column6 - 1, khacTK0);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(SheetView, htkktkInfo.StaticCells[i].CellTemplate.RowIndex - 1, column6 - 1, false);
                                }
                            }
                        }
                    }
                }

                // levelWarning only reaches 0 or 1 in this method. A value of 1 makes a white tab
                // yellow and leaves other colours alone. A value of 0 whitens the tab, clearing
                // pink as well.
                if (levelWarning == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                {
                    return;
                }
                if (levelWarning == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                {
                    return;
                }
                if (levelWarning == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                {
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                }
                else if (levelWarning == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                {
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                }
                else if (levelWarning == 0)
                {
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so Validate_n continues with its own colour
                // logic.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        //<summary>
        //Auto bind data to control
        //</summary>
        //<returns></returns>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung)
        {
            try
            {
                SheetView Sheet = winFpSpread.Sheets[0];
                // After an XML import, G_10 on sheet 0 is set from TTinChung.mstDLyThue.
                Sheet.Cells[GeneralFunctions.ArrayCellId("G_10")[1], GeneralFunctions.ArrayCellId("G_10")[0]].Value = TTinChung.mstDLyThue;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        //add formula
        static string formulaCol5 = "IF(P{0}+X{0}-AB{0}-T{0}>0,P{0}+X{0}-AB{0}-T{0},0)";

        /// <summary>
        /// Mirror of formulaCol5 with the terms reversed: T+AB-X-P, clamped at 0. For row 98 it
        /// becomes "IF(T98+AB98-X98-P98&gt;0,T98+AB98-X98-P98,0)". Both strings are static, so
        /// CellChange_2 can use them from its static context.
        /// </summary>
        static string formulaCol6 = "IF(T{0}+AB{0}-X{0}-P{0}>0,T{0}+AB{0}-X{0}-P{0},0)";
    }
}
