/*
 * Handles tick-box clicks and automatic filling for the sheets of a corporate income tax form held
 * in a FarPoint spreadsheet. ButtonClick_0 reacts to the active cell on the first sheet. A tick at
 * F83 locks or unlocks four rate cells and clears them when unticked, and ticks at D10 and D12 can
 * show a notice. AutoBindData_0 fills a derived date and a sub-item value, and for supplementary
 * forms copies stored values over formula cells; AutoBindData_4 to AutoBindData_9 fill year
 * labels, lock cells on the first sheet and link them to cells on other sheets. Every method
 * except ButtonClick_0 logs exceptions through HTKKFile.Log and does not rethrow; ButtonClick_0
 * drops them.
 */
using System;
using System.Data;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using System.Globalization;

namespace TAX.HTKK.Business
{
    public partial class CorporateIncomeTax03Form
    {
        /// <summary>
        /// Adds the value at position cellIndex of every table header on the sheet. A value that
        /// is empty or fails to parse adds nothing.
        /// </summary>
        public static double SumChiTieuCellTable(SheetView sView, HTKKCMCSheetInfo sInfo, int cellIndex)
        {
            // Starts at zero, so a sheet with no tables returns 0.
            double result = 0;
            try
            {
                for (int row = 0; row < sInfo.Tables.Count; row++)
                {
                    // Each table must have at least cellIndex+1 header static cells. A missing
                    // cell stops the loop, and the partial result is returned; an empty value adds
                    // nothing.
                    double cellVal;
                    // Example: three tables holding 10, an empty value and 5.5 at cellIndex give
                    // 15.5. TryParse without a culture argument uses the current culture's number
                    // format.
                    if (double.TryParse(GeneralFunctions.GetValue(sView, sInfo.Tables[row].Header.StaticCells[cellIndex].CellTemplate.RowIndex,
                       sInfo.Tables[row].Header.StaticCells[cellIndex].CellTemplate.ColIndex), out cellVal))
                        result += cellVal;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and whatever was summed before it is still returned to
                // the caller.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
            return result;
        }

        //Su kien cham chi tieu table
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                                        HTKKCMCTTinChungInfo TTinChung,
                                                        HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region hanh vi trên Sheet 00_TKhai
                // The active row and column indexes are zero-based, so 1 is added to compare them
                // with sheet row 83 and the one-based number from ColumnLettersToIndex; this
                // branch fires for a click on the tick cell F83.
                if (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1 == 83 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("F"))
                {
                    // Zero-based row 82 is sheet row 83, the same tick cell tested above; the
                    // column values subtract 1 to turn the one-based letters into zero-based
                    // indexes.
                    int tickRow = 82;
                    int tickCol = HTKKFile.ColumnLettersToIndex("F") - 1;
                    int numRateCol = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int descCol = HTKKFile.ColumnLettersToIndex("P") - 1;
                    // Unboxing needs the tick cell to hold a bool; any other value throws, and the
                    // catch below drops the exception so nothing changes.
                    bool isEnableInput = (bool)winFpSpread.Sheets[0].Cells[tickRow, tickCol].Value;
                    // Zero-based rows 84, 86, 88 and 90 are sheet rows 85, 87, 89 and 91; the same
                    // list is used in AutoBindData_0, so both must change together.
                    int[] rowAffected = new int[] { 84, 86, 88, 90 };
                    if (isEnableInput)
                    {
                        for (int i = 0; i < rowAffected.Length; i++)
                        {
                            winFpSpread.Sheets[0].Cells[rowAffected[i], numRateCol].Locked = false;
                        }
                    }
                    else
                    {
                        // Unticking locks the four rate cells and then clears what was typed in
                        // them, so no stale rate remains once input is disabled.
                        for (int i = 0; i < rowAffected.Length; i++)
                        {
                            winFpSpread.Sheets[0].Cells[rowAffected[i], numRateCol].Locked = true;
                        }

                        winFpSpread.Sheets[0].Cells[rowAffected[0], numRateCol].ResetValue();
                        winFpSpread.Sheets[0].Cells[rowAffected[0], descCol].Value = "";
                        winFpSpread.Sheets[0].Cells[rowAffected[1], numRateCol].ResetValue();
                        winFpSpread.Sheets[0].Cells[rowAffected[2], numRateCol].Value = 0;
                        // The formula is removed first so the cell holds a plain 0 rather than a
                        // computed value.
                        winFpSpread.Sheets[0].Cells[rowAffected[3], numRateCol].ResetFormula();
                        winFpSpread.Sheets[0].Cells[rowAffected[3], numRateCol].Value = 0;
                    }
                }
                else if (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1 == 10 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("D"))
                {
                    // Only ticking shows the notice; unticking D10 does nothing.
                    if (ConvertHelpers.ConvertToBool(winFpSpread.ActiveSheet.ActiveCell.Value))
                    {
                        frmMessage message;
                        message = new frmMessage("0337", "3", "1", "Thông báo");
                        message.ShowDialog();
                    }
                }
                else if (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1 == 12 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("D"))
                {
                    // Ticking D12 shows the notice only when the period year is before 2017.
                    if (ConvertHelpers.ConvertToBool(winFpSpread.ActiveSheet.ActiveCell.Value) && ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2017)
                    {
                        frmMessage message;
                        message = new frmMessage("0338", "3", "1", "Thông báo");
                        message.ShowDialog();
                    }
                }
                #endregion

            }
            catch (Exception)
            {

            }
        }

        //Su kien an nut data
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The date and the later rate locks are set on every call, but the derived date is
                // written only when the sheet was not loaded from a data file, so a loaded value
                // is kept.
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile) //True khi lay du lieu tu file XML
                {
                    // ArrayCellId returns the column at [0] and the row at [1], which is why each
                    // cell access below indexes [1] then [0].
                    int[] rowColTkthniem = GeneralFunctions.ArrayCellId("J_95");
                    // NgayBatDauNamTaiChinh must be in dd/MM form; 1900 is attached only to make
                    // it parseable. A day missing in 1900, such as 29/02, makes ParseExact throw,
                    // and the exception is logged and the rest of the method skipped.
                    DateTime dtNam = DateTime.ParseExact(HeaderInfo.NgayBatDauNamTaiChinh + "/1900", "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    DateTime dtYear = dtNam.AddMonths(1);
                    dtYear = dtYear.AddYears(1);
                    // Only the day and month of the shifted date are kept and joined to the period
                    // year plus one. Example: "31/01" and year 2020 give 31/01/1900, then
                    // 28/02/1900 (AddMonths keeps to the month's last day), then 28/02/1901, so
                    // J95 becomes 28/02/2021.
                    dtNam = DateTime.ParseExact(dtYear.ToString("dd/MM/") + (double.Parse(PeriodInfo.Nam) + 1).ToString(), "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    sView.Cells[rowColTkthniem[1], rowColTkthniem[0]].Value = dtNam.ToString("dd/MM/yyyy");
                }
                // The sub-item value is written as the cell's text on every call, whether or not
                // the sheet was loaded from a file.
                sView.Cells[GeneralFunctions.ArrayCellId("J_22")[1], GeneralFunctions.ArrayCellId("J_22")[0]].Text = PeriodInfo.TieuMucHachToanVal; //Tiểu mục hạch toán


                #region Phaanf 1: Xử lý sự kiện check/uncheck các dòng B4;B6;B8;B10 theo B2
                int tickRow = 82;
                int tickCol = HTKKFile.ColumnLettersToIndex("F") - 1;
                int numRateCol = HTKKFile.ColumnLettersToIndex("I") - 1;
                bool isEnableInput = false;
                // Unlike the click handler, a missing or null tick value is treated as unticked,
                // so the four rate cells stay locked.
                if (sView.Cells[tickRow, tickCol] != null && sView.Cells[tickRow, tickCol].Value != null)
                {
                    isEnableInput = (bool)sView.Cells[tickRow, tickCol].Value;
                }
                int[] rowAffected = new int[] { 84, 86, 88, 90 };
                if (isEnableInput)
                {
                    for (int i = 0; i < rowAffected.Length; i++)
                    {
                        sView.Cells[rowAffected[i], numRateCol].Locked = false;
                    }
                }
                else
                {
                    // On binding the rows are only locked; their values are left as loaded, unlike
                    // the clearing done in ButtonClick_0.
                    for (int i = 0; i < rowAffected.Length; i++)
                    {
                        sView.Cells[rowAffected[i], numRateCol].Locked = true;
                    }
                }
                #endregion

                #region Phaanf 2: Tu dong bind du lieu cac o tren to khai bo sung
                // Each number is an index into the first sheet's StaticCells list and is paired
                // with the O cell that receives its stored value.
                int numrowFirstOder = 7;
                int[] cellFirstOder = GeneralFunctions.ArrayCellId("O_31");

                int rownumrowFirstOder = 12;
                int[] cellFirstRow = GeneralFunctions.ArrayCellId("O_37");

                int rowfirstTop = 21;
                int[] cellFirst = GeneralFunctions.ArrayCellId("O_46");

                int NumSoLo = 25;
                int[] strOSoLoConXuLy = GeneralFunctions.ArrayCellId("O_51");

                int NumSoBinhQuan = 28;
                int[] strBinhQuanNamTruoc = GeneralFunctions.ArrayCellId("O_54");

                int rowfirstHoLo = 35;
                int[] cellArrayHoaHong = GeneralFunctions.ArrayCellId("O_61");

                int rowfirstNghienCuu = 36;
                int[] cellArrayNghienCuu = GeneralFunctions.ArrayCellId("O_62");

                int rowfirstLuong = 39;
                int[] cellArrayLuong = GeneralFunctions.ArrayCellId("O_65");

                int rowfirstsanxuat = 43;
                int[] cellArraysx = GeneralFunctions.ArrayCellId("O_69");
                // Only a supplementary declaration, marked "B", copies stored values into these
                // cells; other declaration types leave their formulas in place.
                if (PeriodInfo.LoaiToKhai == "B") //Bổ sung
                {
                    // double.Parse throws on an empty or non-numeric stored value; the catch logs
                    // it and every later cell in this block keeps its formula.
                    double O_31 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[numrowFirstOder].Value);
                    // Each formula is removed before its value is set so the copied figure stays
                    // in the cell instead of being recalculated.
                    sView.Cells[cellFirstOder[1], cellFirstOder[0]].ResetFormula();
                    sView.Cells[cellFirstOder[1], cellFirstOder[0]].Value = O_31;

                    double O_37 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rownumrowFirstOder].Value);
                    sView.Cells[cellFirstRow[1], cellFirstRow[0]].ResetFormula();
                    sView.Cells[cellFirstRow[1], cellFirstRow[0]].Value = O_37;

                    double O_46 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rowfirstTop].Value);
                    sView.Cells[cellFirst[1], cellFirst[0]].ResetFormula();
                    sView.Cells[cellFirst[1], cellFirst[0]].Value = O_46;

                    double O_51 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[NumSoLo].Value);
                    sView.Cells[strOSoLoConXuLy[1], strOSoLoConXuLy[0]].ResetFormula();
                    sView.Cells[strOSoLoConXuLy[1], strOSoLoConXuLy[0]].Value = O_51;

                    double O_54 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[NumSoBinhQuan].Value);
                    sView.Cells[strBinhQuanNamTruoc[1], strBinhQuanNamTruoc[0]].ResetFormula();
                    sView.Cells[strBinhQuanNamTruoc[1], strBinhQuanNamTruoc[0]].Value = O_54;

                    double O_61 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rowfirstHoLo].Value);
                    sView.Cells[cellArrayHoaHong[1], cellArrayHoaHong[0]].ResetFormula();
                    sView.Cells[cellArrayHoaHong[1], cellArrayHoaHong[0]].Value = O_61;

                    double O_62 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rowfirstNghienCuu].Value);
                    sView.Cells[cellArrayNghienCuu[1], cellArrayNghienCuu[0]].ResetFormula();
                    sView.Cells[cellArrayNghienCuu[1], cellArrayNghienCuu[0]].Value = O_62;

                    double O_65 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rowfirstLuong].Value);
                    sView.Cells[cellArrayLuong[1], cellArrayLuong[0]].ResetFormula();
                    sView.Cells[cellArrayLuong[1], cellArrayLuong[0]].Value = O_65;

                    double O_69 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rowfirstsanxuat].Value);
                    sView.Cells[cellArraysx[1], cellArraysx[0]].ResetFormula();
                    sView.Cells[cellArraysx[1], cellArraysx[0]].Value = O_69;
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        //Tu dong sheetindex 04
        public void AutoBindData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                if (!ToKhaiInfo.SheetInfos[4].IsReadDataFile)//True khi lay du lieu tu file XML
                {
                    SheetView sViewSheet05 = winFpSpread.Sheets[4];
                    // int.Parse throws on a non-numeric year, and the exception is logged,
                    // skipping the year labels and the link below.
                    int nam = int.Parse(PeriodInfo.Nam);
                    int first = nam - 5;
                    // Fills zero-based rows 25 to 29 of column 2 with the five years before the
                    // period year. Example: year 2020 gives 2015 to 2019.
                    for (int i = 0; i < 5; i++)
                    {
                        sViewSheet05.Cells[25 + i, 2].Value = first + i;
                        // A number cell type with no separator and no decimals makes the year show
                        // as 2015 rather than with a thousands separator.
                        NumberCellType title = new NumberCellType();
                        title.Separator = ".";
                        title.DecimalSeparator = ",";
                        title.DecimalPlaces = 0;
                        title.ShowSeparator = false;
                        sViewSheet05.Cells[25 + i, 2].CellType = title;
                    }
                }

                // This runs whether or not sheet 4 was loaded from a file. Row 50 of column O on
                // the first sheet is locked and takes its value from M32 on sheet 4; the sheet
                // name is quoted so the reference holds even when the name has spaces.
                winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[4].SheetName + "'!M32";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        //Tu dong sheetindex 05
        public void AutoBindData_5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                if (!ToKhaiInfo.SheetInfos[5].IsReadDataFile)//True khi lay du lieu tu file XML
                {
                    // Same year labels as AutoBindData_4, here written to the sheet passed in and
                    // guarded by the flag of sheet 5.
                    int nam = int.Parse(PeriodInfo.Nam);
                    int first = nam - 5;
                    for (int i = 0; i < 5; i++)
                    {
                        sView.Cells[25 + i, 2].Value = first + i;
                        NumberCellType title = new NumberCellType();
                        title.Separator = ".";
                        title.DecimalSeparator = ",";
                        title.DecimalPlaces = 0;
                        title.ShowSeparator = false;
                        sView.Cells[25 + i, 2].CellType = title;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        //Tu dong sheetindex 06
        public void AutoBindData_6(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only locks zero-based rows 60 and 61 of column O on the first sheet; no value or
                // formula is set here.
                winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        //Tu dong sheetindex 07
        public void AutoBindData_7(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Identical to AutoBindData_6, so sheets 6 and 7 both lock the same two cells on
                // the first sheet.
                winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        //Tu dong sheetindex 08
        public void AutoBindData_8(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Locks only zero-based row 61 of column O on the first sheet.
                winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        //Tu dong sheetindex 09
        public void AutoBindData_9(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Zero-based row 64 of column O on the first sheet is locked and linked to AR19 on
                // sheet 9, with the sheet name quoted as in AutoBindData_4.
                winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!AR19";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
