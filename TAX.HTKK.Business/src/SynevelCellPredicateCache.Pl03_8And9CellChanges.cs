/*
 * Handles cell edits on four appendix sheets of a FarPoint declaration workbook. Each handler
 * finds its sheet and sheet metadata through an index field such as idxPL03_8a, turns column
 * letters into column numbers, and acts according to which column was edited. The actions are
 * filling or copying cells, locking or unlocking row cells, rebuilding totals, and re-running
 * calculations for the first sheet (SheetInfos[0]). Column numbers and iRow are one-based, so each
 * Cells access subtracts 1. Each handler logs and swallows any exception, so steps that ran before
 * a failure stay applied.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.Reflection;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Component;
using TAX.HTKK.Utilities.Controller;

namespace TAX.HTKK.Business
{
    public partial class SynevelCellPredicateCache 
    {
        #region CellChanges
        /// <summary>
        /// Responds to an edit on the 03-8a sheet. The value in column AU of the edited row selects
        /// what happens when column E changes. Edits to AN or AM re-run the first-sheet
        /// calculations TinhCtG4_TK or TinhCtG3_TK.
        /// </summary>
        public void OnPl03_8aCellChange(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetInput = winFpSpread.Sheets[idxPL03_8a];
                HTKKCMCSheetInfo sheetInputInfo = ToKhaiInfo.SheetInfos[idxPL03_8a];

                #region Bảng kê 03-1/TT80 - Bảng 3A: Danh sách công ty có giao dịch liên kết
                #region //Cột B5-2
                // Both ColumnLettersToIndex and the Cells accesses below treat these values as
                // one-based, for example "E" gives 5 and is read as Cells[row, 4].
                int colG05_2 = HTKKFile.ColumnLettersToIndex("F");
                #endregion

                #region //Cột B5-3
                int colB05_3 = HTKKFile.ColumnLettersToIndex("P");
                int colG05_3 = HTKKFile.ColumnLettersToIndex("T");
                #endregion

                #region //Cột B7
                int colG07_2 = HTKKFile.ColumnLettersToIndex("R");
                #endregion
                
                #region //Cột B8
                int colG08_2 = HTKKFile.ColumnLettersToIndex("V");
                #endregion

                #region //Cột B9
                int colG09 = HTKKFile.ColumnLettersToIndex("AA");
                #endregion

                #region //Cột B10
                int colG10 = HTKKFile.ColumnLettersToIndex("BB");
                #endregion
                
                #region //Cột B11-1
                int colG11_1_1 = HTKKFile.ColumnLettersToIndex("AV");
                #endregion

                #region //Cột B11-2
                int colG11_2_1 = HTKKFile.ColumnLettersToIndex("AX");
                #endregion

                #region //Cột B11-3
                int colG11_3_1 = HTKKFile.ColumnLettersToIndex("AY");
                #endregion

                #region //Cột G3
                int colG3_1 = HTKKFile.ColumnLettersToIndex("E");
                #endregion
                #region //Cột AU
                int colAU = HTKKFile.ColumnLettersToIndex("AU");
                #endregion
                #region //Cột AM
                int colAM = HTKKFile.ColumnLettersToIndex("AM");
                #endregion
                #region //Cột AN
                int colAN = HTKKFile.ColumnLettersToIndex("AN");
                #endregion

                // The row's code is read as trimmed text, so a cell holding " 01 " still matches
                // "01".
                string colMerge3 = sheetInput.Cells[(int)(iRow) - 1, colAU - 1].Text.Trim();
                // For code "01", column P gets the taxpayer's mst and is locked with the (true,
                // false) flags. ThayDoiTinhTheoCQTDangBang then gets the tax authority codes along
                // with columns R, AV, T and BB, and the whole-sheet lock rules are applied.
                if (colMerge3 == "01" && iCol == colG3_1)
                {
                    sheetInput.Cells[(int)(iRow) - 1, colB05_3 - 1].Value = TTinChung.mst;
                    GeneralFunctions.LockUnLockCol(sheetInput, (int)(iRow), colB05_3, true, false);
                    ThayDoiTinhTheoCQTDangBang(TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy, sheetInput, sheetInputInfo, colG07_2, colG11_1_1, colG05_3, colG10, (int)(iRow), false);
                    SetLockUnlockBang_P_03_8A(sheetInput, sheetInputInfo, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy); 
                }
                // For any code other than "01", editing E calls LockUnLockCol with (false, true)
                // on columns P, R, T and AA of that row.
                if (colMerge3 != "01")
                {
                    if (iCol == colG3_1)
                    {
                        GeneralFunctions.LockUnLockCol(sheetInput, (int)(iRow), colB05_3, false, true);
                        GeneralFunctions.LockUnLockCol(sheetInput, (int)(iRow), colG07_2, false, true);
                        GeneralFunctions.LockUnLockCol(sheetInput, (int)(iRow), colG05_3, false, true);
                        GeneralFunctions.LockUnLockCol(sheetInput, (int)(iRow), colG09, false, true);
                    }
                }

                if (iCol == colAN)
                {
                    // Uses the _ToKhaiInfo field, not the ToKhaiInfo parameter, so the
                    // recalculation works from the first sheet of that stored declaration.
                    TinhCtG4_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                }
                if (iCol == colAM)
                {
                    TinhCtG3_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                }

                #region //Cột B5-1
                // Code "04" also takes the non-"01" branch above. Because this runs afterwards,
                // column P ends with the (true, true) flags instead of (false, true).
                if (colMerge3 == "04")
                {
                    if (iCol == colG3_1)
                    {
                        GeneralFunctions.LockUnLockCol(sheetInput, (int)(iRow), colB05_3, true, true);
                    }
                }
                #endregion

                // Runs for every code when E changes, so the sheet-wide lock rules are applied
                // last, after the row-level calls above. For code "01" they are applied twice.
                if (iCol == colG3_1)
                    SetLockUnlockBang_P_03_8A(sheetInput, sheetInputInfo, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
                #endregion
            }
            catch (Exception ex)
            {
                // The method name and the exception go to the log. Nothing is rethrown, so the
                // spreadsheet event continues normally.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Responds to an edit on the 03-8b sheet. It keeps three column pairs in step through
        /// SetLaiDongCon, rebuilds column AI subtotals, and when column E changes it flags the cell
        /// pink, reapplies lock rules and reindexes the table.
        /// </summary>
        public void OnPl03_8bCellChange(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region Bảng kê 03-2/TT80 – Bảng 3B1. Giao dịch hàng hóa dịch vụ phát sinh doanh thu, chi phí được tính giá góp vốn, mua bán với các doanh nghiệp liên kết
                HTKKCMCSheetInfo Sheet82InputInfo = ToKhaiInfo.SheetInfos[idxPL03_8b];
                SheetView sheet82 = winFpSpread.Sheets[idxPL03_8b];
                int colB3 = HTKKFile.ColumnLettersToIndex("E");
                int colG2_2 = HTKKFile.ColumnLettersToIndex("F");
                #region //Cột B5-2
                int colG05_2 = HTKKFile.ColumnLettersToIndex("P");
                int colG05_3 = HTKKFile.ColumnLettersToIndex("S");
                int colG05_4 = HTKKFile.ColumnLettersToIndex("AW");
                #endregion

                #region //Cột B5-3
                int colB05_3 = HTKKFile.ColumnLettersToIndex("R");
                int colB05_4 = HTKKFile.ColumnLettersToIndex("AV");
                #endregion

                #region //Cột B5-4
                int colG05_4_2 = HTKKFile.ColumnLettersToIndex("V");
                int colG05_4_3 = HTKKFile.ColumnLettersToIndex("AX");
                #endregion

                #region // Cột B7
                int colG07_2 = HTKKFile.ColumnLettersToIndex("AA");
                int colG07_3_1 = HTKKFile.ColumnLettersToIndex("AY");
                #endregion

                #region //Cột B9
                int colB09_1_1_1 = HTKKFile.ColumnLettersToIndex("AF");
                int colB09_1_1_2 = HTKKFile.ColumnLettersToIndex("AI");
                int colB09_1_2_1 = HTKKFile.ColumnLettersToIndex("AM");
                #endregion

                #region //Cột B10
                int colG10 = HTKKFile.ColumnLettersToIndex("BI");
                #endregion

                #region //Cột B11
                int colB11_1_1 = HTKKFile.ColumnLettersToIndex("AP");
                int colB11_2_1 = HTKKFile.ColumnLettersToIndex("BJ");
                #endregion

                #region //Cột B12
                int colB12 = HTKKFile.ColumnLettersToIndex("AU");
                #endregion

                #region //Cột B13-1
                int colG13_1_1 = HTKKFile.ColumnLettersToIndex("BB");
                int colG13_1_2 = HTKKFile.ColumnLettersToIndex("BC");
                int colG13_1_3 = HTKKFile.ColumnLettersToIndex("BD");
                #endregion

                #region //Cột B13-2
                int colG13_2_1 = HTKKFile.ColumnLettersToIndex("BE");
                int colG13_2_2 = HTKKFile.ColumnLettersToIndex("BF");
                int colG13_2_3 = HTKKFile.ColumnLettersToIndex("BG");
                #endregion

                #region //Cột AZ
                int colAZ = HTKKFile.ColumnLettersToIndex("AZ");
                #endregion
                #region //Cột BA
                int colBA = HTKKFile.ColumnLettersToIndex("BA");
                #endregion

                int[] arrB13_1 = GeneralFunctions.ArrayCellId("AU_7");
                int[] arrB13_2 = GeneralFunctions.ArrayCellId("AU_8");
                // Reads column E of zero-based row 72 on the last sheet of the workbook. The
                // trimmed text is passed on to SetNodeBackGroundPink.
                string ngayLapTKhai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[72, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // Each call pairs a source column with a target column: AF with BB, P with BC, F
                // with BD. Editing E re-runs all three pairs, and editing a source column re-runs
                // only its own pair. The -1 arguments are passed unchanged.
                if (iCol == colB3 || iCol == colB09_1_1_1)
                    GeneralFunctions.SetLaiDongCon(sheet82, Sheet82InputInfo, -1, -1, colB09_1_1_1, colG13_1_1, 0);
                if (iCol == colB3 || iCol == colG05_2)
                    GeneralFunctions.SetLaiDongCon(sheet82, Sheet82InputInfo, -1, -1, colG05_2, colG13_1_2, 0);
                if (iCol == colB3 || iCol == colG2_2)
                    GeneralFunctions.SetLaiDongCon(sheet82, Sheet82InputInfo, -1, -1, colG2_2, colG13_1_3, 0);
                
                // An edit in AF or AI recomputes the AI total for every table on the sheet, not
                // only the table holding the edited row.
                if (iCol == colB09_1_1_1 || iCol == colB09_1_1_2)
                {
                    foreach (HTKKCMCTableInfo itemTableValue in Sheet82InputInfo.Tables)
                    {
                        double colsum = GeneralFunctions.CalculateColSumTable(sheet82,itemTableValue, colB09_1_1_2);
                        int nextpos = itemTableValue.Location.DataLocationTemplateRowStart;
                        // DataLocationTemplateRowStart is used as one-based, so nextpos-2 is the
                        // zero-based row just above the first data row. For example, a start of 10
                        // writes to Cells[8, 34], which is sheet row 9, column AI.
                        sheet82.Cells[nextpos-2, colB09_1_1_2 -1].Value = colsum;
                    }                        
                }
                #region //Cột B5-1
                // Runs on every edit, not only on edits to E. If the row is not inside any table
                // and this call throws, the catch block logs it and skips the rest of the method.
                int pot = GeneralFunctions.DetectIndexOfTable(Sheet82InputInfo, (int)iRow);
                // Collects the rows of that table whose column AU equals "01". More than one such
                // row makes the edited E cell pink.
                List<int> iRowKey = GeneralFunctions.GetRowIndexInSViewByCompare(sheet82, Sheet82InputInfo.Tables[pot], colB12, "01");
                if (iCol == colB3)
                {
                    if (iRowKey.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet82, (int)iRow - 1, colB3 - 1, ngayLapTKhai, 0);
                    }
                }
                #endregion
                if (iCol == colB3)
                    SetLockUnlockBang_P_03_8B(sheet82, Sheet82InputInfo, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
                // Reindexing comes after the lock rules, and only for the table that holds the
                // edited row.
                if (iCol == colB3)
                    GeneralFunctions.fpSpReindexingTableTemplate(sheet82, Sheet82InputInfo.Tables[pot]);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Responds to an edit on the 03-8c sheet. It copies values from column AR into V, re-runs
        /// first-sheet calculations for columns Z and AA, locks or unlocks column J from the code
        /// in AP, and always rebuilds the per-province totals.
        /// </summary>
        public void OnPl03_8cCellChange(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region Bảng kê 03-3//TT80 – Bảng 3B2. Giao dịch hàng hóa dịch vụ phát sinh tại Việt Nam với doanh nghiệp liên kết ở nước ngoài
                HTKKCMCSheetInfo Sheet83InputInfo = ToKhaiInfo.SheetInfos[idxPL03_8c];
                SheetView sheet83 = winFpSpread.Sheets[idxPL03_8c];
                int colG3_2 = HTKKFile.ColumnLettersToIndex("C");

                // Element [1] of each array is compared with iRow - 1 below, so it is handled as a
                // zero-based row number. Those two rows trigger whole-table work instead of the
                // work for a single cell.
                int[] colG08 = GeneralFunctions.ArrayCellId("J_16");
                int[] colG09 = GeneralFunctions.ArrayCellId("J_40");
                int colAP = HTKKFile.ColumnLettersToIndex("AP");
                int colG03_1 = HTKKFile.ColumnLettersToIndex("J");
                int colG04 = HTKKFile.ColumnLettersToIndex("M");
                #region //Cột B5-2
                int colB05_2 = HTKKFile.ColumnLettersToIndex("AI");
                #endregion
                #region //Cột B5-3
                int colB05_3 = HTKKFile.ColumnLettersToIndex("R");
                int colB05_4 = HTKKFile.ColumnLettersToIndex("AK");
                #endregion

                #region //Cột B7
                int colG07_1 = HTKKFile.ColumnLettersToIndex("T");
                int colG07_2 = HTKKFile.ColumnLettersToIndex("AL");
                #endregion
                int colG3_3 = HTKKFile.ColumnLettersToIndex("C");
                int colG03_2 = HTKKFile.ColumnLettersToIndex("AL");
                int colB08_1 = HTKKFile.ColumnLettersToIndex("U");
                int colB08_2 = HTKKFile.ColumnLettersToIndex("V");
                int colG08_2 = HTKKFile.ColumnLettersToIndex("AR");
                int colG09_1_2 = HTKKFile.ColumnLettersToIndex("Y");
                int colG09_1_3 = HTKKFile.ColumnLettersToIndex("Z");
                int colG09_2_1 = HTKKFile.ColumnLettersToIndex("AA");
                int colG09_2_2 = HTKKFile.ColumnLettersToIndex("AB");
                int colG09_2_3 = HTKKFile.ColumnLettersToIndex("AC");

                // An edit in U copies the value now in AR of the same row into V, replacing
                // whatever V held.
                if (iCol == colB08_1) sheet83.Cells[(int)iRow - 1, colB08_2 - 1].Value = sheet83.Cells[(int)iRow - 1, colG08_2 - 1].Value;

                // When the edited row is the "J_40" row, the AR-to-V copy is repeated for every
                // row of the first table. The loop starts at the template's first data row and
                // counts RowsValues.Count rows.
                if (iRow == colG09[1] + 1)
                {
                    HTKKCMCTableInfo Table83Info = Sheet83InputInfo.Tables[0];
                    int StartPos = Table83Info.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < Table83Info.RowsValues.Count; j++)
                    {
                        sheet83.Cells[StartPos + j - 1, colB08_2 - 1].Value = sheet83.Cells[StartPos + j - 1, colG08_2 - 1].Value;
                    }
                }

                if (iCol == colG09_1_3) TinhCtG1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                if (iCol == colG09_2_1) TinhCtG2_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

                string colMerge13 = sheet83.Cells[(int)iRow - 1, colAP - 1].Text.Trim();
                // Editing C locks J with (true, true) when AP holds "03", and calls (false, false)
                // for any other code, including an empty cell.
                if (iCol == colG3_3)
                {
                    if (colMerge13 == "03")
                        GeneralFunctions.LockUnLockCol(sheet83, (int)iRow, colG03_1, true, true);
                    else
                        GeneralFunctions.LockUnLockCol(sheet83, (int)iRow, colG03_1, false, false);
                }

                // An edit on either marker row passes -1, and any other edit passes the edited
                // column number. TinhTongTheoTinh_Pl03_8C is called on every edit, whichever
                // column changed.
                if (iRow == colG08[1] + 1 || iRow == colG09[1] + 1)
                    TinhTongTheoTinh_Pl03_8C(winFpSpread, ToKhaiInfo, -1);
                else
                    TinhTongTheoTinh_Pl03_8C(winFpSpread, ToKhaiInfo, (int)iCol);
                if (iCol == colG3_3)
                    SetLockUnlockBang_P_03_8C(sheet83, Sheet83InputInfo, TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Responds to an edit on the 03-9 sheet. Only edits in columns AF, AI or AM have an
        /// effect: they rebuild TongHopCtG5_TK on the first sheet of the stored _ToKhaiInfo.
        /// </summary>
        public void OnPl03_9CellChange(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region Bảng kê 03-4//TT80 – Bảng 3C. Tổng hợp mô tả phương pháp xác định giá xuất bán so sánh được
                HTKKCMCSheetInfo Sheet84InputInfo = ToKhaiInfo.SheetInfos[idxPL03_9];
                SheetView sheet84 = winFpSpread.Sheets[idxPL03_9];
                int colG05_3 = HTKKFile.ColumnLettersToIndex("R");
                int colB05_3 = HTKKFile.ColumnLettersToIndex("V");
                int colG05_4 = HTKKFile.ColumnLettersToIndex("AA");
                int colB05_4 = HTKKFile.ColumnLettersToIndex("AV");
                int colG05_5 = HTKKFile.ColumnLettersToIndex("AX");
                int colG05_6 = HTKKFile.ColumnLettersToIndex("AY");
                int colG07_3 = HTKKFile.ColumnLettersToIndex("AF");
                int colG07_4 = HTKKFile.ColumnLettersToIndex("AI");
                int colG07_5 = HTKKFile.ColumnLettersToIndex("AM");
                // The non-short-circuit | on bool values gives the same result as ||, because all
                // three comparisons are simple and have no side effects.
                if (iCol == colG07_3 | iCol == colG07_4 | iCol == colG07_5)
                    TongHopCtG5_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
                #endregion
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the method name and then swallowed, the same as in
                // the other handlers.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
