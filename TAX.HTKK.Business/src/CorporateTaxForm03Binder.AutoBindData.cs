/*
 * Recalculates, locks and links cells of a multi-sheet FarPoint spreadsheet form, driven by the
 * declaration's sheet, table and period data. It also reacts to checkbox clicks on sheet 0. The
 * bind methods fill defaults only when a sheet was not loaded from a data file. They copy stored
 * values over formulas for declaration type "B" and point sheet-0 cells at totals on other sheets
 * through cross-sheet formulas. ButtonClick_0 and AutoBindData_0 use the same F83 checkbox and the
 * same four rows in column I, so their row lists must stay in step. Most methods catch and log any
 * exception, so a failure skips only the rest of that method.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;

using Newtonsoft.Json;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Business;


using TAX.HTKK.Utilities.Entity;

using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxForm03Binder
    {
        /// <summary>
        /// Adds the header cell at cellIndex from every table on the sheet. A value that is empty
        /// or fails to parse adds nothing.
        /// </summary>
        public static double SumChiTieuCellTable(SheetView sView, HTKKCMCSheetInfo sInfo, int cellIndex)
        {
            // The sum starts at 0, so a sheet with no tables or no parsable header cells yields 0.
            // For example, header values "1500", "" and "abc" give 1500.
            double tempValue = 0;
            try
            {
                for (int j = 0; j < sInfo.Tables.Count; j++)
                {
                    double cellVal;
                    // double.TryParse uses the current culture here, so the decimal and group
                    // separators follow the machine settings.
                    if (double.TryParse(GeneralFunctions.GetValue(sView, sInfo.Tables[j].Header.StaticCells[cellIndex].CellTemplate.RowIndex, sInfo.Tables[j].Header.StaticCells[cellIndex].CellTemplate.ColIndex), out cellVal))
                        tempValue += cellVal;
                }
            }
            catch (Exception ex)
            {
                // Reached if, for example, a table has no header cell at cellIndex; the sum
                // gathered from the earlier tables is still returned.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return tempValue;
        }

        /// <summary>
        /// Handles a click on a sheet-0 checkbox. The active cell's zero-based indexes plus one are
        /// compared with 1-based row numbers, and ColumnLettersToIndex is treated as 1-based. Any
        /// exception is discarded without logging.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1 == 83 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("F"))
                {
                    // Row 83 is index 82, and each column index is the 1-based letter index minus
                    // one.
                    int rowA83 = 82;
                    int colF = HTKKFile.ColumnLettersToIndex("F") - 1;
                    int colI = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int colP = HTKKFile.ColumnLettersToIndex("P") - 1;

                    // The cast expects the checkbox cell to hold a bool. If it does not, the
                    // exception ends in the empty catch and no cell changes.
                    var checkedStatus = (bool)winFpSpread.Sheets[0].Cells[rowA83, colF].Value;
                    // These zero-based indexes are spreadsheet rows 85, 87, 89 and 91.
                    // AutoBindData_0 uses the same list.
                    int[] rowArr = new int[] { 84, 86, 88, 90 };
                    if (checkedStatus)
                    {
                        for (int r = 0; r < rowArr.Length; r++)
                        {
                            // Checked: the four column-I cells become editable.
                            winFpSpread.Sheets[0].Cells[rowArr[r], colI].Locked = false;
                        }
                    }
                    else
                    {
                        // Unchecked: the cells are locked and then emptied, so no stale input
                        // stays behind locked cells.
                        for (int r = 0; r < rowArr.Length; r++)
                        {
                            winFpSpread.Sheets[0].Cells[rowArr[r], colI].Locked = true;
                        }
                        //Clear
                        winFpSpread.Sheets[0].Cells[rowArr[0], colI].ResetValue();
                        // The column-P cell of the first row is set to an empty string rather than
                        // reset.
                        winFpSpread.Sheets[0].Cells[rowArr[0], colP].Value = "";
                        winFpSpread.Sheets[0].Cells[rowArr[1], colI].ResetValue();
                        winFpSpread.Sheets[0].Cells[rowArr[2], colI].Value = 0;
                        // The formula is removed before writing 0, so the cell keeps the constant
                        // instead of recalculating over it.
                        winFpSpread.Sheets[0].Cells[rowArr[3], colI].ResetFormula();
                        winFpSpread.Sheets[0].Cells[rowArr[3], colI].Value = 0;
                    }
                }

                else if (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1 == 10 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("D"))
                {
                    // Checking D10 shows message 0337; unchecking shows nothing.
                    if (ConvertHelpers.ConvertToBool(winFpSpread.ActiveSheet.ActiveCell.Value) == true)
                    {
                        frmMessage frmMessage = new frmMessage("0337", "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                    }
                }
                else if (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1 == 12 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("D"))
                {
                    // Message 0338 appears only when D12 is checked and the period year is below
                    // 2017. For example, Nam "2016" shows it and "2017" does not.
                    if (ConvertHelpers.ConvertToBool(winFpSpread.ActiveSheet.ActiveCell.Value) == true && ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2017)
                    {
                        frmMessage frmMessage = new frmMessage("0338", "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Prepares sheet 0 when the form is bound. It fills a default date, writes the sub-item
        /// text and restores the lock state of the checkbox-driven rows. For type "B" it replaces
        /// nine formula cells with stored values.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The default date is written only for a sheet not read from a data file, so a
                // loaded date is never overwritten.
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    //Tự động tính từ ngày 
                    int[] array = GeneralFunctions.ArrayCellId("J_95");

                    // The fiscal-year start is a day/month string. It is parsed in year 1900,
                    // moved forward one month and one year, and its day and month are then
                    // combined with the year Nam+1. Example: start "01/01" with Nam N gives
                    // 01/02/(N+1). Any parse failure is logged and skips every later step of this
                    // method.
                    DateTime formDate = DateTime.ParseExact(HeaderInfo.NgayBatDauNamTaiChinh + "/1900", "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime newDate = formDate.AddMonths(1);
                    newDate = newDate.AddYears(1);
                    formDate = DateTime.ParseExact(newDate.ToString("dd/MM/") + (double.Parse(PeriodInfo.Nam) + 1).ToString(), "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    // ArrayCellId's result is used with the column at [0] and the row at [1].
                    sView.Cells[array[1], array[0]].Value = formDate.ToString("dd/MM/yyyy");
                }
                //Tieu muc hach toan
                int[] array_0 = GeneralFunctions.ArrayCellId("J_22");
                // Runs whether or not the sheet came from a data file, so J22 always reflects the
                // current period.
                sView.Cells[array_0[1], array_0[0]].Text = PeriodInfo.TieuMucHachToanVal;
                
                int rowA83 = 82;
                int colF = HTKKFile.ColumnLettersToIndex("F") - 1;
                int colI = HTKKFile.ColumnLettersToIndex("I") - 1;
                bool checkedStatus = false;
                // An empty checkbox cell counts as unchecked, which locks the four rows.
                if (sView.Cells[rowA83, colF].Value != null)
                {
                    checkedStatus = (bool)sView.Cells[rowA83, colF].Value;
                }
                int[] rowArr = new int[] { 84, 86, 88, 90 };
                // Only the lock state is restored here, without clearing, so values loaded into
                // these rows survive binding.
                if (checkedStatus)//It was checked
                {
                    for (int r = 0; r < rowArr.Length; r++)
                    {
                        sView.Cells[rowArr[r], colI].Locked = false;
                    }
                }
                else
                {
                    for (int r = 0; r < rowArr.Length; r++)
                    {
                        sView.Cells[rowArr[r], colI].Locked = true;
                    }
                }


                // Each pair maps a position in the sheet's StaticCells list to a target cell. For
                // example, StaticCells[7] goes to O31 and StaticCells[43] to O69.
                int index_8_1 = 7;
                int[] array_8_1 = GeneralFunctions.ArrayCellId("O_31");

                int index_9_1 = 12;
                int[] array_9_1 = GeneralFunctions.ArrayCellId("O_37");

                int index_10_1 = 21;
                int[] array_10_1 = GeneralFunctions.ArrayCellId("O_46");

                int index_10_2 = 25;
                int[] array_10_2 = GeneralFunctions.ArrayCellId("O_51");

                int index_11_1 = 28;
                int[] array_11_1 = GeneralFunctions.ArrayCellId("O_54");

                int index_12_1 = 35;
                int[] array_12_1 = GeneralFunctions.ArrayCellId("O_61");

                int index_12_2 = 36;
                int[] array_12_2 = GeneralFunctions.ArrayCellId("O_62");

                int index_13_1 = 39;
                int[] array_13_1 = GeneralFunctions.ArrayCellId("O_65");

                int index_14_1 = 43;
                int[] array_14_1 = GeneralFunctions.ArrayCellId("O_69");
                // For declaration type "B", each stored value replaces the target's formula as a
                // constant. double.Parse throws on an empty or non-numeric value, so the pairs
                // after the failing one are not copied.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    double cell_8 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[index_8_1].Value); 
                    sView.Cells[array_8_1[1], array_8_1[0]].ResetFormula();                              
                    sView.Cells[array_8_1[1], array_8_1[0]].Value = cell_8;
                    
                    double cell_9 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[index_9_1].Value);
                    sView.Cells[array_9_1[1], array_9_1[0]].ResetFormula();
                    sView.Cells[array_9_1[1], array_9_1[0]].Value = cell_9;

                    double cell_10 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[index_10_1].Value);
                    sView.Cells[array_10_1[1], array_10_1[0]].ResetFormula();
                    sView.Cells[array_10_1[1], array_10_1[0]].Value = cell_10;

                    double cell_10_2 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[index_10_2].Value);
                    sView.Cells[array_10_2[1], array_10_2[0]].ResetFormula();
                    sView.Cells[array_10_2[1], array_10_2[0]].Value = cell_10_2;

                    double cell_11 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[index_11_1].Value);
                    sView.Cells[array_11_1[1], array_11_1[0]].ResetFormula();
                    sView.Cells[array_11_1[1], array_11_1[0]].Value = cell_11;

                    double cell_12 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[index_12_1].Value);
                    sView.Cells[array_12_1[1], array_12_1[0]].ResetFormula();
                    sView.Cells[array_12_1[1], array_12_1[0]].Value = cell_12;

                    double cell_12_2 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[index_12_2].Value);
                    sView.Cells[array_12_2[1], array_12_2[0]].ResetFormula();
                    sView.Cells[array_12_2[1], array_12_2[0]].Value = cell_12_2;

                    double cell_13 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[index_13_1].Value);
                    sView.Cells[array_13_1[1], array_13_1[0]].ResetFormula();
                    sView.Cells[array_13_1[1], array_13_1[0]].Value = cell_13;

                    double cell_14 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[index_14_1].Value);
                    sView.Cells[array_14_1[1], array_14_1[0]].ResetFormula();
                    sView.Cells[array_14_1[1], array_14_1[0]].Value = cell_14;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);            
            }
        }

        /// <summary>
        /// Fills sheet 4 with year labels when that sheet was not loaded from a file. It then links
        /// sheet 0 to a sheet-4 total.
        /// </summary>
        public void AutoBindData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                if (!ToKhaiInfo.SheetInfos[4].IsReadDataFile)
                {
                    var sview = winFpSpread.Sheets[4];
                    var year = int.Parse(PeriodInfo.Nam);
                    // For year N, rows with indexes 25 to 29 in column index 2 get N-5 through
                    // N-1.
                    var firtYear = year - 5;
                    for (int i = 0; i < 5; i++)
                    {
                        sview.Cells[25 + i, 2].Value = firtYear + i;
                        // The number cell type uses no decimals and hides the group separator, so
                        // a four-digit year is not shown with a thousands mark.
                        var cell = new FarPoint.Win.Spread.CellType.NumberCellType();
                        cell.Separator = ".";
                        cell.DecimalSeparator = ",";
                        cell.DecimalPlaces = 0;
                        cell.ShowSeparator = false;
                        sview.Cells[25 + i, 2].CellType = cell;
                    }
                }
                // Runs even for loaded data: row index 50 in column O (O51) is locked and fed by
                // M32 on sheet 4. The sheet name is quoted, so names with spaces still resolve.
                winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[4].SheetName + "'!M32";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same year labels as AutoBindData_4, on sheet 5, but with no sheet-0 link.
        /// </summary>
        public void AutoBindData_5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                if (!ToKhaiInfo.SheetInfos[5].IsReadDataFile)
                {
                    var year = int.Parse(PeriodInfo.Nam);
                    var firtYear = year - 5;
                    for (int i = 0; i < 5; i++)
                    {
                        sView.Cells[25 + i, 2].Value = firtYear + i;
                        var cell = new FarPoint.Win.Spread.CellType.NumberCellType();
                        cell.Separator = ".";
                        cell.DecimalSeparator = ",";
                        cell.DecimalPlaces = 0;
                        cell.ShowSeparator = false;
                        sView.Cells[25 + i, 2].CellType = cell;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Locks O61 on sheet 0 (row index 60). AutoBindData_7 does the same.
        /// </summary>
        public void AutoBindData_6(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_7(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The try block is empty, so this method has no effect.
        /// </summary>
        public void AutoBindData_8(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Locks O65 on sheet 0 and makes it read AR19 from sheet 9 by sheet name.
        /// </summary>
        public void AutoBindData_9(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!AR19";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// O64 on sheet 0 is linked to E28 on sheet 24 only while sheet 24 is visible. Otherwise
        /// whatever O64 holds stays as it is.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (winFpSpread.Sheets[24].Visible)
                {
                    winFpSpread.Sheets[0].Cells[63, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[24].SheetName + "'!E28";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The rows of table 0 on sheet 13 are taken to be contiguous from the table's template
        /// start row. RowsValues.Count gives how many rows to process, and each row index is start
        /// plus offset.
        /// </summary>
        public void AutoBindData_13(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[13];

                HTKKCMCSheetInfo sInfoTemp = ToKhaiInfo.SheetInfos[13];
                HTKKCMCTableInfo tableInfoTemp = sInfoTemp.Tables[0];

                int startBindDataRow = tableInfoTemp.Location.DataLocationTemplateRowStart;
                for (int j = 0; j < tableInfoTemp.RowsValues.Count; j++)
                {
                    LayThemThongTinTinhHuyen_PL03_8(sView, startBindDataRow + j);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Walks every table on sheet 14 and every data row under each table's own template start.
        /// Each row gets two lookups, then SetLaiDongCon for the column pairs C/AR and H/AS. These
        /// pairs pass the 1-based letter indexes without subtracting one.
        /// </summary>
        public void AutoBindData_14(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[14];

                HTKKCMCSheetInfo sInfoTemp = ToKhaiInfo.SheetInfos[14];
                for (int i = 0; i < sInfoTemp.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfoTemp = sInfoTemp.Tables[i];

                    int startBindDataRow = tableInfoTemp.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < tableInfoTemp.RowsValues.Count; j++)
                    {
                        LayThemThongTinCQTChiCuc_PL03_9(sView, startBindDataRow + j);
                        LayThemThongTinTinhHuyen_PL03_9(sView, startBindDataRow + j);
                        GeneralFunctions.SetLaiDongCon(sView, sInfoTemp, i, startBindDataRow + j, HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);
                        GeneralFunctions.SetLaiDongCon(sView, sInfoTemp, i, startBindDataRow + j, HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in any table or row is logged and stops the remaining tables and rows.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
