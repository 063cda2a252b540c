/*
 * Binds and recalculates a two-sheet FarPoint declaration form: Sheets[0] holds the declaration's
 * totals and Sheets[1] a detail table whose rows feed them. At load, AutoBindData_0 saves column-U
 * formulas and an "E_49" formula template into the shared dicFormulaTK, hides rows for annual
 * periods, totals the detail sheet into U54 and locks U58 and U59 by period. AutoBindData_1
 * gathers per-row arrays into the shared dicTongCT20a and dicTongCT20 dictionaries. Refresh_1 and
 * CellEditchange_1 later read the "E_49" template, so AutoBindData_0 must have run first. Each
 * method catches any exception and logs it under its own name, leaving changes made before the
 * failure on the sheets.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public partial class CostAllocationForm
    {
        private DateTime dateNamDau;
        private DateTime dateNamCuoi;

        /// <summary>
        /// Prepares the first sheet at load. Row numbers in this method are one-based, and each
        /// cell access subtracts one to get FarPoint's zero-based index.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Both sheets are indexed directly, so the workbook must have at least two sheets.
                SheetView sheet1 = winFpSpread.Sheets[0];
                SheetView sheet2 = winFpSpread.Sheets[1];

                // Metadata for the detail sheet; when it is null, the detail total below is
                // skipped.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // One-based rows 47, 49 and 90 of the first sheet; they are accessed at indexes
                // 46, 48 and 89.
                int rowNonTaxdebett = 47;
                int rowDeduction = 49;
                int rowTaxdued = 90;

                // Every use of these column numbers lowers them by one before indexing a cell.
                int colMS = HTKKFile.ColumnLettersToIndex("P"); //MS
                int colExpiredLastTime = HTKKFile.ColumnLettersToIndex("R"); //Expired Last Time
                int colNgayLapHD = HTKKFile.ColumnLettersToIndex("G");
                int colKyHieuHD = HTKKFile.ColumnLettersToIndex("H");
                int colSoHD = HTKKFile.ColumnLettersToIndex("I");
                int colNgayGhiSo = HTKKFile.ColumnLettersToIndex("J");
                int colSoGhiSo = HTKKFile.ColumnLettersToIndex("K");
                int colHieuLuong = HTKKFile.ColumnLettersToIndex("N");
                int colHanMua = HTKKFile.ColumnLettersToIndex("P");
                int colLoaikyHD = HTKKFile.ColumnLettersToIndex("S");
                int colLoaiHD = HTKKFile.ColumnLettersToIndex("T");
                int colHopDongMD = HTKKFile.ColumnLettersToIndex("U");
                int colMucdichKD = HTKKFile.ColumnLettersToIndex("V");
                int colMaSoNoiNop = HTKKFile.ColumnLettersToIndex("W");
                int colFileCode = HTKKFile.ColumnLettersToIndex("X");
                int colNgayCapNhapCSDLThue = HTKKFile.ColumnLettersToIndex("Y");
                int colGPDGTrucTiep = HTKKFile.ColumnLettersToIndex("Z");
                int colTenCQCapGP = HTKKFile.ColumnLettersToIndex("AA");
                int colMaNganHang = HTKKFile.ColumnLettersToIndex("AB");
                int colTenNganHang = HTKKFile.ColumnLettersToIndex("AC");
                int colMaSoThueNganHang = HTKKFile.ColumnLettersToIndex("AD");
                int colTenNganThue = HTKKFile.ColumnLettersToIndex("AE");
                int colNgayDauNam = HTKKFile.ColumnLettersToIndex("AF");
                int colNgayCuoiNam = HTKKFile.ColumnLettersToIndex("AG");
                int colNgayThueDuKien = HTKKFile.ColumnLettersToIndex("AI");
                int colNgayPCCSDLThue = HTKKFile.ColumnLettersToIndex("AJ");

                // Zero-based row 53 in column U is cell U54, which the detail sum below may
                // overwrite; its text is read once here, before any change, and gates that step.
                string valueCell_44_E = sheet1.Cells[53, HTKKFile.ColumnLettersToIndex("U") - 1].Text;

                #region Gán công thức cho chỉ tiêu tờ khai
                // Only static cells whose template row is 54 to 62 qualify; each one's column-U
                // formula is read from zero-based row rowIdx - 1 and stored under "U_" plus the
                // row, e.g. "U_56" for row 56.
                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int rowIdx = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    if (rowIdx >= 54 && rowIdx <= 62)
                    {
                        string formula = sheet1.Cells[rowIdx - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula;
                        HTKKFile.AddOrUpdateDicStr(dicFormulaTK, "U_" + rowIdx.ToString(), formula);
                    }
                }

                int colTargetE_45 = HTKKFile.ColumnLettersToIndex("E");
                // Template for E49: blank when L90 is "1", otherwise the trimmed AJ22 of another
                // sheet. The '###' placeholder is replaced with the detail sheet's name by
                // Refresh_1 and CellEditchange_1 before they assign the formula.
                HTKKFile.AddOrUpdateDicStr(dicFormulaTK, "E_49", "IF(L90=\"1\",\"\",TRIM('###'!AJ22))");
                //Xoá CT chỉ tiêu E_49
                winFpSpread.Sheets[0].Cells[rowDeduction - 1, colTargetE_45 - 1].Formula = "";

                #endregion

                #region VB6
                //VB6
                if (PeriodInfo.KieuKy == "Y")
                {
                    // For an annual period, R90 and P90 lose both their text and their formula.
                    // The variables row48 and row50 hold zero-based indexes 46 and 48.
                    winFpSpread.Sheets[0].Cells[rowTaxdued - 1, colExpiredLastTime - 1].Text = "";
                    winFpSpread.Sheets[0].Cells[rowTaxdued - 1, colExpiredLastTime - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[rowTaxdued - 1, colMS - 1].Text = "";
                    winFpSpread.Sheets[0].Cells[rowTaxdued - 1, colMS - 1].Formula = "";
                    //an dong 47,49
                    Row row48 = sheet1.Rows[rowNonTaxdebett - 1];
                    row48.Visible = false;
                    Row row50 = sheet1.Rows[rowDeduction - 1];
                    row50.Visible = false;
                }
                #endregion

                // U54 is recalculated only when detail metadata exists and U54 read as zero, so a
                // nonzero value already in U54 is kept.
                if (sheetInfo != null && ConvertHelpers.ConvertToDouble1(valueCell_44_E) == 0)
                {
                    string keyConvert = sheet2.SheetName;

                    object valueCheckbox1 = sheet1.Cells[rowNonTaxdebett - 1, HTKKFile.ColumnLettersToIndex("B") - 1].Value;
                    Double sumNoreceipts = 0;
                    Double sumNoreceiptsForDeduction = 0;
                    // With the B47 checkbox ticked, or for an annual period, every detail row is
                    // summed; otherwise only rows whose date range lies within the period are
                    // summed.
                    if (ConvertHelpers.ConvertToBool(valueCheckbox1) || PeriodInfo.KieuKy == "Y")
                    {
                        // Only the first table of the detail sheet is read, from its template
                        // start row for RowsValues.Count rows.
                        HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                        HTKKCMCDataLocation location = tableInfo.Location;
                        int tableStartNum = location.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> rowsValues = tableInfo.RowsValues;
                        Dictionary<string, string> dicFormula = new Dictionary<string, string>();
                        for (int i = 0; i < rowsValues.Count; i++)
                        {
                            // Column AC feeds sumNoreceipts and column AE feeds
                            // sumNoreceiptsForDeduction.
                            string valueNoreceipts = sheet2.Cells[tableStartNum + i - 1, colTenNganHang - 1].Text;
                            string valueNoreceiptsForDeduction = sheet2.Cells[tableStartNum + i - 1, colTenNganThue - 1].Text;

                            sumNoreceipts += ConvertHelpers.ConvertToDouble1(valueNoreceipts);
                            sumNoreceiptsForDeduction += ConvertHelpers.ConvertToDouble1(valueNoreceiptsForDeduction);
                        }
                    }
                    else
                    {
                        HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                        HTKKCMCDataLocation location = tableInfo.Location;
                        int tableStartNum = location.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> rowsValues = tableInfo.RowsValues;
                        Dictionary<string, string> dicFormula = new Dictionary<string, string>();
                        for (int i = 0; i < rowsValues.Count; i++)
                        {
                            string valueNoreceipts = sheet2.Cells[tableStartNum + i - 1, colTenNganHang - 1].Text;
                            string valueNoreceiptsForDeduction = sheet2.Cells[tableStartNum + i - 1, colTenNganThue - 1].Text;
                            // Columns Y and Z hold the row's start and end dates, parsed as
                            // dd/MM/yyyy like the period bounds.
                            string valueFromDate = sheet2.Cells[tableStartNum + i - 1, colNgayCapNhapCSDLThue - 1].Text;
                            string valueToDate = sheet2.Cells[tableStartNum + i - 1, colGPDGTrucTiep - 1].Text;

                            DateTime valueFromDateTypeDate = ConvertHelpers.ConvertToDateTime(valueFromDate, "dd/MM/yyyy");
                            DateTime valueToDateTypeDate = ConvertHelpers.ConvertToDateTime(valueToDate, "dd/MM/yyyy");
                            DateTime periodFromDateTypeDate = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");
                            DateTime periodToDateTypeDate = ConvertHelpers.ConvertToDateTime(PeriodInfo.DenNgay, "dd/MM/yyyy");

                            // A row counts only when both of its dates fall inside the period,
                            // ends included. Example: for a period of 01/07/2018 to 30/09/2018, a
                            // row dated 15/07/2018 to 20/08/2018 is kept, but a row dated
                            // 15/06/2018 to 20/07/2018 is dropped because it starts before the
                            // period.
                            if ((valueFromDateTypeDate - periodFromDateTypeDate).TotalDays >= 0 && (valueToDateTypeDate - periodFromDateTypeDate).TotalDays >= 0 &&
                                (valueFromDateTypeDate - periodToDateTypeDate).TotalDays <= 0 && (valueToDateTypeDate - periodToDateTypeDate).TotalDays <= 0)
                            {
                                sumNoreceipts += ConvertHelpers.ConvertToDouble1(valueNoreceipts);
                                sumNoreceiptsForDeduction += ConvertHelpers.ConvertToDouble1(valueNoreceiptsForDeduction);
                            }
                        }
                    }
                    // Only sumNoreceipts is written back, as a number in U54.
                    sheet1.Cells[53, HTKKFile.ColumnLettersToIndex("U") - 1].Value = sumNoreceipts;
                }

                #region Check phần VII không sửa khi hết hạn mua hoá đơn từ máy tính tiền ngày < 01/08/2018
                // PeriodInfo.Nam is the year compared below, and TuNgay is the period's first day.
                string modeTax = PeriodInfo.Nam;
                string fromData = PeriodInfo.TuNgay;
                DateTime dateFromData = ConvertHelpers.ConvertToDateTime(fromData, "dd/MM/yyyy");
                DateTime dateTarget = new DateTime(2018, 08, 01);
                string typePeriod = PeriodInfo.KieuKy;
                // ArrayCellId returns [column, row], and these values are used as cell indexes
                // without the minus-one adjustment.
                int colTargetP_57 = GeneralFunctions.ArrayCellId("U_58")[0];
                int rowTargetP_57 = GeneralFunctions.ArrayCellId("U_58")[1];
                int colTargetP_59 = GeneralFunctions.ArrayCellId("U_59")[0];
                int rowTargetP_59 = GeneralFunctions.ArrayCellId("U_59")[1];
                // U58 and U59 are set to the text "0" and locked for any year after 2018. For a
                // non-annual period they are also locked in 2018 when the period starts on or
                // after 01/08/2018: a period starting 01/08/2018 is locked, one starting
                // 01/07/2018 is not. An annual 2018 period stays editable.
                if (typePeriod.Equals("Y"))
                {
                    if (ConvertHelpers.ConvertToInt(modeTax, 0) > 2018)
                    {
                        sheet1.Cells[rowTargetP_57, colTargetP_57].Value = "0";
                        sheet1.Cells[rowTargetP_57, colTargetP_57].Locked = true;

                        sheet1.Cells[rowTargetP_59, colTargetP_59].Value = "0";
                        sheet1.Cells[rowTargetP_59, colTargetP_59].Locked = true;
                    }
                }
                else
                {
                    if (ConvertHelpers.ConvertToInt(modeTax, 0) > 2018 || (ConvertHelpers.ConvertToInt(modeTax, 0) == 2018 && dateFromData >= dateTarget))
                    {
                        sheet1.Cells[rowTargetP_57, colTargetP_57].Value = "0";
                        sheet1.Cells[rowTargetP_57, colTargetP_57].Locked = true;

                        sheet1.Cells[rowTargetP_59, colTargetP_59].Value = "0";
                        sheet1.Cells[rowTargetP_59, colTargetP_59].Locked = true;
                    }

                }

                #endregion
            }
            catch (Exception ex)
            {
                // The exception is only logged; steps already applied before it stay in place.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        //Sheet2
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Handles the detail sheet at load. It optionally seeds the first row's number,
                // collects per-row arrays into dicTongCT20a and dicTongCT20, and runs
                // FinishImportXML when a static cell carries the "VB6" marker.
                SheetView sheet2 = winFpSpread.Sheets[1];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                List<HTKKCMCCellInfo> lstCellInfo = sheetInfo.StaticCells;

                // On this sheet, column B holds the row-number text that CellEditchange_1 rebuilds
                // from the checkboxes in column G.
                int colPayVAT = HTKKFile.ColumnLettersToIndex("B");
                int colNo = HTKKFile.ColumnLettersToIndex("E");
                int colIsSpecial = HTKKFile.ColumnLettersToIndex("Y");
                int colSerial = HTKKFile.ColumnLettersToIndex("Z");
                int colNo1 = HTKKFile.ColumnLettersToIndex("AA");
                int colSpare = HTKKFile.ColumnLettersToIndex("AC");
                int colDate = HTKKFile.ColumnLettersToIndex("AD");


                // Every table on the detail sheet is scanned, not only the first.
                for (int x = 0; x < sheetInfo.Tables.Count; x++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[x];

                    HTKKCMCDataLocation location = table.Location;
                    int tableStartNum = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowsValues = table.RowsValues;

                    #region VB6

                    // On a first load of a sheet not read from a data file, the first data row's
                    // column B gets "0.0", the same text CellEditchange_1 gives an unticked first
                    // row.
                    if (sheetInfo.IsReadDataFile == false && isFirtLoad)
                    {
                        sheet2.Cells[tableStartNum - 1, colPayVAT - 1].Text = "0.0";
                    }

                    for (int i = 0; i < rowsValues.Count; i++)
                    {
                        // Slashes are removed from the Y and Z texts before they are joined into
                        // the key; for example, "12/05" and "A/1" give "1205A1".
                        string colIsSpecial_Y = sheet2.Cells[tableStartNum + i - 1, colIsSpecial - 1].Text.Replace("/", "");
                        string colSerial_Z = sheet2.Cells[tableStartNum + i - 1, colSerial - 1].Text.Replace("/", "");
                        string colNo1_AA = sheet2.Cells[tableStartNum + i - 1, colNo1 - 1].Text;
                        string colNo_E = sheet2.Cells[tableStartNum + i - 1, colNo - 1].Text;


                        // Only rows with a value in column AA contribute an entry.
                        if (!HTKKFormater.isNullString(colNo1_AA))
                        {
                            string Key = colIsSpecial_Y + colSerial_Z;
                            // GetValueCustom receives the row and column without the minus-one
                            // used for direct cell access, and reads column AC as a number cell.
                            string arrMST_14_015_13 = GeneralFunctions.GetValueCustom(sheet2, tableStartNum + i, colSpare, "NumberCellType");
                            // Slots hold columns E, AA and AC converted to double, then a constant
                            // 1.
                            double[] value = new double[] {
                                ConvertHelpers.ConvertToDouble(colNo_E),
                                ConvertHelpers.ConvertToDouble(colNo1_AA),
                                ConvertHelpers.ConvertToDouble(arrMST_14_015_13),
                                1 //Default
                            };
                            // The same array instance goes into both dictionaries under the same
                            // key; AddOrUpdateDicArr decides how a repeated key is handled.
                            AddOrUpdateDicArr(dicTongCT20a, Key, value);
                            AddOrUpdateDicArr(dicTongCT20, Key, value);
                        }
                    }

                }

                #endregion

                #region test
                // isDataVB6 is a shared field that is set here but never cleared, so a true value
                // left from an earlier call also leads to FinishImportXML.
                foreach (HTKKCMCCellInfo cellInfo in lstCellInfo)
                {
                    if (cellInfo.Value == "VB6")
                    {
                        isDataVB6 = true;
                        break;

                    }
                }
                if (isDataVB6)
                    FinishImportXML(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Load dữ liệu, sự kiện change
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The try block is empty, so edits on the first sheet do nothing in this method.
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Cập nhật công thức theo loại thao tác
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            // actionType 2 removes the formulas from E49 and from U54, U55, U56, U57, U59 and U62,
            // leaving E49 empty and the U cells at 0. actionType 1 assigns formulas to them again.
            // Any other value changes nothing.
            try
            {
                //type = 1 more receipt manager.
                //type = 2 delete receipt manager.
                int colTargetE_45 = HTKKFile.ColumnLettersToIndex("E");
                int row49 = 49;
                string formulaE_45 = "";


                //Thông tin tờ khai
                int row53 = 54; //Tổng doanh thu            
                // The formula strings below use row54 (55), row56 (57) and row57 (58) as one-based
                // spreadsheet row numbers.
                int row54 = 55; //doanh thu không chiu thuế           
                int row55 = 56; //Tổng doanh thu đủ điều kiện khấu trừ (Cột U/56/55*0.05)  
                int row56 = 57; //Thuế GTGT của HHDV của hoá đơn từ máy tính tiền (Cột U/57/56)  
                int row57 = 58; //Doanh số HH,DV mua vào trong kỳ (Cột U/58/57)
                int row58 = 59; //thuế GTGT được khấu trừ phát sinh trong kỳ (Cột U/59/58)
                int row59 = 60;  //thuế GTGT HH mua vào trong kỳ được khấu trừ kỳ này (Cột U/60/59) 
                int row60 = 61; //ĐIỀU CHỈNH GIẢM THUẾ GTGT ĐƯỢC KHẤU TRỪ, HOÀN THUẾ (GIẢM THUẾ GTGT ĐẦU VÀO KHẤU TRỪ) (Cột U/59/58)
                int row61 = 62; //Thuế GTGT phải nộp của hoạt động sản xuất, kinh doanh trong kỳ (chỉ tiêu số (46) của tờ khai)

                int row67 = 73; //Bỏ delete
                int row69 = 75; //Bỏ delete
                int[] arrP_57;


                // Zero-based index 48 is row 49, so this is cell E49 of the first sheet.
                if (actionType == 2)
                {
                    //Chỉ tiêu 49 và bảng kê xoá công thức
                    winFpSpread.Sheets[0].Cells[48, colTargetE_45 - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[48, colTargetE_45 - 1].Text = "";

                    // ArrayCellId gives [column, row], so element 1 is the row index.
                    arrP_57 = GeneralFunctions.ArrayCellId("U_54");
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Value = 0;

                    arrP_57 = GeneralFunctions.ArrayCellId("U_55");
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Value = 0;

                    arrP_57 = GeneralFunctions.ArrayCellId("U_56");
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Value = 0;

                    arrP_57 = GeneralFunctions.ArrayCellId("U_57");
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Value = 0;

                    arrP_57 = GeneralFunctions.ArrayCellId("U_59");
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Value = 0;

                    arrP_57 = GeneralFunctions.ArrayCellId("U_62");
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Value = 0;

                }
                else if (actionType == 1)
                {
                    //Chỉ tiêu 49 và  bảng kê set công thức
                    arrP_57 = GeneralFunctions.ArrayCellId("B_45");
                    // E49 gets its formula only when the B_45 cell's value converts to true;
                    // otherwise its current content is left as it is.
                    if (ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Value))
                    {
                        // Depends on AutoBindData_0 having stored "E_49". The '###' placeholder
                        // becomes the detail sheet's name, so a sheet named "PL" gives
                        // TRIM('PL'!AJ22).
                        dicFormulaTK.TryGetValue("E_49", out formulaE_45);
                        winFpSpread.Sheets[0].Cells[48, colTargetE_45 - 1].Formula = formulaE_45.Replace("###", winFpSpread.Sheets[1].SheetName);
                    }

                    //chỉ tiêu số 53: mã: 389
                    arrP_57 = GeneralFunctions.ArrayCellId("U_54");
                    // U54 and U55 take their values from AE54 and AE55 on the same sheet.
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Formula = "AE54";
                    //gt: 419
                    arrP_57 = GeneralFunctions.ArrayCellId("U_55");
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Formula = "AE55";

                    //chỉ tiêu số 55: Mã 420
                    string formula = @"ROUND(U" + row54.ToString() + "*0.05,0)";
                    arrP_57 = GeneralFunctions.ArrayCellId("U_56");
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Formula = formula;

                    //chỉ tiêu số 57: Mã 
                    arrP_57 = GeneralFunctions.ArrayCellId("U_57");
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Formula = formula;

                    //chỉ tiêu số 59: Mã 
                    string formulaU_59 = "IF(U" + row54.ToString() + "<>0,ROUND(U" + row56.ToString() + "*(U" + row57.ToString() + "/U" + row54.ToString() + ")*0.5,0),0)";
                    arrP_57 = GeneralFunctions.ArrayCellId("U_59");
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Formula = formulaU_59;

                    //chỉ tiêu số 62: Mã 
                    string formulaU_62 = "IF(U57-U59+U61>0,U57-U59+U61,0)";
                    arrP_57 = GeneralFunctions.ArrayCellId("U_62");
                    winFpSpread.Sheets[0].Cells[arrP_57[1], arrP_57[0]].Formula = formulaU_62;

                }

            }
            catch (Exception ex)
            {
                // A failure partway leaves some cells refreshed and others not.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        /// <summary>
        /// Load dữ liệu, sự kiện change
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Responds to an edit on the detail sheet. iRow and iCol are one-based and are matched
            // against one-based column numbers; the branches act only for edits in columns F, P,
            // AI and G.
            try
            {
                //Sheet2
                SheetView sheet2 = winFpSpread.Sheets[1];
                // These column numbers follow the detail sheet's layout and differ from the
                // same-named ones in AutoBindData_0.
                int colMS = HTKKFile.ColumnLettersToIndex("F"); //MS           
                int colHieuLuong = HTKKFile.ColumnLettersToIndex("H"); //Hieu luc
                int colNgayLapHD = HTKKFile.ColumnLettersToIndex("I");
                int colSoNT = HTKKFile.ColumnLettersToIndex("J");
                int colSoLapHoaDon = HTKKFile.ColumnLettersToIndex("K");
                int colNgayGhiSoHDON = HTKKFile.ColumnLettersToIndex("N");
                int colSoGhiSo = HTKKFile.ColumnLettersToIndex("P");
                int colPhanLoaiHD = HTKKFile.ColumnLettersToIndex("S");
                int colSoHD = HTKKFile.ColumnLettersToIndex("T");
                int colTrangThaiHD = HTKKFile.ColumnLettersToIndex("U");
                int colMaDangPhaiHanhHoaDon = HTKKFile.ColumnLettersToIndex("V");
                int colCoSoKinhDoanh = HTKKFile.ColumnLettersToIndex("W");
                int colChuaPhanHoi = HTKKFile.ColumnLettersToIndex("X");
                int colLoaikyHD = HTKKFile.ColumnLettersToIndex("Y");
                int colLoaiHD = HTKKFile.ColumnLettersToIndex("Z");
                int colHopDongMD = HTKKFile.ColumnLettersToIndex("AA");
                int colMucdichKD = HTKKFile.ColumnLettersToIndex("AB");
                int colMaSoNoiNop = HTKKFile.ColumnLettersToIndex("AC");
                int colFileCode = HTKKFile.ColumnLettersToIndex("AD");
                int colTenCQCapGP = HTKKFile.ColumnLettersToIndex("AE");
                int colGPDGTrucTiep = HTKKFile.ColumnLettersToIndex("AF");
                int colTenCQCapCGP = HTKKFile.ColumnLettersToIndex("AG");
                int colMaTenNganHang = HTKKFile.ColumnLettersToIndex("AI");
                int colMaSoThueNganHang = HTKKFile.ColumnLettersToIndex("AJ");

                // Editing column F: a two-element dicDMHopDong entry for the trimmed text puts its
                // first element in column E, one to the left (colMS - 2 as a zero-based index).
                if (iCol == colMS)
                {
                    string[] dataBinding = null;
                    dicDMHopDong.TryGetValue(sheet2.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out dataBinding);
                    if (dataBinding != null && dataBinding.Length == 2)
                    {
                        sheet2.Cells[(int)iRow - 1, colMS - 2].Text = dataBinding[0];
                    }

                    //Data binding to:16 (Ma so noi nop
                    string[] dataBinding2 = null;
                    // The entry for column AI in dicDMTTHopDong decides the AJ code: a first
                    // element of "01" builds it, while any other entry or no entry clears it.
                    dicDMTTHopDong.TryGetValue(sheet2.Cells[(int)iRow - 1, colMaTenNganHang - 1].Text.Trim(), out dataBinding2);
                    if (dataBinding2 != null && dataBinding2[0] == "01")
                    {
                        string batchCode = sheet2.Cells[(int)iRow - 1, colLoaikyHD - 1].Text.Replace("/", "");
                        string valueCodeColA = sheet2.Cells[(int)iRow - 1, colMS - 2].Text;
                        // The code is maCQTNoiNop, "_", mst followed by "000", "_", column Y
                        // without slashes, "_", column E. Example: "C1", "M2", "01/22" and "K"
                        // give "C1_M2000_0122_K".
                        sheet2.Cells[(int)iRow - 1, colMaSoThueNganHang - 1].Text = TTinChung.maCQTNoiNop + "_" + TTinChung.mst + "000_" + batchCode + "_" + valueCodeColA;
                    }
                    else
                        sheet2.Cells[(int)iRow - 1, colMaSoThueNganHang - 1].Text = "";
                    // The composite code is refreshed before CellChange_1 runs, so that
                    // handler sees the new value.
                    CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, (int)iRow, (int)iCol);
                }
                //Data binding to: 18.

                if (iCol == colSoGhiSo)
                {
                    // Editing column P writes the first element of a two-element dicDMMucDich
                    // entry into column O.
                    string[] dataBinding = dicDMMucDich[sheet2.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (dataBinding.Length == 2)
                    {
                        sheet2.Cells[(int)iRow - 1, colSoGhiSo - 2].Text = dataBinding[0];
                    }
                }
                
                //Data binding to : 18.
                if (iCol == colMaTenNganHang)
                {
                    // Editing column AI: a two-element entry puts its first element in AH, no
                    // entry clears AH, and an entry of any other length leaves AH as it was.
                    string[] dataBinding = null;
                    dicDMTTHopDong.TryGetValue(sheet2.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out dataBinding);
                    if (dataBinding != null && dataBinding.Length == 2)
                    {
                        sheet2.Cells[(int)iRow - 1, colMaTenNganHang - 2].Text = dataBinding[0];
                    }
                    else if (dataBinding == null)
                    {
                        sheet2.Cells[(int)iRow - 1, colMaTenNganHang - 2].Text = "";
                    }

                    // For code "01", the AJ code is rebuilt as in the column-F branch. E49 on the
                    // first sheet then follows the detail sheet's visibility: if visible, it gets
                    // the E_49 template with the sheet name; if hidden, both its formula and value
                    // are cleared.
                    if (dataBinding != null && dataBinding[0] == "01")
                    {
                        string batchCode = sheet2.Cells[(int)iRow - 1, colLoaikyHD - 1].Text.Replace("/", "");
                        string valueCodeColA = sheet2.Cells[(int)iRow - 1, colMS - 2].Text;
                        sheet2.Cells[(int)iRow - 1, colMaSoThueNganHang - 1].Text = TTinChung.maCQTNoiNop + "_" + TTinChung.mst + "000_" + batchCode + "_" + valueCodeColA;
                        int rowId = 44;
                        int colId = HTKKFile.ColumnLettersToIndex("B") - 1;
                        int[] cellNameSpecialFound = GeneralFunctions.ArrayCellId("E_49");
                        int[] cellNameSpecialFound2 = GeneralFunctions.ArrayCellId("AJ_22");
                        if (winFpSpread.Sheets[1].Visible)
                        {
                            string formulaE_45 = "";
                            dicFormulaTK.TryGetValue("E_49", out formulaE_45);
                            winFpSpread.Sheets[0].Cells[cellNameSpecialFound[1], cellNameSpecialFound[0]].Formula = formulaE_45.Replace("###", winFpSpread.Sheets[1].SheetName);
                        }
                        else
                        {
                            winFpSpread.Sheets[0].Cells[cellNameSpecialFound[1], cellNameSpecialFound[0]].Formula = "";
                            winFpSpread.Sheets[0].Cells[cellNameSpecialFound[1], cellNameSpecialFound[0]].Value = "";
                        }
                    }
                    else
                        sheet2.Cells[(int)iRow - 1, colMaSoThueNganHang - 1].Text = "";
                }
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                int colPayVAT = HTKKFile.ColumnLettersToIndex("G");
                int colPayVAT_Sheet1 = HTKKFile.ColumnLettersToIndex("B");
                // Editing column G renumbers column B of every row in every table from the
                // checkboxes in G. The first row gets "1" if ticked or "0.0" if not, and each
                // later row derives its text from the row above.
                if (iCol == colPayVAT)
                {
                    string stt = "";
                    for (int x = 0; x < sheetInfo.Tables.Count; x++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[x];

                        HTKKCMCDataLocation location = table.Location;
                        int tableStartNum = location.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> rowsValues = table.RowsValues;
                        for (int i = 0; i < rowsValues.Count; i++)
                        {
                            object cellCheckboxValue = sheet2.Cells[tableStartNum + i - 1, colPayVAT - 1].Value;
                            if (i == 0)
                            {
                                // The first row is centered when ticked and left-aligned when not.
                                if ((bool)cellCheckboxValue == true)
                                {
                                    sheet2.Cells[tableStartNum + i - 1, colPayVAT_Sheet1 - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                    sheet2.Cells[tableStartNum + i - 1, colPayVAT_Sheet1 - 1].Text = "1";
                                }
                                else
                                {
                                    sheet2.Cells[tableStartNum + i - 1, colPayVAT_Sheet1 - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                    sheet2.Cells[tableStartNum + i - 1, colPayVAT_Sheet1 - 1].Text = "0.0";
                                }
                            }
                            else
                            {
                                // A ticked row takes the next whole number after the integer part
                                // above. An unticked row keeps the integer part and raises the
                                // fraction, or, below a whole number n, becomes (n+1).0. Example:
                                // ticks true, false, false, true give 1, 2.0, 2.1, 3; ticks false,
                                // false give 0.0, 0.1.
                                if ((bool)cellCheckboxValue == true)
                                {
                                    stt = sheet2.Cells[tableStartNum + i - 2, colPayVAT_Sheet1 - 1].Text;
                                    // Text counts as dotted only when the dot is not its first
                                    // character.
                                    if (stt.IndexOf(".") > 0)
                                    {
                                        sheet2.Cells[tableStartNum + i - 1, colPayVAT_Sheet1 - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                        sheet2.Cells[tableStartNum + i - 1, colPayVAT_Sheet1 - 1].Text = (ConvertHelpers.ConvertToInt(stt.Split('.')[0], 0) + 1).ToString();
                                    }
                                    else
                                    {
                                        sheet2.Cells[tableStartNum + i - 1, colPayVAT_Sheet1 - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                        sheet2.Cells[tableStartNum + i - 1, colPayVAT_Sheet1 - 1].Text = (ConvertHelpers.ConvertToInt(stt, 0) + 1).ToString();
                                    }
                                }
                                else
                                {
                                    stt = sheet2.Cells[tableStartNum + i - 2, colPayVAT_Sheet1 - 1].Text;
                                    if (stt.IndexOf(".") > 0)
                                    {
                                        sheet2.Cells[tableStartNum + i - 1, colPayVAT_Sheet1 - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                        sheet2.Cells[tableStartNum + i - 1, colPayVAT_Sheet1 - 1].Text = stt.Split('.')[0] + "." + (ConvertHelpers.ConvertToInt(stt.Split('.')[1], 0) + 1).ToString();
                                    }
                                    else
                                    {
                                        sheet2.Cells[tableStartNum + i - 1, colPayVAT_Sheet1 - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                        sheet2.Cells[tableStartNum + i - 1, colPayVAT_Sheet1 - 1].Text = (ConvertHelpers.ConvertToInt(stt, 0) + 1).ToString() + ".0";
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Rows already renumbered before a failure keep their new text.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
