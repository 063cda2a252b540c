/*
 * Checks the data on the spread's sheet at index 16, a tax declaration appendix. It tints each
 * failing cell pink with a message looked up by error code, and clears the mark on each cell that
 * passes. Table rows are read from the typed values in ToKhaiInfo.SheetInfos[16]. Some cells are
 * read straight from the spread, at row positions that shift as table 0 grows. A single level
 * variable, seeded from levelWarning, collects the outcome: each failed check here sets it to 2,
 * and at the end it picks the sheet tab's colour. Apart from the table 0 checks, all of the work
 * runs only while the Muc_II ct1 static cell is not true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;
using System.Drawing;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using System.IO;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {
        /// <summary>
        /// Runs all checks for sheet 16 in one pass. Each check both marks and clears its own
        /// cells, so running it again after an edit refreshes the marks rather than adding to them.
        /// The outcome is visible only in the cell marks and in the tab colour set at the end.
        /// </summary>
        private void checkPL3_1_ND20(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // A hidden sheet returns at once: no cell marks change and the tab colour is left
                // as it was.
                if (winFpSpread.Sheets[16] == null || !(winFpSpread.Sheets[16].Visible))
                    return;

                int level = 0;
                // TryGetValue leaves level at 0 when key 16 is absent. A stored 1 survives to the
                // end unless some check sets 2, and then the tab turns yellow.
                levelWarning.TryGetValue(16, out level);

                SheetView shv = winFpSpread.Sheets[16];
                if (shv.Visible) // kiem tra cac chi tieu bat buoc nhap
                {
                    var sheetInfo = ToKhaiInfo.SheetInfos[16];

                    // Validate cho table 0

                    var table = sheetInfo.Tables[0];

                    // The stored template start is one above the spread's row index, so table 0's
                    // row j sits at spread row dataLocationTemplateRowStart + j. For example, a
                    // start of 20 puts the first row at 19 and row j = 2 at 21.
                    var dataLocationTemplateRowStart = table.Location.DataLocationTemplateRowStart - 1;

                    for (int j = 0; j < table.RowsValues.Count; j++)
                    {
                        // Positions used below: 0 is checked in column D, 1 is the nationality in
                        // column I, 2 is the tax code in column O, 3 to 12 are ten flags in
                        // columns U to AD, and 13 is checked together with nationality. A shorter
                        // array throws and ends in the catch.
                        string[] rowValues = table.RowsValues[j].RowValue.ToArray();

                        // STT
                        if (string.IsNullOrEmpty(rowValues[0]))
                        {

                            // A blank value 0 marks column D with E_29. Any value at all clears
                            // the mark.
                            HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                        }

                        // Mã số thuế người lao động
                        if (string.IsNullOrEmpty(rowValues[2]))
                        {
                            // A blank tax code marks column O. This runs before the nationality
                            // block, so that block's format check can put an E_30 mark back on an
                            // O cell just cleared here.
                            HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                        }

                        // Quốc tịch
                        if (string.IsNullOrEmpty(rowValues[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            level = 2;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(rowValues[13]))
                            {
                                // Because value 13 is checked only when nationality is filled in,
                                // a row with both blank shows E_29 rather than E_122.
                                HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_122")));
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("I") - 1, false);
                            }

                            // Only the exact, case-sensitive string "Việt Nam" triggers the tax
                            // code format check through ValidateBase.CheckMaSoThue. Any other
                            // nationality needs only a non-empty column O.
                            if (rowValues[1] == "Việt Nam")
                            {
                                if (!string.IsNullOrEmpty(rowValues[2]))
                                {
                                    // A blank tax code skips this check, so the E_29 mark set
                                    // above for column O stays in place.
                                    if (!ValidateBase.CheckMaSoThue(rowValues[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_30")));
                                        level = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                                    }
                                }
                                
                            }
                        }

                        // Thông tin quyết toán thuế thu nhập cá nhân của người lao động đã ký hợp đồng lao động

                        if (!ConvertHelpers.ConvertToBool(rowValues[3]) && !ConvertHelpers.ConvertToBool(rowValues[4]) && !ConvertHelpers.ConvertToBool(rowValues[5]) && !ConvertHelpers.ConvertToBool(rowValues[6]) && !ConvertHelpers.ConvertToBool(rowValues[7]) && !ConvertHelpers.ConvertToBool(rowValues[8]) && !ConvertHelpers.ConvertToBool(rowValues[9]) && !ConvertHelpers.ConvertToBool(rowValues[10]) && !ConvertHelpers.ConvertToBool(rowValues[11]) && !ConvertHelpers.ConvertToBool(rowValues[12]))
                        {
                            // Flags 3 to 12 map in order onto columns U to AD; for example, value
                            // 7 is column Y. When none of the ten converts to true, all ten cells
                            // are marked so the whole group shows. A single true flag clears all
                            // ten.
                            HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("W") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("AA") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            level = 2;
                        }
                        else
                        {
                            // One ticked flag is enough to clear the marks on all ten columns,
                            // including the columns whose flags are false.
                            HTKKFile.RemoveValidate(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                            HTKKFile.RemoveValidate(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                            HTKKFile.RemoveValidate(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("W") - 1, false);
                            HTKKFile.RemoveValidate(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("X") - 1, false);
                            HTKKFile.RemoveValidate(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                            HTKKFile.RemoveValidate(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                            HTKKFile.RemoveValidate(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("AA") - 1, false);
                            HTKKFile.RemoveValidate(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                            HTKKFile.RemoveValidate(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("AC") - 1, false);
                            HTKKFile.RemoveValidate(shv, dataLocationTemplateRowStart + j, HTKKFile.ColumnLettersToIndex("AD") - 1, false);

                        }

                    }

                    // The controlling box sits in column N at row 42 plus table 0's row count,
                    // because each added row pushes this block down. With 3 rows it is at row 45,
                    // and its three dependent boxes are at 46, 47 and 48. These offsets are fixed
                    // in the code rather than taken from the template, so a layout change above
                    // the block needs them updated.
                    if (ConvertHelpers.ConvertToBool(shv.Cells[42 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                    {
                        // When the controlling box is ticked, at least one of the three boxes
                        // under it must be ticked too. One tick clears all three.
                        if (ConvertHelpers.ConvertToBool(shv.Cells[43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) || ConvertHelpers.ConvertToBool(shv.Cells[44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) || ConvertHelpers.ConvertToBool(shv.Cells[45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                        {
                            HTKKFile.RemoveValidate(shv, 43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                            HTKKFile.RemoveValidate(shv, 44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                            HTKKFile.RemoveValidate(shv, 45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        }
                        else
                        {
                            // None of the three is ticked, so all three are marked with E_29 to
                            // point at the whole choice.
                            HTKKFile.SetNodeBackGroundPink(shv, 43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(shv, 44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(shv, 45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                            level = 2;
                        }

                    }
                    else
                    {
                        // An unticked controlling box makes the three dependents optional, so any
                        // earlier marks on them are cleared.
                        HTKKFile.RemoveValidate(shv, 43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        HTKKFile.RemoveValidate(shv, 44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        HTKKFile.RemoveValidate(shv, 45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                    }

                    // validate table 1-11

                    var o6 = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_II/ct1"));
                    // o7 (ct2a) and o8 (ct2c) are the two boxes that can satisfy the E_88 rules
                    // below. Find returns null when no static cell has the path; the first .Value
                    // then throws into the catch, which skips all remaining checks and the tab
                    // colour.
                    var o7 = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_II/ct2a"));
                    var o8 = ToKhaiInfo.SheetInfos[16].StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_II/ct2c"));

                    // Everything from here to the end of this block runs only when ct1 is not
                    // true: tables 1 to 8, the Muc IV cells and tables 9 to 11. When ct1 is true,
                    // those cells keep whatever marks they already had.
                    if (!ConvertHelpers.ConvertToBool(o6.Value))
                    {
                        // Walks tables 1 to 8 in the same sheet, each at its own template
                        // position.
                        for (int r = 1; r < 9; r++)
                        {
                            // start is a spread row index, not a row number within the table.
                            int start = sheetInfo.Tables[r].Location.DataLocationTemplateRowStart - 1;

                            
                            // The loop covers the table's RowsValues.Count rows starting at the
                            // template start minus one.
                            while (start < sheetInfo.Tables[r].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[r].RowsValues.Count)
                            {
                                // start - DataLocationTemplateRowStart + 1 maps the spread row
                                // back to the table's row index. For example, a start of 50 with 2
                                // rows visits spread rows 49 and 50, which read rows 0 and 1.
                                string[] rowValues = sheetInfo.Tables[r].RowsValues[start - sheetInfo.Tables[r].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();

                                // Rows that HaveToValidateRow rejects have their M, Y, N, AB and
                                // AF to AI marks cleared.
                                var daVaithaay = GeneralFunctions.HaveToValidateRow(sheetInfo.Tables[r].RowsInfo, rowValues);

                                if (!daVaithaay)
                                {
                                    HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                                    HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                                    HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                                    HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                    HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("AF") - 1, false);
                                    HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                                    HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("AH") - 1, false);
                                    HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("AI") - 1, false);

                                }
                                else
                                {
                                    // ConvertToDouble gives 0 for a blank or unparsable value, so
                                    // those pass this non-negative check.
                                    if (ConvertHelpers.ConvertToDouble(rowValues[3]) < 0)
                                    {
                                        // A negative value 3 marks column M with E_117.
                                        HTKKFile.SetNodeBackGroundPink(shv, start, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_117")));
                                        level = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                                    }

                                    // Số tiền xác nhận miễn giảm sau quyết toán phải nhập số âm

                                    if (ConvertHelpers.ConvertToDouble(rowValues[7]) > 0)
                                    {
                                        // Value 7 in column Y must not be positive; zero or a
                                        // blank passes. A positive amount gets E_118.
                                        HTKKFile.SetNodeBackGroundPink(shv, start, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_118")));
                                        level = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                                    }

                                    //Nếu có số tiền xác nhận miễn giảm kỳ này thì phải có check vào một trong hai hoặc cả hai ô “Tổ chức đang chi trả thu nhập”, “Tổ chức đã hoàn thành QTTNCN thay Cơ quan thuế”

                                    if (ConvertHelpers.ConvertToDouble(rowValues[1]) > 0 && ConvertHelpers.IsNullOrEmpty(rowValues[4], ""))
                                    {
                                        // This applies when value 1 is positive and
                                        // ConvertHelpers.IsNullOrEmpty reports value 4 blank. Then
                                        // ct2a or ct2c must be ticked, or else column N is marked
                                        // E_88. For example, value 1 of 1000000 with value 4 empty
                                        // and neither box ticked turns N pink.
                                        if (!ConvertHelpers.ToBoolOrDefault(o7.Value, false) && !ConvertHelpers.ToBoolOrDefault(o8.Value, false))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(shv, start, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_88")));
                                            level = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                                        }
                                    }
                                    else
                                    {
                                        // A row outside that case has no requirement on ct2a or
                                        // ct2c, so its column N mark is cleared.
                                        HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                                    }

                                    // Applies the same rule to value 5 with value 8, and marks
                                    // column AB instead of N.
                                    if (ConvertHelpers.ConvertToDouble(rowValues[5]) > 0 && ConvertHelpers.IsNullOrEmpty(rowValues[8], ""))
                                    {
                                        if (!ConvertHelpers.ToBoolOrDefault(o7.Value, false) && !ConvertHelpers.ToBoolOrDefault(o8.Value, false))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(shv, start, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_88")));
                                            level = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                    }

                                }// End if

                                start = start + 1;
                            }

                        }

                        // Validate table 12 kiểm tra hàng III (tất cả)

                        var colOriginal = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[1].Value, false);

                        // Static cells 1, 2 and 3 are taken by position, not by path, so
                        // reordering the static cells changes which box drives each branch.
                        // colOriginal gates the Muc IV totals check, colAdjust gates the six
                        // co/khong boxes, and colMiss affects only table 9 below.
                        var colAdjust = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[2].Value, false);
      
                        bool colMiss = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[3].Value, false);


                        // o26 to o34b are Muc IV cells found by path. As with o6, a missing path
                        // leaves null, and the first CellTemplate access throws into the catch.
                        var o26 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_2/ct06")); //den
                        var o28 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_1/ct06")); //tu
                        var o29 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_4/ct06")); //TC giam tru nguoi phu thuoc
                        var o30 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_6/ct06")); //2 nguoi phu thuoc
                        var o31 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_7/ct06")); //nguoi the 3
                        var o32 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_9/ct06")); //dong gop quy tu thien
                        var o33 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_1/ct06")); //mst
                        var o34b = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_2/ct06")); //nam

                        // o26 is cleared in both branches, before CheckTongCot6MucIIIP1P3 may run.
                        // This way a mark left from an earlier pass does not remain on its own.
                        HTKKFile.RemoveValidate(shv, o26.CellTemplate.RowIndex - 1, o26.CellTemplate.ColIndex - 1, true);

                        if (colOriginal)
                        {
                            // CheckTongCot6MucIIIP1P3 receives the current level and returns the
                            // level to keep, which replaces the local value.
                            level = CheckTongCot6MucIIIP1P3(level, shv, sheetInfo);
                        }
                        else
                        {
                            // Without the original box, the Muc IV cells o28 to o34b carry no
                            // requirement, so their marks are cleared. o26 was already cleared
                            // above.
                            HTKKFile.RemoveValidate(shv, o28.CellTemplate.RowIndex - 1, o28.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(shv, o29.CellTemplate.RowIndex - 1, o29.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(shv, o30.CellTemplate.RowIndex - 1, o30.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(shv, o31.CellTemplate.RowIndex - 1, o31.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(shv, o32.CellTemplate.RowIndex - 1, o32.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(shv, o33.CellTemplate.RowIndex - 1, o33.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(shv, o34b.CellTemplate.RowIndex - 1, o34b.CellTemplate.ColIndex - 1, true);
                        }
                    

                        // Validate checkbox

                        if (colAdjust)
                        {
                            // The six co/khong boxes span sections IV_1, IV_2 and IV_3. They are
                            // looked up only when colAdjust is true, so a missing path matters
                            // only then.
                            var o28a = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/co"));
                            var o28b = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/khong"));
                            var o28c = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_2/co"));
                            var o28d = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_2/khong"));
                            var o28e = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/co"));
                            var o28f = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/khong"));

                            // At least one of the six must be ticked anywhere, not one per
                            // section; ticking IV_2 khong alone clears all six. When colAdjust is
                            // false, these cells are not touched and keep any earlier marks.
                            if (!ConvertHelpers.ToBoolOrDefault(o28a.Value, false) && !ConvertHelpers.ToBoolOrDefault(o28b.Value, false) && !ConvertHelpers.ToBoolOrDefault(o28c.Value, false) && !ConvertHelpers.ToBoolOrDefault(o28d.Value, false) && !ConvertHelpers.ToBoolOrDefault(o28e.Value, false) && !ConvertHelpers.ToBoolOrDefault(o28f.Value, false))
                            {
                                HTKKFile.SetNodeBackGroundPink(shv, o28a.CellTemplate.RowIndex - 1, o28a.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(shv, o28b.CellTemplate.RowIndex - 1, o28b.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(shv, o28c.CellTemplate.RowIndex - 1, o28c.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(shv, o28d.CellTemplate.RowIndex - 1, o28d.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(shv, o28e.CellTemplate.RowIndex - 1, o28e.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(shv, o28f.CellTemplate.RowIndex - 1, o28f.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_88")));

                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(shv, o28a.CellTemplate.RowIndex - 1, o28a.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(shv, o28b.CellTemplate.RowIndex - 1, o28b.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(shv, o28c.CellTemplate.RowIndex - 1, o28c.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(shv, o28d.CellTemplate.RowIndex - 1, o28d.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(shv, o28e.CellTemplate.RowIndex - 1, o28e.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(shv, o28f.CellTemplate.RowIndex - 1, o28f.CellTemplate.ColIndex - 1, true);

                            }// end check tất cả checkboxt
                        }

                        // Walks tables 9 to 11, using the same row mapping as tables 1 to 8.
                        for (int r = 9; r < 12; r++)
                        {
                            int start = sheetInfo.Tables[r].Location.DataLocationTemplateRowStart - 1;
                            while (start < sheetInfo.Tables[r].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[r].RowsValues.Count)
                            {
                                string[] rowValues = sheetInfo.Tables[r].RowsValues[start - sheetInfo.Tables[r].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();

                                var daVaithaay = GeneralFunctions.HaveToValidateRow(sheetInfo.Tables[r].RowsInfo, rowValues);

                                // colMiss forces every row of table 9 through the check, even one
                                // that HaveToValidateRow rejects. Tables 10 and 11 follow
                                // HaveToValidateRow alone.
                                if (!daVaithaay && !(colMiss && r == 9))
                                {
                                    HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                                    // Column V is cleared for skipped rows, but no check in this
                                    // loop marks it.
                                    HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("V") - 1, false);

                                }
                                else
                                {
                                    // This reads the spread cell's displayed Text rather than
                                    // rowValues. A locked cell is never marked, even when empty.
                                    if (string.IsNullOrEmpty(shv.Cells[start, HTKKFile.ColumnLettersToIndex("D") - 1].Text) && !shv.Cells[start, HTKKFile.ColumnLettersToIndex("D") - 1].Locked)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(shv, start, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(shv, GeneralFunctions.ArrayCellId("E_29")));
                                        level = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(shv, start, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                                    }

                                }// End if

                                start = start + 1;
                            }
                        }

                    }

                    // This method only ever sets level to 2, so yellow appears only when
                    // levelWarning supplied a 1 and no check here failed.
                    if (level == 2) winFpSpread.TabStrip[16].BackColor = Color.Pink;
                    else if (level == 1) winFpSpread.TabStrip[16].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[16].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Logs under the method's name and swallows the exception. Marks set before the
                // failure stay, the remaining checks do not run, and the tab colour is not
                // updated.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
