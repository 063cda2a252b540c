/*
 * Validates two appendix sheets of a spreadsheet tax form: the sheet at index 13 (checkPL3_8) and
 * the sheet at index 14 (checkPL3_9). Each method marks bad cells pink with a message looked up
 * from the sheet, and clears marks on cells that pass or on rows that need no validation. Each
 * starts from the warning level stored for its sheet in levelWarning and sets it to 2 on any
 * error. That level is held in a local and used only to colour the sheet's tab pink, yellow or
 * white. checkPL3_8 walks one table over fourteen fixed columns and then compares two totals;
 * checkPL3_9 walks every table on its sheet, checking header cells, row cells and a percentage
 * column that must sum to 100.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Business;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
{

#region private Functions
        /// <summary>
        /// Checks every data row of the table on sheet 13, then checks two totals against the rows
        /// and each other. Spread sheet 13 and ToKhaiInfo.SheetInfos[13] must describe the same
        /// sheet, since row positions come from the latter and cells are read from the former.
        /// </summary>
        private void checkPL3_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelW = 0;
                // If key 13 is missing, TryGetValue leaves levelW at 0. The level is only ever set
                // to 2 here, never lowered, so a stored 1 with no new errors still ends as a
                // yellow tab.
                levelWarning.TryGetValue(13, out levelW);
                bool haveValue = false;
                SheetView sheet = winFpSpread.Sheets[13];
                // A hidden sheet is neither validated nor recoloured, so its old marks and tab
                // colour stay as they were.
                if (sheet.Visible)
                {
                    // This is the number of rows beyond the first template row. The total row read
                    // further down is shifted by it, e.g. 3 rows give 2, moving base row 42 to 44.
                    var countAfterTable = ToKhaiInfo.SheetInfos[13].Tables[0].RowsValues.Count - 1;
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[13];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    // The template row start is 1-based; subtracting 1 gives the zero-based sheet
                    // row of the first data row, and row i of the table is read at startIndex + i.
                    var startIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;

                    HTKKCMCRowInfo rowInfo = tableInfo.RowsInfo;
                    // The column indexes fill arrTable slots in the order D, F, I, K, L, O, P, Q,
                    // R, S, U, W, Y, Z. HaveToValidateRow receives the array in that order
                    // together with rowInfo.
                    int D = HTKKFormater.GetColunmIndexByColumName("D");
                    int F = HTKKFormater.GetColunmIndexByColumName("F");
                    int I = HTKKFormater.GetColunmIndexByColumName("I");
                    int K = HTKKFormater.GetColunmIndexByColumName("K");
                    int L = HTKKFormater.GetColunmIndexByColumName("L");
                    int O = HTKKFormater.GetColunmIndexByColumName("O");
                    int P = HTKKFormater.GetColunmIndexByColumName("P");
                    int Q = HTKKFormater.GetColunmIndexByColumName("Q");
                    int R = HTKKFormater.GetColunmIndexByColumName("R");
                    int S = HTKKFormater.GetColunmIndexByColumName("S");
                    int U = HTKKFormater.GetColunmIndexByColumName("U");
                    int W = HTKKFormater.GetColunmIndexByColumName("W");
                    int Y = HTKKFormater.GetColunmIndexByColumName("Y");
                    int Z = HTKKFormater.GetColunmIndexByColumName("Z");

                    // One array is reused for every row; all fourteen slots are overwritten each
                    // pass, so no value carries over from the previous row.
                    string[] arrTable = new string[14];
                    for (int i = 0;i < tableInfo.RowsValues.Count;i++)
                    {
                        arrTable[0] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, D);
                        arrTable[1] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, F);
                        arrTable[2] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, I);
                        arrTable[3] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, K);
                        arrTable[4] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, L);
                        arrTable[5] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, O);
                        arrTable[6] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, P);
                        arrTable[7] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, Q);
                        arrTable[8] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, R);
                        arrTable[9] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, S);
                        arrTable[10] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, U);
                        arrTable[11] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, W);
                        arrTable[12] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, Y);
                        arrTable[13] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, Z);
                        // Rows that HaveToValidateRow rejects have marks cleared on all fourteen
                        // columns. A row that was filled and marked, then emptied, therefore loses
                        // its pink.
                        if (!GeneralFunctions.HaveToValidateRow(rowInfo, arrTable))
                        {
                            //Xóa trắng lỗi
                            HTKKFile.RemoveValidate(sheet, startIndex + i, F);
                            HTKKFile.RemoveValidate(sheet, startIndex + i, D);
                            HTKKFile.RemoveValidate(sheet, startIndex + i, I);
                            HTKKFile.RemoveValidate(sheet, startIndex + i, K);
                            HTKKFile.RemoveValidate(sheet, startIndex + i, L);
                            HTKKFile.RemoveValidate(sheet, startIndex + i, O);
                            HTKKFile.RemoveValidate(sheet, startIndex + i, P);
                            HTKKFile.RemoveValidate(sheet, startIndex + i, Q);
                            HTKKFile.RemoveValidate(sheet, startIndex + i, R);
                            HTKKFile.RemoveValidate(sheet, startIndex + i, S);
                            HTKKFile.RemoveValidate(sheet, startIndex + i, U);
                            HTKKFile.RemoveValidate(sheet, startIndex + i, W);
                            HTKKFile.RemoveValidate(sheet, startIndex + i, Y);
                            HTKKFile.RemoveValidate(sheet, startIndex + i, Z);
                        }
                        else
                        {
                            // Records that at least one row was validated; the K total check below
                            // uses it.
                            haveValue = true;

                            //Nếu mã số thuế không hợp lệ
                            if (!ValidateBase.CheckMaSoThue(arrTable[1]) && !string.IsNullOrEmpty(arrTable[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, startIndex + i, F, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_30")));
                                levelW = 2;
                            }
                            else HTKKFile.RemoveValidate(sheet, startIndex + i, F);
                            // Column D is required and is checked on its converted text in
                            // arrTable.
                            if (string.IsNullOrEmpty(arrTable[0]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, startIndex + i, D, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                levelW = 2;
                            }
                            else HTKKFile.RemoveValidate(sheet, startIndex + i, D);
                            if (String.IsNullOrEmpty(sheet.Cells[startIndex + i, I].Text))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, startIndex + i, I, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                levelW = 2;
                            }
                            else HTKKFile.RemoveValidate(sheet, startIndex + i, I);
                            if (String.IsNullOrEmpty(sheet.Cells[startIndex + i, K].Text))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, startIndex + i, K, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                levelW = 2;
                            }
                            else HTKKFile.RemoveValidate(sheet, startIndex + i, K);
                        }
                    }
                    // This reads the total at zero-based row 28 in column K, with the index from
                    // ColumnLettersToIndex reduced by 1. Unlike the U total below, this row is not
                    // shifted by countAfterTable.
                    double valueJ = ConvertHelpers.ConvertToDouble(sheet.Cells[28, HTKKFile.ColumnLettersToIndex("K") - 1].Value);

                    // A non-zero K total with no validated row is flagged E_104. For example, K =
                    // 500 with every row blank turns that cell pink.
                    if (valueJ != 0 && haveValue == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 28, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_104")));
                        levelW = 2;
                    }
                    else
                    {
                        // Otherwise the mark on that total is cleared, including when K is 0 or
                        // any row was filled.
                        HTKKFile.RemoveValidateBackGround(sheet, 28, HTKKFile.ColumnLettersToIndex("K") - 1);
                    }

                    // The U total sits at base row 42 plus the number of added table rows, so it
                    // tracks the table's growth.
                    double valueJ12 = ConvertHelpers.ConvertToDouble(sheet.Cells[42 + countAfterTable, HTKKFile.ColumnLettersToIndex("U") - 1].Value);
                    // U is flagged E_87 only when it is non-zero and differs from the K total. For
                    // example, K = 500 and U = 450 is flagged, while U = 0 always passes.
                    if (valueJ12 != valueJ && valueJ12 != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 42 + countAfterTable, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_87")));
                        levelW = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(sheet, 42 + countAfterTable, HTKKFile.ColumnLettersToIndex("U") - 1);
                    }

                    // Level 2 colours the tab pink, 1 yellow, anything else white; this is the
                    // only place the computed level is used.
                    if (levelW == 2) winFpSpread.TabStrip[13].BackColor = Color.Pink;
                    else if (levelW == 1) winFpSpread.TabStrip[13].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[13].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged under the method name and not rethrown. Marks set before
                // the failure stay, and the tab colour is not updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates every table on sheet 14. For each table it checks the header cells and data
        /// rows, requires the row percentages in cell 4 to sum to 100, and clears marks where
        /// nothing was entered.
        /// </summary>
        private void checkPL3_9(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelW = 0;
                // Same level handling as sheet 13: a missing key 14 gives 0, and the level is only
                // ever raised to 2 here.
                levelWarning.TryGetValue(14, out levelW);
                SheetView sheet = winFpSpread.Sheets[14];
                if (sheet.Visible)
                {
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[14];
                    List<HTKKCMCTableInfo> listTable = sheetInfo.Tables;
                    // With no tables nothing is validated, but the tab is still coloured from the
                    // stored level.
                    if (listTable.Count > 0)
                    {
                        // The first table's header is used as the template for
                        // HaveToValidateHeaderRow for every table in the loop.
                        HTKKCMCStaticOfTable headerTable = listTable[0].Header;

                        // Slots 0, 3, 6 and 7 hold fixed default values from the first table's
                        // header. Slots 1, 2, 4 and 5 are read from each table's own header cells
                        // inside the loop.
                        string[] arrHead = new string[8];
                        string msgUntil3 = listTable[0].Header.StaticCells[0].DefaultValue;
                        string msgUntil6 = listTable[0].Header.StaticCells[3].DefaultValue;
                        string msgUntil9 = listTable[0].Header.StaticCells[6].DefaultValue;
                        string msgUntil10 = listTable[0].Header.StaticCells[7].DefaultValue;
                        arrHead[0] = msgUntil3;
                        arrHead[3] = msgUntil6;
                        arrHead[6] = msgUntil9;
                        arrHead[7] = msgUntil10;

                        // Slots 0 and 7 stay as row-template defaults. Slot 6 starts as a default
                        // but is overwritten with cell text for every row, and slots 1 to 6 are
                        // read per row.
                        string[] arrTable = new string[8];
                        string msgUntil12 = listTable[0].RowsInfo.Cells[0].DefaultValue;
                        string msgUntil15 = listTable[0].RowsInfo.Cells[6].DefaultValue;
                        string msgUntil16 = listTable[0].RowsInfo.Cells[7].DefaultValue;
                        arrTable[0] = msgUntil12;
                        arrTable[6] = msgUntil15;
                        arrTable[7] = msgUntil16;

                        // Both instances are replaced by the current table's header and row info
                        // on the first pass.
                        HTKKCMCStaticOfTable headerInfo = new HTKKCMCStaticOfTable();
                        HTKKCMCRowInfo rowInfo = new HTKKCMCRowInfo();
                        int startIndex = 0;
                        for (int j = 0;j < listTable.Count;j++)
                        {
                            headerInfo = listTable[j].Header;
                            rowInfo = listTable[j].RowsInfo;
                            startIndex = listTable[j].Location.DataLocationTemplateRowStart - 1;

                            // Header cells 1 and 2 are read as displayed Text, while 4 and 5 go
                            // through ConvertCellValueToText. Their positions come from the
                            // template's 1-based row and column, minus 1.
                            arrHead[1] = sheet.Cells[headerInfo.StaticCells[1].CellTemplate.RowIndex - 1, headerInfo.StaticCells[1].CellTemplate.ColIndex - 1].Text;
                            arrHead[2] = sheet.Cells[headerInfo.StaticCells[2].CellTemplate.RowIndex - 1, headerInfo.StaticCells[2].CellTemplate.ColIndex - 1].Text;
                            arrHead[4] = ConvertHelpers.ConvertCellValueToText(sheet, headerInfo.StaticCells[4].CellTemplate.RowIndex - 1, headerInfo.StaticCells[4].CellTemplate.ColIndex - 1);
                            arrHead[5] = ConvertHelpers.ConvertCellValueToText(sheet, headerInfo.StaticCells[5].CellTemplate.RowIndex - 1, headerInfo.StaticCells[5].CellTemplate.ColIndex - 1);
                            // True when this table's header has been filled in enough to need
                            // validation.
                            bool valueTable1 = GeneralFunctions.HaveToValidateHeaderRow(headerTable, arrHead);
                            // Reset for each table, so each table's rows and its cell 4
                            // percentages are judged on their own.
                            bool valueTable = false;
                            decimal sumK = 0;
                            for (int i = 0;i < listTable[j].RowsValues.Count;i++)
                            {
                                arrTable[1] = sheet.Cells[startIndex + i, rowInfo.Cells[1].CellTemplate.ColIndex - 1].Text;
                                arrTable[2] = sheet.Cells[startIndex + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1].Text;
                                arrTable[3] = sheet.Cells[startIndex + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1].Text;
                                arrTable[4] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1);
                                arrTable[5] = ConvertHelpers.ConvertCellValueToText(sheet, startIndex + i, rowInfo.Cells[5].CellTemplate.ColIndex - 1);
                                arrTable[6] = sheet.Cells[startIndex + i, rowInfo.Cells[6].CellTemplate.ColIndex - 1].Text;
                                // A hidden row never counts as filled, whatever its cells hold.
                                bool datatable = sheet.Cells[startIndex + i, rowInfo.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;
                                // There are three outcomes. A visible row that needs validation
                                // sets valueTable and is checked below. Under a filled header,
                                // other rows have their marks cleared but still fall through to
                                // the checks, so a blank row there is flagged for missing cells 3
                                // and 5. Otherwise marks are cleared and the row is skipped.
                                if (GeneralFunctions.HaveToValidateRow(rowInfo, arrTable) && datatable)
                                {
                                    valueTable = true;
                                }
                                else if (valueTable1)
                                {
                                    HTKKFile.RemoveValidate(sheet, startIndex + i, rowInfo.Cells[1].CellTemplate.ColIndex - 1);
                                    HTKKFile.RemoveValidate(sheet, startIndex + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1);
                                    HTKKFile.RemoveValidate(sheet, startIndex + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1);
                                    HTKKFile.RemoveValidate(sheet, startIndex + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1);
                                    HTKKFile.RemoveValidate(sheet, startIndex + i, rowInfo.Cells[6].CellTemplate.ColIndex - 1);
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheet, startIndex + i, rowInfo.Cells[1].CellTemplate.ColIndex - 1);
                                    HTKKFile.RemoveValidate(sheet, startIndex + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1);
                                    HTKKFile.RemoveValidate(sheet, startIndex + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1);
                                    HTKKFile.RemoveValidate(sheet, startIndex + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1);
                                    HTKKFile.RemoveValidateBackGround(sheet, startIndex + i, rowInfo.Cells[5].CellTemplate.ColIndex - 1);
                                    continue;
                                }

                                // Cell 3 is required.
                                if (string.IsNullOrEmpty(arrTable[3]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, startIndex + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                    levelW = 2;
                                }
                                else HTKKFile.RemoveValidate(sheet, startIndex + i, rowInfo.Cells[3].CellTemplate.ColIndex - 1);
                                // Cell 2 is an optional tax code: only a non-empty value that
                                // fails CheckMaSoThue is flagged, with E_89.
                                if (!ValidateBase.CheckMaSoThue(arrTable[2]) && !string.IsNullOrEmpty(arrTable[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, startIndex + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_89")));
                                    levelW = 2;
                                }
                                else HTKKFile.RemoveValidate(sheet, startIndex + i, rowInfo.Cells[2].CellTemplate.ColIndex - 1);
                                // Every row that reaches this point adds its cell 4 value to the
                                // table total; rows skipped by continue add nothing.
                                sumK = sumK + Convert.ToDecimal(ConvertHelpers.ConvertToDouble(arrTable[4]));

                                // Cell 5 counts as missing when empty or still equal to its
                                // template default.
                                if (arrTable[5] == rowInfo.Cells[5].DefaultValue || string.IsNullOrEmpty(arrTable[5]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, startIndex + i, rowInfo.Cells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                    levelW = 2;
                                }
                                else HTKKFile.RemoveValidateBackGround(sheet, startIndex + i, rowInfo.Cells[5].CellTemplate.ColIndex - 1);
                            }
                            // When neither the header nor any row was filled, the table is treated
                            // as unused and its header marks on cells 1, 2 and 5 are cleared.
                            if (valueTable == false && valueTable1 == false)
                            {
                                HTKKFile.RemoveValidate(sheet, headerInfo.StaticCells[1].CellTemplate.RowIndex - 1, headerInfo.StaticCells[1].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sheet, headerInfo.StaticCells[2].CellTemplate.RowIndex - 1, headerInfo.StaticCells[2].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sheet, headerInfo.StaticCells[5].CellTemplate.RowIndex - 1, headerInfo.StaticCells[5].CellTemplate.ColIndex - 1);
                            }
                            else
                            {
                                // This compares the decimal sum exactly with 100. For example,
                                // rows of 60 and 40 pass, while 60 and 30 put E_107 on cell 4 of
                                // every row in the table, blank rows included.
                                if (sumK != 100)
                                {
                                    for (int i = 0;i < listTable[j].RowsValues.Count;i++)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, startIndex + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_107")));
                                        levelW = 2;
                                    }
                                }
                                else
                                {
                                    for (int i = 0;i < listTable[j].RowsValues.Count;i++)
                                    {
                                        HTKKFile.RemoveValidate(sheet, startIndex + i, rowInfo.Cells[4].CellTemplate.ColIndex - 1);
                                    }
                                }

                                // Header cell 1 is required.
                                if (string.IsNullOrEmpty(arrHead[1]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, headerInfo.StaticCells[1].CellTemplate.RowIndex - 1, headerInfo.StaticCells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                    levelW = 2;
                                }
                                else HTKKFile.RemoveValidate(sheet, headerInfo.StaticCells[1].CellTemplate.RowIndex - 1, headerInfo.StaticCells[1].CellTemplate.ColIndex - 1);

                                // Header cell 2 is an optional tax code, flagged E_89 only when
                                // non-empty and invalid.
                                if (!ValidateBase.CheckMaSoThue(arrHead[2]) && !string.IsNullOrEmpty(arrHead[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, headerInfo.StaticCells[2].CellTemplate.RowIndex - 1, headerInfo.StaticCells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_89")));
                                    levelW = 2;
                                }
                                else HTKKFile.RemoveValidate(sheet, headerInfo.StaticCells[2].CellTemplate.RowIndex - 1, headerInfo.StaticCells[2].CellTemplate.ColIndex - 1);

                                // Header cell 5 counts as missing when empty or still equal to its
                                // template default.
                                if (arrHead[5] == headerInfo.StaticCells[5].DefaultValue || string.IsNullOrEmpty(arrHead[5]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, headerInfo.StaticCells[5].CellTemplate.RowIndex - 1, headerInfo.StaticCells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                    levelW = 2;
                                }
                                else HTKKFile.RemoveValidate(sheet, headerInfo.StaticCells[5].CellTemplate.RowIndex - 1, headerInfo.StaticCells[5].CellTemplate.ColIndex - 1);
                            }
                        }
                    }
                    // The tab colour comes from the final level: 2 pink, 1 yellow, otherwise
                    // white.
                    if (levelW == 2) winFpSpread.TabStrip[14].BackColor = Color.Pink;
                    else if (levelW == 1) winFpSpread.TabStrip[14].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[14].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so marks made before the failure remain and
                // the tab colour is left unchanged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
#endregion
}
}
