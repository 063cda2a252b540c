/*
 * Validates sheet 14 of the corporate tax form spread (the sheet method's name ties it to appendix
 * 03-9). For each table on that sheet it reads the header cells and every data row into two string
 * arrays. Shared helpers decide whether the header and each row need checking at all. Cells that
 * fail a check are painted pink with a message, and cells that pass have their validation removed.
 * A running percentage total must reach exactly 100. Any failure raises a severity level, and
 * after all tables are processed that level sets the colour of the sheet's tab.
 */
namespace TAX.HTKK.Business
{

    #region

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;
    using FarPoint.Win.Spread;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    #endregion

    public partial class CorporateTaxFormBinder
    {
        // Neus khong nhap thi bao mau hong

        #region validatecheck all cell method

        private void checkPL3_9(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                                Dictionary<int, int> levelWarning)
        {
            // Any exception is logged under this method's name and swallowed, so a failure
            // part-way leaves some cells marked and the tab colour unchanged.
            try
            {
                int currentIndex = 0;
                // The starting severity comes from the caller's map for sheet 14, or 0 if that key
                // is missing. This method only ever raises it to 2 and never writes it back to the
                // map.
                levelWarning.TryGetValue(14, out currentIndex);
                SheetView sheet = winFpSpread.Sheets[14];
                // Hidden sheets are skipped entirely, including the tab recolouring at the end.
                if (sheet.Visible)
                {
                    var sheetInfo = ToKhaiInfo.SheetInfos[14];
                    List<HTKKCMCTableInfo> tables = sheetInfo.Tables;
                    if (tables.Count > 0)
                    {
                        #region

                        // The header template of the first table is the one passed to the
                        // header-row check for every table, not just the first.
                        HTKKCMCStaticOfTable thinfo = tables[0].Header;
                        // Slots 0, 3, 6 and 7 hold the first table's header defaults and are set
                        // once. Slots 1, 2, 4 and 5 are overwritten with live cell values for each
                        // table.
                        string[] ThongTin = new string[8];
                        var stt1 = tables[0].Header.StaticCells[0].DefaultValue;
                        var sth = tables[0].Header.StaticCells[3].DefaultValue;
                        var stk = tables[0].Header.StaticCells[6].DefaultValue;
                        var ngay = tables[0].Header.StaticCells[7].DefaultValue;
                        ThongTin[0] = stt1;
                        ThongTin[3] = sth;
                        ThongTin[6] = stk;
                        ThongTin[7] = ngay;

                        // The row array is filled the same way. Slot 6 starts from a default but
                        // is overwritten with the live cell for each row, so only slots 0 and 7
                        // keep template defaults.
                        string[] ThongTinChung = new string[8];
                        var ns1 = tables[0].RowsInfo.Cells[0].DefaultValue;
                        var nk = tables[0].RowsInfo.Cells[6].DefaultValue;
                        var nb = tables[0].RowsInfo.Cells[7].DefaultValue;
                        ThongTinChung[0] = ns1;
                        ThongTinChung[6] = nk;
                        ThongTinChung[7] = nb;

                        #endregion

                        #region

                        HTKKCMCStaticOfTable header = new HTKKCMCStaticOfTable();
                        HTKKCMCRowInfo rowinfo = new HTKKCMCRowInfo();
                        int ncot1 = 0;
                        for (int t = 0; t < tables.Count; t++)
                        {
                            header = tables[t].Header;
                            rowinfo = tables[t].RowsInfo;
                            // Template row and column indices are 1-based while sheet cells are
                            // 0-based, hence the -1 here and on every cell address below. Data row
                            // r of the table is sheet row ncot1 + r.
                            ncot1 = tables[t].Location.DataLocationTemplateRowStart - 1;
                            ThongTin[1] = sheet.Cells[header.StaticCells[1].CellTemplate.RowIndex - 1,
                                                      header.StaticCells[1].CellTemplate.ColIndex - 1].Text;
                            ThongTin[2] = sheet.Cells[header.StaticCells[2].CellTemplate.RowIndex - 1,
                                                      header.StaticCells[2].CellTemplate.ColIndex - 1].Text;
                            
                            // The value-bearing cells 4 and 5 are read through the conversion
                            // helper rather than the raw cell text used for cells 1 and 2.
                            ThongTin[4] =
                                ConvertHelpers.ConvertCellValueToText(sheet, header.StaticCells[4].CellTemplate.RowIndex - 1,
                                            header.StaticCells[4].CellTemplate.ColIndex - 1);
                            ThongTin[5] =
                                ConvertHelpers.ConvertCellValueToText(sheet, header.StaticCells[5].CellTemplate.RowIndex - 1,
                                            header.StaticCells[5].CellTemplate.ColIndex - 1);
                            // If the header holds data, its rows must be checked even when they
                            // are empty.
                            bool HaveToValidateHeaderRow = GeneralFunctions.HaveToValidateHeaderRow(thinfo, ThongTin);
                            bool HaveToValidateRowInTable = false;
                            // Holds the sum of column 4 over the rows that were checked. The sum
                            // is compared with 100 after the row loop.
                            decimal TongTL = 0;
                            for (int r = 0; r < tables[t].RowsValues.Count; r++)
                            {
                                ThongTinChung[1] = sheet.Cells[ncot1 + r, rowinfo.Cells[1].CellTemplate.ColIndex - 1].Text;
                                ThongTinChung[2] = sheet.Cells[ncot1 + r, rowinfo.Cells[2].CellTemplate.ColIndex - 1].Text;
                                ThongTinChung[3] = sheet.Cells[ncot1 + r, rowinfo.Cells[3].CellTemplate.ColIndex - 1].Text;
                                ThongTinChung[4] = ConvertHelpers.ConvertCellValueToText(sheet, ncot1 + r, rowinfo.Cells[4].CellTemplate.ColIndex - 1);
                                ThongTinChung[5] = ConvertHelpers.ConvertCellValueToText(sheet, ncot1 + r, rowinfo.Cells[5].CellTemplate.ColIndex - 1);
                                ThongTinChung[6] = sheet.Cells[ncot1 + r, rowinfo.Cells[6].CellTemplate.ColIndex - 1].Text;
                                // A row counts only when it is visible; hidden rows still in the
                                // table fall to the else branch below.
                                bool visiblerow = sheet.Cells[ncot1 + r, rowinfo.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;
                                // The non-short-circuit & means HaveToValidateRow runs even for
                                // hidden rows.
                                if (GeneralFunctions.HaveToValidateRow(rowinfo, ThongTinChung) & visiblerow)
                                {
                                    HaveToValidateRowInTable = true;
                                }
                                else
                                {
                                    // When the header has data, stale marks on cells 1 to 4 and 6
                                    // are cleared. There is no continue here, so the row still
                                    // runs through the checks below and can be marked again.
                                    if (HaveToValidateHeaderRow)
                                    {
                                        sheet.RemoveValidate(ncot1 + r, rowinfo.Cells[1].CellTemplate.ColIndex - 1);
                                        sheet.RemoveValidate(ncot1 + r, rowinfo.Cells[2].CellTemplate.ColIndex - 1);
                                        sheet.RemoveValidate(ncot1 + r, rowinfo.Cells[3].CellTemplate.ColIndex - 1);
                                        sheet.RemoveValidate(ncot1 + r, rowinfo.Cells[4].CellTemplate.ColIndex - 1);
                                        sheet.RemoveValidate(ncot1 + r, rowinfo.Cells[6].CellTemplate.ColIndex - 1);
                                    }
                                    else
                                    {
                                        // Neither the row nor the header needs checking, so marks
                                        // are cleared and the row is skipped. It then adds nothing
                                        // to the percentage total.
                                        sheet.RemoveValidate(ncot1 + r, rowinfo.Cells[1].CellTemplate.ColIndex - 1);
                                        sheet.RemoveValidate(ncot1 + r, rowinfo.Cells[2].CellTemplate.ColIndex - 1);
                                        sheet.RemoveValidate(ncot1 + r, rowinfo.Cells[3].CellTemplate.ColIndex - 1);
                                        sheet.RemoveValidate(ncot1 + r, rowinfo.Cells[4].CellTemplate.ColIndex - 1);
                                        // Cell 5 is cleared with the background-only variant here
                                        // and again after its check below.
                                        sheet.RemoveValidateBackGround(ncot1 + r, rowinfo.Cells[5].CellTemplate.ColIndex - 1);
                                        continue;
                                    }
                                }
                                // Column 3 must not be empty.
                                if (string.IsNullOrEmpty(ThongTinChung[3]))
                                {
                                    sheet.SetNodeBackGroundPink(ncot1 + r, rowinfo.Cells[3].CellTemplate.ColIndex - 1,
                                                                sheet.GetMessage(GeneralFunctions.ArrayCellId("E_88")));
                                    currentIndex = 2;
                                }
                                else sheet.RemoveValidate(ncot1 + r, rowinfo.Cells[3].CellTemplate.ColIndex - 1);
                                // An empty column 2 is accepted. Only a non-empty value that fails
                                // the tax-code check is marked with E_89.
                                if (!ValidateBase.CheckMaSoThue(ThongTinChung[2]) && !string.IsNullOrEmpty(ThongTinChung[2]))
                                {
                                    sheet.SetNodeBackGroundPink(ncot1 + r, rowinfo.Cells[2].CellTemplate.ColIndex - 1,
                                                                sheet.GetMessage(GeneralFunctions.ArrayCellId("E_89")));
                                    currentIndex = 2;
                                }
                                else sheet.RemoveValidate(ncot1 + r, rowinfo.Cells[2].CellTemplate.ColIndex - 1);
                                // Every checked row adds its column 4 value, including rows
                                // checked only because the header has data. For example, rows
                                // holding 60 and 30 give 90.
                                TongTL += (decimal)ConvertHelpers.ConvertToDouble(ThongTinChung[4]);
                                // Column 5 fails both when it is empty and when it still equals
                                // the template default, meaning nothing was chosen.
                                if (ThongTinChung[5] == rowinfo.Cells[5].DefaultValue || string.IsNullOrEmpty(ThongTinChung[5]))
                                {
                                    sheet.SetNodeBackGroundPink(ncot1 + r, rowinfo.Cells[5].CellTemplate.ColIndex - 1,
                                                                sheet.GetMessage(GeneralFunctions.ArrayCellId("E_88")));
                                    currentIndex = 2;
                                }
                                else sheet.RemoveValidateBackGround(ncot1 + r, rowinfo.Cells[5].CellTemplate.ColIndex - 1);
                            }
                            #region detail table validate and check tong ty le 100% neu bang tren co du lieu
                            // When nothing in the table or its header needs checking, the header's
                            // required cells 1, 2 and 5 are cleared instead of validated.
                            if (!HaveToValidateRowInTable && !HaveToValidateHeaderRow)
                            {
                                sheet.RemoveValidate(header.StaticCells[1].CellTemplate.RowIndex - 1, header.StaticCells[1].CellTemplate.ColIndex - 1);
                                sheet.RemoveValidate(header.StaticCells[2].CellTemplate.RowIndex - 1, header.StaticCells[2].CellTemplate.ColIndex - 1);
                                sheet.RemoveValidate(header.StaticCells[5].CellTemplate.RowIndex - 1, header.StaticCells[5].CellTemplate.ColIndex - 1);
                            }
                            else
                            {
                                // This is an exact decimal comparison. A total of 90, or 99.99
                                // from converted doubles, fails the check.
                                if (TongTL != 100)
                                {
                                    // On a wrong total, column 4 of every row is marked with
                                    // E_107, including rows that were skipped or hidden above.
                                    for (int r = 0; r < tables[t].RowsValues.Count; r++)
                                    {
                                        sheet.SetNodeBackGroundPink(ncot1 + r, rowinfo.Cells[4].CellTemplate.ColIndex - 1,
                                                                sheet.GetMessage(GeneralFunctions.ArrayCellId("E_107")));
                                        currentIndex = 2;
                                    }
                                }
                                else
                                {
                                    // A correct total clears column 4 on every row.
                                    for (int r = 0; r < tables[t].RowsValues.Count; r++)
                                    {
                                        sheet.RemoveValidate(ncot1 + r, rowinfo.Cells[4].CellTemplate.ColIndex - 1);
                                    }
                                }
                                // The header checks mirror the row checks. Cell 1 must not be
                                // empty, cell 2 must be empty or a valid tax code, and cell 5 must
                                // be neither empty nor the default.
                                if (string.IsNullOrEmpty(ThongTin[1]))
                                {
                                    sheet.SetNodeBackGroundPink(header.StaticCells[1].CellTemplate.RowIndex - 1,
                                                                header.StaticCells[1].CellTemplate.ColIndex - 1,
                                                                sheet.GetMessage(GeneralFunctions.ArrayCellId("E_88")));
                                    currentIndex = 2;
                                }
                                else sheet.RemoveValidate(header.StaticCells[1].CellTemplate.RowIndex - 1,
                                                          header.StaticCells[1].CellTemplate.ColIndex - 1);
                                if (!ValidateBase.CheckMaSoThue(ThongTin[2]) && !string.IsNullOrEmpty(ThongTin[2]))
                                {
                                    sheet.SetNodeBackGroundPink(header.StaticCells[2].CellTemplate.RowIndex - 1,
                                                                header.StaticCells[2].CellTemplate.ColIndex - 1,
                                                                sheet.GetMessage(GeneralFunctions.ArrayCellId("E_89")));
                                    currentIndex = 2;
                                }
                                else sheet.RemoveValidate(header.StaticCells[2].CellTemplate.RowIndex - 1,
                                                          header.StaticCells[2].CellTemplate.ColIndex - 1);
                                if (ThongTin[5] == header.StaticCells[5].DefaultValue || string.IsNullOrEmpty(ThongTin[5]))
                                {
                                    sheet.SetNodeBackGroundPink(header.StaticCells[5].CellTemplate.RowIndex - 1,
                                                                header.StaticCells[5].CellTemplate.ColIndex - 1,
                                                                sheet.GetMessage(GeneralFunctions.ArrayCellId("E_88")));
                                    currentIndex = 2;
                                }
                                else sheet.RemoveValidate(header.StaticCells[5].CellTemplate.RowIndex - 1, header.StaticCells[5].CellTemplate.ColIndex - 1);
                            }
                            #endregion
                        }
                        #endregion
                    }
                    // Level 2 (any failure found here, or passed in) turns the tab pink. Level 1
                    // can only come from the caller's map and gives yellow; anything else gives
                    // white.
                    if (currentIndex == 2) winFpSpread.TabStrip[14].BackColor = Color.Pink;
                    else if (currentIndex == 1) winFpSpread.TabStrip[14].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[14].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                //Call Log funciton to log the error
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name,ex);
            }
        }

        #endregion
    }
}
