/*
 * Drives a spreadsheet form whose rows are grouped under contract rows, meaning rows whose code
 * equals MA_HOP_DONG. Buttons open Excel list templates. Imported sheets 1 and 2 get follow-up
 * flags for each contract group and are then rebound. STT numbers are rebuilt, and a contract's
 * dates are split into payment periods and calendar-year pieces. Row numbers passed between
 * methods are 1-based, and every cell access subtracts 1. TinhKyThanhToanOnDinh first clears
 * earlier rows with XoaHangTheoHopDong, then takes periods from TuDongTachKy, which asks
 * TachKyNhoHonNeuVatNam for year pieces, and inserts one row per period; the checks and
 * renumbering read back the codes and STT text those steps leave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler2
    {
        #region Click On Button
        /// <summary>
        /// Reacts only to a click on row 0, column 2; every other cell does nothing. The spread,
        /// declaration and period arguments are not read. Exceptions are logged under the method's
        /// name and thrown again to the caller.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_ND15_TTS_TT40.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same row 0, column 2 rule as ButtonClick_3, opening a different template.
        /// </summary>
        public void ButtonClick_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_23_24_TTS_TT40.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same row 0, column 2 rule as ButtonClick_3, opening a third template.
        /// </summary>
        public void ButtonClick_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_NQ142_TTS_TT40.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies the named template from the excel folder under HTKKConfig.INTERFACE_TEMPLATES
        /// into the user's temp folder. It then opens that copy with the program the shell
        /// associates with its extension, so edits made there never touch the template itself. Any
        /// failure, such as a missing template, is logged and reported through a frmMessage dialog
        /// instead of being thrown.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string sFile = Path.GetTempPath() + sFileName;
                // Overwrite is true, so a second click replaces the copy left by the first instead
                // of failing because the file already exists.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, sFile, true);
                System.Diagnostics.Process.Start(sFile);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }
        #endregion
        #region FinishImportXML
        /// <summary>
        /// Runs after an XML import. On sheets 1 and 2, rows are grouped by their column B code. A
        /// lead row with a positive price in AA and text in AB, AC and AE has its code cut at the
        /// first dot and is passed with its group to Set1RowHDToAllRowKy. Every later row of the
        /// group gets two flag cells set to 0 or 1. Both sheets are then rebound.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // A null entry skips sheet 1 here and also its AutoBindData_1 call further down.
                if (sheetInfo != null)
                {
                    // Letter columns become indices that the code treats as 1-based; every cell
                    // access below subtracts 1.
                    int colMaHopDong = HTKKFile.ColumnLettersToIndex("B");
                    int colTenHopDong = HTKKFile.ColumnLettersToIndex("D");
                    int colTuNgay = HTKKFile.ColumnLettersToIndex("E");
                    int colDenNgay = HTKKFile.ColumnLettersToIndex("F");
                    int colValueGia = HTKKFile.ColumnLettersToIndex("AA");
                    int colValueNguoiNop = HTKKFile.ColumnLettersToIndex("AB");
                    int colValueBienSo = HTKKFile.ColumnLettersToIndex("AC");
                    int colValueQuan = HTKKFile.ColumnLettersToIndex("AE");
                    int colValueSoNha = HTKKFile.ColumnLettersToIndex("AF");
                    int colValueTemVat = HTKKFile.ColumnLettersToIndex("AH");
                    int colValueNam = HTKKFile.ColumnLettersToIndex("AG");
                    int colDataLoad = HTKKFile.ColumnLettersToIndex("BB");
                    // Each key maps to the 1-based row numbers sharing that column B value. The
                    // first entry of each list is used as the group's lead row, so every list must
                    // hold at least one row.
                    Dictionary<string, List<int>> dicListHD = LayCacHangCungHopDong(sView, sheetInfo, colMaHopDong);
                    foreach (KeyValuePair<string, List<int>> item in dicListHD)
                    {
                        var itemTmp = item;
                        var row = itemTmp.Value[0];
                        var maHD = sView.Cells[row - 1, colMaHopDong - 1].Text.Trim();
                        var tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                        var denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                        // A null cell Value converts to 0 and fails the check below. Non-numeric
                        // text throws, which ends the whole import step in the catch.
                        var valueGia = Convert.ToDouble(sView.Cells[row - 1, colValueGia - 1].Value);
                        var valueNguoiNop = sView.Cells[row - 1, colValueNguoiNop - 1].Text.Trim();
                        var valueBienSo = sView.Cells[row - 1, colValueBienSo - 1].Text.Trim();
                        var valueQuan = sView.Cells[row - 1, colValueQuan - 1].Text.Trim();
                        if (valueGia > 0 && !string.IsNullOrEmpty(valueNguoiNop) && !string.IsNullOrEmpty(valueBienSo) && !string.IsNullOrEmpty(valueQuan))
                        {
                            // Keeps only the text before the first dot, so a code read as "12.0"
                            // becomes "12".
                            if (maHD.IndexOf(".") >= 0) maHD = maHD.Substring(0, maHD.IndexOf("."));
                            Set1RowHDToAllRowKy(sView, itemTmp.Value, colMaHopDong, colTenHopDong, "1", maHD);
                        }
                        if (itemTmp.Value.Count > 1)
                        {
                            for (int j = 1; j < itemTmp.Value.Count; j++)
                            {
                                var rowKyTiepTheo = itemTmp.Value[j];
                                // Each later row is first reset to 0 in column AF and column D.
                                // Both become 1 only when the row's column E text differs from
                                // MA_HOP_DONG and its column F text is empty. Example: E holds
                                // another code and F is blank, giving AF = 1 and D = 1; E equal to
                                // MA_HOP_DONG leaves both at 0.
                                sView.Cells[rowKyTiepTheo - 1, colValueSoNha - 1].Value = 0;
                                sView.Cells[rowKyTiepTheo - 1, colTenHopDong - 1].Value = 0;
                                var maHDKyTiepTheo = sView.Cells[rowKyTiepTheo - 1, colTuNgay - 1].Text.Trim();
                                var tenHDKyTiepTheo = sView.Cells[rowKyTiepTheo - 1, colDenNgay - 1].Text.Trim();
                                if(maHDKyTiepTheo != MA_HOP_DONG && string.IsNullOrEmpty(tenHDKyTiepTheo))
                                {
                                    sView.Cells[rowKyTiepTheo - 1, colValueSoNha - 1].Value = 1;
                                    sView.Cells[rowKyTiepTheo - 1, colTenHopDong - 1].Value = 1;
                                }
                            }
                        }
                    }
                }
                // Sheet 2 follows the same steps as sheet 1, except that the flag on later rows
                // goes to column AI instead of AF.
                SheetView sView2 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo2 = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo2 != null)
                {
                    int colMaHopDong = HTKKFile.ColumnLettersToIndex("B");
                    int colTenHopDong = HTKKFile.ColumnLettersToIndex("D");
                    int colTuNgay = HTKKFile.ColumnLettersToIndex("E");
                    int colDenNgay = HTKKFile.ColumnLettersToIndex("F");
                    int colValueGia = HTKKFile.ColumnLettersToIndex("AA");
                    int colValueNguoiNop = HTKKFile.ColumnLettersToIndex("AB");
                    int colValueBienSo = HTKKFile.ColumnLettersToIndex("AC");
                    int colValueQuan = HTKKFile.ColumnLettersToIndex("AE");
                    int colValueTemVat = HTKKFile.ColumnLettersToIndex("AI");
                    Dictionary<string, List<int>> dicListHD = LayCacHangCungHopDong(sView2, sheetInfo2, colMaHopDong);
                    foreach (KeyValuePair<string, List<int>> item in dicListHD)
                    {
                        var itemTmp = item;
                        var row = itemTmp.Value[0];
                        var maHD = sView2.Cells[row - 1, colMaHopDong - 1].Text.Trim();
                        var tuNgay = sView2.Cells[row - 1, colTuNgay - 1].Text.Trim();
                        var denNgay = sView2.Cells[row - 1, colDenNgay - 1].Text.Trim();
                        var valueGia = Convert.ToDouble(sView2.Cells[row - 1, colValueGia - 1].Value);
                        var valueNguoiNop = sView2.Cells[row - 1, colValueNguoiNop - 1].Text.Trim();
                        var valueBienSo = sView2.Cells[row - 1, colValueBienSo - 1].Text.Trim();
                        var valueQuan = sView2.Cells[row - 1, colValueQuan - 1].Text.Trim();
                        if (valueGia > 0 && !string.IsNullOrEmpty(valueNguoiNop) && !string.IsNullOrEmpty(valueBienSo) && !string.IsNullOrEmpty(valueQuan))
                        {
                            if (maHD.IndexOf(".") >= 0) maHD = maHD.Substring(0, maHD.IndexOf("."));
                            Set1RowHDToAllRowKy(sView2, itemTmp.Value, colMaHopDong, colTenHopDong, "1", maHD);
                        }
                        if (itemTmp.Value.Count > 1)
                        {
                            for (int j = 1; j < itemTmp.Value.Count; j++)
                            {
                                var rowKyTiepTheo = itemTmp.Value[j];
                                sView2.Cells[rowKyTiepTheo - 1, colValueTemVat - 1].Value = 0;
                                sView2.Cells[rowKyTiepTheo - 1, colTenHopDong - 1].Value = 0;
                                var maHDKyTiepTheo = sView2.Cells[rowKyTiepTheo - 1, colTuNgay - 1].Text.Trim();
                                var tenHDKyTiepTheo = sView2.Cells[rowKyTiepTheo - 1, colDenNgay - 1].Text.Trim();
                                if (maHDKyTiepTheo != MA_HOP_DONG && string.IsNullOrEmpty(tenHDKyTiepTheo))
                                {
                                    sView2.Cells[rowKyTiepTheo - 1, colValueTemVat - 1].Value = 1;
                                    sView2.Cells[rowKyTiepTheo - 1, colTenHopDong - 1].Value = 1;
                                }
                            }
                        }
                    }
                }
                // Rebinding starts only after both sheets are flagged. Each sheet is rebound only
                // when its SheetInfos entry is non-null, and both calls share the handler's
                // _HeaderInfo.
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    AutoBindData_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, _HeaderInfo);
                }
                if (ToKhaiInfo.SheetInfos[2] != null)
                {
                    AutoBindData_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, _HeaderInfo);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. Cells already changed stay changed, and any
                // rebinding after the failing step is skipped.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Tự động chạy lại STT
        /// <summary>
        /// Rebuilds the STT column of every table, covering RowsValues.Count rows from
        /// DataLocationTemplateRowStart. Each table restarts its count, because both counters are
        /// declared inside the table loop. A MA_HOP_DONG row, or the table's first row, takes the
        /// next whole number; other coded rows take that number plus a sub-index. Example: codes
        /// HD, X, X, HD, X, with HD standing for MA_HOP_DONG, give 1, 1.1, 1.2, 2, 2.1.
        /// </summary>
        public void TinhLaiSTT(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD)
        {
            try
            {
                for (int k = 0; k < sheet.Tables.Count; k++)
                {
                    HTKKCMCTableInfo table = sheet.Tables[k];
                    HTKKCMCDataLocation dataLocation = table.Location;
                    int rowStart = dataLocation.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> RowsValues = table.RowsValues;
                    int rwtmp = 0;
                    int rwtmpkey = 0;
                    for (int i = 0; i < RowsValues.Count; i++)
                    {
                        var rowData = rowStart + i;
                        var maHD = sView.Cells[rowData - 1, colMaHD - 1].Text.Trim();
                        // Rows with an empty code keep their old STT and do not advance the
                        // sub-index. If a table's first row is empty, a following non-contract row
                        // is numbered 0.1.
                        if (!string.IsNullOrEmpty(maHD))
                        {
                            if (maHD == MA_HOP_DONG || i == 0)
                            {
                                rwtmp++;
                                rwtmpkey = 0;
                                sView.Cells[rowData - 1, colSTT - 1].Text = rwtmp.ToString();
                            }
                            else
                            {
                                rwtmpkey++;
                                sView.Cells[rowData - 1, colSTT - 1].Text = rwtmp + "." + rwtmpkey;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Tự động
        /// <summary>
        /// Acts only when the chosen code is MA_TRA_TIEN_CHO_CA_HD. It fills the row with the
        /// declaration period, split into one row per calendar year when the period crosses years.
        /// </summary>
        public void CheckNeuTichChonHDKyThanhToan1Lan(SheetView sView, HTKKCMCSheetInfo sheet, HTKKPeriodInfo PeriodInfo, string maHD, int row, int colTuNgay, int colDenNgay, int colNam, int colTemVatNam)
        {
            try
            {
                if (maHD == MA_TRA_TIEN_CHO_CA_HD)
                {
                    // A result of 0 means both dates share a year or one is empty. A negative
                    // result means the end year is earlier, and the loop below then writes
                    // nothing.
                    var nam = checkVatNam(PeriodInfo.TuNgay, PeriodInfo.DenNgay);
                    if (nam == 0)
                    {
                        sView.Cells[row - 1, colTuNgay - 1].Text = PeriodInfo.TuNgay;
                        sView.Cells[row - 1, colDenNgay - 1].Text = PeriodInfo.DenNgay;
                        sView.Cells[row - 1, colNam - 1].Text = string.IsNullOrEmpty(PeriodInfo.TuNgay) ? "" : splitDay(PeriodInfo.TuNgay)[2];
                    }
                    else
                    {
                        // Example: 15/03/2023 to 10/06/2025 gives nam = 2 and three rows:
                        // 15/03/2023 to 31/12/2023, then 01/01/2024 to 31/12/2024, then 01/01/2025
                        // to 10/06/2025, with years 2023, 2024 and 2025.
                        for (int i = 0; i <= nam; i++)
                        {
                            var iNam = Convert.ToInt32(splitDay(PeriodInfo.TuNgay)[2]);
                            var firstDayOldYear = firstDayOfYear(iNam + i).ToString("dd/MM/yyyy");
                            var lastDayOldYear = lastDayOfYear(iNam + i).ToString("dd/MM/yyyy");
                            sView.Cells[row + i - 1, colTuNgay - 1].Text = i == 0 ? PeriodInfo.TuNgay : firstDayOldYear;
                            // The end is the year's 31/12, except in the period's own end year,
                            // where PeriodInfo.DenNgay is kept.
                            sView.Cells[row + i - 1, colDenNgay - 1].Text = string.IsNullOrEmpty(lastDayOldYear) || string.IsNullOrEmpty(PeriodInfo.DenNgay)
                                                                                || splitDay(lastDayOldYear)[2] != splitDay(PeriodInfo.DenNgay)[2] ? lastDayOldYear : PeriodInfo.DenNgay;
                            sView.Cells[row + i - 1, colNam - 1].Text = !string.IsNullOrEmpty(lastDayOldYear) ? splitDay(lastDayOldYear)[2] : "";
                            // Every row produced by the year split is marked in the colTemVatNam
                            // column.
                            sView.Cells[row + i - 1, colTemVatNam - 1].Text = "1";
                            if (i < nam)
                            {
                                // For every year except the last, a table row is inserted at row +
                                // i before the next year is written one row lower.
                                GeneralFunctions.InsertTableRow(sView, row + i, -1, row + i, -1, -1, sheet, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Subtracts the start year from the end year, both read from dd/MM/yyyy strings;
        /// 15/03/2023 and 10/06/2025 give 2. Either string empty gives 0. A string without three
        /// parts, or with a non-numeric year, throws to the caller.
        /// </summary>
        public int checkVatNam(string tuNgay, string denNgay)
        {
            return !string.IsNullOrEmpty(denNgay) && !string.IsNullOrEmpty(tuNgay) ? Convert.ToInt32(splitDay(denNgay)[2]) - Convert.ToInt32(splitDay(tuNgay)[2]) : 0;
        }

        /// <summary>
        /// A dd/MM/yyyy string yields day, month and year at indices 0, 1 and 2. A null input
        /// throws inside the try, is logged and yields null, and callers that index the result then
        /// throw.
        /// </summary>
        private string[] splitDay(string day)
        {
            try
            {
                string[] tuNgay = day.Split('/');
                return tuNgay;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Steps back one day from 1 January of the next year, giving 31 December of the given
        /// year.
        /// </summary>
        private DateTime lastDayOfYear(int year)
        {
            DateTime newDate = new DateTime(year + 1, 1, 1);
            return newDate.AddDays(-1);
        }

        private DateTime firstDayOfYear(int year)
        {
            return new DateTime(year, 1, 1);
        }

        /// <summary>
        /// Days in the month of the given date, e.g. 29 for any date in February 2024.
        /// </summary>
        public int DayOfMonth(DateTime time)
        {
            return DateTime.DaysInMonth(Convert.ToInt32(time.ToString("yyyy")), Convert.ToInt32(time.ToString("MM")));
        }

        /// <summary>
        /// Adds the span to 01/01/0001 and reads off whole years, months and days. The remaining
        /// days are divided by the length of toDate's month. Example: 01/01/2024 to 16/03/2024 is
        /// 75 days, which lands on 17/03/0001, so the result is 0 * 12 + 2 + 16 / 31 ≈ 2.52.
        /// </summary>
        public double GetMonths(DateTime fromDate, DateTime toDate)
        {
            DateTime year0 = new DateTime(1, 1, 1);
            TimeSpan span = toDate - fromDate;
            double years = (year0 + span).Year - 1;
            double months = (year0 + span).Month - 1;
            double days = (year0 + span).Day - 1;
            return (years * 12) + months + (days / DayOfMonth(toDate));
        }

        /// <summary>
        /// Returns false when a table holds two MA_KY_THANH_TOAN_CUOI_CUNG rows whose STT has the
        /// same whole-number part, i.e. two final periods in one group. The key list is cleared for
        /// each table, so duplicates are only sought within a table.
        /// </summary>
        public bool CheckChonHopDongTrungKy(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD, int colTenHD, string errorMessager, bool tuDongXoaThongBao)
        {
            bool chonHopDongTrungKy = true;
            try
            {
                List<string> strListMaHD = new List<string>();
                for (int k = 0; k < sheet.Tables.Count; k++)
                {
                    strListMaHD.Clear();
                    HTKKCMCTableInfo table = sheet.Tables[k];
                    HTKKCMCDataLocation dataLocation = table.Location;
                    int rowStart = dataLocation.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> RowsValues = table.RowsValues;
                    for (int i = 0; i < RowsValues.Count; i++)
                    {
                        var rowData = rowStart + i;
                        var valSTT = sView.Cells[rowData - 1, colSTT - 1].Text.Trim();
                        var maHD = sView.Cells[rowData - 1, colMaHD - 1].Text.Trim();
                        if (string.IsNullOrEmpty(maHD))
                        {
                            continue;
                        }
                        if (maHD == MA_KY_THANH_TOAN_CUOI_CUNG)
                        {
                            var sttHD = valSTT.Split('.');
                            // Example: STT "2.3" yields key <code>_2, so a second final-period row
                            // numbered 2.5 collides with it.
                            var tmpKey = maHD + "_" + sttHD[0];
                            if (strListMaHD.Contains(tmpKey))
                            {
                                chonHopDongTrungKy = false;
                                HTKKFile.SetNodeBackGroundPink(sView, rowData - 1, colTenHD - 1, errorMessager, 0);
                                // break leaves only this table's row loop. Later tables are still
                                // scanned, but the result stays false.
                                break;
                            }
                            strListMaHD.Add(tmpKey);
                            // First occurrences lose earlier validation marks when
                            // tuDongXoaThongBao is set.
                            if (tuDongXoaThongBao) HTKKFile.RemoveValidate(sView, rowData - 1, colTenHD - 1, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged, and the flag as set so far is returned.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return chonHopDongTrungKy;
        }

        /// <summary>
        /// Each group is checked in turn. It fails at the first group whose first row is not a
        /// contract row.
        /// </summary>
        public bool CheckChonHopDongDauTien(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD, int colTenHD, string errorMessager, bool tuDongXoaThongBao)
        {
            bool chonHopDongDauTien = true;
            try
            {
                // Groups are built from the STT column rather than the code column used in
                // FinishImportXML, so they follow the numbering written by TinhLaiSTT.
                Dictionary<string, List<int>> dicListHD = LayCacHangCungHopDong(sView, sheet, colSTT);
                foreach (KeyValuePair<string, List<int>> item in dicListHD)
                {
                    var row = item.Value[0];
                    var maHD = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                    if (maHD != MA_HOP_DONG)
                    {
                        // Only the first failing group is marked pink. Groups after it are neither
                        // checked nor cleared.
                        HTKKFile.SetNodeBackGroundPink(sView, row - 1, colTenHD - 1, errorMessager, 0);
                        chonHopDongDauTien = false;
                        break;
                    }
                    if (tuDongXoaThongBao) HTKKFile.RemoveValidate(sView, row - 1, colTenHD - 1, false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return chonHopDongDauTien;
        }
        
        /// <summary>
        /// Generates payment-period rows below the contract row iRow and returns how many rows were
        /// inserted; 0 means nothing was generated. It requires a positive period length in months,
        /// a MA_HOP_DONG code, both dates, a positive monthly price and a start not later than the
        /// end. Earlier rows of the contract are removed first, then one row is inserted per entry
        /// from TuDongTachKy.
        /// </summary>
        public int TinhKyThanhToanOnDinh(SheetView sView, HTKKCMCSheetInfo sheet, HTKKPeriodInfo PeriodInfo, int colKyThanhToanOnDinh, int iRow, int colMaHopDongKy, int colTenHopDongKy, 
            int colTuNgay, int colDenNgay, int colNam, int colGiaChoThue1Thang, int colSTT, int colTemVatNam, List<int> colAnKyXoaData, List<int> colAnKyKhongXoa,
            int colTemDongTuSinh, int rowHD)
        {
            int soKyThanhToan = 0;
            try
            {
                // Non-numeric text throws here; the catch logs it and 0 is returned.
                var kyThanhToanOnDinh = Convert.ToInt32(sView.Cells[iRow - 1, colKyThanhToanOnDinh - 1].Text);
                if (kyThanhToanOnDinh <= 0) return soKyThanhToan;
                var maHD = sView.Cells[iRow - 1, colMaHopDongKy - 1].Text.Trim();
                if (string.IsNullOrEmpty(maHD) || maHD != MA_HOP_DONG) return soKyThanhToan;
                var tuNgay = sView.Cells[iRow - 1, colTuNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(tuNgay)) return soKyThanhToan;
                var denNgay = sView.Cells[iRow - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(denNgay)) return soKyThanhToan;
                // Dots are dropped before conversion, so "5.000.000" becomes 5000000. Other
                // separators, or a value beyond the int range, throw and end with 0.
                var matTheo = Convert.ToInt32(sView.Cells[iRow - 1, colGiaChoThue1Thang - 1].Text.Trim().Replace(".", ""));
                if (matTheo <= 0) return soKyThanhToan;
                // When both dates fall in one year, that year is written on the contract row
                // itself.
                if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && splitDay(tuNgay)[2] == splitDay(denNgay)[2]) sView.Cells[iRow - 1, colNam - 1].Text = splitDay(tuNgay)[2];
                // Both dates must be exactly dd/MM/yyyy; anything else throws and is caught.
                DateTime tuNgayFrm = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime denNgayFrm = DateTime.ParseExact(denNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                var kq = DateTime.Compare(tuNgayFrm, denNgayFrm);
                if (kq > 0)
                {
                    return soKyThanhToan;
                }
                // Rows left by an earlier run for this contract are removed first, so a new run
                // does not stack its rows under old ones.
                XoaHangTheoHopDong(sView, sheet, colSTT, iRow);
                var hangVatNam = new List<int>();
                var kq2 = TuDongTachKy(Convert.ToInt32(kyThanhToanOnDinh), tuNgay, denNgay, iRow, ref hangVatNam);
                foreach (KeyValuePair<DateTime, DateTime> item in kq2)
                {
                    // Each pass inserts a table row and writes 0-based row iRow + soKyThanhToan,
                    // which is 1-based row iRow + soKyThanhToan + 1. The first period therefore
                    // lands just below the contract row, and each later one below the previous.
                    GeneralFunctions.InsertTableRow(sView, iRow + soKyThanhToan, -1, iRow + soKyThanhToan, -1, -1, sheet, 0);
                    sView.Cells[iRow + soKyThanhToan, colTuNgay - 1].Text = item.Key.ToString("dd/MM/yyyy");
                    sView.Cells[iRow + soKyThanhToan, colDenNgay - 1].Text = item.Value.ToString("dd/MM/yyyy");
                    // An entry inside one year gets that year. One crossing years gets an empty
                    // year cell, and its per-year pieces follow as their own rows.
                    sView.Cells[iRow + soKyThanhToan, colNam - 1].Text = Convert.ToInt32(item.Key.ToString("yyyy")) == Convert.ToInt32(item.Value.ToString("yyyy"))  ? item.Value.ToString("yyyy") : "";
                    // The price is copied from the row directly above, so the contract row's price
                    // is carried down row by row.
                    sView.Cells[iRow + soKyThanhToan, colGiaChoThue1Thang - 1].Value = sView.Cells[iRow - 1 + soKyThanhToan, colGiaChoThue1Thang - 1].Value;
                    // Every entry except the last gets MA_KY_THANH_TOAN and its name from
                    // dicDMHopDongTmp. The last gets MA_KY_THANH_TOAN_CUOI_CUNG, the code
                    // CheckChonHopDongTrungKy allows once per STT group.
                    if (soKyThanhToan < kq2.Count - 1)
                    {
                        sView.Cells[iRow + soKyThanhToan, colTenHopDongKy - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN];
                        sView.Cells[iRow + soKyThanhToan, colMaHopDongKy - 1].Text = MA_KY_THANH_TOAN;
                    }
                    else
                    {
                        sView.Cells[iRow + soKyThanhToan, colTenHopDongKy - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN_CUOI_CUNG];
                        sView.Cells[iRow + soKyThanhToan, colMaHopDongKy - 1].Text = MA_KY_THANH_TOAN_CUOI_CUNG;
                    }
                    sView.Cells[iRow + soKyThanhToan, colTemDongTuSinh - 1].Text = "1";
                    // SetRowHeight takes the 1-based number of the row just written.
                    GeneralFunctions.SetRowHeight(sView, iRow + soKyThanhToan + 1);
                    soKyThanhToan++;
                }

                // hangVatNam holds the 1-based rows of the per-year pieces. Each is flagged in the
                // colTemVatNam column, and only the last is passed to ResetDongThanhToanCuoiCung;
                // with no pieces, that call is skipped.
                int n = 0;
                foreach (var item in hangVatNam)
                {
                    sView.Cells[item - 1, colTemVatNam - 1].Text = "1";
                    n++;
                    if (n < hangVatNam.Count)
                        continue;
                    ResetDongThanhToanCuoiCung(sView, item, colTenHopDongKy, colMaHopDongKy, colTemVatNam, colTemDongTuSinh, colDenNgay, rowHD);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return soKyThanhToan;
        }

        /// <summary>
        /// Removes the rows following the contract at startRow within its STT group. It acts only
        /// when the next row shares the whole-number part of startRow's STT, e.g. 3 followed by
        /// 3.1. The group keyed 3 is then passed to RemoveDataRows with its first row and Count -
        /// 1, the number of rows after the lead.
        /// </summary>
        public void XoaHangTheoHopDong(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int startRow)
        {
            try
            {
                Dictionary<string, List<int>> dicListHD = LayCacHangCungHopDong(sView, sheet, colSTT);
                foreach (KeyValuePair<string, List<int>> item in dicListHD)
                {
                    var sttHD = sView.Cells[startRow - 1, colSTT - 1].Text.Trim();
                    // A blank STT on startRow makes every iteration skip, so nothing is removed.
                    if (string.IsNullOrEmpty(sttHD)) continue;
                    // Cells takes 0-based rows, so passing startRow here reads 1-based row
                    // startRow + 1, the next row.
                    var sttHDKeTiep = sView.Cells[startRow, colSTT - 1].Text.Trim();
                    var sttHD1 = sttHD.Split('.');
                    var sttHD2 = sttHDKeTiep.Split('.');
                    if (sttHD1[0] != sttHD2[0])
                    {
                        // A next row in another group, or a blank one, means the contract has no
                        // follow-up rows, and the loop stops.
                        break;
                    }
                    if (item.Key == sttHD1[0] && item.Value.Count > 1)
                    {
                        GeneralFunctions.RemoveDataRows(sView, 0, item.Value[0], item.Value.Count - 1, sheet);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Splits tuNgay to denNgay into consecutive periods of soThangOnDinh months, keyed by
        /// start date with the end date as value. A period crossing a year boundary is followed by
        /// its per-year pieces, and the 1-based sheet rows those pieces will occupy are appended to
        /// hangVatNam. Parse errors are logged, and whatever was built so far is returned.
        /// </summary>
        public Dictionary<DateTime, DateTime> TuDongTachKy(int soThangOnDinh, string tuNgay, string denNgay, int row, ref List<int> hangVatNam)
        {
            Dictionary<DateTime, DateTime> dicDate = new Dictionary<DateTime, DateTime>();
            try
            {
                DateTime tuNgayFrm = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime denNgayFrm = DateTime.ParseExact(denNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                // Days are divided by the average month of 365.25 / 12 = 30.4375 days, then by the
                // period length, and rounded to one decimal; the loop runs the next whole number
                // of times. Example: 01/01/2024 to 31/12/2024 with 3 months gives 365 / 30.4375 =
                // 11.99, then / 3 = 4.0, so 4 passes.
                double kyThanhToan = Convert.ToDouble(Math.Round((denNgayFrm.Subtract(tuNgayFrm).Days / (365.25 / 12)) / soThangOnDinh, 1));
                int vungTang = 1;
                // These values are overwritten on the first pass before they are read.
                DateTime start = DateTime.Now;
                DateTime end = DateTime.Now;
                for (int j = 0; j < kyThanhToan; j++)
                {
                    start = j == 0 ? tuNgayFrm : end.AddDays(1);
                    if (j == 0)
                    {
                        // The first period ends the day before the same date soThangOnDinh months
                        // later, clipped to denNgay; 01/01/2024 with 3 months ends 31/03/2024.
                        end = tuNgayFrm.AddMonths(soThangOnDinh).AddDays(-1);
                        if (DateTime.Compare(end, denNgayFrm) > 0) end = denNgayFrm;
                    }
                    else
                    {
                        // Later periods start the day after the previous end. While the computed
                        // end is still before denNgay, equal day numbers take one day off and a
                        // larger end day adds one. Example: start 01/04/2024 gives 01/07/2024,
                        // equal days, so 30/06/2024. Otherwise the period closes at denNgay.
                        end = start.AddMonths(soThangOnDinh);
                        if (DateTime.Compare(denNgayFrm, end) > 0)
                        {
                            if (start.Day == 1 && end.Day - start.Day == 0) end = end.AddDays(-1);
                            else if (start.Day == 1 && end.Day - start.Day > 0) end = end.AddDays(1);
                            if (start.Day != 1 && end.Day - start.Day == 0) end = end.AddDays(-1);
                            else if (start.Day != 1 && end.Day - start.Day > 0) end = end.AddDays(1);
                        }
                        else
                            end = denNgayFrm;
                    }
                    dicDate.Add(start, end);
                    // Pieces get 1 ms added to their keys, because the first piece starts on the
                    // period's own start date and would otherwise be a duplicate key. The
                    // dd/MM/yyyy formatting in TinhKyThanhToanOnDinh hides the extra millisecond.
                    var keyErrorr = TachKyNhoHonNeuVatNam(start, end);
                    if(keyErrorr.Count > 0)
                    {
                        foreach (KeyValuePair<DateTime, DateTime> item in keyErrorr)
                        {
                            dicDate.Add(item.Key.AddMilliseconds(1), item.Value);
                            // Example: row 10 and a first period crossing one new year put the
                            // period in row 11 and its pieces in rows 10 + 0 + 1 + 1 = 12 and 10 +
                            // 0 + 2 + 1 = 13. vungTang keeps counting, so later periods shift past
                            // every piece already added.
                            hangVatNam.Add(row + j + vungTang + 1);
                            vungTang++;
                        }
                    }
                    // On the pass where j equals kyThanhToan - 1, any gap between the last end and
                    // denNgay becomes one more period with its own year pieces. The + 2 in their
                    // row number allows for that extra period row.
                    if(j == kyThanhToan - 1)
                    {
                        if (DateTime.Compare(end, denNgayFrm) < 0)
                        {
                            dicDate.Add(end.AddDays(1), denNgayFrm);
                            var error = TachKyNhoHonNeuVatNam(end.AddDays(1), denNgayFrm);
                            if (error.Count > 0)
                            {
                                foreach (KeyValuePair<DateTime, DateTime> item in error)
                                {
                                    dicDate.Add(item.Key.AddMilliseconds(1), item.Value);
                                    hangVatNam.Add(row + j + vungTang + 2);
                                    vungTang++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return dicDate;
        }

        /// <summary>
        /// Returns the calendar-year pieces of kyBatDau to kyKeTiep, or an empty dictionary when
        /// both share a year or the end year is earlier. Example: 01/10/2024 to 31/03/2026 gives
        /// 01/10/2024 to 31/12/2024, 01/01/2025 to 31/12/2025, and 01/01/2026 to 31/03/2026.
        /// </summary>
        public Dictionary<DateTime, DateTime> TachKyNhoHonNeuVatNam(DateTime kyBatDau, DateTime kyKeTiep)
        {
            Dictionary<DateTime, DateTime> dicDate = new Dictionary<DateTime, DateTime>();
            var tmpKyBD = Convert.ToInt32(kyBatDau.ToString("yyyy"));
            var tmpKyKT = Convert.ToInt32(kyKeTiep.ToString("yyyy"));
            if(tmpKyBD != tmpKyKT)
            {
                for (int i = tmpKyBD; i <= tmpKyKT; i++)
                {
                    if(i == tmpKyBD)
                    {
                        var lastOldYear = lastDayOfYear(tmpKyBD);
                        dicDate.Add(kyBatDau, lastOldYear);
                    }
                    else if(i == tmpKyKT)
                    {
                        var firstNewYear = firstDayOfYear(tmpKyKT);
                        dicDate.Add(firstNewYear, kyKeTiep);
                    }
                    else
                    {
                        var firstNewYear = new DateTime(i, 1, 1);
                        var lastOldYear = new DateTime(i, 12, 31);
                        dicDate.Add(firstNewYear, lastOldYear);
                    }
                }
            }
            return dicDate;
        }
        #endregion
    }
}
