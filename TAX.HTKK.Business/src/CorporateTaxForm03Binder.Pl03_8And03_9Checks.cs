/*
 * Validates two appendix sheets of a corporate tax declaration shown in a FarPoint spread: sheet
 * index 13 in checkPL3_8 and sheet index 14 in checkPL3_9. Each method reads cell text and
 * decides, row by row, whether that row counts as filled in. It marks failing cells pink with a
 * message looked up by error code, and clears marks on cells that pass or on rows that are
 * skipped. Cell positions come from the declaration's table templates, whose 1-based row and
 * column indices are shifted to the spread's 0-based ones. Each method starts its warning level
 * from its sheet's levelWarning entry, raises it to 2 on any error, and then colors that sheet's
 * tab.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
        #region Kiem tra Bang ke cac khoan chuyen phat vuot muc qui dinh
        /// <summary>
        /// Kiem tra Bang ke cac khoan chuyen phat vuot muc qui dinh
        /// </summary>
        /// <param name="winFpSpread">View hiện tại</param>
        /// <param name="ToKhaiInfo">Tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Kì kê khai</param>
        private void checkPL3_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Everything runs inside one try. If an exception is thrown midway, the cells marked
            // so far stay as they are and the tab color update is skipped; the exception is only
            // logged.
            try
            {
                int hinhThucCanhBao = 0;
                // TryGetValue writes 0 when key 13 is absent, so a missing entry means no warning.
                // This method can only raise the level to 2, never lower it, so a level of 1 from
                // the dictionary still makes the tab yellow when nothing fails here. The local
                // value is not written back into levelWarning.
                levelWarning.TryGetValue(13, out hinhThucCanhBao);

                // Set to true once any data row passes HaveToValidateRow. It feeds the total check
                // at row 28, which complains about a nonzero total only when no row was checked.
                bool flag = false;
                var currentSheet = winFpSpread.Sheets[13];
                // When the sheet is hidden, nothing is checked and the tab color is left as it
                // was.
                if (currentSheet.Visible)
                {
                    // Number of data rows minus one, used to find the footer total below the
                    // table. With 1 data row it is 0 and the total is read from row 42; with 3
                    // data rows it is read from row 44.
                    var totalRow = ToKhaiInfo.SheetInfos[13].Tables[0].RowsValues.Count - 1;
                    var sheet = ToKhaiInfo.SheetInfos[13];
                    var table = sheet.Tables[0];

                    // The template row start is 1-based, so subtracting 1 gives the 0-based spread
                    // row of the first data row. Data row i then sits at rowOfsetFirstRow1 + i.
                    var rowOfsetFirstRow1 = table.Location.DataLocationTemplateRowStart - 1;

                    var row = table.RowsInfo;

                    // Spread column indices of the 14 columns read below, D through Z. The order
                    // here fixes the slot each column takes in stravalue, and so the order in
                    // which HaveToValidateRow compares them against the row template.
                    var intyen = HTKKFormater.GetColunmIndexByColumName("D");
                    var intB22 = HTKKFormater.GetColunmIndexByColumName("F");
                    var intB26 = HTKKFormater.GetColunmIndexByColumName("I");
                    var intB27 = HTKKFormater.GetColunmIndexByColumName("K");
                    var intB28 = HTKKFormater.GetColunmIndexByColumName("L");
                    var intB29 = HTKKFormater.GetColunmIndexByColumName("O");
                    var intB30 = HTKKFormater.GetColunmIndexByColumName("P");
                    var intB31 = HTKKFormater.GetColunmIndexByColumName("Q");
                    var intB32 = HTKKFormater.GetColunmIndexByColumName("R");
                    var intB33 = HTKKFormater.GetColunmIndexByColumName("S");
                    var intB34 = HTKKFormater.GetColunmIndexByColumName("U");
                    var intB35 = HTKKFormater.GetColunmIndexByColumName("W");
                    var intB36 = HTKKFormater.GetColunmIndexByColumName("Y");
                    var intB3 = HTKKFormater.GetColunmIndexByColumName("Z");

                    // One 14-slot buffer is reused for every row. Every slot is overwritten on
                    // each pass, so nothing carries over from the previous row.
                    var stravalue = new string[14];
                    for (var i = 0; i < table.RowsValues.Count; i++)
                    {
                        stravalue[0] = ConvertHelpers.ConvertCellValueToText(currentSheet, rowOfsetFirstRow1 + i, intyen);
                        stravalue[1] = ConvertHelpers.ConvertCellValueToText(currentSheet, rowOfsetFirstRow1 + i, intB22);
                        stravalue[2] = ConvertHelpers.ConvertCellValueToText(currentSheet, rowOfsetFirstRow1 + i, intB26);
                        stravalue[3] = ConvertHelpers.ConvertCellValueToText(currentSheet, rowOfsetFirstRow1 + i, intB27);
                        stravalue[4] = ConvertHelpers.ConvertCellValueToText(currentSheet, rowOfsetFirstRow1 + i, intB28);
                        stravalue[5] = ConvertHelpers.ConvertCellValueToText(currentSheet, rowOfsetFirstRow1 + i, intB29);
                        stravalue[6] = ConvertHelpers.ConvertCellValueToText(currentSheet, rowOfsetFirstRow1 + i, intB30);
                        stravalue[7] = ConvertHelpers.ConvertCellValueToText(currentSheet, rowOfsetFirstRow1 + i, intB31);
                        stravalue[8] = ConvertHelpers.ConvertCellValueToText(currentSheet, rowOfsetFirstRow1 + i, intB32);
                        stravalue[9] = ConvertHelpers.ConvertCellValueToText(currentSheet, rowOfsetFirstRow1 + i, intB33);
                        stravalue[10] = ConvertHelpers.ConvertCellValueToText(currentSheet, rowOfsetFirstRow1 + i, intB34);
                        stravalue[11] = ConvertHelpers.ConvertCellValueToText(currentSheet, rowOfsetFirstRow1 + i, intB35);
                        stravalue[12] = ConvertHelpers.ConvertCellValueToText(currentSheet, rowOfsetFirstRow1 + i, intB36);
                        stravalue[13] = ConvertHelpers.ConvertCellValueToText(currentSheet, rowOfsetFirstRow1 + i, intB3);

                        // Compares the row's 14 texts with the row template to decide whether the
                        // row must be checked; only such rows get the checks below.
                        bool valid = GeneralFunctions.HaveToValidateRow(row, stravalue);

                        if (!valid)
                        {
                            // A row that need not be checked has the marks on all 14 columns
                            // cleared, so errors left from an earlier pass disappear once the user
                            // empties the row.
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB22, false);
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intyen, false);
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB26, false);
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB27, false);
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB28, false);
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB29, false);
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB30, false);
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB31, false);
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB32, false);
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB33, false);
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB34, false);
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB35, false);
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB36, false);
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB3, false);
                            continue;
                        }
                        flag = true;
                        // Column D is required: empty text gets message E_88, and any other text
                        // clears the mark.
                        if (string.IsNullOrEmpty(stravalue[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, rowOfsetFirstRow1 + i, intyen, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                            hinhThucCanhBao = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intyen, false);
                        }

                        // Column F may be empty, but when filled it must pass CheckMaSoThue. Empty
                        // clears the mark, filled and passing clears it, and filled but failing
                        // gets E_30.
                        if (ValidateBase.CheckMaSoThue(stravalue[1]) == false && !string.IsNullOrEmpty(stravalue[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, rowOfsetFirstRow1 + i, intB22, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_30")), 0);
                            hinhThucCanhBao = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB22, false);
                        }

                        if (string.IsNullOrEmpty(currentSheet.Cells[rowOfsetFirstRow1 + i, intB26].Text))
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, rowOfsetFirstRow1 + i, intB26, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                            hinhThucCanhBao = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB26, false);
                        }

                        if (string.IsNullOrEmpty(currentSheet.Cells[rowOfsetFirstRow1 + i, intB27].Text))
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, rowOfsetFirstRow1 + i, intB27, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_88")), 0);
                            hinhThucCanhBao = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(currentSheet, rowOfsetFirstRow1 + i, intB27, false);
                        }
                    }

                    //Tổng chi tiền
                    var valueB22101 = ConvertHelpers.ConvertToDouble(currentSheet.Cells[28, HTKKFile.ColumnLettersToIndex("K") - 1].Value);
                    // The total sits at fixed 0-based row 28 in column K; subtracting 1 turns the
                    // letter index into the spread column. A nonzero total while no data row was
                    // checked gets E_104. Otherwise only the background is cleared.
                    if (valueB22101 != 0 && !flag)
                    {
                        HTKKFile.SetNodeBackGroundPink(currentSheet, 28, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_104")), 0);
                        hinhThucCanhBao = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(currentSheet, 28, HTKKFile.ColumnLettersToIndex("K") - 1);
                    }

                    //Tổng chi tiền
                    var valueB22109 = ConvertHelpers.ConvertToDouble(currentSheet.Cells[42 + totalRow, HTKKFile.ColumnLettersToIndex("U") - 1].Value);
                    // The footer total in column U, below the table, must equal the row-28 total
                    // unless it is zero. For example, 500 against 500 passes, 0 against 500
                    // passes, and 400 against 500 gets E_87. The two values are compared as
                    // doubles for exact equality.
                    if (valueB22109 != valueB22101 && valueB22109 != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(currentSheet, 42 + totalRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(currentSheet, GeneralFunctions.ArrayCellId("E_87")), 0);
                        hinhThucCanhBao = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(currentSheet, 42 + totalRow, HTKKFile.ColumnLettersToIndex("U") - 1);
                    }

                    // Level 2, from any failed check or already present in levelWarning, turns the
                    // tab pink. Level 1 can only come from the dictionary and turns it yellow;
                    // anything else gives white.
                    if (hinhThucCanhBao == 2)
                        winFpSpread.TabStrip[13].BackColor = Color.Pink;
                    else if (hinhThucCanhBao == 1)
                        winFpSpread.TabStrip[13].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[13].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under this method's name and swallowed, so the caller
                // never sees it.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Kiem tra Bang ke phan bo CP du an dau tu, chi nhanh
        /// <summary>
        /// Kiem tra Bang ke phan bo CP du an dau tu, chi nhanh
        /// </summary>
        /// <param name="winFpSpread">View hiện tại</param>
        /// <param name="ToKhaiInfo">Tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Kì kê khai</param>
        private void checkPL3_9(FarPoint.Win.Spread.FpSpread winFpSpread, HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int hinhThucCanhBao = 0;
                // Same starting rule as the sheet-13 check, under key 14: a missing entry counts
                // as 0, and the level is only ever raised to 2 here.
                levelWarning.TryGetValue(14, out hinhThucCanhBao);

                var sheetView = winFpSpread.Sheets[14];

                // A hidden sheet is skipped completely, tab color included.
                if (sheetView.Visible)
                {
                    var sheetInfo = ToKhaiInfo.SheetInfos[14];
                    var tables = sheetInfo.Tables;

                    // With no tables nothing is checked, but the tab color below is still set from
                    // the starting level.
                    if (tables.Count > 0)
                    {
                        var header = tables[0].Header;
                        // Holds the 8 header static cells in template order. Slots 0, 3, 6 and 7
                        // take the first table's template defaults and are never read from the
                        // sheet, so they always match the template. Slots 1, 2, 4 and 5 are read
                        // from each table's header below.
                        var stravalueHeader = new string[8];
                        var strheaderNameAddressENT_PLAN_INVbySoftCode = tables[0].Header.StaticCells[0].DefaultValue;
                        var strheaderNameAddressINV_PLAN_ENTbyTaxCode = tables[0].Header.StaticCells[3].DefaultValue;
                        var strheaderTotalIncomeINV_TAX_PAY = tables[0].Header.StaticCells[6].DefaultValue;
                        var strheaderTaxPayableDivisionINV_TAX_PAY = tables[0].Header.StaticCells[7].DefaultValue;

                        stravalueHeader[0] = strheaderNameAddressENT_PLAN_INVbySoftCode;
                        stravalueHeader[3] = strheaderNameAddressINV_PLAN_ENTbyTaxCode;
                        stravalueHeader[6] = strheaderTotalIncomeINV_TAX_PAY;
                        stravalueHeader[7] = strheaderTaxPayableDivisionINV_TAX_PAY;

                        // Row values in template order. Slots 0 and 7 keep the template defaults
                        // for every row, while the default put in slot 6 here is overwritten per
                        // row with the cell's text.
                        var stravalueRow = new string[8];
                        var strrowTotalIncomeTaxable = tables[0].RowsInfo.Cells[0].DefaultValue;
                        var strrowTaxPercentByAdminINV_TAX_ALLO = tables[0].RowsInfo.Cells[6].DefaultValue;
                        var strrowTaxPayableAmountByAdminINV_TAX_ALLO = tables[0].RowsInfo.Cells[7].DefaultValue;

                        stravalueRow[0] = strrowTotalIncomeTaxable;
                        stravalueRow[6] = strrowTaxPercentByAdminINV_TAX_ALLO;
                        stravalueRow[7] = strrowTaxPayableAmountByAdminINV_TAX_ALLO;

                        // Both are reassigned at the start of each table pass, so these first
                        // instances are never read.
                        var header1 = new HTKKCMCStaticOfTable();
                        var row = new HTKKCMCRowInfo();

                        var rowOfsetFirstRow = 0;

                        #region Loop Table
                        // Each table has its own header block and data rows and is checked on its
                        // own, while hinhThucCanhBao accumulates across all tables.
                        for (var j = 0; j < tables.Count; j++)
                        {
                            header1 = tables[j].Header;
                            row = tables[j].RowsInfo;

                            // 0-based spread row of this table's first data row, from its 1-based
                            // template start.
                            rowOfsetFirstRow = tables[j].Location.DataLocationTemplateRowStart - 1;

                            // Header cells 1 and 2 are read as displayed Text and cells 4 and 5
                            // through ConvertCellValueToText, each at its 1-based template
                            // position shifted by one.
                            stravalueHeader[1] = sheetView.Cells[header1.StaticCells[1].CellTemplate.RowIndex - 1, header1.StaticCells[1].CellTemplate.ColIndex - 1].Text;
                            stravalueHeader[2] = sheetView.Cells[header1.StaticCells[2].CellTemplate.RowIndex - 1, header1.StaticCells[2].CellTemplate.ColIndex - 1].Text;
                            stravalueHeader[4] = ConvertHelpers.ConvertCellValueToText(sheetView, header1.StaticCells[4].CellTemplate.RowIndex - 1, header1.StaticCells[4].CellTemplate.ColIndex - 1);
                            stravalueHeader[5] = ConvertHelpers.ConvertCellValueToText(sheetView, header1.StaticCells[5].CellTemplate.RowIndex - 1, header1.StaticCells[5].CellTemplate.ColIndex - 1);

                            // Whether this table's header counts as filled in. It is judged
                            // against the first table's header definition (header), not header1,
                            // with the values just read into slots 1, 2, 4 and 5.
                            var check = GeneralFunctions.HaveToValidateHeaderRow(header, stravalueHeader);
                            var haveRow = false;
                            // Sum of the column-4 shares over this table's checked rows. It
                            // restarts at 0 for each table, so each table must reach 100 on its
                            // own.
                            decimal sumTaxAmount = 0;
                            for (var i = 0; i < tables[j].RowsValues.Count; i++)
                            {
                                stravalueRow[1] = sheetView.Cells[rowOfsetFirstRow + i, row.Cells[1].CellTemplate.ColIndex - 1].Text;
                                stravalueRow[2] = sheetView.Cells[rowOfsetFirstRow + i, row.Cells[2].CellTemplate.ColIndex - 1].Text;
                                stravalueRow[3] = sheetView.Cells[rowOfsetFirstRow + i, row.Cells[3].CellTemplate.ColIndex - 1].Text;
                                stravalueRow[4] = ConvertHelpers.ConvertCellValueToText(sheetView, rowOfsetFirstRow + i, row.Cells[4].CellTemplate.ColIndex - 1);
                                stravalueRow[5] = ConvertHelpers.ConvertCellValueToText(sheetView, rowOfsetFirstRow + i, row.Cells[5].CellTemplate.ColIndex - 1);
                                stravalueRow[6] = sheetView.Cells[rowOfsetFirstRow + i, row.Cells[6].CellTemplate.ColIndex - 1].Text;
                                // Whether the spread row holding this data row is shown. A hidden
                                // row is never checked, even when filled in.
                                var row1Visible = sheetView.Cells[rowOfsetFirstRow + i, row.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;
                                // A row is checked only when it counts as filled in and is
                                // visible; haveRow records that at least one such row exists in
                                // this table.
                                if (GeneralFunctions.HaveToValidateRow(row, stravalueRow) && row1Visible)
                                {
                                    haveRow = true;

                                    // Column 2 may be empty, but when filled it must pass
                                    // CheckMaSoThue, otherwise it gets E_89.
                                    if (ValidateBase.CheckMaSoThue(stravalueRow[2]) == false && !string.IsNullOrEmpty(stravalueRow[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, rowOfsetFirstRow + i, row.Cells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_89")), 0);
                                        hinhThucCanhBao = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, rowOfsetFirstRow + i, row.Cells[2].CellTemplate.ColIndex - 1, false);
                                    }

                                    // Column 3 is required: empty text gets E_88.
                                    if (string.IsNullOrEmpty(stravalueRow[3]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, rowOfsetFirstRow + i, row.Cells[3].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                        hinhThucCanhBao = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheetView, rowOfsetFirstRow + i, row.Cells[3].CellTemplate.ColIndex - 1, false);
                                    }

                                    // Only checked rows add to the sum. Each share is converted to
                                    // double and then cast to decimal before adding.
                                    sumTaxAmount += (decimal)ConvertHelpers.ConvertToDouble(stravalueRow[4]);
                                    // Column 5 counts as unset when it still equals the template
                                    // default or is empty, and then gets E_88. A passing value
                                    // clears only the background, unlike the other cells.
                                    if (stravalueRow[5] == row.Cells[5].DefaultValue || string.IsNullOrEmpty(stravalueRow[5]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, rowOfsetFirstRow + i, row.Cells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                        hinhThucCanhBao = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidateBackGround(sheetView, rowOfsetFirstRow + i, row.Cells[5].CellTemplate.ColIndex - 1);
                                    }
                                }
                                else if(check)
                                {
                                    // The row is not checked but the header is filled in, so marks
                                    // on cells 1, 2, 3, 4 and 6 are cleared while cell 5 keeps its
                                    // mark. The column-4 mark is reset again by the sum step after
                                    // this loop, which always runs when check is true.
                                    HTKKFile.RemoveValidate(sheetView, rowOfsetFirstRow + i, row.Cells[1].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, rowOfsetFirstRow + i, row.Cells[2].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, rowOfsetFirstRow + i, row.Cells[3].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, rowOfsetFirstRow + i, row.Cells[4].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, rowOfsetFirstRow + i, row.Cells[6].CellTemplate.ColIndex - 1, false);
                                }
                                else
                                {
                                    // Neither the row nor the header is filled in: cells 1 to 4
                                    // lose their marks and cell 5 its background.
                                    HTKKFile.RemoveValidate(sheetView, rowOfsetFirstRow + i, row.Cells[1].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, rowOfsetFirstRow + i, row.Cells[2].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, rowOfsetFirstRow + i, row.Cells[3].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidate(sheetView, rowOfsetFirstRow + i, row.Cells[4].CellTemplate.ColIndex - 1, false);
                                    HTKKFile.RemoveValidateBackGround(sheetView, rowOfsetFirstRow + i, row.Cells[5].CellTemplate.ColIndex - 1);
                                    continue;
                                }
                            }

                            // Both operands are plain bools, so the non-short-circuit & gives the
                            // same result as &&. When neither the header nor any row is filled in,
                            // the table counts as unused, and its header cells 1, 2 and 5 are
                            // cleared instead of checked.
                            if (!haveRow & !check)
                            {
                                HTKKFile.RemoveValidate(sheetView, header1.StaticCells[1].CellTemplate.RowIndex - 1, header1.StaticCells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sheetView, header1.StaticCells[2].CellTemplate.RowIndex - 1, header1.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sheetView, header1.StaticCells[5].CellTemplate.RowIndex - 1, header1.StaticCells[5].CellTemplate.ColIndex - 1, false);
                            }
                            else
                            {
                                // The shares in column 4 of the table must add up to exactly 100.
                                // When they don't, every data row's share cell is marked,
                                // including rows that were skipped above, so the user sees the
                                // whole column as wrong and not one cell. The shares are summed
                                // as decimals, so shares such as 33.3 + 33.3 + 33.4 add up to
                                // exactly 100.
                                if (sumTaxAmount != 100)
                                {
                                    // For example, checked rows with shares 60 and 30 sum to 90,
                                    // so column 4 of every data row in the table gets E_107. A
                                    // filled header with no checked row sums to 0 and gets the
                                    // same marks.
                                    for (var i = 0; i < tables[j].RowsValues.Count; i++)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, rowOfsetFirstRow + i, row.Cells[4].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_107")), 0);
                                        hinhThucCanhBao = 2;
                                    }
                                }
                                else
                                {
                                    // The sum is exactly 100, so the column-4 mark is cleared on
                                    // every data row, hidden and skipped rows included.
                                    for (var i = 0; i < tables[j].RowsValues.Count; i++)
                                    {
                                        HTKKFile.RemoveValidate(sheetView, rowOfsetFirstRow + i, row.Cells[4].CellTemplate.ColIndex - 1, false);
                                    }
                                }

                                // Header cell 1 is required once the table is in use: empty text
                                // gets E_88.
                                if (string.IsNullOrEmpty(stravalueHeader[1]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, header1.StaticCells[1].CellTemplate.RowIndex - 1, header1.StaticCells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                    hinhThucCanhBao = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, header1.StaticCells[1].CellTemplate.RowIndex - 1, header1.StaticCells[1].CellTemplate.ColIndex - 1, false);
                                }

                                // Header cell 2 may be empty, but when filled it must pass
                                // CheckMaSoThue, otherwise it gets E_89.
                                if (ValidateBase.CheckMaSoThue(stravalueHeader[2]) == false && !string.IsNullOrEmpty(stravalueHeader[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, header1.StaticCells[2].CellTemplate.RowIndex - 1, header1.StaticCells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_89")), 0);
                                    hinhThucCanhBao = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, header1.StaticCells[2].CellTemplate.RowIndex - 1, header1.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                }

                                // Header cell 5 follows the same rule as row cell 5: if it still
                                // equals its template default or is empty, it gets E_88.
                                if (stravalueHeader[5] == header1.StaticCells[5].DefaultValue || string.IsNullOrEmpty(stravalueHeader[5]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, header1.StaticCells[5].CellTemplate.RowIndex - 1, header1.StaticCells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_88")), 0);
                                    hinhThucCanhBao = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, header1.StaticCells[5].CellTemplate.RowIndex - 1, header1.StaticCells[5].CellTemplate.ColIndex - 1, false);
                                }
                            }
                        }
                        #endregion
                    }

                    // Same mapping as the sheet-13 check: 2 gives pink, 1 gives yellow, anything
                    // else gives white. It runs once, after every table has been checked.
                    if (hinhThucCanhBao == 2)
                        winFpSpread.TabStrip[14].BackColor = Color.Pink;
                    else if (hinhThucCanhBao == 1)
                        winFpSpread.TabStrip[14].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[14].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under this method's name and swallowed; marks set before
                // the exception stay, and the tab keeps its previous color.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
