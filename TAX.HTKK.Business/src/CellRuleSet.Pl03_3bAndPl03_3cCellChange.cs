/*
 * Reacts to a single cell edit on two appendix sheets, PL03_3b and PL03_3c. Each handler looks up
 * the sheet and its layout metadata, then finds each table's header cells by their Path strings.
 * It compares the edited row and column against those cells and against fixed column letters. From
 * that it copies values between cells, locks or unlocks dependent cells and triggers recalculation
 * helpers. Totals on the appendix are recomputed first, then totals on sheet 0. Exceptions are
 * caught and logged, so a failing step silently stops the remaining steps of that handler.
 */
using System;
using System.IO;
using System.Linq;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        #region PL03_3B
        /// <summary>
        /// Handles an edit at the 1-based position (iRow, iCol) on sheet PL03_3b. Row and column
        /// are converted to 0-based by subtracting 1 before indexing Cells. Per-table lock and
        /// recalculation work runs first, then the column-driven total recalculations, so later
        /// totals read the values the table loop has just refreshed.
        /// </summary>
        public void CellChange_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[idxPL03_3b];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_3b];

                // Column letters become indices that are compared directly with the 1-based iCol
                // and reduced by 1 when indexing Cells, so they are treated as 1-based. ct_3_mst
                // and ctbt_3 resolve to the same column K.
                int ctbt_10 = HTKKFile.ColumnLettersToIndex("Y");
                int ctbt_11 = HTKKFile.ColumnLettersToIndex("Z");
                int ctbt_12 = HTKKFile.ColumnLettersToIndex("AA");
                int ctbt_13 = HTKKFile.ColumnLettersToIndex("AB");
                int ctbt_15 = HTKKFile.ColumnLettersToIndex("AF");
                int ctbt_15_diachi = HTKKFile.ColumnLettersToIndex("BE");
                int ctbt_14 = HTKKFile.ColumnLettersToIndex("AG");
                int ctbt_17 = HTKKFile.ColumnLettersToIndex("AL");
                int ngay_sctn = HTKKFile.ColumnLettersToIndex("I");
                int ct_4_viec_lam = HTKKFile.ColumnLettersToIndex("AY");
                int ct_3_mst = HTKKFile.ColumnLettersToIndex("K");
                int ctbt_9 = HTKKFile.ColumnLettersToIndex("AZ");
                int ctbt_7 = HTKKFile.ColumnLettersToIndex("AH");
                int ctbt_8 = HTKKFile.ColumnLettersToIndex("AO");
                int ctbt_3 = HTKKFile.ColumnLettersToIndex("K");
                int ctbt_ten_ctbt = HTKKFile.ColumnLettersToIndex("AW");

                // Any edit in columns Y, Z, AA or AB refreshes column AF of the same row by
                // copying the value held in column BE. AF therefore always mirrors BE after those
                // edits.
                if (iCol == ctbt_10 || iCol == ctbt_11 || iCol == ctbt_12 || iCol == ctbt_13)
                {
                    sheetView.Cells[(int)iRow - 1, ctbt_15 - 1].Value = sheetView.Cells[(int)iRow - 1, ctbt_15_diachi - 1].Value;
                }

                // Every table of the sheet is processed, and each one runs its header lookups and
                // the recalculation below on every edit. This happens even when the edit lies
                // outside that table.
                for (int t = 0; t < sheetInfo.Tables.Count; t++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[t];
                    int dataRow = tableInfo.Location.DataLocationTemplateRowStart - 1;

                    // Header cells are located by exact Path match. A path that is absent leaves
                    // the variable null, and the first CellTemplate access on it throws. The catch
                    // below then logs the exception and skips all later steps.
                    HTKKCMCCellInfo uuDaiTen = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                    HTKKCMCCellInfo uuDaiMa = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                    HTKKCMCCellInfo ct10 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                    HTKKCMCCellInfo ct10a = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
                    HTKKCMCCellInfo ct11 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
                    HTKKCMCCellInfo ct12 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));
                    HTKKCMCCellInfo ct13 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                    HTKKCMCCellInfo ct14 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));
                    HTKKCMCCellInfo ct15 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                    HTKKCMCCellInfo ct16 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));
                    HTKKCMCCellInfo ct17 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                    HTKKCMCCellInfo ct18 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));
                    HTKKCMCCellInfo cell_ctc16 = tableInfo.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct16"));
                    // Only the uuDai code text is used untrimmed. It is compared exactly against
                    // UU_DAI_KHAC_TINH, so surrounding spaces would make the comparison false.
                    string uuDaiMaT = sheetView.Cells[uuDaiMa.CellTemplate.RowIndex - 1, uuDaiMa.CellTemplate.ColIndex - 1].Text;
                    string ct10T = sheetView.Cells[ct10.CellTemplate.RowIndex - 1, ct10.CellTemplate.ColIndex - 1].Text.Trim();
                    string ct10aT = sheetView.Cells[ct10a.CellTemplate.RowIndex - 1, ct10a.CellTemplate.ColIndex - 1].Text.Trim();
                    string ct11T = sheetView.Cells[ct11.CellTemplate.RowIndex - 1, ct11.CellTemplate.ColIndex - 1].Text.Trim();
                    string ct12T = sheetView.Cells[ct12.CellTemplate.RowIndex - 1, ct12.CellTemplate.ColIndex - 1].Text.Trim();

                    // A change to either the preference name row or the tax-office row
                    // re-evaluates which tax-office cells are editable.
                    if (iRow == uuDaiTen.CellTemplate.RowIndex || iRow == ct10.CellTemplate.RowIndex)
                    {
                        // The province lock is on only when the preference code equals
                        // UU_DAI_KHAC_TINH. Any other code, including an empty one, passes false.
                        bool lockTinh = uuDaiMaT == UU_DAI_KHAC_TINH;
                        LockTinhCQT(lockTinh, sheetView, ct13, ct14, ct15, ct16, ct17, ct18, null, ct10, ct11);
                        LockUnlockMucBUuDaiCungTinh_PL03_3b(sheetView, sheetInfo);
                    }

                    // Editing the tax-office row propagates the header to the following rows.
                    // Editing exactly its name column also resets the dependent code cell.
                    if (iRow == ct10.CellTemplate.RowIndex)
                    {
                        if (iCol == ct10.CellTemplate.ColIndex)
                        {
                            // The ct11 cell is unlocked and ct12 is blanked before the copy, so a
                            // stale code from the previous office is not carried into later rows.
                            // ct12T is re-read so the local value matches the cleared cell.
                            GeneralFunctions.LockUnLockCol(sheetView, ct11.CellTemplate.RowIndex, ct11.CellTemplate.ColIndex, false, true);
                            sheetView.Cells[ct12.CellTemplate.RowIndex - 1, ct12.CellTemplate.ColIndex - 1].Text = "";
                            ct12T = sheetView.Cells[ct12.CellTemplate.RowIndex - 1, ct12.CellTemplate.ColIndex - 1].Text.Trim();
                        }
                        UpdateCacHangSauLuonGiongHangTruoc_PL03_3b(winFpSpread, ToKhaiInfo);
                    }

                    // Recalculation by preference runs for every table on every edit. When the
                    // edit is on the name or tax-office row, the row copy is then repeated, so the
                    // copied rows reflect the recalculated header.
                    TinhLaiCQTTheoUuDai_PL03_3B(sheetView, TTinChung, PeriodInfo, tableInfo);
                    if (iRow == uuDaiTen.CellTemplate.RowIndex || iRow == ct10.CellTemplate.RowIndex)
                    {
                        UpdateCacHangSauLuonGiongHangTruoc_PL03_3b(winFpSpread, ToKhaiInfo);
                    }
                }

                // The ct16 footer total depends on the tax code column K, the columns Y through
                // AB, AG and AL. An edit in any other column leaves it untouched.
                if (iCol == ct_3_mst || iCol == ctbt_10 || iCol == ctbt_11 || iCol == ctbt_12 || iCol == ctbt_13 || iCol == ctbt_14 || iCol == ctbt_17)
                {
                    TinhCt16PL03_3b(sheetView, sheetInfo);
                }

                // The sheet-0 totals read _ToKhaiInfo, the class field, rather than the ToKhaiInfo
                // parameter. The C11, C12 and C13 checks differ only in whether AG and AL are
                // included.
                if (iCol == ctbt_10 || iCol == ctbt_11 || iCol == ctbt_12 || iCol == ctbt_13 || iCol == ctbt_14)
                    TinhCtC11_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);


                if (iCol == ctbt_10 || iCol == ctbt_11 || iCol == ctbt_12 || iCol == ctbt_13 || iCol == ctbt_14 || iCol == ctbt_17)
                    TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);


                if (iCol == ctbt_10 || iCol == ctbt_11 || iCol == ctbt_12 || iCol == ctbt_13 || iCol == ctbt_14 || iCol == ctbt_17)
                    TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);


                // Because && binds tighter than ||, this condition means column K, or any column
                // whose index lies from Y through AO inclusive. AH, for example, falls inside that
                // range.
                if (iCol == ct_3_mst || iCol >= ctbt_10 && iCol <= ctbt_8)
                {
                    TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                }

            }
            catch (Exception ex)
            {
                // The log entry is keyed by this method's name. The exception is not rethrown, so
                // the edit stands even when recalculation stopped midway.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region PL03_3C
        /// <summary>
        /// Handles an edit at the 1-based position (iRow, iCol) on sheet PL03_3c. It follows the
        /// same lookup pattern as PL03_3b. In addition, two checkbox rows govern whether their
        /// detail cells are editable, and several header rows copy values in from columns T and U.
        /// </summary>
        public void CellChange_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[idxPL03_3c];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_3c];

                int ct09 = HTKKFile.ColumnLettersToIndex("T");
                int ct08 = HTKKFile.ColumnLettersToIndex("K");
                int ctbt_10 = HTKKFile.ColumnLettersToIndex("U");

                // Each table repeats the full lookup and the checks below, because the row
                // positions being compared come from that table's own header cells.
                for (int t = 0; t < sheetInfo.Tables.Count; t++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[t];

                    #region Cell Static
                    HTKKCMCCellInfo uuDaiTen = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                    HTKKCMCCellInfo uuDaiMa = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                    HTKKCMCCellInfo ct10 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                    HTKKCMCCellInfo ct10a = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
                    HTKKCMCCellInfo ct11 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
                    HTKKCMCCellInfo ct12 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));
                    HTKKCMCCellInfo ct13 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                    HTKKCMCCellInfo ct14 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));
                    HTKKCMCCellInfo ct15 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                    HTKKCMCCellInfo ct16 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));
                    HTKKCMCCellInfo ct17 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                    HTKKCMCCellInfo ct18 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));
                    HTKKCMCCellInfo ct19 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("dn_sdld_nu"));
                    HTKKCMCCellInfo ct20 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("sold_nu"));
                    HTKKCMCCellInfo ct21 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("so_xn_sdld_nu"));
                    HTKKCMCCellInfo ct22 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ngay_xn_sdld_nu"));
                    HTKKCMCCellInfo ct23 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("dn_sdld_dtoc"));
                    HTKKCMCCellInfo ct24 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("sold_dtoc"));
                    HTKKCMCCellInfo ct25 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("so_xn_sdld_dtoc"));
                    HTKKCMCCellInfo ct26 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("ngay_xn_sdld_dtoc"));
                    HTKKCMCCellInfo ct27 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("giam_TNDN_ldNu"));
                    HTKKCMCCellInfo ct28 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("giam_TNDN_ldDToc"));
                    HTKKCMCCellInfo ct29 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct14"));
                    HTKKCMCCellInfo ct30 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct17"));
                    HTKKCMCCellInfo ct31 = tableInfo.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct19"));
                    // These lookups use FirstOrDefault, which also yields null when the path is
                    // absent. Any later CellTemplate access on a null result throws into the
                    // catch.
                    HTKKCMCCellInfo ct32 = tableInfo.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/ct10");
                    HTKKCMCCellInfo ct33 = tableInfo.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/ct15");
                    HTKKCMCCellInfo ct34 = tableInfo.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/ct18");
                    HTKKCMCCellInfo ct35 = tableInfo.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_uuDai/ct20");
                    HTKKCMCCellInfo ct36 = tableInfo.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct21");
                    HTKKCMCCellInfo ct37 = tableInfo.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct22");
                    HTKKCMCCellInfo ct38 = tableInfo.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct23");
                    HTKKCMCCellInfo ct39 = tableInfo.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct24");
                    HTKKCMCCellInfo ct40 = tableInfo.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct25");
                    #endregion

                    // Editing column K, or the ct15, ct18 or ct20 rows, refreshes the ct21 cell
                    // from column T of its own row.
                    if (iCol == ct08 || iRow == ct33.CellTemplate.RowIndex || iRow == ct34.CellTemplate.RowIndex || iRow == ct35.CellTemplate.RowIndex)
                        sheetView.Cells[ct36.CellTemplate.RowIndex - 1, ct36.CellTemplate.ColIndex - 1].Value = sheetView.Cells[ct36.CellTemplate.RowIndex - 1, ct09 - 1].Value;

                    // Edits on the ct18 and ct20 rows also change the sheet-0 C13 total, which is
                    // computed from the class field _ToKhaiInfo.
                    if (iRow == ct34.CellTemplate.RowIndex || iRow == ct35.CellTemplate.RowIndex)
                        TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

                    // The range starts at the ct10 row inclusive and ends before the ct15 row. An
                    // edit anywhere in those rows recopies column U of the ct15 row into the ct15
                    // cell. If ct15 sits above ct10, the range is empty and nothing is copied.
                    if (iRow >= ct32.CellTemplate.RowIndex && iRow < ct33.CellTemplate.RowIndex)
                    {
                        sheetView.Cells[ct33.CellTemplate.RowIndex - 1, ct33.CellTemplate.ColIndex - 1].Value = sheetView.Cells[ct33.CellTemplate.RowIndex - 1, ctbt_10 - 1].Value;
                    }

                    string uuDaiMaT = sheetView.Cells[uuDaiMa.CellTemplate.RowIndex - 1, uuDaiMa.CellTemplate.ColIndex - 1].Text;
                    string ct10T = sheetView.Cells[ct10.CellTemplate.RowIndex - 1, ct10.CellTemplate.ColIndex - 1].Text.Trim();
                    string ct10aT = sheetView.Cells[ct10a.CellTemplate.RowIndex - 1, ct10a.CellTemplate.ColIndex - 1].Text.Trim();
                    string ct11T = sheetView.Cells[ct11.CellTemplate.RowIndex - 1, ct11.CellTemplate.ColIndex - 1].Text.Trim();
                    string ct12T = sheetView.Cells[ct12.CellTemplate.RowIndex - 1, ct12.CellTemplate.ColIndex - 1].Text.Trim();

                    // Unlike PL03_3b, only the preference name row triggers the province lock
                    // here. Tax-office row edits do not re-evaluate it.
                    if (iRow == uuDaiTen.CellTemplate.RowIndex)
                        LockTinhCQT(uuDaiMaT == UU_DAI_KHAC_TINH, sheetView, ct13, ct14, ct15, ct16, ct17, ct18, null, ct10, ct11);

                    if (iRow == ct10.CellTemplate.RowIndex)
                    {
                        // Changing the tax-office name unlocks the ct11 cell and clears the ct12
                        // code, then re-reads ct12T. No row propagation follows on this sheet.
                        if (iCol == ct10.CellTemplate.ColIndex)
                        {
                            GeneralFunctions.LockUnLockCol(sheetView, ct11.CellTemplate.RowIndex, ct11.CellTemplate.ColIndex, false, true);
                            sheetView.Cells[ct12.CellTemplate.RowIndex - 1, ct12.CellTemplate.ColIndex - 1].Text = "";
                            ct12T = sheetView.Cells[ct12.CellTemplate.RowIndex - 1, ct12.CellTemplate.ColIndex - 1].Text.Trim();
                        }
                    }

                    // Convert.ToBoolean returns false for a null cell value and parses the strings
                    // "True" and "False". Any other text throws, which the catch logs.
                    bool ct27b = Convert.ToBoolean(sheetView.Cells[ct19.CellTemplate.RowIndex - 1, ct19.CellTemplate.ColIndex - 1].Value);
                    bool ct28b = Convert.ToBoolean(sheetView.Cells[ct23.CellTemplate.RowIndex - 1, ct23.CellTemplate.ColIndex - 1].Value);

                    // The checkbox state is mirrored into the ct27 cell. The three detail cells
                    // for this group then receive one flag pair when the box is ticked and the
                    // other pair when it is cleared, so their state always follows the box.
                    if (iRow == ct19.CellTemplate.RowIndex)
                    {
                        sheetView.Cells[ct27.CellTemplate.RowIndex - 1, ct27.CellTemplate.ColIndex - 1].Value = ct27b;
                        if (ct27b)
                        {
                            GeneralFunctions.LockUnLockCol(sheetView, ct20.CellTemplate.RowIndex, ct20.CellTemplate.ColIndex, false, false);
                            GeneralFunctions.LockUnLockCol(sheetView, ct21.CellTemplate.RowIndex, ct21.CellTemplate.ColIndex, false, false);
                            GeneralFunctions.LockUnLockCol(sheetView, ct22.CellTemplate.RowIndex, ct22.CellTemplate.ColIndex, false, false);
                        }
                        else
                        {
                            GeneralFunctions.LockUnLockCol(sheetView, ct20.CellTemplate.RowIndex, ct20.CellTemplate.ColIndex, true, true);
                            GeneralFunctions.LockUnLockCol(sheetView, ct21.CellTemplate.RowIndex, ct21.CellTemplate.ColIndex, true, true);
                            GeneralFunctions.LockUnLockCol(sheetView, ct22.CellTemplate.RowIndex, ct22.CellTemplate.ColIndex, true, true);
                        }
                    }
                    // This repeats the same handling for the second checkbox group, with ct23
                    // controlling ct28 and the cells ct24 to ct26.
                    if (iRow == ct23.CellTemplate.RowIndex)
                    {
                        sheetView.Cells[ct28.CellTemplate.RowIndex - 1, ct28.CellTemplate.ColIndex - 1].Value = ct28b;
                        if (ct28b)
                        {
                            GeneralFunctions.LockUnLockCol(sheetView, ct24.CellTemplate.RowIndex, ct24.CellTemplate.ColIndex, false, false);
                            GeneralFunctions.LockUnLockCol(sheetView, ct25.CellTemplate.RowIndex, ct25.CellTemplate.ColIndex, false, false);
                            GeneralFunctions.LockUnLockCol(sheetView, ct26.CellTemplate.RowIndex, ct26.CellTemplate.ColIndex, false, false);
                        }
                        else
                        {
                            GeneralFunctions.LockUnLockCol(sheetView, ct24.CellTemplate.RowIndex, ct24.CellTemplate.ColIndex, true, true);
                            GeneralFunctions.LockUnLockCol(sheetView, ct25.CellTemplate.RowIndex, ct25.CellTemplate.ColIndex, true, true);
                            GeneralFunctions.LockUnLockCol(sheetView, ct26.CellTemplate.RowIndex, ct26.CellTemplate.ColIndex, true, true);
                        }
                    }

                    // The ct17 and ct19 lock rule is re-evaluated only when one of the two
                    // checkbox rows changes, since those rows are its inputs.
                    if (iRow == ct19.CellTemplate.RowIndex || iRow == ct23.CellTemplate.RowIndex)
                    {
                        LockCt17Ct19PL03_3c(sheetView, ToKhaiInfo.SheetInfos[idxPL03_3c]);
                    }

                    // The same-province block lock is re-evaluated on every edit for every table.
                    LockUnlockMucBUuDaiCungTinh_PL03_3c(sheetView, ToKhaiInfo.SheetInfos[idxPL03_3c]);

                    // Rows from ct10 up to, but not including, the ct14 row refresh the ct14 cell
                    // by copying column T of its own row. This follows the same pattern as the
                    // ct15 copy above, but with a different source column and end row.
                    if (iRow >= ct32.CellTemplate.RowIndex && iRow < ct29.CellTemplate.RowIndex)
                    {
                        sheetView.Cells[ct29.CellTemplate.RowIndex - 1, ct29.CellTemplate.ColIndex - 1].Value = sheetView.Cells[ct29.CellTemplate.RowIndex - 1, ct09 - 1].Value;
                    }

                    // The appendix ct21 total is recomputed before the sheet-0 E1 total. This
                    // happens only for edits on the ct15, ct18, ct20 or preference name rows.
                    if (iRow == ct33.CellTemplate.RowIndex || iRow == ct34.CellTemplate.RowIndex
                        || iRow == ct35.CellTemplate.RowIndex || iRow == uuDaiTen.CellTemplate.RowIndex)
                    {
                        TinhCt21PL03_3c(sheetView, ToKhaiInfo.SheetInfos[idxPL03_3c]);
                        TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                // The log entry is keyed by this method's name and the exception is swallowed, so
                // no error reaches the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
