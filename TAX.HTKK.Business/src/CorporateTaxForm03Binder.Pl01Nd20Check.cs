/*
 * Checks one appendix sheet of the 03/TNDN declaration, held at index 16 of a FarPoint spread, and
 * marks each failing cell pink with a message or clears an earlier mark. Row data comes from the
 * matching SheetInfos[16] model, through its tables and static cells, while a few checks read
 * spread cells directly, so the model and the spread must stay in step. The checks start with
 * table 0 and then a fixed checkbox block below it. Only when the ct1 cell is false do they go on
 * to tables 1 to 8, the Mục IV options and tables 9 to 11. A local warning level collects the
 * worst result and is finally shown as the sheet tab's color.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
        #region 03/TNDN
        /// <summary>
        /// Validates sheet 16 in place. Each check pairs a pink mark
        /// (HTKKFile.SetNodeBackGroundPink with a message looked up by a code such as E_29) with a
        /// RemoveValidate call on the same cell, so running it again after an edit clears marks
        /// that no longer apply. The code subtracts one from ColumnLettersToIndex results and from
        /// template row and column positions to reach the spread's zero-based cell indexes.
        /// </summary>
        private void checkPL3_1_ND20(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Any exception, for example from indexing past the end of a table list, stops the
            // remaining checks and is handled by the logging catch at the end.
            try
            {
                // A hidden or absent sheet is skipped entirely, leaving its cell marks and tab
                // color as they were.
                if (winFpSpread.Sheets[16] == null || !winFpSpread.Sheets[16].Visible) return;
                // Starts from the level already recorded for sheet 16 in levelWarning, or 0 when
                // there is none, since TryGetValue writes the default on a miss. The dictionary is
                // only read, so the result shows only through the tab color. Checks below only
                // ever set 2, and no line lowers it except the assignment from
                // CheckTongCot6MucIIIP1P3.
                int mainLevel = 0;
                levelWarning.TryGetValue(16, out mainLevel);
                SheetView PL3_1ND20 = winFpSpread.Sheets[16];
                HTKKCMCSheetInfo sheetPL3_1 = ToKhaiInfo.SheetInfos[16];

                int tg7SttEnd = sheetPL3_1.Tables[0].RowsValues.Count;
                int tg7SttEnd1 = tg7SttEnd + sheetPL3_1.Tables[1].RowsValues.Count - 1;
                int tg7SttEnd2 = tg7SttEnd1 + sheetPL3_1.Tables[2].RowsValues.Count - 1;
                int tg7SttEnd3 = tg7SttEnd2 + sheetPL3_1.Tables[3].RowsValues.Count - 1;
                int tg7SttEnd4 = tg7SttEnd3 + sheetPL3_1.Tables[4].RowsValues.Count - 1;
                int tg7SttEnd5 = tg7SttEnd4 + sheetPL3_1.Tables[5].RowsValues.Count - 1;
                int tg7SttEnd6 = tg7SttEnd5 + sheetPL3_1.Tables[6].RowsValues.Count - 1;
                int tg7SttEnd7 = tg7SttEnd6 + sheetPL3_1.Tables[7].RowsValues.Count - 1;
                int tg7SttEnd8 = tg7SttEnd7 + sheetPL3_1.Tables[8].RowsValues.Count - 1;
                int tg7SttEnd9 = tg7SttEnd8 + sheetPL3_1.Tables[9].RowsValues.Count - 1;
                int tg7SttEnd10 = tg7SttEnd9 + sheetPL3_1.Tables[10].RowsValues.Count - 1;
                int tg7SttEnd11 = tg7SttEnd10 + sheetPL3_1.Tables[11].RowsValues.Count - 1;

                if (PL3_1ND20.Visible)
                {
                    HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[16];
                    HTKKCMCTableInfo table;
                    table = sheet.Tables[0];
                    // The template's data start row minus one is the spread row of the first
                    // record, so record r sits on spread row rowspan + r; a start of 12 puts
                    // records 0 and 1 on rows 11 and 12.
                    int rowspan = table.Location.DataLocationTemplateRowStart - 1;
                    // 
                    // I - CỔ TỨC ĐƯỢC CHIA
                    // 
                    for (int row = 0; row < table.RowsValues.Count; row++)
                    {
                        // Positions used below: 0 is checked at column D, 1 and 13 at column I, 2
                        // at column O, and 3 to 12 are ten flags shown in columns U to AD.
                        string[] rows = table.RowsValues[row].RowValue.ToArray();
                        #region Tên cổ đông bên góp vốn, chuyển nhượng
                        if (string.IsNullOrEmpty(rows[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            mainLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("D") - 1);
                        }
                        #endregion

                        #region Loại cổ đông
                        // Position 2 is checked here only for emptiness. The tax-code check
                        // further down may mark or clear column O again for the same value, and
                        // because it runs later its result is the one left on the cell.
                        if (string.IsNullOrEmpty(rows[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            mainLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("O") - 1);
                        }
                        #endregion

                        #region Quốc tịch
                        if (string.IsNullOrEmpty(rows[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            mainLevel = 2;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(rows[13]))
                            {
                                HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_122")));
                                mainLevel = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("I") - 1);
                            }
                            // Only the exact text "Việt Nam" triggers the tax-code check; any
                            // other nationality leaves column O with the outcome of the emptiness
                            // check above.
                            if (rows[1] == "Việt Nam")//Là Việt Nam thì check MST
                            {
                                if (!string.IsNullOrEmpty(rows[2]))
                                {
                                    if (!ValidateBase.CheckMaSoThue(rows[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_30")));
                                        mainLevel = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("O") - 1);
                                    }
                                }
                            }
                        }
                        #endregion

                        #region Cổ tức được chia
                        // At least one of the ten flags at positions 3 to 12 must convert to true.
                        // If none does, all ten cells U to AD are marked together; a single true
                        // flag, say at position 7, clears all ten.
                        if (!ConvertHelpers.ConvertToBool(rows[3]) && !ConvertHelpers.ConvertToBool(rows[4]) && !ConvertHelpers.ConvertToBool(rows[5]) && !ConvertHelpers.ConvertToBool(rows[6]) && !ConvertHelpers.ConvertToBool(rows[7]) && !ConvertHelpers.ConvertToBool(rows[8]) && !ConvertHelpers.ConvertToBool(rows[9]) && !ConvertHelpers.ConvertToBool(rows[10]) && !ConvertHelpers.ConvertToBool(rows[11]) && !ConvertHelpers.ConvertToBool(rows[12]))
                        {
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("W") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("AA") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            mainLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("U") - 1);
                            HTKKFile.RemoveValidate(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("V") - 1);
                            HTKKFile.RemoveValidate(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("W") - 1);
                            HTKKFile.RemoveValidate(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("X") - 1);
                            HTKKFile.RemoveValidate(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("Y") - 1);
                            HTKKFile.RemoveValidate(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("Z") - 1);
                            HTKKFile.RemoveValidate(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("AA") - 1);
                            HTKKFile.RemoveValidate(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("AB") - 1);
                            HTKKFile.RemoveValidate(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("AC") - 1);
                            HTKKFile.RemoveValidate(PL3_1ND20, rowspan + row, HTKKFile.ColumnLettersToIndex("AD") - 1);
                        }
                        #endregion
                    }
                    #region Vay vốn, mua tài sản của cổ đông bên góp vốn
                    // The checkbox sits in column N at a fixed offset of 42 rows past the number
                    // of table 0 records, so the block moves down as records are added; with 3
                    // records the box is on row 45 and its three options on rows 46 to 48.
                    if (ConvertHelpers.ConvertToBool(PL3_1ND20.Cells[42 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                    {

                        // When the box is ticked, at least one of the three option cells below it
                        // must be true; otherwise all three are marked with E_29 together.
                        if (ConvertHelpers.ConvertToBool(PL3_1ND20.Cells[43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) || ConvertHelpers.ConvertToBool(PL3_1ND20.Cells[44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) || ConvertHelpers.ConvertToBool(PL3_1ND20.Cells[45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                        {
                            HTKKFile.RemoveValidate(PL3_1ND20, 43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                            HTKKFile.RemoveValidate(PL3_1ND20, 44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                            HTKKFile.RemoveValidate(PL3_1ND20, 45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, 43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, 44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, 45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                            mainLevel = 2;
                        }
                    }
                    else
                    { //Xóa validate
                        // An unticked box needs no options, so any earlier marks on the three
                        // option cells are removed.
                        HTKKFile.RemoveValidate(PL3_1ND20, 43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        HTKKFile.RemoveValidate(PL3_1ND20, 44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        HTKKFile.RemoveValidate(PL3_1ND20, 45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                    }
                    #endregion

                    #region Kiểm tra Mục II - Mục IV
                    // Static cells are looked up by their path; _2b is the cell at path ct2c. The
                    // _2a and _2b values act below as exemptions for the column N and AB checks.
                    HTKKCMCCellInfo _1a = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_II/ct1"));
                    HTKKCMCCellInfo _2a = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_II/ct2a"));
                    HTKKCMCCellInfo _2b = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_II/ct2c"));
                    // Everything from here to the end of the region runs only when the ct1 value
                    // converts to false; when it is true, tables 1 to 11 and the Mục IV cells are
                    // neither marked nor cleared.
                    if (!ConvertHelpers.ConvertToBool(_1a.Value))
                    {
                        // Tables 1 to 8 all go through the same checks at the same column letters.
                        for (int row = 1; row < 9; row++)
                        {
                            // First spread row holding this table's data.
                            int rowspan_t_neu20 = sheetPL3_1.Tables[row].Location.DataLocationTemplateRowStart - 1;
                            // The loop counts spread rows rather than record indexes, covering as
                            // many rows from the table's first data row as the table has records.
                            for (int row_t_neu20 = rowspan_t_neu20; row_t_neu20 < sheetPL3_1.Tables[row].Location.DataLocationTemplateRowStart - 1 + sheetPL3_1.Tables[row].RowsValues.Count; row_t_neu20++)
                            {
                                // Subtracting the start row and adding one turns the spread row
                                // back into a record index; with a start of 20, spread rows 19, 20
                                // and 21 read records 0, 1 and 2.
                                string[] rows43 = sheetPL3_1.Tables[row].RowsValues[row_t_neu20 - sheetPL3_1.Tables[row].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                // Rows that HaveToValidateRow rejects are not value-checked.
                                // Columns M, Y, N, AB and AF to AI are cleared for them.
                                bool lstRows43 = GeneralFunctions.HaveToValidateRow(sheetPL3_1.Tables[row].RowsInfo, rows43);
                                if (!lstRows43)
                                {
                                    HTKKFile.RemoveValidate(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("M") - 1);
                                    HTKKFile.RemoveValidate(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("Y") - 1);
                                    HTKKFile.RemoveValidate(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("N") - 1);
                                    HTKKFile.RemoveValidate(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                    HTKKFile.RemoveValidate(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("AF") - 1);
                                    HTKKFile.RemoveValidate(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("AG") - 1);
                                    HTKKFile.RemoveValidate(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("AH") - 1);
                                    HTKKFile.RemoveValidate(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("AI") - 1);
                                }
                                else
                                {
                                    // A negative value at position 3 marks column M with E_117;
                                    // zero and positive values pass.
                                    if (ConvertHelpers.ConvertToDouble(rows43[3]) < 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_117")));
                                        mainLevel = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("M") - 1);
                                    }
                                    // A positive value at position 7 marks column Y with E_118, so
                                    // only zero or negative amounts pass there.
                                    if (ConvertHelpers.ConvertToDouble(rows43[7]) > 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_118")));
                                        mainLevel = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("Y") - 1);
                                    }

                                    // When position 1 is above zero but position 4 is reported
                                    // empty, column N is marked with E_88 unless the ct2a or ct2c
                                    // cell is true; every other combination clears N.
                                    if (ConvertHelpers.ConvertToDouble(rows43[1]) > 0 && ConvertHelpers.IsNullOrEmpty(rows43[4], ""))
                                    {
                                        if (!ConvertHelpers.ToBoolOrDefault(_2a.Value, false) && !ConvertHelpers.ToBoolOrDefault(_2b.Value, false))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_88")));
                                            mainLevel = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("N") - 1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("N") - 1);
                                    }
                                    // Same rule as for column N, pairing position 5 with position
                                    // 8 and marking column AB.
                                    if (ConvertHelpers.ConvertToDouble(rows43[5]) > 0 && ConvertHelpers.IsNullOrEmpty(rows43[8], ""))
                                    {

                                        if (!ConvertHelpers.ToBoolOrDefault(_2a.Value, false) && !ConvertHelpers.ToBoolOrDefault(_2b.Value, false))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_88")));
                                            mainLevel = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(PL3_1ND20, row_t_neu20, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                    }

                                }
                            }

                        }

                        #region Thu nhập phát sinh trong nước/ngoài nước
                        // The three options are read by position in StaticCells, indexes 1 to 3,
                        // rather than by path, so they depend on the order of the static cell
                        // list.
                        bool option1 = ConvertHelpers.ToBoolOrDefault(sheetPL3_1.StaticCells[1].Value, false);
                        bool option2 = ConvertHelpers.ToBoolOrDefault(sheetPL3_1.StaticCells[2].Value, false);
                        bool option3 = ConvertHelpers.ToBoolOrDefault(sheetPL3_1.StaticCells[3].Value, false);
                        HTKKCMCCellInfo indicator_10a2 = sheetPL3_1.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_2/ct06"));

                        // These five IV_1 cells and the two IV_3 cells below are looked up so
                        // their marks can be cleared when option1 is off.
                        HTKKCMCCellInfo indicator_103_1c = sheetPL3_1.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_1/ct06"));
                        HTKKCMCCellInfo indicator_103_2c = sheetPL3_1.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_4/ct06"));
                        HTKKCMCCellInfo indicator_103_3c = sheetPL3_1.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_6/ct06"));
                        HTKKCMCCellInfo indicator_103_4c = sheetPL3_1.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_7/ct06"));
                        HTKKCMCCellInfo indicator_103_9c = sheetPL3_1.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_9/ct06"));

                        HTKKCMCCellInfo indicator_103c = sheetPL3_1.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_1/ct06"));
                        HTKKCMCCellInfo indicator_104c = sheetPL3_1.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_2/ct06"));
                        // The IV_1 Dong_2 cell is cleared on every pass, before and regardless of
                        // the option1 branch.
                        HTKKFile.RemoveValidate(PL3_1ND20, indicator_10a2.CellTemplate.RowIndex - 1, indicator_10a2.CellTemplate.ColIndex - 1, true); //Xóa validate dong 2
                        if (option1)
                        {
                            // CheckTongCot6MucIIIP1P3 receives the current level and its return
                            // value replaces mainLevel, so a 2 found earlier survives only if that
                            // method returns it.
                            mainLevel = CheckTongCot6MucIIIP1P3(mainLevel, PL3_1ND20, sheetPL3_1);
                        }
                        else //clear validate
                        {
                            // With option1 off, the seven ct06 cells found above are cleared and
                            // not checked.
                            HTKKFile.RemoveValidate(PL3_1ND20, indicator_103_1c.CellTemplate.RowIndex - 1, indicator_103_1c.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(PL3_1ND20, indicator_103_2c.CellTemplate.RowIndex - 1, indicator_103_2c.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(PL3_1ND20, indicator_103_3c.CellTemplate.RowIndex - 1, indicator_103_3c.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(PL3_1ND20, indicator_103_4c.CellTemplate.RowIndex - 1, indicator_103_4c.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(PL3_1ND20, indicator_103_9c.CellTemplate.RowIndex - 1, indicator_103_9c.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(PL3_1ND20, indicator_103c.CellTemplate.RowIndex - 1, indicator_103c.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(PL3_1ND20, indicator_104c.CellTemplate.RowIndex - 1, indicator_104c.CellTemplate.ColIndex - 1, true);
                        }
                        if (option2)
                        {
                            HTKKCMCCellInfo iv1Yes = sheetPL3_1.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/co"));
                            HTKKCMCCellInfo iv1No = sheetPL3_1.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/khong"));
                            HTKKCMCCellInfo iv2Yes = sheetPL3_1.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_2/co"));
                            HTKKCMCCellInfo iv2No = sheetPL3_1.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_2/khong"));
                            HTKKCMCCellInfo iv3Yes = sheetPL3_1.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/co"));
                            HTKKCMCCellInfo iv3No = sheetPL3_1.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/khong"));
                            // With option2 on, at least one of the six co/khong cells for IV_1,
                            // IV_2 and IV_3 must be true; if none is, all six get E_88, and any
                            // one true value clears all six.
                            if (!ConvertHelpers.ToBoolOrDefault(iv1Yes.Value, false) && !ConvertHelpers.ToBoolOrDefault(iv1No.Value, false) && !ConvertHelpers.ToBoolOrDefault(iv2Yes.Value, false) && !ConvertHelpers.ToBoolOrDefault(iv2No.Value, false) && !ConvertHelpers.ToBoolOrDefault(iv3Yes.Value, false) && !ConvertHelpers.ToBoolOrDefault(iv3No.Value, false))
                            {
                                HTKKFile.SetNodeBackGroundPink(PL3_1ND20, iv1Yes.CellTemplate.RowIndex - 1, iv1Yes.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(PL3_1ND20, iv1No.CellTemplate.RowIndex - 1, iv1No.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(PL3_1ND20, iv2Yes.CellTemplate.RowIndex - 1, iv2Yes.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(PL3_1ND20, iv2No.CellTemplate.RowIndex - 1, iv2No.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(PL3_1ND20, iv3Yes.CellTemplate.RowIndex - 1, iv3Yes.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(PL3_1ND20, iv3No.CellTemplate.RowIndex - 1, iv3No.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_88")));
                                mainLevel = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(PL3_1ND20, iv1Yes.CellTemplate.RowIndex - 1, iv1Yes.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(PL3_1ND20, iv1No.CellTemplate.RowIndex - 1, iv1No.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(PL3_1ND20, iv2Yes.CellTemplate.RowIndex - 1, iv2Yes.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(PL3_1ND20, iv2No.CellTemplate.RowIndex - 1, iv2No.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(PL3_1ND20, iv3Yes.CellTemplate.RowIndex - 1, iv3Yes.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(PL3_1ND20, iv3No.CellTemplate.RowIndex - 1, iv3No.CellTemplate.ColIndex - 1, true);
                            }
                        }
                        // Tables 9 to 11 are checked only at column D.
                        for (int row = 9; row < 12; row++)
                        {
                            int rowspan_2a = sheetPL3_1.Tables[row].Location.DataLocationTemplateRowStart - 1;
                            for (int row_2a = rowspan_2a; row_2a < sheetPL3_1.Tables[row].Location.DataLocationTemplateRowStart - 1 + sheetPL3_1.Tables[row].RowsValues.Count; row_2a++)
                            {
                                string[] rows2b = sheetPL3_1.Tables[row].RowsValues[row_2a - sheetPL3_1.Tables[row].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                bool lstRows2b = GeneralFunctions.HaveToValidateRow(sheetPL3_1.Tables[row].RowsInfo, rows2b);
                                // A row is skipped, with D and V cleared, when HaveToValidateRow
                                // rejects it, except in table 9 while option3 is on, where every
                                // row is checked.
                                if (!lstRows2b && !(option3 && row == 9))
                                {
                                    HTKKFile.RemoveValidate(PL3_1ND20, row_2a, HTKKFile.ColumnLettersToIndex("D") - 1);
                                    HTKKFile.RemoveValidate(PL3_1ND20, row_2a, HTKKFile.ColumnLettersToIndex("V") - 1);
                                }
                                else
                                {
                                    // This check reads the spread cell's displayed text rather
                                    // than the model row, and a locked D cell is never marked even
                                    // when empty.
                                    if (string.IsNullOrEmpty(PL3_1ND20.Cells[row_2a, HTKKFile.ColumnLettersToIndex("D") - 1].Text) && !PL3_1ND20.Cells[row_2a, HTKKFile.ColumnLettersToIndex("D") - 1].Locked)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(PL3_1ND20, row_2a, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(PL3_1ND20, GeneralFunctions.ArrayCellId("E_29")));
                                        mainLevel = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(PL3_1ND20, row_2a, HTKKFile.ColumnLettersToIndex("D") - 1);
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    #endregion
                    //Change level color
                    if (mainLevel == 2)
                        winFpSpread.TabStrip[16].BackColor = Color.Pink;
                    else if (mainLevel == 1)
                        winFpSpread.TabStrip[16].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[16].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Logs under the method's name; marks set before the failure stay in place and the
                // tab color is not updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
