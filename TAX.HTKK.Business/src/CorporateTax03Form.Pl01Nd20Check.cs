/*
 * Validates sheet 16 of a FarPoint spread against the row and cell values held in
 * ToKhaiInfo.SheetInfos[16]. Each failing cell is painted pink with a looked-up message, and cells
 * that pass have their mark removed. Control runs through table 0 row by row, then a block of
 * three flags below that table. Then, only while the ct1 checkbox is not ticked, it runs through
 * tables 1 to 8, the Muc_IV static cells and tables 9 to 11. One severity value, seeded from the
 * caller's levelWarning entry for key 16 and raised to 2 on any failure, picks the tab colour at
 * the end. Marks are written straight into the sheet, so when two checks touch the same cell, the
 * later one decides what stays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
    {
        #region 16. PL_01_ND20
        /// <summary>
        /// Kiểm tra, chỉ ra lỗi và kiểm tra sheet 16
        /// </summary>
        private void checkPL3_1_ND20(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Every step runs inside this try, including sheet and table indexing by fixed
            // position. An exception from any step is logged below, and the method returns before
            // the tab colour is set, leaving any marks already painted in place.
            try
            {
                // A missing or hidden sheet 16 ends the check at once, with no cell marks changed
                // and the tab colour untouched.
                if (winFpSpread.Sheets[16] == null || !winFpSpread.Sheets[16].Visible) return;
                int Level = 0;
                // TryGetValue leaves Level at 0 when levelWarning has no entry for 16, so the
                // starting severity is the caller's stored value or 0. The checks written in this
                // method only ever set it to 2.
                levelWarning.TryGetValue(16, out Level);
                SheetView currentSheet = winFpSpread.Sheets[16];
                // sheetInfo holds the parsed data for the same sheet index. Its Tables list is
                // addressed by fixed positions 0 to 11 throughout, so the sheet definition has to
                // supply at least twelve tables.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[16];
                int Count = sheetInfo.Tables[0].RowsValues.Count;
                int Count1 = Count + sheetInfo.Tables[1].RowsValues.Count - 1;
                int Count2 = Count1 + sheetInfo.Tables[2].RowsValues.Count - 1;
                int Count3 = Count2 + sheetInfo.Tables[3].RowsValues.Count - 1;
                int Count4 = Count3 + sheetInfo.Tables[4].RowsValues.Count - 1;
                int Count5 = Count4 + sheetInfo.Tables[5].RowsValues.Count - 1;
                int Count6 = Count5 + sheetInfo.Tables[6].RowsValues.Count - 1;
                int Count7 = Count6 + sheetInfo.Tables[7].RowsValues.Count - 1;
                int Count8 = Count7 + sheetInfo.Tables[8].RowsValues.Count - 1;
                int Count9 = Count8 + sheetInfo.Tables[9].RowsValues.Count - 1;
                int Count10 = Count9 + sheetInfo.Tables[10].RowsValues.Count - 1;
                int Count11 = Count10 + sheetInfo.Tables[11].RowsValues.Count - 1;

                if (currentSheet.Visible == true)
                {
                    // This is the same SheetInfos entry as sheetInfo. Table 0 is the repeating
                    // block whose rows are checked one by one in the loop below.
                    HTKKCMCSheetInfo sheetInfo16 = ToKhaiInfo.SheetInfos[16];
                    HTKKCMCTableInfo QT = sheetInfo16.Tables[0];
                    // Subtracting 1 turns the template row start into the 0-based FarPoint row
                    // index, so row i of the table sits at RowIndex + i. For example, a start of
                    // 20 with three rows checks sheet rows 19, 20 and 21.
                    int RowIndex = QT.Location.DataLocationTemplateRowStart - 1;
                    int i = 0;
                    for (i = 0; i < QT.RowsValues.Count; i++)
                    {
                        // v holds the row's values by column position. Indexes 0 to 13 are read
                        // below, so each table 0 row must carry at least 14 values.
                        var v = QT.RowsValues[i].RowValue.ToArray();

                        #region Kiểm tra Quốc tịch
                        // A blank v[0] marks column D with E_29, and a filled one clears it.
                        // Column O follows the same rule for v[2] just after.
                        if (string.IsNullOrEmpty(v[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            Level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("D") - 1);
                        }

                        if (string.IsNullOrEmpty(v[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            Level = 2;
                        }
                        else
                        {
                            // O is cleared here as soon as v[2] has any text, and the tax-code
                            // test further down may mark it again. This clear therefore has to
                            // come before that test, or a valid code could never remove an old
                            // mark.
                            HTKKFile.RemoveValidate(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("O") - 1);
                        }

                        if (string.IsNullOrEmpty(v[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            Level = 2;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(v[13]))
                            {
                                HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_122")), 0);
                                Level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("I") - 1);
                            }

                            // Only the exact string "Việt Nam" in v[1] triggers the
                            // ValidateBase.CheckMaSoThue test of v[2]. Any other non-empty value
                            // leaves O as decided above.
                            if (v[1] == "Việt Nam")
                            {
                                if (!string.IsNullOrEmpty(v[2]))
                                {
                                    // A failing code repaints O with E_30 over the clear done
                                    // earlier in this row, so a filled but invalid v[2] ends up
                                    // marked.
                                    if (!ValidateBase.CheckMaSoThue(v[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_30")), 0);
                                        Level = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("O") - 1);
                                    }
                                }
                            }
                        }

                        // v[3] to v[12] are ten flags shown in columns U to AD, in that order, and
                        // ConvertToBool must yield true for at least one of them. If none does,
                        // all ten cells get E_29 together. If any one does, all ten are cleared,
                        // so the group is always marked or cleared as a unit.
                        if (!ConvertHelpers.ConvertToBool(v[3]) && !ConvertHelpers.ConvertToBool(v[4]) && !ConvertHelpers.ConvertToBool(v[5])
                            && !ConvertHelpers.ConvertToBool(v[6]) && !ConvertHelpers.ConvertToBool(v[7]) && !ConvertHelpers.ConvertToBool(v[8])
                            && !ConvertHelpers.ConvertToBool(v[9]) && !ConvertHelpers.ConvertToBool(v[10]) && !ConvertHelpers.ConvertToBool(v[11])
                            && !ConvertHelpers.ConvertToBool(v[12]))
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("W") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("AA") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            Level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("U") - 1);
                            HTKKFile.RemoveValidate(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1);
                            HTKKFile.RemoveValidate(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("W") - 1);
                            HTKKFile.RemoveValidate(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("X") - 1);
                            HTKKFile.RemoveValidate(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("Y") - 1);
                            HTKKFile.RemoveValidate(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("Z") - 1);
                            HTKKFile.RemoveValidate(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("AA") - 1);
                            HTKKFile.RemoveValidate(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("AB") - 1);
                            HTKKFile.RemoveValidate(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("AC") - 1);
                            HTKKFile.RemoveValidate(currentSheet, RowIndex + i, HTKKFile.ColumnLettersToIndex("AD") - 1);
                        }
                        #endregion
                    }

                    // The flag block under table 0 moves down one row for each table 0 row, so its
                    // rows are found as fixed offsets plus QT.RowsValues.Count. For example, with
                    // three table 0 rows, the master flag is read at row 45 in column N and its
                    // three options at rows 46 to 48.
                    if (ConvertHelpers.ConvertToBool(currentSheet.Cells[42 + QT.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                    {
                        // When the master flag is true, at least one of the three options below it
                        // must be true. Any one true clears all three, and none true marks all
                        // three with E_29.
                        if (ConvertHelpers.ConvertToBool(currentSheet.Cells[43 + QT.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value)
                            || ConvertHelpers.ConvertToBool(currentSheet.Cells[44 + QT.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value)
                            || ConvertHelpers.ConvertToBool(currentSheet.Cells[45 + QT.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                        {
                            // Clearing all three together means a mark left on an unticked option
                            // disappears as soon as any sibling is ticked.
                            HTKKFile.RemoveValidate(currentSheet, (43 + QT.RowsValues.Count), HTKKFile.ColumnLettersToIndex("N") - 1);
                            HTKKFile.RemoveValidate(currentSheet, (44 + QT.RowsValues.Count), HTKKFile.ColumnLettersToIndex("N") - 1);
                            HTKKFile.RemoveValidate(currentSheet, (45 + QT.RowsValues.Count), HTKKFile.ColumnLettersToIndex("N") - 1);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, (43 + QT.RowsValues.Count), HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, (44 + QT.RowsValues.Count), HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, (45 + QT.RowsValues.Count), HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            Level = 2;
                        }
                    }
                    else
                    {
                        // With the master flag false, the three options are not required, and any
                        // earlier marks on them are removed.
                        HTKKFile.RemoveValidate(currentSheet, (43 + QT.RowsValues.Count), HTKKFile.ColumnLettersToIndex("N") - 1);
                        HTKKFile.RemoveValidate(currentSheet, (44 + QT.RowsValues.Count), HTKKFile.ColumnLettersToIndex("N") - 1);
                        HTKKFile.RemoveValidate(currentSheet, (45 + QT.RowsValues.Count), HTKKFile.ColumnLettersToIndex("N") - 1);
                    }
                }

                //Check checkbox
                HTKKCMCCellInfo d11 = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_II/ct1"));
                // ct2a and ct2c are read once here and consulted for every row in tables 1 to 8.
                // If either converts to true, a positive amount with an empty partner column no
                // longer raises E_88.
                HTKKCMCCellInfo d12aac = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_II/ct2a"));
                HTKKCMCCellInfo d12aac2 = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_II/ct2c"));

                // Everything from here to the end of this branch runs only when the ct1 cell does
                // not convert to true; otherwise tables 1 to 11 and the Muc_IV cells keep whatever
                // marks they already had. List.Find returns null for a path that is not present,
                // and reading Value from that would throw into the catch below.
                if (!ConvertHelpers.ConvertToBool(d11.Value))
                {
                    // Tables 1 to 8 share one column layout for these checks, so a single loop
                    // with the same column letters serves all eight.
                    for (int i = 1; i < 9; i++)
                    {
                        // j walks 0-based sheet rows, and j - start + 1 maps back to the row's
                        // position in RowsValues. For a table starting at template row 30 with two
                        // rows, j takes 29 and 30 and reads entries 0 and 1.
                        for (int j = sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1; j < sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[i].RowsValues.Count; j++)
                        {
                            var v = sheetInfo.Tables[i].RowsValues[j - sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                            // HaveToValidateRow decides from the table's RowsInfo and the row
                            // values whether this row is checked at all.
                            bool check12a = GeneralFunctions.HaveToValidateRow(sheetInfo.Tables[i].RowsInfo, v);
                            // For rows HaveToValidateRow rejects, columns M, Y, N, AB and AF to AI
                            // are cleared.
                            if (!check12a)
                            {
                                HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("M") - 1);
                                HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("Y") - 1);
                                HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("N") - 1);
                                HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("AF") - 1);
                                HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("AG") - 1);
                                HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("AH") - 1);
                                HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("AI") - 1);
                            }
                            else
                            {
                                // The v[3] amount in column M may not be negative (E_117), and the
                                // v[7] amount in column Y may not be positive (E_118). A value of
                                // exactly 0 passes both tests.
                                if (ConvertHelpers.ConvertToDouble(v[3]) < 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(currentSheet, j, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_117")), 0);
                                    Level = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("M") - 1);
                                }

                                if (ConvertHelpers.ConvertToDouble(v[7]) > 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(currentSheet, j, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_118")), 0);
                                    Level = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("Y") - 1);
                                }

                                // A positive v[1] with an empty v[4] is an error in column N
                                // unless ct2a or ct2c is ticked. For example, v[1] = 500 with v[4]
                                // blank and both boxes unticked marks N with E_88, and the same
                                // row passes once either box is ticked. In every other case N is
                                // cleared.
                                if (ConvertHelpers.ConvertToDouble(v[1]) > 0 && ConvertHelpers.IsNullOrEmpty(v[4]))
                                {
                                    if (!(ConvertHelpers.ToBoolOrDefault(d12aac2.Value) || ConvertHelpers.ToBoolOrDefault(d12aac.Value)))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(currentSheet, j, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                                        Level = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("N") - 1);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("N") - 1);
                                }

                                // The same rule pairs v[5] with v[8] and reports in column AB,
                                // with the same two checkboxes lifting the requirement.
                                if (ConvertHelpers.ConvertToDouble(v[5]) > 0 && ConvertHelpers.IsNullOrEmpty(v[8]))
                                {
                                    if (!(ConvertHelpers.ToBoolOrDefault(d12aac2.Value) || ConvertHelpers.ToBoolOrDefault(d12aac.Value)))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(currentSheet, j, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                                        Level = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                }
                            }
                        }
                    }

                    // These three flags are taken by position from StaticCells rather than by
                    // path, so they depend on the order of the static cells in the sheet
                    // definition.
                    HTKKCMCCellInfo de1 = sheetInfo.StaticCells[1];
                    HTKKCMCCellInfo de2 = sheetInfo.StaticCells[2];
                    HTKKCMCCellInfo de3 = sheetInfo.StaticCells[3];

                    bool ChuaCoDonViCoHoaDonBanHang = ConvertHelpers.ToBoolOrDefault(de1.Value);
                    bool ChuaCo1LanNopTo535BKNVMB = ConvertHelpers.ToBoolOrDefault(de2.Value);
                    bool TonTaiDonViBan = ConvertHelpers.ToBoolOrDefault(de3.Value);


                    // These lookups find the Muc_IV ct06 cells by path. Their template row and
                    // column have 1 subtracted before each sheet call, matching the 0-based
                    // FarPoint indexes used everywhere else here.
                    HTKKCMCCellInfo d13aa2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_2/ct06"));

                    HTKKCMCCellInfo d13aa3 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_1/ct06"));
                    HTKKCMCCellInfo d13aa4 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_4/ct06"));
                    HTKKCMCCellInfo d13aa5 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_6/ct06"));
                    HTKKCMCCellInfo d13aa6 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_7/ct06"));
                    HTKKCMCCellInfo d13aa7 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_9/ct06"));
                    HTKKCMCCellInfo d13aa8 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_1/ct06"));
                    HTKKCMCCellInfo d13aa9 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_2/ct06"));

                    // The Dong_2 ct06 cell is cleared on every pass through this branch, whatever
                    // the flags below say.
                    HTKKFile.RemoveValidate(currentSheet, d13aa2.CellTemplate.RowIndex - 1, d13aa2.CellTemplate.ColIndex - 1, true);

                    // When ChuaCoDonViCoHoaDonBanHang is true, the ct06 checks are handed to
                    // CheckTongCot6MucIIIP1P3, which receives the current Level and whose return
                    // value replaces it. Otherwise the seven remaining ct06 cells are cleared, so
                    // marks from an earlier run do not linger.
                    if (ChuaCoDonViCoHoaDonBanHang == true)
                    {
                        Level = CheckTongCot6MucIIIP1P3(Level, currentSheet, sheetInfo);
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(currentSheet, d13aa3.CellTemplate.RowIndex - 1, d13aa3.CellTemplate.ColIndex - 1, true);
                        HTKKFile.RemoveValidate(currentSheet, d13aa4.CellTemplate.RowIndex - 1, d13aa4.CellTemplate.ColIndex - 1, true);
                        HTKKFile.RemoveValidate(currentSheet, d13aa5.CellTemplate.RowIndex - 1, d13aa5.CellTemplate.ColIndex - 1, true);
                        HTKKFile.RemoveValidate(currentSheet, d13aa6.CellTemplate.RowIndex - 1, d13aa6.CellTemplate.ColIndex - 1, true);
                        HTKKFile.RemoveValidate(currentSheet, d13aa7.CellTemplate.RowIndex - 1, d13aa7.CellTemplate.ColIndex - 1, true);
                        HTKKFile.RemoveValidate(currentSheet, d13aa8.CellTemplate.RowIndex - 1, d13aa8.CellTemplate.ColIndex - 1, true);
                        HTKKFile.RemoveValidate(currentSheet, d13aa9.CellTemplate.RowIndex - 1, d13aa9.CellTemplate.ColIndex - 1, true);
                    }

                    // The six co and khong cells of IV_1, IV_2 and IV_3 are checked only when
                    // ChuaCo1LanNopTo535BKNVMB is true. When the flag is false, these cells are
                    // left exactly as they are.
                    if (ChuaCo1LanNopTo535BKNVMB == true)
                    {
                        HTKKCMCCellInfo nd13aa1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/co"));
                        HTKKCMCCellInfo nd13aa2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/khong"));
                        HTKKCMCCellInfo nd13aa3 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_2/co"));
                        HTKKCMCCellInfo nd13aa4 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_2/khong"));
                        HTKKCMCCellInfo nd13aa5 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/co"));
                        HTKKCMCCellInfo nd13aa6 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/khong"));

                        // The test spans all six cells, so a tick in any one section satisfies all
                        // three sections at once. With none ticked, every one of the six is marked
                        // E_88.
                        if (!ConvertHelpers.ToBoolOrDefault(nd13aa1.Value)
                            && !ConvertHelpers.ToBoolOrDefault(nd13aa2.Value)
                            && !ConvertHelpers.ToBoolOrDefault(nd13aa3.Value)
                            && !ConvertHelpers.ToBoolOrDefault(nd13aa4.Value)
                            && !ConvertHelpers.ToBoolOrDefault(nd13aa5.Value)
                            && !ConvertHelpers.ToBoolOrDefault(nd13aa6.Value))
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, nd13aa1.CellTemplate.RowIndex - 1, nd13aa1.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, nd13aa2.CellTemplate.RowIndex - 1, nd13aa2.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, nd13aa3.CellTemplate.RowIndex - 1, nd13aa3.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, nd13aa4.CellTemplate.RowIndex - 1, nd13aa4.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, nd13aa5.CellTemplate.RowIndex - 1, nd13aa5.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                            HTKKFile.SetNodeBackGroundPink(currentSheet, nd13aa6.CellTemplate.RowIndex - 1, nd13aa6.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                            Level = 2;
                        }
                        else
                        {
                            // Any tick clears all six together, removing marks that a previous run
                            // left on the sections that are still unticked.
                            HTKKFile.RemoveValidate(currentSheet, nd13aa1.CellTemplate.RowIndex - 1, nd13aa1.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(currentSheet, nd13aa2.CellTemplate.RowIndex - 1, nd13aa2.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(currentSheet, nd13aa3.CellTemplate.RowIndex - 1, nd13aa3.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(currentSheet, nd13aa4.CellTemplate.RowIndex - 1, nd13aa4.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(currentSheet, nd13aa5.CellTemplate.RowIndex - 1, nd13aa5.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(currentSheet, nd13aa6.CellTemplate.RowIndex - 1, nd13aa6.CellTemplate.ColIndex - 1, true);
                        }

                    }

                    // Tables 9 to 11 only require column D to be filled. Column V is cleared for
                    // skipped rows but never marked in this loop.
                    for (int i = 9; i < 12; i++)
                    {
                        for (int j = sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1; j < sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[i].RowsValues.Count; j++)
                        {
                            var v = sheetInfo.Tables[i].RowsValues[j - sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                            bool check13 = GeneralFunctions.HaveToValidateRow(sheetInfo.Tables[i].RowsInfo, v);
                            // Rows that HaveToValidateRow rejects are cleared in D and V and
                            // skipped by the continue. The one exception is table 9 when
                            // TonTaiDonViBan is true: a rejected row then falls through, and D is
                            // still required.
                            if (!check13)
                            {
                                if (TonTaiDonViBan == true && i == 9)
                                {
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("D") - 1);
                                    HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("V") - 1);
                                    continue;
                                }
                            }

                            // D is read from the sheet cell's Text rather than from v. An empty D
                            // is flagged with E_29 only when the cell is not locked, so a locked D
                            // cell is never marked here even when empty.
                            if (string.IsNullOrEmpty(currentSheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Text) && !currentSheet.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked)
                            {
                                HTKKFile.SetNodeBackGroundPink(currentSheet, j, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                                Level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(currentSheet, j, HTKKFile.ColumnLettersToIndex("D") - 1);
                            }
                        }
                    }


                }

                // Level 2 colours the tab pink, 1 yellow and anything else white. Because Level
                // started from the stored warning, a 1 passed in through levelWarning still gives
                // a yellow tab when no check here fails.
                if (Level == 2)
                    winFpSpread.TabStrip[16].BackColor = System.Drawing.Color.Pink;
                else if (Level == 1)
                    winFpSpread.TabStrip[16].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[16].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and not rethrown, so the caller
                // sees a normal return with the tab colour unchanged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
