/*
 * Post-processes a declaration held in a FarPoint spread: after XML import it groups the rows of
 * sheets 1 and 2 by contract and fills flag columns, renumbers STT as contract rows and dotted
 * sub-rows, checks each group's structure, and expands a row's date range into generated period
 * rows. Period rows come from TuDongTachKy, which cuts a range into fixed-month periods, and from
 * TachKyNhoHonNeuVatNam, which splits any range that crosses a year boundary. The new rows are
 * inserted directly below the source row, and year-split rows are flagged in a marker column. Row
 * and column arguments are 1-based, and cell reads subtract 1 to reach the spread's 0-based
 * indexes. The shared class members MA_HOP_DONG, MA_KY_THANH_TOAN, MA_KY_THANH_TOAN_CUOI_CUNG and
 * dicDMHopDongTmp decide what each row is and what it is named. Many methods catch every
 * exception, log it with the method name through HTKKFile.Log and return their default result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class ContractCatalog
    {
        /// <summary>
        /// Runs after the XML data is in the spread. It works on spread sheets 1 and 2, paired with
        /// SheetInfos[1] and SheetInfos[2], and each half is skipped when its sheet info is null.
        /// Rows are grouped per contract. The first row of a group can trigger Set1RowHDToAllRowKy,
        /// and the later rows get their flag cells set to 1. Only after both sheets are edited are
        /// AutoBindData_1 and AutoBindData_2 called, so the binding sees the updated flags.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Any exception here, such as a non-numeric AA value or an empty STT on a group's
            // first row, is logged and skips all remaining steps, including both AutoBindData
            // calls.
            try
            {

                #region Import data in file xml to spread
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[1];
                if (sheet != null)
                {
                    // The letters become column numbers that are used with a subtraction of 1 on
                    // every cell access, so they are treated as 1-based.
                    int colSTT = HTKKFile.ColumnLettersToIndex("B");
                    int colMaHopDong = HTKKFile.ColumnLettersToIndex("D");
                    int colTenNguoiThuePhong = HTKKFile.ColumnLettersToIndex("E");
                    int colMaSoThueNguoiThuePhong = HTKKFile.ColumnLettersToIndex("F");
                    int colSanXuatKinhDoanh = HTKKFile.ColumnLettersToIndex("AA");
                    int colMaSoThueDonViSXKD = HTKKFile.ColumnLettersToIndex("AB");
                    int colNganhNgheSXKD = HTKKFile.ColumnLettersToIndex("AC");
                    int colPhuongPhapTinhThue = HTKKFile.ColumnLettersToIndex("AE");
                    int colDoanhThuTrenSO = HTKKFile.ColumnLettersToIndex("AF");
                    int colTemDongTuSinh = HTKKFile.ColumnLettersToIndex("AH");
                    int colTemKyQuyetToan = HTKKFile.ColumnLettersToIndex("AG");
                    int colMaHopDongXoa = HTKKFile.ColumnLettersToIndex("BB");

                    // Each entry maps a contract key to its 1-based row numbers. The first listed
                    // row is treated as the contract row, and the rest are its period rows.
                    Dictionary<string, List<int>> dicList = LayCacHangCungHopDong(sView, sheet, colSTT);
                    foreach (KeyValuePair<string, List<int>> item in dicList)
                    {
                        // This assumes every group has at least one row.
                        int rowFirst = item.Value[0];
                        string stt = sView.Cells[rowFirst - 1, colSTT - 1].Text.Trim();
                        string tenNguoiThue = sView.Cells[rowFirst - 1, colTenNguoiThuePhong - 1].Text.Trim();
                        string maSoThue = sView.Cells[rowFirst - 1, colMaSoThueNguoiThuePhong - 1].Text.Trim();
                        double doanhThu = Convert.ToDouble(sView.Cells[rowFirst - 1, colSanXuatKinhDoanh - 1].Value);
                        string maTABMT = sView.Cells[rowFirst - 1, colMaSoThueDonViSXKD - 1].Text.Trim();
                        string queQuanTABMT = sView.Cells[rowFirst - 1, colNganhNgheSXKD - 1].Text.Trim();
                        string chuHoTABMT = sView.Cells[rowFirst - 1, colPhuongPhapTinhThue - 1].Text.Trim();
                        // The first row is propagated only when column AA is positive and columns
                        // AB, AC and AE all have text.
                        if (doanhThu > 0 && !string.IsNullOrEmpty(maTABMT) && !string.IsNullOrEmpty(queQuanTABMT) && !string.IsNullOrEmpty(chuHoTABMT))
                        {
                            // Only the first character of the group's STT text is passed along.
                            Set1RowHDToAllRowKy(sView, item, colSTT, colMaHopDong, "1", stt.Substring(0, 1));
                        }
                        // The remaining rows of the group are handled whether or not the
                        // propagation above ran.
                        if (item.Value.Count > 1)
                        {
                            for (int j = 1; j < item.Value.Count; j++)
                            {
                                int row = item.Value[j];
                                string chungTuGhiSo = sView.Cells[row - 1, colTenNguoiThuePhong - 1].Text.Trim();
                                string maHopDongXoa = sView.Cells[row - 1, colMaSoThueNguoiThuePhong - 1].Text.Trim();
                                // A later row is flagged only when its column E text is not the
                                // contract code and its column F is empty.
                                if (chungTuGhiSo != MA_HOP_DONG && string.IsNullOrEmpty(maHopDongXoa))
                                {
                                    // Both column AF and column D are set to the number 1 on such
                                    // rows.
                                    sView.Cells[row - 1, colDoanhThuTrenSO - 1].Value = 1;
                                    sView.Cells[row - 1, colMaHopDong - 1].Value = 1;
                                }
                            }
                        }
                    }
                }

                // This mirrors the sheet 1 block for sheet 2. The only difference is that the flag
                // column is AI instead of AF.
                SheetView sView1 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheet1 = ToKhaiInfo.SheetInfos[2];
                if (sheet1 != null)
                {
                    int colSTT = HTKKFile.ColumnLettersToIndex("B");
                    int colMaHopDong = HTKKFile.ColumnLettersToIndex("D");
                    int colTenNguoiThuePhong = HTKKFile.ColumnLettersToIndex("E");
                    int colMaSoThueNguoiThuePhong = HTKKFile.ColumnLettersToIndex("F");
                    int colSanXuatKinhDoanh = HTKKFile.ColumnLettersToIndex("AA");
                    int colMaSoThueDonViSXKD = HTKKFile.ColumnLettersToIndex("AB");
                    int colNganhNgheSXKD = HTKKFile.ColumnLettersToIndex("AC");
                    int colPhuongPhapTinhThue = HTKKFile.ColumnLettersToIndex("AE");
                    int colDoanhThuTrenSO = HTKKFile.ColumnLettersToIndex("AI");

                    Dictionary<string, List<int>> dicList1 = LayCacHangCungHopDong(sView1, sheet1, colSTT);
                    foreach (KeyValuePair<string, List<int>> item in dicList1)
                    {
                        int rowFirst = item.Value[0];
                        string stt = sView1.Cells[rowFirst - 1, colSTT - 1].Text.Trim();
                        string tenNguoiThue = sView1.Cells[rowFirst - 1, colTenNguoiThuePhong - 1].Text.Trim();
                        string maSoThue = sView1.Cells[rowFirst - 1, colMaSoThueNguoiThuePhong - 1].Text.Trim();
                        double doanhThu = Convert.ToDouble(sView1.Cells[rowFirst - 1, colSanXuatKinhDoanh - 1].Value);
                        string maTABMT = sView1.Cells[rowFirst - 1, colMaSoThueDonViSXKD - 1].Text.Trim();
                        string queQuanTABMT = sView1.Cells[rowFirst - 1, colNganhNgheSXKD - 1].Text.Trim();
                        string chuHoTABMT = sView1.Cells[rowFirst - 1, colPhuongPhapTinhThue - 1].Text.Trim();
                        if (doanhThu > 0 && !string.IsNullOrEmpty(maTABMT) && !string.IsNullOrEmpty(queQuanTABMT) && !string.IsNullOrEmpty(chuHoTABMT))
                        {
                            Set1RowHDToAllRowKy(sView1, item, colSTT, colMaHopDong, "1", stt.Substring(0, 1));
                        }
                        if (item.Value.Count > 1)
                        {
                            for (int j = 1; j < item.Value.Count; j++)
                            {
                                int row = item.Value[j];
                                string chungTuGhiSo = sView1.Cells[row - 1, colTenNguoiThuePhong - 1].Text.Trim();
                                string maHopDongXoa = sView1.Cells[row - 1, colMaSoThueNguoiThuePhong - 1].Text.Trim();

                                if (chungTuGhiSo != MA_HOP_DONG && string.IsNullOrEmpty(maHopDongXoa))
                                {
                                    sView1.Cells[row - 1, colDoanhThuTrenSO - 1].Value = 1;
                                    sView1.Cells[row - 1, colMaHopDong - 1].Value = 1;
                                }
                            }
                        }
                    }
                }

                // The sheet infos are checked again here because the binding calls run even when
                // the corresponding block above did nothing.
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    AutoBindData_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, _HeaderInfo);
                }
                if (ToKhaiInfo.SheetInfos[2] != null)
                {
                    AutoBindData_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, _HeaderInfo);
                }


                #endregion Import data in file xml to spread

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKHeaderInfo header)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //Tinh lai STT
        public void TinhLaiSTT(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD)
        {
            // Numbers each non-empty row of every table on the sheet. Rows whose code is
            // MA_HOP_DONG get the next whole number, and other rows get "parent.sub". For codes
            // [HD, KY, KY, HD, KY] the STT column becomes 1, 1.1, 1.2, 2, 2.1. Rows with an empty
            // code keep their STT and do not advance the counters.
            try
            {
                for (int i = 0; i < sheet.Tables.Count; i++)
                {
                    HTKKCMCTableInfo table = sheet.Tables[i];
                    HTKKCMCDataLocation Location = table.Location;
                    int DataStartRow = Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> RowsValues = table.RowsValues;
                    // Both counters are declared inside the table loop, so numbering restarts at 1
                    // for each table.
                    int count = 0;
                    int tt = 0;
                    for (int j = 0; j < RowsValues.Count; j++)
                    {
                        // DataLocationTemplateRowStart is 1-based, so the table's first data row
                        // is at spread index DataStartRow - 1.
                        string maHD = sView.Cells[DataStartRow + j - 1, colMaHD - 1].Text.Trim();
                        if (String.IsNullOrEmpty(maHD))
                        {
                            continue;
                        }
                        // The empty check runs first, so j == 0 only forces a new whole number
                        // when the table's first row has a code.
                        if (maHD == MA_HOP_DONG || j == 0)
                        {
                            count++;
                            tt = 0;
                            sView.Cells[DataStartRow + j - 1, colSTT - 1].Text = count.ToString();
                        }
                        else
                        {
                            tt++;
                            sView.Cells[DataStartRow + j - 1, colSTT - 1].Text = count + "." + tt;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //Kiem tra khi chon hop dong trong ky thanh toan chi chon thanh toan 1 lan
        public void CheckNeuTichChonHDKyThanhToan1Lan(SheetView sView, HTKKCMCSheetInfo sheet, HTKKPeriodInfo PeriodInfo, string maHD, int row, int colTuNgay, int colDenNgay, int colNam, int colTemVatNam)
        {
            try
            {
                // Acts only for the MA_TRA_TIEN_CHO_CA_HD code. It copies the period's dates onto
                // the row and, if the period spans several years, writes one row per calendar
                // year.
                if (maHD == MA_TRA_TIEN_CHO_CA_HD)
                {
                    // This is the difference between the year parts of the two dd/MM/yyyy strings.
                    // 0 means the period falls within one year.
                    int soNamVatNam = checkVatNam(PeriodInfo.TuNgay, PeriodInfo.DenNgay);

                    // Within one year the row takes the period dates unchanged plus the year, and
                    // no year flag is set.
                    if (soNamVatNam == 0)
                    {
                        sView.Cells[row - 1, colTuNgay - 1].Text = PeriodInfo.TuNgay;
                        sView.Cells[row - 1, colDenNgay - 1].Text = PeriodInfo.DenNgay;
                        sView.Cells[row - 1, colNam - 1].Text = splitDay(PeriodInfo.TuNgay)[2];
                    }
                    else
                    {
                        // Example: TuNgay 15/03/2023 and DenNgay 20/06/2024 give soNamVatNam 1.
                        // Row i=0 gets 15/03/2023 to 31/12/2023, year 2023. Row i=1 gets
                        // 01/01/2024 to 20/06/2024, because 31/12/2024 has the same year as
                        // DenNgay. Both rows get the year flag "1".
                        for (int i = 0; i <= soNamVatNam; i++)
                        {
                            int namTuNgay = Convert.ToInt32(splitDay(PeriodInfo.TuNgay)[2]);
                            string ngayTuDong = firstDayOfYear(namTuNgay + i).ToString("dd/MM/yyyy");
                            string ngayDenTuDong = lastDayOfYear(namTuNgay + i).ToString("dd/MM/yyyy");
                            sView.Cells[row + i - 1, colTuNgay - 1].Text = i == 0 ? PeriodInfo.TuNgay : ngayTuDong;
                            sView.Cells[row + i - 1, colDenNgay - 1].Text = splitDay(ngayDenTuDong)[2] == splitDay(PeriodInfo.DenNgay)[2] ? PeriodInfo.DenNgay : ngayDenTuDong;
                            sView.Cells[row + i - 1, colNam - 1].Text = splitDay(ngayDenTuDong)[2];
                            sView.Cells[row + i - 1, colTemVatNam - 1].Text = "1";
                            // A row is inserted after each year except the last, so that row + i
                            // exists for the next iteration.
                            if (i < soNamVatNam)
                                GeneralFunctions.InsertTableRow(sView, row + i, -1, row + i, -1, -1, sheet);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //kiem tra vat nam
        public int checkVatNam(string tuNgay, string denNgay)
        {
            // Only the year parts are compared, so 31/12/2023 to 01/01/2024 gives 1 even though
            // the span is two days. A reversed range gives a negative count. A string without two
            // slashes makes index 2 throw, and this method does not catch that.
            int soNamVatNam = 0;
            soNamVatNam = Convert.ToInt32(splitDay(denNgay)[2]) - Convert.ToInt32(splitDay(tuNgay)[2]);
            return soNamVatNam;
        }

        //split dd/mm/yyyy
        private string[] splitDay(string day)
        {
            // Returns every part split on '/'. Callers rely on index 2 being the year, which holds
            // only for dd/MM/yyyy text.
            try
            {
                string[] arrObj;
                arrObj = day.Split('/');
                return arrObj;
            }
            catch (Exception ex)
            {
                // Split throws only for a null string. In that case null is returned, and callers
                // that index the result will then throw themselves.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        //ngay cuoi cung trong nam
        private DateTime lastDayOfYear(int year)
        {
            // The day before 1 January of the next year is 31 December of the given year.
            DateTime dt = new DateTime(year + 1, 1, 1);
            return dt.AddDays(-1);
        }
        //ngay dau tien trong nam
        private DateTime firstDayOfYear(int year)
        {
            DateTime dt = new DateTime(year, 1, 1);
            return dt;
        }
        //Số ngày trong tháng
        public int DayOfMonth(DateTime time)
        {
            // Gives the day count of the date's month. For example, any date in February 2024
            // gives 29.
            return DateTime.DaysInMonth(Convert.ToInt32(time.ToString("yyyy")), Convert.ToInt32(time.ToString("MM")));
        }
        //So thang
        public double GetMonths(DateTime fromDate, DateTime toDate)
        {
            // Adds the span to 01/01/0001 and reads off whole years, months and leftover days. The
            // leftover days are then turned into a fraction using the length of toDate's month.
            DateTime minDate = new DateTime(1, 1, 1);
            TimeSpan diffDate = toDate - fromDate;

            // Example: 01/01/2024 to 15/03/2024 is 74 days, and 01/01/0001 + 74 days is
            // 16/03/0001. That gives 0 years, 2 months and 15 days, so the result is 2 + 15/31 ≈
            // 2.48. Months are counted on the calendar of year 1, not on the real dates. If toDate
            // is before fromDate, the sum falls before DateTime.MinValue and throws.
            double years = (minDate + diffDate).Year - 1;
            double month = (minDate + diffDate).Month - 1;
            double days = (minDate + diffDate).Day - 1;
            return (years * 12) + month + days / DayOfMonth(toDate);
        }
        //Kiem tra hop dong chong ky
        public bool CheckChonHopDongTrungKy(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD, int colTenHD,
            string errorMessager, bool tuDongXoaThongBao)
        {
            // Reports false when one table holds two final-period rows (code
            // MA_KY_THANH_TOAN_CUOI_CUNG) under the same parent STT. Rows "3.2" and "3.5" with
            // that code both produce the key code_3, so the second one is marked pink. Keys are
            // cleared per table, so the same parent in different tables is not treated as a
            // duplicate.
            bool kiemTra = true;
            try
            {
                List<string> dicHD = new List<string>();
                for (int i = 0; i < sheet.Tables.Count; i++)
                {
                    dicHD.Clear();
                    HTKKCMCTableInfo table = sheet.Tables[i];
                    HTKKCMCDataLocation Location = table.Location;
                    int DataStartRow = Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> RowsValues = table.RowsValues;
                    for (int j = 0; j < RowsValues.Count; j++)
                    {
                        string stt = sView.Cells[DataStartRow + j - 1, colSTT - 1].Text.Trim();
                        string chiTietHD = sView.Cells[DataStartRow + j - 1, colMaHD - 1].Text.Trim();
                        if (String.IsNullOrEmpty(chiTietHD))
                        {
                            continue;
                        }
                        if (chiTietHD == MA_KY_THANH_TOAN_CUOI_CUNG)
                        {
                            string[] arrSTT = stt.Split('.');
                            string check = chiTietHD + "_" + arrSTT[0];
                            if (dicHD.Contains(check))
                            {
                                kiemTra = false;
                                HTKKFile.SetNodeBackGroundPink(sView, DataStartRow + j - 1, colTenHD - 1, errorMessager);
                                // This break leaves only the row loop. Later tables are still
                                // checked and can be marked too, while the rest of the current
                                // table is skipped.
                                break;
                            }
                            else
                            {
                                dicHD.Add(check);
                                // When asked, the first occurrence of each key also has any
                                // earlier validation mark removed from its name cell.
                                if (tuDongXoaThongBao)
                                    HTKKFile.RemoveValidate(sView, DataStartRow + j - 1, colTenHD - 1, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            // Stays true if an exception is logged before any duplicate is found.
            return kiemTra;
        }
        //Kiem tra chon hop dong dau tien
        public bool CheckChonHopDongDauTien(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD, int colTenHD,
            string errorMessager, bool tuDongXoaThongBao)
        {
            // Requires the first row of every contract group to carry MA_HOP_DONG. It marks the
            // first group that fails and returns false, without looking at any later groups.
            // Groups that passed before the failure have their validation mark removed when
            // tuDongXoaThongBao is set.
            bool kiemTra = true;
            try
            {
                Dictionary<string, List<int>> dicList = LayCacHangCungHopDong(sView, sheet, colSTT);
                foreach (KeyValuePair<string, List<int>> item in dicList)
                {
                    int rowFirst = item.Value[0];
                    string chungTuGhiSo = sView.Cells[rowFirst - 1, colMaHD - 1].Text.Trim();
                    if (chungTuGhiSo != MA_HOP_DONG)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowFirst - 1, colTenHD - 1, errorMessager);
                        kiemTra = false;
                        break;
                    }
                    else
                    {
                        if (tuDongXoaThongBao)
                            HTKKFile.RemoveValidate(sView, rowFirst - 1, colTenHD - 1, false);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return kiemTra;
        }
        //Tinh ky thanh toan on dinh
        public int TinhKyThanhToanOnDinh(SheetView sView, HTKKCMCSheetInfo sheet, HTKKPeriodInfo PeriodInfo,
            int colKyThanhToanOnDinh, int row, int colMaHopDongKy, int colTenHopDongKy, int colTuNgay, int colDenNgay, int colNam,
            int colGiaChoThue1Thang, int colSTT, int colTemVatNam, List<int> colAnKyXoaData, List<int> colAnKyKhongXoa, int colTemDongTuSinh)
        {
            // Rebuilds the payment-period rows under a contract row and returns how many rows were
            // inserted. The result is 0 when any guard fails or an exception is logged. The guards
            // are: a positive period length, the MA_HOP_DONG code, both dates present, a positive
            // monthly price, and from on or before to. Old child rows are removed first, then one
            // row is inserted per period from TuDongTachKy.
            int countRow = 0;
            try
            {
                // Empty or non-numeric text throws here, which is logged and returns 0.
                int kyThanhToanOnDinh = Convert.ToInt32(sView.Cells[row - 1, colKyThanhToanOnDinh - 1].Text);
                if (!(kyThanhToanOnDinh > 0))
                    return countRow;
                string chiTietHopDong = sView.Cells[row - 1, colMaHopDongKy - 1].Text.Trim();
                if (String.IsNullOrEmpty(chiTietHopDong) || chiTietHopDong != MA_HOP_DONG)
                    return countRow;
                string tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                if (String.IsNullOrEmpty(tuNgay))
                    return countRow;
                string denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (String.IsNullOrEmpty(denNgay))
                    return countRow;
                // Dots are stripped as group separators, so "5.000.000" reads as 5000000. A value
                // above Int32.MaxValue throws and returns 0.
                int giaChoThue1Thang = Convert.ToInt32(sView.Cells[row - 1, colGiaChoThue1Thang - 1].Text.Trim().Replace(".", ""));
                if (!(giaChoThue1Thang > 0))
                    return countRow;
                // The year cell is filled before the dates are parsed and compared, so it is
                // written even when a later check returns early.
                if (splitDay(tuNgay)[2] == splitDay(denNgay)[2])
                    sView.Cells[row - 1, colNam - 1].Text = splitDay(tuNgay)[2];
                // In the custom format the '/' stands for the current culture's date separator, so
                // parsing depends on that culture.
                DateTime dtimeTuNgay = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime dtimeDenNgay = DateTime.ParseExact(denNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                if (DateTime.Compare(dtimeTuNgay, dtimeDenNgay) > 0)
                    return countRow;

                //Xoa hang cu va tinh lai phu theo hop dong
                XoaHangTheoHopDong(sView, sheet, colSTT, row);

                List<int> rowVatNam = new List<int>();
                Dictionary<DateTime, DateTime> dicNgayTheoKy = TuDongTachKy(Convert.ToInt32(kyThanhToanOnDinh),
                     tuNgay, denNgay, row, ref rowVatNam);
                foreach (KeyValuePair<DateTime, DateTime> item in dicNgayTheoKy)
                {
                    // After the insert, spread index row + countRow is the 1-based row row +
                    // countRow + 1. The periods therefore fill successive rows directly below the
                    // contract row.
                    GeneralFunctions.InsertTableRow(sView, row + countRow, -1, row + countRow, -1, -1, sheet);
                    sView.Cells[row + countRow, colTuNgay - 1].Text = item.Key.ToString("dd/MM/yyyy");
                    sView.Cells[row + countRow, colDenNgay - 1].Text = item.Value.ToString("dd/MM/yyyy");
                    // The year cell is written only when a period starts and ends in the same
                    // year. Otherwise it is left empty.
                    sView.Cells[row + countRow, colNam - 1].Text = (Convert.ToInt32(item.Key.ToString("yyyy"))) == (Convert.ToInt32(item.Value.ToString("yyyy")))
                        ? item.Value.ToString("yyyy") : "";
                    // The price is copied from the row above, so the contract's value carries down
                    // through every inserted row.
                    sView.Cells[row + countRow, colGiaChoThue1Thang - 1].Value = sView.Cells[row + countRow - 1, colGiaChoThue1Thang - 1].Value;

                    // Every period except the last is coded MA_KY_THANH_TOAN. The last dictionary
                    // entry is coded MA_KY_THANH_TOAN_CUOI_CUNG, and its name is looked up in
                    // dicDMHopDongTmp.
                    if (countRow < dicNgayTheoKy.Count - 1)
                    {
                        sView.Cells[row + countRow, colTenHopDongKy - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN];
                        sView.Cells[row + countRow, colMaHopDongKy - 1].Text = MA_KY_THANH_TOAN;
                    }
                    else
                    {
                        sView.Cells[row + countRow, colTenHopDongKy - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN_CUOI_CUNG];
                        sView.Cells[row + countRow, colMaHopDongKy - 1].Text = MA_KY_THANH_TOAN_CUOI_CUNG;
                    }
                    sView.Cells[row + countRow, colTemDongTuSinh - 1].Text = "1";
                    // SetRowHeight is called with the 1-based number of the row just written.
                    GeneralFunctions.SetRowHeight(sView, row + countRow + 1);
                    countRow++;
                }

                //Dánh cờ vô kỳ cuối năm
                int temp = 0;
                // rowVatNam holds 1-based rows computed by TuDongTachKy for year-split parts. Each
                // gets the year flag, and the last one is also passed to
                // ResetDongThanhToanCuoiCung.
                foreach (int rowyear in rowVatNam)
                {
                    sView.Cells[rowyear - 1, colTemVatNam - 1].Text = "1";
                    temp++;
                    if (temp >= rowVatNam.Count)
                        ResetDongThanhToanCuoiCung(sView, rowyear, colTenHopDongKy, colMaHopDongKy, colTemVatNam, colTemDongTuSinh);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return countRow;
        }
        /// <summary>
        /// Removes the old sub-rows of the contract at startRow before new periods are generated.
        /// If the row below has a different STT prefix, there are no sub-rows and the loop stops.
        /// Otherwise the group whose key equals the prefix, if it has more than one row, is passed
        /// to RemoveDataRows with its first row and Count - 1. For example, group "2" on rows [10,
        /// 11, 12] gives RemoveDataRows(sView, 0, 10, 2, sheet).
        /// </summary>
        public void XoaHangTheoHopDong(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int startRow)
        {
            Dictionary<string, List<int>> dicList = LayCacHangCungHopDong(sView, sheet, colSTT);
            foreach (KeyValuePair<string, List<int>> item in dicList)
            {
                // These cells depend only on startRow, so every iteration reads the same STT pair.
                // An empty STT skips every entry, and nothing is removed.
                string stt = sView.Cells[startRow - 1, colSTT - 1].Text.Trim();
                if (String.IsNullOrEmpty(stt)) continue;
                string sttNext = sView.Cells[startRow, colSTT - 1].Text.Trim();
                string[] sttTemp = stt.Split('.');
                string[] sttNextTemp = sttNext.Split('.');
                if (sttTemp[0] != sttNextTemp[0])
                {
                    break;
                }
                else
                {
                    if (item.Key == sttTemp[0] && item.Value.Count > 1)
                    {
                        //Xóa những dòng phụ có STT bằng STT của hợp đồng được chọn
                        GeneralFunctions.RemoveDataRows(sView, 0, item.Value[0], item.Value.Count - 1, sheet);
                    }
                }
            }
        }
        //Tu dong tach ky
        public Dictionary<DateTime, DateTime> TuDongTachKy(int soThangOnDinh, string tuNgay, string denNgay, int row, ref List<int> hangVatNam)
        {
            // Cuts tuNgay..denNgay into periods of soThangOnDinh months. Each period starts the
            // day after the previous one ends, and the last period is clipped to denNgay. A period
            // that crosses a year boundary is followed in the result by its per-year parts, whose
            // 1-based target rows are added to hangVatNam. On an exception, whatever was collected
            // so far is logged and returned.
            Dictionary<DateTime, DateTime> dicKy = new Dictionary<DateTime, DateTime>();
            try
            {
                DateTime dTimeTuNgay = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime dTimeDenNgay = DateTime.ParseExact(denNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                // Example: 01/01/2024 to 31/12/2024 with 3 months is 365 days. 365 / 30.4375 / 3 ≈
                // 3.997, which rounds to 4. Math.Round with 0 digits rounds halves to even.
                int soKyThanhToan = Convert.ToInt32(Math.Round(dTimeDenNgay.Subtract(dTimeTuNgay).Days / (30.4375) / soThangOnDinh, 0));
                int temp = 1;
                // These initial values are replaced on the first pass, because i == 0 sets both
                // start and end from the input dates.
                DateTime startTime = DateTime.Now;
                DateTime endTime = DateTime.Now;
                for (int i = 0; i < soKyThanhToan; i++)
                {
                    startTime = i == 0 ? dTimeTuNgay : endTime.AddDays(1);
                    // The first period ends one day before the same date soThangOnDinh months
                    // later, unless that is past denNgay. For 01/01/2024 and 3 months the end is
                    // 31/03/2024.
                    if (i == 0)
                        endTime = DateTime.Compare(dTimeTuNgay.AddMonths(soThangOnDinh).AddDays(-1), dTimeDenNgay) > 0 ? dTimeDenNgay : dTimeTuNgay.AddMonths(soThangOnDinh).AddDays(-1);
                    else
                    {
                        endTime = startTime.AddMonths(soThangOnDinh);
                        if (DateTime.Compare(dTimeDenNgay, endTime) > 0)
                        {
                            // The adjustments compare day-of-month numbers. When the end has the
                            // same day as the start, it moves back a day, so 01/04/2024 + 3 months
                            // = 01/07/2024 becomes 30/06/2024. When the end's day is larger, it
                            // moves forward a day. A smaller day, as from 31/01/2024 to
                            // 29/02/2024, is left unchanged.
                            if (startTime.Day == 1 && endTime.Day - startTime.Day == 0)
                                endTime = endTime.AddDays(-1);
                            else if (startTime.Day == 1 && endTime.Day - startTime.Day > 0)
                                endTime = endTime.AddDays(1);

                            if (startTime.Day != 1 && endTime.Day - startTime.Day == 0)
                                endTime = endTime.AddDays(-1);
                            else if (startTime.Day != 1 && endTime.Day - startTime.Day > 0)
                                endTime = endTime.AddDays(1);
                        }
                        else
                            endTime = dTimeDenNgay;
                    }
                    dicKy.Add(startTime, endTime);
                    //Tach ky neu vat nam
                    Dictionary<DateTime, DateTime> dicVatNam = TachKyNhoHonNeuVatNam(startTime, endTime);
                    if (dicVatNam.Count > 0)
                    {
                        foreach (KeyValuePair<DateTime, DateTime> itemvn in dicVatNam)
                        {
                            // The first part starts on the same date as the period already added,
                            // so 1 ms is added to the key to avoid a duplicate-key exception. For
                            // example, with row 10 and the first period split into two year parts,
                            // the period goes to row 11 and the parts to rows 12 and 13.
                            dicKy.Add(itemvn.Key.AddMilliseconds(1), itemvn.Value);
                            hangVatNam.Add(row + i + temp + 1);
                            temp++;
                        }
                    }
                    // The rounded count can fall short of the range. For example, 01/01/2024 to
                    // 15/05/2024 with 3 months gives round(1.48) = 1 period, ending 31/03/2024. A
                    // tail period from 01/04/2024 to 15/05/2024 is then added, and it is
                    // year-split the same way.
                    if (i == soKyThanhToan - 1)
                    {
                        if (DateTime.Compare(endTime, dTimeDenNgay) < 0)
                        {
                            dicKy.Add(endTime.AddDays(1), dTimeDenNgay);
                            Dictionary<DateTime, DateTime> dicVatNamTmp = TachKyNhoHonNeuVatNam(endTime.AddDays(1), dTimeDenNgay);
                            if (dicVatNamTmp.Count > 0)
                            {
                                foreach (KeyValuePair<DateTime, DateTime> itemvn in dicVatNamTmp)
                                {
                                    dicKy.Add(itemvn.Key.AddMilliseconds(1), itemvn.Value);
                                    hangVatNam.Add(row + i + temp + 2);
                                    temp++;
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
            return dicKy;
        }
        /// <summary>
        /// Splits a range that crosses a year boundary into one part per year: start to 31 December
        /// of the start year, each full year between, and 1 January of the end year to the end. For example, 15/11/2024 to
        /// 14/02/2025 gives (15/11/2024, 31/12/2024) and (01/01/2025, 14/02/2025). A range within
        /// one year gives an empty result.
        /// </summary>
        public Dictionary<DateTime, DateTime> TachKyNhoHonNeuVatNam(DateTime kyBatDau, DateTime kyKeTiep)
        {
            Dictionary<DateTime, DateTime> dic = new Dictionary<DateTime, DateTime>();
            // Years are read from the formatted dates. When nam1 > nam2, the middle loop adds
            // nothing, but both end entries are still added.
            int nam1 = Convert.ToInt32(kyBatDau.ToString("yyyy"));
            int nam2 = Convert.ToInt32(kyKeTiep.ToString("yyyy"));
            if (nam1 != nam2)
            {
                DateTime ngayBatDau_tmp = firstDayOfYear(nam2);
                DateTime ngayDenNgay_tmp = lastDayOfYear(nam1);
                dic.Add(kyBatDau, ngayDenNgay_tmp);
                for (int nam = nam1 + 1; nam < nam2; nam++)
                    dic.Add(firstDayOfYear(nam), lastDayOfYear(nam));
                dic.Add(ngayBatDau_tmp, kyKeTiep);
            }
            return dic;
        }
        public int TuDongTachNeuVatNam(SheetView sView, HTKKCMCSheetInfo sheet, int row,
            int colMaHopDongKy, int colTenHopDongKy, int colTuNgay, int colDenNgay,
            int colGiaChoThue1Thang, int colSTT, int colTemVatNam, List<int> colAnKyXoaData, List<int> colAnKyKhongXoa, int colTemDongTuSinh, int colKyThanhToanOnDinh, int rowHD)
        {
            Dictionary<DateTime, DateTime> dic = new Dictionary<DateTime, DateTime>();
            int countRow = 0;
            try
            {
                string chiTietHopDong = sView.Cells[row - 1, colMaHopDongKy - 1].Text.Trim();
                // Contract rows are excluded here, because their periods come from
                // TinhKyThanhToanOnDinh instead.
                if (String.IsNullOrEmpty(chiTietHopDong) || chiTietHopDong == MA_HOP_DONG)
                    return countRow;
                string tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                if (String.IsNullOrEmpty(tuNgay))
                    return countRow;
                string denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                if (String.IsNullOrEmpty(denNgay))
                    return countRow;
                int giaChoThue1Thang = Convert.ToInt32(sView.Cells[row - 1, colGiaChoThue1Thang - 1].Text.Trim().Replace(".", ""));
                if (!(giaChoThue1Thang > 0))
                    return countRow;


                // A range within one year needs no split, so nothing is inserted and 0 is
                // returned.
                if (splitDay(tuNgay)[2] == splitDay(denNgay)[2])
                    return countRow;

                DateTime dTimeTuNgay = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime dTimeDenNgay = DateTime.ParseExact(denNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                if (DateTime.Compare(dTimeTuNgay, dTimeDenNgay) > 0)
                    return countRow;
                //Xoa hang ky truoc do
                XoaHangVatNamNeuTuSinh(sView, sheet, colMaHopDongKy, colTemVatNam, rowHD, row, colSTT);

                List<int> rowVatNam = new List<int>();
                Dictionary<DateTime, DateTime> dicNgayTheoKy = TachKyNhoHonNeuVatNam(dTimeTuNgay, dTimeDenNgay);
                if (dicNgayTheoKy.Count > 0)
                {
                    int temp = 0;
                    foreach (KeyValuePair<DateTime, DateTime> itemvn in dicNgayTheoKy)
                    {
                        dic.Add(itemvn.Key, itemvn.Value);
                        // The rows are 1-based. Because each insert writes at spread index row +
                        // countRow, the first part lands at row + 1, the next at row + 2, and so
                        // on.
                        rowVatNam.Add(row + temp + 1);
                        temp++;
                    }
                }

                foreach (KeyValuePair<DateTime, DateTime> item in dic)
                {
                    GeneralFunctions.InsertTableRow(sView, row + countRow, -1, row + countRow, -1, -1, sheet);
                    sView.Cells[row + countRow, colTuNgay - 1].Text = item.Key.ToString("dd/MM/yyyy");
                    sView.Cells[row + countRow, colDenNgay - 1].Text = item.Value.ToString("dd/MM/yyyy");
                    // The parsed integer is written, so "5.000.000" text becomes the number
                    // 5000000 on every inserted row.
                    sView.Cells[row + countRow, colGiaChoThue1Thang - 1].Value = giaChoThue1Thang;
                    if (countRow < dic.Count)
                    {
                        sView.Cells[row + countRow, colTenHopDongKy - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN];
                        sView.Cells[row + countRow, colMaHopDongKy - 1].Text = MA_KY_THANH_TOAN;
                    }
                    sView.Cells[row + countRow, colTemDongTuSinh - 1].Text = "1";
                    countRow++;
                }

                //Dánh cờ vô kỳ cuối năm
                int temp1 = 0;
                foreach (int rowyear in rowVatNam)
                {
                    sView.Cells[rowyear - 1, colTemVatNam - 1].Text = "1";
                    temp1++;
                    if (temp1 >= rowVatNam.Count)
                        ResetDongThanhToanCuoiCung(sView, rowyear, colTenHopDongKy, colMaHopDongKy, colTemVatNam, colTemDongTuSinh);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return countRow;
        }
        /// <summary>
        /// Counts the rows directly below startRow that were generated by an earlier year split,
        /// and removes that many rows starting at startRow. A row counts only if it is not empty,
        /// is not a contract row, has year flag 1 and has an STT prefix equal to the parent's STT
        /// at rowHD. The scan stops at the first row that fails any of these checks, and at most 99
        /// rows are examined. For example, parent "2" followed by flagged rows 2.3 and 2.4, then
        /// row 3, gives count 2.
        /// </summary>
        public void XoaHangVatNamNeuTuSinh(SheetView sView, HTKKCMCSheetInfo sheet, int colMaHD, int colTemVatNam, int rowHD, int startRow, int colSTT)
        {
            //Lay STT cua hop dong cha
            string stt = sView.Cells[rowHD - 1, colSTT - 1].Text.Trim();
            int count = 0;
            for (int i = 1; i < 100; i++)
            {
                string sttKyTTiep = sView.Cells[startRow + i - 1, colSTT - 1].Text.Trim();
                string sohopdong = sView.Cells[startRow + i - 1, colMaHD - 1].Text.Trim();
                // The flag is converted before the other checks run. An empty cell reads as 0, but
                // non-numeric text throws here, and the exception reaches the caller's catch.
                int temvatnam = Convert.ToInt32(sView.Cells[startRow + i - 1, colTemVatNam - 1].Value);
                if (String.IsNullOrEmpty(sohopdong) || sohopdong == MA_HOP_DONG)
                {
                    break;
                }
                if (!(temvatnam == 1))
                {
                    break;
                }
                if (String.IsNullOrEmpty(sttKyTTiep) || sttKyTTiep.Split('.')[0] != stt)
                {
                    break;
                }
                count = i;
            }
            if (count > 0)
                GeneralFunctions.RemoveDataRows(sView, 0, startRow, count, sheet);
        }
    }
}
