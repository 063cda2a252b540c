/*
 * Drives the first four sheets of a FarPoint spreadsheet form. It locks and unlocks input cells,
 * turns positive entries negative in listed cells, flags missing or mismatched values, and copies
 * figures from a data file saved for the year before. AutoBindData_N sets the starting lock state
 * of sheet N and, when that sheet's checkbox cell is ticked, fills the comparison column from the
 * earlier file. ButtonClick_N reacts to checkbox clicks by re-locking a row range and by copying
 * or zeroing figures; CellChange_N negates entries through NhapAmDuong. isValidDuLieuTK runs
 * Validate_N, which rely on checkSoNamTruoc and recolour the sheet tabs, while getPathDataFileOld
 * builds the earlier file's path that checkSoNamTruoc and getSoKyTruoc both read.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no fields, so every method works only on the spread control and info objects passed
    /// in. The sheet indexes, row ranges and column letters hard-wired below must match the sheet
    /// layout loaded into the control.
    /// </summary>
    public class FinancialReportSheetHandler2
    {
        #region AUTO-CALCULATER
        /// <summary>
        ///  0 BảNG CÂN ĐỐI KẾ TOÁN
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Any exception is logged under the method name and thrown again, so the caller of
            // each public handler still sees the failure.
            try
            {
                #region Cell Calculator
                // Sheet index 0 is assumed to be this report; every cell address below is looked
                // up on it.
                SheetView sheetCDKT = winFpSpread.Sheets[0];
                //lay du nam trươc 
                int[] arrCellD12 = GeneralFunctions.ArrayCellId("D_12");
                // Convert.ToBoolean on the returned text accepts "True" or "False" in any case and
                // gives false for null; any other text throws into the catch.
                string value_D12 = GeneralFunctions.GetValueCustom(sheetCDKT, arrCellD12[1] + 1, arrCellD12[0] + 1, "2");
                // Row index 11 is row 12. The R cell there can be typed into only while the D_12
                // box is ticked, which matches the required-value check in Validate_0 and the
                // toggle in ButtonClick_0.
                sheetCDKT.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(value_D12);
                //cell locked
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("D_20")[1], GeneralFunctions.ArrayCellId("D_20")[0]].Value = false;
                // Zero-based 39 to 219 covers rows 40 to 220 of column P. Every row in the range
                // is locked here, including the rows that ButtonClick_0 later skips, so those rows
                // stay locked.
                int row_cdkt = 39;
                for (; row_cdkt < 220; row_cdkt++)
                {
                    // Lock state is set per cell, so the loop must run on each load; the sheet
                    // does not carry it from a previous bind.
                    sheetCDKT.Cells[row_cdkt, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                }

                //lay so nam truoc
                int[] arrCellD14 = GeneralFunctions.ArrayCellId("D_14");
                // D_14 is this sheet's copy trigger, separate from the D_12 and D_20 lock boxes.
                string value_D14 = GeneralFunctions.GetValueCustom(sheetCDKT, arrCellD14[1] + 1, arrCellD14[0] + 1, "2");
                // With all three flags true, getSoKyTruoc fills only the comparison column AC from
                // the earlier file and leaves the entry column W as it is. With the file missing
                // it writes nothing at all.
                if (Convert.ToBoolean(value_D14))
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, true, true, true);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        ///  B02_TT334_HN_NCKT_234_KQHDKD_KQHD
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region Cell Calculator
                // On this sheet D_12 controls the lock on column I, not the R12 cell it controls
                // on sheet 0. It starts unticked to match the locking loop below.
                winFpSpread.Sheets[1].Cells[GeneralFunctions.ArrayCellId("D_12")[1], GeneralFunctions.ArrayCellId("D_12")[0]].Value = false;
                SheetView sheetKQHDKD_KQHD = winFpSpread.Sheets[1];
                // Zero-based 22 to 98 covers rows 23 to 99 of column I.
                int row_kqhdkd_kqhd = 22;
                for (; row_kqhdkd_kqhd < 99; row_kqhdkd_kqhd++)
                {
                    sheetKQHDKD_KQHD.Cells[row_kqhdkd_kqhd, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = true;
                }

                //lay so nam truoc
                int[] arrCellD10 = GeneralFunctions.ArrayCellId("D_10");
                string value_D10 = GeneralFunctions.GetValueCustom(sheetKQHDKD_KQHD, arrCellD10[1] + 1, arrCellD10[0] + 1, "2");
                // D_10 triggers the copy here. For sheet 1, getSoKyTruoc reads column J from the
                // file and writes to M.
                if (Convert.ToBoolean(value_D10))
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, true, true, true);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// B03_TT334_HN_NCKT_234_LCTT_TT
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region Cell Calculator
                // On sheets 2 and 3, D_35 is the lock box and D_34 the copy box; D_35 starts
                // unticked to match the loop below.
                winFpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;
                SheetView sheetLCTT_TT = winFpSpread.Sheets[2];
                // Zero-based 39 to 113 covers rows 40 to 114 of column P.
                int row_lctt_tt = 39;
                for (; row_lctt_tt < 114; row_lctt_tt++)
                {
                    sheetLCTT_TT.Cells[row_lctt_tt, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                }

                //lay so nam truoc
                int[] arrCellD34 = GeneralFunctions.ArrayCellId("D_34");
                // The flag is read from D_34, the same cell that ButtonClick_2 and Validate_2 use.
                string value_D74 = GeneralFunctions.GetValueCustom(sheetLCTT_TT, arrCellD34[1] + 1, arrCellD34[0] + 1, "2");
                if (Convert.ToBoolean(value_D74))
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, true, true, true);

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        ///  B04_TT334_HN_NCKT_234_LCTT_GT
        /// </summary>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region Cell Calculator

                // Same lock and copy boxes as sheet 2, but the locked range is longer.
                winFpSpread.Sheets[3].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;
                SheetView sheetLCTT_GT = winFpSpread.Sheets[3];
                // Zero-based 39 to 149 covers rows 40 to 150 of column P.
                int row_lctt_gt = 39;
                for (; row_lctt_gt < 150; row_lctt_gt++)
                {
                    sheetLCTT_GT.Cells[row_lctt_gt, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                }
                //lay so nam truoc
                int[] arrCellD34 = GeneralFunctions.ArrayCellId("D_34");
                // Copy flag from D_34, as on sheet 2.
                string value_D74 = GeneralFunctions.GetValueCustom(sheetLCTT_GT, arrCellD34[1] + 1, arrCellD34[0] + 1, "2");

                if (Convert.ToBoolean(value_D74))
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, true, true, true);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion AUTO-CALCULATER
     
        #region CELL-CHANGE-FORMAT

        /// <summary>
        /// Receives the one-based row and column of the edited cell, since the cell is read and
        /// written at iRow - 1 and iCol - 1. If the cell's key is listed in soAmDuong and its value
        /// is above zero, the value is replaced by its negation: 1500 typed into a listed cell
        /// becomes -1500. Values of zero or below stay unchanged, so editing an already negative
        /// figure does not flip it back.
        /// </summary>
        public static void NhapAmDuong(string soAmDuong, FpSpread winFpSpread, long iRow, long iCol)
        {
            // The key is the column letters, an underscore and the row, for example "R_49" for
            // column R, row 49. The regex test that follows escapes the key and rejects a letter,
            // digit or underscore on either side, so both the ';' separators and the string ends
            // count as boundaries.
            string strColIndex = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow;
            // Only a whole key counts: "R_4" does not match "R_49".
            if (Regex.IsMatch(soAmDuong, "(?<![A-Za-z0-9_])" + Regex.Escape(strColIndex) + "(?![A-Za-z0-9_])") && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
        }

        /// <summary>
        ///  0 BảNG CÂN ĐỐI KẾ TOÁN
        /// </summary>

        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Semicolon-separated keys for the cells on sheet 0 whose entries are forced negative;
            // each listed row appears in both column R and column W. Adding a row means adding
            // both its R_ and W_ keys.
            String soAmDuong = "R_49;W_49;R_61;W_61;R_71;W_71;R_80;W_80;R_84;W_84;R_88;W_88;R_92;W_92;R_96;W_96;R_106;W_106;R_159;W_159";
            // Acts only while sheet 0 is active, because NhapAmDuong reads and writes the active
            // sheet rather than a fixed sheet index.
            if(winFpSpread.ActiveSheetIndex ==0)
            NhapAmDuong(soAmDuong, winFpSpread, iRow, iCol);
        }

        /// <summary>
        /// B03_TT334_HN_NCKT_234_LCTT_TT
        /// </summary>

        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {

            // Keys for sheet 2, again listed in R and W pairs per row.
            String soAmDuong = "R_40;W_40;R_42;W_42;R_45;W_45;R_47;W_47;R_48;W_48;R_51;W_51;R_54;W_54;R_60;W_60;R_65;W_65;R_66;W_66;R_67;W_67;R_68;W_68;R_69;W_69;R_86;W_86;R_88;W_88;R_90;W_90;R_93;W_93;R_95;W_95;R_97;W_97";
            // Same active-sheet guard, here for sheet 2.
            if (winFpSpread.ActiveSheetIndex == 2)
                NhapAmDuong(soAmDuong, winFpSpread, iRow, iCol);
        }

        /// <summary>
        ///  B04_TT334_HN_NCKT_234_LCTT_GT
        /// </summary>
        public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Keys for sheet 3, split over two literals. The second literal starts with ';' so the
            // joined text keeps a separator between W_103 and R_120.
            String soAmDuong = "R_47;W_47;R_74;W_74;R_75;W_75;R_83;W_83;R_86;W_86;R_88;W_88;R_94;W_94;R_99;W_99;R_100;W_100;R_101;W_101;R_102;W_102;R_103;W_103"
                + ";R_120;W_120;R_124;W_124;R_126;W_126;R_128;W_128;R_129;W_129;R_131;W_131;R_133;W_133";
            // Same active-sheet guard, here for sheet 3.
            if (winFpSpread.ActiveSheetIndex == 3)
                NhapAmDuong(soAmDuong, winFpSpread, iRow, iCol);
        }
        #endregion CELL-CHANGE-FORMAT

        #region VALIDATE

        /// <summary>
        /// Tổng hợp validate + cảnh báo
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region không đạt

                // Each Validate_N runs only when the form's info has an entry for that sheet, so
                // sheets absent from the form keep their tab colour from this step.
                if (ToKhaiInfo.SheetInfos[0] != null) Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo,HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null) Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null) Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[3] != null) Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);                
                // sheetIndex and val are reused across the loop and hold only the current entry.
                int sheetIndex;
                int val;
                // levelWarning maps a sheet index to a level supplied by the caller. It is applied
                // after the Validate_N calls, so its colours are the last ones set: 2 makes the
                // tab pink, 1 turns only a white tab yellow, and 0 resets it to white.
                foreach (KeyValuePair<int, int> it in levelWarning)
                {
                    sheetIndex = it.Key;
                    val = it.Value;
                    // For example, a tab already pink from Validate_0 stays pink for level 1,
                    // because yellow is set only over white. Levels other than 0, 1 or 2 change
                    // nothing.
                    if (val == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                        continue;
                    else if (val == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                        continue;
                    else if (val == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (val == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    else if (val == 0) winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;

                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        ///  0 BảNG CÂN ĐỐI KẾ TOÁN
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region Phần required
                // level collects this method's own result and becomes 2 only when the required R12
                // value is missing.
                int iSheet = 0;
                int level = 0;

                SheetView sheetCDKT = winFpSpread.Sheets[0];

                // One-based row 12: column D holds the checkbox and column R the value it
                // requires. AutoBindData_0 and ButtonClick_0 lock and unlock the same R cell.
                int nRow = 12;
                int nCol_target = HTKKFile.ColumnLettersToIndex("R");
                int nCol = HTKKFile.ColumnLettersToIndex("D");
                // ConvertToBool on the raw cell value decides whether the requirement applies at
                // all.
                if (ConvertHelpers.ConvertToBool(sheetCDKT.Cells[nRow - 1, nCol - 1].Value))
                {
                    // Checks the displayed Text, so a cell showing nothing counts as missing
                    // whatever value it holds.
                    if (string.IsNullOrEmpty(sheetCDKT.Cells[nRow - 1, nCol_target - 1].Text))
                    {
                        // Marks R12 pink and uses as its message the text of the cell addressed by
                        // E_17 on this sheet.
                        HTKKFile.SetNodeBackGroundPink(sheetCDKT, nRow - 1, nCol_target - 1, HTKKFile.GetMessage(sheetCDKT, GeneralFunctions.ArrayCellId("E_17")), iSheet);
                        level = 2;
                    }
                    else
                    {
                        // Clearing the mark once a value is present keeps an earlier pink mark
                        // from surviving the correction.
                        HTKKFile.RemoveValidate(sheetCDKT, nRow - 1, nCol_target - 1, false);
                    }
                }
                else
                {
                    // An unticked box removes the requirement, so any earlier mark on R12 is
                    // cleared too.
                    HTKKFile.RemoveValidate(sheetCDKT, nRow - 1, nCol_target - 1, false);
                }
                #endregion

                #region phần cảnh báo              
                // D_14 decides whether the comparison with the earlier file raises warnings
                // (isCheck).
                int[] arrCellD14 = GeneralFunctions.ArrayCellId("D_14");
                string value_D14 = GeneralFunctions.GetValueCustom(sheetCDKT, arrCellD14[1] + 1, arrCellD14[0] + 1, "2");
                // checkSoNamTruoc recolours the tab itself before the code below runs, so the tab
                // may already be yellow or white when this method's own level is applied.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, iSheet, Convert.ToBoolean(value_D14));
                #endregion
                // Level 2 makes the tab pink. Level 0 leaves a yellow tab alone, so warnings just
                // set by checkSoNamTruoc survive, but turns a pink tab white. Level 1 is not set
                // in this method.
                if (level == 2 && winFpSpread.TabStrip[iSheet].BackColor == Color.Pink)
                    return;
                else if (level == 1 && winFpSpread.TabStrip[iSheet].BackColor == Color.Yellow)
                    return;
                else if (level == 2 && winFpSpread.TabStrip[iSheet].BackColor != Color.Pink) winFpSpread.TabStrip[iSheet].BackColor = Color.Pink;
                else if (level == 1 && winFpSpread.TabStrip[iSheet].BackColor == Color.White) winFpSpread.TabStrip[iSheet].BackColor = Color.Yellow;
                else if (level == 0 && winFpSpread.TabStrip[iSheet].BackColor != Color.Yellow) winFpSpread.TabStrip[iSheet].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        ///  B02_TT334_HN_NCKT_234_KQHDKD_KQHD
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheet 1 has no required cells; only the comparison with the earlier file runs,
                // gated on D_10.
                int iSheet = 1;

                #region Phần cảnh báo
                SheetView sheetKQHDKD_KQHD = winFpSpread.Sheets[iSheet];
                int[] arrCellD10 = GeneralFunctions.ArrayCellId("D_10");
                string value_D10 = GeneralFunctions.GetValueCustom(sheetKQHDKD_KQHD, arrCellD10[1] + 1, arrCellD10[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, iSheet, Convert.ToBoolean(value_D10));
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// B03_TT334_HN_NCKT_234_LCTT_TT
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region Phần cảnh báo
                int iSheet = 2;
                SheetView sheetLCTT_TT = winFpSpread.Sheets[iSheet];
                // The flag comes from D_34, the same cell that AutoBindData_2 and ButtonClick_2
                // use to trigger the copy.
                int[] arrCellD35 = GeneralFunctions.ArrayCellId("D_34");
                string value_D35 = GeneralFunctions.GetValueCustom(sheetLCTT_TT, arrCellD35[1] + 1, arrCellD35[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, iSheet, Convert.ToBoolean(value_D35));
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        ///  B04_TT334_HN_NCKT_234_LCTT_GT
        /// </summary>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region Phần cảnh báo
                int iSheet = 3;
                SheetView sheetLCTT_GT = winFpSpread.Sheets[iSheet];
                // The flag comes from D_34, as on sheet 2.
                int[] arrCellD35 = GeneralFunctions.ArrayCellId("D_34");
                string value_D35 = GeneralFunctions.GetValueCustom(sheetLCTT_GT, arrCellD35[1] + 1, arrCellD35[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, iSheet, Convert.ToBoolean(value_D35));
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion VALIDATE

        #region CELL-CHANGE

        /// <summary>
        ///  0 BảNG CÂN ĐỐI KẾ TOÁN
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            // idxRow and idxCol are zero-based and are compared straight against ArrayCellId's
            // pair. Each block below acts only when the clicked cell is its own checkbox.
            try
            {
                //lay du nam trươc 
                SheetView sheetCDKT = winFpSpread.Sheets[0];
                // The variable name does not follow the cell read here, which is D_12, the box
                // that governs R12.
                int[] arrCellD20 = GeneralFunctions.ArrayCellId("D_12");
                string value_D12 = GeneralFunctions.GetValueCustom(sheetCDKT, arrCellD20[1] + 1, arrCellD20[0] + 1, "2");

                if (idxCol == arrCellD20[0] && idxRow == arrCellD20[1])
                {
                    // Unticking locks R12 and empties both R12 and AC12, so neither the required
                    // value nor the comparison figure remains on that row. Ticking only unlocks
                    // R12.
                    sheetCDKT.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(value_D12);
                    if (!Convert.ToBoolean(value_D12)) sheetCDKT.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "";
                    if (!Convert.ToBoolean(value_D12)) sheetCDKT.Cells[11, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = "";
                }

                //cell locked
                int[] arrCellD22 = GeneralFunctions.ArrayCellId("D_20");
                // The value is read on every click but is used only when D_20 itself was clicked.
                string value_D22 = GeneralFunctions.GetValueCustom(sheetCDKT, arrCellD22[1] + 1, arrCellD22[0] + 1, "2");
                if (idxCol == arrCellD22[0] && idxRow == arrCellD22[1])
                {
                    // Rows 40 to 220 in column P follow the D_20 box: ticked unlocks, unticked
                    // locks.
                    int row_cdkt = 39;
                    for (; row_cdkt < 220; row_cdkt++)
                    {
                        //ko lock truong hop
                        List<int> rowNoLocked = new List<int>() { 172, 173, 174, 175, 176, 170, 190 };
                        // rowNoLocked holds one-based row numbers, hence row_cdkt + 1. Rows 170,
                        // 172 to 176 and 190 keep whatever lock state they had, which after
                        // AutoBindData_0 is locked.
                        if (rowNoLocked.Contains(row_cdkt + 1))
                            continue;
                        sheetCDKT.Cells[row_cdkt, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(value_D22);
                    }
                }

                //lay so nam truoc
                int[] arrCellD14 = GeneralFunctions.ArrayCellId("D_14");
                string value_D14 = GeneralFunctions.GetValueCustom(sheetCDKT, arrCellD14[1] + 1, arrCellD14[0] + 1, "2");

                if (idxCol == arrCellD14[0] && idxRow == arrCellD14[1])
                {
                    // isCheckLayDl carries the D_14 state. Ticked with the file present, the
                    // file's R values go into both AC and W of the same rows. Otherwise 0 is
                    // written into W for each R cell of the form's template, and AC is left as it
                    // was.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(value_D14), false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        ///  B02_TT334_HN_NCKT_234_KQHDKD_KQHD
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                //cell locked
                SheetView sheetKQHDKD_KQHD = winFpSpread.Sheets[1];
                // On this sheet D_12 drives the lock on column I.
                int[] arrCellD12 = GeneralFunctions.ArrayCellId("D_12");
                string value_D12 = GeneralFunctions.GetValueCustom(sheetKQHDKD_KQHD, arrCellD12[1] + 1, arrCellD12[0] + 1, "2");

                if (idxCol == arrCellD12[0] && idxRow == arrCellD12[1])
                {
                    int row_kqhdkd_kqhd = 22;
                    for (; row_kqhdkd_kqhd < 99; row_kqhdkd_kqhd++)
                    {
                        //ko lock
                        List<int> rowNoLocked = new List<int>() { 38, 55, 61, 72 };
                        // Rows 38, 55, 61 and 72 (one-based) are skipped and keep their current
                        // lock state.
                        if (rowNoLocked.Contains(row_kqhdkd_kqhd + 1))
                            continue;
                        sheetKQHDKD_KQHD.Cells[row_kqhdkd_kqhd, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(value_D12);
                    }
                }

                //lay so nam truoc
                int[] arrCellD10 = GeneralFunctions.ArrayCellId("D_10");
                string value_D10 = GeneralFunctions.GetValueCustom(sheetKQHDKD_KQHD, arrCellD10[1] + 1, arrCellD10[0] + 1, "2");

                if (idxCol == arrCellD10[0] && idxRow == arrCellD10[1])
                {
                    // With D_10 ticked and the file present, the file's J values go to both M and
                    // K. Otherwise 0 is written into K for each J cell of the template.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(value_D10), false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// B03_TT334_HN_NCKT_234_LCTT_TT
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                //cell locked
                SheetView sheetLCTT_TT = winFpSpread.Sheets[2];
                // On sheet 2 the lock box is D_35.
                int[] arrCellD35 = GeneralFunctions.ArrayCellId("D_35");
                string value_D35 = GeneralFunctions.GetValueCustom(sheetLCTT_TT, arrCellD35[1] + 1, arrCellD35[0] + 1, "2");

                // Rows 40 to 114 of column P follow D_35.
                if (idxCol == arrCellD35[0] && idxRow == arrCellD35[1])
                {
                    int row_lctt_tt = 39;
                    for (; row_lctt_tt < 114; row_lctt_tt++)
                    {
                        //ko lock
                        List<int> rowNoLocked = new List<int>() { 53, 58, 80, 81, 82, 83, 84 };
                        // Rows 53, 58 and 80 to 84 (one-based) are skipped.
                        if (rowNoLocked.Contains(row_lctt_tt + 1))
                            continue;
                        sheetLCTT_TT.Cells[row_lctt_tt, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(value_D35);
                    }
                }

                //lay so nam truoc
                int[] arrCellD34 = GeneralFunctions.ArrayCellId("D_34");
                string value_D34 = GeneralFunctions.GetValueCustom(sheetLCTT_TT, arrCellD34[1] + 1, arrCellD34[0] + 1, "2");

                if (idxCol == arrCellD34[0] && idxRow == arrCellD34[1])
                {
                    // D_34 copies the file's R values into AC and W, or zeroes W.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(value_D34), false);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        ///  B04_TT334_HN_NCKT_234_LCTT_GT
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                //cell locked
                SheetView sheetLCTT_GT = winFpSpread.Sheets[3];
                // On sheet 3 the lock box is D_35, as on sheet 2.
                int[] arrCellD35 = GeneralFunctions.ArrayCellId("D_35");
                string value_D35 = GeneralFunctions.GetValueCustom(sheetLCTT_GT, arrCellD35[1] + 1, arrCellD35[0] + 1, "2");

                // Rows 40 to 150 of column P follow D_35.
                if (idxCol == arrCellD35[0] && idxRow == arrCellD35[1])
                {
                    int row_lctt_gt = 39;
                    for (; row_lctt_gt < 150; row_lctt_gt++)
                    {
                        //ko lock
                        List<int> rowNoLocked = new List<int>() { 85, 92, 114, 115, 116, 117, 118 };
                        // Rows 85, 92 and 114 to 118 (one-based) are skipped.
                        if (rowNoLocked.Contains(row_lctt_gt + 1))
                            continue;
                        sheetLCTT_GT.Cells[row_lctt_gt, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(value_D35);
                    }
                }

                //lay so nam truoc
                int[] arrCellD34 = GeneralFunctions.ArrayCellId("D_34");
                string value_D34 = GeneralFunctions.GetValueCustom(sheetLCTT_GT, arrCellD34[1] + 1, arrCellD34[0] + 1, "2");

                if (idxCol == arrCellD34[0] && idxRow == arrCellD34[1])
                {
                    // D_34 copies into AC and W, or zeroes W, as on sheet 2.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, false, Convert.ToBoolean(value_D34), false);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion CELL-CHANGE

        #region My function

        /// <summary>
        /// Returns a one-element list holding the path of the data file for the same form one year
        /// back: DATAFILES, then the tax code folder, then DataFile followed by "_" with the year,
        /// from-part, to-part and version, ending in .xml. When either period bound is empty, only
        /// the base path without suffix is returned. On an exception the list comes back empty, and
        /// callers that index [0] then fail inside their own catch.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> lstFile = new List<string>();
            try
            {
                // The base path is built from the sheet's DataFile, so each sheet index can point
                // at its own file.
                string pathFile = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;

                string tuThang2digit = "";
                string denThang2digit = "";
                string nam = "";

                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    lstFile.Add(pathFile);
                    return lstFile;
                }

                // Each bound is split on '/' and its three parts are joined with the third reduced
                // by one: parts "12", "34" and "100" give "123499". With fewer than three parts
                // the split index throws into the catch.
                tuThang2digit = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                denThang2digit = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();
                // Nam is reduced by one the same way, so "100" becomes "99".
                nam = (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString();
                // VersionXML loses its dots and underscores before it is joined. All parts are
                // separated by '_' and the path ends in .xml.
                pathFile = pathFile + "_" + nam + "_" + tuThang2digit + "_" + denThang2digit + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                lstFile.Add(pathFile);             
            }
            catch (Exception ex)
            {
                // Logged only; the list returned may be empty at this point.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return lstFile;
        }

        /// <summary>
        /// For each unlocked entry cell, compares the value typed now with the comparison column
        /// that getSoKyTruoc fills from the earlier file, and marks differences yellow when isCheck
        /// is set. On sheet 0 it also warns about negative values in rows 130 and 149. Nothing is
        /// marked or cleared unless the earlier file exists. Exceptions are logged and not thrown
        /// again.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                // level is only ever set to 0 or 1 in this method.
                int level = 0;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                List<string> lstPathFileOld = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                int startPointCol = 0;
                int startPointColDL = 0;
                int startPointColDLNamTruoc = 0;
                string message_order = "";

                // Sheets 0, 2 and 3 use W as the entry column and AC as the comparison column;
                // sheet 1 uses K and M. Any other index leaves all three at 0.
                if (sheetIndex == 0)
                {
                    startPointCol = HTKKFile.ColumnLettersToIndex("R");
                    startPointColDL = HTKKFile.ColumnLettersToIndex("W");
                    startPointColDLNamTruoc = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 2 || sheetIndex == 3)
                {
                    startPointCol = HTKKFile.ColumnLettersToIndex("R");
                    startPointColDL = HTKKFile.ColumnLettersToIndex("W");
                    startPointColDLNamTruoc = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    //
                    startPointCol = HTKKFile.ColumnLettersToIndex("J");
                    startPointColDL = HTKKFile.ColumnLettersToIndex("K");
                    startPointColDLNamTruoc = HTKKFile.ColumnLettersToIndex("M");
                }

                // Warning texts are read from the last sheet, column E, at zero-based rows 29, 25
                // and 27 (one-based 30, 26 and 28): the general mismatch text and the texts for
                // rows 130 and 149.
                message_order = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string message_15 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string message_34 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                //Tìm cell tương ứng
                HTKKCMCSheetInfo sheetInfoTK = ToKhaiInfo.SheetInfos[sheetIndex];
                // Starts at 1, so entry 0 of StaticCells is never checked. Template RowIndex and
                // ColIndex are one-based, hence the -1 on every Cells access.
                for (int j = 1; j < sheetInfoTK.StaticCells.Count; j++)
                {
                    // Tested for each cell, so with no file the loop only walks the cells and
                    // level stays 0.
                    if (File.Exists(lstPathFileOld[0]))
                    {
                        // Only template cells in the entry column that are currently unlocked are
                        // checked; locked rows keep any mark they already had.
                        if (sheetInfoTK.StaticCells[j].CellTemplate.ColIndex == startPointColDL && !sheet.Cells[sheetInfoTK.StaticCells[j].CellTemplate.RowIndex - 1, startPointColDL - 1].Locked)
                        {
                            // value1 comes through GetValueCustom with a one-based row and column,
                            // value2 is the raw cell value; both pass through ConvertToDouble
                            // before the equality test.
                            string value1 = GeneralFunctions.GetValueCustom(sheet, sheetInfoTK.StaticCells[j].CellTemplate.RowIndex, startPointColDL, "NumberCellType");
                            object value2 = sheet.Cells[sheetInfoTK.StaticCells[j].CellTemplate.RowIndex - 1, startPointColDLNamTruoc - 1].Value;
                            // Reads as "values differ and isCheck is true". For example, W=500,
                            // AC=450 and isCheck true give a yellow mark with the general text;
                            // with isCheck false the same cell falls through to the branches
                            // below.
                            if (!(ConvertHelpers.ConvertToDouble(value1) == ConvertHelpers.ConvertToDouble(value2) || !isCheck))
                            {
                                // A cell already pink keeps its error colour and gets no warning,
                                // and level is not raised for it.
                                if (sheet.Cells[sheetInfoTK.StaticCells[j].CellTemplate.RowIndex - 1, startPointColDL - 1].BackColor != Color.Pink)
                                {
                                    level = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, sheetInfoTK.StaticCells[j].CellTemplate.RowIndex - 1, startPointColDL - 1, message_order);
                                }
                            }
                            else
                            if (sheetIndex == 0 && (sheetInfoTK.StaticCells[j].CellTemplate.RowIndex == 130
                                || sheetInfoTK.StaticCells[j].CellTemplate.RowIndex == 149))//Kiểm tra chỉ tiêu 130
                            {
                                // Rows 130 and 149 of sheet 0 must not be negative: -1 marks the
                                // cell yellow with the row-specific text, while 0 or more clears
                                // the mark. This runs only when the mismatch warning did not fire,
                                // so a row that both differs and is negative shows the mismatch
                                // text.
                                if (ConvertHelpers.ConvertToDouble(value1) < 0)
                                {
                                    level = 1;
                                    if (sheetInfoTK.StaticCells[j].CellTemplate.RowIndex == 130)
                                    {
                                        HTKKFile.SetNodeBackGroundYellow(sheet, sheetInfoTK.StaticCells[j].CellTemplate.RowIndex - 1, startPointColDL - 1, message_15);
                                    }
                                    else if (sheetInfoTK.StaticCells[j].CellTemplate.RowIndex == 149)
                                    {
                                        HTKKFile.SetNodeBackGroundYellow(sheet, sheetInfoTK.StaticCells[j].CellTemplate.RowIndex - 1, startPointColDL - 1, message_34);
                                    }
                                }
                                else
                                {
                                    // Clears an earlier negative-value warning once the value is
                                    // zero or positive.
                                    HTKKFile.RemoveValidate(sheet, sheetInfoTK.StaticCells[j].CellTemplate.RowIndex - 1, startPointColDL - 1, false);
                                }
                            }
                            else
                            {
                                // Clears an earlier warning once the values agree or checking is
                                // off.
                                HTKKFile.RemoveValidate(sheet, sheetInfoTK.StaticCells[j].CellTemplate.RowIndex - 1, startPointColDL - 1, false);
                            }
                        }
                    }
                }
                // Tab colour from this method's level: 1 turns a white tab yellow and leaves other
                // colours alone, while 0 resets the tab to white even if it was pink. The pink
                // branches cannot fire here, since level never reaches 2.
                if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    return;
                else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    return;
                else if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (level == 0) winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Logged but not thrown again, so a failure partway leaves the marks set before it
                // in place and lets the calling Validate_N continue.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies figures from the earlier data file into the given sheet. isCheckLayDl gates the
        /// copy; when isReadDataFile and callIsCheck are both false, the entry column also gets the
        /// copied value, or 0 when nothing is copied. AutoBindData_N passes true, true, true, so
        /// only the comparison column is filled; ButtonClick_N passes false, the box state, false.
        /// Exceptions are logged and not thrown again.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                //dọc file ok
                List<string> lstPathFileOld = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                // Indexing [0] throws into the catch when getPathDataFileOld returned an empty
                // list.
                string filepath = lstPathFileOld[0];
                //ghi ra số cũ
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int startPointCol = 0;
                int startPointColDL = 0;
                int startPointColDLNamTruoc = 0;
                //
                int startPointColMaSo = 0;
                int startPointColDL2 = 0;
                int startPointColDLNamTruoc2 = 0;
                //
                int startPointColMaSo1 = 0;
                int startPointColDL21 = 0;
                int startPointColDLNamTruoc21 = 0;

                // Each triplet holds the source column in the file, the entry column and the
                // comparison column: R, W and AC for sheets 0, 2 and 3, and J, K and M for sheet
                // 1.
                if (sheetIndex == 0)
                {
                    startPointCol = HTKKFile.ColumnLettersToIndex("R");
                    startPointColDL = HTKKFile.ColumnLettersToIndex("W");
                    startPointColDLNamTruoc = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 2 || sheetIndex == 3)
                {
                    startPointCol = HTKKFile.ColumnLettersToIndex("R");
                    startPointColDL = HTKKFile.ColumnLettersToIndex("W");
                    startPointColDLNamTruoc = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    //
                    startPointCol = HTKKFile.ColumnLettersToIndex("J");
                    startPointColDL = HTKKFile.ColumnLettersToIndex("K");
                    startPointColDLNamTruoc = HTKKFile.ColumnLettersToIndex("M");
                }
                else  // Thuyết minh
                {
                    // Any other index uses two groups, P, T and AF, and AK, AS and AT; the loops
                    // below read them only for sheet 4.
                    startPointColMaSo = HTKKFile.ColumnLettersToIndex("P");
                    startPointColDL2 = HTKKFile.ColumnLettersToIndex("T");
                    startPointColDLNamTruoc2 = HTKKFile.ColumnLettersToIndex("AF");
                    //
                    startPointColMaSo1 = HTKKFile.ColumnLettersToIndex("AK");
                    startPointColDL21 = HTKKFile.ColumnLettersToIndex("AS");
                    startPointColDLNamTruoc21 = HTKKFile.ColumnLettersToIndex("AT");
                }

                //Tìm cell tương ứng
                if (File.Exists(filepath) && isCheckLayDl)
                {
                    // A fresh sheet info is filled from the earlier XML. Its StaticCells carry the
                    // one-based row, column and value saved for each cell and are matched to this
                    // sheet by row.
                    HTKKCMCSheetInfo sheetInfoCu = new HTKKCMCSheetInfo();
                    sheetInfoCu.GetDetailSheetInfo(filepath);
                    // On sheet 4 a saved AK value lands in AT of the same row and, when both flags
                    // are false, in T as well. A saved AF value lands in AS and, in the same case,
                    // in P.
                    if (sheetIndex == 4)
                    {
                        for (int j = 1; j < sheetInfoCu.StaticCells.Count; j++)
                        {
                            if (sheetInfoCu.StaticCells[j].CellTemplate.ColIndex == startPointColMaSo1)
                            {
                                sheet.Cells[sheetInfoCu.StaticCells[j].CellTemplate.RowIndex - 1, startPointColDLNamTruoc21 - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoCu.StaticCells[j].Value);
                                if (!isReadDataFile && !callIsCheck)
                                {
                                    //Ghi độc lập
                                    sheet.Cells[sheetInfoCu.StaticCells[j].CellTemplate.RowIndex - 1, startPointColDL2 - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoCu.StaticCells[j].Value);//Cột 2/Mã số
                                }
                            }
                            //
                            if (sheetInfoCu.StaticCells[j].CellTemplate.ColIndex == startPointColDLNamTruoc2)
                            {
                                sheet.Cells[sheetInfoCu.StaticCells[j].CellTemplate.RowIndex - 1, startPointColDL21 - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoCu.StaticCells[j].Value);
                                if (!isReadDataFile && !callIsCheck)
                                {
                                    sheet.Cells[sheetInfoCu.StaticCells[j].CellTemplate.RowIndex - 1, startPointColMaSo - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoCu.StaticCells[j].Value);//Cột 2/Mã số
                                }
                            }
                        }
                    }
                    else
                    {
                        // Starts at 1 and skips entry 0, as in checkSoNamTruoc.
                        for (int j = 1; j < sheetInfoCu.StaticCells.Count; j++)
                        {
                            // A saved value from the source column goes to the comparison column
                            // of the same row. For example, on sheet 0 a saved R60 value of 1200
                            // sets AC60 to 1200, and through a button click W60 as well.
                            if (sheetInfoCu.StaticCells[j].CellTemplate.ColIndex == startPointCol)
                            {
                                sheet.Cells[sheetInfoCu.StaticCells[j].CellTemplate.RowIndex - 1, startPointColDLNamTruoc - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoCu.StaticCells[j].Value);
                                if (!isReadDataFile && !callIsCheck)
                                {
                                    sheet.Cells[sheetInfoCu.StaticCells[j].CellTemplate.RowIndex - 1, startPointColDL - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoCu.StaticCells[j].Value);//Cột 2/Mã số
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without the file, or with the box unticked, nothing is read. The current
                    // template is walked instead and, only when both flags are false, entry cells
                    // are set to 0; the comparison column is not touched.
                    if (sheetIndex == 4)
                    {
                        // Sheet 4 zeroes T for each AK template cell and P for each AF template
                        // cell.
                        for (int j = 1; j < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; j++)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.ColIndex == startPointColMaSo1)
                            {
                                if (!isReadDataFile && !callIsCheck)
                                {
                                    //Ghi độc lập
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.RowIndex - 1, startPointColDL2 - 1].Value = 0;//Cột 2/Mã số
                                }
                            }
                            //
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.ColIndex == startPointColDLNamTruoc2)
                            {
                                if (!isReadDataFile && !callIsCheck)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.RowIndex - 1, startPointColMaSo - 1].Value = 0;//Cột 2/Mã số
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other sheets zero the entry column (W or K) for each template cell in
                        // the source column.
                        for (int j = 1; j < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; j++)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.ColIndex == startPointCol)
                            {
                                if (!isReadDataFile && !callIsCheck)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.RowIndex - 1, startPointColDL - 1].Value = 0;//Cột 2/Mã số
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and not thrown again, so a failure partway leaves the values written
                // before it in place.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion My function
    }
}
