/*
 * Validates the sheet at index 16 of a FarPoint spread for this form. It reads row values from the
 * sheet's table infos and static cells. Failing cells get a pink background and a message through
 * HTKKFile.SetNodeBackGroundPink, and passing cells are cleared with RemoveValidate. Checks run in
 * a fixed order: the I1 table rows, the I2 flag group, and then, only when the Muc_II/ct1 static
 * cell is not true, tables 1 to 8, the Muc_IV static cells and tables 9 to 11. The worst warning
 * level found sets the tab colour at the end, and ToDecimalOrZero supplies the numeric reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;

namespace TAX.HTKK.Business
{
    public partial class CorporateIncomeTax03Form
    {
        /// <summary>
        /// Parses with NumberStyles.Number under the invariant culture. Surrounding spaces, a sign,
        /// "," group separators and "." as the decimal point are accepted. For example, "-12" gives
        /// -12 and "1,250.5" gives 1250.5. Null, empty or non-numeric text gives 0, so callers
        /// cannot tell a blank cell from a real zero.
        /// </summary>
        private static decimal ToDecimalOrZero(string value)
        {
            decimal result;
            return decimal.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// Only reads levelWarning and never writes to it. The level found here shows up only as
        /// the tab colour of sheet 16. Every failed check marks its cell and raises the local level
        /// to 2. Every passed check clears its cell, so running this again after an edit removes
        /// marks that no longer apply.
        /// </summary>
        private void checkPL3_1_ND20(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Both guards return before any cell is touched, so a hidden sheet keeps its old
                // marks and its old tab colour.
                if (winFpSpread.Sheets[16] == null) return;
                if (!winFpSpread.Sheets[16].Visible) return;

                int maxLevelWarning = 0;
                // TryGetValue leaves the level at 0 when key 16 is missing. A stored value of 1
                // survives to the end unless a check fails, and then it turns the tab yellow.
                levelWarning.TryGetValue(16, out maxLevelWarning);
                var sheetView = winFpSpread.Sheets[16];
                var sheetInfo = ToKhaiInfo.SheetInfos[16];
                int rowIndexI1 = sheetInfo.Tables[0].RowsValues.Count;
                int rowIndexI2 = rowIndexI1 + sheetInfo.Tables[1].RowsValues.Count - 1;
                int rowIndexPL31A = rowIndexI2 + sheetInfo.Tables[2].RowsValues.Count - 1;
                int rowIndexPL31B = rowIndexPL31A + sheetInfo.Tables[3].RowsValues.Count - 1;
                int rowIndexPL31C = rowIndexPL31B + sheetInfo.Tables[4].RowsValues.Count - 1;
                int rowIndexPL31D = rowIndexPL31C + sheetInfo.Tables[5].RowsValues.Count - 1;
                int rowIndexPL31DC1 = rowIndexPL31D + sheetInfo.Tables[6].RowsValues.Count - 1;
                int rowIndexPL32 = rowIndexPL31DC1 + sheetInfo.Tables[7].RowsValues.Count - 1;
                int rowIndexPL33 = rowIndexPL32 + sheetInfo.Tables[8].RowsValues.Count - 1;
                int rowIndexPL34 = rowIndexPL33 + sheetInfo.Tables[9].RowsValues.Count - 1;
                int rowIndexPL35 = rowIndexPL34 + sheetInfo.Tables[10].RowsValues.Count - 1;
                int rowIndexPL36 = rowIndexPL35 + sheetInfo.Tables[11].RowsValues.Count - 1;
                if (sheetView.Visible)
                {
                    #region I1
                    var tableInfo = sheetInfo.Tables[0];
                    // The template row start is treated as one-based, so one is subtracted to get
                    // the zero-based sheet row. Row j of the table is drawn at rowBeginIndex + j.
                    int rowBeginIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    int j = 0;
                    for (; j < tableInfo.RowsValues.Count; j++)
                    {
                        // Columns are taken by position. Index 0 is the name (column D), index 1
                        // drives column I, index 2 is checked in column O, indexes 3 to 12 are the
                        // ten flags shown in U to AD, and index 13 is also reported on column I.
                        string[] vals = tableInfo.RowsValues[j].RowValue.ToArray();
                        if (string.IsNullOrEmpty(vals[0])) // giá trị tên
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_29")), 0);
                            maxLevelWarning = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("D") - 1);
                        }
                        if (string.IsNullOrEmpty(vals[2])) // giá trị MST
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_29")), 0);
                            maxLevelWarning = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("O") - 1);
                        }
                        if (string.IsNullOrEmpty(vals[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_29")), 0);
                            maxLevelWarning = 2;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(vals[13]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_122")), 0);
                                maxLevelWarning = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("I") - 1);
                            }
                            // This exact-text match runs after the empty check on column O. When
                            // vals[2] is filled, CheckMaSoThue decides the O cell only for rows
                            // whose vals[1] equals "Việt Nam". Rows with any other text keep the
                            // result of the plain empty check.
                            if (vals[1] == "Việt Nam")
                            {
                                if (!string.IsNullOrEmpty(vals[2]))
                                {
                                    if (!ValidateBase.CheckMaSoThue(vals[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_30")), 0);
                                        maxLevelWarning = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("O") - 1);
                                    }
                                }
                            }
                        }
                        // At least one of the ten flags vals[3] to vals[12] must be true. If none
                        // is true, all ten cells U to AD are marked together. For example, a row
                        // with only vals[7] true passes, and all ten cells are cleared.
                        if (!ConvertHelpers.ConvertToBool(vals[3]) && !ConvertHelpers.ConvertToBool(vals[4])
                            && !ConvertHelpers.ConvertToBool(vals[5]) && !ConvertHelpers.ConvertToBool(vals[6])
                            && !ConvertHelpers.ConvertToBool(vals[7])
                            && !ConvertHelpers.ConvertToBool(vals[8])
                            && !ConvertHelpers.ConvertToBool(vals[9])
                            && !ConvertHelpers.ConvertToBool(vals[10])
                            && !ConvertHelpers.ConvertToBool(vals[11])
                            && !ConvertHelpers.ConvertToBool(vals[12]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("W") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("AA") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(sheetView,
                                       GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_29")), 0);
                            maxLevelWarning = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("U") - 1);
                            HTKKFile.RemoveValidate(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("V") - 1);
                            HTKKFile.RemoveValidate(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("W") - 1);
                            HTKKFile.RemoveValidate(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("X") - 1);
                            HTKKFile.RemoveValidate(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("Y") - 1);
                            HTKKFile.RemoveValidate(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("Z") - 1);
                            HTKKFile.RemoveValidate(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("AA") - 1);
                            HTKKFile.RemoveValidate(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("AB") - 1);
                            HTKKFile.RemoveValidate(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("AC") - 1);
                            HTKKFile.RemoveValidate(sheetView, rowBeginIndex + j, HTKKFile.ColumnLettersToIndex("AD") - 1);
                        }
                    }
                    #endregion
                    #region I2
                    // The I2 rows are found by fixed offsets from the number of I1 rows, not from
                    // a table location. With 3 I1 rows, the controlling flag is in row 45 of
                    // column N and the three options are in rows 46 to 48. Adding I1 rows moves
                    // the whole group down.
                    if (ConvertHelpers.ConvertToBool(winFpSpread.Sheets[16].Cells[42 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                    {
                        // When the controlling flag is true, at least one of the three options
                        // below it must be true. Any single true option clears all three cells.
                        if (ConvertHelpers.ConvertToBool(winFpSpread.Sheets[16].Cells[43 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) ||
                            ConvertHelpers.ConvertToBool(winFpSpread.Sheets[16].Cells[44 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) ||
                            ConvertHelpers.ConvertToBool(winFpSpread.Sheets[16].Cells[45 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                        {
                            HTKKFile.RemoveValidate(sheetView, 43 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                            HTKKFile.RemoveValidate(sheetView, 44 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                            HTKKFile.RemoveValidate(sheetView, 45 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, 43 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView,
                                GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, 44 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView,
                                GeneralFunctions.ArrayCellId("E_29")), 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, 45 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView,
                                GeneralFunctions.ArrayCellId("E_29")), 0);
                            maxLevelWarning = 2;
                        }
                    }
                    else
                    {
                        // When the controlling flag is off, the three option cells are cleared
                        // whatever they hold.
                        HTKKFile.RemoveValidate(sheetView, 43 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        HTKKFile.RemoveValidate(sheetView, 44 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        HTKKFile.RemoveValidate(sheetView, 45 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                    }
                    #endregion
                    #region Mục II
                    // List.Find returns null when no static cell has the path. The first use of a
                    // null result throws, and the catch below logs it, so the rest of the checks
                    // and the tab colour update are skipped.
                    var kkntCheck = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_II/ct1"));
                    var ptkntCheck = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_II/ct2a"));
                    var bskntCheck = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_II/ct2c"));

                    // The whole of tables 1 to 8, the Muc_IV cells and tables 9 to 11 are checked
                    // only when this ct1 cell does not convert to true. When it is true, none of
                    // those cells are marked or cleared, and they keep any earlier marks.
                    if (!ConvertHelpers.ConvertToBool(kkntCheck.Value))
                    {
                        // j is reused here as the table index, so tables 1 to 8 are processed in
                        // order. Table 0 was handled in I1.
                        j = 1;
                        for (; j < 9; j++)
                        {
                            // The loop walks sheet rows, not list positions. rowBeginIndex_II
                            // starts at the table's first zero-based sheet row and stops after
                            // RowsValues.Count rows.
                            int rowBeginIndex_II = sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1;
                            while (rowBeginIndex_II < sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[j].RowsValues.Count)
                            {
                                // The sheet row is turned back into a list position. For example,
                                // with a template start of 50, sheet row 49 reads RowsValues[0]
                                // and sheet row 51 reads RowsValues[2].
                                string[] vals = sheetInfo.Tables[j].RowsValues[rowBeginIndex_II - sheetInfo.Tables[j].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                bool b_HaveToValidateRow = GeneralFunctions.HaveToValidateRow(sheetInfo.Tables[j].RowsInfo, vals);
                                // Rows that HaveToValidateRow skips have columns M, Y, N, AB and
                                // AF to AI cleared.
                                if (!b_HaveToValidateRow)
                                {
                                    HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("M") - 1);
                                    HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("Y") - 1);
                                    HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("N") - 1);
                                    HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                    HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("AF") - 1);
                                    HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("AG") - 1);
                                    HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("AH") - 1);
                                    HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("AI") - 1);
                                    rowBeginIndex_II++;
                                    continue;
                                }
                                // ToDecimalOrZero turns non-numeric text into 0, so such text
                                // passes both sign checks. Column M must not be negative, and
                                // column Y must not be positive.
                                if (ToDecimalOrZero(vals[3]) < 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_117")), 0);
                                    maxLevelWarning = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("M") - 1);
                                }
                                // Column Y is marked with E_118 only when vals[7] parses to more
                                // than zero. Zero and blank values pass.
                                if (ToDecimalOrZero(vals[7]) > 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheetView,
                                        GeneralFunctions.ArrayCellId("E_118")), 0);
                                    maxLevelWarning = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("Y") - 1);
                                }
                                // Column N is required when the amount in vals[1] is above zero
                                // and vals[4] is reported empty. The mark is dropped if either the
                                // ct2a or the ct2c static cell is true.
                                if (ToDecimalOrZero(vals[1]) > 0 && ConvertHelpers.IsNullOrEmpty(vals[4], ""))
                                {
                                    // ToBoolOrDefault with false makes a blank or unconvertible
                                    // value count as unchecked. As a result, blank ct2a and ct2c
                                    // cells leave the requirement in force.
                                    if (!ConvertHelpers.ToBoolOrDefault(ptkntCheck.Value, false) &&
                                            !ConvertHelpers.ToBoolOrDefault(bskntCheck.Value, false))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView,
                                            GeneralFunctions.ArrayCellId("E_88")), 0);
                                        maxLevelWarning = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("N") - 1);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("N") - 1);
                                }
                                // This applies the same rule to the second pair: vals[5] above
                                // zero with an empty vals[8] requires column AB, under the same
                                // ct2a and ct2c exemption.
                                if (ToDecimalOrZero(vals[5]) > 0 && ConvertHelpers.IsNullOrEmpty(vals[8], ""))
                                {
                                    if (!ConvertHelpers.ToBoolOrDefault(ptkntCheck.Value, false) &&
                                            !ConvertHelpers.ToBoolOrDefault(bskntCheck.Value, false))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(sheetView,
                                            GeneralFunctions.ArrayCellId("E_88")), 0);
                                        maxLevelWarning = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                }

                                rowBeginIndex_II++;
                            }
                        }
                        // These three switches are read by position in StaticCells, not by path.
                        // Reordering the static cells would change which checks run. col enables
                        // the Muc_IV/IV_1 related checks, cot enables the six-checkbox rule, and
                        // day forces validation of table 9 rows.
                        bool col = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[1].Value, false);
                        bool cot = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[2].Value, false);
                        bool day = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[3].Value, false);
                        // These path lookups share the null risk noted above. A missing path
                        // throws as soon as its CellTemplate is read.
                        var ngayBenH = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_1/ct06"));
                        var ngayKth = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_2/ct06"));
                        var dchiBH = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_4/ct06"));
                        var dthoaiBH = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_6/ct06"));
                        var emailBH = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_7/ct06"));
                        var ghiChu = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_9/ct06"));
                        var mstCSBH = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_1/ct06"));
                        var nam = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_2/ct06"));
                        // The Dong_2 date cell is cleared on every pass before the col switch is
                        // read. No check in this method marks it afterwards.
                        HTKKFile.RemoveValidate(sheetView, ngayKth.CellTemplate.RowIndex - 1, ngayKth.CellTemplate.ColIndex - 1, true);
                        if (col)
                        {
                            // The helper gets the current level and its return value replaces it.
                            // Whatever it decides about the Muc_III totals becomes the level used
                            // for the tab colour.
                            maxLevelWarning = CheckTongCot6MucIIIP1P3(maxLevelWarning, sheetView, sheetInfo);
                        }
                        else
                        {
                            // When col is off, the seven Muc_IV detail cells are cleared, so marks
                            // left from a pass with col on do not remain.
                            HTKKFile.RemoveValidate(sheetView, ngayBenH.CellTemplate.RowIndex - 1, ngayBenH.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, dchiBH.CellTemplate.RowIndex - 1, dchiBH.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, dthoaiBH.CellTemplate.RowIndex - 1, dthoaiBH.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, emailBH.CellTemplate.RowIndex - 1, emailBH.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, ghiChu.CellTemplate.RowIndex - 1, ghiChu.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, mstCSBH.CellTemplate.RowIndex - 1, mstCSBH.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, nam.CellTemplate.RowIndex - 1, nam.CellTemplate.ColIndex - 1, true);
                        }
                        // When cot is off, the six co/khong cells are neither marked nor cleared.
                        if (cot)
                        {
                            var ndl = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/co"));
                            var ndm = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/khong"));
                            var ndn = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_2/co"));
                            var ndo = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_2/khong"));
                            var ndp = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/co"));
                            var ndq = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/khong"));
                            // At least one of the six co/khong boxes under IV_1, IV_2 and IV_3
                            // must be true. If all six are false or blank, every one is marked
                            // with E_88. One true box clears all six.
                            if (!ConvertHelpers.ToBoolOrDefault(ndl.Value, false) && !ConvertHelpers.ToBoolOrDefault(ndm.Value, false) &&
                                !ConvertHelpers.ToBoolOrDefault(ndn.Value, false) && !ConvertHelpers.ToBoolOrDefault(ndo.Value, false) &&
                                !ConvertHelpers.ToBoolOrDefault(ndp.Value, false) && !ConvertHelpers.ToBoolOrDefault(ndq.Value, false))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, ndl.CellTemplate.RowIndex - 1, ndl.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView,
                                            GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, ndm.CellTemplate.RowIndex - 1, ndm.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView,
                                            GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, ndn.CellTemplate.RowIndex - 1, ndn.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView,
                                            GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, ndo.CellTemplate.RowIndex - 1, ndo.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView,
                                            GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, ndp.CellTemplate.RowIndex - 1, ndp.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView,
                                            GeneralFunctions.ArrayCellId("E_88")), 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, ndq.CellTemplate.RowIndex - 1, ndq.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView,
                                            GeneralFunctions.ArrayCellId("E_88")), 0);
                                maxLevelWarning = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, ndl.CellTemplate.RowIndex - 1, ndl.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, ndm.CellTemplate.RowIndex - 1, ndm.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, ndn.CellTemplate.RowIndex - 1, ndn.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, ndo.CellTemplate.RowIndex - 1, ndo.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, ndp.CellTemplate.RowIndex - 1, ndp.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, ndq.CellTemplate.RowIndex - 1, ndq.CellTemplate.ColIndex - 1, true);
                            }
                        }
                        // Tables 9 to 11 follow the same row-to-list mapping as tables 1 to 8, but
                        // they check only column D.
                        j = 9;
                        for (; j < 12; j++)
                        {
                            int rowBeginIndex_II = sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1;
                            while (rowBeginIndex_II < sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[j].RowsValues.Count)
                            {
                                string[] vals = sheetInfo.Tables[j].RowsValues[rowBeginIndex_II - sheetInfo.Tables[j].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                bool b_HaveToValidateRow = GeneralFunctions.HaveToValidateRow(sheetInfo.Tables[j].RowsInfo, vals);
                                if (!b_HaveToValidateRow)
                                {
                                    // A row that HaveToValidateRow would skip is still validated
                                    // when it belongs to table 9 and day is true. Any other
                                    // skipped row has D and V cleared and moves to the next row.
                                    if (!(day && j == 9))
                                    {
                                        HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("D") - 1);
                                        HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("V") - 1);
                                        rowBeginIndex_II++;
                                        continue;
                                    }
                                }
                                // This reads the displayed cell text rather than vals, and it
                                // skips locked cells. An empty D is marked only where the user can
                                // still type into it.
                                if (string.IsNullOrEmpty(sheetView.Cells[rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("D") - 1].Text) &&
                                    !sheetView.Cells[rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("D") - 1].Locked)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheetView,
                                                GeneralFunctions.ArrayCellId("E_29")), 0);
                                    maxLevelWarning = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, rowBeginIndex_II, HTKKFile.ColumnLettersToIndex("D") - 1);
                                }
                                rowBeginIndex_II++;
                            }
                        }
                    }
                    #endregion
                    // 2 gives pink, 1 gives yellow, and 0 or any other value gives white. For
                    // example, with a stored level of 1 and no failed check, the tab turns yellow.
                    // A single failure turns it pink.
                    if (maxLevelWarning == 2)
                        winFpSpread.TabStrip[16].BackColor = System.Drawing.Color.Pink;
                    else if (maxLevelWarning == 1)
                        winFpSpread.TabStrip[16].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[16].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the checks above ends here. It is logged under this method's
                // name and not rethrown, so cells handled before the failure keep their new state.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            
        }
    }
}
