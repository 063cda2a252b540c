using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using System.Linq;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler
    {
        #region F_ButtonClick        
        /// <summary>
        /// Runs when a cell in sheet 1 is clicked. It recomputes the linked rows of the clicked
        /// row's contract group, and only when the click is on the rate column (AM).
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetTB01 = ToKhaiInfo.SheetInfos[1];

                int colIndexMaHopDongTb01 = HTKKFile.ColumnLettersToIndex("E");
                int colIndexBenChoThueTb01 = HTKKFile.ColumnLettersToIndex("B");
                int colSoTienTb01 = HTKKFile.ColumnLettersToIndex("AB");
                int colTemNop1LanTb01 = HTKKFile.ColumnLettersToIndex("AC");
                int colLoaiTienTb01 = HTKKFile.ColumnLettersToIndex("AJ");
                int colTemDtNopThueTb01 = HTKKFile.ColumnLettersToIndex("AL");
                int colTyLeTb01 = HTKKFile.ColumnLettersToIndex("AM");
                int colTenNguoiPhaiNopThueTb01 = HTKKFile.ColumnLettersToIndex("AQ");
                int colMaSoThueNguoiPhaiNopThueTb01 = HTKKFile.ColumnLettersToIndex("AF");

                //Lưu path từ kê khai đến tờ khai chính
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";

                //Lấy mã số thuế của bên cho thuê
                string strMSThue = "";
                HTKKCMCCellInfo msThueCellInfo = ToKhaiInfo.SheetInfos[0].StaticCells.Find(a => a.CellName.Contains("MA_SO_THUE"));
                // strMSThue is always empty at this point, so it always takes the text of column D
                // on the clicked row.
                if (string.IsNullOrEmpty(strMSThue)) strMSThue = sView.Cells[(int)idxRow, colIndexMaHopDongTb01 - 1].Text.Trim();

                string strMaHopDong = sView.Cells[(int)idxRow, colIndexBenChoThueTb01 - 1].Text.Trim();
                // The group key is the text before the first '.', which is the same key
                // LayCacHangCungHopDong groups rows by.
                string sFirstWord = strMaHopDong.Split('.')[0];
                Dictionary<string, List<int>> dicGroupMaHDHangTuongTu = LayCacHangCungHopDong(sView, sheetTB01, colIndexBenChoThueTb01);

                // A row that belongs to no group makes the click do nothing.
                if (!dicGroupMaHDHangTuongTu.ContainsKey(sFirstWord)) return;

                int curRow = dicGroupMaHDHangTuongTu[sFirstWord][0];

                //Quét khi nhấn vào ô có số tiền
                if (curRow == (int)idxRow + 1 && idxCol + 1 == colTyLeTb01)
                {
                    CaNhanPhaiNopThueNeuTichHD(sView, dicGroupMaHDHangTuongTu[sFirstWord], colIndexMaHopDongTb01, colIndexBenChoThueTb01, colTyLeTb01, colTemDtNopThueTb01, colMaSoThueNguoiPhaiNopThueTb01, colSoTienTb01, colTemNop1LanTb01);
                }

                //Bôi đen những dòng bên cho thuê nhưng phải nộp thay bên nhận thuê phải nộp tiền
                if (idxCol + 1 == colTyLeTb01)
                {
                    CheckDongConCaNhanPhaiNopThue(sView, colIndexBenChoThueTb01, (int)idxRow + 1, colTyLeTb01, colMaSoThueNguoiPhaiNopThueTb01, colSoTienTb01, colTemNop1LanTb01, colTemDtNopThueTb01);
                }                


                if (dicGroupMaHDHangTuongTu.Count > 0 && idxCol + 1 == colTyLeTb01)
                {
                    DoanhThuTinhTheTrongKy(sView, dicGroupMaHDHangTuongTu, colIndexMaHopDongTb01, colIndexBenChoThueTb01, colTyLeTb01, colTenNguoiPhaiNopThueTb01, colLoaiTienTb01, colSoTienTb01, colTemNop1LanTb01);
                }

                if (dicGroupMaHDHangTuongTu.Count > 0 && idxCol + 1 == colTyLeTb01)
                {
                    TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sView, PeriodInfo, msThueCellInfo, dicGroupMaHDHangTuongTu, colMaSoThueNguoiPhaiNopThueTb01, colTenNguoiPhaiNopThueTb01, colSoTienTb01, colTemNop1LanTb01, colIndexMaHopDongTb01);
                }

                GeneralFunctions.SetRowHeight(sView, (int)idxRow + 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only the cell at row 0, column 2 opens the sample list. The exception is logged and then
        /// rethrown, unlike the other handlers, which swallow it.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe(@"Bang_Ke_01_ND15_TTS_TT40.xls");
                    return;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #region --HAM RIENG--

        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template is copied to the temp folder, overwriting any earlier copy, and
                // opened from there, so the installed template is never edited in place.
                string sFilePath = System.IO.Path.GetTempPath() + sFileName;
                //Xóa nội dung file cũ (đảm bảo version mới)
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, sFilePath, true);
                Process.Start(sFilePath);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                frmMessage frmThongBao = new frmMessage("0433", "3", "", "Thông báo");
                frmThongBao.ShowDialog();
            }
        }

        #endregion

        #endregion

        #region FinishImportXML

        /// <summary>
        /// Fills linked rows after an XML import, first for sheet 1 and then for sheet 2, and then
        /// rebinds saved data into the UI. The two blocks differ only in the sheet and in the
        /// column of the tax-code flag (AF versus AI).
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[1];

                if (sheet != null)
                {
                    int colIndexBenChoThue = HTKKFile.ColumnLettersToIndex("B");
                    int colIndexLoaiHopDong = HTKKFile.ColumnLettersToIndex("D");
                    int colIndexMaHopDong = HTKKFile.ColumnLettersToIndex("E");
                    int colIndexTenHopDong = HTKKFile.ColumnLettersToIndex("F");
                    int colIndexSoTienHopDong = HTKKFile.ColumnLettersToIndex("AA");
                    int colIndexLoaiTien = HTKKFile.ColumnLettersToIndex("AB");
                    int colIndexTyGia = HTKKFile.ColumnLettersToIndex("AC");
                    int colIndexSoTienQuyDoi = HTKKFile.ColumnLettersToIndex("AE");
                    int colIndexMaSoThue = HTKKFile.ColumnLettersToIndex("AF");
                    int colIndexTenNguoiKhauTru = HTKKFile.ColumnLettersToIndex("AH");
                    int colIndexMaSoThueNguoiKhauTru = HTKKFile.ColumnLettersToIndex("AG");
                    int colIndexGhiChu = HTKKFile.ColumnLettersToIndex("BB");

                    Dictionary<string, List<int>> dicGroupMaHDHangTuongTu = LayCacHangCungHopDong(sView, sheet, colIndexBenChoThue);
                    foreach (KeyValuePair<string, List<int>> pair in dicGroupMaHDHangTuongTu)
                    {
                        KeyValuePair<string, List<int>> item = pair;
                        int curRow = item.Value[0];
                        string tenBenChoThue = sView.Cells[curRow - 1, colIndexBenChoThue - 1].Text.Trim();
                        string maHopDong = sView.Cells[curRow - 1, colIndexMaHopDong - 1].Text.Trim();
                        string tenHopDong = sView.Cells[curRow - 1, colIndexTenHopDong - 1].Text.Trim();
                        double giaTriHopDong = Convert.ToDouble(sView.Cells[curRow - 1, colIndexSoTienHopDong - 1].Value);
                        string loaiTien = sView.Cells[curRow - 1, colIndexLoaiTien - 1].Text.Trim();
                        string tyGia = sView.Cells[curRow - 1, colIndexTyGia - 1].Text.Trim();
                        string soTienQuyDoi = sView.Cells[curRow - 1, colIndexSoTienQuyDoi - 1].Text.Trim();
                        
                        // The lessor name is copied to all of the group's rows only when the
                        // amount, currency, rate and converted amount are all present. Its text is
                        // cut at the first '.'.
                        if (giaTriHopDong > 0 && !string.IsNullOrEmpty(loaiTien) && !string.IsNullOrEmpty(tyGia) && !string.IsNullOrEmpty(soTienQuyDoi))
                        {
                            if(tenBenChoThue.IndexOf(".") >= 0)
                            {
                                tenBenChoThue = tenBenChoThue.Substring(0, tenBenChoThue.IndexOf("."));
                            }

                            Set1RowHDToAllRowKy(sView, item.Value, colIndexBenChoThue, colIndexLoaiHopDong, "1", tenBenChoThue);
                        }

                        if (item.Value.Count > 1)
                        {
                            //Mặc định dòng con xếp sau dòng chính sẽ được tích ô Bên nhận thuê không phải nộp thuế thay               
                            int i = 1;
                            while (i < item.Value.Count)
                            {
                                int nextRow = item.Value[i];

                                // Each child row is reset to 0 first and then set to 1 only when
                                // its code is not MA_HOP_DONG and its name cell is empty. This
                                // makes the result the same on every import.
                                sView.Cells[nextRow - 1, colIndexMaSoThue - 1].Value = 0;
                                sView.Cells[nextRow - 1, colIndexLoaiHopDong - 1].Value = 0;

                                string maHopDong_child = sView.Cells[nextRow - 1, colIndexMaHopDong - 1].Text.Trim();
                                string tenBenChoThue_child = sView.Cells[nextRow - 1, colIndexTenHopDong - 1].Text.Trim();
                                //Tìm những hàng có hợp đồng từ kỳ sau trở lên mà nếu hợp đồng mẹ được xổ ra từ 1 số thì hợp đồng con phải được check vào đối tượng thay thế
                                if (maHopDong_child != MA_HOP_DONG && string.IsNullOrEmpty(tenBenChoThue_child))
                                {
                                    sView.Cells[nextRow - 1, colIndexMaSoThue - 1].Value = 1;
                                    sView.Cells[nextRow - 1, colIndexLoaiHopDong - 1].Value = 1;
                                }
                                i++;
                            }
                        }

                    }

                }


                //Xử lý ở bảng TB02
                SheetView sView2 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetTB02 = ToKhaiInfo.SheetInfos[2];

                if (sheetTB02 != null)
                {
                    int colIndexBenChoThue = HTKKFile.ColumnLettersToIndex("B");
                    int colIndexLoaiHopDong = HTKKFile.ColumnLettersToIndex("D");
                    int colIndexMaHopDong = HTKKFile.ColumnLettersToIndex("E");
                    int colIndexTenHopDong = HTKKFile.ColumnLettersToIndex("F");
                    int colIndexSoTienHopDong = HTKKFile.ColumnLettersToIndex("AA");
                    int colIndexLoaiTien = HTKKFile.ColumnLettersToIndex("AB");
                    int colIndexTyGia = HTKKFile.ColumnLettersToIndex("AC");
                    int colIndexSoTienQuyDoi = HTKKFile.ColumnLettersToIndex("AE");
                    int colIndexMaSoThue = HTKKFile.ColumnLettersToIndex("AI");

                    Dictionary<string, List<int>> dicGroupMaHDHangTuongTu = LayCacHangCungHopDong(sView2, sheetTB02, colIndexBenChoThue);
                    foreach (KeyValuePair<string, List<int>> pair in dicGroupMaHDHangTuongTu)
                    {
                        KeyValuePair<string, List<int>> item = pair;
                        int curRow = item.Value[0];
                        string tenBenChoThue = sView2.Cells[curRow - 1, colIndexBenChoThue - 1].Text.Trim();
                        string maHopDong = sView2.Cells[curRow - 1, colIndexMaHopDong - 1].Text.Trim();
                        string tenHopDong = sView2.Cells[curRow - 1, colIndexTenHopDong - 1].Text.Trim();
                        double giaTriHopDong = Convert.ToDouble(sView2.Cells[curRow - 1, colIndexSoTienHopDong - 1].Value);
                        string loaiTien = sView2.Cells[curRow - 1, colIndexLoaiTien - 1].Text.Trim();
                        string tyGia = sView2.Cells[curRow - 1, colIndexTyGia - 1].Text.Trim();
                        string soTienQuyDoi = sView2.Cells[curRow - 1, colIndexSoTienQuyDoi - 1].Text.Trim();

                        if (giaTriHopDong > 0 && !string.IsNullOrEmpty(loaiTien) && !string.IsNullOrEmpty(tyGia) && !string.IsNullOrEmpty(soTienQuyDoi))
                        {
                            if (tenBenChoThue.IndexOf(".") >= 0)
                            {
                                tenBenChoThue = tenBenChoThue.Substring(0, tenBenChoThue.IndexOf("."));
                            }

                            Set1RowHDToAllRowKy(sView2, item.Value, colIndexBenChoThue, colIndexLoaiHopDong, "1", tenBenChoThue);
                        }

                        if (item.Value.Count > 1)
                        {
                            //Mặc định dòng con xếp sau dòng chính sẽ được tích ô Bên nhận thuê không phải nộp thuế thay               
                            int i = 1;
                            while (i < item.Value.Count)
                            {
                                int nextRow = item.Value[i];

                                sView2.Cells[nextRow - 1, colIndexMaSoThue - 1].Value = 0;
                                sView2.Cells[nextRow - 1, colIndexLoaiHopDong - 1].Value = 0;

                                string maHopDong_child = sView2.Cells[nextRow - 1, colIndexMaHopDong - 1].Text.Trim();
                                string tenBenChoThue_child = sView2.Cells[nextRow - 1, colIndexTenHopDong - 1].Text.Trim();
                                //Tìm những hàng có hợp đồng từ kỳ sau trở lên mà nếu hợp đồng mẹ được xổ ra từ 1 số thì hợp đồng con phải được check vào đối tượng thay thế
                                if (maHopDong_child != MA_HOP_DONG && string.IsNullOrEmpty(tenBenChoThue_child))
                                {
                                    sView2.Cells[nextRow - 1, colIndexMaSoThue - 1].Value = 1;
                                    sView2.Cells[nextRow - 1, colIndexLoaiHopDong - 1].Value = 1;
                                }
                                i++;
                            }
                        }

                    }

                }


                //Load thông tin đã lưu lên UI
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
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region --EXPORT XML--
        #region --TT NCKT 253--

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKHeaderInfo header)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #endregion


        #region --THUAT TOAN--

        // Tu dong tinh lai cot STT
        public void TinhLaiSTT(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD)
        {
            try
            {
                for (int j = 0; j < sheet.Tables.Count; j++)
                {
                    HTKKCMCTableInfo tableInfo = sheet.Tables[j];
                    HTKKCMCDataLocation tableLocation = tableInfo.Location;
                    int startRow = tableLocation.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rows = tableInfo.RowsValues;
                    int sttCha = 0;
                    int sttCon = 0;

                    for (int iRow = 0; iRow < rows.Count; iRow++)
                    {
                        string maHopDong = sView.Cells[startRow + iRow - 1, colMaHD - 1].Text.Trim();
                        if (string.IsNullOrEmpty(maHopDong))
                            continue;

                        if (maHopDong == MA_HOP_DONG || iRow == 0)
                        {
                            sttCha = sttCha + 1;
                            sttCon = 0;
                            sView.Cells[startRow + iRow - 1, colSTT - 1].Text = sttCha.ToString();
                        }
                        else
                        {
                            sttCon = sttCon + 1;
                            sView.Cells[startRow + iRow - 1, colSTT - 1].Text = sttCha + "." + sttCon;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Tự động check ô nếu chọn 1 lần được tính giá trị hợp đồng là 12 tháng
        public void CheckNeuTichChonHDKyThanhToan1Lan(SheetView sView, HTKKCMCSheetInfo sheet, HTKKPeriodInfo PeriodInfo, string maHD, int row, int colTuNgay, int colDenNgay, int colNam, int colTemVatNam)
        {
            try
            {                
                if (maHD == MA_TRA_TIEN_CHO_CA_HD)
                {
                    // The number of calendar years the tax period spans is taken from the year
                    // parts of its dates. A value of 0 means a single row covers the whole period.
                    int soNamChenh = checkVatNam(PeriodInfo.TuNgay, PeriodInfo.DenNgay);
                    //Chỉ được chọn 1 lần trong 1 năm
                    if (soNamChenh == 0)
                    {
                        sView.Cells[row - 1, colTuNgay - 1].Text = PeriodInfo.TuNgay;
                        sView.Cells[row - 1, colDenNgay - 1].Text = PeriodInfo.DenNgay;
                        sView.Cells[row - 1, colNam - 1].Text = string.IsNullOrEmpty(PeriodInfo.TuNgay)?"": splitDay(PeriodInfo.TuNgay)[2];
                    }
                    else
                    {
                        // One row is filled per year. The first row keeps the period start, the
                        // row for the final year keeps the period end, and full years in between
                        // get 01/01 to 31/12. A new row is inserted below for every year except
                        // the last.
                        for (int i = 0; i <= soNamChenh; i++)
                        {
                            int nam = Convert.ToInt32(splitDay(PeriodInfo.TuNgay)[2]);
                            string tungay = firstDayOfYear(nam + i).ToString("dd/MM/yyyy");
                            string denngay = lastDayOfYear(nam + i).ToString("dd/MM/yyyy");
                            //Chạy từ dòng hiện tại trở đi
                            sView.Cells[row + i - 1, colTuNgay - 1].Text = i == 0 ? PeriodInfo.TuNgay : tungay;
                            sView.Cells[row + i - 1, colDenNgay - 1].Text = !string.IsNullOrEmpty(denngay) && !string.IsNullOrEmpty(PeriodInfo.DenNgay) && splitDay(denngay)[2] == splitDay(PeriodInfo.DenNgay)[2] ? PeriodInfo.DenNgay : denngay;
                            sView.Cells[row + i - 1, colNam - 1].Text = !string.IsNullOrEmpty(denngay) ? splitDay(denngay)[2] : "";
                            sView.Cells[row + i - 1, colTemVatNam - 1].Text = "1";

                            //Thêm dòng mới vào nếu có trong kỳ tính thuế có năm chênh lệch
                            if (i < soNamChenh)
                            {
                                GeneralFunctions.InsertTableRow(sView, row + i, -1, row + i, -1, -1, sheet, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        //Tính số năm chênh lệch trong kỳ tính thuế
        public int checkVatNam(string tuNgay, string denNgay)
        {
            // Only the year fields, index 2 of the dd/MM/yyyy split, are compared. Example:
            // 01/07/2019 to 30/06/2021 gives 2.
            return (string.IsNullOrEmpty(denNgay) || string.IsNullOrEmpty(tuNgay)) ? 0 : Convert.ToInt32(splitDay(denNgay)[2]) - Convert.ToInt32(splitDay(tuNgay)[2]);
        }

        //Cắt ngày
        private string[] splitDay(string day)
        {
            try
            {
                string[] daySplit = day.Split('/');
                return daySplit;
            }
            catch(Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // In practice this catch is not reached, because Split never throws for non-null
                // input. A null day raises NullReferenceException, which is caught here, and the
                // method then returns null.
                return null;
            }            
        }

        //Hàm trả về ngày cuối cùng của năm đầu tiên
        private DateTime lastDayOfYear(int year)
        {
            var dt = new DateTime(year + 1, 1, 1);
            return dt.AddDays(-1);
        }

        //Hàm trả về ngày đầu tiên của năm cuối cùng
        private DateTime firstDayOfYear(int year)
        {
            return new DateTime(year, 1, 1);
        }

        public int DayOfMonth(DateTime time)
        {
            return DateTime.DaysInMonth(Convert.ToInt32(time.ToString("yyyy")), Convert.ToInt32(time.ToString("MM")));
        }

        public double GetMonths(DateTime fromDate, DateTime toDate)
        {
            // The span is added to year 1 to turn it into years, months and days. The leftover
            // days are converted to a fraction using the length of toDate's month.
            DateTime d1 = new DateTime(1, 1, 1);
            TimeSpan d = toDate - fromDate;

            double year = (d1 + d).Year - 1;
            double months = (d1 + d).Month - 1;
            double days = (d1 + d).Day - 1;

            return (year * 12) + months + (days / DayOfMonth(toDate));
        }

        //Kiểm tra trùng ký thanh toán cuối cùng ngày 31/12
        public bool CheckChonHopDongTrungKy(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD, int colTenHD, string errorMessager, bool tuDongXoaThongBao)
        {
            bool ketQua = true;
            try
            {
                List<string> listChonDTNopThueVaoHSKhauTru = new List<string>();
                for (int i = 0; i < sheet.Tables.Count; i++)
                {
                    listChonDTNopThueVaoHSKhauTru.Clear();
                    HTKKCMCTableInfo tableInfo = sheet.Tables[i];
                    HTKKCMCDataLocation tableLocation = tableInfo.Location;
                    int startRow = tableLocation.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rows = tableInfo.RowsValues;

                    //rowIndex = index dòng của sheet, j = STT dòng
                    for (int j = 0; j < rows.Count; j++)
                    {
                        string stt = sView.Cells[startRow + j - 1, colSTT - 1].Text.Trim();

                        string maHopDong = sView.Cells[startRow + j - 1, colMaHD - 1].Text.Trim();

                        if (string.IsNullOrEmpty(maHopDong))
                            continue;
                        
                        if (maHopDong == MA_KY_THANH_TOAN_CUOI_CUNG)
                        {
                            string[] listKyThanhToan = stt.Split('.');
                            string hopDongVaSttHopDong = maHopDong + "_" + listKyThanhToan[0];
                            if (listChonDTNopThueVaoHSKhauTru.Contains(hopDongVaSttHopDong))
                            {
                                ketQua = false;
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + j - 1, colTenHD - 1, errorMessager, 0);
                                break;
                            }
                            listChonDTNopThueVaoHSKhauTru.Add(hopDongVaSttHopDong);
                            if (tuDongXoaThongBao) HTKKFile.RemoveValidate(sView, startRow + j - 1, colTenHD - 1, false);
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

            return ketQua;
        }

        //Kiểm tra các hợp đồng có hợp đồng ký thanh toán đầu tiên không
        public bool CheckChonHopDongDauTien(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD, int colTenHD, string errorMessager, bool tuDongXoaThongBao)
        {
            bool ketQua = true;
            try
            {
                Dictionary<string, List<int>> dicGroupMaHDHangTuongTu = LayCacHangCungHopDong(sView, sheet, colSTT);
                foreach (var pair in dicGroupMaHDHangTuongTu)
                {
                    //Kiểm tra mã hợp đồng đầu tiên phải là 01.1.1
                    int curRow = pair.Value[0];
                    string maHDKyTheoHang = sView.Cells[curRow - 1, colMaHD - 1].Text.Trim();
                    if(maHDKyTheoHang != MA_HOP_DONG)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, curRow - 1, colTenHD - 1, errorMessager, 0);
                        ketQua = false;
                        break;
                    }
                    //Xóa bôi đen
                    else if (tuDongXoaThongBao) HTKKFile.RemoveValidate(sView, curRow - 1, colTenHD - 1, false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

            return ketQua;
        }

        //Tính kỳ thanh toán ổn định: chọn Ký thanh toán ổn định theo tháng sẽ tách ra thành các kỳ tự sinh, thêm dòng tương ứng vào và phân bổ lại ngày tháng năm theo dòng tương ứng, giá trị trên dòng cha sẽ được giữ nguyên, số liệu ổn định giá thuê 1 tháng đc nhân với giá trị kỳ thanh toán ổn định theo tháng để ra được số tổng của hợp đồng thuê
        public int TinhKyThanhToanOnDinh(SheetView sView, HTKKCMCSheetInfo sheet, HTKKPeriodInfo PeriodInfo, int colKyThanhToanOnDinh, int iRow, int colMaHopDongKy, int colTenHopDongKy, int colTuNgay, int colDenNgay, int colNam, int colGiaChoThue1Thang, int colSTT, int colTemVatNam, List<int> colAnKyXoaData, List<int> colAnKyKhongXoa, int colTemDongTuSinh, int rowHD)
        {
            /*
             *Hợp đồng: đã đến kỳ tính thuế (trường hợp chọn đã đến ngày)
             *5.2.1: nếu được chọn trả 1 lần thì không tách kỳ
             *Nếu không 5.2.1:áp dụng ngày tháng năm và thành tiền trả theo tháng
             */

            //Khai báo dòng cho thêm mới
            int insertRow = 0;
            try
            {
                // Convert.ToInt32 throws on empty or non-numeric text. That is caught below,
                // logged, and 0 is returned.
                int soKyThanhToanOnDinh = Convert.ToInt32(sView.Cells[iRow - 1, colKyThanhToanOnDinh - 1].Text);
                if (soKyThanhToanOnDinh <= 0) return insertRow;

                //Các dòng sẽ truyền vào những hợp đồng có mã 5.2.1
                string maHD = sView.Cells[iRow - 1, colMaHopDongKy - 1].Text.Trim();
                if (string.IsNullOrEmpty(maHD) || maHD != MA_HOP_DONG) return insertRow;

                //Từ ngày tính thuế của hợp đồng
                string tuNgay = sView.Cells[iRow - 1, colTuNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(tuNgay)) return insertRow;
                //Đến ngày tính thuế của hợp đồng
                string denNgay = sView.Cells[iRow - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(denNgay)) return insertRow;

                //Giá thuê 1 tháng là thành tiền được cho phép tách kỳ
                int giaThueMot_Thang = Convert.ToInt32(sView.Cells[iRow - 1, colGiaChoThue1Thang - 1].Text.Trim().Replace(".", ""));
                if (giaThueMot_Thang <= 0) return insertRow;

                //Kiểm tra trong khoảng từ ngày đến ngày có bằng cùng 1 năm hay không, nếu có thì gán vào sẽ mất các hiệu năng tính toán phía dưới
                if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && splitDay(tuNgay)[2] == splitDay(denNgay)[2])
                    sView.Cells[iRow - 1, colNam - 1].Text = splitDay(tuNgay)[2];
                
                //Chuyển từ string sang ngày kiểu dd/MM/yyyy
                DateTime tuNgayToiNgay = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime denNgayToiNgay = DateTime.ParseExact(denNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

                //Từ ngày > Đến ngày thì không thể thêm mới dòng vào và tách kỳ
                if (DateTime.Compare(tuNgayToiNgay, denNgayToiNgay) > 0) return insertRow;

                //Xóa những dòng con nếu như hợp đồng đã lay các kỳ ổn định tự sinh
                XoaHangTheoHopDong(sView, sheet, colSTT, iRow);

                //Tính toán tách kỳ
                List<int> listVatNam = new List<int>();
                Dictionary<DateTime, DateTime> dicTachKyOnDinh = TuDongTachKy(Convert.ToInt32(soKyThanhToanOnDinh), tuNgay, denNgay, iRow, ref listVatNam);                

                //Thêm dòng tương ứng và gán dữ liệu vào
                foreach (KeyValuePair<DateTime, DateTime> item in dicTachKyOnDinh)
                {
                    // Each new row goes directly below the previous one. insertRow is both the
                    // offset and the count returned to the caller.
                    GeneralFunctions.InsertTableRow(sView, iRow + insertRow, -1, iRow + insertRow, -1, -1, sheet, 0);

                    sView.Cells[iRow + insertRow, colTuNgay - 1].Text = item.Key.ToString("dd/MM/yyyy");
                    sView.Cells[iRow + insertRow, colDenNgay - 1].Text = item.Value.ToString("dd/MM/yyyy");
                    // The year cell is filled only when the period starts and ends in the same
                    // year.
                    sView.Cells[iRow + insertRow, colNam - 1].Text = Convert.ToInt32(item.Key.ToString("yyyy")) == Convert.ToInt32(item.Value.ToString("yyyy")) ? item.Value.ToString("yyyy") : "";

                    //Gán lại số tiền của dòng cha
                    sView.Cells[iRow + insertRow, colGiaChoThue1Thang - 1].Value = sView.Cells[iRow + insertRow - 1, colGiaChoThue1Thang - 1].Value;

                    //Gán lại mã hợp đồng, mã hợp đồng cuối cùng (31/12/yyyy) cho những hợp đồng tách kỳ tự sinh
                    if (insertRow < dicTachKyOnDinh.Count - 1)
                    {
                        sView.Cells[iRow + insertRow, colTenHopDongKy - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN];
                        sView.Cells[iRow + insertRow, colMaHopDongKy - 1].Text = MA_KY_THANH_TOAN;
                    }
                    else
                    {
                        sView.Cells[iRow + insertRow, colTenHopDongKy - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN_CUOI_CUNG];
                        sView.Cells[iRow + insertRow, colMaHopDongKy - 1].Text = MA_KY_THANH_TOAN_CUOI_CUNG;
                    }

                    //Gán lại dòng tự sinh
                    sView.Cells[iRow + insertRow, colTemDongTuSinh - 1].Text = "1";

                    GeneralFunctions.SetRowHeight(sView, iRow + insertRow + 1);
                    insertRow = insertRow + 1;
                }

                // The year-crossing rows are flagged. The last one in the list is also passed to
                // ResetDongThanhToanCuoiCung.
                int j = 0;
                foreach (int hangVatNam in listVatNam)
                {
                    sView.Cells[hangVatNam - 1, colTemVatNam - 1].Text = "1";
                    j++;

                    //Bôi đỏ kỳ thanh toán cuối cùng (ngày 31/12 yyyy)
                    if (j >= listVatNam.Count)
                        ResetDongThanhToanCuoiCung(sView, hangVatNam, colTenHopDongKy, colMaHopDongKy, colTemVatNam, colTemDongTuSinh, colDenNgay, rowHD);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            //Số dòng được thêm mới vào
            return insertRow;
        }

        //Xóa dòng khỏi cái hợp đồng có mã trả 1 lần (01.1.1), auto gen data chỉ để nguyên dòng trên, dòng dưới xóa hết
        public void XoaHangTheoHopDong(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int startRow)
        {
            try
            {
                Dictionary<string, List<int>> dicGroupMaHDHangTuongTu = LayCacHangCungHopDong(sView, sheet, colSTT);
                foreach (KeyValuePair<string, List<int>> pair in dicGroupMaHDHangTuongTu)
                {
                    //Kiểm tra có trùng mã hợp đồng (01./02./04./06./...) hay không nếu trùng thì là hợp đồng con cần xóa
                    string cell1 = sView.Cells[startRow - 1, colSTT - 1].Text.Trim();
                    if (string.IsNullOrEmpty(cell1))
                        continue;

                    string cell2 = sView.Cells[startRow, colSTT - 1].Text.Trim();
                    string[] cell1Splited = cell1.Split('.');
                    string[] cell2Splited = cell2.Split('.');

                    if (cell1Splited[0] != cell2Splited[0])
                    {
                        break;
                    }

                    if (pair.Key == cell1Splited[0] && pair.Value.Count > 1)
                    {
                        // The rows following the group's first row, Count minus 1 of them, are
                        // removed.
                        GeneralFunctions.RemoveDataRows(sView, 0, pair.Value[0], pair.Value.Count - 1, sheet);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Tách kỳ và lấy danh sách hàng chênh lệch vượt năm để bôi đỏ
        public Dictionary<DateTime, DateTime> TuDongTachKy(int soThangOnDinh, string tuNgay, string denNgay, int row, ref List<int> hangVatNam)
        {
            Dictionary<DateTime, DateTime> dicDanhSachKy = new Dictionary<DateTime, DateTime>();
            try
            {
                //từ ngày, đến ngày ở dưới là từ ngày đến ngày của hợp đồng khi chỉ xổ dòng cha mà chưa phải là dòng từ sinh
                DateTime tuNgayToiNgay = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime denNgayToiNgay = DateTime.ParseExact(denNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

                //Số kỳ được tách ra
                double soKy = Convert.ToDouble(Math.Round(denNgayToiNgay.Subtract(tuNgayToiNgay).Days / (30.4375) / soThangOnDinh, 1));

                //Khởi tạo vòng lặp, và đếm dòng được thêm mới sẽ phải trả giá trị về 0
                int iDongVatNam = 1;

                //Từ ngày và đến ngày khởi tạo
                DateTime toiNgay = DateTime.Now;
                DateTime denNgaySinh = DateTime.Now;
                
                //Thuật toán tách kỳ Từ ngày toiNgay đến ngày denNgaySinh
                for (int iDong = 0; iDong < soKy; iDong++)
                {

                    //Ngày bắt đầu đi trên giao diện
                    toiNgay = iDong == 0 ? tuNgayToiNgay : denNgaySinh.AddDays(1);

                    //Ngày kết thúc đi trên giao diện
                    if (iDong == 0)
                    {
                        denNgaySinh = tuNgayToiNgay.AddMonths(soThangOnDinh).AddDays(-1);
                        if (DateTime.Compare(denNgaySinh, denNgayToiNgay) > 0) denNgaySinh = denNgayToiNgay;
                    }
                    else
                    {                        
                        // Later periods run a full soThangOnDinh months from their start and are
                        // then adjusted by a day below. When that end would reach or pass the
                        // contract end date, it is clamped to denNgayToiNgay.
                        denNgaySinh = toiNgay.AddMonths(soThangOnDinh);

                        if (DateTime.Compare(denNgayToiNgay, denNgaySinh) > 0)
                        {
                            //Trường hợp từ ngày 01
                            if (toiNgay.Day == 1 && denNgaySinh.Day - toiNgay.Day == 0)
                                denNgaySinh = denNgaySinh.AddDays(-1);
                            else if (toiNgay.Day == 1 && denNgaySinh.Day - toiNgay.Day > 0)
                                denNgaySinh = denNgaySinh.AddDays(1);

                            //Trường hợp từ ngày khác ngày 01
                            if (toiNgay.Day != 1 && denNgaySinh.Day - toiNgay.Day == 0)
                                denNgaySinh = denNgaySinh.AddDays(-1);
                            else if (toiNgay.Day != 1 && denNgaySinh.Day - toiNgay.Day > 0)
                                denNgaySinh = denNgaySinh.AddDays(1);
                        }
                        else
                            denNgaySinh = denNgayToiNgay;
                    }
                    

                    //Thêm kỳ vào Dictionary
                    dicDanhSachKy.Add(toiNgay, denNgaySinh);

                    //Truyền dữ liệu từ ngày đến ngày vào hàm xử lý vượt năm
                    Dictionary<DateTime, DateTime> dicCheckVatNam = TachKyNhoHonNeuVatNam(toiNgay, denNgaySinh);
                    //Nếu có kết quả vượt năm trả về thì xử lý tách kỳ tiếp theo của từ ngày thứ 2 đến Đến ngày thứ 2
                    if (dicCheckVatNam.Count > 0)
                    {
                        foreach (KeyValuePair<DateTime, DateTime> item in dicCheckVatNam)
                        {
                            //Gắn kiểu so sánh milliseconds trả về không gây ra lỗi bằng kỳ
                            dicDanhSachKy.Add(item.Key.AddMilliseconds(1), item.Value);
                            // This records the sheet row (1-based) where the split part will land,
                            // so the caller can mark it as crossing a year. iDongVatNam counts the
                            // split rows inserted so far.
                            hangVatNam.Add(row + iDong + iDongVatNam + 1);                            
                            iDongVatNam = iDongVatNam + 1;
                        }
                    }

                    //Thêm kỳ vào cuối cùng nếu từ ngày đến ngày hiện tại nhỏ hơn từ ngày đến ngày ban đầu
                    if (iDong == soKy - 1)
                    {
                        if (DateTime.Compare(denNgaySinh, denNgayToiNgay) < 0)
                        {
                            dicDanhSachKy.Add(denNgaySinh.AddDays(1), denNgayToiNgay);
                            Dictionary<DateTime, DateTime> dicCheckVatNam1 = TachKyNhoHonNeuVatNam(denNgaySinh.AddDays(1), denNgayToiNgay);
                            if (dicCheckVatNam1.Count > 0)
                            {
                                foreach (KeyValuePair<DateTime, DateTime> item in dicCheckVatNam1)
                                {
                                    //Gắn kiểu so sánh milliseconds trả về không gây ra lỗi bằng kỳ
                                    dicDanhSachKy.Add(item.Key.AddMilliseconds(1), item.Value);
                                    hangVatNam.Add(row + iDong + iDongVatNam + 2);
                                    iDongVatNam = iDongVatNam + 1;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

            return dicDanhSachKy;
        }

        //Vượt năm căt lại năm
        public Dictionary<DateTime, DateTime> TachKyNhoHonNeuVatNam(DateTime kyBatDau, DateTime kyKeTiep)
        {
            Dictionary<DateTime, DateTime> result = new Dictionary<DateTime, DateTime>();

            int nam1 = Convert.ToInt32(kyBatDau.ToString("yyyy"));
            int nam2 = Convert.ToInt32(kyKeTiep.ToString("yyyy"));

            if (nam1 != nam2)
            {
                DateTime ngayDauTien = firstDayOfYear(nam2);
                DateTime ngayCuoiCung = lastDayOfYear(nam1);

                result.Add(kyBatDau, ngayCuoiCung);
                for (int nam = nam1 + 1; nam < nam2; nam++)
                    result.Add(firstDayOfYear(nam), lastDayOfYear(nam));
                result.Add(ngayDauTien, kyKeTiep);
            }
            return result;
        }
        #endregion
    }
}
