/*
 * Checks the sheet at index 14 of the spread against its table layout, marking cells pink with a
 * message where input breaks a rule, clearing marks where it does not, and then colouring that
 * sheet's tab. For each table it reads the header cells and the visible data rows from the sheet.
 * It skips rows left empty unless the header has data. It checks the remaining rows for a required
 * column B, the tax code format in column C and a required column F. It also requires the column D
 * percentages of a table to total exactly 100. The tab colour comes from a local level that starts
 * at the caller's value for sheet 14 and rises to 2 on any error.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    public partial class CorporateIncomeTax03Form
    {
        /// <summary>
        /// The outcome is shown only through cell marks and the tab colour: the local
        /// levelBackground is never written back to levelWarning, and TTinChung and PeriodInfo are
        /// not read here.
        /// </summary>
        private void checkPL3_9(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelBackground = 0;
                // A missing key leaves 0. An incoming 1 survives unless an error raises the level
                // to 2, and nothing here lowers it, so a caller's 1 still gives a yellow tab when
                // this sheet has no errors.
                levelWarning.TryGetValue(14, out levelBackground);
                // An index past the spread's sheets throws; the catch below logs it and leaves the
                // tab colour unchanged.
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[14];

                // A hidden sheet is neither checked nor recoloured, so any earlier marks and tab
                // colour stay as they were.
                if (sheet.Visible)
                {
                    // Layout index 14 must describe the same sheet as spread index 14, since its
                    // template positions are applied to that sheet.
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[14];
                    List<HTKKCMCTableInfo> tableInfos = sheetInfo.Tables;

                    if (tableInfos.Count > 0)
                    {
                        HTKKCMCStaticOfTable headerRowInfo = tableInfos[0].Header;
                        // Slots 0, 3, 6 and 7 are filled once from the first table's default
                        // values and reused for every table. Slots 1, 2, 4 and 5 are overwritten
                        // from the sheet on each pass.
                        string[] stringHeader = new string[8];
                        string staticCell0 = tableInfos[0].Header.StaticCells[0].DefaultValue;
                        string staticCell3 = tableInfos[0].Header.StaticCells[3].DefaultValue;
                        string staticCell6 = tableInfos[0].Header.StaticCells[6].DefaultValue;
                        string staticCell7 = tableInfos[0].Header.StaticCells[7].DefaultValue;
                        stringHeader[0] = staticCell0; stringHeader[3] = staticCell3; stringHeader[6] = staticCell6; stringHeader[7] = staticCell7;
                        string[] stringRow = new string[8];
                        // Row slots 0 and 7 keep these defaults for every row. Slot 6 starts from
                        // its default but is replaced by the sheet text inside the row loop.
                        string cell0 = tableInfos[0].RowsInfo.Cells[0].DefaultValue;
                        string cell6 = tableInfos[0].RowsInfo.Cells[6].DefaultValue;
                        string cell7 = tableInfos[0].RowsInfo.Cells[7].DefaultValue;
                        stringRow[0] = cell0; stringRow[6] = cell6; stringRow[7] = cell7;

                        HTKKCMCStaticOfTable tableHeader = new HTKKCMCStaticOfTable();
                        HTKKCMCRowInfo rowInfo = new HTKKCMCRowInfo();

                        int rowStart = 0;

                        for (int i = 0; i < tableInfos.Count; i++)
                        {
                            tableHeader = tableInfos[i].Header;
                            rowInfo = tableInfos[i].RowsInfo;
                            // Template positions are 1-based and spread cells are 0-based, hence
                            // the minus 1. For example, a DataLocationTemplateRowStart of 10 gives
                            // row 9, and data row j = 2 sits at row 11.
                            rowStart = tableInfos[i].Location.DataLocationTemplateRowStart - 1;
                            stringHeader[1] = sheet.Cells[tableHeader.StaticCells[1].CellTemplate.RowIndex - 1, tableHeader.StaticCells[1].CellTemplate.ColIndex - 1].Text;
                            stringHeader[2] = sheet.Cells[tableHeader.StaticCells[2].CellTemplate.RowIndex - 1, tableHeader.StaticCells[2].CellTemplate.ColIndex - 1].Text;
                            // Cells 4 and 5 go through ConvertCellValueToText rather than Text, so
                            // their stored value is compared, not the formatted display.
                            stringHeader[4] = ConvertHelpers.ConvertCellValueToText(sheet, tableHeader.StaticCells[4].CellTemplate.RowIndex - 1, tableHeader.StaticCells[4].CellTemplate.ColIndex - 1);
                            stringHeader[5] = ConvertHelpers.ConvertCellValueToText(sheet, tableHeader.StaticCells[5].CellTemplate.RowIndex - 1, tableHeader.StaticCells[5].CellTemplate.ColIndex - 1);

                            // This is decided once per table, but always with the first table's
                            // header layout (headerRowInfo) against this table's header text.
                            bool haveToValidateHeaderRow = GeneralFunctions.HaveToValidateHeaderRow(headerRowInfo, stringHeader);
                            // haveToValidateRow becomes true once any visible row has data, which
                            // decides below whether the header and percentage checks run.
                            // sumPercent restarts at 0 for each table.
                            bool haveToValidateRow = false;
                            decimal sumPercent = 0;

                            // The rows are taken as contiguous: row j of the table is sheet row
                            // rowStart + j, for as many rows as RowsValues holds.
                            for (int j = 0; j < tableInfos[i].RowsValues.Count; j++)
                            {
                                stringRow[1] = sheet.Cells[rowStart + j, rowInfo.Cells[1].CellTemplate.ColIndex - 1].Text;
                                stringRow[2] = sheet.Cells[rowStart + j, rowInfo.Cells[2].CellTemplate.ColIndex - 1].Text;
                                stringRow[3] = sheet.Cells[rowStart + j, rowInfo.Cells[3].CellTemplate.ColIndex - 1].Text;
                                stringRow[4] = ConvertHelpers.ConvertCellValueToText(sheet, rowStart + j, rowInfo.Cells[4].CellTemplate.ColIndex - 1);
                                stringRow[5] = ConvertHelpers.ConvertCellValueToText(sheet, rowStart + j, rowInfo.Cells[5].CellTemplate.ColIndex - 1);
                                stringRow[6] = sheet.Cells[rowStart + j, rowInfo.Cells[6].CellTemplate.ColIndex - 1].Text;

                                // A row counts as hidden if the row holding its column 1 cell is
                                // hidden; a hidden row with data is handled like an empty one.
                                bool isVisibleRow = sheet.Cells[rowStart + j, rowInfo.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;

                                //Kiem tra trong moi dong: neu trong ca 8 o du lieu thi se xoa thong bao loi
                                if (GeneralFunctions.HaveToValidateRow(rowInfo, stringRow) && isVisibleRow)
                                    haveToValidateRow = true;
                                else
                                {
                                    // With no continue in this branch, the row still goes through
                                    // the checks below. Its column B and F cells can therefore be
                                    // marked again, and its percentage joins the sum.
                                    if (haveToValidateHeaderRow) //nếu header có dữ liệu
                                    {
                                        //Dòng trống nhưng header có dữ liệu: xóa lỗi các ô, giữ lỗi ô cột F
                                        HTKKFile.RemoveValidate(sheet, rowStart + j, rowInfo.Cells[1].CellTemplate.ColIndex - 1);
                                        HTKKFile.RemoveValidate(sheet, rowStart + j, rowInfo.Cells[2].CellTemplate.ColIndex - 1);
                                        HTKKFile.RemoveValidate(sheet, rowStart + j, rowInfo.Cells[3].CellTemplate.ColIndex - 1);
                                        HTKKFile.RemoveValidate(sheet, rowStart + j, rowInfo.Cells[4].CellTemplate.ColIndex - 1);
                                        HTKKFile.RemoveValidate(sheet, rowStart + j, rowInfo.Cells[6].CellTemplate.ColIndex - 1);
                                    }
                                    else
                                    {
                                        //Kiểm tra từng dòng: nếu dòng là tất cả ô đều trống thì cần xóa tất cả lỗi
                                        HTKKFile.RemoveValidate(sheet, rowStart + j, rowInfo.Cells[1].CellTemplate.ColIndex - 1);
                                        HTKKFile.RemoveValidate(sheet, rowStart + j, rowInfo.Cells[2].CellTemplate.ColIndex - 1);
                                        HTKKFile.RemoveValidate(sheet, rowStart + j, rowInfo.Cells[3].CellTemplate.ColIndex - 1);
                                        HTKKFile.RemoveValidate(sheet, rowStart + j, rowInfo.Cells[4].CellTemplate.ColIndex - 1);
                                        HTKKFile.RemoveValidateBackGround(sheet, rowStart + j, rowInfo.Cells[5].CellTemplate.ColIndex - 1);
                                        continue;
                                    }
                                }

                                //Chỉ tiêu (Cột B) - Bắt buộc nhập => có lỗi
                                if (string.IsNullOrEmpty(stringRow[3]))
                                {
                                    // The message text is looked up in the sheet by the E_88 cell
                                    // id, and any error raises the level to 2, which makes the tab
                                    // pink.
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, rowInfo.Cells[3].CellTemplate.ColIndex - 1,
                                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                    levelBackground = 2;
                                }
                                else
                                    HTKKFile.RemoveValidate(sheet, rowStart + j, rowInfo.Cells[3].CellTemplate.ColIndex - 1);

                                //MST (Cột C) - Sai định dạng => có lỗi
                                if (!ValidateBase.CheckMaSoThue(stringRow[2]) && !string.IsNullOrEmpty(stringRow[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, rowInfo.Cells[2].CellTemplate.ColIndex - 1,
                                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_89")));
                                    levelBackground = 2;
                                }
                                else
                                    HTKKFile.RemoveValidate(sheet, rowStart + j, rowInfo.Cells[2].CellTemplate.ColIndex - 1);

                                //Tỷ lệ phân bổ (%) (Cột D)
                                sumPercent += Convert.ToDecimal(ConvertHelpers.ConvertToDouble(stringRow[4]));

                                //LDV chuyển (Cột F) - Bắt buộc nhập => có lỗi
                                if (stringRow[5] == rowInfo.Cells[5].DefaultValue || string.IsNullOrEmpty(stringRow[5]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, rowInfo.Cells[5].CellTemplate.ColIndex - 1,
                                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                    levelBackground = 2;
                                }
                                else
                                    HTKKFile.RemoveValidateBackGround(sheet, rowStart + j, rowInfo.Cells[5].CellTemplate.ColIndex - 1);
                            }

                            //Kiểm tra bao gồm: tỷ lệ phân bổ (%) (Cột D) = 100%;
                            if (!haveToValidateRow && !haveToValidateHeaderRow)
                            {
                                HTKKFile.RemoveValidate(sheet, tableHeader.StaticCells[1].CellTemplate.RowIndex - 1, tableHeader.StaticCells[1].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sheet, tableHeader.StaticCells[2].CellTemplate.RowIndex - 1, tableHeader.StaticCells[2].CellTemplate.ColIndex - 1);
                                HTKKFile.RemoveValidate(sheet, tableHeader.StaticCells[5].CellTemplate.RowIndex - 1, tableHeader.StaticCells[5].CellTemplate.ColIndex - 1);
                            }
                            else
                            {
                                //Tổng: % phân bổ
                                if (sumPercent != 100)
                                {
                                    for (int j = 0; j < tableInfos[i].RowsValues.Count; j++)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + j, rowInfo.Cells[4].CellTemplate.ColIndex - 1,
                                            HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_107")));
                                        levelBackground = 2;
                                    }
                                }
                                else
                                {
                                    // A total of exactly 100 clears the column D marks on every
                                    // row of the table.
                                    for (int j = 0; j < tableInfos[i].RowsValues.Count; j++)
                                    {
                                        HTKKFile.RemoveValidate(sheet, rowStart + j, rowInfo.Cells[4].CellTemplate.ColIndex - 1);
                                    }
                                }

                                //Cột B - Bắt buộc nhập => có lỗi
                                if (string.IsNullOrEmpty(stringHeader[1]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, tableHeader.StaticCells[1].CellTemplate.RowIndex - 1, tableHeader.StaticCells[1].CellTemplate.ColIndex - 1,
                                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                    levelBackground = 2;
                                }
                                else
                                    HTKKFile.RemoveValidate(sheet, tableHeader.StaticCells[1].CellTemplate.RowIndex - 1, tableHeader.StaticCells[1].CellTemplate.ColIndex - 1);

                                //Mã số thuế (Cột C) - Sai định dạng => có lỗi
                                if (!ValidateBase.CheckMaSoThue(stringHeader[2]) && !string.IsNullOrEmpty(stringHeader[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, tableHeader.StaticCells[2].CellTemplate.RowIndex - 1, tableHeader.StaticCells[2].CellTemplate.ColIndex - 1,
                                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_89")));
                                    levelBackground = 2;
                                }
                                else
                                    HTKKFile.RemoveValidate(sheet, tableHeader.StaticCells[2].CellTemplate.RowIndex - 1, tableHeader.StaticCells[2].CellTemplate.ColIndex - 1);

                                //LDV chuyển (Cột F) - Bắt buộc nhập => có lỗi
                                if (stringHeader[5] == tableHeader.StaticCells[5].DefaultValue || string.IsNullOrEmpty(stringHeader[5]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, tableHeader.StaticCells[5].CellTemplate.RowIndex - 1, tableHeader.StaticCells[5].CellTemplate.ColIndex - 1,
                                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_88")));
                                    levelBackground = 2;
                                }
                                else
                                    HTKKFile.RemoveValidate(sheet, tableHeader.StaticCells[5].CellTemplate.RowIndex - 1, tableHeader.StaticCells[5].CellTemplate.ColIndex - 1);
                            }
                        }
                    }

                    // Level 2 (any error found here or passed in) gives pink, and level 1, which
                    // can only come from levelWarning, gives yellow. Otherwise the tab is set to
                    // white.
                    if (levelBackground == 2)
                        winFpSpread.TabStrip[14].BackColor = System.Drawing.Color.Pink;
                    else if (levelBackground == 1)
                        winFpSpread.TabStrip[14].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[14].BackColor = System.Drawing.Color.White;
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. Cell marks already made stay, and the tab
                // colour is not updated on this path.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
