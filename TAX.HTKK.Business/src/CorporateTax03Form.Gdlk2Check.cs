/*
 * Validates the sheet at index 20 of a FarPoint spreadsheet against the declaration model in
 * ToKhaiInfo. Each failing cell is marked pink with a message looked up by code, and each passing
 * cell has its mark cleared. It checks the rows of table 0 first, then a group of column N cells
 * whose row depends on table 0's length. Only when the Muc_II/ct1 static cell is not true does it
 * go on to tables 1 to 8, the Mục IV option cells and tables 9 to 11. Any failure raises a running
 * error level, seeded from levelWarning, which finally sets the sheet tab to pink, yellow or
 * white.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Xml.Linq;

namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
    {
        // 20 - 20 - <Mẫu số: Phụ lục 03 - 3/NCKT>
        private void checkPL3_1_ND132(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, System.Collections.Generic.Dictionary<int, int> levelWarning)
        {
            // The whole check runs inside one try block. An exception, such as one raised when a
            // Find call below returns null, stops validation at that point and skips the tab
            // colouring at the end. It is only logged, so cells checked before it keep whatever
            // marks they received.
            try
            {
                // sheetId is used as the index into winFpSpread.Sheets, ToKhaiInfo.SheetInfos and
                // TabStrip and as the key into levelWarning, so the spreadsheet and the model must
                // hold this sheet at the same position.
                int sheetId = 20;
                // A missing or hidden sheet is left untouched, and its tab colour is not changed.
                if (winFpSpread.Sheets[sheetId] == null || !winFpSpread.Sheets[sheetId].Visible) return;
                int levelError = 0;
                // TryGetValue writes 0 into levelError when levelWarning has no entry for this
                // sheet, so the starting level is either the caller's value or 0. Nothing below
                // lowers it, and the checks only ever set it to 2.
                levelWarning.TryGetValue(sheetId, out levelError);
                bool isPass = false;

                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[sheetId];
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[sheetId];
                var n = sheet.Tables[0].RowsValues.Count;
                // Each running total adds the next table's row count minus one to the previous
                // total. With tables 0 and 1 holding 3 and 2 rows, n is 3 and n2 is 4.
                var n2 = n + sheet.Tables[1].RowsValues.Count - 1;
                var n3 = n2 + sheet.Tables[2].RowsValues.Count - 1;
                var n4 = n3 + sheet.Tables[3].RowsValues.Count - 1;
                var n5 = n4 + sheet.Tables[4].RowsValues.Count - 1;
                var n6 = n5 + sheet.Tables[5].RowsValues.Count - 1;
                var n7 = n6 + sheet.Tables[6].RowsValues.Count - 1;
                var n8 = n7 + sheet.Tables[7].RowsValues.Count - 1;
                var n9 = n8 + sheet.Tables[8].RowsValues.Count - 1;
                var n10 = n9 + sheet.Tables[9].RowsValues.Count - 1;
                var n11 = n10 + sheet.Tables[10].RowsValues.Count - 1;
                var n12 = n11 + sheet.Tables[11].RowsValues.Count - 1;
                if (sheetView.Visible)
                {
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetId];
                    var count = ToKhaiInfo.SheetInfos[sheetId].Tables[0].RowsValues.Count - 1;
                    HTKKCMCTableInfo table = sheetInfo.Tables[0];
                    // One is subtracted from DataLocationTemplateRowStart to get the zero-based
                    // sheet row of the table's first data row, so row i of RowsValues sits on
                    // sheet row start + i.
                    int start = table.Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo rowInfo = table.RowsInfo;
                    string[] row;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        // Values are positional. Index 0 maps to column D, 1 to I, 2 to O, and 3
                        // to 13 to the eleven columns U to AE; index 14 is checked together with
                        // I. One is subtracted from each ColumnLettersToIndex result to reach the
                        // zero-based column that the spreadsheet calls take.
                        row = table.RowsValues[i].RowValue.ToArray();
                        if (string.IsNullOrEmpty(row[0]))
                        {
                            // A failing cell is marked through SetNodeBackGroundPink with a
                            // message that GetMessage resolves from its code. A passing cell is
                            // cleared through RemoveValidate, so a value corrected since the last
                            // run loses its earlier mark.
                            HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                           
                            // Setting the level to 2 does not stop the loop, so every row and
                            // every rule is still checked and marked in the same pass.
                            levelError = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("D") - 1);
                        }
                        // Column O is checked for presence here first. The country branch below
                        // may then mark the same cell again with E_30, so the order is presence
                        // first, format second.
                        if (string.IsNullOrEmpty(row[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            levelError = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("O") - 1);
                        }
                        if (string.IsNullOrEmpty(row[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            levelError = 2;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(row[14]))
                            {
                                // E_122
                                HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_122")), 0);
                                levelError = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("I") - 1);
                            }
                            // Only the exact text "Việt Nam" at index 1 triggers the tax-code
                            // format check on index 2. The comparison is ordinal, so any other
                            // spelling or casing leaves O with the result of the presence check
                            // above.
                            if (row[1] == "Việt Nam")
                            {
                                if (!string.IsNullOrEmpty(row[2]))
                                {
                                    // ValidateBase.CheckMaSoThue alone decides whether a filled
                                    // index 2 is accepted for this country. A rejected value puts
                                    // E_30 on O.
                                    if (!ValidateBase.CheckMaSoThue(row[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_30")), 0);
                                        levelError = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("O") - 1);
                                    }

                                 
                                }
                            }
                        }
                        // Indexes 3 to 13 are treated as eleven flags. The row fails only when
                        // none of them converts to true, and then all eleven cells U to AE are
                        // marked together.
                        if (!row[3].ConvertToBool() && !row[4].ConvertToBool() && !row[5].ConvertToBool() && !row[6].ConvertToBool() && !row[7].ConvertToBool() && !row[8].ConvertToBool() && !row[9].ConvertToBool() && !row[10].ConvertToBool() && !row[11].ConvertToBool() && !row[12].ConvertToBool() && !row[13].ConvertToBool())
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("W") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("AA") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, start + i, HTKKFile.ColumnLettersToIndex("AE") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                           
                            levelError = 2;
                        }
                        else
                        {
                            // Ticking any one flag clears the whole group of eleven, which removes
                            // a group mark left by an earlier run.
                            HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("U") - 1);
                            HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("V") - 1);
                            HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("W") - 1);
                            HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("X") - 1);
                            HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("Y") - 1);
                            HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("Z") - 1);
                            HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("AA") - 1);
                            HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("AB") - 1);
                            HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("AC") - 1);
                            HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("AD") - 1);
                            HTKKFile.RemoveValidate(sheetView, start + i, HTKKFile.ColumnLettersToIndex("AE") - 1);
                        }
                    }
                    // These column N cells sit at fixed offsets past table 0. With 3 rows in table
                    // 0, the controlling cell is on sheet row 45 and its three dependent cells are
                    // on rows 46, 47 and 48. The offsets assume the template layout above this
                    // block.
                    if (sheetView.Cells[42 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value.ConvertToBool()) // Y
                    {
                        // When the controlling cell is true, at least one of the three cells below
                        // it must be true. If any is, all three are cleared together.
                        if (sheetView.Cells[43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value.ConvertToBool() || sheetView.Cells[44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value.ConvertToBool() || sheetView.Cells[45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value.ConvertToBool())
                        {
                            HTKKFile.RemoveValidate(sheetView, 43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                            HTKKFile.RemoveValidate(sheetView, 44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                            HTKKFile.RemoveValidate(sheetView, 45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        }
                        else
                        {
                            // With none of the three set, each one gets its own E_29 mark, so the
                            // whole group shows as failing.
                            HTKKFile.SetNodeBackGroundPink(sheetView, 43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, 44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, 45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")), 0);
                             
                            levelError = 2;
                        }
                    }
                    else
                    {
                        // When the controlling cell is not true, the three dependent cells are
                        // optional and are only cleared.
                        HTKKFile.RemoveValidate(sheetView, 43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        HTKKFile.RemoveValidate(sheetView, 44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        HTKKFile.RemoveValidate(sheetView, 45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                    }

                    // Tổng hợp giao dịch liên kết
                    HTKKCMCCellInfo clickI06_1 = ToKhaiInfo.SheetInfos[sheetId].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct1"));
                    // block1 and block2 are the Muc_II ct2a and ct2c cells. Either one being true
                    // exempts columns N and AB in tables 1 to 8 from the E_88 requirement below.
                    HTKKCMCCellInfo block1 = ToKhaiInfo.SheetInfos[sheetId].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2a"));
                    HTKKCMCCellInfo block2 = ToKhaiInfo.SheetInfos[sheetId].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2c"));
                    // All remaining checks run only when the Muc_II ct1 cell does not convert to
                    // true: tables 1 to 11 and the Mục IV cells. Otherwise the method goes
                    // straight to colouring the tab.
                    if (!clickI06_1.Value.ConvertToBool())
                    {
                        // B03a-3/NCKT
                        for (int i = 1; i < 9; i++)
                        {
                            // For tables 1 to 8, j walks sheet rows directly, from the zero-based
                            // first data row through as many rows as the table holds.
                            int tableStart = sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1;
                            for (int j = tableStart; j < sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[i].RowsValues.Count; j++)
                            {
                                // The model row index is j minus the zero-based start. With
                                // DataLocationTemplateRowStart 30, j starts at 29 and reads
                                // RowsValues[0].
                                row = sheetInfo.Tables[i].RowsValues[j - sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                // Rows that need no validation have M, Y, N, AB and AG to AJ
                                // cleared before being skipped.
                                var validate = GeneralFunctions.HaveToValidateRow(sheetInfo.Tables[i].RowsInfo, row);
                                if (!validate)
                                {
                                    HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("M") - 1);
                                    HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("Y") - 1);
                                    HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("N") - 1);
                                    HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                    // AG to AJ have no rule in the validated branch below, so
                                    // clearing them for skipped rows is the only thing this loop
                                    // does to them.
                                    HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("AG") - 1);
                                    HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("AH") - 1);
                                    HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("AI") - 1);
                                    HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("AJ") - 1);
                                    continue;
                                }
                                else
                                {
                                    // ConvertToDouble turns empty or non-numeric text into 0,
                                    // which passes both this check and the Y check.
                                    if (row[3].ConvertToDouble() < 0)
                                    {
                                        // "M" số lượng đối tác nước ngoài phải lớn hơn hoặc bằng 0
                                        HTKKFile.SetNodeBackGroundPink(sheetView, j, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_117")), 0);
                                        // Like every other failure, E_117 on M only raises the
                                        // level. The remaining column checks for this row still
                                        // run.
                                        levelError = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("M") - 1);
                                    }
                                    // Column Y reads index 7 and fails with E_118 on any positive
                                    // value.
                                    if (row[7].ConvertToDouble() > 0)
                                    {
                                        // "Y" số lượng đối tác nước trong nước phải bằng 0
                                        HTKKFile.SetNodeBackGroundPink(sheetView, j, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_118")), 0);
                                        levelError = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("Y") - 1);
                                    }
                                    // Column N needs a value (E_88) only when index 1 is positive
                                    // and index 4 is empty, and then only if neither ct2a nor ct2c
                                    // is true. Every other combination clears N.
                                    if (row[1].ConvertToDouble() > 0 && string.IsNullOrEmpty(row[4]))
                                    {
                                        if (!block1.Value.ToBoolOrDefault(false) && !block2.Value.ToBoolOrDefault(false))
                                        {
                                            // "N" Thông tin về các khoản nợ chung/các khoản vay không bắt buộc phải khai nếu tích vào lựa chọn “Gửi hồ sơ khác” hoặc “Có giao dịch liên kết phát sinh trong kỳ nhưng thuộc trường hợp được miễn khai tại Phụ lục 2 kèm theo Nghị định số 132/2020/NĐ-CP”
                                            HTKKFile.SetNodeBackGroundPink(sheetView, j, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                            levelError = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("N") - 1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("N") - 1);
                                    }
                                    // AB follows the same rule on its own pair of values: index 5
                                    // positive with index 8 empty, with the same exemption through
                                    // ct2a or ct2c.
                                    if (row[5].ConvertToDouble() > 0 && string.IsNullOrEmpty(row[8]))
                                    {
                                        if (!block1.Value.ToBoolOrDefault(false) && !block2.Value.ToBoolOrDefault(false))
                                        {
                                            // "AB" Thông tin về các khoản nợ chung/các khoản vay không bắt buộc phải khai nếu tích vào lựa chọn “Gửi hồ sơ khác” hoặc “Có giao dịch liên kết phát sinh trong kỳ nhưng thuộc trường hợp được miễn khai tại Phụ lục 2 kèm theo Nghị định số 132/2020/NĐ-CP”
                                            HTKKFile.SetNodeBackGroundPink(sheetView, j, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                            levelError = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                    }
                                }
                            }
                        }
                        // C1.1
                        bool isI06_1a = sheetInfo.StaticCells[3].Value.ToBoolOrDefault(false);
                        // C1.2
                        bool isI06_1b = sheetInfo.StaticCells[4].Value.ToBoolOrDefault(false);
                        // C2.1
                        bool isI06_2a = sheetInfo.StaticCells[5].Value.ToBoolOrDefault(false);
                        // VALIDATE MỤC IV
                        HTKKCMCCellInfo endI_06_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
                        // The three flags read just above come from StaticCells positions 3, 4 and
                        // 5, so they depend on the order of the sheet's static cells. The cells
                        // from here on are found by path.
                        HTKKCMCCellInfo startI_06_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
                        HTKKCMCCellInfo startI_06_2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_2/ct06"));
                        HTKKCMCCellInfo startI_06_3 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06"));
                        HTKKCMCCellInfo startI_06_4 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06"));
                        HTKKCMCCellInfo startI_06_5 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06"));
                        HTKKCMCCellInfo startI_06_6 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06"));
                        HTKKCMCCellInfo startI_06_7 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
                        HTKKCMCCellInfo startI_06_8 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06"));

                        HTKKCMCCellInfo startI_06_Extend = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
                        // The column-6 cell of Mục IV.1 row 2 is cleared before either branch
                        // below runs.
                        HTKKFile.RemoveValidate(sheetView, startI_06_2.CellTemplate.RowIndex - 1, startI_06_2.CellTemplate.ColIndex - 1, true);


                        if (isI06_1a)
                        {
                            // When C1.1 is set, CheckTongCot6MucIVP1P3_ND132 validates the
                            // column-6 figures of Mục IV. It receives the current level and
                            // returns the level to continue with, so its result replaces
                            // levelError.
                            levelError = CheckTongCot6MucIVP1P3_ND132(levelError, sheetView, sheetInfo);
                        }
                        else
                        {
                            // When C1.1 is not set, column 6 of Mục IV.1 rows 1, 4, 6, 7 and 9 and
                            // of Mục IV.3 rows 1 and 2 is cleared. Marks from a run with C1.1 set
                            // therefore disappear once it is unticked.
                            HTKKFile.RemoveValidate(sheetView, startI_06_1.CellTemplate.RowIndex - 1, startI_06_1.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, startI_06_3.CellTemplate.RowIndex - 1, startI_06_3.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, startI_06_4.CellTemplate.RowIndex - 1, startI_06_4.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, startI_06_5.CellTemplate.RowIndex - 1, startI_06_5.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, startI_06_6.CellTemplate.RowIndex - 1, startI_06_6.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, startI_06_7.CellTemplate.RowIndex - 1, startI_06_7.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, startI_06_8.CellTemplate.RowIndex - 1, startI_06_8.CellTemplate.ColIndex - 1, true);
                        }
                        // When C1.2 is set, the six Có/Không option cells of Mục IV.1 to IV.3 must
                        // not all be empty.
                        if (isI06_1b)
                        {
                            // Mục IV.1, IV.2, IV.3: phải chọn "Có" hoặc "Không"
                            HTKKCMCCellInfo optionIV1_Co = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/co"));
                            HTKKCMCCellInfo optionIV1_Khong = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/khong"));
                            HTKKCMCCellInfo optionIV2_Co = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/co"));
                            HTKKCMCCellInfo optionIV2_Khong = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/khong"));
                            HTKKCMCCellInfo optionIV3_Co = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/co"));
                            HTKKCMCCellInfo optionIV3_Khong = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/khong"));
                            // One ticked option in any of the three sections passes the check and
                            // clears all six. With none ticked, all six are marked with E_88.
                            if (!optionIV1_Co.Value.ToBoolOrDefault(false) && !optionIV1_Khong.Value.ToBoolOrDefault(false) && !optionIV2_Co.Value.ToBoolOrDefault(false) && !optionIV2_Khong.Value.ToBoolOrDefault(false) && !optionIV3_Co.Value.ToBoolOrDefault(false) && !optionIV3_Khong.Value.ToBoolOrDefault(false))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, optionIV1_Co.CellTemplate.RowIndex - 1, optionIV1_Co.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, optionIV1_Khong.CellTemplate.RowIndex - 1, optionIV1_Khong.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, optionIV2_Co.CellTemplate.RowIndex - 1, optionIV2_Co.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, optionIV2_Khong.CellTemplate.RowIndex - 1, optionIV2_Khong.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, optionIV3_Co.CellTemplate.RowIndex - 1, optionIV3_Co.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, optionIV3_Khong.CellTemplate.RowIndex - 1, optionIV3_Khong.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                levelError = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, optionIV1_Co.CellTemplate.RowIndex - 1, optionIV1_Co.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, optionIV1_Khong.CellTemplate.RowIndex - 1, optionIV1_Khong.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, optionIV2_Co.CellTemplate.RowIndex - 1, optionIV2_Co.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, optionIV2_Khong.CellTemplate.RowIndex - 1, optionIV2_Khong.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, optionIV3_Co.CellTemplate.RowIndex - 1, optionIV3_Co.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, optionIV3_Khong.CellTemplate.RowIndex - 1, optionIV3_Khong.CellTemplate.ColIndex - 1, true);
                            }
                        }
                        #region I.06 ---Mới
                        // B03a1-3/NCKT
                        for (int i = 9; i < 12; i++)
                        {
                            // Tables 9 to 11 use the same sheet-row walk and row-index mapping as
                            // tables 1 to 8.
                            int tableStart = sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1;
                            for (int j = tableStart; j < sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[i].RowsValues.Count; j++)
                            {
                                row = sheetInfo.Tables[i].RowsValues[j - sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                var validate = GeneralFunctions.HaveToValidateRow(sheetInfo.Tables[i].RowsInfo, row);
                                if (!validate)
                                {
                                    // A row that needs no validation normally has D and V cleared
                                    // and is skipped. In table 9 while C2.1 is set, such a row
                                    // falls through to the D check below, so C2.1 puts every
                                    // table-9 row under that check.
                                    if (isI06_2a && i == 9)
                                    { }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("D") - 1);
                                        HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("V") - 1);
                                        // Skipping here means V has no rule in this loop; it is
                                        // only ever cleared.
                                        continue;
                                    }
                                }
                                // Column D is read from the sheet's displayed Text rather than
                                // from RowsValues. A locked D cell is never marked, even when
                                // empty.
                                if (string.IsNullOrEmpty(sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Text) && !sheetView.Cells[j, HTKKFile.ColumnLettersToIndex("D") - 1].Locked)
                                {
                                    // E_29
                                    string sMess = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29"));
                                    HTKKFile.SetNodeBackGroundPink(sheetView, j, HTKKFile.ColumnLettersToIndex("D") - 1, sMess, 0);
                                    // E_29 on column D is the only rule applied to tables 9 to 11.
                                    levelError = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, j, HTKKFile.ColumnLettersToIndex("D") - 1);
                                }
                            }
                        }
                        #endregion
                    }

                    // The tab colour sums up the sheet: 2 gives pink, 1 yellow, anything else
                    // white. Because the checks only ever set 2, yellow appears only when the
                    // caller seeded 1 and nothing here failed. levelError is not written back into
                    // levelWarning.
                    if (levelError == 2)
                        winFpSpread.TabStrip[sheetId].BackColor = Color.Pink;
                    else if (levelError == 1)
                        winFpSpread.TabStrip[sheetId].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[sheetId].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // The error is logged under this method's own name and not rethrown, so callers
                // cannot tell that validation stopped early.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
