/*
 * Validates the PL_GDLK2-01 appendix sheet of a declaration shown in a FarPoint spread, reading
 * most entered values from the declaration model and marking each failing cell pink with a message
 * looked up by code. The checks follow the sheet's sections: the party rows of table 0 and a
 * three-row tick group below them, then, only when the Muc_II/ct1 box is not ticked, the numeric
 * rows of tables 1 to 8, the Muc IV flags and cells, and the required column D of tables 9 to 11.
 * Each check clears a cell's earlier mark when it passes, so running it again after edits shows
 * only the current failures. A severity level starts from the caller's dictionary, is raised to 2
 * by any failure, and finally colours the sheet's tab pink, yellow or white.
 */
namespace TAX.HTKK.Business
{
    using FarPoint.Win.Spread;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    public partial class AppendixPl03Binder
    {
        /// <summary>
        /// The sheet index from idxPL03_01GDLK_ND132 is used alike for the spread's Sheets and
        /// TabStrip, for ToKhaiInfo.SheetInfos and as the key into levelWarning, so all four must
        /// share one indexing. TTinChung and PeriodInfo are not read here. Row positions from the
        /// model and column numbers from ColumnLettersToIndex are each reduced by one before they
        /// address the spread, so a template start row of 20 addresses spread row 19.
        /// </summary>
        private void checkPL3_1_ND132(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var sheetIndex = idxPL03_01GDLK_ND132; // PL_GDLK2-01

                // Nếu sheet k tồn tại hoặc bị ẩn thì thoát
                if (winFpSpread.Sheets[sheetIndex] == null) return;
                // A sheet that exists but is hidden is skipped as well, leaving its tab colour and
                // any existing marks untouched.
                if (!winFpSpread.Sheets[sheetIndex].Visible) return;

                int warning = 0;
                // A missing key leaves warning at 0, so the sheet starts with no severity; the
                // dictionary is only read in this method, never updated.
                levelWarning.TryGetValue(sheetIndex, out warning);

                var currentSheet = winFpSpread.Sheets[sheetIndex];
                // The model for this sheet is read at the same index as the spread; tables 0 to 11
                // are all indexed below, so the model must define at least twelve tables.
                HTKKCMCSheetInfo GDLK2_01_sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                int length1 = GDLK2_01_sheetInfo.Tables[0].RowsValues.Count;
                int length2 = length1 + GDLK2_01_sheetInfo.Tables[1].RowsValues.Count - 1;
                int length3 = length2 + GDLK2_01_sheetInfo.Tables[2].RowsValues.Count - 1;
                int length4 = length3 + GDLK2_01_sheetInfo.Tables[3].RowsValues.Count - 1;
                int length5 = length4 + GDLK2_01_sheetInfo.Tables[4].RowsValues.Count - 1;
                int length6 = length5 + GDLK2_01_sheetInfo.Tables[5].RowsValues.Count - 1;
                int length7 = length6 + GDLK2_01_sheetInfo.Tables[6].RowsValues.Count - 1;
                int length8 = length7 + GDLK2_01_sheetInfo.Tables[7].RowsValues.Count - 1;
                int length9 = length8 + GDLK2_01_sheetInfo.Tables[8].RowsValues.Count - 1;
                int length10 = length9 + GDLK2_01_sheetInfo.Tables[9].RowsValues.Count - 1;
                int length11 = length10 + GDLK2_01_sheetInfo.Tables[10].RowsValues.Count - 1;
                int length12 = length11 + GDLK2_01_sheetInfo.Tables[11].RowsValues.Count - 1;

                if (currentSheet.Visible)
                {
                    HTKKCMCSheetInfo GDLK2_01_sheetInfofinal = ToKhaiInfo.SheetInfos[sheetIndex];

                    // Muc I
                    var tableInfo = GDLK2_01_sheetInfofinal.Tables[0];
                    // Data rows of table 0 begin one above the template start value, and row i of
                    // RowsValues sits at spread row startRowIndex + i.
                    var startRowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        // Marks on every checked column of the row are cleared first, so a cell
                        // fixed since the last run loses its pink mark and only the failures found
                        // below show again.
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("O") - 1);
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("D") - 1);
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("I") - 1);
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("O") - 1);
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("U") - 1);
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1);
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("W") - 1);
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("X") - 1);
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("Y") - 1);
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("Z") - 1);
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("AA") - 1);
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("AB") - 1);
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("AC") - 1);
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("AD") - 1);
                        HTKKFile.RemoveValidate(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("AE") - 1);

                        // The positions in rowdata map to sheet columns: 0 is D, 1 is I, 2 is O,
                        // 3 to 13 are the checkbox columns U to AE, and 14 is the country code.
                        var rowdata = tableInfo.RowsValues[i].RowValue.ToArray();
                        // Columns D and O are each required on every row; an empty value marks
                        // that cell with message E_29.
                        if (string.IsNullOrEmpty(rowdata[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            warning = 2;
                        }
                        if (string.IsNullOrEmpty(rowdata[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            warning = 2;
                        }
                        if (string.IsNullOrEmpty(rowdata[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            warning = 2;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(rowdata[14]))
                            {
                                HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_122")));
                                warning = 2;
                            }
                            if (rowdata[1] == "Việt Nam")
                            {
                                if (!string.IsNullOrEmpty(rowdata[2]))
                                {
                                    if (!ValidateBase.CheckMaSoThue(rowdata[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_30")));
                                        warning = 2;
                                    }
                                }
                            }
                        }
                        // At least one of the eleven checkbox positions 3 to 13 must convert to
                        // true; when none does, all eleven cells U to AE are marked with E_29 so
                        // the whole group shows as missing.
                        if (!ConvertHelpers.ConvertToBool(rowdata[3])
                            && !ConvertHelpers.ConvertToBool(rowdata[4])
                            && !ConvertHelpers.ConvertToBool(rowdata[5])
                            && !ConvertHelpers.ConvertToBool(rowdata[6])
                            && !ConvertHelpers.ConvertToBool(rowdata[7])
                            && !ConvertHelpers.ConvertToBool(rowdata[8])
                            && !ConvertHelpers.ConvertToBool(rowdata[9])
                            && !ConvertHelpers.ConvertToBool(rowdata[10])
                            && !ConvertHelpers.ConvertToBool(rowdata[11])
                            && !ConvertHelpers.ConvertToBool(rowdata[12])
                            && !ConvertHelpers.ConvertToBool(rowdata[13]))
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("W") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("AA") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(currentSheet, startRowIndex + i, HTKKFile.ColumnLettersToIndex("AE") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            warning = 2;
                        }
                    }

                    // The tick group after table 0 moves down with its row count: with 3 rows the
                    // controlling cell is spread row 45 in column N and its three options are rows
                    // 46, 47 and 48. These cells are read from the grid, not from the model.
                    if (ConvertHelpers.ConvertToBool(currentSheet.Cells[42 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                    {
                        // When the controlling box is ticked at least one of the three options
                        // must be ticked; any one clears all three marks, while none marks all
                        // three with E_29.
                        if (ConvertHelpers.ConvertToBool(currentSheet.Cells[43 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) ||
                            ConvertHelpers.ConvertToBool(currentSheet.Cells[44 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) ||
                            ConvertHelpers.ConvertToBool(currentSheet.Cells[45 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                        {
                            HTKKFile.RemoveValidate(currentSheet, 43 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                            HTKKFile.RemoveValidate(currentSheet, 44 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                            HTKKFile.RemoveValidate(currentSheet, 45 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, 43 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(currentSheet, 44 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(currentSheet, 45 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                            warning = 2;
                        }
                    }
                    else
                    {
                        // With the controlling box unticked the options are not required, so their
                        // old marks are cleared.
                        HTKKFile.RemoveValidate(currentSheet, 43 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        HTKKFile.RemoveValidate(currentSheet, 44 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        HTKKFile.RemoveValidate(currentSheet, 45 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                    }

                    // Muc II
                    var cbo_ICT = ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct1"));
                    // cbo_CTc2a and cbo_Ctc2c are each found by exact path in StaticCells and are
                    // read in the numeric checks below as an alternative to filling a paired
                    // column.
                    var cbo_CTc2a = ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2a"));
                    var cbo_Ctc2c = ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2c"));
                    // Every remaining check, for Muc II, Muc IV and tables 9 to 11, runs only when
                    // ct1 is not ticked. When it is ticked this method neither sets nor clears
                    // marks in those areas, so marks from an earlier run stay on the sheet.
                    if (!ConvertHelpers.ConvertToBool(cbo_ICT.Value))
                    {
                        // Tables 1 to 8 share one column layout, so a single loop checks them all.
                        for (var i = 1; i < 9; i++)
                        {
                            // tableStart walks the spread rows of table i and stops after
                            // RowsValues.Count rows, so a table with no rows is passed over.
                            var tableStart = GDLK2_01_sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1;
                            while (tableStart < GDLK2_01_sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + GDLK2_01_sheetInfo.Tables[i].RowsValues.Count)
                            {
                                // The model row index is the spread row less the spread start;
                                // with a template start of 20, spread rows 19, 20 and 21 read
                                // RowsValues 0, 1 and 2.
                                var rowdata = GDLK2_01_sheetInfo.Tables[i].RowsValues[tableStart - GDLK2_01_sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                // GeneralFunctions.HaveToValidateRow decides from the table's
                                // RowsInfo and this row's values whether the row is checked at
                                // all.
                                var haveToValidateRow = GeneralFunctions.HaveToValidateRow(GDLK2_01_sheetInfo.Tables[i].RowsInfo, rowdata);
                                // Rows that HaveToValidateRow excludes have columns M, Y, N, AB and
                                // AG to AJ cleared.
                                if (!haveToValidateRow)
                                {
                                    HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("M") - 1);
                                    HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("Y") - 1);
                                    HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("N") - 1);
                                    HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                    HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("AG") - 1);
                                    HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("AH") - 1);
                                    HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("AI") - 1);
                                    HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("AJ") - 1);
                                }
                                else
                                {
                                    // ConvertToDouble gives 0 for text that cannot be parsed, so
                                    // such a value passes both the negative test here and the
                                    // positive test on column Y.
                                    if (ConvertHelpers.ConvertToDouble(rowdata[3]) < 0)
                                    {
                                        // A negative value at position 3 marks M with E_117; zero
                                        // or more clears it.
                                        HTKKFile.SetNodeBackGroundPink(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_117")));
                                        warning = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("M") - 1);
                                    }

                                    // Position 7 must not be positive: a value above 0 marks Y
                                    // with E_118, while zero or a negative value clears it.
                                    if (ConvertHelpers.ConvertToDouble(rowdata[7]) > 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_118")));
                                        warning = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("Y") - 1);
                                    }

                                    // A positive value at position 1 with position 4 empty is
                                    // accepted only if ct2a or ct2c is ticked, each box counting
                                    // as unticked when ToBoolOrDefault falls back to false;
                                    // otherwise N gets E_88. If position 1 is not positive or
                                    // position 4 is filled, N is cleared.
                                    if (ConvertHelpers.ConvertToDouble(rowdata[1]) > 0 && ConvertHelpers.IsNullOrEmpty(rowdata[4], ""))
                                    {
                                        if (!ConvertHelpers.ToBoolOrDefault(cbo_CTc2a.Value, false) && !ConvertHelpers.ToBoolOrDefault(cbo_Ctc2c.Value, false))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")));
                                            warning = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("N") - 1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("N") - 1);
                                    }

                                    // The same rule applies to the second pair: position 5
                                    // positive with position 8 empty needs ct2a or ct2c, else AB
                                    // is marked E_88. Columns AG to AJ are cleared only for rows
                                    // that HaveToValidateRow excludes; this method leaves them as
                                    // they are on checked rows.
                                    if (ConvertHelpers.ConvertToDouble(rowdata[5]) > 0 && ConvertHelpers.IsNullOrEmpty(rowdata[8], ""))
                                    {
                                        if (!ConvertHelpers.ToBoolOrDefault(cbo_CTc2a.Value, false) && !ConvertHelpers.ToBoolOrDefault(cbo_Ctc2c.Value, false))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")));
                                            warning = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                    }
                                }

                                tableStart++;
                            }
                        }

                        //Muc IV
                        var dq2017 = ConvertHelpers.ToBoolOrDefault(GDLK2_01_sheetInfo.StaticCells[3].Value, false);
                        // These three flags are taken from StaticCells 3, 4 and 5 by position, not
                        // by path, so the order of the sheet's static cells must keep them there;
                        // each reads as false unless it converts to true.
                        var qd999 = ConvertHelpers.ToBoolOrDefault(GDLK2_01_sheetInfo.StaticCells[4].Value, false);
                        var dq107 = ConvertHelpers.ToBoolOrDefault(GDLK2_01_sheetInfo.StaticCells[5].Value, false);

                        // The Muc IV cells are found by exact path; the ct06 cells of IV_1 and
                        // IV_3 below are the ones cleared when the first flag is off.
                        var mstcbc = GDLK2_01_sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
                        var namcbc = GDLK2_01_sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_2/ct06"));
                        var diachicbc = GDLK2_01_sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06"));
                        var sodtcbc = GDLK2_01_sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06"));
                        var emailcbc = GDLK2_01_sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06"));
                        var maicbc = GDLK2_01_sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06"));
                        var mstb = GDLK2_01_sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
                        var namb = GDLK2_01_sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06"));

                        // The IV_1 Dong_2 cell is cleared on every run before any flag is tested,
                        // so a mark on it can only come from the steps that follow.
                        HTKKFile.RemoveValidate(currentSheet, namcbc.CellTemplate.RowIndex - 1, namcbc.CellTemplate.ColIndex - 1, true);

                        // With the first flag set, the Muc IV totals check is handed to
                        // CheckTongCot6MucIVP1P3_ND132 along with the current level, the sheet and
                        // the sheet model.
                        if (dq2017)
                        {
                            // Its return value replaces warning outright, so the level reached so
                            // far survives only if the helper returns it.
                            warning = CheckTongCot6MucIVP1P3_ND132(warning, currentSheet, GDLK2_01_sheetInfo);
                        }
                        else
                        {
                            // With the flag off these Muc IV cells are not checked, so marks left
                            // from any earlier run are cleared.
                            HTKKFile.RemoveValidate(currentSheet, mstcbc.CellTemplate.RowIndex - 1, mstcbc.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(currentSheet, diachicbc.CellTemplate.RowIndex - 1, diachicbc.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(currentSheet, sodtcbc.CellTemplate.RowIndex - 1, sodtcbc.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(currentSheet, emailcbc.CellTemplate.RowIndex - 1, emailcbc.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(currentSheet, maicbc.CellTemplate.RowIndex - 1, maicbc.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(currentSheet, mstb.CellTemplate.RowIndex - 1, mstb.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(currentSheet, namb.CellTemplate.RowIndex - 1, namb.CellTemplate.ColIndex - 1, true);
                        }

                        // When the second flag is set, the yes and no boxes of IV_1, IV_2 and IV_3
                        // are treated as one group of six.
                        if (qd999)
                        {
                            var ndm = GDLK2_01_sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/co"));
                            var ndn = GDLK2_01_sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/khong"));
                            var ndo = GDLK2_01_sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/co"));
                            var ndp = GDLK2_01_sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/khong"));
                            var ndq = GDLK2_01_sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/co"));
                            var ndr = GDLK2_01_sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/khong"));

                            // All six boxes unticked marks every one of them with E_88; a single
                            // tick anywhere among the six, even in only one of the three sections,
                            // passes and clears all six.
                            if (!ConvertHelpers.ToBoolOrDefault(ndm.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ndn.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ndo.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ndp.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ndq.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ndr.Value, false))
                            {
                                HTKKFile.SetNodeBackGroundPink(currentSheet, ndm.CellTemplate.RowIndex - 1, ndm.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(currentSheet, ndn.CellTemplate.RowIndex - 1, ndn.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(currentSheet, ndo.CellTemplate.RowIndex - 1, ndo.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(currentSheet, ndp.CellTemplate.RowIndex - 1, ndp.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(currentSheet, ndq.CellTemplate.RowIndex - 1, ndq.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(currentSheet, ndr.CellTemplate.RowIndex - 1, ndr.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")));
                                warning = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(currentSheet, ndm.CellTemplate.RowIndex - 1, ndm.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(currentSheet, ndn.CellTemplate.RowIndex - 1, ndn.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(currentSheet, ndo.CellTemplate.RowIndex - 1, ndo.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(currentSheet, ndp.CellTemplate.RowIndex - 1, ndp.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(currentSheet, ndq.CellTemplate.RowIndex - 1, ndq.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(currentSheet, ndr.CellTemplate.RowIndex - 1, ndr.CellTemplate.ColIndex - 1, true);
                            }
                        }

                        // Tables 9 to 11 need a value in column D on every row that is checked.
                        for (var i = 9; i < 12; i++)
                        {
                            var tableStart = GDLK2_01_sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1;
                            while (tableStart < GDLK2_01_sheetInfo.Tables[i].Location.DataLocationTemplateRowStart - 1 + GDLK2_01_sheetInfo.Tables[i].RowsValues.Count)
                            {
                                // Same mapping from spread row to model row as in the loop over
                                // tables 1 to 8.
                                var rowdata = GDLK2_01_sheetInfo.Tables[i].RowsValues[tableStart - GDLK2_01_sheetInfo.Tables[i].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                var haveToValidateRow = GeneralFunctions.HaveToValidateRow(GDLK2_01_sheetInfo.Tables[i].RowsInfo, rowdata);
                                // When the third flag is set, table 9 rows are checked even if
                                // HaveToValidateRow excludes them; other excluded rows have D and
                                // V cleared. V is cleared only here and is never marked by this
                                // loop.
                                if (!haveToValidateRow && !(dq107 && i == 9))
                                {
                                    HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("D") - 1);
                                    HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("V") - 1);
                                }
                                else
                                {
                                    // The test reads the spread cell's displayed Text rather than
                                    // the model row and skips locked cells: an empty, editable D
                                    // is marked E_29, while a filled or locked one is cleared.
                                    if (string.IsNullOrEmpty(currentSheet.Cells[tableStart, HTKKFile.ColumnLettersToIndex("D") - 1].Text)
                                        && !currentSheet.Cells[tableStart, HTKKFile.ColumnLettersToIndex("D") - 1].Locked)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_29")));
                                        warning = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(currentSheet, tableStart, HTKKFile.ColumnLettersToIndex("D") - 1);
                                    }
                                }

                                tableStart++;
                            }
                        }
                    }
                }

                // Any failure sets level 2 and turns the tab pink; this method itself only ever
                // sets 2, so level 1, shown yellow, can only come from the caller's dictionary or
                // the helper's return, and anything else gives white.
                if (warning == 2)
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                else if(warning == 1)
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // Any exception is logged under this method's name and not rethrown; the tab
                // colour is then left unchanged and marks applied before the failure remain.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


    }
}
