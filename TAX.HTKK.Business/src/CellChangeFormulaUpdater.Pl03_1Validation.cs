/*
 * Validates one worksheet of a FarPoint spreadsheet against the declaration model that holds its
 * values. It marks failing cells pink with a message and clears earlier marks where a rule now
 * passes. The single method works in sections. It first checks the rows of table 0 and a checkbox
 * group placed just below that table. Then, unless a static "ct1" cell is ticked, it checks the
 * rows of tables 1–8, several static cells of section IV, and the rows of tables 9–11. Every
 * failed rule raises a local warning level to 2. The level starts from the value the caller passes
 * in for this sheet, and its final value sets the colour of the sheet's tab. Any exception is
 * logged and ends the remaining checks.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CellChangeFormulaUpdater
    {
        /// <summary>
        /// Works in place on winFpSpread: it changes cell marks and the tab colour and returns
        /// nothing. TTinChung and PeriodInfo are not read here. The row values come from
        /// ToKhaiInfo.SheetInfos[j].Tables, and a few checks read the live sheet cells instead.
        /// </summary>
        private void checkPL3_1_ND132(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Everything below is keyed by this one sheet index. If the sheet is missing or
                // hidden, nothing is checked and the tab keeps its current colour.
                int j = idxPL03_01GDLK_ND132;
                if (winFpSpread.Sheets[j] == null || !winFpSpread.Sheets[j].Visible) return;
                int Warning = 0;
                // TryGetValue leaves Warning at 0 when the dictionary has no entry for j. A level
                // of 1 passed in by the caller is never raised or lowered here unless a rule
                // fails, so such a sheet ends with a yellow tab.
                levelWarning.TryGetValue(j, out Warning);
                bool isError = false;
                SheetView subSheet = winFpSpread.Sheets[j];
                HTKKCMCSheetInfo subINfo = ToKhaiInfo.SheetInfos[j];

                int rowcount = subINfo.Tables[0].RowsValues.Count;
                int rowDS1End = rowcount + subINfo.Tables[1].RowsValues.Count - 1;
                int rowDS2End = rowDS1End + subINfo.Tables[2].RowsValues.Count - 1;
                int rowDS3End = rowDS2End + subINfo.Tables[3].RowsValues.Count - 1;
                int rowDS4End = rowDS3End + subINfo.Tables[4].RowsValues.Count - 1;
                int rowDS5End = rowDS4End + subINfo.Tables[5].RowsValues.Count - 1;
                int rowDS6End = rowDS5End + subINfo.Tables[6].RowsValues.Count - 1;
                int rowDS7End = rowDS6End + subINfo.Tables[7].RowsValues.Count - 1;
                int rowDS8End = rowDS7End + subINfo.Tables[8].RowsValues.Count - 1;
                int rowDS9End = rowDS8End + subINfo.Tables[9].RowsValues.Count - 1;
                int rowDS10End = rowDS9End + subINfo.Tables[10].RowsValues.Count - 1;
                int rowDS11End = rowDS10End + subINfo.Tables[11].RowsValues.Count - 1;
                if (subSheet.Visible)
                {
                    HTKKCMCSheetInfo subInfo = ToKhaiInfo.SheetInfos[j];
                    int edTable = ToKhaiInfo.SheetInfos[j].Tables[0].RowsValues.Count - 1;
                    HTKKCMCTableInfo table = subInfo.Tables[0];
                    // Table 0's template start row is shifted down by one before it is used as a
                    // sheet row. Value row i of the table is then drawn at sheet row rowStart + i.
                    int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo rowinfo = table.RowsInfo;
                    int i;
                    for (i = 0; i < table.RowsValues.Count; i++)
                    {
                        // All columns this loop may mark are cleared first. The pink that remains
                        // afterwards therefore reflects only the current values: a cell the user
                        // has fixed since the last run loses its mark.
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("I") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("W") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("X") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("AA") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("AC") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("AE") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("AF") - 1, false);
                        // Positions in the stored row map to sheet columns as the marks below
                        // show. row[0] goes with D, row[1] with I, row[2] with O, and
                        // row[3]..row[14] with U..AF.
                        var row = table.RowsValues[i].RowValue.ToArray();
                        // Each required text value that is empty marks its column with message
                        // E_19. Several of these can fire on the same row.
                        if (string.IsNullOrEmpty(row[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("D") - 1,
                                HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu (1) Tên tổ chức, cá nhân khác "Không được để trống";
                            Warning = 2;
                        }
                        if (string.IsNullOrEmpty(row[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("O") - 1,
                                HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu (3) Mã số thuế "Không được để trống";
                            Warning = 2;
                        }
                        // The nationality value (row[1]) decides between two paths. When it is
                        // empty, only the required-field mark is set. When it is present, the
                        // identity-document and tax-code checks below run.
                        if (string.IsNullOrEmpty(row[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("I") - 1,
                                HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu (2) quốc tịch "Không được để trống";
                            Warning = 2;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(row[13]))
                            {
                                HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("I") - 1,
                                HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_40"))); //Chi thông tin CMT, hộ chiếu, Thẻ thường trú, Thẻ CCCD
                                Warning = 2;
                            }
                            // The tax-code format check needs an exact, case-sensitive match on
                            // "Việt Nam" and a non-empty row[2]. An empty row[2] has already been
                            // flagged above, so it is not checked a second time here.
                            if (row[1] == "Việt Nam")
                            {
                                if (!string.IsNullOrEmpty(row[2]))
                                {
                                    if (!ValidateBase.CheckMaSoThue(row[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("O") - 1,
                                            HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_41")));

                                        Warning = 2;
                                    }
                                }
                            }
                        }

                        // At least one of the twelve flags row[3]..row[14] must convert to true.
                        // Example: when all twelve are "false" or empty, none is true, so all
                        // twelve columns U through AF turn pink together to show the whole group
                        // as unanswered.
                        if (!ConvertHelpers.ConvertToBool(row[3])
                            && !ConvertHelpers.ConvertToBool(row[4])
                            && !ConvertHelpers.ConvertToBool(row[5])
                            && !ConvertHelpers.ConvertToBool(row[6])
                            && !ConvertHelpers.ConvertToBool(row[7])
                            && !ConvertHelpers.ConvertToBool(row[8])
                            && !ConvertHelpers.ConvertToBool(row[9])
                            && !ConvertHelpers.ConvertToBool(row[10])
                            && !ConvertHelpers.ConvertToBool(row[11])
                            && !ConvertHelpers.ConvertToBool(row[12])
                            && !ConvertHelpers.ConvertToBool(row[13])
                            && !ConvertHelpers.ConvertToBool(row[14])
                            )
                        {
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("U") - 1,
                                HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu "Không được để trống";
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("V") - 1,
                             HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu "Không được để trống";
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("W") - 1,
                             HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu "Không được để trống";
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("X") - 1,
                             HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu "Không được để trống";
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("Y") - 1,
                             HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu "Không được để trống";
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("Z") - 1,
                             HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu "Không được để trống";
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("AA") - 1,
                             HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu "Không được để trống";
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("AB") - 1,
                             HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu "Không được để trống";
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("AC") - 1,
                             HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu "Không được để trống";
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("AD") - 1,
                             HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu "Không được để trống";
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("AE") - 1,
                             HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu "Không được để trống";
                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart + i, HTKKFile.ColumnLettersToIndex("AF") - 1,
                                HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));//Chi tiêu "Không được để trống";
                            Warning = 2;
                        }
                    }
                    // These checkbox cells are read straight from the sheet in column N. Their
                    // rows shift with the size of table 0. Example: with 2 rows in table 0, the
                    // controlling box is row 44 and the three options are rows 45, 46 and 47.
                    if (ConvertHelpers.ConvertToBool(subSheet.Cells[42 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                    {
                        // When the controlling box is ticked, ticking any one of the three options
                        // clears the marks on all three. If none is ticked, all three are marked
                        // with E_19.
                        if (ConvertHelpers.ConvertToBool(subSheet.Cells[43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) ||
                            ConvertHelpers.ConvertToBool(subSheet.Cells[44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) ||
                            ConvertHelpers.ConvertToBool(subSheet.Cells[45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                        {
                            HTKKFile.RemoveValidate(subSheet, 43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                            HTKKFile.RemoveValidate(subSheet, 44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                            HTKKFile.RemoveValidate(subSheet, 45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(subSheet, 43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));
                            HTKKFile.SetNodeBackGroundPink(subSheet, 44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));
                            HTKKFile.SetNodeBackGroundPink(subSheet, 45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));
                            Warning = 2;
                        }
                    }
                    else
                    {
                        // When the controlling box is not ticked, the three options are not
                        // required, so their old marks are removed.
                        HTKKFile.RemoveValidate(subSheet, 43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, 44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        HTKKFile.RemoveValidate(subSheet, 45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                    }

                    //Ma tran chi tieu
                    HTKKCMCCellInfo pl3_13g_chitieu1 = ToKhaiInfo.SheetInfos[idxPL03_01GDLK_ND132].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct1"));
                    // Find returns null when no static cell has the given path. The first .Value
                    // read on that null throws, the catch block logs it, and the remaining checks
                    // and the tab colour update are skipped.
                    HTKKCMCCellInfo pl3_13g_chitieu2a = ToKhaiInfo.SheetInfos[idxPL03_01GDLK_ND132].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2a"));
                    HTKKCMCCellInfo pl3_13g_chitieu2c = ToKhaiInfo.SheetInfos[idxPL03_01GDLK_ND132].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2c"));
                    // Everything from here to the end of this block runs only when the ct1 cell
                    // does not convert to true. When it is true, tables 1–8, section IV and tables
                    // 9–11 are not checked, and their existing marks are left untouched.
                    if (!ConvertHelpers.ConvertToBool(pl3_13g_chitieu1.Value))//An
                    {
                        for (i = 1; i < 9; i++)
                        {
                            rowStart = subInfo.Tables[i].Location.DataLocationTemplateRowStart - 1;
                            // rowStart walks sheet rows, and the matching value index is rowStart
                            // minus (template start − 1). Example: with a template start of 20 and
                            // 3 value rows, rowStart takes 19, 20 and 21, which read values 0, 1
                            // and 2.
                            while (rowStart < subInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + subInfo.Tables[i].RowsValues.Count)
                            {
                                var row = subInfo.Tables[i].RowsValues[rowStart - subInfo.Tables[i].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                bool bulRow = GeneralFunctions.HaveToValidateRow(subInfo.Tables[i].RowsInfo, row);
                                // Rows that HaveToValidateRow accepts get four value rules. row[3]
                                // below 0 marks M (E_42). row[7] above 0 marks Y (E_43). row[1]
                                // above 0 with row[4] empty marks N, and row[5] above 0 with
                                // row[8] empty marks AB. Each rule clears its own cell when it
                                // passes.
                                if (bulRow)
                                {
                                    //Chi tieu C23T1-0
                                    if (ConvertHelpers.ConvertToDouble(row[3]) < 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("M") - 1,
                                            HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_42")));
                                        Warning = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                                    }
                                    //Chi tieu C23T2-5
                                    if (ConvertHelpers.ConvertToDouble(row[7]) > 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("Y") - 1,
                                            HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_43")));
                                        Warning = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                                    }
                                    //Chi tieu C23T3-0
                                    if (ConvertHelpers.ConvertToDouble(row[1]) > 0 && ConvertHelpers.IsNullOrEmpty(row[4], ""))
                                    {
                                        // The empty-companion rule is waived when either the ct2a
                                        // or the ct2c cell is ticked. Example: with row[1] = 5,
                                        // row[4] empty and ct2a ticked, N is cleared instead of
                                        // marked.
                                        if (!ConvertHelpers.ToBoolOrDefault(pl3_13g_chitieu2a.Value, false) && !ConvertHelpers.ToBoolOrDefault(pl3_13g_chitieu2c.Value, false))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("N") - 1,
                                                HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));
                                            Warning = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                                    }
                                    //Chi tieu C23T3-3
                                    if (ConvertHelpers.ConvertToDouble(row[5]) > 0 && ConvertHelpers.IsNullOrEmpty(row[8], ""))
                                    {
                                        if (!ConvertHelpers.ToBoolOrDefault(pl3_13g_chitieu2a.Value, false) && !ConvertHelpers.ToBoolOrDefault(pl3_13g_chitieu2c.Value, false))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("AB") - 1,
                                                HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));
                                            Warning = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                    }
                                }
                                else//Neu la tong thi khong kiem tra
                                {
                                    // Rows that are skipped have only columns AG–AJ cleared. Any
                                    // old marks on M, Y, N or AB in those rows stay as they were.
                                    HTKKFile.RemoveValidate(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                                    HTKKFile.RemoveValidate(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("AH") - 1, false);
                                    HTKKFile.RemoveValidate(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                                    HTKKFile.RemoveValidate(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("AJ") - 1, false);
                                }
                                rowStart++;
                            }
                        }
                        // These three flags are read by position (indexes 3, 4 and 5 of
                        // StaticCells), not by path. Changing the order of the static cells
                        // changes which cells drive these branches. A value that cannot be
                        // converted counts as false.
                        bool bulMN30 = ConvertHelpers.ToBoolOrDefault(subInfo.StaticCells[3].Value, false);
                        bool bulNamDauTienSD = ConvertHelpers.ToBoolOrDefault(subInfo.StaticCells[4].Value, false);
                        bool bulDichChuyen = ConvertHelpers.ToBoolOrDefault(subInfo.StaticCells[5].Value, false);

                        HTKKCMCCellInfo iv1d1ri = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
                        HTKKCMCCellInfo iv1d1c = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
                        HTKKCMCCellInfo iv1d2o = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_2/ct06"));
                        HTKKCMCCellInfo iv1d4nn = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06"));
                        HTKKCMCCellInfo iv1d6ccs = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06"));
                        HTKKCMCCellInfo iv1d7gc = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06"));
                        HTKKCMCCellInfo iv1d8msg = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06"));
                        HTKKCMCCellInfo iv2mst = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
                        HTKKCMCCellInfo iv2nam = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06"));
                        HTKKCMCCellInfo iv2ndl = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
                        // The Dong_2 cell is cleared before either branch runs. When bulMN30 is
                        // set, the helper below may mark it again.
                        HTKKFile.RemoveValidate(subSheet, iv1d2o.CellTemplate.RowIndex - 1, iv1d2o.CellTemplate.ColIndex - 1, true);
                        if (bulMN30)
                        {
                            // The helper receives the current warning level and its return value
                            // replaces Warning. So the helper decides whether an earlier level of
                            // 2 survives this step.
                            Warning = CheckTongCot6MucIVP1P3_ND132(Warning, subSheet, subInfo);
                        }
                        else
                        {
                            // When bulMN30 is off, the looked-up section IV cells are not checked,
                            // and any marks left on them from an earlier run are removed.
                            HTKKFile.RemoveValidate(subSheet, iv1d1c.CellTemplate.RowIndex - 1, iv1d1c.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(subSheet, iv1d4nn.CellTemplate.RowIndex - 1, iv1d4nn.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(subSheet, iv1d6ccs.CellTemplate.RowIndex - 1, iv1d6ccs.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(subSheet, iv1d7gc.CellTemplate.RowIndex - 1, iv1d7gc.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(subSheet, iv1d8msg.CellTemplate.RowIndex - 1, iv1d8msg.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(subSheet, iv2mst.CellTemplate.RowIndex - 1, iv2mst.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(subSheet, iv2nam.CellTemplate.RowIndex - 1, iv2nam.CellTemplate.ColIndex - 1, true);
                        }
                        if (bulNamDauTienSD)
                        {
                            HTKKCMCCellInfo iv3c = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/co"));
                            HTKKCMCCellInfo iv3n = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/khong"));

                            HTKKCMCCellInfo iv4c = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/co"));
                            HTKKCMCCellInfo iv4n = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/khong"));

                            HTKKCMCCellInfo iv5c = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/co"));
                            HTKKCMCCellInfo iv5n = subInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/khong"));

                            // All six yes/no boxes are treated as one group rather than as three
                            // separate pairs. One tick anywhere among them clears all six. No tick
                            // at all marks all six with E_19.
                            if (!ConvertHelpers.ToBoolOrDefault(iv3c.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(iv3n.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(iv4c.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(iv4n.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(iv5c.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(iv5n.Value, false))
                            {
                                HTKKFile.SetNodeBackGroundPink(subSheet, iv3c.CellTemplate.RowIndex - 1, iv3c.CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));

                                HTKKFile.SetNodeBackGroundPink(subSheet, iv3n.CellTemplate.RowIndex - 1, iv3n.CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));

                                HTKKFile.SetNodeBackGroundPink(subSheet, iv4c.CellTemplate.RowIndex - 1, iv4c.CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));

                                HTKKFile.SetNodeBackGroundPink(subSheet, iv4n.CellTemplate.RowIndex - 1, iv4n.CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));

                                HTKKFile.SetNodeBackGroundPink(subSheet, iv5c.CellTemplate.RowIndex - 1, iv5c.CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));

                                HTKKFile.SetNodeBackGroundPink(subSheet, iv5n.CellTemplate.RowIndex - 1, iv5n.CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));
                                Warning = 2;
                            }
                            else
                            {
                                // This clearing runs only while bulNamDauTienSD is set. When the
                                // flag is off, this block does not touch these six cells at all.
                                HTKKFile.RemoveValidate(subSheet, iv3c.CellTemplate.RowIndex - 1, iv3c.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(subSheet, iv3n.CellTemplate.RowIndex - 1, iv3n.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(subSheet, iv4c.CellTemplate.RowIndex - 1, iv4c.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(subSheet, iv4n.CellTemplate.RowIndex - 1, iv4n.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(subSheet, iv5c.CellTemplate.RowIndex - 1, iv5c.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(subSheet, iv5n.CellTemplate.RowIndex - 1, iv5n.CellTemplate.ColIndex - 1, true);
                            }
                        }
                        // Tables 9–11 get one rule per row: column D on the sheet must not be
                        // empty. Rows skipped by HaveToValidateRow are cleared on columns D and V
                        // and then passed over.
                        for (i = 9; i < 12; i++)
                        {
                            rowStart = subInfo.Tables[i].Location.DataLocationTemplateRowStart - 1;
                            while (rowStart < subInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + subInfo.Tables[i].RowsValues.Count)
                            {
                                var row = subInfo.Tables[i].RowsValues[rowStart - subInfo.Tables[i].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                bool bulRow = GeneralFunctions.HaveToValidateRow(subInfo.Tables[i].RowsInfo, row);
                                if (!bulRow)//Neu la tong thi khong kiem tra
                                {
                                    // When bulDichChuyen is set, table 9 rows are checked even if
                                    // HaveToValidateRow rejects them. In that case the code falls
                                    // through to the column D rule instead of skipping the row.
                                    if (!(bulDichChuyen && i == 9)) //Table 9 = mục 3a
                                    {
                                        HTKKFile.RemoveValidate(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                                        HTKKFile.RemoveValidate(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                                        rowStart++;
                                        continue;
                                    }
                                }
                                // This rule reads the displayed Text and the Locked state of the
                                // sheet cell, not the stored row values. An empty but locked cell
                                // is accepted. Example: an empty, unlocked D cell is marked with
                                // E_19, while the same empty cell when locked is cleared.
                                if (string.IsNullOrEmpty(subSheet.Cells[rowStart, HTKKFile.ColumnLettersToIndex("D") - 1].Text) && !subSheet.Cells[rowStart, HTKKFile.ColumnLettersToIndex("D") - 1].Locked)//Chi tiêu D: Họ và tên
                                {
                                    HTKKFile.SetNodeBackGroundPink(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("D") - 1,
                               HTKKFile.GetMessage(subSheet, GeneralFunctions.ArrayCellId("E_19")));
                                    Warning = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(subSheet, rowStart, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                                }
                                rowStart++;
                            }
                        }
                    }
                    // The final level sets the tab colour: 2 gives pink, 1 gives yellow and any
                    // other value gives white. The level is not written back into levelWarning, so
                    // the tab colour is the only place this result is kept.
                    if (Warning == 2) winFpSpread.TabStrip[j].BackColor = System.Drawing.Color.Pink;
                    else if (Warning == 1) winFpSpread.TabStrip[j].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[j].BackColor = System.Drawing.Color.White;

                }
            }
            catch (Exception ex)
            {
                // The catch logs the exception under this method's name. Marks already set or
                // cleared before the failure remain, and the tab colour update is skipped.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
