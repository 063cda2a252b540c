/*
 * Checks one appendix sheet of a FarPoint spread against the values held for it in ToKhaiInfo's
 * sheet info, and marks the problems on screen. Each check first clears the old mark on a cell
 * with HTKKFile.RemoveValidate and then, if the rule fails, colours the cell pink with
 * HTKKFile.SetNodeBackGroundPink and a message looked up by id. The goods table (table 0) is
 * checked first, then the checkbox block below it. Tables 1 to 8, the section IV boxes and tables
 * 9 to 11 are checked next, but only while the ct1 box is unticked. A warning level is carried
 * through every check and at the end decides the colour of the sheet's tab.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class PlGdlkCellChangeHandler
    {
        /// <summary>
        /// Validates the sheet at idxPL03_01GDLK_ND132. levelWarning is only read, to get the
        /// starting level for that sheet, and is never written back. The result is shown through
        /// cell marks and the tab colour. ToKhaiInfo must hold sheet info for the same index, with
        /// at least twelve tables, because Tables[0] to Tables[11] are read below.
        /// </summary>
        private void checkPL3_1_ND132(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int index = idxPL03_01GDLK_ND132;
                // A missing or hidden sheet is skipped entirely, so its marks and tab colour stay
                // as they were.
                if (winFpSpread.Sheets[index] == null || !winFpSpread.Sheets[index].Visible) return;

                int iLevel = 0;
                // TryGetValue leaves iLevel at 0 when the sheet has no entry. A level that comes
                // in from the dictionary is kept: a starting value of 1 gives a yellow tab even if
                // nothing here fails, because this method only ever raises the level to 2.
                levelWarning.TryGetValue(index, out iLevel);
                bool HaveError = false;
                SheetView sheet = winFpSpread.Sheets[index];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[index];

                int endRow1_HangHoa = sheetInfo.Tables[0].RowsValues.Count;
                int endRow_Table2 = endRow1_HangHoa + sheetInfo.Tables[1].RowsValues.Count - 1;
                int endRow_Table3 = endRow_Table2 + sheetInfo.Tables[2].RowsValues.Count - 1;
                int endRow_Table4 = endRow_Table3 + sheetInfo.Tables[3].RowsValues.Count - 1;
                int endRow_Table5 = endRow_Table4 + sheetInfo.Tables[4].RowsValues.Count - 1;
                int endRow_Table6 = endRow_Table5 + sheetInfo.Tables[5].RowsValues.Count - 1;
                int endRow_Table7 = endRow_Table6 + sheetInfo.Tables[6].RowsValues.Count - 1;
                int endRow_Table8 = endRow_Table7 + sheetInfo.Tables[7].RowsValues.Count - 1;
                int endRow_Table9 = endRow_Table8 + sheetInfo.Tables[8].RowsValues.Count - 1;
                int endRow_Table10 = endRow_Table9 + sheetInfo.Tables[9].RowsValues.Count - 1;
                int endRow_Table11 = endRow_Table10 + sheetInfo.Tables[10].RowsValues.Count - 1;
                int endRow_Table12 = endRow_Table11 + sheetInfo.Tables[11].RowsValues.Count - 1;
                if (sheet.Visible)
                {
                    HTKKCMCSheetInfo sheetInfonew = ToKhaiInfo.SheetInfos[index];
                    int lastRowNew = ToKhaiInfo.SheetInfos[index].Tables[0].RowsValues.Count - 1;

                    //Thông tin về hàng hóa, dịch vụ
                    HTKKCMCTableInfo table1HangHoa = sheetInfonew.Tables[0];
                    // Turns the template's data start row into the zero-based sheet row of the
                    // first goods row. For example, a template start of 20 puts goods row i at
                    // sheet row 19 + i. Every column-letter lookup below is also reduced by one
                    // before it addresses a cell.
                    int lastRowNew1_HangHoa = table1HangHoa.Location.DataLocationTemplateRowStart - 1;// số hàng trên chỉ tiêu hàng hóa
                    HTKKCMCRowInfo headerRow = table1HangHoa.RowsInfo;

                    for (int i = 0; i < table1HangHoa.RowsValues.Count; i++)
                    {
                        // All marks on the row are cleared before any rule is tested, so the marks
                        // always show the current values. Without this step, a cell the user has
                        // since corrected would stay pink.
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("I") - 1, false);
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("W") - 1, false);
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("X") - 1, false);
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("AA") - 1, false);
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("AC") - 1, false);
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                        HTKKFile.RemoveValidate(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("AE") - 1, false);

                        // From the column comments, position 0 is the service group or goods name,
                        // 1 is the country, 2 is the tax code and 13 is the method. Positions 3 to
                        // 13 are also read as tick boxes further down.
                        string[] row_HangHoa = table1HangHoa.RowsValues[i].RowValue.ToArray();

                        // The empty-value tests are independent, so one row can collect several
                        // marks. E_19 is the message used throughout this method for a required
                        // cell left empty.
                        if (string.IsNullOrEmpty(row_HangHoa[0]))//Nhóm dịch vụ/ Tên hàng hóa
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            iLevel = 2;
                        }
                        // An empty value at position 2 marks column O, the same cell that the
                        // tax-code format check marks below.
                        if (string.IsNullOrEmpty(row_HangHoa[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            iLevel = 2;
                        }
                        // A missing country marks column I. Only when a country is present are the
                        // method and tax-code checks made.
                        if (string.IsNullOrEmpty(row_HangHoa[1]))//Nước
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            iLevel = 2;
                        }
                        else
                        {
                            // The E_40 mark for an empty method goes on column I, the same cell as
                            // the missing-country mark. Because the two branches exclude each
                            // other, only one of these marks can land there in a single run.
                            if (string.IsNullOrEmpty(row_HangHoa[13]))//Phương pháp
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_40")));
                                iLevel = 2;
                            }
                            // This is an exact, ordinal string comparison. The tax code is checked
                            // with CheckMaSoThue only for this one country value; for any other
                            // country, any non-empty tax code is accepted.
                            if (row_HangHoa[1] == "Việt Nam")
                            {
                                if (!string.IsNullOrEmpty(row_HangHoa[2]))//Mã số thuế
                                {
                                    if (!ValidateBase.CheckMaSoThue(row_HangHoa[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_41")));
                                        iLevel = 2;
                                    }
                                }
                            }
                        }
                        // Positions 3 to 13 map in order onto the eleven columns U to AE. Only
                        // when all eleven convert to false are all eleven cells marked, so a
                        // single tick anywhere removes the requirement for the whole group.
                        if (ConvertHelpers.ConvertToBool(row_HangHoa[3]) == false &&
                            ConvertHelpers.ConvertToBool(row_HangHoa[4]) == false &&
                            ConvertHelpers.ConvertToBool(row_HangHoa[5]) == false &&
                            ConvertHelpers.ConvertToBool(row_HangHoa[6]) == false &&
                            ConvertHelpers.ConvertToBool(row_HangHoa[7]) == false &&
                            ConvertHelpers.ConvertToBool(row_HangHoa[8]) == false &&
                            ConvertHelpers.ConvertToBool(row_HangHoa[9]) == false &&
                            ConvertHelpers.ConvertToBool(row_HangHoa[10]) == false &&
                            ConvertHelpers.ConvertToBool(row_HangHoa[11]) == false &&
                            ConvertHelpers.ConvertToBool(row_HangHoa[12]) == false &&
                            ConvertHelpers.ConvertToBool(row_HangHoa[13]) == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("W") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("AA") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            HTKKFile.SetNodeBackGroundPink(sheet, lastRowNew1_HangHoa + i, HTKKFile.ColumnLettersToIndex("AE") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            iLevel = 2;
                        }
                    }
                    //Kiểm tra nếu cột tổng số thu nhập chi phí phân bổ có tích => bắt buộc điền nơi phân bổ
                    if (ConvertHelpers.ConvertToBool(sheet.Cells[42 + table1HangHoa.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) == true)
                    {
                        // These rows are absolute offsets that shift down by one for each goods
                        // row. For example, with 3 goods rows the total box is read at row 45 and
                        // its three placement boxes at rows 46 to 48. When the total box is
                        // ticked, at least one placement box must be ticked, and any one tick
                        // clears all three.
                        if (ConvertHelpers.ConvertToBool(sheet.Cells[43 + table1HangHoa.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) == true ||
                            ConvertHelpers.ConvertToBool(sheet.Cells[44 + table1HangHoa.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) == true ||
                            ConvertHelpers.ConvertToBool(sheet.Cells[45 + table1HangHoa.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) == true)
                        {
                            HTKKFile.RemoveValidate(sheet, 43 + table1HangHoa.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                            HTKKFile.RemoveValidate(sheet, 44 + table1HangHoa.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                            HTKKFile.RemoveValidate(sheet, 45 + table1HangHoa.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        }
                        else
                        {
                            // No placement box is ticked, so all three are marked and the level
                            // rises to 2.
                            HTKKFile.SetNodeBackGroundPink(sheet, 43 + table1HangHoa.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            HTKKFile.SetNodeBackGroundPink(sheet, 44 + table1HangHoa.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            HTKKFile.SetNodeBackGroundPink(sheet, 45 + table1HangHoa.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                            iLevel = 2;
                        }
                    }
                    else
                    {
                        // When the total box is unticked, the placement boxes are not required and
                        // any earlier marks on them are cleared.
                        HTKKFile.RemoveValidate(sheet, 43 + table1HangHoa.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        HTKKFile.RemoveValidate(sheet, 44 + table1HangHoa.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        HTKKFile.RemoveValidate(sheet, 45 + table1HangHoa.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                    }

                    // These static cells are located by their path in the form, not by position.
                    // When ct1 is ticked, every remaining check is skipped: tables 1 to 11 and
                    // section IV are neither checked nor cleared.
                    HTKKCMCCellInfo form1 = ToKhaiInfo.SheetInfos[index].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct1"));
                    HTKKCMCCellInfo form2a = ToKhaiInfo.SheetInfos[index].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2a"));
                    HTKKCMCCellInfo form2c = ToKhaiInfo.SheetInfos[index].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2c"));
                    if (ConvertHelpers.ConvertToBool(form1.Value) == false)
                    {
                        for (int k = 1; k < 9; k++)
                        {
                            // rowindex walks the sheet rows of table k. Subtracting the template
                            // start and adding 1 turns it back into the row's list position. For
                            // example, with a start of 60 and 2 rows, sheet rows 59 and 60 read
                            // RowsValues[0] and RowsValues[1].
                            for (int rowindex = sheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1; rowindex < (sheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[k].RowsValues.Count); rowindex++)
                            {
                                string[] row = sheetInfo.Tables[k].RowsValues[rowindex - sheetInfo.Tables[k].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                // HaveToValidateRow uses the table's row info and the row values
                                // to decide whether the row is checked. For rows it rejects, only
                                // columns AG to AJ are cleared, and the loop moves on to the next
                                // row.
                                bool HaveDataRow = GeneralFunctions.HaveToValidateRow(sheetInfo.Tables[k].RowsInfo, row);
                                if (!HaveDataRow)
                                {
                                    HTKKFile.RemoveValidate(sheet, rowindex, HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                                    HTKKFile.RemoveValidate(sheet, rowindex, HTKKFile.ColumnLettersToIndex("AH") - 1, false);
                                    HTKKFile.RemoveValidate(sheet, rowindex, HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                                    HTKKFile.RemoveValidate(sheet, rowindex, HTKKFile.ColumnLettersToIndex("AJ") - 1, false);
                                    continue;
                                }

                                // ConvertToDouble turns text that is not a number into 0, so such
                                // text passes both the "not negative" check and the "not positive"
                                // check.
                                if (ConvertHelpers.ConvertToDouble(row[3]) < 0)//Số lượng đăng ký
                                {
                                    // A negative quantity marks column M with E_42. Zero and
                                    // positive values clear the mark.
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowindex, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_42")));
                                    iLevel = 2;
                                }
                                else { HTKKFile.RemoveValidate(sheet, rowindex, HTKKFile.ColumnLettersToIndex("M") - 1, false); }

                                // Any value above zero at position 7 marks column Y with E_43.
                                // Zero, negative and non-numeric values clear it.
                                if (ConvertHelpers.ConvertToDouble(row[7]) > 0)//Số lương thực tế sx, kd,...
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowindex, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_43")));
                                    iLevel = 2;
                                }
                                else { HTKKFile.RemoveValidate(sheet, rowindex, HTKKFile.ColumnLettersToIndex("Y") - 1, false); }

                                // A positive value at position 1 with nothing at position 4 is an
                                // error only when neither ct2a nor ct2c is ticked. A tick in
                                // either box, or the absence of the triggering values, clears
                                // column N.
                                if (ConvertHelpers.ConvertToDouble(row[1]) > 0 && ConvertHelpers.IsNullOrEmpty(row[4], ""))//Nhóm dịch vụ
                                {
                                    if (!ConvertHelpers.ToBoolOrDefault(form2a.Value, false) && !ConvertHelpers.ToBoolOrDefault(form2c.Value, false))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowindex, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                                        iLevel = 2;
                                    }
                                    else { HTKKFile.RemoveValidate(sheet, rowindex, HTKKFile.ColumnLettersToIndex("N") - 1, false); }
                                }
                                else { HTKKFile.RemoveValidate(sheet, rowindex, HTKKFile.ColumnLettersToIndex("N") - 1, false); }

                                // This applies the same rule as for column N, to positions 5 and
                                // 8, with the mark placed on column AB.
                                if (ConvertHelpers.ConvertToDouble(row[5]) > 0 && ConvertHelpers.IsNullOrEmpty(row[8], ""))
                                {
                                    if (!ConvertHelpers.ToBoolOrDefault(form2a.Value, false) && !ConvertHelpers.ToBoolOrDefault(form2c.Value, false))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowindex, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                                        iLevel = 2;
                                    }
                                    else { HTKKFile.RemoveValidate(sheet, rowindex, HTKKFile.ColumnLettersToIndex("AB") - 1, false); }
                                }
                                else { HTKKFile.RemoveValidate(sheet, rowindex, HTKKFile.ColumnLettersToIndex("AB") - 1, false); }
                            }
                        }
                        // These three flags are read by position 3, 4 and 5 in StaticCells, unlike
                        // the lookups by path below. They therefore depend on the order in which
                        // the static cells are stored.
                        bool col1 = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[3].Value, false);
                        bool col2 = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[4].Value, false);
                        bool col3 = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[5].Value, false);
                        HTKKCMCCellInfo col1Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
                        HTKKCMCCellInfo row1Col2Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
                        HTKKCMCCellInfo row2Col2Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_2/ct06"));
                        HTKKCMCCellInfo row3Col2Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06"));
                        HTKKCMCCellInfo row4Col2Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06"));
                        HTKKCMCCellInfo row5Col2Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06"));
                        HTKKCMCCellInfo row7Col2Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06"));
                        HTKKCMCCellInfo row2Col3Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
                        HTKKCMCCellInfo row3Col3Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06"));
                        HTKKCMCCellInfo row1Col3Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));

                        // Dong_2 of IV_1 is always cleared first. This means the total check gets
                        // the cell unmarked when col1 is ticked, and it stays clear when col1 is
                        // unticked.
                        HTKKFile.RemoveValidate(sheet, row2Col2Cell.CellTemplate.RowIndex - 1, row2Col2Cell.CellTemplate.ColIndex - 1, true);
                        if (col1)
                        {
                            // The current level is passed in and replaced by the return value. A 2
                            // set by the earlier checks therefore survives only through what
                            // CheckTongCot6MucIVP1P3_ND132 returns.
                            iLevel = CheckTongCot6MucIVP1P3_ND132(iLevel, sheet, sheetInfo);
                        }
                        else
                        {
                            // With col1 unticked, the section IV cells that the total check would
                            // mark are cleared instead.
                            HTKKFile.RemoveValidate(sheet, row1Col2Cell.CellTemplate.RowIndex - 1, row1Col2Cell.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheet, row3Col2Cell.CellTemplate.RowIndex - 1, row3Col2Cell.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheet, row4Col2Cell.CellTemplate.RowIndex - 1, row4Col2Cell.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheet, row5Col2Cell.CellTemplate.RowIndex - 1, row5Col2Cell.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheet, row7Col2Cell.CellTemplate.RowIndex - 1, row7Col2Cell.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheet, row2Col3Cell.CellTemplate.RowIndex - 1, row2Col3Cell.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheet, row3Col3Cell.CellTemplate.RowIndex - 1, row3Col3Cell.CellTemplate.ColIndex - 1, true);
                        }
                        // When col2 is ticked, at least one of the six yes/no boxes across IV_1,
                        // IV_2 and IV_3 must be ticked. When col2 is unticked, these cells are
                        // left as they are.
                        if (col2)
                        {
                            HTKKCMCCellInfo row1Col4Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/co"));
                            HTKKCMCCellInfo row1Col5Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/khong"));
                            HTKKCMCCellInfo row2Col4Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/co"));
                            HTKKCMCCellInfo row2Col5Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/khong"));
                            HTKKCMCCellInfo row3Col4Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/co"));
                            HTKKCMCCellInfo row3Col5Cell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/khong"));
                            // If none of the six boxes is ticked, all six are marked and the level
                            // rises to 2.
                            if (!ConvertHelpers.ToBoolOrDefault(row1Col4Cell.Value, false) &&
                                !ConvertHelpers.ToBoolOrDefault(row1Col5Cell.Value, false) &&
                                !ConvertHelpers.ToBoolOrDefault(row2Col4Cell.Value, false) &&
                                !ConvertHelpers.ToBoolOrDefault(row2Col5Cell.Value, false) &&
                                !ConvertHelpers.ToBoolOrDefault(row3Col4Cell.Value, false) &&
                                !ConvertHelpers.ToBoolOrDefault(row3Col5Cell.Value, false))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, row1Col4Cell.CellTemplate.RowIndex - 1, row1Col4Cell.CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                                HTKKFile.SetNodeBackGroundPink(sheet, row1Col5Cell.CellTemplate.RowIndex - 1, row1Col5Cell.CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                                HTKKFile.SetNodeBackGroundPink(sheet, row2Col4Cell.CellTemplate.RowIndex - 1, row2Col4Cell.CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                                HTKKFile.SetNodeBackGroundPink(sheet, row2Col5Cell.CellTemplate.RowIndex - 1, row2Col5Cell.CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                                HTKKFile.SetNodeBackGroundPink(sheet, row3Col4Cell.CellTemplate.RowIndex - 1, row3Col4Cell.CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                                HTKKFile.SetNodeBackGroundPink(sheet, row3Col5Cell.CellTemplate.RowIndex - 1, row3Col5Cell.CellTemplate.ColIndex - 1,
                                    HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                                iLevel = 2;
                            }
                            else
                            {
                                // A single tick in any of the six boxes clears the marks on all
                                // six.
                                HTKKFile.RemoveValidate(sheet, row1Col4Cell.CellTemplate.RowIndex - 1, row1Col4Cell.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheet, row1Col5Cell.CellTemplate.RowIndex - 1, row1Col5Cell.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheet, row2Col4Cell.CellTemplate.RowIndex - 1, row2Col4Cell.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheet, row2Col5Cell.CellTemplate.RowIndex - 1, row2Col5Cell.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheet, row3Col4Cell.CellTemplate.RowIndex - 1, row3Col4Cell.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheet, row3Col5Cell.CellTemplate.RowIndex - 1, row3Col5Cell.CellTemplate.ColIndex - 1, true);
                            }
                        }
                        // Tables 9 to 11 have a single rule: column D is required on each row that
                        // is checked.
                        for (int k = 9; k < 12; k++)
                        {
                            for (int rowindex = sheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1; rowindex < (sheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[k].RowsValues.Count); rowindex++)
                            {
                                string[] row = sheetInfo.Tables[k].RowsValues[rowindex - sheetInfo.Tables[k].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                bool HaveDataRow = GeneralFunctions.HaveToValidateRow(sheetInfo.Tables[k].RowsInfo, row);
                                if (!HaveDataRow)
                                {
                                    // Rows without data are normally skipped after D and V are
                                    // cleared. When col3 is ticked, though, every row of table 9
                                    // is checked even if it holds no data.
                                    if (!(col3 && k == 9))
                                    {
                                        HTKKFile.RemoveValidate(sheet, rowindex, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                                        HTKKFile.RemoveValidate(sheet, rowindex, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                                        continue;
                                    }
                                }

                                // This check reads the displayed text of column D and its Locked
                                // state straight from the sheet, not from the row values. A locked
                                // cell is never marked, however empty it is.
                                if (string.IsNullOrEmpty(sheet.Cells[rowindex, HTKKFile.ColumnLettersToIndex("D") - 1].Text) && !sheet.Cells[rowindex, HTKKFile.ColumnLettersToIndex("D") - 1].Locked)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowindex, HTKKFile.ColumnLettersToIndex("D") - 1,
                                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19")));
                                    iLevel = 2;
                                }
                                else { HTKKFile.RemoveValidate(sheet, rowindex, HTKKFile.ColumnLettersToIndex("D") - 1, false); }
                            }
                        }
                    }

                    // The final level sets the tab colour: 2 gives pink, 1 gives yellow, and any
                    // other value gives white.
                    if (iLevel == 2)
                        winFpSpread.TabStrip[index].BackColor = Color.Pink;
                    else if (iLevel == 1)
                        winFpSpread.TabStrip[index].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[index].BackColor = Color.White;
                }
            }
            catch (Exception err)
            {
                // Any exception is logged under this method's name. The tab colour is then not
                // updated, and the marks made before the failure stay on the sheet.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, err);
            }
        }
    }
}
