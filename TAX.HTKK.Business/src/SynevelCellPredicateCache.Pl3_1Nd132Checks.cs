/*
 * Checks one appendix sheet of a declaration shown in a FarPoint spread. Cells that fail a rule
 * get a pink background and a message, cells that pass have their marks cleared, and at the end
 * the sheet's tab is coloured by the worst severity found. Values are read from the ToKhaiInfo
 * model (the tables and static cells of the sheet at idxPL03_01GDLK_ND132), while marks are
 * written to the SheetView at the same index, so model rows and columns must line up with the
 * spread. The first table's rows and a three-option group below it are always checked. Amount
 * rules on tables 1 to 8, the section IV requirements and a required column D on tables 9 to 11
 * run only when the section II ct1 box is not true. A local level starts from the caller's
 * levelWarning entry, and any failed rule sets it to 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public partial class SynevelCellPredicateCache
    {
        /// <summary>
        /// indexSheet picks both the spread sheet and the ToKhaiInfo.SheetInfos entry, so the two
        /// collections must keep the same sheet order. levelWarning is only read, never written
        /// here; the severity found shows up only as the tab colour.
        /// </summary>
        private void checkPL3_1_ND132(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Every check runs inside one try block. The first exception ends the remaining checks
            // and the tab colouring, and the catch only logs it. Such an exception can be an index
            // past the end of a row array or a path lookup that finds nothing.
            try
            {
                var indexSheet = idxPL03_01GDLK_ND132;
                // Returns without touching any cell when the sheet slot is null or hidden, so a
                // hidden appendix keeps whatever marks and tab colour it already had.
                if (winFpSpread.Sheets[indexSheet] == null || !winFpSpread.Sheets[indexSheet].Visible) return;
                int level = 0;
                // TryGetValue leaves level at 0 when the dictionary has no entry for this sheet.
                // Otherwise the checks start from the stored severity, and the code in this method
                // only ever assigns 2 on top of it.
                levelWarning.TryGetValue(indexSheet, out level);
                SheetView sheetView = winFpSpread.Sheets[indexSheet];
                // The model sheet is taken from SheetInfos with the same index as the visible
                // SheetView. Its Tables list must hold at least twelve tables, because indexes 0
                // to 11 are read.
                var sheet = ToKhaiInfo.SheetInfos[indexSheet];
                var sttPL2 = sheet.Tables[0].RowsValues.Count;
                var sttPL3 = sttPL2 + sheet.Tables[1].RowsValues.Count - 1;
                var sttPL4 = sttPL3 + sheet.Tables[2].RowsValues.Count - 1;
                var sttPL5 = sttPL4 + sheet.Tables[3].RowsValues.Count - 1;
                var sttPL6 = sttPL5 + sheet.Tables[4].RowsValues.Count - 1;
                var sttPL7 = sttPL6 + sheet.Tables[5].RowsValues.Count - 1;
                var sttPL8 = sttPL7 + sheet.Tables[6].RowsValues.Count - 1;
                var sttPL9 = sttPL8 + sheet.Tables[7].RowsValues.Count - 1;
                var sttPL10 = sttPL9 + sheet.Tables[8].RowsValues.Count - 1;
                var sttPL11 = sttPL10 + sheet.Tables[9].RowsValues.Count - 1;
                var sttPL12 = sttPL11 + sheet.Tables[10].RowsValues.Count - 1;
                var sttEnd = sttPL12 + sheet.Tables[11].RowsValues.Count - 1;
                if (sheetView.Visible)
                {
                    var tablePL1 = sheet.Tables[0];
                    // The minus one turns the template's data start row into a SheetView row
                    // index. For example, a start of 40 with r1 = 2 checks sheet row 41.
                    var StartKey = tablePL1.Location.DataLocationTemplateRowStart - 1;

                    // Each row of the first table maps one to one onto a sheet row counted from
                    // StartKey.
                    for (int r1 = 0; r1 < tablePL1.RowsValues.Count; r1++)
                    {
                        // Clears the old marks on every column this loop can flag before
                        // re-checking. Without this, a cell the user has corrected since the last
                        // run would stay pink, because the checks below only add marks.
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("I") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("W") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("X") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("AA") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("AC") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("AE") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("AF") - 1, false);

                        // Each row needs at least 15 entries, since indexes up to 14 are read
                        // below. A shorter row throws, and the catch ends the pass without
                        // colouring the tab.
                        string[] listCell1 = tablePL1.RowsValues[r1].RowValue.ToArray();
                        // An empty entry 0 marks column D with the E_29 message.
                        if (string.IsNullOrEmpty(listCell1[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            level = 2;
                        }
                        // Entry 2 is checked for emptiness before the entry 1 branch, so an empty
                        // value is flagged in O whatever entry 1 holds.
                        if (string.IsNullOrEmpty(listCell1[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            level = 2;
                        }
                        if (string.IsNullOrEmpty(listCell1[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            level = 2;
                        }
                        else
                        {
                            // With entry 1 present, an empty entry 13 also marks column I, this
                            // time with E_122 instead of E_29.
                            if (string.IsNullOrEmpty(listCell1[13]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_122")), 0);
                                level = 2;
                            }
                            // The CheckMaSoThue check runs only when entry 1 equals the string
                            // Việt Nam exactly (an ordinal, case-sensitive comparison) and entry 2
                            // is not empty. Any other text in entry 1 skips it.
                            if (listCell1[1] == "Việt Nam")
                            {
                                if (!string.IsNullOrEmpty(listCell1[2]))
                                {
                                    if (!ValidateBase.CheckMaSoThue(listCell1[2]))
                                    {
                                        // A value that CheckMaSoThue rejects is marked in O, the
                                        // same column as the emptiness check on entry 2, but with
                                        // E_30.
                                        HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_30")), 0);
                                        level = 2;
                                    }
                                }
                            }
                        }

                        // Entries 3 to 14 are twelve flags, read through ConvertToBool. If none of
                        // them is true, all twelve columns U to AF are marked together with E_29.
                        // Ticking any single one clears all twelve on the next run, because the
                        // loop clears them first.
                        if (!ConvertHelpers.ConvertToBool(listCell1[3]) &&
                            !ConvertHelpers.ConvertToBool(listCell1[4]) &&
                            !ConvertHelpers.ConvertToBool(listCell1[5]) &&
                            !ConvertHelpers.ConvertToBool(listCell1[6]) &&
                            !ConvertHelpers.ConvertToBool(listCell1[7]) &&
                            !ConvertHelpers.ConvertToBool(listCell1[8]) &&
                            !ConvertHelpers.ConvertToBool(listCell1[9]) &&
                            !ConvertHelpers.ConvertToBool(listCell1[10]) &&
                            !ConvertHelpers.ConvertToBool(listCell1[11]) &&
                            !ConvertHelpers.ConvertToBool(listCell1[12]) &&
                            !ConvertHelpers.ConvertToBool(listCell1[13]) &&
                            !ConvertHelpers.ConvertToBool(listCell1[14]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("W") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("AA") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("AE") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, StartKey + r1, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            level = 2;
                        }
                    }

                    // This three-option group sits below the first table, so its rows move down by
                    // the table's row count. For example, with 3 rows the controlling flag is
                    // sheet row 45, and the three options are rows 46 to 48, all in column N.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[42 + tablePL1.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                    {
                        // When the controlling flag is true, at least one of the three rows below
                        // it must also be true. If one is, all three marks are cleared.
                        if (ConvertHelpers.ConvertToBool(sheetView.Cells[43 + tablePL1.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) ||
                            ConvertHelpers.ConvertToBool(sheetView.Cells[44 + tablePL1.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) ||
                            ConvertHelpers.ConvertToBool(sheetView.Cells[45 + tablePL1.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                        {
                            HTKKFile.RemoveValidate(sheetView, 43 + tablePL1.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                            HTKKFile.RemoveValidate(sheetView, 44 + tablePL1.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                            HTKKFile.RemoveValidate(sheetView, 45 + tablePL1.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        }
                        else
                        {
                            // None of the three options is true, so all three cells get E_29, not
                            // only the first, and level becomes 2.
                            HTKKFile.SetNodeBackGroundPink(sheetView, 43 + tablePL1.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, 44 + tablePL1.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, 45 + tablePL1.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            level = 2;
                        }
                    }
                    else
                    {
                        // With the controlling flag false, the three option cells are only
                        // cleared, so nothing in them is required.
                        HTKKFile.RemoveValidate(sheetView, 43 + tablePL1.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, 44 + tablePL1.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        HTKKFile.RemoveValidate(sheetView, 45 + tablePL1.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                    }

                    // These lookups match StaticCells by exact path. A lookup that returns null
                    // throws as soon as its Value is read, and the catch then skips every later
                    // check and the tab colouring.
                    var cell1 = ToKhaiInfo.SheetInfos[indexSheet].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct1"));
                    var cell2 = ToKhaiInfo.SheetInfos[indexSheet].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2a"));
                    var cell3 = ToKhaiInfo.SheetInfos[indexSheet].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2c"));
                    // Tables 1 to 8, section IV and tables 9 to 11 are checked only while ct1 is
                    // not true. When ct1 is true, the marks already on those cells are left as
                    // they are, and the tab colouring still runs.
                    if (!ConvertHelpers.ConvertToBool(cell1.Value))
                    {
                        // Tables 1 to 8 share one column layout for these rules. Entries 1, 3, 4,
                        // 5, 7 and 8 are read, and marks go to M, Y, N and AB.
                        for (int tbNumber = 1; tbNumber < 9; tbNumber++)
                        {
                            var StartPoinTemp = sheet.Tables[tbNumber].Location.DataLocationTemplateRowStart - 1;
                            // i runs over sheet rows starting at the table's first data row.
                            // Subtracting the template start and adding one turns i back into a
                            // RowsValues index, so the first sheet row reads RowsValues[0].
                            for (int i = StartPoinTemp; i < sheet.Tables[tbNumber].Location.DataLocationTemplateRowStart - 1 + sheet.Tables[tbNumber].RowsValues.Count; i++)
                            {
                                var listCell = sheet.Tables[tbNumber].RowsValues[i - sheet.Tables[tbNumber].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                // Rows that HaveToValidateRow rejects only have their M, Y, N,
                                // AB and AG to AJ marks cleared, so blank or placeholder rows
                                // never turn the tab pink.
                                var checkInCell = GeneralFunctions.HaveToValidateRow(sheet.Tables[tbNumber].RowsInfo, listCell);
                                if (!checkInCell)
                                {
                                    HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("AH") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("AJ") - 1, false);
                                    continue;
                                }
                                else
                                {
                                    // A negative entry 3 marks M with E_117. Zero or a positive
                                    // value clears the mark.
                                    if (ConvertHelpers.ConvertToDouble(listCell[3]) < 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, i, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_117")), 0);
                                        level = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                                    }

                                    // Entry 7 must not be positive: any value above 0 marks Y with
                                    // E_118, while 0 and negative values pass.
                                    var value7 = ConvertHelpers.ConvertToDouble(listCell[7]);
                                    if (value7 > 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, i, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_118")), 0);
                                        level = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                                    }

                                    // A positive entry 1 with an empty entry 4 is accepted only
                                    // when ct2a or ct2c is true. Both are read with
                                    // ToBoolOrDefault and a false fallback, so an unconvertible
                                    // value counts as not ticked. Every other combination clears
                                    // N.
                                    if (ConvertHelpers.ConvertToDouble(listCell[1]) > 0 && ConvertHelpers.IsNullOrEmpty(listCell[4], ""))
                                    {
                                        // For example, entry 1 = 500 and entry 4 blank, with both
                                        // ct2a and ct2c false, marks N with E_88. Ticking either
                                        // box clears N on the next run.
                                        if (!ConvertHelpers.ToBoolOrDefault(cell2.Value, false) && !ConvertHelpers.ToBoolOrDefault(cell3.Value, false))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetView, i, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                            level = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                                    }


                                    // The same rule as the N check, applied to entry 5 against
                                    // entry 8 and marked in AB.
                                    if (ConvertHelpers.ConvertToDouble(listCell[5]) > 0 && ConvertHelpers.IsNullOrEmpty(listCell[8], ""))
                                    {
                                        if (!ConvertHelpers.ToBoolOrDefault(cell2.Value, false) && !ConvertHelpers.ToBoolOrDefault(cell3.Value, false))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetView, i, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                            level = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                    }

                                }
                            }
                        }

                        //validate require group IV
                        var cotTraCoDinhKhongThuaNhan = ConvertHelpers.ToBoolOrDefault(sheet.StaticCells[3].Value, false);
                        // Together with StaticCells[3] on the line above, these flags are read by
                        // position rather than by path. The order of StaticCells in the model
                        // therefore decides which boxes drive the section IV checks and the table
                        // 9 rule.
                        var cotTraCoDinhThuaNhan = ConvertHelpers.ToBoolOrDefault(sheet.StaticCells[4].Value, false);
                        var cotPhanBoChiPhiLaiVayQuaThinCapVon = ConvertHelpers.ToBoolOrDefault(sheet.StaticCells[5].Value, false);

                        // Section IV cells in column ct06 of parts IV_1 and IV_3, found by path.
                        // Only their template row and column are used below, each reduced by one
                        // to address the SheetView cell.
                        var ct_muc_IV = sheet.StaticCells.Find((cell) => cell.Path.Equals(@"PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
                        var ct_tennha_thau_IV = sheet.StaticCells.Find((cell) => cell.Path.Equals(@"PL_GDLK2-01/Muc_IV/IV_1/Dong_2/ct06"));
                        var ct_NDHD_IV = sheet.StaticCells.Find((cell) => cell.Path.Equals(@"PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06"));
                        var ct_MaST_IV = sheet.StaticCells.Find((cell) => cell.Path.Equals(@"PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06"));
                        var ct_tenHK_IV = sheet.StaticCells.Find((cell) => cell.Path.Equals(@"PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06"));
                        var ct_dienthoail_IV = sheet.StaticCells.Find((cell) => cell.Path.Equals(@"PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06"));
                        var ct_masothue = sheet.StaticCells.Find((cell) => cell.Path.Equals(@"PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
                        var ct_ngaycungcap = sheet.StaticCells.Find((cell) => cell.Path.Equals(@"PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06"));

                        // The IV_1 row 2 cell is cleared on every pass, before either branch below
                        // runs.
                        HTKKFile.RemoveValidate(sheetView, ct_tennha_thau_IV.CellTemplate.RowIndex - 1, ct_tennha_thau_IV.CellTemplate.ColIndex - 1, true);

                        // When StaticCells[3] is true, CheckTongCot6MucIVP1P3_ND132 receives the
                        // current level, and its return value replaces it. Otherwise the seven
                        // other section IV cells are cleared without being checked.
                        if (cotTraCoDinhKhongThuaNhan)
                        {
                            level = CheckTongCot6MucIVP1P3_ND132(level, sheetView, sheet);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView, ct_muc_IV.CellTemplate.RowIndex - 1, ct_muc_IV.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, ct_NDHD_IV.CellTemplate.RowIndex - 1, ct_NDHD_IV.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, ct_MaST_IV.CellTemplate.RowIndex - 1, ct_MaST_IV.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, ct_tenHK_IV.CellTemplate.RowIndex - 1, ct_tenHK_IV.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, ct_dienthoail_IV.CellTemplate.RowIndex - 1, ct_dienthoail_IV.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, ct_masothue.CellTemplate.RowIndex - 1, ct_masothue.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, ct_ngaycungcap.CellTemplate.RowIndex - 1, ct_ngaycungcap.CellTemplate.ColIndex - 1, true);
                        }

                        // When StaticCells[4] is true, at least one of the six yes or no boxes in
                        // IV_1, IV_2 and IV_3 must be true. When it is false, these six cells are
                        // neither checked nor cleared.
                        if (cotTraCoDinhThuaNhan)
                        {
                            var ct_noimua = sheet.StaticCells.Find((cell) => cell.Path.Equals(@"PL_GDLK2-01/Muc_IV/IV_1/co"));
                            var ct_noimua_khong = sheet.StaticCells.Find((cell) => cell.Path.Equals(@"PL_GDLK2-01/Muc_IV/IV_1/khong"));
                            var ct_noibanhang = sheet.StaticCells.Find((cell) => cell.Path.Equals(@"PL_GDLK2-01/Muc_IV/IV_2/co"));
                            var ct_noibanhang_khong = sheet.StaticCells.Find((cell) => cell.Path.Equals(@"PL_GDLK2-01/Muc_IV/IV_2/khong"));
                            var ct_noidenghi_co = sheet.StaticCells.Find((cell) => cell.Path.Equals(@"PL_GDLK2-01/Muc_IV/IV_3/co"));
                            var ct_noidenghi_khong = sheet.StaticCells.Find((cell) => cell.Path.Equals(@"PL_GDLK2-01/Muc_IV/IV_3/khong"));

                            if (!ConvertHelpers.ToBoolOrDefault(ct_noimua.Value, false) &&
                                !ConvertHelpers.ToBoolOrDefault(ct_noimua_khong.Value, false) &&
                                !ConvertHelpers.ToBoolOrDefault(ct_noibanhang.Value, false) &&
                                !ConvertHelpers.ToBoolOrDefault(ct_noibanhang_khong.Value, false) &&
                                !ConvertHelpers.ToBoolOrDefault(ct_noidenghi_co.Value, false) &&
                                !ConvertHelpers.ToBoolOrDefault(ct_noidenghi_khong.Value, false))
                            {
                                // None of the six boxes is ticked, so every one of them is marked
                                // with E_88. This shows the whole choice as missing rather than
                                // one box.
                                HTKKFile.SetNodeBackGroundPink(sheetView, ct_noimua.CellTemplate.RowIndex - 1, ct_noimua.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, ct_noimua_khong.CellTemplate.RowIndex - 1, ct_noimua_khong.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, ct_noibanhang.CellTemplate.RowIndex - 1, ct_noibanhang.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, ct_noibanhang_khong.CellTemplate.RowIndex - 1, ct_noibanhang_khong.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, ct_noidenghi_co.CellTemplate.RowIndex - 1, ct_noidenghi_co.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, ct_noidenghi_khong.CellTemplate.RowIndex - 1, ct_noidenghi_khong.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                level = 2;
                            }
                            else
                            {
                                // Ticking any one of the six boxes clears the marks on all six at
                                // once.
                                HTKKFile.RemoveValidate(sheetView, ct_noimua.CellTemplate.RowIndex - 1, ct_noimua.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, ct_noimua_khong.CellTemplate.RowIndex - 1, ct_noimua_khong.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, ct_noibanhang.CellTemplate.RowIndex - 1, ct_noibanhang.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, ct_noibanhang_khong.CellTemplate.RowIndex - 1, ct_noibanhang_khong.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, ct_noidenghi_co.CellTemplate.RowIndex - 1, ct_noidenghi_co.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, ct_noidenghi_khong.CellTemplate.RowIndex - 1, ct_noidenghi_khong.CellTemplate.ColIndex - 1, true);
                            }
                        }

                        // Tables 9 to 11 require only column D. Their blank rows have both D and V
                        // cleared.
                        for (int tbNumber = 9; tbNumber < 12; tbNumber++)
                        {
                            var StartPoinTemp = sheet.Tables[tbNumber].Location.DataLocationTemplateRowStart - 1;
                            for (int i = StartPoinTemp; i < sheet.Tables[tbNumber].Location.DataLocationTemplateRowStart - 1 + sheet.Tables[tbNumber].RowsValues.Count; i++)
                            {
                                var listCell = sheet.Tables[tbNumber].RowsValues[i - sheet.Tables[tbNumber].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                var checkInCell = GeneralFunctions.HaveToValidateRow(sheet.Tables[tbNumber].RowsInfo, listCell);
                                // Rows that HaveToValidateRow rejects are skipped, except in table
                                // 9 while StaticCells[5] is true; then every row of table 9 is
                                // checked. For example, with the flag set, a blank row in table 9
                                // reaches the D check, while the same row in table 10 is skipped.
                                if (!checkInCell && (tbNumber != 9 || !cotPhanBoChiPhiLaiVayQuaThinCapVon))
                                {
                                    HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                                    continue;
                                }
                                // This check reads the displayed Text of the spread cell, not the
                                // model row. A locked D cell is never marked, even when it is
                                // empty.
                                if (string.IsNullOrEmpty(sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Text) && !sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, i, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                                    level = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, i, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                                }
                            }
                        }

                    }
                    // The tab colour follows the final level: 2 is pink, 1 is yellow, and anything
                    // else is white. This method assigns only 2 itself, so 1 can come only from
                    // levelWarning or from CheckTongCot6MucIVP1P3_ND132.
                    if (level == 2)
                        winFpSpread.TabStrip[indexSheet].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[indexSheet].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[indexSheet].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Logs under this method's name and does not rethrow. The caller sees no failure,
                // and the tab keeps the colour it had before this pass.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
