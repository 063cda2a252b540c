/*
 * Rebuilds the contract table on the second spreadsheet sheet after an XML import, and also
 * supports XML export and a row-consistency check. FinishImportXML first copies a derived code and
 * matching name onto the first sheet. For each table it then links each sub-row to the main row
 * above it by writing markers such as 1.2 and 1_1 into column AL. It computes month counts and
 * amounts through getValueCot20a, sums sub-row amounts into their main row, and collects
 * per-contract totals in dicTongCT20a before calling ButtonClick_1. GetRowDelete later reads the
 * same AL markers and records those whose sub-rows do not match in deletedInvoiceKeys, while
 * ExportXML_0 rewrites the declaration-period node for non-yearly periods.
 */
using TAX.HTKK.Utilities;
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CT20aSheetReader
    {
        /// <summary>
        /// Reads cells that must already hold the imported values, so it runs after the import has
        /// filled the sheet. It expects at least two sheets and two SheetInfos. Any exception is
        /// logged and then rethrown to the caller.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Sheet index 1 pairs with SheetInfos[1]; the table locations in bang11 give row
                // positions on this sheet.
                SheetView sheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo bang11 = ToKhaiInfo.SheetInfos[1];

                List<int> lstRow = new List<int>();
                Dictionary<string, string> dicRow = new Dictionary<string, string>();

                DateTime dtNowDelete = new DateTime(1990, 10, 10);

                #region Hien thi danh sach tren to khai
                // The region below runs only when the first sheet has a cell at this XML path and
                // that cell holds a value.
                HTKKCMCCellInfo cellMaCQT = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CQTGhiThongTin/maCQTQLyKThu"));
                if (cellMaCQT != null && !HTKKFormater.isNullString(cellMaCQT.Value))
                {
                    string maCQT = cellMaCQT.Value;
                    string maCucThue = "";
                    string tenCucThue = "";
                    // Keeps the first three characters and appends "00", e.g. "12345" becomes
                    // "12300". A value shorter than three characters makes Substring throw, and
                    // the outer catch logs and rethrows.
                    maCucThue = maCQT.Substring(0, 3) + "00";
                    // Takes the first entry whose value equals the derived code and whose key has
                    // no " - " separator. If none matches, the name stays empty and the empty text
                    // is still written.
                    foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc)
                    {
                        if (item.Value == maCucThue && item.Key.IndexOf(" - ") == -1)
                        {
                            tenCucThue = item.Key;
                            break;
                        }
                    }

                    // These cells are located only by their Path. If either is absent, the
                    // dereference below throws.
                    HTKKCMCCellInfo cellMaCucThue = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("null_3"));
                    HTKKCMCCellInfo cellTenCucThue = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("null_2"));

                    // Cell-template indices are 1-based, so one is subtracted for the 0-based
                    // Cells indexer.
                    winFpSpread.Sheets[0].Cells[cellMaCucThue.CellTemplate.RowIndex - 1, cellMaCucThue.CellTemplate.ColIndex - 1].Text = maCucThue;
                    winFpSpread.Sheets[0].Cells[cellTenCucThue.CellTemplate.RowIndex - 1, cellTenCucThue.CellTemplate.ColIndex - 1].Text = tenCucThue;
                }
                #endregion

                #region Truong hop Import XML phai autoTT
                // Column indices are kept 1-based. GetValueCustom receives them unchanged with row
                // rowStart + j, while direct Cells access subtracts one from both.
                int col1 = HTKKFile.ColumnLettersToIndex("E");
                int col2 = HTKKFile.ColumnLettersToIndex("F");
                int col3 = HTKKFile.ColumnLettersToIndex("G");
                int col4 = HTKKFile.ColumnLettersToIndex("H");
                int col5 = HTKKFile.ColumnLettersToIndex("I");
                int col6 = HTKKFile.ColumnLettersToIndex("J");
                int col7 = HTKKFile.ColumnLettersToIndex("K");

                // Chi tieu 32
                int colCT32 = HTKKFile.ColumnLettersToIndex("N");
                // Chi tieu 25
                int colCT25 = HTKKFile.ColumnLettersToIndex("P");

                // Chi tieu 26
                int colCT26Chon = HTKKFile.ColumnLettersToIndex("S");
                int colCT26Thang = HTKKFile.ColumnLettersToIndex("T");
                // Chi tiêu 32a
                int colCT32a = HTKKFile.ColumnLettersToIndex("U");
                // Chi tiêu 32b
                int colCT32b = HTKKFile.ColumnLettersToIndex("V");
                // Chi tiêu 32b.1
                int colCT32c1 = HTKKFile.ColumnLettersToIndex("W");
                // Chi tiêu 24
                int colCT24 = HTKKFile.ColumnLettersToIndex("X");
                // Chi tiêu 28a
                int colCT28a = HTKKFile.ColumnLettersToIndex("Y");
                // Chi tiêu 29
                int colCT29 = HTKKFile.ColumnLettersToIndex("Z");

                int colCT30 = HTKKFile.ColumnLettersToIndex("AA");
                int colCT31 = HTKKFile.ColumnLettersToIndex("AB");
                int colCT33 = HTKKFile.ColumnLettersToIndex("AC");
                int colCT34 = HTKKFile.ColumnLettersToIndex("AD");
                int colCT35 = HTKKFile.ColumnLettersToIndex("AE");
                int colCT20 = HTKKFile.ColumnLettersToIndex("AF");
                int colCT20a = HTKKFile.ColumnLettersToIndex("AG");

                // Chi tiêu 36
                int colCT36 = HTKKFile.ColumnLettersToIndex("AI");
                // Chi tiêu 48
                int colCT48 = HTKKFile.ColumnLettersToIndex("AJ");
                // Chi tiêu 18
                int colCT18 = HTKKFile.ColumnLettersToIndex("AL");

                // Each table is processed on its own, and every counter and date below starts
                // afresh for each table.
                for (int i = 0; i < bang11.Tables.Count; i++)
                {
                    HTKKCMCTableInfo table = bang11.Tables[i];
                    HTKKCMCDataLocation location = table.Location;
                    // The 1-based sheet row of the table's first data row, so data row j sits at
                    // rowStart + j.
                    int rowStart = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowValues = table.RowsValues;

                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    // lastSTT counts the main rows seen in this table, sttHDThem counts the
                    // sub-rows under the current main row, and lastRowStart holds that main row's
                    // sheet row.
                    int lastSTT = 0, sttHDThem = 0;
                    int lastRowStart = 0;
                    lastRowStart = rowStart;
                    // Period of the current main row. It stays DateTime.Now until the first main
                    // row sets it.
                    DateTime dateCol14Cur = DateTime.Now;
                    DateTime dateCol15Cur = DateTime.Now;
                    double valueAfter = 0;

                    // Hop dong chinh
                    for (int j = 0; j < rowValues.Count; j++)
                    {
                        // Reads every tracked column of row j. This pass uses only G, Y, Z, AA, AB
                        // and the AL text.
                        string sttData = sheet.Cells[rowStart + j - 1, col1 - 1].Text.Trim();
                        string valueCol2 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, col2, "0");
                        string valueCol3 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, col3, "2");
                        string valueCol4 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, col4, "0");
                        string valueCol5 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, col5, "2");
                        string valueCol6 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, col6, "2");
                        string valueCol7 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, col7, "0");
                        string valueCol8 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT32, "14");
                        string valueCol12 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT25, "0");
                        string valueCol13 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT26Chon, "2");
                        string valueCol23 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT26Thang, "0");

                        string valueCol24 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT32a, "NumberCellType");
                        string valueCol25 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT32b, "NumberCellType");
                        string valueCol26 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT32c1, "NumberCellType");
                        string valueCol27 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT24, "2");
                        string valueCol28 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT28a, "14");
                        string valueCol29 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT29, "14");
                        string valueCol30 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT30, "NumberCellType");
                        string valueCol31 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT31, "NumberCellType");
                        string valueCol33 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT33, "NumberCellType");
                        string valueCol34 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT34, "NumberCellType");
                        string valueCol35 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT35, "NumberCellType");
                        string valueCol20 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT20, "NumberCellType");
                        string valueCol20a = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT20a, "NumberCellType");

                        string valueCol36 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT36, "0");
                        string valueCol48 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT48, "0");
                        string valueRowThemSTT = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT18, "0");

                        // A row with empty AA and an unchecked G is treated as a main row and
                        // starts a new group.
                        if (HTKKFormater.isNullString(valueCol30))
                        {
                            if (!ConvertHelpers.ConvertToBool(valueCol3))
                            {
                                // A new main row advances the group number and restarts its
                                // sub-row count at zero.
                                lastRowStart = rowStart + j;
                                lastSTT += 1;
                                sttHDThem = 0;
                                // Start and end dates of the main row, parsed as dd/MM/yyyy,
                                // become the range that later sub-rows must fall within.
                                dateCol14Cur = ConvertHelpers.ConvertToDateTime(valueCol28, "dd/MM/yyyy");
                                dateCol15Cur = ConvertHelpers.ConvertToDateTime(valueCol29, "dd/MM/yyyy");
                            }
                        }
                        else
                        {
                            // A row with AA filled counts as a sub-row only if its start is on or
                            // after the main start and its end is on or before the main end.
                            if (DateTime.Compare(ConvertHelpers.ConvertToDateTime(valueCol28, "dd/MM/yyyy"), dateCol14Cur) >= 0
                                && DateTime.Compare(ConvertHelpers.ConvertToDateTime(valueCol29, "dd/MM/yyyy"), dateCol15Cur) <= 0)
                            {
                                // j > 0 skips the table's first row, and the range test keeps the
                                // main row inside this table above the current row.
                                if (j > 0 && lastRowStart >= rowStart && lastRowStart < rowStart + j)
                                {
                                    sttHDThem += 1;
                                    // The sub-row gets group_count, e.g. the second sub-row under
                                    // main row 1 gets "1_2".
                                    sheet.Cells[rowStart + j - 1, colCT18 - 1].Text = lastSTT.ToString() + "_" + sttHDThem.ToString();

                                    // The main row's marker is rewritten for every sub-row, so it
                                    // ends holding the final count. Two sub-rows leave "1.2" on
                                    // the main row.
                                    sheet.Cells[lastRowStart - 1, colCT18 - 1].Text = lastSTT.ToString() + "." + sttHDThem.ToString();
                                }
                            }
                        }

                        string keyHDPXT = valueCol28.Replace("/", "")
                                           + valueCol29.Replace("/", "");
                        DateTime dateBegin = ConvertHelpers.ConvertToDateTime(valueCol28, "dd/MM/yyyy");
                        DateTime dateEnd = ConvertHelpers.ConvertToDateTime(valueCol29, "dd/MM/yyyy");

                        // Cot (20a)
                        if (!isDataVB6)
                        {
                            // AS receives the amount from getValueCot20a and AK receives its month
                            // count. The AL text passed is the marker just written, so a linked
                            // sub-row passes a non-empty marker, which lets getValueCot20a reach
                            // its third branch.
                            sheet.Cells[rowStart + j - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value =
                           getValueCot20a(dateBegin, dateEnd, dateCol14Cur, dateCol15Cur,
                           ConvertHelpers.ConvertToDouble(valueCol31), sheet.Cells[rowStart + j - 1, colCT18 - 1].Text, out valueAfter);
                            sheet.Cells[rowStart + j - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value = valueAfter;
                        }
                        else
                        {
                            // For isDataVB6 data, AS simply copies AE without any recomputation.
                            sheet.Cells[rowStart + j - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheet.Cells[rowStart + j - 1, colCT35 - 1].Value;
                        }
                    }

                    // Them moi hop dong doi voi truong hop Import XML
                    dicTongCT20a = new Dictionary<string, double[]>();
                    // Both total dictionaries are class fields recreated for every table, so at
                    // the ButtonClick_1 call they hold only this table's entries.
                    dicTongCT20 = new Dictionary<string, double[]>();
                    // Resets the tracked period so the second pass follows main rows from the
                    // start again.
                    dateCol14Cur = DateTime.Now;
                    dateCol15Cur = DateTime.Now;
                    for (int j = 0; j < rowValues.Count; j++)
                    {
                        // The second pass rereads every row, now including the AL markers written
                        // in the first pass.
                        string sttData = sheet.Cells[rowStart + j - 1, col1 - 1].Text.Trim();
                        string valueCol2 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, col2, "0");
                        string valueCol3 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, col3, "2");
                        string valueCol4 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, col4, "0");
                        string valueCol5 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, col5, "2");
                        string valueCol6 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, col6, "2");
                        string valueCol7 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, col7, "0");
                        string valueCol8 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT32, "14");
                        string valueCol12 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT25, "0");
                        string valueCol13 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT26Chon, "2");
                        string valueCol23 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT26Thang, "0");

                        string valueCol24 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT32a, "NumberCellType");
                        string valueCol25 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT32b, "NumberCellType");
                        string valueCol26 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT32c1, "NumberCellType");
                        string valueCol27 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT24, "2");
                        string valueCol28 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT28a, "14");
                        string valueCol29 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT29, "14");
                        string valueCol30 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT30, "NumberCellType");
                        string valueCol31 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT31, "NumberCellType");
                        string valueCol33 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT33, "NumberCellType");
                        string valueCol34 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT34, "NumberCellType");
                        string valueCol35 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT35, "NumberCellType");
                        string valueCol20 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT20, "NumberCellType");
                        string valueCol20a = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT20a, "NumberCellType");

                        string valueCol36 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT36, "0");
                        string valueCol48 = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT48, "0");
                        string valueRowThemSTT = GeneralFunctions.GetValueCustom(sheet, rowStart + j, colCT18, "0");

                        // Theen moi hop dong
                        if (!HTKKFormater.isNullString(valueRowThemSTT) && valueRowThemSTT.IndexOf(".") > 0)
                        {
                            // The formula is cleared before values are assigned, so AE keeps the
                            // fixed sum instead of recomputing.
                            sheet.Cells[rowStart + j - 1, colCT35 - 1].Formula = "";
                            string[] arrValueRowThem = valueRowThemSTT.Split('.');

                            // Sub-row count from the marker, e.g. "1.2" gives 2. An unparsable
                            // count gives 0, which skips the loop and leaves AE and AS at 0.
                            int sotThemHDong = ConvertHelpers.ConvertToInt(arrValueRowThem[1], 0);

                            HTKKCMCSheetInfo bang11add = ToKhaiInfo.SheetInfos[1];
                            HTKKCMCTableInfo tablethem = bang11add.Tables[0];// Bảng 11
                            HTKKCMCDataLocation locationthem = tablethem.Location;
                            int rowStartThem = locationthem.DataLocationTemplateRowStart;

                            sheet.Cells[rowStart + j - 1, colCT35 - 1].Value = 0;
                            double Col20 = 0;
                            // Sums AE of the count rows directly below, starting from the
                            // farthest. For "1.2" with sub-row AE values 100.4 and 200.3, Col20
                            // becomes 300.7.
                            while (sotThemHDong > 0)
                            {
                                Col20 += ConvertHelpers.ConvertToDouble(sheet.Cells[rowStart + j + sotThemHDong - 1, colCT35 - 1].Value);
                                sheet.Cells[rowStart + j - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheet.Cells[rowStart + j - 1, colCT35 - 1].Value;
                                sotThemHDong--;
                            }
                            // Math.Round with no rounding mode rounds midpoints to even, so 300.5
                            // gives 300 and 301.5 gives 302. The sum 300.7 gives 301 in both AS
                            // and AE.
                            sheet.Cells[rowStart + j - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(Col20, 0);
                            sheet.Cells[rowStart + j - 1, colCT35 - 1].Value = Math.Round(Col20, 0);
                        }

                        // Contract key built from the E text followed by the start and end dates
                        // with slashes removed, e.g. "1" followed by eight digits for each date.
                        string khoaHDChinh = sttData + valueCol28.Replace("/", "") + valueCol29.Replace("/", "");

                        // Follows main rows by the same rule as the first pass, so each sub-row
                        // below is measured against the latest main row's period.
                        if (HTKKFormater.isNullString(valueCol30) && !ConvertHelpers.ConvertToBool(valueCol3))
                        {
                            dateCol14Cur = ConvertHelpers.ConvertToDateTime(valueCol28, "dd/MM/yyyy");
                            dateCol15Cur = ConvertHelpers.ConvertToDateTime(valueCol29, "dd/MM/yyyy");
                        }

                        // Tinh tổng cột 20a
                        if (!HTKKFormater.isNullString(valueCol30))
                        {
                            // Recomputes the sub-row amount using the AL marker now present. The
                            // month count in valueAfter is not written to the sheet in this pass.
                            double valueAfter2 = getValueCot20a(ConvertHelpers.ConvertToDateTime(valueCol28, "dd/MM/yyyy"), ConvertHelpers.ConvertToDateTime(valueCol29, "dd/MM/yyyy"), dateCol14Cur, dateCol15Cur, ConvertHelpers.ConvertToDouble(valueCol31), valueRowThemSTT, out valueAfter);
                            // Array layout: E as a number, AA as a number, the computed amount,
                            // and a trailing 0.
                            double[] newValue = new double[] { ConvertHelpers.ConvertToDouble(sttData), ConvertHelpers.ConvertToDouble(valueCol30), valueAfter2, 0 };
                            // A repeated key replaces the earlier array, so only the last row with
                            // that key is kept.
                            AddOrUpdateDicArr(dicTongCT20a, khoaHDChinh, newValue);
                        }
                    }

                    // Add cac hop dong them moi
                    ButtonClick_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, rowStart - 1, col3 - 1);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Logs under the method name, then rethrows so the caller still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Returns soThang times valueCot19, where soThang is the month span from dateCol17 to
        /// dateCol18, possibly fractional. The branch is chosen by whether the start is the 1st,
        /// whether the end is the month's last day, and how the start day compares with the end
        /// day. The first matching branch wins, so the order of the tests matters.
        /// </summary>
        public static double getValueCot20a(DateTime dateCol17, DateTime dateCol18, DateTime dateNamDau, 
            DateTime dateNamCuoi, double valueCot19, string valueDongTuSinh, out double soThang)
        {
            double valueCot20a = 0;
            soThang = 0;
            try
            {
                // Years are kept as text and parsed back to integers in the third branch, which
                // requires start and end to fall in the same year.
                string year1 = dateCol17.ToString("yyyy");
                string year2 = dateCol18.ToString("yyyy");

                // Whole months counted inclusively: month 3 day 1 to month 5 day 31 gives 5 - 3 +
                // 1 = 3.
                if (dateCol17.Day == 1 && dateCol18.Day == DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month))
                {
                    soThang = valueCot20a = ((dateCol18.Year - dateCol17.Year) * 12) + (dateCol18.Month
                    - dateCol17.Month + 1);
                    valueCot20a *= valueCot19;
                }
                else if (dateCol17.Day != 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month)
                    && (dateCol17.Day - dateCol18.Day) == 1)
                {
                    // The start day is one more than the end day, so the span is whole months:
                    // month 1 day 15 to month 4 day 14 gives 3.
                    soThang = valueCot20a = ((dateCol18.Year - dateCol17.Year) * 12) + (dateCol18.Month
                    - dateCol17.Month);
                    valueCot20a *= valueCot19;
                }
                else if ((ConvertHelpers.ConvertToInt(year2, 0) - ConvertHelpers.ConvertToInt(year1, 0)) == 0
                    && (ConvertHelpers.ConvertToInt(dateNamDau.Day, 0) - ConvertHelpers.ConvertToInt(dateNamCuoi.Day, 0)) > 0
                    && !HTKKFormater.isNullString(valueDongTuSinh))
                {
                    // This branch is reached only when start and end fall in the same year, the
                    // reference period's start day is later than its end day, and a marker is
                    // present. In the first two cases the reference dates set the length of the
                    // partial month.
                    if (dateCol17.Day != 1 && dateCol18.Day == DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month))
                    {
                        valueCot20a = ((dateCol18.Year - dateCol17.Year) * 12) + (dateCol18.Month - dateCol17.Month);
                        // For example, month 4 day 10 to month 6 day 30 gives 2 plus 21 divided by
                        // the reference length. A reference starting on day 15 of a 31-day month
                        // and ending on day 14 gives (31 - 15) + 14 + 1 = 31, so the result is
                        // about 2.677.
                        soThang = valueCot20a = valueCot20a + (dateCol18.Day 
                            - dateCol17.Day + 1) / (double)((DateTime.DaysInMonth(dateNamDau.Year, dateNamDau.Month) 
                            - dateNamDau.Day) + dateNamCuoi.Day + 1);
                        valueCot20a *= valueCot19;
                    }
                    else if (dateCol17.Day == 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year,
                        dateCol18.Month))
                    {
                        valueCot20a = ((dateCol18.Year - dateCol17.Year) * 12) + (dateCol18.Month
                            - dateCol17.Month);
                        // Adds the end day over the same reference length. With end day 20 and
                        // that length of 31, 20/31 ≈ 0.645 is added.
                        soThang = valueCot20a = valueCot20a + (dateCol18.Day / (double)(DateTime.DaysInMonth(dateNamDau.Year, 
                            dateNamDau.Month) - dateNamDau.Day + 1 + dateNamCuoi.Day));
                        valueCot20a *= valueCot19;
                    }
                    else if (valueDongTuSinh.IndexOf(".") > -1)
                    {
                        // A marker containing "." belongs to a main row, which counts whole months
                        // inclusively.
                        soThang = valueCot20a = ((dateCol18.Year - dateCol17.Year) * 12) + (dateCol18.Month
                            - dateCol17.Month + 1);
                        valueCot20a *= valueCot19;
                    }
                    else if ((dateCol17.Day - dateCol18.Day) > 1)
                    {
                        valueCot20a = ((dateCol18.Year - dateCol17.Year) * 12) + (dateCol18.Month
                            - dateCol17.Month);
                        // Subtracts the days missing before the start day: start day 20 and end
                        // day 10 in a 30-day end month take off (20 - 10 - 1)/30 = 0.3.
                        soThang = valueCot20a = valueCot20a - ((dateCol17.Day - dateCol18.Day - 1) 
                            / (double)DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month));
                        valueCot20a *= valueCot19;
                    }
                    else
                    {
                        valueCot20a = ((dateCol18.Year - dateCol17.Year) * 12) + (dateCol18.Month
                            - dateCol17.Month);
                        // Adds the inclusive days between start day and end day as a fraction of
                        // the end month's length.
                        soThang = valueCot20a = valueCot20a + ((dateCol18.Day - dateCol17.Day + 1) 
                            / (double)DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month));
                        valueCot20a *= valueCot19;
                    }
                        
                }
                else if (dateCol17.Day != 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month)
                    && (dateCol17.Day - dateCol18.Day) > 1)
                {
                    // Same reduction as the inner case, used when neither date lies on a month
                    // boundary and the start day exceeds the end day by more than one.
                    valueCot20a = ((dateCol18.Year - dateCol17.Year) * 12) + (dateCol18.Month
                        - dateCol17.Month);
                    soThang = valueCot20a = valueCot20a - ((dateCol17.Day - dateCol18.Day - 1) 
                        / (double)DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month));
                    valueCot20a *= valueCot19;
                }
                else if (dateCol17.Day != 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month)
                    && (dateCol17.Day - dateCol18.Day) < 1)
                {
                    valueCot20a = ((dateCol18.Year - dateCol17.Year) * 12) + (dateCol18.Month
                        - dateCol17.Month);
                    // Start day no later than end day: month 4 day 5 to month 4 day 20 gives 0 +
                    // 16/30 ≈ 0.533.
                    soThang = valueCot20a = valueCot20a + ((dateCol18.Day - dateCol17.Day + 1) 
                        / (double)DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month));
                    valueCot20a *= valueCot19;
                }
                else if (dateCol17.Day != 1 && dateCol18.Day == DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month)
                    && (dateCol17.Day - dateCol18.Day) < 1)
                {
                    valueCot20a = ((dateCol18.Year - dateCol17.Year) * 12) + (dateCol18.Month
                        - dateCol17.Month);
                    // Same partial-month formula when the end falls on the last day of its month
                    // but the start is not the 1st.
                    soThang = valueCot20a = valueCot20a + ((dateCol18.Day - dateCol17.Day + 1) 
                        / (double)DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month));
                    valueCot20a *= valueCot19;
                }
                else if (dateCol17.Day == 1 && dateCol18.Day != DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month)
                    && (dateCol17.Day - dateCol18.Day) < 1)
                {
                    // With a start on day 1 the day test always holds here. The end day is added
                    // over the end month's length: month 1 day 1 to month 3 day 15 of a 31-day
                    // month gives 2 + 15/31.
                    soThang = valueCot20a = ((dateCol18.Year - dateCol17.Year) * 12) + (dateCol18.Month
                         - dateCol17.Month) + (ConvertHelpers.ConvertToDouble1(dateCol18.Day) 
                         / (double)ConvertHelpers.ConvertToDouble1(DateTime.DaysInMonth(dateCol18.Year, dateCol18.Month)));
                    valueCot20a *= valueCot19;
                }
                else
                {
                    // The only case left is a start not on the 1st, an end on the last day, and a
                    // start day later than the end day, such as day 31 to day 30 of a 30-day
                    // month. Whole months are then counted inclusively.
                    soThang = valueCot20a = ((dateCol18.Year - dateCol17.Year) * 12) + (dateCol18.Month
                        - dateCol17.Month + 1);
                    valueCot20a *= valueCot19;
                }
            }
            catch (Exception ex)
            {
                // After logging, the method returns whatever value it had reached, which is 0 if
                // it failed before any assignment.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return valueCot20a;
        }

        /// <summary>
        /// For non-yearly periods, rewrites the kyKKhai node under xmlNode from the period's start
        /// date. Exceptions are logged and rethrown.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKHeaderInfo header)
        {
            try
            {
                // Periods whose KieuKy is "Y" leave the node untouched.
                if (!PeriodInfo.KieuKy.Equals("Y"))
                {
                    string tuNgay = PeriodInfo.TuNgay;
                    // Requires a slash after the first character before splitting.
                    if (HTKKFormater.isNullString(tuNgay) == false && tuNgay.IndexOf("/") > 0)
                    {
                        // The second and third slash-separated parts are parsed as integers. Fewer
                        // than three parts make the indexing throw, which is logged and rethrown.
                        string[] arrDate = tuNgay.Split('/');
                        string dateValueDefault = "01/01";
                        List<string> valuesExportXML = GeneralFunctions.GetQuyByNamTC(ConvertHelpers.ConvertToInt(arrDate[1], 0),
                                                                                    ConvertHelpers.ConvertToInt(arrDate[2], 0), dateValueDefault);
                        // A null result leaves the node unchanged.
                        if (valuesExportXML != null)
                        {
                            // The path is resolved relative to xmlNode. The first two returned
                            // items are joined with "/" and escaped so that characters such as &
                            // and < are written as XML entities.
                            xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhai").InnerText
                                = SecurityElement.Escape(valuesExportXML[0] + "/" + valuesExportXML[1]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Stores newValue under key, replacing any earlier array, so the last write wins. The
        /// array reference itself is stored. Exceptions, such as a null key, are logged and
        /// swallowed, so nothing is stored in that case.
        /// </summary>
        public static void AddOrUpdateDicArr(Dictionary<string, double[]> dic, string key, double[] newValue)
        {
            try
            {
                double[] val;
                // Both branches have the same effect as dic[key] = newValue. The looked-up value
                // is not used.
                if (dic.TryGetValue(key, out val))
                {
                    // udpate the value
                    dic[key] = newValue;
                }
                else
                {
                    // add the new key and value
                    dic.Add(key, newValue);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same last-write-wins store for double values. Failures are logged and swallowed.
        /// </summary>
        public static void AddOrUpdateDicStrDouble(Dictionary<string, double> dic, string key, double newValue)
        {
            try
            {
                double val;
                if (dic.TryGetValue(key, out val))
                {
                    // udpate the value
                    dic[key] = newValue;
                }
                else
                {
                    // add the new key and value
                    dic.Add(key, newValue);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks the AL markers of the first table on the second sheet and records inconsistent
        /// ones in deletedInvoiceKeys with value "1". It depends on FinishImportXML having written
        /// the markers first.
        /// </summary>
        public void GetRowDelete(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int colCT1 = HTKKFile.ColumnLettersToIndex("AL");
                SheetView sheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo bang11 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableHDPXT = bang11.Tables[0];
                int rowStartTableHDPXT = tableHDPXT.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < tableHDPXT.RowsValues.Count; i++)
                {
                    // Despite the variable name, this is the AL marker text.
                    string valueCol2 = sheet.Cells[rowStartTableHDPXT + i - 1, colCT1 - 1].Text;

                    // Rows without a marker are skipped.
                    if (HTKKFormater.isNullString(valueCol2))
                    {
                        continue;
                    }

                    // Truong hop hợp đồng mẹ: có dạng  1.0
                    if (valueCol2.IndexOf(".") > -1)
                    {
                        bool isDelete = false;
                        // Expected sub-row count from a main-row marker, e.g. 3 from "2.3".
                        // Unparsable text gives 0.
                        int valueAdd = ConvertHelpers.ConvertToInt(valueCol2.Split('.')[1], 0);
                        int hasRow = 0;
                        // Counts the following rows whose marker starts with the group number and
                        // "_". The scan stops at the first row with an empty marker.
                        for (int j = i + 1; j < tableHDPXT.RowsValues.Count; j++)
                        {
                            string valueColNow1 = sheet.Cells[rowStartTableHDPXT + j - 1, colCT1 - 1].Text;
                            if (HTKKFormater.isNullString(valueColNow1))
                            {
                                break;
                            }
                            else
                            {
                                if (valueColNow1.StartsWith(valueCol2.Split('.')[0] + "_"))
                                    hasRow++;
                            }
                        }

                        // A mismatch is recorded: "2.3" followed by only "2_1" and "2_2" counts 2,
                        // which differs from 3, so "2.3" is added.
                        if (valueAdd != hasRow)
                            HTKKFile.AddOrUpdateDicStr(deletedInvoiceKeys, valueCol2, "1");
                    }
                    else if (valueCol2.IndexOf("_") > -1)
                    {
                        // A sub-row marker is checked by looking upward for a row with its group
                        // prefix.
                        bool isDelete = false;
                        for (int j = 0; j < i; j++)
                        {
                            // At j = 0 this reads the table's first data row.
                            string valueColNow1 = sheet.Cells[rowStartTableHDPXT + j - 1, colCT1 - 1].Text;
                            if (HTKKFormater.isNullString(valueColNow1))
                            {
                                continue;
                            }
                            else
                            {
                                // Any earlier marker that starts with the text before "_"
                                // satisfies the check, so an earlier sibling such as "2_1" also
                                // counts, not only the main row.
                                if (valueColNow1.StartsWith(valueCol2.Split('_')[0]))
                                {
                                    isDelete = true;
                                    break;
                                }
                            }
                        }

                        // A sub-row with no matching earlier marker is recorded.
                        if (isDelete == false)
                            HTKKFile.AddOrUpdateDicStr(deletedInvoiceKeys, valueCol2, "1");
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged under the method name and rethrown.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
