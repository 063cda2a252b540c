/*
 * Checks the user's entries on the spreadsheet's sheet at index 20 and marks each failing cell
 * pink with a message, or clears the mark when the cell now passes. Because every check both sets
 * and clears a mark, running it again shows the current data. Part B walks table 0 row by row,
 * then checks a checkbox trigger and its three options below that table. Part C runs only while
 * the ct1 cell is unchecked: it applies value rules to tables 1 to 8, checks the Muc_IV choice
 * groups, and requires column D in tables 9 to 11. The worst result is kept in one local warning
 * level, which sets the sheet tab's colour at the end.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
        /// <summary>
        /// Validates one fixed sheet. The levelWarning dictionary is only read here, for the
        /// starting level. The outcome is shown only through cell marks and the tab colour. Any
        /// exception, such as a missing static cell or table, is logged by the catch at the end,
        /// and the checks after that point are not run.
        /// </summary>
        private void checkPL3_1_ND132(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The same index selects both the visible sheet and its metadata in
                // ToKhaiInfo.SheetInfos, so the two lists must be in the same order.
                int indexSheet = 20;
                // A missing or hidden sheet returns before any mark or the tab colour is touched.
                if (winFpSpread.Sheets[indexSheet] == null || !winFpSpread.Sheets[indexSheet].Visible) return;

                int warningLevel = 0;
                // TryGetValue sets warningLevel to 0 when the dictionary has no entry for this
                // sheet. The checks below only ever raise it to 2.
                levelWarning.TryGetValue(indexSheet, out warningLevel);
                
                bool isDataChanged = false;
                SheetView sheet = winFpSpread.Sheets[indexSheet];
                HTKKCMCSheetInfo infoSheet = ToKhaiInfo.SheetInfos[indexSheet];
                // These sums read Tables 0 to 11, so the sheet metadata must have at least twelve
                // tables. A shorter list throws here, and the catch logs it before any cell is
                // checked.
                int startRow1 = infoSheet.Tables[0].RowsValues.Count;
                int startRow2 = startRow1 + infoSheet.Tables[1].RowsValues.Count - 1;
                int startRow3 = startRow2 + infoSheet.Tables[2].RowsValues.Count - 1;
                int startRow4 = startRow3 + infoSheet.Tables[3].RowsValues.Count - 1;
                int startRow5 = startRow4 + infoSheet.Tables[4].RowsValues.Count - 1;
                int startRow6 = startRow5 + infoSheet.Tables[5].RowsValues.Count - 1;
                int startRow7 = startRow6 + infoSheet.Tables[6].RowsValues.Count - 1;
                int startRow8 = startRow7 + infoSheet.Tables[7].RowsValues.Count - 1;
                int startRow9 = startRow8 + infoSheet.Tables[8].RowsValues.Count - 1;
                int startRow10 = startRow9 + infoSheet.Tables[9].RowsValues.Count - 1;
                int startRow11 = startRow10 + infoSheet.Tables[10].RowsValues.Count - 1;
                int startRow12 = startRow11 + infoSheet.Tables[11].RowsValues.Count - 1;

                if (sheet.Visible)
                {
                    #region Phần B
                    HTKKCMCSheetInfo infoSheetB = ToKhaiInfo.SheetInfos[indexSheet];
                    int maxRowB = ToKhaiInfo.SheetInfos[indexSheet].Tables[0].RowsValues.Count - 1;
                    HTKKCMCTableInfo tableb = infoSheetB.Tables[0];
                    // Template row numbers are one-based and sheet rows are zero-based. A template
                    // start of 12 puts data row r at sheet row 11 + r.
                    int startRowb = tableb.Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo rowInfob = tableb.RowsInfo;

                    // Each entered row of table 0 is checked on its own. A row's marks depend only
                    // on that row's fields.
                    for (int r = 0; r < tableb.RowsValues.Count; r++)
                    {
                        // Fields in this row are positional: 0 is column D, 1 is column I, 2 is
                        // column O, 3 to 13 are the checkbox columns U to AE, and 14 is the
                        // country code.
                        string[] rowValueb = tableb.RowsValues[r].RowValue.ToArray();
                        //Bắt buộc nhập
                        if (string.IsNullOrEmpty(rowValueb[0]))
                        {
                            // E_29 is the message used here for a required field left empty.
                            HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("D") - 1);
                        }
                        //Bắt buộc nhập
                        if (string.IsNullOrEmpty(rowValueb[2]))
                        {
                            // Column O is checked as required first. The Việt Nam branch further
                            // down can then replace a cleared O with a format error in the same
                            // pass.
                            HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("O") - 1);
                        }
                        //Bắt buộc nhập
                        if (string.IsNullOrEmpty(rowValueb[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            warningLevel = 2;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(rowValueb[14]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("I") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_122")));
                                warningLevel = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("I") - 1);
                            }
                            if (rowValueb[1] == "Việt Nam")
                            {
                                if (!string.IsNullOrEmpty(rowValueb[2]))
                                {
                                    //Sai định dạng
                                    if (!ValidateBase.CheckMaSoThue(rowValueb[2]))
                                    {
                                        // This overrides the clear made at the O required check
                                        // above. An O that is filled but fails the format check
                                        // ends up marked with E_30.
                                        HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_30")));
                                        warningLevel = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("O") - 1);
                                    }
                                }
                            }
                        }
                        //Bắt buộc nhập
                        if (!ConvertHelpers.ConvertToBool(rowValueb[3])
                            && !ConvertHelpers.ConvertToBool(rowValueb[4])
                            && !ConvertHelpers.ConvertToBool(rowValueb[5])
                            && !ConvertHelpers.ConvertToBool(rowValueb[6])
                            && !ConvertHelpers.ConvertToBool(rowValueb[7])
                            && !ConvertHelpers.ConvertToBool(rowValueb[8])
                            && !ConvertHelpers.ConvertToBool(rowValueb[9])
                            && !ConvertHelpers.ConvertToBool(rowValueb[10])
                            && !ConvertHelpers.ConvertToBool(rowValueb[11])
                            && !ConvertHelpers.ConvertToBool(rowValueb[12])
                            && !ConvertHelpers.ConvertToBool(rowValueb[13])
                            )
                        {
                            // None of the eleven checkboxes, fields 3 to 13, is ticked. Every one
                            // of columns U to AE is marked, so the user sees the whole group as
                            // needing one choice.
                            HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("W") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("AA") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("AE") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            warningLevel = 2;
                        }
                        else
                        {
                            // A single ticked box is enough to clear all eleven columns together.
                            HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("U") - 1);
                            HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("V") - 1);
                            HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("W") - 1);
                            HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("X") - 1);
                            HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("Y") - 1);
                            HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("Z") - 1);
                            HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("AA") - 1);
                            HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("AB") - 1);
                            HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("AC") - 1);
                            HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("AD") - 1);
                            HTKKFile.RemoveValidate(sheet, startRowb + r, HTKKFile.ColumnLettersToIndex("AE") - 1);
                        }
                    }
                    // These fixed cells sit below table 0, so their row adds table 0's row count.
                    // With 2 rows, the trigger is sheet row 44 and its options are rows 45, 46 and
                    // 47, all in column N.
                    if(ConvertHelpers.ConvertToBool(sheet.Cells[42 + tableb.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                    {
                        // When the trigger in column N is ticked, at least one of the three option
                        // cells under it must be ticked too. Any one of them clears all three.
                        if (ConvertHelpers.ConvertToBool(sheet.Cells[43 + tableb.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) ||
                            ConvertHelpers.ConvertToBool(sheet.Cells[44 + tableb.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value) ||
                            ConvertHelpers.ConvertToBool(sheet.Cells[45 + tableb.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1].Value))
                        {
                            HTKKFile.RemoveValidate(sheet, 43 + tableb.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                            HTKKFile.RemoveValidate(sheet, 44 + tableb.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                            HTKKFile.RemoveValidate(sheet, 45 + tableb.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        }
                        else
                        {
                            // All three options are marked together with E_29 so the group reads
                            // as one required choice.
                            HTKKFile.SetNodeBackGroundPink(sheet, 43 + tableb.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheet, 44 + tableb.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            HTKKFile.SetNodeBackGroundPink(sheet, 45 + tableb.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                            warningLevel = 2;
                        }
                    }
                    else
                    {
                        // With the trigger unticked, the options are not required, and any earlier
                        // marks on them are cleared.
                        HTKKFile.RemoveValidate(sheet, 43 + tableb.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        HTKKFile.RemoveValidate(sheet, 44 + tableb.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                        HTKKFile.RemoveValidate(sheet, 45 + tableb.RowsValues.Count, HTKKFile.ColumnLettersToIndex("N") - 1);
                    }
                    #endregion Phần B

                    #region Phần C
                    // List.Find returns null when no static cell has this path. Reading Value from
                    // a null cell then throws, and the catch below ends the validation.
                    HTKKCMCCellInfo ct1 = ToKhaiInfo.SheetInfos[indexSheet].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct1"));
                    HTKKCMCCellInfo ct2a = ToKhaiInfo.SheetInfos[indexSheet].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2a"));
                    HTKKCMCCellInfo ct2c = ToKhaiInfo.SheetInfos[indexSheet].StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_II/ct2c"));

                    //Phần C phải kê khai
                    if (!ConvertHelpers.ConvertToBool(ct1.Value))
                    {
                        //Phần C Mục I
                        for (int i = 1; i < 9; i++)
                        {
                            // Tables 1 to 8 share one rule set. Table 0 belongs to Part B, and
                            // tables 9 to 11 are handled after the Muc_IV checks.
                            int startRowC = infoSheet.Tables[i].Location.DataLocationTemplateRowStart - 1;
                            while (startRowC < infoSheet.Tables[i].Location.DataLocationTemplateRowStart - 1 + infoSheet.Tables[i].RowsValues.Count)
                            {
                                // Subtracting the sheet start maps the sheet row back to a list
                                // index. With a template start of 30 and two rows, sheet rows 29
                                // and 30 read RowsValues[0] and RowsValues[1].
                                string[] rowValueC = infoSheet.Tables[i].RowsValues[startRowC - infoSheet.Tables[i].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                // Rows that HaveToValidateRow excludes have M, Y, N, AB and AG to AJ
                                // cleared. The value checks below apply only to rows that must be
                                // validated.
                                bool checkC17 = GeneralFunctions.HaveToValidateRow(infoSheet.Tables[i].RowsInfo, rowValueC);
                                // An excluded row has all its marks cleared. This matters because
                                // a row that was once marked and then emptied would otherwise stay
                                // pink.
                                if (!checkC17)
                                {
                                    HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("M") - 1);
                                    HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("Y") - 1);
                                    HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("N") - 1);
                                    HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                    HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("AG") - 1);
                                    HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("AH") - 1);
                                    HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("AI") - 1);
                                    HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("AJ") - 1);
                                }
                                else
                                {
                                    //123 Giá trị Cột 05 phải >= 0
                                    if (ConvertHelpers.ConvertToDouble(rowValueC[3]) < 0)
                                    {
                                        // A negative value in field 3 marks column M with E_117.
                                        HTKKFile.SetNodeBackGroundPink(sheet, startRowC, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_117")));
                                        warningLevel = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("M") - 1);
                                    }
                                    //191 Giá trị Cột 9a không được > 0
                                    if (ConvertHelpers.ConvertToDouble(rowValueC[7]) > 0)
                                    {
                                        // Any positive value in field 7 marks column Y with E_118.
                                        // Zero and negatives pass.
                                        HTKKFile.SetNodeBackGroundPink(sheet, startRowC, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_118")));
                                        warningLevel = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("Y") - 1);
                                    }

                                    // When field 1 is positive and field 4 counts as empty to
                                    // ConvertHelpers.IsNullOrEmpty, column N is required. That
                                    // holds only while both ct2a and ct2c are unticked. Ticking
                                    // either cell lifts the requirement.
                                    if (ConvertHelpers.ConvertToDouble(rowValueC[1]) > 0 && ConvertHelpers.IsNullOrEmpty(rowValueC[4], ""))
                                    {
                                        if ((!ConvertHelpers.ToBoolOrDefault(ct2a.Value, false) && (!ConvertHelpers.ToBoolOrDefault(ct2c.Value, false))))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet, startRowC, HTKKFile.ColumnLettersToIndex("N") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                            warningLevel = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("N") - 1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("N") - 1);
                                    }
                                    // Field 5 and field 8 follow the same rule for column AB,
                                    // using the same two ct2a and ct2c cells.
                                    if (ConvertHelpers.ConvertToDouble(rowValueC[5]) > 0 && ConvertHelpers.IsNullOrEmpty(rowValueC[8], ""))
                                    {
                                        if ((!ConvertHelpers.ToBoolOrDefault(ct2a.Value, false) && (!ConvertHelpers.ToBoolOrDefault(ct2c.Value, false))))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet, startRowC, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                            warningLevel = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("AB") - 1);
                                    }
                                }
                                // The loop advances one sheet row at a time until it has covered
                                // every entered row of the table.
                                startRowC++;
                            }
                        }

                        // These three flags are read by position in StaticCells, not by path.
                        // Reordering the static cells changes which cells they test.
                        bool checkcap1 = ConvertHelpers.ToBoolOrDefault(infoSheet.StaticCells[3].Value, false);
                        bool checkcap2 = ConvertHelpers.ToBoolOrDefault(infoSheet.StaticCells[4].Value, false);
                        bool checkcap3 = ConvertHelpers.ToBoolOrDefault(infoSheet.StaticCells[5].Value, false);

                        // CAU 122 

                        HTKKCMCCellInfo ct06_dong1_cap2 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
                        // Each lookup resolves one ct06 cell of Muc_IV by its path. A path that is
                        // not found gives null, and the CellTemplate reads further down then throw
                        // into the catch.
                        HTKKCMCCellInfo ct06_dong1_cap3 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
                        HTKKCMCCellInfo ct06_dong2_cap3 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_2/ct06"));
                        HTKKCMCCellInfo ct06_dong3_cap3 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06"));
                        HTKKCMCCellInfo ct06_dong4_cap3 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06"));
                        HTKKCMCCellInfo ct06_dong5_cap3 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06"));
                        HTKKCMCCellInfo ct06_dong6_cap3 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06"));
                        HTKKCMCCellInfo ct06_dong1_cap1 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
                        HTKKCMCCellInfo ct06_dong2_capph = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06"));//cap phuong
                        HTKKCMCCellInfo ct06_dong2_cap1 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));

                        // Dong_2 of IV_1 is cleared on every pass, whichever branch follows. When
                        // checkcap1 holds, this clear runs before the helper, so any mark the
                        // helper sets on Dong_2 stays.
                        HTKKFile.RemoveValidate(sheet, ct06_dong2_cap3.CellTemplate.RowIndex - 1, ct06_dong2_cap3.CellTemplate.ColIndex - 1, true);
                        if (checkcap1)
                        {
                            // The helper receives the current level and returns the level to carry
                            // on with.
                            warningLevel = CheckTongCot6MucIVP1P3_ND132(warningLevel, sheet, infoSheet);
                        }
                        else
                        {
                            // With checkcap1 unticked, the ct06 cells of IV_1 (Dong_1, 4, 6, 7, 9)
                            // and of IV_3 (Dong_1, 2) are cleared. The trailing true argument is
                            // passed to each of these RemoveValidate calls.
                            HTKKFile.RemoveValidate(sheet, ct06_dong1_cap3.CellTemplate.RowIndex - 1, ct06_dong1_cap3.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheet, ct06_dong3_cap3.CellTemplate.RowIndex - 1, ct06_dong3_cap3.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheet, ct06_dong4_cap3.CellTemplate.RowIndex - 1, ct06_dong4_cap3.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheet, ct06_dong5_cap3.CellTemplate.RowIndex - 1, ct06_dong5_cap3.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheet, ct06_dong6_cap3.CellTemplate.RowIndex - 1, ct06_dong6_cap3.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheet, ct06_dong1_cap1.CellTemplate.RowIndex - 1, ct06_dong1_cap1.CellTemplate.ColIndex - 1, true);
                            HTKKFile.RemoveValidate(sheet, ct06_dong2_capph.CellTemplate.RowIndex - 1, ct06_dong2_capph.CellTemplate.ColIndex - 1, true);
                        }
                        // When checkcap2 is unticked, the six co/khong cells below are not touched
                        // here.
                        if (checkcap2)
                        {
                            // The six co and khong cells of IV_1, IV_2 and IV_3 are treated as one
                            // required choice.
                            HTKKCMCCellInfo ma_ct06_dong7_ph_cap3 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/co"));
                            HTKKCMCCellInfo ma_ct06_dong8_ph_cap3 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/khong"));
                            HTKKCMCCellInfo ma_ct06_dong1_ph_cap3 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/co"));
                            HTKKCMCCellInfo ma_ct06_dong2_ph_cap3 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_2/khong"));
                            HTKKCMCCellInfo ma_ct06_dong1_cap2 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/co"));
                            HTKKCMCCellInfo ma_ct06_dong1_cap1 = infoSheet.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/khong"));
                            // None of the six cells is ticked, so all six are marked with E_88 and
                            // the level becomes 2.
                            if (!ConvertHelpers.ToBoolOrDefault(ma_ct06_dong7_ph_cap3.Value, false) && !ConvertHelpers.ToBoolOrDefault(ma_ct06_dong8_ph_cap3.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ma_ct06_dong1_ph_cap3.Value, false) && !ConvertHelpers.ToBoolOrDefault(ma_ct06_dong2_ph_cap3.Value, false)
                                && !ConvertHelpers.ToBoolOrDefault(ma_ct06_dong1_cap2.Value, false) && !ConvertHelpers.ToBoolOrDefault(ma_ct06_dong1_cap1.Value, false))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, ma_ct06_dong7_ph_cap3.CellTemplate.RowIndex - 1, ma_ct06_dong7_ph_cap3.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sheet, ma_ct06_dong8_ph_cap3.CellTemplate.RowIndex - 1, ma_ct06_dong8_ph_cap3.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sheet, ma_ct06_dong1_ph_cap3.CellTemplate.RowIndex - 1, ma_ct06_dong1_ph_cap3.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sheet, ma_ct06_dong2_ph_cap3.CellTemplate.RowIndex - 1, ma_ct06_dong2_ph_cap3.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sheet, ma_ct06_dong1_cap2.CellTemplate.RowIndex - 1, ma_ct06_dong1_cap2.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                HTKKFile.SetNodeBackGroundPink(sheet, ma_ct06_dong1_cap1.CellTemplate.RowIndex - 1, ma_ct06_dong1_cap1.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                warningLevel = 2;
                            }
                            else
                            {
                                // Ticking any one of the six clears the marks on all of them.
                                HTKKFile.RemoveValidate(sheet, ma_ct06_dong7_ph_cap3.CellTemplate.RowIndex - 1, ma_ct06_dong7_ph_cap3.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheet, ma_ct06_dong8_ph_cap3.CellTemplate.RowIndex - 1, ma_ct06_dong8_ph_cap3.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheet, ma_ct06_dong1_ph_cap3.CellTemplate.RowIndex - 1, ma_ct06_dong1_ph_cap3.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheet, ma_ct06_dong2_ph_cap3.CellTemplate.RowIndex - 1, ma_ct06_dong2_ph_cap3.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheet, ma_ct06_dong1_cap2.CellTemplate.RowIndex - 1, ma_ct06_dong1_cap2.CellTemplate.ColIndex - 1, true);
                                HTKKFile.RemoveValidate(sheet, ma_ct06_dong1_cap1.CellTemplate.RowIndex - 1, ma_ct06_dong1_cap1.CellTemplate.ColIndex - 1, true);
                            }
                        }

                        // Tables 9 to 11 have only one value rule, that column D must be filled.
                        for (int i = 9; i < 12; i++)
                        {
                            int startRowC = infoSheet.Tables[i].Location.DataLocationTemplateRowStart - 1;
                            // The same mapping from sheet row to list index is used as for tables
                            // 1 to 8.
                            while (startRowC < infoSheet.Tables[i].Location.DataLocationTemplateRowStart - 1 + infoSheet.Tables[i].RowsValues.Count)
                            {

                                string[] rowValueC = infoSheet.Tables[i].RowsValues[startRowC - infoSheet.Tables[i].Location.DataLocationTemplateRowStart + 1].RowValue.ToArray();
                                // HaveToValidateRow decides from the row's RowsInfo and values
                                // whether the row is exempt.
                                bool checkC17 = GeneralFunctions.HaveToValidateRow(infoSheet.Tables[i].RowsInfo, rowValueC);
                                if (!checkC17)
                                {
                                    // For table 9 with checkcap3 ticked, an exempt row is still
                                    // checked for D. In every other exempt case, D and V are
                                    // cleared and the row is skipped.
                                    if (!(checkcap3 && i == 9))
                                    {
                                        HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("D") - 1);
                                        HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("V") - 1);

                                        // The increment must come before continue, because the
                                        // loop advances only at its end. Without it the loop would
                                        // repeat the same row forever.
                                        startRowC++;
                                        continue;
                                    }

                                }

                                // This check reads the cell's displayed Text and Locked state from
                                // the sheet, not the stored row values. An empty D that is locked
                                // passes and is cleared.
                                if (string.IsNullOrEmpty(sheet.Cells[startRowC, HTKKFile.ColumnLettersToIndex("D") - 1].Text) && !sheet.Cells[startRowC, HTKKFile.ColumnLettersToIndex("D") - 1].Locked)
                                {
                                    // An empty, unlocked D is marked with E_29, and the level
                                    // becomes 2.
                                    HTKKFile.SetNodeBackGroundPink(sheet, startRowC, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                                    warningLevel = 2;
                                }
                                else
                                {
                                    // Column V is cleared here only for exempt rows. This loop
                                    // never marks it.
                                    HTKKFile.RemoveValidate(sheet, startRowC, HTKKFile.ColumnLettersToIndex("D") - 1);
                                }
                                startRowC++;
                            }
                        }
                    }
                    #endregion Phần C

                    // Level 2 turns the tab pink, 1 turns it yellow, and anything else turns it
                    // white. For example, a starting level of 1 from the dictionary, with every
                    // check passing, leaves the tab yellow.
                    if (warningLevel == 2)
                        winFpSpread.TabStrip[indexSheet].BackColor = System.Drawing.Color.Pink;
                    else if (warningLevel == 1)
                        winFpSpread.TabStrip[indexSheet].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[indexSheet].BackColor = System.Drawing.Color.White;

                }
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and not rethrown. Marks set
                // before the failure stay, and the tab colour is left unchanged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
