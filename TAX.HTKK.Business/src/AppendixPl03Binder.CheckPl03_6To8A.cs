/*
 * Validates the rows of four appendix sheets in a FarPoint spreadsheet and marks bad cells pink
 * with a message. Each check method reads its sheet's table layout from ToKhaiInfo, clears the old
 * marks on a row, then applies its rules to that row. A running check value starts from the
 * sheet's entry in levelWarning and becomes 2 on any error. At the end it sets the sheet's tab
 * colour: pink for 2, yellow for 1, white otherwise. Any exception is logged and swallowed, so the
 * tab keeps its earlier colour.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        /// <summary>
        /// Checks both tables on sheet idxPL03_6: the year-like column and the non-negative column
        /// in the first table, then the year column and the seven columns tied to the AH flag in
        /// the second. Both tables share one check value, so the tab colour reflects errors from
        /// either table.
        /// </summary>
        private void checkPL3_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            , Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // TryGetValue sets level to 0 when the sheet has no entry. A level of 1 passed in
                // keeps the tab yellow unless a row error raises check to 2.
                levelWarning.TryGetValue(idxPL03_6, out level);
                SheetView sheetview = winFpSpread.Sheets[idxPL03_6];
                // A hidden sheet is skipped entirely: no marks are cleared or set and its tab
                // colour is left as it was.
                if (sheetview.Visible == true)
                {
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_6];
                    HTKKCMCTableInfo tableInfo = null;
                    tableInfo = sheetInfo.Tables[0];
                    int RowStart = 0, check = level;
                    // The template start row is used one lower as the sheet row index, and row i
                    // of RowsValues is read from sheet row RowStart + i, so the loop assumes the
                    // table's rows sit contiguously from there.
                    RowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    string txt06 = "";
                    double dbl09 = 0;
                    // The period year becomes the reference for the range checks on both tables.
                    double dblValY = ConvertHelpers.ConvertToDouble(PeriodInfo.Nam);
                    // Only element 0 of the ArrayCellId result is used here, as the column index,
                    // and the row comes from the loop instead.
                    int idxTGCT = GeneralFunctions.ArrayCellId("D_26")[0];
                    int idxSD = GeneralFunctions.ArrayCellId("X_26")[0];
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        txt06 = sheetview.Cells[RowStart + i, idxTGCT].Text;
                        dbl09 = ConvertHelpers.ConvertToDouble(sheetview.Cells[RowStart + i, idxSD].Value);

                        // Old marks are cleared before the rules run, so a row fixed since the
                        // last pass loses its pink mark. The year column and the numeric column
                        // use two different clearing calls.
                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxTGCT);
                        HTKKFile.RemoveValidateBackGround(sheetview, RowStart + i, idxSD);
                        // Check doi voi bang ke Gia tri hop dong trong ky tai cot 06
                        if (!string.IsNullOrEmpty(txt06))
                        {
                            // Empty text is accepted as is. Non-numeric text gets the E_59 message
                            // and skips the range test, because the two are an if/else-if pair.
                            if (!HTKKFormater.IsNumber(txt06))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxTGCT
                                , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_59")));
                                check = 2;
                            }
                            else if (ConvertHelpers.ConvertToDouble(txt06) > dblValY 
                                || ConvertHelpers.ConvertToDouble(txt06) < dblValY - 5)
                            {
                                // A numeric value must lie from the period year minus 5 up to the
                                // period year, both ends included. For a year of 100, the values
                                // 95 through 100 pass, while 94 or 101 get the E_58 message.
                                HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxTGCT
                                , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_58")));
                                check = 2;
                            }
                        }
                        // Any negative value in the X_26 column is flagged, whether or not the
                        // year column on that row was valid.
                        if (dbl09 < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxSD
                            , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_57")));
                            check = 2;
                        }
                    }
                    // Check doi voi bang ke Gia tri hop dong phat sinh trong ky
                    tableInfo = sheetInfo.Tables[1];
                    // The second table has its own start row, so RowStart is recomputed before its
                    // loop.
                    RowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    string txt05 = "", txt18 = "";
                    dblValY = ConvertHelpers.ConvertToDouble(PeriodInfo.Nam);
                    idxTGCT = GeneralFunctions.ArrayCellId("D_39")[0];
                    int idxTS = GeneralFunctions.ArrayCellId("AH_39")[0];
                    int idxTien = GeneralFunctions.ArrayCellId("O_39")[0];
                    int idxThue = GeneralFunctions.ArrayCellId("Q_39")[0];
                    int idxTNR = GeneralFunctions.ArrayCellId("R_39")[0];
                    int idxTNR10 = GeneralFunctions.ArrayCellId("U_39")[0];
                    int idxTNMT = GeneralFunctions.ArrayCellId("V_39")[0];
                    int idxTNHB = GeneralFunctions.ArrayCellId("X_39")[0];
                    int idxTNTH = GeneralFunctions.ArrayCellId("Z_39")[0];
                    // One array serves both for clearing these seven columns and for flagging all
                    // of them together when the row's AH text is "0".
                    int[] idxCheckSpaces = { idxTien, idxThue, idxTNR, idxTNR10, idxTNMT, idxTNHB, idxTNTH };
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        txt05 = sheetview.Cells[RowStart + i, idxTGCT].Text;
                        txt18 = sheetview.Cells[RowStart + i, idxTS].Text;

                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxTGCT);
                        foreach (int idx in idxCheckSpaces)
                        {
                            HTKKFile.RemoveValidate(sheetview, RowStart + i, idx);
                        }
                        // Check doi voi bang ke Gia tri hop dong phat sinh trong ky tai cot 05
                        if (!string.IsNullOrEmpty(txt05))
                        {
                            // This table reuses the E_59 message for non-numeric text. Unlike the
                            // first table it only tests the upper bound, so any year up to the
                            // period year passes.
                            if (!HTKKFormater.IsNumber(txt05))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxTGCT
                                , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_59")));
                                check = 2;
                            }
                            else if (ConvertHelpers.ConvertToDouble(txt05) > dblValY)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxTGCT
                                    , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_60")));
                                check = 2;
                            }
                        }
                        // The comparison is on exact cell text, so a cell that shows "0" triggers
                        // it, while other spellings such as "0.0" or " 0" do not.
                        if (txt18 == "0")
                        {
                            foreach (int idx in idxCheckSpaces)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idx
                                    , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_61")));
                            }
                            // All seven columns get the same E_61 message, and check is set once
                            // for the row.
                            check = 2;
                        }
                    }
                    // The colour is chosen from the combined result of both tables. Any other
                    // value of check, such as a level above 2 passed in, gives white.
                    if (check == 2) winFpSpread.TabStrip[idxPL03_6].BackColor = System.Drawing.Color.Pink;
                    else if (check == 1) winFpSpread.TabStrip[idxPL03_6].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[idxPL03_6].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                // Logging by method name lets the caller continue with other sheets. Marks already
                // set on rows before the failure stay in place.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        private void checkPL3_6B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            , Dictionary<int, int> levelWarning)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        private void checkPLND114(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            , Dictionary<int, int> levelWarning)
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
        /// Checks each row of the first table on sheet idxPL03_8. The rules cover required columns,
        /// a rule on the "01" type that depends on a single header cell, and the length and format
        /// rules on column P that depend on the AR type text.
        /// </summary>
        private void checkPL3_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            , Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(idxPL03_8, out level);
                SheetView sheetview = winFpSpread.Sheets[idxPL03_8];
                if (sheetview.Visible == true)
                {
                    // The message texts are fetched once before the loop and reused for every row.
                    // strMsg709 serves as the generic required-field message for several columns.
                    string strMsg709 = HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_26"));
                    string strMsg710 = HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_70"));
                    string strMsg711 = HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_65"));
                    string strMsg713 = HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_66"));
                    string strMsg712 = HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_80"));
                    string strMsg714 = HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_67"));
                    string strMsg1202 = HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_183"));

                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8];
                    HTKKCMCTableInfo tableInfo = null;
                    tableInfo = sheetInfo.Tables[0];
                    int RowStart = 0;
                    RowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    string typeId = "";
                    string maso13 = "";
                    string maso = "";
                    string tencty = "";
                    string dienthoai = "";
                    string diachi = "";
                    string dausao = "";
                    // ArrayCellId returns a pair that is used as [1] for the row and [0] for the
                    // column when the AR_21 cell is read below.
                    int[] ar21 = GeneralFunctions.ArrayCellId("AR_21");
                    // Each letter index is one above the column used in Cells, hence the "- 1" on
                    // every cell access. The helper call further down receives these values
                    // unshifted.
                    int idxE = HTKKFile.ColumnLettersToIndex("E"),
                        idxAR = HTKKFile.ColumnLettersToIndex("AR"),
                        idxP = HTKKFile.ColumnLettersToIndex("P"),
                        idxS = HTKKFile.ColumnLettersToIndex("S"),
                        idxAT = HTKKFile.ColumnLettersToIndex("AT"),
                        idxR = HTKKFile.ColumnLettersToIndex("R"),
                        idxAS = HTKKFile.ColumnLettersToIndex("AS"),
                        idxV = HTKKFile.ColumnLettersToIndex("V"),
                        idxAU = HTKKFile.ColumnLettersToIndex("AU"),
                        idxAA = HTKKFile.ColumnLettersToIndex("AA"),
                        idxAV = HTKKFile.ColumnLettersToIndex("AV");
                    int check = level;
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        // The row's values are read as displayed text before any marks are
                        // cleared, so the checks see what the user sees.
                        typeId = sheetview.Cells[RowStart + i, idxAR - 1].Text;
                        maso13 = sheetview.Cells[RowStart + i, idxE - 1].Text;
                        tencty = sheetview.Cells[RowStart + i, idxP - 1].Text;
                        maso = sheetview.Cells[RowStart + i, idxS - 1].Text;
                        dienthoai = sheetview.Cells[RowStart + i, idxR - 1].Text;
                        diachi = sheetview.Cells[RowStart + i, idxV - 1].Text;
                        dausao = sheetview.Cells[RowStart + i, idxAA - 1].Text;


                        // Six input columns are cleared. The AR type column is read but never
                        // cleared or marked here.
                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxE - 1);
                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxP - 1);
                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxS - 1);
                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxR - 1);
                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxV - 1);
                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxAA - 1);

                        // A missing E value or type puts the required message on column E. Only
                        // when both are present does the "01" rule run.
                        if (string.IsNullOrEmpty(maso13) || string.IsNullOrEmpty(typeId))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxE - 1, strMsg709);
                            check = 2;
                        }
                        else if (Convert.ToInt32(sheetview.Cells[ar21[1], ar21[0]].Value) > 1)
                        {
                            // The AR_21 cell is converted on every row. A blank cell becomes 0,
                            // but text that is not an integer throws, and the catch then ends the
                            // whole sheet's check. The type is trimmed here, but compared
                            // untrimmed elsewhere.
                            if (sheetview.Cells[RowStart + i, idxAR - 1].Text.Trim() == "01")
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxE - 1
                                , strMsg1202);
                                check = 2;
                            }
                        }
                        // Because of the inner test, only type "02" reaches the helper call, and
                        // "03" does nothing in this block.
                        if (typeId == "02" || typeId == "03")
                        {
                            if (typeId != "03")
                            {
                                // The helper gets the unshifted column values and the one-up row,
                                // and no return value is read, so this call never changes check.
                                GeneralFunctions.CheckTinhTheoCQTDangBangKhac_TSC(TTinChung.maCQTCapCuc, TTinChung.maCQTNoiNop
                                    , sheetview, idxR, idxAS, idxS, idxAT, -1, -1, -1, RowStart + i + 1);
                            }
                        }
                        // Columns R, S and AA are required only while unlocked, so a locked cell
                        // left empty is not flagged. Column V below is required in every row.
                        if (string.IsNullOrEmpty(dienthoai) && !sheetview.Cells[RowStart + i, idxR - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxR - 1
                            , strMsg709);
                            check = 2;
                        }
                        if (string.IsNullOrEmpty(maso) && !sheetview.Cells[RowStart + i, idxS - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxS - 1
                            , strMsg709);
                            check = 2;
                        }
                        if (string.IsNullOrEmpty(diachi))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxV - 1
                            , strMsg709);
                            check = 2;
                        }
                        if (string.IsNullOrEmpty(dausao) && !sheetview.Cells[RowStart + i, idxAA - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxAA - 1
                            , strMsg709);
                            check = 2;
                        }
                        // An empty P is not flagged in this method. Otherwise the length picks the
                        // rule: for type "02", 13 or 14 characters go to CheckMaSoThue, 5 go to
                        // CheckMaSoThue5So, and any other length, such as 10, gets strMsg711.
                        if (!string.IsNullOrEmpty(tencty))
                        {
                            if (typeId == "02")
                            {
                                if (tencty.Length == 13 || tencty.Length == 14)
                                {
                                    if (!ValidateBase.CheckMaSoThue(tencty))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxP - 1
                                            , strMsg712);
                                        check = 2;
                                    }
                                }
                                else if (tencty.Length == 5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(tencty))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxP - 1
                                            , strMsg713);
                                        check = 2;
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxP - 1
                                        , strMsg711);
                                    check = 2;
                                }
                            }
                            else if (typeId == "03")
                            {
                                // Type "03" also accepts 10 characters, checked by CheckMaSoThue
                                // and reported with strMsg710. Types other than "02" and "03" get
                                // no P check at all.
                                if (tencty.Length == 10)
                                {
                                    if (!ValidateBase.CheckMaSoThue(tencty))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxP - 1
                                            , strMsg710);
                                        check = 2;
                                    }
                                }
                                else if (tencty.Length == 13 || tencty.Length == 14)
                                {
                                    if (!ValidateBase.CheckMaSoThue(tencty))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxP - 1
                                            , strMsg712);
                                        check = 2;
                                    }
                                }
                                else if (tencty.Length == 5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(tencty))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxP - 1
                                            , strMsg713);
                                        check = 2;
                                    }
                                }
                                else
                                {
                                    // For type "03" a length outside 5, 10, 13 and 14 reuses
                                    // strMsg710, the same text as a failed 10-character check.
                                    HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxP - 1
                                        , strMsg710);
                                    check = 2;
                                }
                            }
                        }
                    }
                    // Here check covers only this one table, seeded with the sheet's level from
                    // levelWarning.
                    if (check == 2) winFpSpread.TabStrip[idxPL03_8].BackColor = System.Drawing.Color.Pink;
                    else if (check == 1) winFpSpread.TabStrip[idxPL03_8].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[idxPL03_8].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Checks each row of the first table on sheet idxPL03_8a. The rules cover required
        /// columns, a rule on type "01" driven by the AU_2 cell, P format rules for types "02" and
        /// "03", and duplicate lookups across rows for P and for the AU/AY pair.
        /// </summary>
        private void checkPL3_8a(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            , Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(idxPL03_8a, out level);
                // condLidate stays false and is passed only to the clearing call for column E.
                bool condLidate = false;
                SheetView sheetview = winFpSpread.Sheets[idxPL03_8a];
                if (sheetview.Visible == true)
                {
                    string strMsg709 = HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_26"));
                    string strMsgTheHd = HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_184"));
                    string strMsgMuaTT = HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_199"));

                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8a];
                    HTKKCMCTableInfo tableInfo = null;
                    tableInfo = sheetInfo.Tables[0];


                    int RowStart = 0;
                    RowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    string txtTGCT = "";
                    string typeId = "";
                    string maso13 = "";
                    string tencty = "";
                    string maso = "";
                    string dienthoai = "";
                    string diachi = "";
                    string dacthu = "";
                    int[] au2 = GeneralFunctions.ArrayCellId("AU_2");
                    int idxE = HTKKFile.ColumnLettersToIndex("E"),
                        idxAU = HTKKFile.ColumnLettersToIndex("AU"),
                        idxF = HTKKFile.ColumnLettersToIndex("F"),
                        idxP = HTKKFile.ColumnLettersToIndex("P"),
                        idxT = HTKKFile.ColumnLettersToIndex("T"),
                        idxR = HTKKFile.ColumnLettersToIndex("R"),
                        idxV = HTKKFile.ColumnLettersToIndex("V"),
                        idxAA = HTKKFile.ColumnLettersToIndex("AA"),
                        idxAY = HTKKFile.ColumnLettersToIndex("AY"),
                        idxBB = HTKKFile.ColumnLettersToIndex("BB"),
                        idxAV = HTKKFile.ColumnLettersToIndex("AV");
                    // The AU_2 cell is read once before the loop. A blank cell converts to 0, and
                    // non-integer text throws into the catch before any row is checked.
                    int kyKK = Convert.ToInt32(sheetview.Cells[au2[1], au2[0]].Value);
                    int check = level;
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        txtTGCT = sheetview.Cells[RowStart + i, idxE - 1].Text;
                        typeId = sheetview.Cells[RowStart + i, idxAU - 1].Text;
                        maso13 = sheetview.Cells[RowStart + i, idxF - 1].Text;
                        tencty = sheetview.Cells[RowStart + i, idxP - 1].Text;
                        maso = sheetview.Cells[RowStart + i, idxT - 1].Text;
                        dienthoai = sheetview.Cells[RowStart + i, idxR - 1].Text;
                        diachi = sheetview.Cells[RowStart + i, idxV - 1].Text;
                        dacthu = sheetview.Cells[RowStart + i, idxAA - 1].Text;

                        // Seven input columns are cleared. AU, AY and BB are read or passed on but
                        // not cleared here.
                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxE - 1, condLidate);
                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxF - 1);
                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxP - 1);
                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxT - 1);
                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxR - 1);
                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxV - 1);
                        HTKKFile.RemoveValidate(sheetview, RowStart + i, idxAA - 1);

                        // When kyKK is above 1, a type "01" row is marked on column E with
                        // strMsgMuaTT. The empty-E check that follows can mark the same cell again
                        // on the same row.
                        if (kyKK > 1)
                        {
                            if (typeId == "01")
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxE - 1
                                , strMsgMuaTT);
                                check = 2;
                            }
                        }

                        // Columns E and F are required whatever the type. The message is looked up
                        // again per row, though it is the same cell as strMsg709.
                        if (string.IsNullOrEmpty(txtTGCT))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxE - 1
                            , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_26")));
                            check = 2;
                        }
                        if (string.IsNullOrEmpty(maso13))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxF - 1
                            , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_26")));
                            check = 2;
                        }

                        // Unlike checkPL3_8, types "02", "03" and "04" all reach the helper, here
                        // with the AV and BB columns. As before, it does not change check.
                        if (typeId == "02" || typeId == "03" || typeId == "04")
                        {
                            GeneralFunctions.CheckTinhTheoCQTDangBangKhac_TSC(TTinChung.maCQTCapCuc, TTinChung.maCQTNoiNop
                                   , sheetview, idxR, idxAV, idxT, idxBB, -1, -1, -1, RowStart + i + 1);

                        }
                        if (string.IsNullOrEmpty(dienthoai) && !sheetview.Cells[RowStart + i, idxR - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxR - 1
                            , strMsg709);
                            check = 2;
                        }

                        if (string.IsNullOrEmpty(maso) && !sheetview.Cells[RowStart + i, idxT - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxT - 1
                            , strMsg709);
                            check = 2;
                        }

                        if (string.IsNullOrEmpty(diachi))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxV - 1
                            , strMsg709);
                            check = 2;
                        }

                        if (string.IsNullOrEmpty(dacthu) && !sheetview.Cells[RowStart + i, idxAA - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxAA - 1
                            , strMsg709);
                            check = 2;
                        }

                        // An empty P is an error only for types "02" and "03". Every other case,
                        // including an empty P on type "01" or "04", falls to the else branch,
                        // where only "02" and "03" do anything.
                        if (string.IsNullOrEmpty(tencty) && (typeId == "02" || typeId == "03"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxP - 1
                            , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_53")));
                            check = 2;
                        }
                        else
                        {
                            // For type "02", only 13 or 14 characters are accepted, then checked
                            // with CheckMaSoThue. Any other length, such as 5 or 10, gets E_74,
                            // with no 5-character rule as on the other sheet.
                            if (typeId == "02")
                            {
                                if (tencty.Length == 13 || tencty.Length == 14)
                                {
                                    if (!ValidateBase.CheckMaSoThue(tencty))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxP - 1
                                                , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_80")));
                                        check = 2;
                                    }
                                }
                                else
                                {
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxP - 1
                                        , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_74")));
                                        check = 2;
                                    }
                                }
                                // The lookup takes the unshifted P column and this row's text. If
                                // more than one row index comes back, this row is marked E_70.
                                // Every row holding that value runs the same lookup in its own
                                // turn, so each copy gets marked.
                                List<int> lstRi = GeneralFunctions
                                .GetRowIndexInSViewByCompare(sheetview, sheetInfo.Tables[0], idxP, tencty);
                                if (lstRi.Count > 1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxP - 1
                                            , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_70")));
                                    check = 2;
                                }
                            }
                            else if (typeId == "03")
                            {
                                // For type "03" the length must be exactly 5. A wrong length gets
                                // E_66, and a 5-character value that fails CheckMaSoThue5So gets
                                // E_81, so at most one of the two fires per row.
                                if (tencty.Length != 5)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxP - 1
                                    , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_66")));
                                    check = 2;
                                }
                                if (tencty.Length == 5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(tencty))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxP - 1
                                            , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_81")));
                                        check = 2;
                                    }
                                }
                                List<int> lstRi = GeneralFunctions
                                .GetRowIndexInSViewByCompare(sheetview, sheetInfo.Tables[0], idxP, tencty);
                                if (lstRi.Count > 1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxP - 1
                                            , HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_70")));
                                    check = 2;
                                }
                            }
                        }
                        // For type "04" with a non-blank trimmed AY value, rows are matched on
                        // both AU and AY. A pair found in more than one row is an error, while an
                        // empty AY skips the lookup.
                        if (typeId == "04")
                        {
                            string acCTPB = sheetview.Cells[RowStart + i, idxAY - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(acCTPB))
                            {
                                List<int> colIn = new List<int>();
                                colIn.Add(idxAU);
                                colIn.Add(idxAY);
                                List<string> valIn = new List<string>();
                                valIn.Add(typeId);
                                valIn.Add(acCTPB);
                                List<int> lstRi = GeneralFunctions
                                    .GetRowIndexInSViewByCompares(sheetview, tableInfo, colIn, valIn);
                                if (lstRi.Count > 1)
                                {
                                    // The duplicate pair is reported on column AA, not on AY where
                                    // the repeated value sits.
                                    HTKKFile.SetNodeBackGroundPink(sheetview, RowStart + i, idxAA - 1
                                            , strMsgTheHd);
                                    check = 2;
                                }
                            }
                        }
                    }
                    // The tab colour follows check for this table alone, with 2 giving pink, 1
                    // giving yellow and anything else giving white.
                    if (check == 2) winFpSpread.TabStrip[idxPL03_8a].BackColor = System.Drawing.Color.Pink;
                    else if (check == 1) winFpSpread.TabStrip[idxPL03_8a].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[idxPL03_8a].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                // Logging here ends the check for this sheet only. Rows already marked keep their
                // pink cells, and the tab colour is not updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
