/*
 * Fills, locks and links cells in a multi-sheet FarPoint spreadsheet for a corporate income tax
 * declaration. Each AutoBindData_n method works on sheet n: it writes defaults into that sheet, or
 * it puts a locked formula in a sheet 0 cell that reads a cell of sheet n. ButtonClick_0 reacts to
 * checkbox cells on sheet 0. AutoBindData_0 applies the same row 83 checkbox lock rule when data
 * is bound, so both methods share hard-coded coordinates: zero-based row 82, column F, and rows
 * 84, 86, 88 and 90, column I. Defaults for sheets 0, 4 and 5 are written only when IsReadDataFile
 * is false for that sheet, so loaded values are kept. Methods catch their own exceptions; all but
 * ButtonClick_0 log them through HTKKFile.Log.
 */
using System;
using System.ComponentModel.Design;
using System.Data;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using Entity = TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Tờ khai thuế Thu nhập doanh nghiệp
    /// </summary>
    public partial class CorporateTax03Form
    {
        /// <summary>
        /// Adds up one header static cell across every table of a sheet. For each table it takes
        /// the cell template at position cellIndex in StaticCells and reads the spread cell at that
        /// template's row and column. For example, three tables holding "10", "" and "5" give 15.
        /// double.TryParse uses the current culture, so the decimal separator follows the machine
        /// settings. If a lookup throws, for example because one table has fewer static cells than
        /// cellIndex needs, the loop stops and the sum of the earlier tables is returned.
        /// </summary>
        public static double SumChiTieuCellTable(FarPoint.Win.Spread.SheetView sView, Entity.HTKKCMCSheetInfo sInfo, int cellIndex)
        {
            double chiTieuValue = 0;
            try
            {
                for (int tableIndex = 0; tableIndex < sInfo.Tables.Count; tableIndex++)
                {
                    // A value that is empty or does not parse adds nothing, and the other tables
                    // are still summed. With no tables it returns 0.
                    double cellVal;
                    if (double.TryParse(GeneralFunctions.GetValue(sView, sInfo.Tables[tableIndex].Header.StaticCells[cellIndex].CellTemplate.RowIndex, sInfo.Tables[tableIndex].Header.StaticCells[cellIndex].CellTemplate.ColIndex), out cellVal))
                        chiTieuValue += cellVal;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, not rethrown, so a caller can't tell a partial sum from
                // a full one.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return chiTieuValue;
        }

        /// <summary>
        /// Xử lý sự kiện
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region Sự kiện button CheckBox
                // Row.Index and Column.Index are zero-based, so 1 is added to compare them with
                // row 83 and with the 1-based column number from ColumnLettersToIndex. The
                // position is tested on the active sheet, but all reads and writes below go to
                // sheet 0.
                if (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1 == 83 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("F"))
                {
                    // 82 is the zero-based form of row 83, the row tested above. The letter-based
                    // indexes subtract 1 for the same reason.
                    int rowIndex = 82;
                    int colIndexF = HTKKFile.ColumnLettersToIndex("F") - 1; //Cột F
                    int colIndexI = HTKKFile.ColumnLettersToIndex("I") - 1; //Cột I
                    int colIndexP = HTKKFile.ColumnLettersToIndex("P") - 1; //Cột P                    

                    // A direct cast is used with no null check, unlike AutoBindData_0. A null
                    // value throws and is silently swallowed by the empty catch.
                    bool isChecked = (bool)winFpSpread.Sheets[0].Cells[rowIndex, colIndexF].Value;
                    // Zero-based rows, one apart from each other, so they are spreadsheet rows 85,
                    // 87, 89 and 91 in column I.
                    int[] cells = { 84, 86, 88, 90 };
                    if (isChecked)
                    {
                        for (int i = 0; i < cells.Length; i++)
                        {
                            winFpSpread.Sheets[0].Cells[cells[i], colIndexI].Locked = false;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < cells.Length; i++)
                        {
                            winFpSpread.Sheets[0].Cells[cells[i], colIndexI].Locked = true;
                        }

                        winFpSpread.Sheets[0].Cells[cells[0], colIndexI].ResetValue();
                        winFpSpread.Sheets[0].Cells[cells[0], colIndexP].Value = "";
                        winFpSpread.Sheets[0].Cells[cells[1], colIndexI].ResetValue();
                        winFpSpread.Sheets[0].Cells[cells[2], colIndexI].Value = 0;
                        // The formula is removed before 0 is written, so the cell keeps the fixed
                        // 0 and no formula computes a new value over it.
                        winFpSpread.Sheets[0].Cells[cells[3], colIndexI].ResetFormula();
                        winFpSpread.Sheets[0].Cells[cells[3], colIndexI].Value = 0;
                    }
                }
                else if (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1 == 10 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("D"))
                {
                    // Row 10, column D: ticking this box only shows message "0337". It does not
                    // change the sheet.
                    if (ConvertHelpers.ConvertToBool(winFpSpread.ActiveSheet.ActiveCell.Value))
                    {
                        frmMessage message = new frmMessage("0337", "3", "1", "Thông báo");
                        message.ShowDialog();
                    }
                }
                else if (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1 == 12 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("D"))
                {
                    // Row 12, column D: the message "0338" appears only when the box is ticked and
                    // the period year converts to a number below 2017.
                    if (ConvertHelpers.ConvertToBool(winFpSpread.ActiveSheet.ActiveCell.Value) && ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2017)
                    {
                        frmMessage message = new frmMessage("0338", "3", "1", "Thông báo");
                        message.ShowDialog();
                    }
                }
                #endregion
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Đổ dữ liệu lên các sheet
        /// </summary>
        /// <param name="sView"></param>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The default is written only when sheet 0 was not filled from a data file, so a
                // stored J_95 value is not replaced.
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    #region Lay' [KY_KE_KHAI]
                    // As used here, the returned array holds the column at index 0 and the row at
                    // index 1, so cells are read as [id[1], id[0]].
                    int[] cellId_95 = GeneralFunctions.ArrayCellId("J_95");
                    // HeaderInfo.NgayBatDauNamTaiChinh supplies day and month. The year 1900 only
                    // gives ParseExact a full date and is replaced below. AddMonths clamps the day
                    // to the end of a short month, so 31/01 becomes 28/02, because 1900 is not a
                    // leap year.
                    DateTime NgayBatDauNamTaiChinh = DateTime.ParseExact(HeaderInfo.NgayBatDauNamTaiChinh + "/" + "1900", "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    NgayBatDauNamTaiChinh = NgayBatDauNamTaiChinh.AddMonths(1);
                    NgayBatDauNamTaiChinh = NgayBatDauNamTaiChinh.AddYears(1);
                    // Only day and month survive, and the year becomes the period year plus 1. For
                    // example, "01/01" with Nam "2020" becomes 01/02/1900, then 01/02/1901, and
                    // J_95 gets "01/02/2021". With "01/12", the month wraps to 01/01, and the
                    // result is still 01/01 of Nam + 1.
                    NgayBatDauNamTaiChinh = DateTime.ParseExact(NgayBatDauNamTaiChinh.ToString("dd/MM/") + (double.Parse(PeriodInfo.Nam) + 1).ToString(), "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    sView.Cells[cellId_95[1], cellId_95[0]].Value = NgayBatDauNamTaiChinh.ToString("dd/MM/yyyy");
                    #endregion
                }

                #region Lay' [TIEU_MUC_HACH_TOAN]
                // This runs on every bind, whatever IsReadDataFile says, so J_22 always shows the
                // period's current TieuMucHachToanVal text.
                int[] cellId_22 = GeneralFunctions.ArrayCellId("J_22");
                sView.Cells[cellId_22[1], cellId_22[0]].Text = PeriodInfo.TieuMucHachToanVal;
                #endregion

                #region Mục 1
                int rowIndex_1 = 82;
                int colIndex_1 = HTKKFile.ColumnLettersToIndex("F") - 1;
                int colIndexI_1 = HTKKFile.ColumnLettersToIndex("I") - 1;
                bool isChecked_1 = false;
                if (sView.Cells[rowIndex_1, colIndex_1] != null && sView.Cells[rowIndex_1, colIndex_1].Value != null)
                {
                    isChecked_1 = (bool)sView.Cells[rowIndex_1, colIndex_1].Value;
                }

                // Zero-based rows below the checkbox row (82). This list must match the one in
                // ButtonClick_0, or loading and clicking will lock different cells.
                int[] cells = { 84, 86, 88, 90 };
                // Only the locked state follows the checkbox here. Unlike ButtonClick_0, no values
                // are cleared, so stored figures survive a reload.
                if (isChecked_1)
                {
                    for (int i = 0; i < cells.Length; i++)
                    {
                        sView.Cells[cells[i], colIndexI_1].Locked = false;
                    }
                }
                else
                {
                    for (int i = 0; i < cells.Length; i++)
                    {
                        sView.Cells[cells[i], colIndexI_1].Locked = true;
                    }
                }
                #endregion

                #region HD7
                // Each HD pair links a position in sheet 0's StaticCells of ToKhaiInfo, used as
                // the source, to the spreadsheet cell it fills. For example, StaticCells[7] goes
                // into cell O_31.
                int rowIndexHD7 = 7;
                int[] cellIdHD7 = GeneralFunctions.ArrayCellId("O_31");
                #endregion

                #region HD12
                int rowIndexHD12 = 12;
                int[] cellIdHD12 = GeneralFunctions.ArrayCellId("O_37");
                #endregion

                #region HD21
                int rowIndexHD21 = 21;
                int[] cellIdHD21 = GeneralFunctions.ArrayCellId("O_46");
                #endregion

                #region HD25
                int rowIndexHD25 = 25;
                int[] cellIdHD25 = GeneralFunctions.ArrayCellId("O_51");
                #endregion

                #region HD28
                int rowIndexHD28 = 28;
                int[] cellIdHD28 = GeneralFunctions.ArrayCellId("O_54");
                #endregion               

                #region HD35
                int rowIndexHD35 = 35;
                int[] cellIdHD35 = GeneralFunctions.ArrayCellId("O_61");
                #endregion

                #region HD36
                int rowIndexHD36 = 36;
                int[] cellIdHD36 = GeneralFunctions.ArrayCellId("O_62");
                #endregion

                #region HD39
                int rowIndexHD39 = 39;
                int[] cellIdHD39 = GeneralFunctions.ArrayCellId("O_65");
                #endregion

                #region HD43
                int rowIndexHD43 = 43;
                int[] cellIdHD43 = GeneralFunctions.ArrayCellId("O_69");
                #endregion

                #region Mục 2: Lấy dữ liệu từ sheet 01/TNDN
                // The StaticCells values are copied into the cells only for declaration type "B".
                // For other types the target cells keep whatever they held before.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    #region HD7 - Doanh thu dịch vụ
                    // double.Parse throws on an empty or non-numeric value and follows the current
                    // culture. The catch then logs the error and stops. HD cells already written
                    // keep their new values, and the later ones stay untouched.
                    double HD7Val = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rowIndexHD7].Value);
                    // The formula is cleared first so the cell holds the copied number and does
                    // not recalculate over it.
                    sView.Cells[cellIdHD7[1], cellIdHD7[0]].ResetFormula();
                    sView.Cells[cellIdHD7[1], cellIdHD7[0]].Value = HD7Val;
                    #endregion

                    #region HD12 - Chi phí dịch vụ
                    double HD12Val = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rowIndexHD12].Value);
                    sView.Cells[cellIdHD12[1], cellIdHD12[0]].ResetFormula();
                    sView.Cells[cellIdHD12[1], cellIdHD12[0]].Value = HD12Val;
                    #endregion

                    #region HD21 - Doanh thu hoạt động kinh doanh khác
                    double HD21Val = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rowIndexHD21].Value);
                    sView.Cells[cellIdHD21[1], cellIdHD21[0]].ResetFormula();
                    sView.Cells[cellIdHD21[1], cellIdHD21[0]].Value = HD21Val;
                    #endregion

                    #region HD25 - Chi phí hoạt động kinh doanh khác
                    double HD25Val = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rowIndexHD25].Value);
                    sView.Cells[cellIdHD25[1], cellIdHD25[0]].ResetFormula();
                    sView.Cells[cellIdHD25[1], cellIdHD25[0]].Value = HD25Val;
                    #endregion

                    #region HD28 - Doanh thu hoạt động tài chính
                    double HD28Val = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rowIndexHD28].Value);
                    sView.Cells[cellIdHD28[1], cellIdHD28[0]].ResetFormula();
                    sView.Cells[cellIdHD28[1], cellIdHD28[0]].Value = HD28Val;
                    #endregion

                    #region HD35 - Chi phí tài chính
                    double HD35Val = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rowIndexHD35].Value);
                    sView.Cells[cellIdHD35[1], cellIdHD35[0]].ResetFormula();
                    sView.Cells[cellIdHD35[1], cellIdHD35[0]].Value = HD35Val;
                    #endregion

                    #region HD36 - Thu nhập khác
                    double HD36Val = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rowIndexHD36].Value);
                    sView.Cells[cellIdHD36[1], cellIdHD36[0]].ResetFormula();
                    sView.Cells[cellIdHD36[1], cellIdHD36[0]].Value = HD36Val;
                    #endregion

                    #region HD39 - Chi phí khác
                    double HD39Val = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rowIndexHD39].Value);
                    sView.Cells[cellIdHD39[1], cellIdHD39[0]].ResetFormula();
                    sView.Cells[cellIdHD39[1], cellIdHD39[0]].Value = HD39Val;
                    #endregion

                    #region HD43
                    double HD43Val = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[rowIndexHD43].Value);
                    sView.Cells[cellIdHD43[1], cellIdHD43[0]].ResetFormula();
                    sView.Cells[cellIdHD43[1], cellIdHD43[0]].Value = HD43Val;
                    #endregion
                }
                
                #endregion               
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tự động đổ dữ liệu vào trong spread 4
        /// </summary>
        public void AutoBindData_4(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region Mục khác
                // The year labels are written only when sheet 4 was not loaded from a data file.
                if (!ToKhaiInfo.SheetInfos[4].IsReadDataFile)
                {
                    FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[4];
                    // The five rows, zero-based 25 to 29 in column index 2, get the five years
                    // before the period. For Nam 2020 that is 2015 to 2019. A year that is not an
                    // integer makes int.Parse throw, and the error is logged.
                    int Nam = int.Parse(PeriodInfo.Nam);
                    int NamDau = Nam - 5;
                    for (int i = 0; i < 5; i++)
                    {
                        sheetView.Cells[25 + i, 2].Value = (NamDau + i);

                        // A whole-number cell type with ShowSeparator off, so a year shows as 2015
                        // and not 2.015. A new instance is created for each cell.
                        FarPoint.Win.Spread.CellType.NumberCellType _style_number = new FarPoint.Win.Spread.CellType.NumberCellType();
                        _style_number.Separator = ".";
                        _style_number.DecimalSeparator = ",";
                        _style_number.DecimalPlaces = 0;
                        _style_number.ShowSeparator = false;

                        sheetView.Cells[25 + i, 2].CellType = _style_number;
                    }
                }
                #endregion

                #region Mục 3
                // This runs even when sheet 4 was loaded. Sheet 0 row 50, column O becomes a
                // locked formula that reads M32 of sheet 4. The sheet name is wrapped in
                // apostrophes so names with spaces still resolve.
                winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                    string.Format("'{0}'!M32", winFpSpread.Sheets[4].SheetName);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tự động đổ dữ liệu vào trong spread 5
        /// </summary>
        public void AutoBindData_5(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                if (!ToKhaiInfo.SheetInfos[5].IsReadDataFile)
                {
                    #region Mục khác
                    // Same year rows and format as sheet 4, but written to the sheet passed in.
                    // That sheet is gated by sheet 5's IsReadDataFile flag.
                    int Nam = int.Parse(PeriodInfo.Nam);
                    int NamDau = Nam - 5;
                    for (int i = 0; i < 5; i++)
                    {
                        sView.Cells[25 + i, 2].Value = (NamDau + i);

                        FarPoint.Win.Spread.CellType.NumberCellType _style_number = new FarPoint.Win.Spread.CellType.NumberCellType();
                        _style_number.Separator = ".";
                        _style_number.DecimalSeparator = ",";
                        _style_number.DecimalPlaces = 0;
                        _style_number.ShowSeparator = false;

                        sView.Cells[25 + i, 2].CellType = _style_number;

                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tự động đổ dữ liệu vào trong spread 6
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void AutoBindData_6(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region Mục 60
                // Only locks sheet 0 row 60, column O. AutoBindData_7 locks the same cell.
                winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tự động đổ dữ liệu vào trong spread 7
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void AutoBindData_7(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Same cell as in AutoBindData_6, so whichever of the two runs, the cell ends up
                // locked.
                winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tự động đổ dữ liệu vào trong spread 8
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void AutoBindData_8(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tự động đổ dữ liệu vào trong spread 9
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void AutoBindData_9(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region Khong thuyet minh
                // Sheet 0 row 64, column O becomes a locked formula that reads AR19 on sheet 9.
                winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                        string.Format("'{0}'!AR19", winFpSpread.Sheets[9].SheetName);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thực hiện trước khi đổ dữ liệu cho sheet 0 - chỉ tiêu ngoài bảng biểu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void PreBindData(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The link to sheet 24 E28 is set only while sheet 24 is visible. When the sheet
                // is hidden, the row 63 column O formula is left unchanged.
                if (winFpSpread.Sheets[24].Visible)
                {
                    winFpSpread.Sheets[0].Cells[63, HTKKFile.ColumnLettersToIndex("O") - 1].Formula =
                        string.Format("'{0}'!E28", winFpSpread.Sheets[24].SheetName);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tự động đổ dữ liệu vào trong spread 13
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void AutoBindData_13(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[13];

                #region Phu luc 03-8
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[13];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int firstRow = tableInfo.Location.DataLocationTemplateRowStart;
                // Table rows are taken to be contiguous from DataLocationTemplateRowStart. With
                // three rows starting at row 20, rows 20, 21 and 22 are handled. The helper gets
                // the sheet row, not the table row.
                for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                {
                    LayThemThongTinTinhHuyen_PL03_8(sheetView, firstRow + j);
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tự động đổ dữ liệu vào trong spread 14
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        public void AutoBindData_14(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[14];

                #region Phu luc 03-9
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[14];
                // Each table has its own start row, so the row numbers are computed again for
                // every table.
                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[i];
                    int firstRow = tableInfo.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                    {
                        LayThemThongTinCQTChiCuc_PL03_9(sheetView, firstRow + j);
                        LayThemThongTinTinhHuyen_PL03_9(sheetView, firstRow + j);
                        // The table index i and the absolute sheet row are passed. The column
                        // numbers are given as ColumnLettersToIndex returns them, without the -1
                        // that this file uses when it indexes Cells directly.
                        GeneralFunctions.SetLaiDongCon(sheetView, sheetInfo, i, firstRow + j, HTKKFile.ColumnLettersToIndex("C"), HTKKFile.ColumnLettersToIndex("AR"), 0);
                        GeneralFunctions.SetLaiDongCon(sheetView, sheetInfo, i, firstRow + j, HTKKFile.ColumnLettersToIndex("H"), HTKKFile.ColumnLettersToIndex("AS"), 0);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
