using FarPoint.Win.Spread;
using System;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business

{
    public partial class CorporateTaxFormBinder
    {
        #region "FUNCTION"
        /// <summary>
        /// Adds up one indicator across all tables of a sheet by reading, for each table, the
        /// header static cell at cellIndex. For example, table values "100" and "abc" give 100.
        /// </summary>
        public static double SumChiTieuCellTable(SheetView sView, HTKKCMCSheetInfo sInfo, int cellIndex)
        {
            // Stays 0 when there are no tables. A value that is empty or does not parse adds
            // nothing, and the other tables are still summed.
            double total = 0;
            try
            {
                //Sum theo từng table riêng vì mỗi table có cột chỉ tiêu khác nhau
                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    //Tổng table
                    double cellVal;
                    // The position comes from each table's own header template, so the same
                    // cellIndex can point to a different row and column in each table.
                    if (double.TryParse(GeneralFunctions.GetValue(sView, sInfo.Tables[i].Header.StaticCells[cellIndex].CellTemplate.RowIndex, sInfo.Tables[i].Header.StaticCells[cellIndex].CellTemplate.ColIndex), out cellVal))
                        total += cellVal;
                }
            }
            catch (Exception ex)
            {
                // If a lookup throws partway through, the loop stops here and the total of the
                // tables already read is returned.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return total;
        }
        #endregion

        #region "CLICK SPREAD"
        /// <summary>
        /// Handles a click on the active cell, identified by its one-based row and column. Row 83
        /// in column F toggles the dependent cells, and rows 10 and 12 in column D may show a
        /// notice.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Any exception is dropped without logging, and changes already made before it stay in
            // place.
            try
            {
                //Change value radio button [Không xác định Kỳ trả thay]
                if (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1 == 83 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("F"))
                {
                    // Row 82 is the zero-based form of the one-based row 83 tested above.
                    // ColumnLettersToIndex is compared against one-based columns, so 1 is
                    // subtracted to get Spread's zero-based index.
                    int _row = 82; int _col = HTKKFile.ColumnLettersToIndex("F") - 1;
                    int col_I = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int col_P = HTKKFile.ColumnLettersToIndex("P") - 1;
                    // The radio value is read from the first sheet, which is also the sheet whose
                    // cells are locked and cleared below.
                    bool _valueRadio = (bool)winFpSpread.Sheets[0].Cells[_row, _col].Value;
                    // Zero-based rows for one-based rows 85, 87, 89 and 91 in column I.
                    // AutoBindData_0 uses the same list.
                    int[] arrCellId_KTXD = new int[] { 84, 86, 88, 90 };
                    //Checked radio
                    if (_valueRadio)
                    {
                        for (int i = 0; i < arrCellId_KTXD.Length; i++)
                        {
                            // Unlocking only makes the cells editable again. Values left from
                            // before are kept.
                            winFpSpread.Sheets[0].Cells[arrCellId_KTXD[i], col_I].Locked = false;
                        }
                    }
                    else
                    {
                        //lock cells and set value = ''
                        for (int i = 0; i < arrCellId_KTXD.Length; i++)
                        {
                            winFpSpread.Sheets[0].Cells[arrCellId_KTXD[i], col_I].Locked = true;
                        }
                        //[kỳ trả thuế thay cho] NNT
                        winFpSpread.Sheets[0].Cells[84, col_I].ResetValue(); //clear
                        winFpSpread.Sheets[0].Cells[84, col_P].Value = "";//Value = null(Mã số thuế sẽ không xuát hiện trong file XML)
                        //[Mã số thuế] NNT
                        winFpSpread.Sheets[0].Cells[86, col_I].ResetValue(); //clear

                        //Kỳ tính thuế đầu tiên đn:
                        winFpSpread.Sheets[0].Cells[88, col_I].Value = 0;
                        //Số quý
                        winFpSpread.Sheets[0].Cells[90, col_I].ResetFormula(); //clear
                        // The formula is removed first so that the cell holds the literal 0
                        // instead of a computed result.
                        winFpSpread.Sheets[0].Cells[90, col_I].Value = 0;
                    }
                }
                //Change value radio button [Doanh nghiệp hoạt động trong Lĩnh vực sản xuất hoặc các giao dịch xây dựng tại Việt Nam]
                else
                {
                    // The notice appears only when the clicked cell's value converts to true, so
                    // clearing the radio shows nothing.
                    if (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1 == 10 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("D"))
                    {
                        if (ConvertHelpers.ConvertToBool(winFpSpread.ActiveSheet.ActiveCell.Value))
                        {
                            // ShowDialog is modal, so the click handler waits until the user
                            // closes the notice.
                            frmMessage frm = new frmMessage("0337", "3", "1", "Thông báo");
                            frm.ShowDialog();
                        }
                    }
                    //Change value radio button [Doanh nghiệp hoạt động trong Lĩnh vực cung cấp dịch vụ nghiên cứu và phát triển]
                    else
                    {
                        if (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1 == 12 && winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1 == HTKKFile.ColumnLettersToIndex("D"))
                        {
                            // This notice also depends on the period year. For example, 2016 shows
                            // it and 2017 does not.
                            if (ConvertHelpers.ConvertToBool(winFpSpread.ActiveSheet.ActiveCell.Value) && ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2017)
                            {
                                frmMessage frm = new frmMessage("0338", "3", "1", "Thông báo");
                                frm.ShowDialog();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Prepares the first sheet: it sets the J_95 date, copies the sub-item value into J_22,
        /// applies the radio lock rule and, for declaration type B, replaces nine formula cells
        /// with stored values. A failure at any step skips all later steps.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The date is filled only for a fresh form, not for one loaded from a data file.
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    // ArrayCellId results are used as [column, row], so index 1 is passed as the
                    // row.
                    int[] CELLID_A_9_5 = GeneralFunctions.ArrayCellId("J_95");
                    // The start of the fiscal year is held as "dd/MM", and 1900 is appended only
                    // to make it parseable. A day and month that do not exist in 1900, such as
                    // 29/02, throw here.
                    DateTime _today = DateTime.ParseExact(HeaderInfo.NgayBatDauNamTaiChinh + "/" + "1900", "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    DateTime dt = _today.AddMonths(1);
                    dt = dt.AddYears(1);
                    // Trace: "01/04" becomes 1 Apr 1900, then 1 May 1901 after adding one month
                    // and one year. With Nam "2023", the day and month are kept and the year
                    // becomes 2024, giving "01/05/2024".
                    _today = DateTime.ParseExact(dt.ToString("dd/MM/") + (Double.Parse(PeriodInfo.Nam) + 1).ToString(), "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    sView.Cells[CELLID_A_9_5[1], CELLID_A_9_5[0]].Value = _today.ToString("dd/MM/yyyy");
                }
                // This runs on every bind, whether or not the sheet was read from a file.
                sView.Cells[GeneralFunctions.ArrayCellId("J_22")[1], GeneralFunctions.ArrayCellId("J_22")[0]].Text = PeriodInfo.TieuMucHachToanVal;

                // This is the same F83 radio cell that ButtonClick_0 handles. Here the lock state
                // is only re-applied on bind, and values are never cleared.
                int _row = 82; int _col = HTKKFile.ColumnLettersToIndex("F") - 1;
                int col_I = HTKKFile.ColumnLettersToIndex("I") - 1;
                bool _valueRadio = false;
                // Defaults to unchecked, so the dependent cells are locked when the radio value is
                // absent. A present cell with a null value is treated as unchecked.
                if (sView.Cells[_row, _col] != null && sView.Cells[_row, _col].Value != null)
                {
                    // A non-boolean value makes this cast throw. The catch then logs it, and the
                    // lock rule and the type B copy are skipped.
                    _valueRadio = (bool)sView.Cells[_row, _col].Value;
                }
                int[] arrCellId_KTXD = new int[] { 84, 86, 88, 90 };
                //Checked radio
                if (_valueRadio)
                {
                    //Unlock cell [Mã số thuế], [Kỳ tính thuế đầu tiên đn], [Số quý]
                    for (int i = 0; i < arrCellId_KTXD.Length; i++)
                    {
                        sView.Cells[arrCellId_KTXD[i], col_I].Locked = false;
                    }
                }
                else
                {
                    //lock cells
                    for (int i = 0; i < arrCellId_KTXD.Length; i++)
                    {
                        sView.Cells[arrCellId_KTXD[i], col_I].Locked = true;
                    }
                }

                // Each C_n is an index into the first sheet's StaticCells and is paired with the
                // O-column cell named on the next line. For example, static cell 7 feeds O_31.
                int C_7 = 7;
                int[] A_31 = GeneralFunctions.ArrayCellId("O_31");

                int C_12 = 12;
                int[] A_37 = GeneralFunctions.ArrayCellId("O_37");

                int C_21 = 21;
                int[] A_46 = GeneralFunctions.ArrayCellId("O_46");

                int C_25 = 25;
                int[] A_51 = GeneralFunctions.ArrayCellId("O_51");

                int C_28 = 28;
                int[] A_54 = GeneralFunctions.ArrayCellId("O_54");

                int C_35 = 35;
                int[] A_61 = GeneralFunctions.ArrayCellId("O_61");

                int C_36 = 36;
                int[] A_62 = GeneralFunctions.ArrayCellId("O_62");

                int C_39 = 39;
                int[] A_65 = GeneralFunctions.ArrayCellId("O_65");

                int C_43 = 43;
                int[] A_69 = GeneralFunctions.ArrayCellId("O_69");

                // For any other declaration type, the O cells keep their formulas.
                if (PeriodInfo.LoaiToKhai == "B") //LoaiTK: A - CHINH THUC, B-BO SUNG, C-THAY THE
                {
                    // double.Parse throws on an empty or non-numeric stored value. Copies made
                    // before it remain, and the rest are skipped.
                    double A31 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[C_7].Value);
                    // Removing the formula first keeps the copied value fixed instead of letting
                    // it be recalculated.
                    sView.Cells[A_31[1], A_31[0]].ResetFormula();
                    sView.Cells[A_31[1], A_31[0]].Value = A31;

                    double A37 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[C_12].Value);
                    sView.Cells[A_37[1], A_37[0]].ResetFormula();
                    sView.Cells[A_37[1], A_37[0]].Value = A37;

                    double A46 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[C_21].Value);
                    sView.Cells[A_46[1], A_46[0]].ResetFormula();
                    sView.Cells[A_46[1], A_46[0]].Value = A46;

                    double A51 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[C_25].Value);
                    sView.Cells[A_51[1], A_51[0]].ResetFormula();
                    sView.Cells[A_51[1], A_51[0]].Value = A51;

                    double A54 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[C_28].Value);
                    sView.Cells[A_54[1], A_54[0]].ResetFormula();
                    sView.Cells[A_54[1], A_54[0]].Value = A54;

                    double A61 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[C_35].Value);
                    sView.Cells[A_61[1], A_61[0]].ResetFormula();
                    sView.Cells[A_61[1], A_61[0]].Value = A61;

                    double A62 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[C_36].Value);
                    sView.Cells[A_62[1], A_62[0]].ResetFormula();
                    sView.Cells[A_62[1], A_62[0]].Value = A62;

                    double A65 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[C_39].Value);
                    sView.Cells[A_65[1], A_65[0]].ResetFormula();
                    sView.Cells[A_65[1], A_65[0]].Value = A65;

                    double A69 = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[C_43].Value);
                    sView.Cells[A_69[1], A_69[0]].ResetFormula();
                    sView.Cells[A_69[1], A_69[0]].Value = A69;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// On a fresh sheet 4, fills the five years before the period year. Then, on every bind, it
        /// locks O51 of the first sheet and links it to M32 of sheet 4.
        /// </summary>
        public void AutoBindData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                if (!ToKhaiInfo.SheetInfos[4].IsReadDataFile)
                {
                    SheetView sViewTemp = winFpSpread.Sheets[4];
                    // For example, Nam 2023 gives the years 2018 to 2022.
                    int curentYear = int.Parse(PeriodInfo.Nam);
                    int fromYear = curentYear - 5;
                    for (int i = 0; i < 5; i++)
                    {
                        // Zero-based rows 25 to 29 and column 2 are one-based rows 26 to 30 in
                        // column C.
                        sViewTemp.Cells[25 + i, 2].Value = fromYear + i;
                        // A new number type is created for each cell, with no decimals and no
                        // thousands separator, so a year shows as 2018 rather than 2.018.
                        FarPoint.Win.Spread.CellType.NumberCellType numberCellCtrl = new FarPoint.Win.Spread.CellType.NumberCellType();
                        numberCellCtrl.Separator = ".";
                        numberCellCtrl.DecimalSeparator = ",";
                        numberCellCtrl.DecimalPlaces = 0;
                        numberCellCtrl.ShowSeparator = false;
                        sViewTemp.Cells[25 + i, 2].CellType = numberCellCtrl;
                    }
                }

                winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                // The sheet name is quoted so that the reference still works when the name
                // contains spaces. Locking the cell keeps the linked total from being typed over.
                winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "\'" + winFpSpread.Sheets[4].SheetName + "\'!M32";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills the same year rows as AutoBindData_4, but on the sheet passed in and gated by the
        /// sixth sheet info. It sets no formula link on the first sheet.
        /// </summary>
        public void AutoBindData_5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                if (!ToKhaiInfo.SheetInfos[5].IsReadDataFile)
                {
                    int curentYear = int.Parse(PeriodInfo.Nam);
                    int fromYear = curentYear - 5;
                    for (int i = 0; i < 5; i++)
                    {
                        sView.Cells[25 + i, 2].Value = fromYear + i;
                        FarPoint.Win.Spread.CellType.NumberCellType numberCellCtrl = new FarPoint.Win.Spread.CellType.NumberCellType();
                        numberCellCtrl.Separator = ".";
                        numberCellCtrl.DecimalSeparator = ",";
                        numberCellCtrl.DecimalPlaces = 0;
                        numberCellCtrl.ShowSeparator = false;
                        sView.Cells[25 + i, 2].CellType = numberCellCtrl;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Locks cell O61 on the first sheet.
        /// </summary>
        public void AutoBindData_6(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Locks the same O61 cell as AutoBindData_6.
        /// </summary>
        public void AutoBindData_7(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_8(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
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
        /// Locks O65 on the first sheet and links it to cell AR19 of sheet 9.
        /// </summary>
        public void AutoBindData_9(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "\'" + winFpSpread.Sheets[9].SheetName + "\'!AR19";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Links O64 on the first sheet to cell E28 of sheet 24, but only while that sheet is
        /// visible. When it is hidden, whatever O64 already holds is left untouched. This method
        /// does not lock the cell.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (winFpSpread.Sheets[24].Visible)
                {
                    winFpSpread.Sheets[0].Cells[63, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "\'" + winFpSpread.Sheets[24].SheetName + "\'!E28";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
