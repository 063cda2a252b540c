/*
 * Validates three appendix sheets of a spreadsheet-based tax form and colours each sheet's tab by
 * severity: 0 is no error, 1 a warning and 2 an error. Each method reads the sheet's starting
 * level from the shared levelWarning dictionary and does nothing if the sheet is hidden. It then
 * walks the rows of the sheet's first table as described by ToKhaiInfo, clearing the marks of rows
 * that need no validation and checking the others, marking failed cells pink with a message. The
 * later two methods also check total cells. Inside a method the level is only ever raised to 2 and
 * is never written back to the dictionary. Exceptions are logged and swallowed, leaving earlier
 * marks in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public partial class CorporateIncomeTax03Form
    {
        /// <summary>
        /// sheet16 : [14]
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        private void checkPL3_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Any exception raised while reading the sheet or the form description is caught below
            // and logged, not rethrown.
            try
            {
                int warningLevel = 0; // 0 là ko lỗi, 1 là cảnh báo, 2 là lỗi
                // If key 15 is absent, TryGetValue sets warningLevel to 0, so the tab ends white.
                // This method adds no errors of its own, so the final colour is just the level the
                // dictionary already held.
                levelWarning.TryGetValue(15, out warningLevel);
                bool dataInSheet = false;

                // Sheet index 15 must stay in step with dictionary key 15, SheetInfos[15] and
                // TabStrip[15]; all four address the same appendix.
                SheetView v_sheet = winFpSpread.Sheets[15];

                // A hidden sheet is skipped entirely, including the tab colour update.
                if (v_sheet.Visible)
                {
                    HTKKCMCSheetInfo v_sheetIn = ToKhaiInfo.SheetInfos[15];
                    // sheetInfo PL3-2
                    HTKKCMCTableInfo v_tableInfo = v_sheetIn.Tables[0];
                    // table chung
                    int dataLocationTemplateRowStart = v_tableInfo.Location.DataLocationTemplateRowStart - 1;
                    // data row start
                    HTKKCMCRowInfo v_rowInfo = v_tableInfo.RowsInfo;


                    // Table row i sits at the stored template row start minus one, plus i; for
                    // example, a stored start of 20 puts row 0 at index 19 and row 2 at index 21.
                    for (int i = 0; i < v_tableInfo.RowsValues.Count; i++)
                    {
                        // Unlike the other two checks, this one takes the row values from the
                        // stored RowsValues model rather than reading them from the live sheet
                        // cells.
                        string[] strRowValue = v_tableInfo.RowsValues[i].RowValue.ToArray();
                        // HaveToValidateRow decides from the row description and the row's values
                        // whether the row needs checking at all.
                        bool haveToValidateRow = GeneralFunctions.HaveToValidateRow(v_rowInfo, strRowValue);
                        if (!haveToValidateRow)
                        {
                            // Only the T-column cell of a skipped row is cleared; rows that do
                            // need validation get no further cell checks in this method.
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                        }
                        else
                        {
                            dataInSheet = true;
                        }
                    }

                    // thay đổi tên tab
                    if (warningLevel == 2) // hiển thị màu hồng ở tab
                        winFpSpread.TabStrip[15].BackColor = Color.Pink;
                    else if (warningLevel == 1) // hiển thị màu vàng ở tab
                        winFpSpread.TabStrip[15].BackColor = Color.Yellow;
                    else // hiển thị màu trắng
                        winFpSpread.TabStrip[15].BackColor = Color.White;

                }
            }
            catch (Exception ex)
            {
                // Logs under the current method's name; nothing is rethrown, so the caller sees no
                // failure and the tab keeps its previous colour.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// 09/DNNT: số 4735/QT-CNTT ngày 17/08/2015 [17]
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        private void checkPL3_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Every row of the first table that needs validation must have at least one of the
            // thirteen flag columns U to AG set. The M and Y totals, at row 45 and in every row of
            // the sheet's further tables, must not be negative.
            try
            {
                int warningLevel = 0; // 0 là ko lỗi, 1 là cảnh báo, 2 là lỗi
                // Starts from the level stored under key 12, or 0 if the key is missing; the
                // checks below can only raise it to 2.
                levelWarning.TryGetValue(12, out warningLevel);

                // Sheet 12 pairs with SheetInfos[12] and TabStrip[12]; changing one index means
                // changing all of them.
                SheetView v_sheet = winFpSpread.Sheets[12];

                if (v_sheet.Visible)
                {
                    HTKKCMCSheetInfo v_sheetIn = ToKhaiInfo.SheetInfos[12]; // sheetInfo PL3-7
                    HTKKCMCTableInfo v_tableInfo = v_sheetIn.Tables[0]; // table chung
                    int dataLocationTemplateRowStart = v_tableInfo.Location.DataLocationTemplateRowStart - 1; // data row start

                    HTKKCMCRowInfo v_rowInfo = v_tableInfo.RowsInfo;

                    int colWordA = HTKKFormater.GetColunmIndexByColumName("D");

                    int colWordB = HTKKFormater.GetColunmIndexByColumName("I");

                    int colWordC = HTKKFormater.GetColunmIndexByColumName("O");

                    // U through AG are thirteen consecutive flag columns whose texts fill slots 3
                    // to 15 of the row array.
                    int colWordK =HTKKFormater.GetColunmIndexByColumName("U");
                    int colWordKK =HTKKFormater.GetColunmIndexByColumName("V");
                    int colWordKKK = HTKKFormater.GetColunmIndexByColumName("W");
                    int colWordO =HTKKFormater.GetColunmIndexByColumName("X");
                    int colWordOO =HTKKFormater.GetColunmIndexByColumName("Y");
                    int colWordOOO =HTKKFormater.GetColunmIndexByColumName("Z");
                    int colWordS =HTKKFormater.GetColunmIndexByColumName("AA");
                    int colWordSS =HTKKFormater.GetColunmIndexByColumName("AB");
                    int colWordSSS =HTKKFormater.GetColunmIndexByColumName("AC");
                    int colWordT =HTKKFormater.GetColunmIndexByColumName("AD");
                    int colWordTT =HTKKFormater.GetColunmIndexByColumName("AE");
                    int colWordTTT =HTKKFormater.GetColunmIndexByColumName("AF");
                    int colWordW =HTKKFormater.GetColunmIndexByColumName("AG");

                    // One sixteen-slot array is reused for every row. Every slot is overwritten on
                    // each pass, so no value carries over from the previous row. Slot order is D,
                    // I, O, then U to AG.
                    string[] strRowValue = new string[16];

                    for (int i = 0; i < v_tableInfo.RowsValues.Count; i++)
                    {
                        strRowValue[0] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordA);
                        strRowValue[1] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordB);
                        strRowValue[2] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordC);

                        strRowValue[3] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordK);
                        strRowValue[4] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordKK);
                        strRowValue[5] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordKKK);
                        strRowValue[6] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordO);
                        strRowValue[7] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordOO);
                        strRowValue[8] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordOOO);
                        strRowValue[9] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordS);
                        strRowValue[10] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordSS);
                        strRowValue[11] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordSSS);
                        strRowValue[12] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordT);
                        strRowValue[13] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordTT);
                        strRowValue[14] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordTTT);
                        strRowValue[15] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordW);

                        // Here the decision is made on values read live from the sheet, in the
                        // slot order filled above.
                        bool haveToValidateRow = GeneralFunctions.HaveToValidateRow(v_rowInfo, strRowValue);
                        if (!haveToValidateRow)
                        {
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordC, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordK, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordKK, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordKKK, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordO, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordOO, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordOOO, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordS, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordSS, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordSSS, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordT, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordTT, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordTTT, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordW, false);
                        }
                        else
                        {
                            // isLotteryAddend becomes true when any slot from 3 upward holds
                            // exactly "True", compared ordinally and case-sensitively. Flags of
                            // "False", "True", "False" give true; all "False" or all empty give
                            // false.
                            bool isLotteryAddend = false;
                            // Check list quà tặng
                            for (int j = 3; j < strRowValue.Length; j++)
                            {
                                if (strRowValue[j].Equals("True")) isLotteryAddend = true;
                            }

                            // With no flag set, every flag cell in the row gets the E_38 message,
                            // so the whole group shows as the error rather than a single cell.
                            if (!isLotteryAddend)
                            {
                                // message.00108	Quà tặng phải thuộc các loại quà tặng nêu trên
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordK, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordKK, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordKKK, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordO, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordOO, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordOOO, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordS, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordSS, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordSSS, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordT, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordTT, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordTTT, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_38")));
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordW, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_38")));

                                // Raises the sheet to error level; nothing later in this method
                                // lowers it.
                                warningLevel = 2;
                            }
                            else
                            {
                                // Once at least one flag is set, all thirteen flag cells are
                                // cleared, so marks left by an earlier run disappear.
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordK, false);
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordKK, false);
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordKKK, false);
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordO, false);
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordOO, false);
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordOOO, false);
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordS, false);
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordSS, false);
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordSSS, false);
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordT, false);
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordTT, false);
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordTTT, false);
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordW, false);
                            }
                        }
                    }

                    // check điều kiện tổng của excel
                    double totalCHeader = ConvertHelpers.ConvertToDouble(v_sheet.Cells[45, HTKKFile.ColumnLettersToIndex("M") - 1].Value);
                    // Both totals come from the fixed row index 45, which does not move with the
                    // first table's row count, unlike the tax total row in checkPL3_8.
                    double totalCEnd = ConvertHelpers.ConvertToDouble(v_sheet.Cells[45, HTKKFile.ColumnLettersToIndex("Y") - 1].Value);
                    // A negative M total is marked with E_56 and sets level 2. Zero or positive
                    // takes the else branch and clears the cell, so a corrected value loses its
                    // mark on the next run.
                    if (totalCHeader < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(v_sheet, 45, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_56")));
                        warningLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(v_sheet, 45, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                    }
                    // Same rule for the Y total with message E_70; for example, -5 marks the cell
                    // and 0 clears it.
                    if (totalCEnd < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(v_sheet, 45, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_70")));
                        warningLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(v_sheet, 45, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                    }


                    // check công thức thẻ 
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[12].Tables.Count; i++)
                    {
                        // Tables from index 1 onward are checked. Each table's row start is
                        // shifted down by one, as for table 0, and each of its rows is tested in
                        // column M.
                        int row = ToKhaiInfo.SheetInfos[12].Tables[i].Location.DataLocationTemplateRowStart - 1;
                        int rowCount = ToKhaiInfo.SheetInfos[12].Tables[i].RowsValues.Count;
                        for (int j = 0; j < rowCount; j++)
                        {
                            double totalCHeader_card = ConvertHelpers.ConvertToDouble(v_sheet.Cells[j + row, HTKKFile.ColumnLettersToIndex("M") - 1].Value);
                            // A negative card total in column M is marked with E_56. Otherwise the
                            // cell is cleared, so each M cell ends in a state that reflects its
                            // current value.
                            if (totalCHeader_card < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(v_sheet, j + row, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_56")));
                                warningLevel = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(v_sheet, j + row, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                            }
                        }
                    }

                    // check công thức thẻ 
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[12].Tables.Count; i++)
                    {
                        // A second pass over the same tables checks column Y with message E_70.
                        // Because M and Y are split across two passes, each cell is marked or
                        // cleared by exactly one check.
                        int row = ToKhaiInfo.SheetInfos[12].Tables[i].Location.DataLocationTemplateRowStart - 1;
                        int rowCount = ToKhaiInfo.SheetInfos[12].Tables[i].RowsValues.Count;
                        for (int j = 0; j < rowCount; j++)
                        {
                            // The same negative-is-error rule as the fixed Y total, applied per
                            // row of each further table.
                            double totalCEnd_card = ConvertHelpers.ConvertToDouble(v_sheet.Cells[j + row, HTKKFile.ColumnLettersToIndex("Y") - 1].Value);
                            if (totalCEnd_card < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(v_sheet, j + row, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_70")));
                                warningLevel = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(v_sheet, j + row, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                            }
                        }
                    }

                    // thay đổi tên tab
                    if (warningLevel == 2) // hiển thị màu hồng ở tab
                        winFpSpread.TabStrip[12].BackColor = Color.Pink;
                    else if (warningLevel == 1) // hiển thị màu vàng ở tab
                        winFpSpread.TabStrip[12].BackColor = Color.Yellow;
                    else // hiển thị màu trắng
                        winFpSpread.TabStrip[12].BackColor = Color.White;

                }
            }
            catch (Exception ex)
            {
                // Logs under the current method's name. Marks already set before the exception
                // stay on the sheet, and the tab colour is not updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// 04/TNDN: số 4735/QT-CNTT ngày 17/08/2015 [13]
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        private void checkPL3_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0; // 0 là ko lỗi, 1 là cảnh báo, 2 là lỗi
                // Starts from the level stored under key 13, or 0 if missing; only the checks
                // below can raise it.
                levelWarning.TryGetValue(13, out warningLevel);
                // Stays false unless some row needs validation, so an empty first table leaves it
                // false.
                bool dataInSheet = false;

                SheetView v_sheet = winFpSpread.Sheets[13];

                if (v_sheet.Visible)
                {

                    // Holds the first table's row count minus one and offsets the tax total row
                    // used below. Three rows give 2, putting that total at row index 44; an empty
                    // table gives -1 and row 41.
                    int isLR9Exists = ToKhaiInfo.SheetInfos[13].Tables[0].RowsValues.Count - 1; // row count
                    HTKKCMCSheetInfo v_sheetIn = ToKhaiInfo.SheetInfos[13]; // sheetInfo PL3-8
                    HTKKCMCTableInfo v_tableInfo = v_sheetIn.Tables[0]; // table chung
                    int dataLocationTemplateRowStart = v_tableInfo.Location.DataLocationTemplateRowStart - 1; // data row start

                    HTKKCMCRowInfo v_rowInfo = v_tableInfo.RowsInfo;
                    int colWordA = HTKKFormater.GetColunmIndexByColumName("D");
                    int colWordF = HTKKFormater.GetColunmIndexByColumName("F");
                    int colWordI = HTKKFormater.GetColunmIndexByColumName("I");

                    int colWordK = HTKKFormater.GetColunmIndexByColumName("K");
                    int colWordL = HTKKFormater.GetColunmIndexByColumName("L");
                    int colWordO = HTKKFormater.GetColunmIndexByColumName("O");
                    int colWordP = HTKKFormater.GetColunmIndexByColumName("P");
                    int colWordQ = HTKKFormater.GetColunmIndexByColumName("Q");
                    int colWordR = HTKKFormater.GetColunmIndexByColumName("R");
                    int colWordS = HTKKFormater.GetColunmIndexByColumName("S");
                    int colWordU = HTKKFormater.GetColunmIndexByColumName("U");
                    int colWordW = HTKKFormater.GetColunmIndexByColumName("W");
                    int colWordY = HTKKFormater.GetColunmIndexByColumName("Y");
                    int colWordZ = HTKKFormater.GetColunmIndexByColumName("Z");

                    // Fourteen slots in the order D, F, I, K, L, O, P, Q, R, S, U, W, Y, Z. The
                    // checks below read slot 0 as the name cell and slot 1 as the tax code cell,
                    // so reordering the reads changes what is checked.
                    string[] strRowValue = new string[14];

                    for (int i = 0; i < v_tableInfo.RowsValues.Count; i++)
                    {
                        strRowValue[0] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordA);
                        strRowValue[1] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordF);
                        strRowValue[2] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordI);
                        strRowValue[3] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordK);
                        strRowValue[4] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordL);

                        strRowValue[5] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordO);
                        strRowValue[6] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordP);
                        strRowValue[7] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordQ);
                        strRowValue[8] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordR);
                        strRowValue[9] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordS);
                        strRowValue[10] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordU);

                        strRowValue[11] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordW);

                        strRowValue[12] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordY);
                        strRowValue[13] = ConvertHelpers.ConvertCellValueToText(v_sheet, dataLocationTemplateRowStart + i, colWordZ);

                        // The decision uses values read live from the sheet for this row.
                        bool haveToValidateRow = GeneralFunctions.HaveToValidateRow(v_rowInfo, strRowValue);
                        if (!haveToValidateRow)
                        {
                            // A skipped row clears all fourteen columns, removing marks that the
                            // checks below may have set on an earlier run.
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordF, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordA, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordI, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordK, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordL, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordO, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordP, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordQ, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordR, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordS, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordU, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordW, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordY, false);
                            HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordZ, false);
                        }
                        else
                        {
                            // Marks the sheet as holding rows that need validation. The row-28
                            // total check relies on this, so the row loop must run before it.
                            dataInSheet = true; // có dữ liệu
                            // message.00081	Mã số thuế không hợp lệ
                            if (!ValidateBase.CheckMaSoThue(strRowValue[1]) && !String.IsNullOrEmpty(strRowValue[1]))
                            {
                                // Reached only when the code is non-empty and CheckMaSoThue
                                // rejects it; an empty tax code falls to the else branch and is
                                // cleared.
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordF, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_30")));
                                warningLevel = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordF, false);

                            // de.00024	Tên người phụ thuộc (KH)
                            if (String.IsNullOrEmpty(strRowValue[0]))
                            {
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordA, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_88")));
                                warningLevel = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordA, false);

                            // de.00130	Từ tháng
                            if (String.IsNullOrEmpty(v_sheet.Cells[dataLocationTemplateRowStart + i, colWordI].Text))
                            {
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordI, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_88")));
                                warningLevel = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordI, false);

                            // de.00130	Đến tháng
                            if (String.IsNullOrEmpty(v_sheet.Cells[dataLocationTemplateRowStart + i, colWordK].Text))
                            {
                                // K is tested the same way as I, with the same E_88 message.
                                HTKKFile.SetNodeBackGroundPink(v_sheet, dataLocationTemplateRowStart + i, colWordK, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_88")));
                                warningLevel = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(v_sheet, dataLocationTemplateRowStart + i, colWordK, false);

                        }
                    }

                    // check điều kiện với total 
                    double total = ConvertHelpers.ConvertToDouble(v_sheet.Cells[28, HTKKFile.ColumnLettersToIndex("K") - 1].Value);
                    // A non-zero total with no row needing validation is an error, E_104. A total
                    // of 500 with every row skipped is marked; a total of 0 is cleared whatever
                    // the rows hold.
                    if (total != 0 && !dataInSheet)
                    {
                        HTKKFile.SetNodeBackGroundPink(v_sheet, 28, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_104")));
                        warningLevel = 2;
                    }
                    else
                    {
                        // This clears with RemoveValidateBackGround rather than RemoveValidate.
                        HTKKFile.RemoveValidateBackGround(v_sheet, 28, HTKKFile.ColumnLettersToIndex("K") - 1);
                    }
                    // check điều kiện với total 
                    double totalTax = ConvertHelpers.ConvertToDouble(v_sheet.Cells[42 + isLR9Exists, HTKKFile.ColumnLettersToIndex("U") - 1].Value);
                    // The U cell at row 42 plus the offset must equal the K total unless it is
                    // zero, and the comparison is exact on doubles. With total 500, a tax of 300
                    // is marked with E_87, while 500 or 0 is cleared.
                    if (totalTax != total && totalTax != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(v_sheet, 42 + isLR9Exists, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(v_sheet, GeneralFunctions.ArrayCellId("E_87")));
                        warningLevel = 2;
                    }
                    else
                    {
                        // The tax cell is also cleared with RemoveValidateBackGround, matching the
                        // row-28 total above.
                        HTKKFile.RemoveValidateBackGround(v_sheet, 42 + isLR9Exists, HTKKFile.ColumnLettersToIndex("U") - 1);
                    }


                    // thay đổi tên tab
                    if (warningLevel == 2) // hiển thị màu hồng ở tab
                        winFpSpread.TabStrip[13].BackColor = Color.Pink;
                    else if (warningLevel == 1) // hiển thị màu vàng ở tab
                        winFpSpread.TabStrip[13].BackColor = Color.Yellow;
                    else // hiển thị màu trắng
                        winFpSpread.TabStrip[13].BackColor = Color.White;

                }
            }
            catch (Exception ex)
            {
                // Logs under the current method's name and swallows the exception. Cells marked
                // before the failure keep their marks, and the tab colour is not updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
