using System;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Spreadsheet handlers for the annual corporate income tax return. Row and column numbers here
    /// are zero-based sheet indexes. ColumnLettersToIndex is used with "- 1", so it returns a
    /// one-based column number.
    /// </summary>
    public partial class Tndn03ViewNckt245
    {
        #region Common method

        /// <summary>
        /// Tính tổng các chỉ tiêu cuối kỳ (trong phần liên quan đến thuế TNDN hoãn lại)
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        /// <param name="cellIndex">= 3: cộng chỉ tiêu 'Số dương'</param>
        /// <returns></returns>
        public static double SumChiTieuCellTable(SheetView sView, HTKKCMCSheetInfo sInfo, int cellIndex)
        {
            double result = 0;
            try
            {
                // If there are no tables, the result is 0.
                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    // Reads the cell that each table's header names at position cellIndex. A value
                    // that is empty or does not parse adds nothing, and the other tables are still
                    // summed.
                    double cellVal;
                    if (double.TryParse(GeneralFunctions.GetValue(sView, sInfo.Tables[i].Header.StaticCells[cellIndex].CellTemplate.RowIndex,
                        sInfo.Tables[i].Header.StaticCells[cellIndex].CellTemplate.ColIndex), out cellVal))
                        result += cellVal;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return result;
        }
        #endregion

        #region Button Click

        /// <summary>
        /// Xử lý các sự kiện click button trên sheet
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Sự kiện click vào checkbook chỉ tiêu 23h.2
                if (winFpSpread.ActiveSheet.ActiveCell.Row.Index +  1 == 83 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("F"))
                {
                    int rowIndex = 82;
                    int colIndex = HTKKFile.ColumnLettersToIndex("F") - 1;
                    int colIndexControl = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int colIndexFormula = HTKKFile.ColumnLettersToIndex("P") - 1;

                    // The value is read from the first sheet, not the active sheet. The box lives
                    // on sheet 0.
                    bool isCheck = (bool)winFpSpread.Sheets[0].Cells[rowIndex, colIndex].Value;
                    // Zero-based rows 84, 86, 88 and 90 in column I (sheet rows 85, 87, 89, 91)
                    // are the inputs that this box controls. AutoBindData_0 uses the same list, so
                    // keep the two in step.
                    int[] cells = new int[] { 84, 86, 88, 90 };
                    if (isCheck == true)
                    {
                        for (int k = 0; k < cells.Length; k++)
                        {
                            winFpSpread.Sheets[0].Cells[cells[k], colIndexControl].Locked = false;
                        }
                    }
                    else
                    {
                        // Unticking locks the inputs and also clears what was typed. Otherwise
                        // hidden values would still feed the totals.
                        for (int k = 0; k < cells.Length; k++)
                        {
                            winFpSpread.Sheets[0].Cells[cells[k], colIndexControl].Locked = true;
                        }
                        winFpSpread.Sheets[0].Cells[cells[0], colIndexControl].ResetValue();
                        // The matching column P cell of the first controlled row is cleared
                        // together with its input.
                        winFpSpread.Sheets[0].Cells[cells[0], colIndexFormula].Value = string.Empty;
                        winFpSpread.Sheets[0].Cells[cells[1], colIndexControl].ResetValue();
                        winFpSpread.Sheets[0].Cells[cells[2], colIndexControl].Value = 0;
                        // The formula is removed before writing 0, so the cell keeps a fixed zero
                        // instead of recalculating.
                        winFpSpread.Sheets[0].Cells[cells[3], colIndexControl].ResetFormula();
                        winFpSpread.Sheets[0].Cells[cells[3], colIndexControl].Value = 0;
                    }
                }
                else if (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1 == 10 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("D"))
                {
                    //Trường hợp có nghĩ việc liên tục 24 tháng liên tục trở xuống (có nghĩ có hưởng lương hoặc không hưởng lương) tại doanh nghiệp
                    if(ConvertHelpers.ConvertToBool(winFpSpread.ActiveSheet.ActiveCell.Value))
                    {
                        frmMessage frm = new frmMessage("0337", "3", "1", "Thông báo");
                        frm.ShowDialog();
                    }
                }
                else if (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1 == 12 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("D"))
                {
                    //Trường hợp có nghĩ việc liên tục 24 tháng liên tục trở xuống (có nghĩ có hưởng lương hoặc không hưởng lương) tại doanh nghiệp
                    if (ConvertHelpers.ConvertToBool(winFpSpread.ActiveSheet.ActiveCell.Value) && ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2017)
                    {
                        frmMessage frm = new frmMessage("0338", "3", "1", "Thông báo");
                        frm.ShowDialog();
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region AutoBind Data

        /// <summary>
        /// Business Fill dữ liệu dữ bản kê số 01-1/TNDN: Chuyển vị trí cuối/đầu kỳ tuyệt đối
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region fill ngay tao ban ke
                // The default date is filled only for a new form. When the data was read from a
                // file, the saved date is kept.
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    int[] ngaytaobangke = GeneralFunctions.ArrayCellId("J_95");
                    // NgayBatDauNamTaiChinh holds only day and month. The fixed year 1900 just
                    // makes it parseable. Example: "01/01" becomes 01/01/1900, plus one month and
                    // one year gives 01/02/1901. The day and month are then joined with Nam + 1,
                    // so with Nam 2023 the cell gets 01/02/2024.
                    DateTime ngayTao = DateTime.ParseExact(HeaderInfo.NgayBatDauNamTaiChinh + "/1900", "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    DateTime cal = ngayTao.AddMonths(1);// tháng + 1
                    cal = cal.AddYears(1);// năm + 1
                    // Only the day and month of cal are kept. Its year is replaced by the period
                    // year plus one.
                    ngayTao = DateTime.ParseExact(cal.ToString("dd/MM/") + (double.Parse(PeriodInfo.Nam) + 1).ToString(), "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    sView.Cells[ngaytaobangke[1], ngaytaobangke[0]].Value = ngayTao.ToString("dd/MM/yyyy");
                }
                #endregion
                //Ngày hạch toán
                sView.Cells[GeneralFunctions.ArrayCellId("J_22")[1], GeneralFunctions.ArrayCellId("J_22")[0]].Text = PeriodInfo.TieuMucHachToanVal;

                //Fill dữ liệu mặc định
                int seIndex = 82;
                int colF_70 = HTKKFile.ColumnLettersToIndex("F") - 1;
                int colI_70 = HTKKFile.ColumnLettersToIndex("I") - 1;

                bool isCheck = false;
                // The lock state is restored on load to match the saved box value. Unlike the
                // click handler, stored values are not cleared here.
                if (sView.Cells[seIndex, colF_70] != null)
                {
                    isCheck = (bool)sView.Cells[seIndex, colF_70].Value;
                }
                int[] cells = new int[] { 84, 86, 88, 90 };
                if (isCheck == true)
                {
                    for (int k = 0; k < cells.Length; k++)
                    {
                        sView.Cells[cells[k], colI_70].Locked = false;
                    }
                }
                else
                {
                    for (int k = 0; k < cells.Length; k++)
                    {
                        sView.Cells[cells[k], colI_70].Locked = true;
                    }
                }

                //Số dư đầu năm, cuối kỳ
                #region
                int row_20 = 7;
                int[] array_20 = GeneralFunctions.ArrayCellId("O_31");
                int row_24 = 12;
                int[] array_24 = GeneralFunctions.ArrayCellId("O_37");
                int row_29 = 21;
                int[] array_29 = GeneralFunctions.ArrayCellId("O_46");
                int row_33 = 25;
                int[] array_33 = GeneralFunctions.ArrayCellId("O_51");
                int row_36 = 28;
                int[] array_36 = GeneralFunctions.ArrayCellId("O_54");
                int row_43 = 35;
                int[] array_43 = GeneralFunctions.ArrayCellId("O_61");
                int row_44 = 36;
                int[] array_44 = GeneralFunctions.ArrayCellId("O_62");
                int row_47 = 39;
                int[] array_47 = GeneralFunctions.ArrayCellId("O_65");
                int row_51 = 43;
                int[] array_51 = GeneralFunctions.ArrayCellId("O_69");

                // Only for declaration type "B" are the opening and closing balances copied from
                // the stored static cell values.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    // Chỉ tiêu 20: Số dư đầu năm Về giá trị tài sản được ưu đãi về thuế TNDN chuyển sang
                    double value_20 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[row_20].Value);
                    // The formula is reset before each value is written, so the copied figure is
                    // not recalculated away. Every pair below follows this order. A value that
                    // does not parse stops the remaining copies.
                    sView.Cells[array_20[1], array_20[0]].ResetFormula();
                    sView.Cells[array_20[1], array_20[0]].Value = value_20;

                    // Chỉ tiêu 24: Số dư đầu năm Phần giảm
                    double value_24 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[row_24].Value);
                    sView.Cells[array_24[1], array_24[0]].ResetFormula();
                    sView.Cells[array_24[1], array_24[0]].Value = value_24;

                    // Chỉ tiêu 29: Số dư đầu năm Điều chỉnh tăng giá trị tài sản ưu đãi thuế TNDN chuyển sang
                    double value_29 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[row_29].Value);
                    sView.Cells[array_29[1], array_29[0]].ResetFormula();
                    sView.Cells[array_29[1], array_29[0]].Value = value_29;

                    // Chỉ tiêu 33: Số dư đầu năm Phần điều chỉnh giảm
                    double value_33 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[row_33].Value);
                    sView.Cells[array_33[1], array_33[0]].ResetFormula();
                    sView.Cells[array_33[1], array_33[0]].Value = value_33;

                    // Chỉ tiêu 36: Số dư đầu năm Giá trị ưu đãi còn lại cuối kỳ
                    double value_36 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[row_36].Value);
                    sView.Cells[array_36[1], array_36[0]].ResetFormula();
                    sView.Cells[array_36[1], array_36[0]].Value = value_36;

                    // Chỉ tiêu 43: Số dư cuối kỳ Về giá trị tài sản được ưu đãi về thuế TNDN chuyển sang
                    double value_43 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[row_43].Value);
                    sView.Cells[array_43[1], array_43[0]].ResetFormula();
                    sView.Cells[array_43[1], array_43[0]].Value = value_43;

                    // Chỉ tiêu 44: Số dư cuối kỳ Phần giảm
                    double value_44 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[row_44].Value);
                    sView.Cells[array_44[1], array_44[0]].ResetFormula();
                    sView.Cells[array_44[1], array_44[0]].Value = value_44;

                    // Chỉ tiêu 47: Số dư cuối kỳ Điều chỉnh tăng giá trị tài sản ưu đãi thuế TNDN chuyển sang
                    double value_47 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[row_47].Value);
                    sView.Cells[array_47[1], array_47[0]].ResetFormula();
                    sView.Cells[array_47[1], array_47[0]].Value = value_47;

                    // Chỉ tiêu 51: Số dư cuối kỳ Phần điều chỉnh giảm
                    double value_51 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[row_51].Value);
                    sView.Cells[array_51[1], array_51[0]].ResetFormula();
                    sView.Cells[array_51[1], array_51[0]].Value = value_51;
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Business Fill dữ liệu dữ bản kê số 03-1/TNDN: Chuyển thu nhập tính thuế sang
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_4(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The year labels are written only for a new appendix. When data was read from a
                // file, the saved labels are kept.
                if(!ToKhaiInfo.SheetInfos[4].IsReadDataFile)
                {
                    FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[4];
                    //Bảng số lỗ
                    int yearPeriod = int.Parse(PeriodInfo.Nam);
                    // Five loss years before the period. With Nam 2023, rows 26 to 30 of column C
                    // get 2018 to 2022.
                    int yearPeriodClone = yearPeriod - 5;
                    for (int i = 0; i < 5; i++)
                    {
                        sView.Cells[25 + i, 2].Value = yearPeriodClone + i;
                        // The cell is formatted as a whole number without a thousands separator,
                        // so the year shows as 2018 rather than 2.018.
                        FarPoint.Win.Spread.CellType.NumberCellType numberCellType1 = new FarPoint.Win.Spread.CellType.NumberCellType();
                        numberCellType1.Separator = ".";
                        numberCellType1.DecimalSeparator = ",";
                        numberCellType1.DecimalPlaces = 0;
                        numberCellType1.ShowSeparator = false;
                        sView.Cells[25 + i, 2].CellType = numberCellType1;
                    }
                }

                //Tính lại chỉ tiêu 'Tổng số lỗ' = M32
                winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[4].SheetName + "'!" + "M32";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Business Fill dữ liệu dữ bản kê số 03-3/TNDN: Số lỗ chuyển lui(tối đa 2 năm)
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_5(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                //Bảng số lỗ
                if (!ToKhaiInfo.SheetInfos[5].IsReadDataFile)
                {
                    int yearPeriod = int.Parse(PeriodInfo.Nam);
                    // Same year labels as sheet 4. Keep the two in step.
                    int yearPeriodClone = yearPeriod - 5;
                    for (int i = 0; i < 5; i++)
                    {
                        sView.Cells[25 + i, 2].Value = yearPeriodClone + i;
                        FarPoint.Win.Spread.CellType.NumberCellType numberCellType1 = new FarPoint.Win.Spread.CellType.NumberCellType();
                        numberCellType1.Separator = ".";
                        numberCellType1.DecimalSeparator = ",";
                        numberCellType1.DecimalPlaces = 0;
                        numberCellType1.ShowSeparator = false;
                        sView.Cells[25 + i, 2].CellType = numberCellType1;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Business Fill dữ liệu dữ bản kê số 03-4/TNDN: Số lỗ của các năm được trở  toàn bộ/khoản lỗ thuộc doanh nghiệp thành viên đã chuyển vào liên doanh
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_6(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Locks zero-based row 60 of column O on the first sheet. No value or formula is
                // set here.
                winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Business Fill dữ liệu dữ bản kê số 03-5/TNDN: Số lỗ phát sinh trong kỳ tính thuế
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_7(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Does the same as AutoBindData_6.
                winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Business Fill dữ liệu dữ bản kê số 03-6/TNDN: Số lỗ đến kỳ tính thuế
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_8(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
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
        /// Business Fill dữ liệu dữ bản kê số 03-7/TNDN: Số lỗ được trừ vào thu nhập tính thuế trong kỳ tính thuế
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_9(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Chia thu nhập tịnh giữa các doanh nghiệp cùng một nhóm
                winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!" + "AR19";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm preBindData cho chỉ tiêu Thu nhập tính thuế
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="PeriodInfo"></param>
        public void PreBindData(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The link to E28 of sheet 24 is set only while that sheet is visible. When it is
                // hidden, the cell keeps whatever formula it already had.
                if (winFpSpread.Sheets[24].Visible == true)
                {
                    winFpSpread.Sheets[0].Cells[63, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[24].SheetName + "'!" + "E28";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
    }
}
