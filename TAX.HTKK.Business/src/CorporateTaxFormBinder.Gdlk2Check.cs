/*
 * Checks one form sheet (sheet index 20 of the spread) and marks its problems on the grid. Each
 * failing cell gets a pink background and a message looked up by code, and each passing cell has
 * its mark removed through RemoveValidate. Most values come from the ToKhaiInfo row and
 * static-cell model, while a few are read from grid cells directly. One warning level is seeded
 * from levelWarning under key 16, raised to 2 by any failure, and finally picks the sheet tab
 * colour. The checks run in a fixed order: the entry list, a three-option block, tables 1 to 8,
 * the section IV flags, then tables 9 to 11.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxFormBinder
    {
        /// <summary>
        /// Grid sheet 20 and ToKhaiInfo.SheetInfos[20] must describe the same sheet, and that model
        /// must have at least twelve tables, because table indexes 0 to 11 are read. TTinChung and
        /// PeriodInfo are not read in this method. levelWarning is only read, under key 16. The
        /// level built up in i decides the tab colour and is not stored back into the dictionary.
        /// </summary>
        private void checkPL3_1_ND132(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The same index selects both the grid sheet and the model sheet, so grid rows and
                // model tables are assumed to line up one to one.
                int sheetindex = 20;

                // A missing or hidden sheet returns at once, so its existing cell marks and tab
                // colour stay as they were.
                if (winFpSpread.Sheets[sheetindex] == null || !winFpSpread.Sheets[sheetindex].Visible) return;

                int i = 0;

                // TryGetValue leaves i at 0 when key 16 is absent, so the tab starts out white. A
                // stored 1 survives to a yellow tab unless some check here raises the level to 2.
                levelWarning.TryGetValue(16, out i);


                //PL 3-1
                SheetView sheetView = winFpSpread.Sheets[sheetindex];

                // The model sheet supplies row values and static cells. The grid sheet receives
                // every mark, and in the section 3 and table 9 to 11 checks it also supplies the
                // values.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetindex];

                int r = sheetInfo.Tables[0].RowsValues.Count;
                int table1 = r + sheetInfo.Tables[1].RowsValues.Count - 1;
                int table2 = table1 + sheetInfo.Tables[2].RowsValues.Count - 1;
                int table3 = table2 + sheetInfo.Tables[3].RowsValues.Count - 1;
                int table4 = table3 + sheetInfo.Tables[4].RowsValues.Count - 1;
                int table5 = table4 + sheetInfo.Tables[5].RowsValues.Count - 1;
                int table6 = table5 + sheetInfo.Tables[6].RowsValues.Count - 1;
                int table7 = table6 + sheetInfo.Tables[7].RowsValues.Count - 1;
                int table8 = table7 + sheetInfo.Tables[8].RowsValues.Count - 1;
                int table9 = table8 + sheetInfo.Tables[9].RowsValues.Count - 1;
                int table10 = table9 + sheetInfo.Tables[10].RowsValues.Count - 1;
                int table11 = table10 + sheetInfo.Tables[11].RowsValues.Count - 1;
                if (sheetView.Visible)
                {
                    //Mục 1
                    HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[sheetindex];
                    // Table 0 holds the entry list of section 1. Each model row j corresponds to
                    // one grid row, starting at the table's template row.
                    HTKKCMCTableInfo table = sheetInfo1.Tables[0];
                    // Template row starts are 1-based while grid rows are 0-based, hence the -1.
                    // The same -1 is applied to every ColumnLettersToIndex result below. Example:
                    // a template row start of 15 puts entry j = 0 on grid row 14 and entry j = 2
                    // on grid row 16.
                    int startRow = table.Location.DataLocationTemplateRowStart - 1;
                    for (int j = 0; j < table.RowsValues.Count; j++)
                    {
                        // The checks below read the row model by position, not the grid. Index 0
                        // is column D, 1 is I, 2 is O, 3 to 13 are the eleven option flags, and 14
                        // is the country code.
                        string[] rowValue = table.RowsValues[j].RowValue.ToArray();

                        //Cột D
                        if (string.IsNullOrEmpty(rowValue[0]))
                        {
                            // A blank required field gets message E_29 and raises the level to 2.
                            // A filled one has its mark cleared, so rerunning after the user types
                            // a value removes the earlier mark on D, O or I.
                            HTKKFile.SetNodeBackGroundPink(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            i = 2;
                        }
                        else
                        {
                            // Every check pairs a mark with a matching clear on the same cell, so
                            // a cell's state always reflects this run's result.
                            HTKKFile.RemoveValidate(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                        }
                    
                        //Cột O
                        if (string.IsNullOrEmpty(rowValue[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            i = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                        }
                        
                        //Cột I
                        if (string.IsNullOrEmpty(rowValue[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            i = 2;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(rowValue[14]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_122")));
                                i = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("I") - 1, false);
                            }

                            
                            if (rowValue[1] == "Việt Nam")
                            {
                                if (!string.IsNullOrEmpty(rowValue[2]))
                                {
                                    // CheckMaSoThue decides whether O holds an acceptable code. A
                                    // failing code marks O with E_30, and a passing one clears O
                                    // again, which repeats the earlier clear without changing
                                    // anything.
                                    if (!ValidateBase.CheckMaSoThue(rowValue[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_30")));
                                        i = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                                    }
                                }
                            }
                           
                        }


                        #region 6 Mục 1
                        // At least one of the eleven flags at indexes 3 to 13 must convert to
                        // true. When none does, all eleven cells U to AE are marked, so the whole
                        // group shows as incomplete rather than one cell. Example: a row with only
                        // index 9 ticked passes and clears all eleven cells.
                        if (!ConvertHelpers.ConvertToBool(rowValue[3])
                            && !ConvertHelpers.ConvertToBool(rowValue[4])
                            && !ConvertHelpers.ConvertToBool(rowValue[5])
                            && !ConvertHelpers.ConvertToBool(rowValue[6])
                            && !ConvertHelpers.ConvertToBool(rowValue[7])
                            && !ConvertHelpers.ConvertToBool(rowValue[8])
                            && !ConvertHelpers.ConvertToBool(rowValue[9])
                            && !ConvertHelpers.ConvertToBool(rowValue[10])
                            && !ConvertHelpers.ConvertToBool(rowValue[11])
                            && !ConvertHelpers.ConvertToBool(rowValue[12])
                            && !ConvertHelpers.ConvertToBool(rowValue[13]))
                        {
                            // All eleven cells get the same E_29 message, one per grid column from
                            // U through AE, matching flag indexes 3 to 13 in order.
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("W") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("AA") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRow + j, HTKKFile.ColumnLettersToIndex("AE") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            i = 2;
                        }
                        else
                        {
                            // Clearing all eleven cells together keeps the group consistent, so no
                            // leftover mark remains after the user ticks any single option.
                            HTKKFile.RemoveValidate(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                            HTKKFile.RemoveValidate(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                            HTKKFile.RemoveValidate(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("W") - 1, false);
                            HTKKFile.RemoveValidate(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("X") - 1, false);
                            HTKKFile.RemoveValidate(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                            HTKKFile.RemoveValidate(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                            HTKKFile.RemoveValidate(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("AA") - 1, false);
                            HTKKFile.RemoveValidate(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                            HTKKFile.RemoveValidate(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("AC") - 1, false);
                            HTKKFile.RemoveValidate(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                            HTKKFile.RemoveValidate(sheetView,startRow+j, HTKKFile.ColumnLettersToIndex("AE") - 1, false);
                        }
                        #endregion
                    }

                    //Mục 3
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[42 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                    {
                        // These three options are read from the grid, not the model. Their
                        // position is row 42 plus the row count of table 0, because the entry list
                        // above takes one grid row per entry. Example: with 3 entries, the master
                        // tick is read at grid row 45 and its options at rows 46 to 48, all in
                        // column N. When the master tick is set, at least one option must be set.
                        if (ConvertHelpers.ConvertToBool(sheetView.Cells[43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value)
                            || ConvertHelpers.ConvertToBool(sheetView.Cells[44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value)
                            || ConvertHelpers.ConvertToBool(sheetView.Cells[45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                        {
                            // With at least one option set, all three option cells are cleared
                            // together.
                            HTKKFile.RemoveValidate(sheetView,43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                            HTKKFile.RemoveValidate(sheetView,44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                            HTKKFile.RemoveValidate(sheetView,45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        }
                        else
                        {
                            // With the master tick set and no option chosen, all three option
                            // cells are marked E_29 so the user sees the whole choice.
                            HTKKFile.SetNodeBackGroundPink(sheetView, 43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheetView, 44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheetView, 45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                            i = 2;
                        }
                    }
                    else
                    {
                        // With the master tick cleared, the three options are not required, so
                        // their marks are removed whatever their values.
                        HTKKFile.RemoveValidate(sheetView,43 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        HTKKFile.RemoveValidate(sheetView,44 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                        HTKKFile.RemoveValidate(sheetView,45 + table.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                    }

                    //Mục 2
                    HTKKCMCCellInfo ct1 = ToKhaiInfo.SheetInfos[sheetindex].StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_II/ct1"); });
                    // ct2a and ct2c are fetched by path and used only as an exemption in the N and
                    // AB checks of tables 1 to 8.
                    HTKKCMCCellInfo ct2a = ToKhaiInfo.SheetInfos[sheetindex].StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2a"); });
                    HTKKCMCCellInfo ct2c = ToKhaiInfo.SheetInfos[sheetindex].StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2c"); });
                    // Everything from here to the tab colour runs only when ct1 does not convert
                    // to true. This covers tables 1 to 8, section IV and tables 9 to 11. When ct1
                    // is true, this call neither marks nor clears any of those cells.
                    if (!ConvertHelpers.ConvertToBool(ct1.Value))//Nếu ko tích trọn bộ
                    {
                        // Tables 1 to 8 are checked with one shared layout. Row indexes 1, 3, 4,
                        // 5, 7 and 8 feed fixed grid columns M, Y, N and AB in every table.
                        for (int k = 1; k < 9; k++)
                        {
                            // a1 walks grid rows from the table's template row minus one, over as
                            // many rows as the table has values.
                            int a1 = sheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1;
                            while (a1 < sheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[k].RowsValues.Count)
                            {
                                // Subtracting the template row start and adding 1 turns a grid row
                                // back into a 0-based model index. Example: start 60 with two rows
                                // gives a1 = 59 and 60, which map to model indexes 0 and 1.
                                string[] rowValue = sheetInfo.Tables[k].RowsValues[a1 - sheetInfo.Tables[k].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                // This result alone decides whether the row is checked. Its rule
                                // depends on GeneralFunctions.HaveToValidateRow and the table's
                                // RowsInfo.
                                bool isNotEmpty = GeneralFunctions.HaveToValidateRow(sheetInfo.Tables[k].RowsInfo, rowValue);

                                // A row that HaveToValidateRow treats as empty is not checked. It has
                                // M, Y, N, AB and AG to AJ cleared before moving to the next row.
                                if (!isNotEmpty)
                                {
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("AH") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("AJ") - 1, false);
                                    a1++;
                                    continue;
                                }

                                #region CHkeck tờ khai chưa hiệu chỉnh 28
                                // ConvertToDouble gives 0 for text that does not parse. Non-numeric
                                // input therefore passes both the negative check on M and the
                                // positive check on Y.
                                if (ConvertHelpers.ConvertToDouble(rowValue[3]) < 0)
                                {
                                    // Index 3 must not be negative, or M gets E_117. Zero passes.
                                    HTKKFile.SetNodeBackGroundPink(sheetView, a1, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_117")));
                                    i = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                                }

                                // Index 7 must not be positive, or Y gets E_118. Zero and negative
                                // values pass.
                                if (ConvertHelpers.ConvertToDouble(rowValue[7]) > 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, a1, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_118")));
                                    i = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                                }

                                // A positive amount at index 1 with index 4 treated as blank by
                                // IsNullOrEmpty is an error on N only when neither ct2a nor ct2c
                                // is ticked. Example: index 1 = 500, index 4 blank, ct2a and ct2c
                                // false gives E_88 on N. The same row with ct2c true clears N.
                                if (ConvertHelpers.ConvertToDouble(rowValue[1]) > 0 && ConvertHelpers.IsNullOrEmpty(rowValue[4], ""))
                                {
                                    // ToBoolOrDefault is given false as its default, so the
                                    // exemption applies only when one of the two cells actually
                                    // converts to true.
                                    if (!ConvertHelpers.ToBoolOrDefault(ct2a.Value, false) && !ConvertHelpers.ToBoolOrDefault(ct2c.Value, false))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, a1, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")));
                                        i = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("N") - 1, false);
                                }

                                // The pair at indexes 5 and 8 follows the same rule and the same
                                // ct2a/ct2c exemption, with the mark placed on AB instead of N.
                                if (ConvertHelpers.ConvertToDouble(rowValue[5]) > 0 && ConvertHelpers.IsNullOrEmpty(rowValue[8], ""))
                                {
                                    if (!ConvertHelpers.ToBoolOrDefault(ct2a.Value, false) && !ConvertHelpers.ToBoolOrDefault(ct2c.Value, false))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, a1, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")));
                                        i = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                }
                                #endregion
                                // The row advance ends the checked path. The skipped path above
                                // has its own increment before continue, so every row is visited
                                // exactly once.
                                a1++;
                            }
                        }

                        //Mục IV
                        bool isCheckCT1 = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[3].Value, false);
                        // The section IV flags come from StaticCells by position 3, 4 and 5, not
                        // by path, so they depend on the order of the static cells. Position 3
                        // drives the totals check, position 4 the yes/no group, and position 5
                        // forces every row of table 9 to be checked.
                        bool isCheck2c = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[4].Value, false);
                        bool isCheck3 = ConvertHelpers.ToBoolOrDefault(sheetInfo.StaticCells[5].Value, false);
                        // These ct06 cells of IV_1 and IV_3 are fetched by path. Their template
                        // row and column, each minus 1, give the grid cell to mark or clear.
                        HTKKCMCCellInfo ndc = sheetInfo.StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"); });
                        HTKKCMCCellInfo ndd = sheetInfo.StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_2/ct06"); });
                        HTKKCMCCellInfo nde = sheetInfo.StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06"); });
                        HTKKCMCCellInfo ndf = sheetInfo.StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06"); });
                        HTKKCMCCellInfo ndg = sheetInfo.StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06"); });
                        HTKKCMCCellInfo ndh = sheetInfo.StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06"); });
                        HTKKCMCCellInfo ndi = sheetInfo.StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"); });
                        HTKKCMCCellInfo ndk = sheetInfo.StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06"); });

                        // The IV_1 Dong_2 cell is cleared on every run that reaches this point,
                        // before the branch. Only the helper called below can mark it again.
                        HTKKFile.RemoveValidate(sheetView, ndd.CellTemplate.RowIndex - 1, ndd.CellTemplate.ColIndex - 1, true);

                        // With isCheckCT1 set, the IV totals are checked by the helper. Otherwise
                        // the seven other ct06 cells are cleared so no marks remain from an
                        // earlier run that had the flag set.
                        if (isCheckCT1)
                        {
                            // The helper receives the current level and its return value replaces
                            // i. An earlier 2 therefore persists only if the helper returns it.
                            i = CheckTongCot6MucIVP1P3_ND132(i, sheetView, sheetInfo);
                        }
                        else
                        {
                            // These clears use true as the last argument, the same as every
                            // static-cell clear in section IV, while table-row clears use false.
                            HTKKFile.RemoveValidate(sheetView, ndc.CellTemplate.RowIndex - 1, ndc.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, nde.CellTemplate.RowIndex - 1, nde.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, ndf.CellTemplate.RowIndex - 1, ndf.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, ndg.CellTemplate.RowIndex - 1, ndg.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, ndh.CellTemplate.RowIndex - 1, ndh.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, ndi.CellTemplate.RowIndex - 1, ndi.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheetView, ndk.CellTemplate.RowIndex - 1, ndk.CellTemplate.ColIndex - 1, true);
                        }

                        // When isCheck2c is false, the six yes/no cells are neither marked nor
                        // cleared by this call.
                        if (isCheck2c)
                        {
                            // The six yes/no cells are looked up only inside this branch: a co and
                            // a khong cell for each of IV_1, IV_2 and IV_3.
                            HTKKCMCCellInfo ndn = sheetInfo.StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/co"); });
                            HTKKCMCCellInfo ndo = sheetInfo.StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/khong"); });
                            HTKKCMCCellInfo ndp = sheetInfo.StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/co"); });
                            HTKKCMCCellInfo ndq = sheetInfo.StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/khong"); });
                            HTKKCMCCellInfo ndr = sheetInfo.StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/co"); });
                            HTKKCMCCellInfo nds = sheetInfo.StaticCells.Find(cell => { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/khong"); });
                           
                            // The group passes when any one of the six cells is ticked, across all
                            // three subsections. Example: only IV_2/khong ticked clears all six
                            // cells. With none ticked, all six get E_88.
                            if (!ConvertHelpers.ToBoolOrDefault(ndn.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ndo.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ndp.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ndq.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ndr.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(nds.Value, false))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, ndn.CellTemplate.RowIndex - 1, ndn.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, ndo.CellTemplate.RowIndex - 1, ndo.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, ndp.CellTemplate.RowIndex - 1, ndp.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, ndq.CellTemplate.RowIndex - 1, ndq.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, ndr.CellTemplate.RowIndex - 1, ndr.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sheetView, nds.CellTemplate.RowIndex - 1, nds.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")));
                                i = 2;
                            }
                            else
                            {
                                // Any single tick clears all six marks at once, so the group never
                                // shows partial marks.
                                HTKKFile.RemoveValidate(sheetView, ndn.CellTemplate.RowIndex - 1, ndn.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, ndo.CellTemplate.RowIndex - 1, ndo.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, ndp.CellTemplate.RowIndex - 1, ndp.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, ndq.CellTemplate.RowIndex - 1, ndq.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, ndr.CellTemplate.RowIndex - 1, ndr.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheetView, nds.CellTemplate.RowIndex - 1, nds.CellTemplate.ColIndex - 1, true);
                            }
                        }

                        //Kiểm tra các chỉ tiêu, bôi đỏ khi ko có dữ liệu
                        for (int k = 9; k < 12; k++)
                        {
                            // Tables 9 to 11 use the same grid-row walk and the same model-index
                            // mapping as tables 1 to 8.
                            int a1 = sheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1;
                            while (a1 < sheetInfo.Tables[k].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[k].RowsValues.Count)
                            {
                                // The model row is still fetched here because HaveToValidateRow
                                // needs it. The D check below, however, reads the grid.
                                string[] rowValue = sheetInfo.Tables[k].RowsValues[a1 - sheetInfo.Tables[k].Location.DataLocationTemplateRowStart+ 1].RowValue.ToArray();
                                bool isNotEmpty = GeneralFunctions.HaveToValidateRow(sheetInfo.Tables[k].RowsInfo, rowValue);

                                // Empty rows are skipped with D and V cleared. The exception is
                                // table 9 when isCheck3 is true: then every row of table 9 is
                                // checked whether empty or not, so a blank D there is still
                                // marked.
                                if (!isNotEmpty && !(isCheck3 && k == 9))
                                {
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                                    a1++;
                                    continue;
                                }

                                #region CHkeck tờ khai chưa hiệu chỉnh 30
                                // This check reads the grid cell's Text rather than the model. A
                                // locked D cell is never marked, even when empty. V is only ever
                                // cleared in this loop, never marked.
                                if (string.IsNullOrEmpty(sheetView.Cells[a1,HTKKFile.ColumnLettersToIndex("D") - 1].Text)
                                    && !sheetView.Cells[a1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked)
                                {
                                    // The mark uses E_29, the same message as every other blank
                                    // required field on this sheet.
                                    HTKKFile.SetNodeBackGroundPink(sheetView, a1, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_29")));
                                    i = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, a1, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                                }
                                #endregion
                                a1++;
                            }
                        }
                    }
                    // Level 2 comes from any failure above or from the helper's return. This
                    // method never assigns 1, so a yellow tab can only come from the seeded value
                    // or the helper.
                    if (i == 2)
                        winFpSpread.TabStrip[sheetindex].BackColor = Color.Pink;
                    else if (i == 1)
                        winFpSpread.TabStrip[sheetindex].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[sheetindex].BackColor = Color.White;
                }
            }
            catch (Exception exx)
            {
                // The exception is logged under this method's name and not rethrown. Checks after
                // the failing step are skipped, and the tab colour is left unchanged for this run.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
            }
        }
    }
}
