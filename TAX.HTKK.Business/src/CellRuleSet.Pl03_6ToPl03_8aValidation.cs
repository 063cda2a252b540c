/*
 * Checks data-entry rows on appendix sheets of a tax declaration held in a FarPoint spread.
 * checkPL3_6, checkPL3_8 and checkPL3_8a each work on one sheet, and only when that sheet is
 * visible. They find the data rows through the table metadata in ToKhaiInfo. For each cell they
 * inspect, they clear the old mark before re-checking it, and they pink any cell that breaks a
 * rule, using a message read from a message cell on the same sheet. Each starts its error level
 * from levelWarning, raises it to 2 on any failure, then colours the sheet's tab from that level;
 * an exception is logged and ends the method.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Drawing;
using System.Reflection;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        /// <summary>
        /// Checks the standalone N_10 cell and two row tables on the sheet at idxPL03_6. In the
        /// first table a filled-in D must be numeric and fall within the five years before the
        /// period year, and X must not be negative. In the second table D must be numeric and no
        /// later than the period year, and an AH of "0" flags seven amount columns at once.
        /// </summary>
        private void checkPL3_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int totalErr = 0;
                // A missing key leaves totalErr at 0, so the sheet starts clean. Otherwise an
                // earlier level carries over, and this method can only raise it, because it only
                // ever writes 2.
                levelWarning.TryGetValue(idxPL03_6, out totalErr);
                SheetView sheetView = winFpSpread.Sheets[idxPL03_6];
                // On a hidden sheet all checks are skipped, and its cell marks and tab colour stay
                // as they were.
                if (sheetView.Visible)
                {
                    int[] cell;
                    // ArrayCellId gives the column at index 0 and the row at index 1, which is why
                    // Cells is indexed as [cell[1], cell[0]] here and below.
                    cell = GeneralFunctions.ArrayCellId("N_10");
                    // The mark is cleared before the test, so a value corrected since the last run
                    // loses its pink background and is marked again only if the rule still fails.
                    HTKKFile.RemoveValidate(sheetView, cell[1], cell[0], false);
                    object N_10 = sheetView.Cells[cell[1], cell[0]].Value;
                    // The limit of 10 applies only to periods before 2025; from 2025 on any value
                    // passes. Convert.ToInt32 turns a null cell value into 0 and rounds fractions,
                    // so 10.4 passes and 10.6 becomes 11 and is flagged. Text that is not a number
                    // throws and ends the method in the catch.
                    if (Convert.ToInt32(PeriodInfo.Nam) < 2025 && Convert.ToInt32(N_10) > 10)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, cell[1], cell[0], "Được nhập tối đa 10%");
                        totalErr = 2;
                    }

                    // Tables[0] and Tables[1] describe the sheet's two repeating row blocks.
                    // RowsValues.Count gives how many data rows each block holds, starting at its
                    // DataLocationTemplateRowStart.
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_6];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    // Subtracting one gives the Cells row of the table's first data row, so row k
                    // of the table sits at dataLocationRowStart + k.
                    int dataLocationRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    string D_26 = "";
                    double X_26 = 0;
                    double nam = ConvertHelpers.ConvertToDouble(PeriodInfo.Nam);
                    // Only the column part of each cell id is kept, because the row comes from the
                    // loop counter.
                    int colD_26 = GeneralFunctions.ArrayCellId("D_26")[0];
                    int colX_26 = GeneralFunctions.ArrayCellId("X_26")[0];
                    for (int k = 0; k < tableInfo.RowsValues.Count; k++)
                    {
                        // D is read as displayed text, so the number test sees what the user
                        // typed. X is read from the cell value and converted to a double for the
                        // sign test.
                        D_26 = sheetView.Cells[dataLocationRowStart + k, colD_26].Text;
                        X_26 = ConvertHelpers.ConvertToDouble(sheetView.Cells[dataLocationRowStart + k, colX_26].Value);
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colD_26, false);
                        HTKKFile.RemoveValidateBackGround(sheetView, dataLocationRowStart + k, colX_26);
                        // An empty D is allowed; only filled-in values are tested. A non-numeric
                        // value gets the E_59 message and skips the range test.
                        if (!string.IsNullOrEmpty(D_26))
                        {
                            if (!HTKKFormater.IsNumber(D_26))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colD_26, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_59")));
                                totalErr = 2;
                            }
                            else if (ConvertHelpers.ConvertToDouble(D_26) > nam || ConvertHelpers.ConvertToDouble(D_26) < (nam - 5))
                            {
                                // Accepted years run from five before the period year up to the
                                // period year, inclusive. For a 2024 period, 2019 through 2024
                                // pass, while 2018 and 2025 get the E_58 message.
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colD_26, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_58")));
                                totalErr = 2;
                            }
                        }
                        // Zero passes. Only a negative X is flagged, independently of whatever the
                        // D checks found on the same row.
                        if (X_26 < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colX_26, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_57")));
                            totalErr = 2;
                        }
                    }

                    // The second table reuses the same variables. colD_26 now holds the D_39
                    // column, and nam is recomputed from the same period year.
                    tableInfo = sheetInfo.Tables[1];
                    dataLocationRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    string AH_39 = "";
                    nam = ConvertHelpers.ConvertToDouble(PeriodInfo.Nam);
                    colD_26 = GeneralFunctions.ArrayCellId("D_39")[0];
                    int colAH_39 = GeneralFunctions.ArrayCellId("AH_39")[0];
                    int colO_39 = GeneralFunctions.ArrayCellId("O_39")[0];
                    int colQ_39 = GeneralFunctions.ArrayCellId("Q_39")[0];
                    int colR_39 = GeneralFunctions.ArrayCellId("R_39")[0];
                    int colU_39 = GeneralFunctions.ArrayCellId("U_39")[0];
                    int colV_39 = GeneralFunctions.ArrayCellId("V_39")[0];
                    int colX_39 = GeneralFunctions.ArrayCellId("X_39")[0];
                    int colZ_39 = GeneralFunctions.ArrayCellId("Z_39")[0];
                    // These seven columns are cleared together on each row and flagged together
                    // when AH is "0".
                    int[] arrColError = { colO_39, colQ_39, colR_39, colU_39, colV_39, colX_39, colZ_39 };

                    for (int k = 0; k < tableInfo.RowsValues.Count; k++)
                    {
                        D_26 = sheetView.Cells[dataLocationRowStart + k, colD_26].Text;
                        AH_39 = sheetView.Cells[dataLocationRowStart + k, colAH_39].Text;
                        // All of this row's marks are cleared before any rule runs, so the sheet
                        // shows only the failures from this run.
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colD_26, false);
                        for (int j = 0; j < arrColError.Length; j++)
                        {
                            HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, arrColError[j], false);
                        }
                        if (!string.IsNullOrEmpty(D_26))
                        {
                            if (!HTKKFormater.IsNumber(D_26))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colD_26, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_59")));
                                totalErr = 2;
                            }
                            else if (ConvertHelpers.ConvertToDouble(D_26) > nam)
                            {
                                // Only an upper bound applies in this table. For a 2024 period,
                                // 2024 and any earlier year pass, and 2025 gets the E_60 message.
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colD_26, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_60")));
                                totalErr = 2;
                            }
                        }

                        // The test compares text, so only an AH cell displaying exactly "0"
                        // triggers it; an empty AH or "0.00" does not. The E_61 message then goes
                        // on all seven amount columns of the row, not on AH itself.
                        if (AH_39 == "0")
                        {
                            for (int j = 0; j < arrColError.Length; j++)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, arrColError[j], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_61")));
                            }
                            totalErr = 2;
                        }
                    }

                    // The tab is pink when any rule failed here or the carried-over level was 2,
                    // and yellow only for a carried-over level of 1; otherwise it is white.
                    if (totalErr == 2)
                        winFpSpread.TabStrip[idxPL03_6].BackColor = Color.Pink;
                    else if (totalErr == 1)
                        winFpSpread.TabStrip[idxPL03_6].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_6].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Rows after the failing one go unchecked and the tab is not recoloured, but marks
                // already set stay on the sheet.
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
        /// Checks each row of the first table on the sheet at idxPL03_8. It enforces required cells
        /// and rejects code "01" when the AR_21 cell exceeds 1. It cross-checks code "02" rows
        /// through CheckTinhTheoCQTDangBangKhac_TSC, and tests the tax code in column P by length,
        /// according to the code in column AR.
        /// </summary>
        private void checkPL3_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int totalErr = 0;
                // As in checkPL3_6, the starting level comes from levelWarning, and a missing key
                // means 0.
                levelWarning.TryGetValue(idxPL03_8, out totalErr);
                SheetView sheetView = winFpSpread.Sheets[idxPL03_8];
                if (sheetView.Visible)
                {
                    // Messages are read once from their message cells before the row loop and
                    // reused on every row.
                    string checkblank = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26"));
                    string error_mst20so = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_70"));
                    string L_error_mst10so = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_65"));
                    string L_error_mst5so = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_66"));
                    string L_error_mst133so = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_80"));
                    string L_error_ma5so = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_67"));
                    string error_maCQT12 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_183"));

                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int dataLocationRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;

                    string O_18 = "";
                    string D_18 = "";
                    string Q_18 = "";
                    string R_18 = "";
                    string AR_18 = "";
                    string T_18 = "";
                    string V_18 = "";

                    // AR_21 is a single cell outside the table. Its value is reread on each row
                    // whose E and AR cells are both filled.
                    int[] arrAR_21 = GeneralFunctions.ArrayCellId("AR_21");

                    // The code treats these indices as one-based. Cells access subtracts 1, while
                    // CheckTinhTheoCQTDangBangKhac_TSC receives the raw column indices together
                    // with a one-based row, dataLocationRowStart + k + 1.
                    int colCode_DiaBan = HTKKFile.ColumnLettersToIndex("E");
                    int colCode_AR = HTKKFile.ColumnLettersToIndex("AR");
                    int colCodeMST_O = HTKKFile.ColumnLettersToIndex("P");
                    int colCodeQ = HTKKFile.ColumnLettersToIndex("S");
                    int colCodeAT = HTKKFile.ColumnLettersToIndex("AT");
                    int colCodeR = HTKKFile.ColumnLettersToIndex("R");
                    int colCodeAS = HTKKFile.ColumnLettersToIndex("AS");
                    int colCodeV = HTKKFile.ColumnLettersToIndex("V");
                    int colCodeAU = HTKKFile.ColumnLettersToIndex("AU");
                    int colCodeAA = HTKKFile.ColumnLettersToIndex("AA");
                    int colCodeAV = HTKKFile.ColumnLettersToIndex("AV");

                    for (int k = 0; k < tableInfo.RowsValues.Count; k++)
                    {
                        // The local names do not match the columns they read: D_18 reads column E,
                        // O_18 reads P, Q_18 reads S and T_18 reads AA. AR_18, R_18 and V_18 read
                        // the columns their names suggest.
                        AR_18 = sheetView.Cells[dataLocationRowStart + k, colCode_AR - 1].Text;
                        D_18 = sheetView.Cells[dataLocationRowStart + k, colCode_DiaBan - 1].Text;
                        O_18 = sheetView.Cells[dataLocationRowStart + k, colCodeMST_O - 1].Text;
                        Q_18 = sheetView.Cells[dataLocationRowStart + k, colCodeQ - 1].Text;
                        R_18 = sheetView.Cells[dataLocationRowStart + k, colCodeR - 1].Text;
                        T_18 = sheetView.Cells[dataLocationRowStart + k, colCodeAA - 1].Text;
                        V_18 = sheetView.Cells[dataLocationRowStart + k, colCodeV - 1].Text;
                        // Column AR is read but not cleared here. Only the six columns listed get
                        // their old marks removed.
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colCode_DiaBan - 1, false);
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colCodeMST_O - 1, false);
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colCodeQ - 1, false);
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colCodeR - 1, false);
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colCodeV - 1, false);
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colCodeAA - 1, false);

                        // An empty E or an empty AR marks column E as required. The "01"
                        // restriction below is tested only when both are filled.
                        if (string.IsNullOrEmpty(D_18) || string.IsNullOrEmpty(AR_18))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCode_DiaBan - 1, checkblank);
                            totalErr = 2;
                        }
                        else
                        {
                            // Example: with AR_21 holding 2 and this row's AR reading "01" after
                            // trimming, column E gets the E_183 message. With AR_21 at 0 or 1,
                            // code "01" is accepted. A non-numeric AR_21 throws and ends the
                            // method in the catch.
                            if (Convert.ToInt32(sheetView.Cells[arrAR_21[1], arrAR_21[0]].Value) > 1)
                            {
                                if (sheetView.Cells[dataLocationRowStart + k, colCode_AR - 1].Text.Trim() == "01")
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCode_DiaBan - 1, error_maCQT12);
                                    totalErr = 2;
                                }
                            }
                        }

                        // "03" enters this block, but the inner test excludes it, so the
                        // cross-check runs only for rows coded "02".
                        if (AR_18 == "02" || AR_18 == "03")
                        {
                            if (AR_18 != "03")
                                GeneralFunctions.CheckTinhTheoCQTDangBangKhac_TSC(TTinChung.maCQTCapCuc, TTinChung.maCQTNoiNop, sheetView, colCodeR, colCodeAS, colCodeQ, colCodeAT, -1, -1, -1, dataLocationRowStart + k + 1);
                        }

                        // Columns S, R and AA are required only while their cells are unlocked.
                        // Column V is required on every row, locked or not.
                        if (string.IsNullOrEmpty(Q_18) && !sheetView.Cells[dataLocationRowStart + k, colCodeQ - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeQ - 1, checkblank);
                            totalErr = 2;
                        }
                        if (string.IsNullOrEmpty(R_18) && !sheetView.Cells[dataLocationRowStart + k, colCodeR - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeR - 1, checkblank);
                            totalErr = 2;
                        }
                        if (string.IsNullOrEmpty(V_18))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeV - 1, checkblank);
                            totalErr = 2;
                        }
                        if (string.IsNullOrEmpty(T_18) && !sheetView.Cells[dataLocationRowStart + k, colCodeAA - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeAA - 1, checkblank);
                            totalErr = 2;
                        }
                        // An empty P skips the tax code tests. Codes other than "02" and "03"
                        // never test P.
                        if (!string.IsNullOrEmpty(O_18))
                        {
                            // For code "02", a 13- or 14-character value must pass CheckMaSoThue
                            // (E_80 message), and a 5-character value must pass CheckMaSoThue5So
                            // (E_66). Any other length gets E_65, so a 10-character value is
                            // always flagged here.
                            if (AR_18 == "02")
                            {
                                if (O_18.Length == 13 || O_18.Length == 14)
                                {
                                    if (!ValidateBase.CheckMaSoThue(O_18))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeMST_O - 1, L_error_mst133so);
                                        totalErr = 2;
                                    }
                                }
                                else if (O_18.Length == 5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(O_18))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeMST_O - 1, L_error_mst5so);
                                        totalErr = 2;
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeMST_O - 1, L_error_mst10so);
                                    totalErr = 2;
                                }
                            }
                            else if (AR_18 == "03")
                            {
                                // For code "03", a 10-character value is also allowed if it passes
                                // CheckMaSoThue. Both that failure and any unsupported length use
                                // the E_70 message, while 13 or 14 and 5 characters are tested as
                                // for "02". Example: a 7-character value gets E_70.
                                if (O_18.Length == 10)
                                {
                                    if (!ValidateBase.CheckMaSoThue(O_18))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeMST_O - 1, error_mst20so);
                                        totalErr = 2;
                                    }
                                }
                                else if (O_18.Length == 13 || O_18.Length == 14)
                                {
                                    if (!ValidateBase.CheckMaSoThue(O_18))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeMST_O - 1, L_error_mst133so);
                                        totalErr = 2;
                                    }
                                }
                                else if (O_18.Length == 5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(O_18))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeMST_O - 1, L_error_mst5so);
                                        totalErr = 2;
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeMST_O - 1, error_mst20so);
                                    totalErr = 2;
                                }
                            }
                        }
                    }

                    // The tab colour follows the level built up across all rows, in the same way
                    // as in checkPL3_6.
                    if (totalErr == 2)
                        winFpSpread.TabStrip[idxPL03_8].BackColor = Color.Pink;
                    else if (totalErr == 1)
                        winFpSpread.TabStrip[idxPL03_8].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_8].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under this method's name. Marks set on earlier rows stay,
                // and the tab keeps its previous colour.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

		 /// <summary>
		 /// Checks each row of the first table on the sheet at idxPL03_8a. It enforces required
		 /// cells and rejects code "01" when AU_2 exceeds 1. It runs the same cross-check as
		 /// checkPL3_8 for codes "02" to "04", checks the format and uniqueness of column P for
		 /// codes "02" and "03", and checks that the AU and AY pair is unique for code "04".
		 /// </summary>
		 private void checkPL3_8a(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int totalErr = 0;
                levelWarning.TryGetValue(idxPL03_8a, out totalErr);
                bool check = false;
                SheetView sheetView = winFpSpread.Sheets[idxPL03_8a];
                if (sheetView.Visible)
                {
                    // These messages are read once before the loop. The required-cell checks for
                    // columns E and F re-read the same E_26 message inline.
                    string checkblank = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26"));
                    string L_error_AN_21_PLuc04_8a = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_184"));
                    string error_maCQT3_9 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_199"));
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8a];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int dataLocationRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;

                    string D_18 = "";
                    string C_18 = "";
                    string E_18 = "";
                    string F_18 = "";
                    string G_18 = "";
                    string H_18 = "";
                    string J_18 = "";

                    // AU_2 is read once, before the loop, so its value decides for all rows
                    // whether code "01" is rejected.
                    int[] arrAU_2 = GeneralFunctions.ArrayCellId("AU_2");
                    // As in checkPL3_8, these indices are one-based. Cells access subtracts 1,
                    // while the cross-check and both duplicate searches receive them unchanged.
                    int colCodeC = HTKKFile.ColumnLettersToIndex("E");
                    int colCodeAU = HTKKFile.ColumnLettersToIndex("AU");
                    int colCodeD = HTKKFile.ColumnLettersToIndex("F");
                    int colCodeE = HTKKFile.ColumnLettersToIndex("P");
                    int colCodeF = HTKKFile.ColumnLettersToIndex("T");
                    int colCodeG = HTKKFile.ColumnLettersToIndex("R");
                    int colCodeH = HTKKFile.ColumnLettersToIndex("V");
                    int colCodeJ = HTKKFile.ColumnLettersToIndex("AA");
                    int colCodeAY = HTKKFile.ColumnLettersToIndex("AY");
                    int colCodeD_Main = HTKKFile.ColumnLettersToIndex("BB");
                    int colCodeCuoiArray = HTKKFile.ColumnLettersToIndex("AV");

                    // Convert.ToInt32 makes an empty AU_2 0. Text that is not a number throws,
                    // which skips the whole sheet through the catch.
                    int totalLength1 = Convert.ToInt32(sheetView.Cells[arrAU_2[1], arrAU_2[0]].Value);
                    for (int k = 0; k < tableInfo.RowsValues.Count; k++)
                    {
                        // Despite their names, B_18 holds column E, C_18 the code in AU, D_18
                        // column F, E_18 column P, F_18 column T, G_18 column R, H_18 column V and
                        // J_18 column AA.
                        string B_18 = sheetView.Cells[dataLocationRowStart + k, colCodeC - 1].Text;
                        C_18 = sheetView.Cells[dataLocationRowStart + k, colCodeAU - 1].Text;
                        D_18 = sheetView.Cells[dataLocationRowStart + k, colCodeD - 1].Text;
                        E_18 = sheetView.Cells[dataLocationRowStart + k, colCodeE - 1].Text;
                        F_18 = sheetView.Cells[dataLocationRowStart + k, colCodeF - 1].Text;
                        G_18 = sheetView.Cells[dataLocationRowStart + k, colCodeG - 1].Text;
                        H_18 = sheetView.Cells[dataLocationRowStart + k, colCodeH - 1].Text;
                        J_18 = sheetView.Cells[dataLocationRowStart + k, colCodeJ - 1].Text;
                        // These seven columns are the ones this loop marks directly, so their old
                        // marks are cleared first; AU is read but never cleared.
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colCodeC - 1, false);
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colCodeD - 1, false);
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colCodeE - 1, false);
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colCodeF - 1, false);
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colCodeG - 1, false);
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colCodeH - 1, false);
                        HTKKFile.RemoveValidate(sheetView, dataLocationRowStart + k, colCodeJ - 1, false);
                        // Example: with AU_2 at 2, a row coded "01" gets the E_199 message in
                        // column E. If E is also empty, the required check below marks the same
                        // cell again.
                        if (totalLength1 > 1)
                        {
                            if (C_18 == "01")
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeC - 1, error_maCQT3_9);
                                totalErr = 2;
                            }
                        }
                        // Columns E and F are required on every row, whatever the code in AU.
                        if (string.IsNullOrEmpty(B_18))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeC - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26")));
                            totalErr = 2;
                        }

                        if (string.IsNullOrEmpty(D_18))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeD - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26")));
                            totalErr = 2;
                        }

                        //Bat buoc
                        if (C_18 == "02" || C_18 == "03" || C_18 == "04")
                        {
                            // Rows coded "02", "03" or "04" are cross-checked with columns R, AV,
                            // T and BB and the one-based row number.
                            GeneralFunctions.CheckTinhTheoCQTDangBangKhac_TSC(TTinChung.maCQTCapCuc, TTinChung.maCQTNoiNop, sheetView, colCodeG, colCodeCuoiArray, colCodeF, colCodeD_Main, -1, -1, -1, dataLocationRowStart + k + 1);
                        }
                        // Columns R, T and AA are required only while their cells are unlocked.
                        // Column V is always required.
                        if (string.IsNullOrEmpty(G_18) && !sheetView.Cells[dataLocationRowStart + k, colCodeG - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeG - 1, checkblank);
                            totalErr = 2;
                        }
                        if (string.IsNullOrEmpty(F_18) && !sheetView.Cells[dataLocationRowStart + k, colCodeF - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeF - 1, checkblank);
                            totalErr = 2;
                        }
                        if (string.IsNullOrEmpty(H_18))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeH - 1, checkblank);
                            totalErr = 2;
                        }

                        if (string.IsNullOrEmpty(J_18) && !sheetView.Cells[dataLocationRowStart + k, colCodeJ - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeJ - 1, checkblank);
                            totalErr = 2;
                        }
                        // A blank P is flagged with E_53 only for codes "02" and "03", and for
                        // those codes the format and duplicate checks are then skipped. For any
                        // other code the else branch matches neither code and checks nothing.
                        if (string.IsNullOrEmpty(E_18) && (C_18 == "02" || C_18 == "03"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeE - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_53")));
                            totalErr = 2;
                        }
                        else
                        {
                            List<int> listRow = new List<int>();
                            if (C_18 == "02")
                            {
                                // For code "02", P must be 13 or 14 characters long and pass
                                // CheckMaSoThue (E_80 message). Any other length gets E_74.
                                if (E_18.Length == 13 || E_18.Length == 14)
                                {
                                    if (!ValidateBase.CheckMaSoThue(E_18))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeE - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_80")));
                                        totalErr = 2;
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeE - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_74")));
                                    totalErr = 2;
                                }
                                // The search gets the one-based P index and this row's value. More
                                // than one matching row means the value repeats in the table, and
                                // each repeating row gets E_70 on its own pass through the loop.
                                // Example: two rows coded "02" with the same P value are both
                                // flagged.
                                listRow = GeneralFunctions.GetRowIndexInSViewByCompare(sheetView, sheetInfo.Tables[0], colCodeE, E_18);
                                if (listRow.Count > 1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeE - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_70")));
                                    totalErr = 2;
                                }
                            }
                            else if (C_18 == "03")
                            {
                                // For code "03", P must be exactly 5 characters (E_66), and a
                                // 5-character value must also pass CheckMaSoThue5So (E_81). The
                                // length test and the checksum test cannot both fire.
                                if (E_18.Length != 5)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeE - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_66")));
                                    totalErr = 2;
                                }
                                if (E_18.Length == 5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(E_18))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeE - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_81")));
                                        totalErr = 2;
                                    }
                                }
                                // The duplicate search runs whatever the format result, so a
                                // malformed value can be marked by both rules.
                                listRow = GeneralFunctions.GetRowIndexInSViewByCompare(sheetView, sheetInfo.Tables[0], colCodeE, E_18);
                                if (listRow.Count > 1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeE - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_70")));
                                    totalErr = 2;
                                }
                            }
                        }

						// For code "04", uniqueness is tested on the pair of AU and the trimmed AY
						// text instead of on column P. An empty AY skips this test.
						if (C_18 == "04")
                        {
							string Q_18 = sheetView.Cells[dataLocationRowStart + k, colCodeAY - 1].Text.Trim();
                            if (string.IsNullOrEmpty(Q_18) == false)
                            {
								List<int> arrColumnIndexNumber = new List<int>();
								arrColumnIndexNumber.Add(colCodeAU);
								arrColumnIndexNumber.Add(colCodeAY);
								List<string> arrValues = new List<string>();
								arrValues.Add(C_18);
								arrValues.Add(Q_18);
								// Both column indices are passed one-based, as in the
								// single-column search above. Example: two rows with AU "04" and
								// the same AY text each get a count of 2, so both rows get the
								// E_184 message, placed in column AA rather than AY.
								List<int> listRow = GeneralFunctions.GetRowIndexInSViewByCompares(sheetView, sheetInfo.Tables[0], arrColumnIndexNumber, arrValues);
								if (listRow.Count > 1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationRowStart + k, colCodeJ - 1, L_error_AN_21_PLuc04_8a);
                                    totalErr = 2;
                                }
							}
						}
                    }

                    // The tab colour reflects the level after all rows, including any level
                    // carried in from levelWarning.
                    if (totalErr == 2)
                        winFpSpread.TabStrip[idxPL03_8a].BackColor = Color.Pink;
                    else if (totalErr == 1)
                        winFpSpread.TabStrip[idxPL03_8a].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_8a].BackColor = Color.White;
                }

            }
            catch (Exception ex)
            {
                // The failure is logged under this method's name. Marks set before it remain, and
                // the tab colour is left as it was.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
