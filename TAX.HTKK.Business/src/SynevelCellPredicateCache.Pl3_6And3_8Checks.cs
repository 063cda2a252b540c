/*
 * Runs on-screen validation for three appendix sheets of a FarPoint spreadsheet declaration, at
 * sheet indexes idxPL03_6, idxPL03_8 and idxPL03_8a. checkPL3_6, checkPL3_8 and checkPL3_8a follow
 * the same order: read the sheet's incoming warning level from levelWarning, skip everything when
 * the sheet is hidden, clear old validation marks on the cells they test, then re-test each data
 * row and paint failing cells pink with a message fetched by HTKKFile.GetMessage for a cell id
 * such as E_26. Row ranges come from the HTKKCMCTableInfo layout in ToKhaiInfo, while the values
 * tested come from the live SheetView. Any failing check raises the local level to 2, the final
 * level picks the tab colour, and exceptions are logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public partial class SynevelCellPredicateCache
    {
        /// <summary>
        /// Validates the N10 cell and the two data tables of sheet idxPL03_6. Nothing in this
        /// method sets level 1, so a yellow tab results only when levelWarning already held 1 for
        /// this sheet and no check fails; a missing key gives 0 and a white tab.
        /// </summary>
        private void checkPL3_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelWarningPl = 0;
                // TryGetValue leaves 0 when the sheet has no entry, so the checks start from the
                // level passed in and can only raise it to 2.
                levelWarning.TryGetValue(idxPL03_6, out levelWarningPl);
                SheetView sheetView = winFpSpread.Sheets[idxPL03_6];
                // Hidden sheets are skipped entirely, including the tab-colour update, so their
                // cells keep whatever marks they already had.
                if (sheetView.Visible)
                {
                    #region TTC
                    // ArrayCellId returns a pair that is used here as [1] = row and [0] = column
                    // for Cells; the table loops below take only element [0] and supply the row
                    // themselves.
                    int[] arrIdN10 = GeneralFunctions.ArrayCellId("N_10");
                    // The old mark is cleared before testing, so a value that has since been
                    // corrected no longer shows pink.
                    HTKKFile.RemoveValidate(sheetView, arrIdN10[1], arrIdN10[0]);
                    object valN10 = sheetView.Cells[arrIdN10[1], arrIdN10[0]].Value;
                    // Convert.ToInt32 turns a null cell into 0 and rounds a fractional value, so
                    // 10.4 becomes 10 and passes. Example: year 2024 with 12 is flagged; year 2025
                    // with 12 is not.
                    if (Convert.ToInt32(PeriodInfo.Nam) < 2025 && Convert.ToInt32(valN10) > 10)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, arrIdN10[1], arrIdN10[0], "Được nhập tối đa 10%");
                        levelWarningPl = 2;
                    }
                    #endregion

                    // Sheet and table metadata are looked up with the same index as the spread
                    // sheet, so the two collections must stay aligned.
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_6];

                    #region bảng 1
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    // DataLocationTemplateRowStart is one higher than the zero-based Cells row;
                    // with a start of 26, row i = 0 is Cells row 25, and RowsValues.Count rows
                    // follow it.
                    int indexRow = tableInfo.Location.DataLocationTemplateRowStart - 1;

                    string codeNganhNghe = "";
                    double tiLeChiPhiNambandau = 0;
                    // The declaration year is held as a double so the code column can be compared
                    // with it numerically.
                    double namKK = ConvertHelpers.ConvertToDouble(PeriodInfo.Nam);
                    int indexCodeNganhNghe = GeneralFunctions.ArrayCellId("D_26")[0];
                    int indexTiLeChiPhiNamBanHanh = GeneralFunctions.ArrayCellId("X_26")[0];
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        // Column D is read as display Text for the format test, while column X is
                        // read as Value and converted to a number for the sign test.
                        codeNganhNghe = sheetView.Cells[indexRow + i, indexCodeNganhNghe].Text;
                        tiLeChiPhiNambandau = ConvertHelpers.ConvertToDouble(sheetView.Cells[indexRow + i, indexTiLeChiPhiNamBanHanh].Value);

                        // D gets RemoveValidate and X gets RemoveValidateBackGround before any
                        // test, so each row starts unmarked on this pass.
                        HTKKFile.RemoveValidate(sheetView, indexRow + i, indexCodeNganhNghe);
                        HTKKFile.RemoveValidateBackGround(sheetView, indexRow + i, indexTiLeChiPhiNamBanHanh);

                        // An empty code is accepted; only a filled code must be numeric and must
                        // lie between namKK - 5 and namKK inclusive.
                        if (!String.IsNullOrEmpty(codeNganhNghe))
                        {
                            if (!HTKKFormater.IsNumber(codeNganhNghe))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, indexCodeNganhNghe, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_59")));
                                levelWarningPl = 2;
                            }
                            else if (ConvertHelpers.ConvertToDouble(codeNganhNghe) > namKK || ConvertHelpers.ConvertToDouble(codeNganhNghe) < namKK - 5)
                            {
                                // Example for year 2024: codes 2019 through 2024 pass, while 2018
                                // or 2025 is flagged with the E_58 message.
                                HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, indexCodeNganhNghe, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_58")));
                                levelWarningPl = 2;
                            }
                        }
                        // A negative X value is flagged even when the code cell is empty; zero
                        // passes.
                        if (tiLeChiPhiNambandau < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, indexTiLeChiPhiNamBanHanh, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_57")));
                            levelWarningPl = 2;
                        }
                    }
                    #endregion

                    #region bảng 2
                    // The second table reuses indexRow, codeNganhNghe and indexCodeNganhNghe, now
                    // pointing at its own start row and at column D taken from D_39.
                    tableInfo = sheetInfo.Tables[1];
                    indexRow = tableInfo.Location.DataLocationTemplateRowStart - 1;

                    string maCMKDCT = "";
                    namKK = ConvertHelpers.ConvertToDouble(PeriodInfo.Nam);
                    indexCodeNganhNghe = GeneralFunctions.ArrayCellId("D_39")[0];
                    int indexcoCMKDCT = GeneralFunctions.ArrayCellId("AH_39")[0];

                    int indexCpSxxh = GeneralFunctions.ArrayCellId("O_39")[0];
                    int indexCpSxxhTruoc = GeneralFunctions.ArrayCellId("Q_39")[0];
                    int indexCpTtttsp = GeneralFunctions.ArrayCellId("R_39")[0];
                    int indexCpTtttspTruoc = GeneralFunctions.ArrayCellId("U_39")[0];
                    int indexCpQltt = GeneralFunctions.ArrayCellId("V_39")[0];
                    int indexCpQlttTruoc = GeneralFunctions.ArrayCellId("X_39")[0];
                    int indexTongQuyLuong = GeneralFunctions.ArrayCellId("Z_39")[0];
                    // arrIndex gathers the seven amount columns O, Q, R, U, V, X and Z so they can
                    // be cleared and flagged together.
                    int[] arrIndex = { 
                        indexCpSxxh,
                        indexCpSxxhTruoc,
                        indexCpTtttsp,
                        indexCpTtttspTruoc,
                        indexCpQltt,
                        indexCpQlttTruoc,
                        indexTongQuyLuong
                    };

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        codeNganhNghe = sheetView.Cells[indexRow + i, indexCodeNganhNghe].Text;
                        // Column AH is compared as exact text; only the string "0" triggers the
                        // check below, so a blank cell or "00" does not.
                        maCMKDCT = sheetView.Cells[indexRow + i, indexcoCMKDCT].Text;

                        HTKKFile.RemoveValidate(sheetView, indexRow + i, indexCodeNganhNghe);
                        // All seven amount columns are cleared on every pass, so a row whose AH no
                        // longer holds "0" loses the earlier E_61 marks.
                        for (int j = 0; j < arrIndex.Length; j++)
                        {
                            HTKKFile.RemoveValidate(sheetView, indexRow + i, arrIndex[j]);
                        }

                        if (!String.IsNullOrEmpty(codeNganhNghe))
                        {
                            if (!HTKKFormater.IsNumber(codeNganhNghe))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, indexCodeNganhNghe, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_59")));
                                levelWarningPl = 2;
                            }
                            else if (ConvertHelpers.ConvertToDouble(codeNganhNghe) > namKK)
                            {
                                // Unlike the first table there is no lower bound here: for year
                                // 2024 any numeric code up to 2024 passes and 2025 is flagged with
                                // E_60.
                                HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, indexCodeNganhNghe, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_60")));
                                levelWarningPl = 2;
                            }
                        }

                        // When AH is "0", all seven amount columns are painted with E_61 whatever
                        // they contain, and the level is raised once for the row.
                        if (maCMKDCT == "0")
                        {
                            for (int j = 0; j < arrIndex.Length; j++)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, arrIndex[j], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_61")));
                            }
                            levelWarningPl = 2;
                        }
                    }
                    #endregion

                    // Level 2 gives a pink tab, 1 a yellow tab and any other value a white one;
                    // this step is reached only when no exception was thrown.
                    if (levelWarningPl == 2)
                        winFpSpread.TabStrip[idxPL03_6].BackColor = Color.Pink;
                    else if (levelWarningPl == 1)
                        winFpSpread.TabStrip[idxPL03_6].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_6].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under the method name and swallowed, so rows after the
                // failing one are not checked and the tab colour keeps its previous state.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL3_6B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPLND114(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates the single data table of sheet idxPL03_8 row by row, against required-field
        /// rules and against a code in column AR that selects how column P is checked.
        /// </summary>
        private void checkPL3_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelWarningPl = 0;
                levelWarning.TryGetValue(idxPL03_8, out levelWarningPl);
                SheetView sheetView = winFpSpread.Sheets[idxPL03_8];
                if (sheetView.Visible)
                {
                    #region laydulieu

                    // Messages are fetched once before the loop because every row reuses the same
                    // texts.
                    string msgBatBuoc = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26"));
                    string msgMaSdMST = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_70"));
                    string msgMaSdMSTCQT = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_65"));
                    string msgMaSdMSTCQTNDK = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_66"));
                    string msgMaSdMSTKhac = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_80"));
                    string msgMaSdCMND = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_67"));
                    string msgMaSdThoiGian = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_183"));
                    #endregion

                    #region bảng dữ liệu
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int indexRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    string maKhau = "";
                    string soDKCuTruocKhiThayDoiMa = "";
                    string ngay = "";
                    string mst = "";
                    string maCQT = "";
                    string noiDK = "";
                    string soGP = "";
                    // AR_21 addresses one fixed cell; its value is read inside the loop but is the
                    // same for every row.
                    int[] indexColTruThayDoiTheoQd = GeneralFunctions.ArrayCellId("AR_21");

                    // ColumnLettersToIndex gives a number one above the zero-based column, which
                    // is why each Cells access subtracts 1 while the helper call below receives
                    // the raw values.
                    int colMaKhau = HTKKFile.ColumnLettersToIndex("E");
                    int colTruocKhiThayDoiMa = HTKKFile.ColumnLettersToIndex("AR");
                    int colMST = HTKKFile.ColumnLettersToIndex("P");
                    int colMaCQT = HTKKFile.ColumnLettersToIndex("S");
                    int colThayDoiTheoQd = HTKKFile.ColumnLettersToIndex("AT");
                    int colNgay = HTKKFile.ColumnLettersToIndex("R");
                    int colSoDKThue = HTKKFile.ColumnLettersToIndex("AS");
                    int colNoiDK = HTKKFile.ColumnLettersToIndex("V");
                    int colSoGP = HTKKFile.ColumnLettersToIndex("AA");

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        // soDKCuTruocKhiThayDoiMa holds the untrimmed AR text; the "02" and "03"
                        // tests below need an exact match, so " 02" selects neither branch.
                        soDKCuTruocKhiThayDoiMa = sheetView.Cells[indexRow + i, colTruocKhiThayDoiMa - 1].Text;
                        maKhau = sheetView.Cells[indexRow + i, colMaKhau - 1].Text;
                        mst = sheetView.Cells[indexRow + i, colMST - 1].Text;
                        maCQT = sheetView.Cells[indexRow + i, colMaCQT - 1].Text;
                        ngay = sheetView.Cells[indexRow + i, colNgay - 1].Text;
                        noiDK = sheetView.Cells[indexRow + i, colNoiDK - 1].Text;
                        soGP = sheetView.Cells[indexRow + i, colSoGP - 1].Text;

                        // Only E, P, S, R, V and AA are cleared, and those are the columns this
                        // loop may paint.
                        HTKKFile.RemoveValidate(sheetView, indexRow + i, colMaKhau - 1);
                        HTKKFile.RemoveValidate(sheetView, indexRow + i, colMST - 1);
                        HTKKFile.RemoveValidate(sheetView, indexRow + i, colMaCQT - 1);
                        HTKKFile.RemoveValidate(sheetView, indexRow + i, colNgay - 1);
                        HTKKFile.RemoveValidate(sheetView, indexRow + i, colNoiDK - 1);
                        HTKKFile.RemoveValidate(sheetView, indexRow + i, colSoGP - 1);

                        // A row missing either E or AR gets the required-field mark on column E,
                        // and the AR_21 test is skipped for that row.
                        if (String.IsNullOrEmpty(maKhau) || String.IsNullOrEmpty(soDKCuTruocKhiThayDoiMa))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colMaKhau - 1, msgBatBuoc);
                            levelWarningPl = 2;
                        }
                        else
                        {
                            // Convert.ToInt32 maps a null cell to 0; when the fixed cell holds 2
                            // or more, a trimmed AR value of "01" is rejected with E_183 on column
                            // E.
                            if (Convert.ToInt32(sheetView.Cells[indexColTruThayDoiTheoQd[1], indexColTruThayDoiTheoQd[0]].Value) > 1)
                            {
                                if (sheetView.Cells[indexRow + i, colTruocKhiThayDoiMa - 1].Text.Trim() == "01")
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colMaKhau - 1, msgMaSdThoiGian);
                                    levelWarningPl = 2;
                                }
                            }
                        }

                        if (soDKCuTruocKhiThayDoiMa == "02" || soDKCuTruocKhiThayDoiMa == "03")
                        {
                            // Only "02" reaches the helper, because the inner test excludes "03".
                            // Columns R, AS, S and AT go in the one-higher numbering, -1 fills the
                            // last three column slots, and the row is indexRow + i + 1, which
                            // equals DataLocationTemplateRowStart + i.
                            if (soDKCuTruocKhiThayDoiMa != "03")
                                GeneralFunctions.CheckTinhTheoCQTDangBangKhac_TSC(
                                    TTinChung.maCQTCapCuc,
                                    TTinChung.maCQTNoiNop,
                                    sheetView,
                                    colNgay, colSoDKThue, colMaCQT,
                                    colThayDoiTheoQd, -1, -1, -1,
                                    indexRow + i + 1);
                        }

                        // Columns R, S and AA are required only while unlocked, so a locked empty
                        // cell is accepted; column V is required unconditionally.
                        if (String.IsNullOrEmpty(ngay) && !sheetView.Cells[indexRow + i, colNgay - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colNgay - 1, msgBatBuoc);
                            levelWarningPl = 2;
                        }

                        if (String.IsNullOrEmpty(maCQT) && !sheetView.Cells[indexRow + i, colMaCQT - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colMaCQT - 1, msgBatBuoc);
                            levelWarningPl = 2;
                        }

                        if (String.IsNullOrEmpty(noiDK))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colNoiDK - 1, msgBatBuoc);
                            levelWarningPl = 2;
                        }

                        if (String.IsNullOrEmpty(soGP) && !sheetView.Cells[indexRow + i, colSoGP - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colSoGP - 1, msgBatBuoc);
                            levelWarningPl = 2;
                        }

                        // Column P is validated only when it is filled and AR is "02" or "03"; any
                        // other AR value leaves it unchecked.
                        if (!String.IsNullOrEmpty(mst))
                        {
                            if (soDKCuTruocKhiThayDoiMa == "02")
                            {
                                // Under "02" a 13- or 14-character value goes to CheckMaSoThue
                                // (E_80 on failure), a 5-character value goes to CheckMaSoThue5So
                                // (E_66), and every other length, including 10, is flagged with
                                // E_65.
                                if (mst.Length == 13 || mst.Length == 14)
                                {
                                    if (!ValidateBase.CheckMaSoThue(mst))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colMST - 1, msgMaSdMSTKhac);
                                        levelWarningPl = 2;
                                    }
                                }
                                else
                                {
                                    if (mst.Length == 5)
                                    {
                                        if (!ValidateBase.CheckMaSoThue5So(mst))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colMST - 1, msgMaSdMSTCQTNDK);
                                            levelWarningPl = 2;
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colMST - 1, msgMaSdMSTCQT);
                                        levelWarningPl = 2;
                                    }
                                }
                            }
                            else
                            {
                                if (soDKCuTruocKhiThayDoiMa == "03")
                                {
                                    // Under "03", a 10-, 13- or 14-character value must pass
                                    // CheckMaSoThue and a 5-character value must pass
                                    // CheckMaSoThue5So. Any other length is flagged with E_70.
                                    if (mst.Length == 10)
                                    {
                                        if (!ValidateBase.CheckMaSoThue(mst))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colMST - 1, msgMaSdMST);
                                            levelWarningPl = 2;
                                        }
                                    }
                                    else if (mst.Length == 13 || mst.Length == 14)
                                    {
                                        // 13 and 14 characters share the E_80 message with the
                                        // "02" branch, while a failing 10-character value gets
                                        // E_70.
                                        if (!ValidateBase.CheckMaSoThue(mst))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colMST - 1, msgMaSdMSTKhac);
                                            levelWarningPl = 2;
                                        }
                                    }
                                    else
                                    {
                                        if (mst.Length == 5)
                                        {
                                            if (!ValidateBase.CheckMaSoThue5So(mst))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colMST - 1, msgMaSdMSTCQTNDK);
                                                levelWarningPl = 2;
                                            }
                                        }
                                        else
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colMST - 1, msgMaSdMST);
                                            levelWarningPl = 2;
                                        }
                                    }
                                }
                            }
                        }
                        
                    }

                    #endregion

                    // Same colour rule as checkPL3_6, applied to this sheet's tab.
                    if (levelWarningPl == 2)
                        winFpSpread.TabStrip[idxPL03_8].BackColor = Color.Pink;
                    else if (levelWarningPl == 1)
                        winFpSpread.TabStrip[idxPL03_8].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_8].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates the data table of sheet idxPL03_8a. The local names do not follow the column
        /// letters: ngay is read from AU, maCQT from P, soGp from T, noiDkxuat from R, noiDkNhap
        /// from V and soDkNhap from AA, and the checks below act on those columns.
        /// </summary>
        private void checkPL3_8a(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelWarningPl = 0;
                levelWarning.TryGetValue(idxPL03_8a, out levelWarningPl);
                SheetView sheetView = winFpSpread.Sheets[idxPL03_8a];
                if (sheetView.Visible)
                {
                     #region laydulieu

                    string msgBatBuoc = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26"));
                    // msgMaSdMSTCQTNDK here comes from E_184, not E_66 as in checkPL3_8, and is
                    // used only for repeated AY values.
                    string msgMaSdMSTCQTNDK = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_184"));
                    string msgThayDoi432 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_199"));

                     HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8a];
                     HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int indexRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                     string maKhau = "";
                     string mst = "";
                     string ngay = "";
                     string soGp = "";
                     string maCQT = "";
                     string noiDkxuat = "";
                     string noiDkNhap = "";
                     string soDkNhap = "";
                    // AU_2 is one fixed cell read once before the loop; a null gives 0, and
                    // non-numeric text throws into the catch before any row is checked.
                    int[] indexColTruThayDoiTheoQd = GeneralFunctions.ArrayCellId("AU_2");
                    int colMaKhau = HTKKFile.ColumnLettersToIndex("E");
                    int colThayDoiQd = HTKKFile.ColumnLettersToIndex("AU");
                    int colMST = HTKKFile.ColumnLettersToIndex("F");
                    int colNgay = HTKKFile.ColumnLettersToIndex("P");
                    int colSoDkthue = HTKKFile.ColumnLettersToIndex("T");
                    int colMaCQT = HTKKFile.ColumnLettersToIndex("R");
                    int colDkxuat = HTKKFile.ColumnLettersToIndex("V");
                    int colDKnhap = HTKKFile.ColumnLettersToIndex("AA");
                    int colCmnd = HTKKFile.ColumnLettersToIndex("AY");
                    int colNguoiKy = HTKKFile.ColumnLettersToIndex("BB");
                    int colSoGoiPheDuyet = HTKKFile.ColumnLettersToIndex("AV");
                    int indexColTaiCoQuanThue = Convert.ToInt32(sheetView.Cells[indexColTruThayDoiTheoQd[1], indexColTruThayDoiTheoQd[0]].Value);
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                     {
                         maKhau = sheetView.Cells[indexRow + i, colMaKhau - 1].Text;
                         ngay = sheetView.Cells[indexRow + i, colThayDoiQd - 1].Text;
                         mst = sheetView.Cells[indexRow + i, colMST - 1].Text;
                         maCQT = sheetView.Cells[indexRow + i, colNgay - 1].Text;
                         soGp = sheetView.Cells[indexRow + i, colSoDkthue - 1].Text;
                         noiDkxuat = sheetView.Cells[indexRow + i, colMaCQT - 1].Text;
                         noiDkNhap = sheetView.Cells[indexRow + i, colDkxuat - 1].Text;
                         soDkNhap = sheetView.Cells[indexRow + i, colDKnhap - 1].Text;
                         // The seven cleared columns E, F, P, T, R, V and AA are the ones this
                         // loop may paint; other columns keep any marks they had.
                         HTKKFile.RemoveValidate(sheetView, indexRow + i, colMaKhau - 1);
                         HTKKFile.RemoveValidate(sheetView, indexRow + i, colMST - 1);
                         HTKKFile.RemoveValidate(sheetView, indexRow + i, colNgay - 1);
                        HTKKFile.RemoveValidate(sheetView, indexRow + i, colSoDkthue - 1);
                        HTKKFile.RemoveValidate(sheetView, indexRow + i, colMaCQT - 1);
                        HTKKFile.RemoveValidate(sheetView, indexRow + i, colDkxuat - 1);
                        HTKKFile.RemoveValidate(sheetView, indexRow + i, colDKnhap - 1);


                        // When the fixed AU_2 value is 2 or more, an AU of exactly "01",
                        // untrimmed, marks column E with E_199.
                        if (indexColTaiCoQuanThue > 1)
                         {
                             if (ngay == "01")
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colMaKhau - 1, msgThayDoi432);
                                levelWarningPl = 2;
                             }
                         }

                        // E and F are required unconditionally, even when locked.
                        if (String.IsNullOrEmpty(maKhau))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colMaKhau - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26")));
                            levelWarningPl = 2;
                         }

                        if (String.IsNullOrEmpty(mst))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colMST - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26")));
                            levelWarningPl = 2;
                        }

                        if (ngay == "02" || ngay == "03" || ngay == "04")
                        {
                            // For AU "02", "03" or "04" the helper gets columns R, AV, T and BB in
                            // the one-higher numbering, -1 for the last three column slots, and
                            // the row as indexRow + i + 1.
                            GeneralFunctions.CheckTinhTheoCQTDangBangKhac_TSC(
                                    TTinChung.maCQTCapCuc,
                                    TTinChung.maCQTNoiNop,
                                    sheetView,
                                    colMaCQT, colSoGoiPheDuyet, colSoDkthue,
                                    colNguoiKy, -1, -1, -1,
                                    indexRow + i + 1);
                        }

                        // R, T and AA are required only while unlocked; V is always required.
                        if (String.IsNullOrEmpty(noiDkxuat) && !sheetView.Cells[indexRow + i, colMaCQT - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colMaCQT - 1, msgBatBuoc);
                            levelWarningPl = 2;
                        }

                        if (String.IsNullOrEmpty(soGp) && !sheetView.Cells[indexRow + i, colSoDkthue - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colSoDkthue - 1, msgBatBuoc);
                            levelWarningPl = 2;
                        }

                        if (String.IsNullOrEmpty(noiDkNhap))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colDkxuat - 1, msgBatBuoc);
                            levelWarningPl = 2;
                        }

                         if (String.IsNullOrEmpty(soDkNhap) && !sheetView.Cells[indexRow + i, colDKnhap - 1].Locked)
                         {
                             HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colDKnhap - 1, msgBatBuoc);
                             levelWarningPl = 2;
                         }

                         // An empty P is an error only for AU "02" or "03" (E_53); for other
                         // codes, P is not validated at all.
                         if (String.IsNullOrEmpty(maCQT) && (ngay == "02" || ngay == "03"))
                         {
                             HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colNgay - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_53")));
                             levelWarningPl = 2;
                         }
                         else
                         {
                             // Under "02", 13 or 14 characters must pass CheckMaSoThue (E_80), and
                             // any other length gets E_74; either way the duplicate test still
                             // runs afterwards.
                             if (ngay == "02" && !String.IsNullOrEmpty(maCQT))
                             {
                                 if (maCQT.Length == 13 || maCQT.Length == 14)
                                 {
                                     if (!ValidateBase.CheckMaSoThue(maCQT))
                                     {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colNgay - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_80")));
                                        levelWarningPl = 2;
                                    }
                                 }
                                 else
                                {
                                   HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colNgay - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_74")));
                                    levelWarningPl = 2;
                                 }

                                // Column P is passed as the raw one-higher index together with
                                // this row's value; a returned list with more than one entry is
                                // treated as the value repeating, so each of two matching rows is
                                // marked E_70 on its own pass.
                                List<int> lstRowIndex = GeneralFunctions.GetRowIndexInSViewByCompare(sheetView, sheetInfo.Tables[0], colNgay, maCQT);
                                 if (lstRowIndex.Count > 1)
                                {
                                     HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colNgay - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_70")));
                                    levelWarningPl = 2;
                                 }
                             }
                             else if (ngay == "03" && !String.IsNullOrEmpty(maCQT))
                             {
                                // Under "03" a length other than 5 gets E_66, and a 5-character
                                // value failing CheckMaSoThue5So gets E_81; the two tests exclude
                                // each other by length.
                                if (maCQT.Length != 5)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colNgay - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_66")));
                                    levelWarningPl = 2;
                                }

                                if (maCQT.Length == 5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(maCQT))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colNgay - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_81")));
                                        levelWarningPl = 2;
                                    }
                                }


                                    // The duplicate test repeats for "03", flagging any row
                                    // reaching here whose P value gives more than one match.
                                    List<int> lstRowIndex = GeneralFunctions.GetRowIndexInSViewByCompare(sheetView, sheetInfo.Tables[0], colNgay, maCQT);
                                 if (lstRowIndex.Count > 1)
                                 {
                                     HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colNgay - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_70")));
                                     levelWarningPl = 2;
                                 }
                             }
                         }

                        
                        // For "04" the trimmed AY value is checked for repeats among rows that
                        // also have AU "04"; an empty AY skips the test.
                        if (ngay == "04")
                        {
                            string soCMND = sheetView.Cells[indexRow + i, colCmnd - 1].Text.Trim();
                             if (!String.IsNullOrEmpty(soCMND))
                             {
                                 List<int> lstIndexCom = new List<int>();
                                 lstIndexCom.Add(colThayDoiQd);
                                 lstIndexCom.Add(colCmnd);

                                 List<string> lstCom = new List<string>();
                                 lstCom.Add(ngay);
                                 lstCom.Add(soCMND);

                                 // The two lists are built in matching order, AU with ngay and AY
                                 // with soCMND. Example: two rows with AU "04" and AY 123 are
                                 // expected to give a count of 2, and each then marks its own
                                 // column AA.
                                 List<int> indexOfRowCmnd = GeneralFunctions.GetRowIndexInSViewByCompares(sheetView, tableInfo, lstIndexCom, lstCom);
                                 if (indexOfRowCmnd.Count > 1)
                                 {
                                     HTKKFile.SetNodeBackGroundPink(sheetView, indexRow + i, colDKnhap - 1, msgMaSdMSTCQTNDK);
                                     levelWarningPl = 2;
                                 }
                             }
                         }
                    }
                     #endregion

                     // Same colour rule as the other checks, applied to this sheet's tab.
                     if (levelWarningPl == 2)
                         winFpSpread.TabStrip[idxPL03_8a].BackColor = Color.Pink;
                     else if (levelWarningPl == 1)
                         winFpSpread.TabStrip[idxPL03_8a].BackColor = Color.Yellow;
                     else
                         winFpSpread.TabStrip[idxPL03_8a].BackColor = Color.White;
                 }
            }
            catch (Exception ex)
            {
                // As in the other checks, a thrown conversion ends validation for the remaining
                // rows and leaves the tab colour unchanged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
