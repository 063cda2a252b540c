namespace TAX.HTKK.Business
{
    using FarPoint.Win.Spread;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows.Forms;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    public partial class Appendix01Handler
    {
        #region phần nhập liệu
       
        /// <summary>
        /// Recomputes every row group of the appendix on sheet 1 whose contract code matches the
        /// row above the clicked row. It returns true when it finishes, even if nothing matched,
        /// and false only when an exception was caught and logged.
        /// </summary>
        public bool KeyPressF6_Pl01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow,
                   int idxCol, KeyPressEventArgs e, Keys keyData)
        {
            try
            {
                // Sheet 1 in the grid and SheetInfos[1] in the return must describe the same
                // appendix, so these two indexes change together.
                SheetView sheetView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[1];
                // ColumnLettersToIndex gives 1-based positions, which is why every Cells access
                // below subtracts 1. Appendix 1 has its own column layout, so none of these
                // letters can be copied from the appendix 2 handler.
                int col_MaHD = HTKKFile.ColumnLettersToIndex("B"); // Mã hợp đồng
                int col_MaSo = HTKKFile.ColumnLettersToIndex("D");
                int col_MSTDoiTac = HTKKFile.ColumnLettersToIndex("E"); // MST đối tác
                int col_TenDTac = HTKKFile.ColumnLettersToIndex("F"); // Tên đối tác
                int col_DiaChiDTac = HTKKFile.ColumnLettersToIndex("G"); // Địa chỉ đối tác
                int col_TrangThai = HTKKFile.ColumnLettersToIndex("J"); // Trạng thái
                int col_TuNgay = HTKKFile.ColumnLettersToIndex("K"); // Từ ngày
                int col_DenNgay = HTKKFile.ColumnLettersToIndex("L"); // Đến ngày

                int col_DiaDiem = HTKKFile.ColumnLettersToIndex("M"); // Địa điểm
                int col_NamTinhTHue = HTKKFile.ColumnLettersToIndex("N"); // Năm tính thuế
                int col_DoanhThuPSTKy = HTKKFile.ColumnLettersToIndex("O"); // Doanh thu phát sinh trong kỳ
                int col_TyLe = HTKKFile.ColumnLettersToIndex("P"); // Tỷ lệ áp dụng thuế TNCN
                int col_Thue0 = HTKKFile.ColumnLettersToIndex("S"); // thuế 0%
                int col_Thue5 = HTKKFile.ColumnLettersToIndex("T"); // thuế 5%
                int col_Thue10 = HTKKFile.ColumnLettersToIndex("U"); // thuế 10%
                int col_ThueKP = HTKKFile.ColumnLettersToIndex("V"); // thuế Không phải kê
                int col_TongDoanhThu = HTKKFile.ColumnLettersToIndex("W"); // Tổng doanh thu của hợp đồng
                int col_DtVuotNguong274 = HTKKFile.ColumnLettersToIndex("AA"); // DT hợp đồng vượt ngưỡng 274
                int col_Thue274 = HTKKFile.ColumnLettersToIndex("AB"); // Thuế TNCN phải nộp của hợp đồng
                int col_DoanhThuBang0 = HTKKFile.ColumnLettersToIndex("AC"); // DT = 0 của hợp đồng cả năm
                int col_DoanhThuCaNhan = HTKKFile.ColumnLettersToIndex("AD");
                int col_HinhThucTra = HTKKFile.ColumnLettersToIndex("AE");
                int col_DtTinhThueTS = HTKKFile.ColumnLettersToIndex("AI");
                int col_DinhMucTS = HTKKFile.ColumnLettersToIndex("AJ");
                int col_ThueSumac = HTKKFile.ColumnLettersToIndex("AK");
                int col_DoanhThuNXT = HTKKFile.ColumnLettersToIndex("AL");
                int col_ThueNXT = HTKKFile.ColumnLettersToIndex("AM");

                int col_tongThuNhapLuyKeTrongNam = HTKKFile.ColumnLettersToIndex("AQ");
                int col_cacKhoanGiamTruKhac = HTKKFile.ColumnLettersToIndex("AR");
                int col_thuNhapChiuThue = HTKKFile.ColumnLettersToIndex("AS");
                int col_thueTncnNop = HTKKFile.ColumnLettersToIndex("AU");

                int col_baoHiemXH_YT_TN_phaiDong = HTKKFile.ColumnLettersToIndex("AT");
                int col_quyenGiamThueBanThan = HTKKFile.ColumnLettersToIndex("AV");

                int col_sumacTTDB = HTKKFile.ColumnLettersToIndex("AF");
                int col_GTGT = HTKKFile.ColumnLettersToIndex("AH");
                int col_TongThue = HTKKFile.ColumnLettersToIndex("AG");
                int col_TaxCode = HTKKFile.ColumnLettersToIndex("BB");


                List<int> listColAdd = new List<int>();
                listColAdd.Add(col_DiaChiDTac);
                listColAdd.Add(col_TrangThai);
                listColAdd.Add(col_TuNgay);
                listColAdd.Add(col_DenNgay);
                listColAdd.Add(col_DiaDiem);
                listColAdd.Add(col_NamTinhTHue);
                listColAdd.Add(col_DoanhThuPSTKy);
                listColAdd.Add(col_Thue0);
                listColAdd.Add(col_Thue5);
                listColAdd.Add(col_ThueKP);

                List<int> listCaNhan = new List<int>();
                listCaNhan.Add(col_TongDoanhThu);
                listCaNhan.Add(col_thueTncnNop);
                listCaNhan.Add(col_quyenGiamThueBanThan);

                List<int> listNgoaiXuat = new List<int>();
                listNgoaiXuat.Add(col_DinhMucTS);

                List<int> listNgoaiNXT = new List<int>();
                listNgoaiNXT.Add(col_TenDTac);
                listNgoaiNXT.Add(col_DtVuotNguong274);
                listNgoaiNXT.Add(col_DinhMucTS);

                // _iRowClick is 1-based, so _iRowClick - 1 is the clicked row in the grid's
                // 0-based cells.
                string val_MaHD = sheetView.Cells[(int)_iRowClick - 1, col_MaHD - 1].Text.Trim();
                // lấy dòng chọn và dòng trước nó trong hợp đồng để so sánh mã hợp đồng

                // Lấy ra số thứ tự dòng cùng hợp đồng:
                Dictionary<string, List<int>> lst_DicMaHD_Row = LayCacHangCungHopDong(sheetView, shInfo, col_MaHD);
                // Each dictionary entry maps a contract code to its rows. Only the first row,
                // Value[0], is passed on to be recomputed.
                if (lst_DicMaHD_Row.Count > 0)
                {
                    foreach (KeyValuePair<string, List<int>> item in lst_DicMaHD_Row)
                    {
                        int row = item.Value[0];
                        string maHdInTable = sheetView.Cells[row - 1, col_MaHD - 1].Text.Trim();// mã hợp đồng trong bảng
                        // _iRowClick - 2 reads the row just above the clicked one, not the clicked
                        // row itself. If the click lands on the first grid row, this index becomes
                        // -1.
                        string maHdrow_selected = sheetView.Cells[(int)_iRowClick - 2, col_MaHD - 1].Text.Trim();// mã hợp đồng trong 1 dòng được chọn bất kỳ

                        // Thực hiện cắt bỏ không lấy đuôi số thứ tự khi hiển thị.
                        if (maHdInTable.IndexOf(".") >= 0) maHdInTable = maHdInTable.Substring(0, maHdInTable.IndexOf("."));
                        // The part after the first dot is a display sequence number, so "HD01.2"
                        // and "HD01.5" both compare as "HD01". A code that starts with a dot
                        // becomes empty and never matches.
                        if (maHdrow_selected.IndexOf(".") >= 0) maHdrow_selected = maHdrow_selected.Substring(0, maHdrow_selected.IndexOf("."));

                        // Biến đổi ô trong hợp đồng.
                        if (maHdInTable.Length > 0 & maHdrow_selected.Length > 0 & maHdInTable == maHdrow_selected)
                            CellChange_1(winFpSpread, ToKhaiInfo, _TTinChung, _PeriodInfo, row, col_TenDTac);
                    }
                }

                // Both the table code and the selected code must be non-empty after trimming
                // before a group is recomputed. Because of this, an empty row above the clicked
                // one matches nothing.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
      
        /// <summary>
        /// This is the appendix 2 variant on sheet 2. It returns false when the clicked contract
        /// has no row group, and true otherwise.
        /// </summary>
        public bool KeyPressF6_Pl01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow,
                   int idxCol, KeyPressEventArgs e, Keys keyData)
        {
            try
            {
                // Sheet 2 and SheetInfos[2] must refer to the same appendix. Its column letters
                // differ from appendix 1, for example the from and to dates are L and O here
                // instead of K and L.
                SheetView sheetView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[2];
                int col_MaHD = HTKKFile.ColumnLettersToIndex("B");
                int col_MaSo = HTKKFile.ColumnLettersToIndex("D");
                int col_MSTDoiTac = HTKKFile.ColumnLettersToIndex("E"); // MST đối tác
                int col_TenDTac = HTKKFile.ColumnLettersToIndex("F"); // Tên đối tác
                int col_DiaChiDTac = HTKKFile.ColumnLettersToIndex("G"); // Địa chỉ đối tác
                int col_TrangThai = HTKKFile.ColumnLettersToIndex("J"); // Trạng thái
                int col_TuNgay = HTKKFile.ColumnLettersToIndex("L"); // Từ ngày
                int col_DenNgay = HTKKFile.ColumnLettersToIndex("O"); // Đến ngày

                int col_DiaDiem = HTKKFile.ColumnLettersToIndex("P"); // Địa điểm
                int col_NamTinhTHue = HTKKFile.ColumnLettersToIndex("Q"); // Năm tính thuế
                int col_DoanhThuPSTKy = HTKKFile.ColumnLettersToIndex("R"); // Doanh thu phát sinh trong kỳ
                int col_TyLe = HTKKFile.ColumnLettersToIndex("S"); // Tỷ lệ áp dụng thuế TNCN
                int col_Thue0 = HTKKFile.ColumnLettersToIndex("U"); // thuế 0%
                int col_Thue5 = HTKKFile.ColumnLettersToIndex("T"); // thuế 5%
                int col_Thue10 = HTKKFile.ColumnLettersToIndex("V"); // thuế 10%
                int col_ThueKP = HTKKFile.ColumnLettersToIndex("W"); // thuế Không phải kê
                int col_TongDoanhThu = HTKKFile.ColumnLettersToIndex("Y"); // Tổng doanh thu của hợp đồng
                int col_DtVuotNguong274 = HTKKFile.ColumnLettersToIndex("X"); // DT hợp đồng vượt ngưỡng 274
                int col_Thue274 = HTKKFile.ColumnLettersToIndex("Z"); // Thuế TNCN phải nộp của hợp đồng
                int col_DoanhThuBang0 = HTKKFile.ColumnLettersToIndex("AA"); // DT = 0 của hợp đồng cả năm
                int col_DoanhThuCaNhan = HTKKFile.ColumnLettersToIndex("AB");
                int col_HinhThucTra = HTKKFile.ColumnLettersToIndex("AC");
                int col_MSThue = HTKKFile.ColumnLettersToIndex("AD");
                int col_DtTinhThueTS = HTKKFile.ColumnLettersToIndex("AE");
                int col_DinhMucTS = HTKKFile.ColumnLettersToIndex("AL");
                int col_ThueSumac = HTKKFile.ColumnLettersToIndex("AM");
                int col_DoanhThuNXT =  HTKKFile.ColumnLettersToIndex("AN");
                int col_ThueNXT = HTKKFile.ColumnLettersToIndex("AO");

                int col_tongThuNhapLuyKeTrongNam = HTKKFile.ColumnLettersToIndex("AP");
                int col_cacKhoanGiamTruKhac = HTKKFile.ColumnLettersToIndex("AQ");
                int col_thuNhapChiuThue = HTKKFile.ColumnLettersToIndex("AR");
                int col_thueTncnNop = HTKKFile.ColumnLettersToIndex("AS");

                int col_baoHiemXH_YT_TN_phaiDong = HTKKFile.ColumnLettersToIndex("AU");
                int col_quyenGiamThueBanThan = HTKKFile.ColumnLettersToIndex("AT");
                int col_tienGiamThueNDPhuThuoc = HTKKFile.ColumnLettersToIndex("AV"); // số tiền giảm trừ PT

                int col_sumacTTDB = HTKKFile.ColumnLettersToIndex("AI");
                int col_gtgt = HTKKFile.ColumnLettersToIndex("AK");
                int col_TongThue = HTKKFile.ColumnLettersToIndex("AJ");

                List<int> listColAdd = new List<int>();
                listColAdd.Add(col_DiaChiDTac);
                listColAdd.Add(col_TrangThai);
                listColAdd.Add(col_TuNgay);
                listColAdd.Add(col_DenNgay);
                listColAdd.Add(col_DiaDiem);
                listColAdd.Add(col_NamTinhTHue);
                listColAdd.Add(col_DoanhThuPSTKy);
                listColAdd.Add(col_TyLe);
                listColAdd.Add(col_Thue0);
                listColAdd.Add(col_Thue10);
                listColAdd.Add(col_ThueKP);
                listColAdd.Add(col_TongDoanhThu);
                listColAdd.Add(col_DinhMucTS);

                List<int> listCaNhan = new List<int>();
                listCaNhan.Add(col_Thue10);
                listCaNhan.Add(col_baoHiemXH_YT_TN_phaiDong);
                listCaNhan.Add(col_tienGiamThueNDPhuThuoc);

                List<int> listXuatExcel = new List<int>();
                listXuatExcel.Add(col_ThueSumac);

                List<int> listCheckValid = new List<int>();
                listCheckValid.Add(col_TenDTac);
                listCheckValid.Add(col_DoanhThuBang0);
                listCheckValid.Add(col_ThueSumac);

                string strMaHD = sheetView.Cells[idxRow - 1, col_MaHD - 1].Text.Trim();
                // An empty code on the clicked row moves idxRow down by one. Then idxRow - 2 below
                // reads the clicked row itself instead of the row above it, while strMaHD stays
                // empty.
                if (String.IsNullOrEmpty(strMaHD)) idxRow = idxRow + 1;

                HTKKCMCTableInfo tbInfo = shInfo.Tables[0];
                // Bỏ số thứ tự của hợp đồng
                string[] arrHopDong = strMaHD.Split('.');
                // Split('.') always returns at least one element, so [0] is safe even when there
                // is no dot. For example, "HD07.3" becomes "HD07" and "HD07" stays "HD07".
                string maHopDongChuan = arrHopDong[0];

                Dictionary<string, List<int>> lst_DicMaHD_Row = LayCacHangCungHopDong(sheetView, shInfo, col_MaHD);
                // When the code has no row group, for example when strMaHD was empty, the method
                // returns false without changing any cell.
                if (!lst_DicMaHD_Row.ContainsKey(maHopDongChuan)) return false;
                // The first row of the group anchors both the same-tax-code, same-year lookup and
                // the recompute.
                int row = lst_DicMaHD_Row[maHopDongChuan][0];
                Dictionary<string, List<int>> lstKeyMaHD_Row = new Dictionary<string, List<int>>(); //Danh sách dòng cùng hợp đồng, cùng mã số thuế và cùng năm.

                // This result holds the contracts that share the anchor row's tax code and year.
                // The loop below recomputes the first row of each of them.
                lstKeyMaHD_Row = TimHopDongCungMSTCungNam(sheetView, tbInfo, row, col_MaHD, col_TrangThai, lst_DicMaHD_Row);
                if (lstKeyMaHD_Row.Count > 0)
                {
                    foreach (KeyValuePair<string, List<int>> item in lstKeyMaHD_Row)
                    {
                        // Cắt bỏ cái đuôi số thứ tự để lấy chuỗi đem biến đổi.
                        string maHdInTable = sheetView.Cells[row - 1, col_MaHD - 1].Text.Trim();// mã hợp đồng trong bảng
                        // The operator & evaluates all three conditions every time. The result is
                        // the same as with &&, because the strings are never null here.
                        string maHdrow_selected = sheetView.Cells[idxRow - 2, col_MaHD - 1].Text.Trim();// mã hợp đồng trong 1 dòng được chọn bất kỳ

                        // Thực hiện cắt bỏ không lấy đuôi số thứ tự khi hiển thị.
                        if (maHdInTable.IndexOf(".") >= 0) maHdInTable = maHdInTable.Substring(0, maHdInTable.IndexOf("."));
                        if (maHdrow_selected.IndexOf(".") >= 0) maHdrow_selected = maHdrow_selected.Substring(0, maHdrow_selected.IndexOf("."));

                        // Biến đổi ô trong hợp đồng.
                        if (maHdInTable.Length > 0 & maHdrow_selected.Length > 0 & maHdInTable == maHdrow_selected)
                            CellChange_2(winFpSpread, ToKhaiInfo, _TTinChung, _PeriodInfo, item.Value[0], col_TenDTac);
                    }
                }
                // As in the appendix 1 handler, returning true does not mean any row matched.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        #endregion

        #region phần hàm tự nhiên chạy
        /// <summary>
        /// Tự động nhập vào năm tính thuế khi nhập vào ngày
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="row"></param>
        /// <param name="colMaHD"></param>
        /// <param name="colTuNgay"></param>
        /// <param name="colDenNgay"></param>
        /// <param name="colNamTinhThue"></param>
        public void AutoShowYear(SheetView sView, int row, int colMaHD, int colTuNgay, int colDenNgay, int colNamTinhThue)
        {
            // Any exception is only logged, so a failed parse leaves the tax-year cell as it was.
            try
            {
                //lấy dữ liệu từ 1 dòng đang click:
                string val_TuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string val_DenNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                // The year is only derived once both dates are filled in. While either date is
                // empty, the existing year cell is left untouched.
                if (String.IsNullOrEmpty(val_TuNgay) || String.IsNullOrEmpty(val_DenNgay)) return;
                //kiểm tra đủ dữ liệu string ngày
                string val_MaHD = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                // The comparison uses the third part returned by splitDay for each date. The same
                // part is written as the tax year only when the two dates agree. When the range
                // spans two years, the year cell is cleared instead.
                if (splitDay(val_TuNgay)[2] == splitDay(val_DenNgay)[2])
                {
                    //xử lý set kết quả trả về
                    sView.Cells[row - 1, colNamTinhThue - 1].Text = splitDay(val_TuNgay)[2];
                }
                else
                    sView.Cells[row - 1, colNamTinhThue - 1].Text = "";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Clear mã HDong thì clear các thông tin sau: Tên và mã số thuế,doanh thu phát sinh trong kỳ,doanh thu tính thuế TNCN,
        /// tổng số thuế phải nộp của cả năm, Tổng doanh thu hợp đồng, CHỈ TIÊU 23,CHỈ TIÊU 26,CHỈ TIÊU 27
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // The order here matters: first the contract code on the main sheet is cleared, then
            // indicators 23 and 24 are recomputed from the rows still present in appendix 1.
            try
            {
                //******************************************************Lấy index cột của bảng*******************************
                int col_MaHD = HTKKFile.ColumnLettersToIndex("B"); // Mã HD	
                int col_MaSo = HTKKFile.ColumnLettersToIndex("D"); // Mã số 
                int col_MSTDoiTac = HTKKFile.ColumnLettersToIndex("E"); // MST đối tác
                int col_TenDTac = HTKKFile.ColumnLettersToIndex("F"); // Tên đối tác
                int col_DiaChiDTac = HTKKFile.ColumnLettersToIndex("G"); // Địa chỉ đối tác
                int col_TrangThai = HTKKFile.ColumnLettersToIndex("J"); // Trạng thái
                int col_TuNgay = HTKKFile.ColumnLettersToIndex("K"); // Từ ngày
                int col_DenNgay = HTKKFile.ColumnLettersToIndex("L"); // Đến ngày

                int col_DiaDiem = HTKKFile.ColumnLettersToIndex("M"); // Địa điểm
                int col_NamTinhTHue = HTKKFile.ColumnLettersToIndex("N"); // Năm tính thuế
                int col_DoanhThuPSTKy = HTKKFile.ColumnLettersToIndex("O"); // Doanh thu phát sinh trong kỳ
                int col_TongDoanhThuPSTKy = HTKKFile.ColumnLettersToIndex("P"); // Tổng DT PS trong kỳ
                int col_TyLe = HTKKFile.ColumnLettersToIndex("S"); // Tỷ lệ áp dụng thuế TNCN
                int col_Thue0 = HTKKFile.ColumnLettersToIndex("T"); // thuế 0%
                int col_Thue5 = HTKKFile.ColumnLettersToIndex("U"); // thuế 5%
                int col_Thue10 = HTKKFile.ColumnLettersToIndex("V"); // thuế 10%
                int col_ThueKP = HTKKFile.ColumnLettersToIndex("W"); // thuế Không phải kê
                int col_TongDoanhThu = HTKKFile.ColumnLettersToIndex("AA"); // Tổng doanh thu của hợp đồng
                int col_DtVuotNgung274 = HTKKFile.ColumnLettersToIndex("AB"); // DT hợp đồng vượt ngưỡng 274
                int col_Thue274 = HTKKFile.ColumnLettersToIndex("AC"); // Thuế TNCN phải nộp của hợp đồng
                int col_DoanhThuBang0 = HTKKFile.ColumnLettersToIndex("AD"); // DT hợp đồng BẰNG 0 cả năm
                int col_DoanhThuCaNhan = HTKKFile.ColumnLettersToIndex("AI");
                int col_HinhThucTra = HTKKFile.ColumnLettersToIndex("AJ");
                int col_MSThue = HTKKFile.ColumnLettersToIndex("AK");
                int col_DtTinhThueTS = HTKKFile.ColumnLettersToIndex("AL");
                int col_DoanhThuNXT = HTKKFile.ColumnLettersToIndex("AM");
                int col_ThueNXT = HTKKFile.ColumnLettersToIndex("AQ");
                int col_DinhMucTS = HTKKFile.ColumnLettersToIndex("AR");

                int col_tongThuNhapLuyKeTrongNam = HTKKFile.ColumnLettersToIndex("AS");
                int col_cacKhoanGiamTruKhac = HTKKFile.ColumnLettersToIndex("AU");
                int col_thuNhapChiuThue = HTKKFile.ColumnLettersToIndex("AT");
                int col_thueTncnNop = HTKKFile.ColumnLettersToIndex("AV");

                int col_baoHiemXH_YT_TN_phaiDong = HTKKFile.ColumnLettersToIndex("AF");
                int col_quyenGiamThueBanThan = HTKKFile.ColumnLettersToIndex("AH"); // số người PT giảm trừ PT
                int col_tienGiamThueNDPhuThuoc = HTKKFile.ColumnLettersToIndex("AG"); // số tiền giảm trừ PT

                int col_sumacTTDB = HTKKFile.ColumnLettersToIndex("AE");
                int col_TaxCode = HTKKFile.ColumnLettersToIndex("BB");
                //*******************************************************************************************************

                // Khai báo biến tạm tách chỉ tiêu 23 và 24 ra khỏi tên cell
                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";

                // Khai báo biến đại diện chứa MNV và HÀNG cần tìm để xử lý
                HTKKCMCCellInfo cellMNV = ToKhaiInfo.SheetInfos[0].StaticCells.Find(c => c.Path == pathMaHDToKhai);
                HTKKCMCCellInfo cell23 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(c => c.Path == pathCt23ToKhai);
                HTKKCMCCellInfo cell24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(c => c.Path == pathCt24ToKhai);

                SheetView sheetView = winFpSpread.Sheets[1];
                // When there is no appendix 1 grid, nothing is cleared or recomputed.
                if (sheetView == null) return;
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[1];
                Dictionary<string, List<int>> lst_DicMaHD_Row = LayCacHangCungHopDong(sheetView, shInfo, col_MaHD);

                // Xử lý 
                winFpSpread.Sheets[0].Cells[cellMNV.CellTemplate.RowIndex - 1, cellMNV.CellTemplate.ColIndex - 1].Text = "";

                // Indicator 23 (total revenue arising in the period) and indicator 24 (taxable
                // revenue) are rebuilt from the grouped rows. The column arguments passed here are
                // this method's choice for appendix 1 and differ from the appendix 2 call.
                TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sheetView, _PeriodInfo, cell23, lst_DicMaHD_Row, col_baoHiemXH_YT_TN_phaiDong, col_HinhThucTra, col_DtVuotNgung274, col_Thue274, col_MSTDoiTac);
                TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sheetView, _PeriodInfo, cell24, lst_DicMaHD_Row, col_baoHiemXH_YT_TN_phaiDong, col_ThueNXT, col_DtVuotNgung274, col_Thue274, col_MSTDoiTac);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The Excel import flag is reset first, so the recompute below runs as if the data
                // was entered by hand.
                _nhapTuExcel = false;
                SheetView sheetView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[2];
                // Without a sheet definition for appendix 2, the method stops before it touches
                // the main sheet.
                if (shInfo == null) return;
                //*******************************************************Tạo index cột*******************************
                int col_MaHD = HTKKFile.ColumnLettersToIndex("B"); // Mã HD	
                int col_MaSo = HTKKFile.ColumnLettersToIndex("D"); // Mã số 
                int col_MSTDoiTac = HTKKFile.ColumnLettersToIndex("E"); // MST đối tác
                int col_TenDTac = HTKKFile.ColumnLettersToIndex("F"); // Tên đối tác
                int col_DiaChiDTac = HTKKFile.ColumnLettersToIndex("G"); // Địa chỉ đối tác
                int col_TrangThai = HTKKFile.ColumnLettersToIndex("J"); // Trạng thái
                int col_TuNgay = HTKKFile.ColumnLettersToIndex("L"); // Từ ngày
                int col_DenNgay = HTKKFile.ColumnLettersToIndex("O"); // Đến ngày

                int col_DiaDiem = HTKKFile.ColumnLettersToIndex("P"); // Địa điểm
                int col_NamTinhTHue = HTKKFile.ColumnLettersToIndex("Q"); // Năm tính thuế
                int col_DoanhThuPSTKy = HTKKFile.ColumnLettersToIndex("R"); // Doanh thu phát sinh trong kỳ
                int col_TongDoanhThuPSTKy = HTKKFile.ColumnLettersToIndex("S"); // Tổng DT PS trong kỳ
                int col_TyLe = HTKKFile.ColumnLettersToIndex("U"); // Tỷ lệ áp dụng thuế TNCN
                int col_Thue0 = HTKKFile.ColumnLettersToIndex("T"); // thuế 0%
                int col_Thue5 = HTKKFile.ColumnLettersToIndex("V"); // thuế 5%
                int col_Thue10 = HTKKFile.ColumnLettersToIndex("W"); // thuế 10%
                int col_ThueKP = HTKKFile.ColumnLettersToIndex("Y"); // thuế Không phải kê
                int col_TongDoanhThu = HTKKFile.ColumnLettersToIndex("AE"); // Tổng doanh thu của hợp đồng
                int col_DtVuotNgung274 = HTKKFile.ColumnLettersToIndex("X"); // DT hợp đồng vượt ngưỡng 274
                int col_Thue274 = HTKKFile.ColumnLettersToIndex("Z"); // Thuế TNCN phải nộp của hợp đồng
                int col_DoanhThuBang0 = HTKKFile.ColumnLettersToIndex("AA"); // DT hợp đồng BẰNG 0 cả năm
                int col_DoanhThuCaNhan = HTKKFile.ColumnLettersToIndex("AB");
                int col_HinhThucTra = HTKKFile.ColumnLettersToIndex("AC");
                int col_MSThue = HTKKFile.ColumnLettersToIndex("AD");
                int col_DtTinhThueTS = HTKKFile.ColumnLettersToIndex("AL");
                int col_DoanhThuNXT = HTKKFile.ColumnLettersToIndex("AM");
                int col_ThueNXT = HTKKFile.ColumnLettersToIndex("AN");
                int col_DinhMucTS = HTKKFile.ColumnLettersToIndex("AO");

                int col_tongThuNhapLuyKeTrongNam = HTKKFile.ColumnLettersToIndex("AP");
                int col_cacKhoanGiamTruKhac = HTKKFile.ColumnLettersToIndex("AR");
                int col_thuNhapChiuThue = HTKKFile.ColumnLettersToIndex("AQ");
                int col_thueTncnNop = HTKKFile.ColumnLettersToIndex("AS");

                int col_baoHiemXH_YT_TN_phaiDong = HTKKFile.ColumnLettersToIndex("AT");
                int col_quyenGiamThueBanThan = HTKKFile.ColumnLettersToIndex("AU"); // số người phụ thuộc
                int col_tienGiamThueNDPhuThuoc = HTKKFile.ColumnLettersToIndex("AV"); // số tiền giảm trừ PT

                int col_sumacTTDB = HTKKFile.ColumnLettersToIndex("AJ");
                int col_GTGT = HTKKFile.ColumnLettersToIndex("AI");
                // In appendix 2 the tax code sits in AK, not in BB as in appendix 1.
                int col_TaxCode = HTKKFile.ColumnLettersToIndex("AK");
                //****************************************************************************************************
                // Khai báo biến tạm tách chỉ tiêu 23 và 24 ra khỏi tên cell
                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";

                // Khai báo biến đại diện chứa các đối tượng để xử lý lấy giá trị
                HTKKCMCCellInfo cell23 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(c => c.Path == pathCt23ToKhai);
                HTKKCMCCellInfo cell24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(c => c.Path == pathCt24ToKhai);
                // Despite its name, cell27 is the header contract-code cell, the one located by
                // pathMaHDToKhai.
                HTKKCMCCellInfo cell27 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(c => c.Path == pathMaHDToKhai);


                // Lấy ra số thứ tự dòng cùng hợp đồng:
                Dictionary<string, List<int>> lst_DicMaHD_Row = LayCacHangCungHopDong(sheetView, shInfo, col_MaHD);

                // Xử lý 
                winFpSpread.Sheets[0].Cells[cell27.CellTemplate.RowIndex - 1, cell27.CellTemplate.ColIndex - 1].Text = "";
                // The header contract code is cleared before the totals are rebuilt, matching the
                // order used for appendix 1. These calls use the appendix 2 columns, so they
                // cannot be swapped with the ClearData_1 calls.
                TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sheetView, _PeriodInfo, cell23, lst_DicMaHD_Row, col_GTGT, col_DoanhThuNXT, col_DoanhThuCaNhan, col_HinhThucTra, col_MSTDoiTac);
                TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sheetView, _PeriodInfo, cell24, lst_DicMaHD_Row, col_GTGT, col_thuNhapChiuThue, col_DoanhThuCaNhan, col_HinhThucTra, col_MSTDoiTac);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This writes 1 to the appendix 01-3 presence cell on the main sheet when SheetInfos[3]
        /// exists, and 0 otherwise. It then recomputes indicators 25 and 26.
        /// </summary>
        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // In the cell position array, element [1] is the row and element [0] is the
                // column. The presence check reads the _ToKhaiInfo field, not the ToKhaiInfo
                // parameter.
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] != null ? 1 : 0;
                // Indicators 25 and 26 are recomputed after the flag is written, in this order,
                // every time the flag is set.
                TinhChiTieu25_TK(winFpSpread, ToKhaiInfo);
                TinhChiTieu26_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This does the same as for appendix 01-3, but for appendix 01-4 and SheetInfos[4].
        /// </summary>
        public void ClearData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_4[1], cellCoPhuLuc_01_4[0]].Value = _ToKhaiInfo.SheetInfos[4] != null ? 1 : 0;
                TinhChiTieu25_TK(winFpSpread, ToKhaiInfo);
                TinhChiTieu26_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This does the same as for appendix 01-3, but for appendix 01-5 and SheetInfos[5].
        /// </summary>
        public void ClearData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_5[1], cellCoPhuLuc_01_5[0]].Value = _ToKhaiInfo.SheetInfos[5] != null ? 1 : 0;
                TinhChiTieu25_TK(winFpSpread, ToKhaiInfo);
                TinhChiTieu26_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
