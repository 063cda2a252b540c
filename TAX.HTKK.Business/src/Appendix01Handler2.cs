/*
 * Adjusts the sheets of a FarPoint Spread declaration workbook after data is bound, with one
 * AutoBindData_N method for each sheet index N from 0 to 5. AutoBindData_0 stores the period,
 * header, declaration and shared-info objects in fields. It also prefills empty cells on sheet 0,
 * forces the two filing-option cells for monthly and quarterly periods, and sets lock states.
 * AutoBindData_1 and AutoBindData_2 group their sheet's rows by column B and pass many column
 * lists to shared helpers that lock or unlock rows and then run a row check. AutoBindData_3, 4 and
 * 5 each write a 0/1 flag on sheet 0 from the stored _ToKhaiInfo field, so they depend on
 * AutoBindData_0 having run first; sheets 4 and 5 also get a title chosen from the period. Every
 * method catches and logs its own exceptions, so a failure ends that sheet's work quietly and
 * leaves cells already written as they are.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler2
    {
        #region Autobind sheet 0
        /// <summary>
        /// Binds sheet 0. It keeps filer and tax-office cells the user already filled, forces the
        /// filing options for monthly and quarterly periods, runs CheckChonLoaiNopThue, then picks
        /// the lock mode and writes the appendix 3 and 4 presence flags.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                        HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                        HTKKHeaderInfo HeaderInfo)
        {
            try
            {

                // The fields are assigned before any sheet access, so AutoBindData_3, 4 and 5
                // still find them even if a later step in this method throws.
                _PeriodInfo = PeriodInfo;
                _HeaderInfo = HeaderInfo;
                _ToKhaiInfo = ToKhaiInfo;
                _TTinChung = TTinChung;
                SheetView sheet = winFpSpread.Sheets[0];
                // These indexes are one-based column numbers; every Cells access on sheet 0 below
                // subtracts 1 from them.
                int colToChuc = HTKKFile.ColumnLettersToIndex("L");
                int colBoTai = HTKKFile.ColumnLettersToIndex("AA");
                int colTen = HTKKFile.ColumnLettersToIndex("AM");
                int colMaCanBoThue = HTKKFile.ColumnLettersToIndex("AC");
                int colMaCoquanThue = HTKKFile.ColumnLettersToIndex("AD");
                // Each ArrayCellId result is used with [1] as the row and [0] as the column, as in
                // Cells[cell[1], cell[0]].
                int[] cellDKhaiTheoPLuatDanSu = GeneralFunctions.ArrayCellId("F_42");
                int[] cellDuocKhaiTheoPLuatDanThue = GeneralFunctions.ArrayCellId("F_44");
                int[] cellLoaiKyWRN = GeneralFunctions.ArrayCellId("H_54");
                int[] cellNam = GeneralFunctions.ArrayCellId("E_64");
                int[] cellKy = GeneralFunctions.ArrayCellId("J_64");
                int[] cellNgayKy = GeneralFunctions.ArrayCellId("Q_64");
                int[] cellMaCQThue = GeneralFunctions.ArrayCellId("I_186");
                int[] cellChucDanh = GeneralFunctions.ArrayCellId("H_194");
                int[] cellGiamDocGiamDoc = GeneralFunctions.ArrayCellId("S_194");
                int[] cellFileName = GeneralFunctions.ArrayCellId("F_40");
                string xmlPath = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                // Row 37 in sheet terms, so the Cells indexer is given 36.
                int maHoSo = 37;
                // Fills column AA only when it is blank, so a value already on the sheet is never
                // overwritten by PeriodInfo.ToChucKhaiThay.
                if (string.IsNullOrEmpty(sheet.Cells[maHoSo - 1, colBoTai - 1].Text) && !string.IsNullOrEmpty(PeriodInfo.ToChucKhaiThay))
                {
                    sheet.Cells[maHoSo - 1, colBoTai - 1].Text = PeriodInfo.ToChucKhaiThay;
                }

                // The trim makes a whitespace-only cell count as empty. The test checks
                // maCQTQuanLy, but the name (tenCQTQuanLy) goes to column AC and the code goes to
                // column AD.
                if (string.IsNullOrEmpty(sheet.Cells[maHoSo - 1, colMaCanBoThue - 1].Text.Trim()) && !string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
                {
                    sheet.Cells[maHoSo - 1, colMaCanBoThue - 1].Text = PeriodInfo.tenCQTQuanLy;
                    sheet.Cells[maHoSo - 1, colMaCoquanThue - 1].Text = PeriodInfo.maCQTQuanLy;
                }

                // Both choices are read before the monthly and quarterly override below. The
                // override also sets KhaiTheoPLuatDanSu to the forced false, so the lock decision
                // further down follows the option now on the sheet.
                bool KhaiTheoPLuatDanSu = Convert.ToBoolean(sheet.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool KhaiTheoPLuatThue = Convert.ToBoolean(sheet.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);
                // The text of F_42 and I_186 is captured here, before CheckChonLoaiNopThue runs.
                // One of the two becomes the emptiness test passed to LockUnlockTheoLoaiNopThue.
                string kyHieuLoaiNopThue = sheet.Cells[cellDKhaiTheoPLuatDanSu[1], cellDKhaiTheoPLuatDanSu[0]].Text;
                string maCQThue = sheet.Cells[cellMaCQThue[1], cellMaCQThue[0]].Text;

                // The F_40 cell is editable only for the D_D period kind. Every other kind locks
                // it, so reloading under another period kind locks it again.
                if (PeriodInfo.KieuKy == "D_D")
                {
                    sheet.Cells[cellFileName[1], cellFileName[0]].Locked = false;
                }
                else
                    sheet.Cells[cellFileName[1], cellFileName[0]].Locked = true;
                // For quarterly and monthly periods both option cells get a fixed value and are
                // locked, so the user cannot switch the choice.
                if (PeriodInfo.KieuKy == "Q" || PeriodInfo.KieuKy == "M")
                {
                    sheet.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value = false;
                    sheet.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value = true;
                    sheet.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Locked = true;
                    sheet.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Locked = true;
                    KhaiTheoPLuatDanSu = false;
                }
                // Runs after the forced values are written, so it sees the sheet state that the
                // lock decision below also uses.
                CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo);
                // The flag passed is true when the chosen cell is empty. For example, with the
                // first option off and I_186 blank, LockUnlockTheoLoaiNopThue gets true; with the
                // first option on, F_42's text decides instead.
                if (KhaiTheoPLuatDanSu == true)
                    LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo,
                        string.IsNullOrEmpty(kyHieuLoaiNopThue) ? true : false);
                else
                    LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo,
                        string.IsNullOrEmpty(maCQThue) ? true : false);
                // 1 marks that sheet data exists for that appendix and 0 that it does not.
                // AutoBindData_3 and AutoBindData_4 rewrite the same cells.
                sheet.Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
                sheet.Cells[cellCoPhuLuc_01_4[1], cellCoPhuLuc_01_4[0]].Value = _ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;

            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller is not told, and cells
                // written before the failure stay changed.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion //Autobind sheet 0 

        #region Autobind sheet 1
        /// <summary>
        /// Binds sheet 1. It groups the rows of its table data, applies row locking through
        /// LockUnLockDongHopDongHoacKy, then runs Check2HopDongKhongDuocLienTiep on the same rows.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo)
        {
            try
            {

                SheetView sheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo01_1_3_ttkb = ToKhaiInfo.SheetInfos[1];
                // Without sheet info for index 1, nothing is locked and no row check runs.
                if (sheetInfo01_1_3_ttkb == null) return;
                // Unlike sheet 0, these column indexes go to the helper methods as they are,
                // without subtracting 1.
                int colLoaiTaiLieu = HTKKFile.ColumnLettersToIndex("B");//Cột loại tài liệu
                int colHTHoanThue = HTKKFile.ColumnLettersToIndex("D");//Cột hình thức hoàn thuế
                int colLoaiTaiKhoan = HTKKFile.ColumnLettersToIndex("E");//Cột loại tài khoản
                int colSoTaiKhoan = HTKKFile.ColumnLettersToIndex("F");//Cột số tài khoản
                int colMaSoThue = HTKKFile.ColumnLettersToIndex("G");//Cột mã số thuế
                int colLoaiNhaThau = HTKKFile.ColumnLettersToIndex("J");//LoaiNhaThau
                int colhintTenHopDong = HTKKFile.ColumnLettersToIndex("K");//Mã nhà thầu phụ
                int colTenHopDong = HTKKFile.ColumnLettersToIndex("L");//Tên nhà thầu phụ
                int colMauHD = HTKKFile.ColumnLettersToIndex("M"); /// Mẫu hóa đơn bán
                int colKyHieuHD = HTKKFile.ColumnLettersToIndex("N"); // Ký hiệu hóa đơn bán
                int colSoHD = HTKKFile.ColumnLettersToIndex("O");//Số hóa đơn bán
                int colNgayLap = HTKKFile.ColumnLettersToIndex("P"); // Ngày lập
                int colNgayThuHuong = HTKKFile.ColumnLettersToIndex("S"); //Ngayf thu hưởng
                int colCotT = HTKKFile.ColumnLettersToIndex("T");
                int colLoaiHDH = HTKKFile.ColumnLettersToIndex("U"); //Loại hợp đồng hoặc hóa đơn
                int colTGThucHien = HTKKFile.ColumnLettersToIndex("V"); //Thời gian thực hiện HD
                int colPhanTram = HTKKFile.ColumnLettersToIndex("W"); //Cọt phần trăm gía tri hợp đồng
                int colThanhToanTheoTD = HTKKFile.ColumnLettersToIndex("AA"); //thanh toán theo từng dự án CĐT
                int colTenCongTruong = HTKKFile.ColumnLettersToIndex("AB");  //Tên công trượng
                int colTGDuocMienKK = HTKKFile.ColumnLettersToIndex("AC"); //ThoiGianDuocMienKB
                int colDiaDiem = HTKKFile.ColumnLettersToIndex("AD"); //Địa điểm hạng mục 

                int colMoTaHangHoaDV = HTKKFile.ColumnLettersToIndex("AE");
                int colSoLuongMDuocKK = HTKKFile.ColumnLettersToIndex("AI"); //Số lượng MDoc
                int colSoTienMDoc = HTKKFile.ColumnLettersToIndex("AJ"); //Số tiền MDoc 
                int colTDoKKLL = HTKKFile.ColumnLettersToIndex("AK");
                int colSoTien = HTKKFile.ColumnLettersToIndex("AL"); //Số tiền
                int colTyLe = HTKKFile.ColumnLettersToIndex("AM"); //Tỷ lệ %
                int colThueGTGT = HTKKFile.ColumnLettersToIndex("AQ"); //Số tiền thuế GTGT
                int colNgayHoanThanhXuatKhau = HTKKFile.ColumnLettersToIndex("AR"); //Nagfy hoàn thành xuất khẩu
                int colThueTNDN = HTKKFile.ColumnLettersToIndex("AS"); //Thuế Thu nhậ doanh nghiệp
                int colThueNhapKhauTaiMuaNgoaiQuanName = HTKKFile.ColumnLettersToIndex("AU"); //Tên
                int colThueNhapKhauTaiMuaNgoaiQuanSoTien = HTKKFile.ColumnLettersToIndex("AT"); //Số tiền
                int colThueNhapKhauTaiMuaNgoaiQuanPhanTram = HTKKFile.ColumnLettersToIndex("AV"); //Tỷ lệ (%)
                int colSoTienNopOFAs = HTKKFile.ColumnLettersToIndex("AF"); //Cột số tiền nộp OFAs
                int colThueNhapKhauGiamThue = HTKKFile.ColumnLettersToIndex("AH"); //Cột Thuế nhập khẩu giảm thuế
                int colThueGTGTGiamThue = HTKKFile.ColumnLettersToIndex("AG"); //Cột Thuế GTGT nhập khẩu giảm thuế
                int colSoToKhai = HTKKFile.ColumnLettersToIndex("BB"); //Cột số tờ khai

                int loopIndex, colIndexHD;
                for (loopIndex = 0; loopIndex < sheetInfo01_1_3_ttkb.Tables.Count; loopIndex++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo01_1_3_ttkb.Tables[loopIndex];
                    HTKKCMCDataLocation dataLocation01_1_3_ttkb = tableInfo.Location;
                    colIndexHD = dataLocation01_1_3_ttkb.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowValues01_1_3_ttkb = tableInfo.RowsValues;
                }

                // Each list is a group of columns handed to LockUnLockDongHopDongHoacKy. Its role
                // comes from its argument position in the call below, not from its name. A column
                // can sit in more than one group: colSoLuongMDuocKK is in numericCells and
                // colOther, and colSoTienMDoc is in currenByDefautEmptyCells and
                // colThueGTGTGiamThueData.
                List<int> numericCells = new List<int>();
                numericCells.Add(colMaSoThue);
                numericCells.Add(colLoaiNhaThau);
                numericCells.Add(colhintTenHopDong);
                numericCells.Add(colTenHopDong);
                numericCells.Add(colMauHD);
                numericCells.Add(colKyHieuHD);
                numericCells.Add(colSoHD);
                numericCells.Add(colNgayThuHuong);
                numericCells.Add(colCotT);
                numericCells.Add(colTGThucHien);
                numericCells.Add(colSoLuongMDuocKK);

                List<int> dateCells = new List<int>();
                dateCells.Add(colPhanTram);
                dateCells.Add(colThueNhapKhauTaiMuaNgoaiQuanName);
                dateCells.Add(colThueNhapKhauTaiMuaNgoaiQuanPhanTram);

                List<int> currenByDefautEmptyCells = new List<int>();
                currenByDefautEmptyCells.Add(colSoTienMDoc);

                List<int> colOther = new List<int>();
                colOther.Add(colSoLuongMDuocKK);
                colOther.Add(colTyLe);
                colOther.Add(colThueGTGT);

                List<int> colNotVisiable = new List<int>();
                colNotVisiable.Add(colDiaDiem);

                List<int> colAbc = new List<int>();
                colAbc.Add(colThanhToanTheoTD);

                List<int> colOFAs = new List<int>();
                colOFAs.Add(colTenCongTruong);
                colOFAs.Add(colTGDuocMienKK);
                colOFAs.Add(colMoTaHangHoaDV);

                List<int> colThueNhapKhauGiamThueData = new List<int>();
                colThueNhapKhauGiamThueData.Add(colSoTaiKhoan);

                List<int> colThueGTGTGiamThueData = new List<int>();
                colThueGTGTGiamThueData.Add(colSoTienMDoc);

                // Built from column B before the lock call because the lock call takes it as its
                // last argument. It maps string keys to lists of row numbers.
                Dictionary<string, List<int>> checkTable = LayCacHangCungHopDong(sheet, sheetInfo01_1_3_ttkb, colLoaiTaiLieu);

                // Every argument is positional, so reordering any column or list here changes
                // which columns get which treatment. Sheet 2 passes different columns in the same
                // slots.
                LockUnLockDongHopDongHoacKy(sheet, sheetInfo01_1_3_ttkb, colLoaiTaiLieu, colLoaiTaiKhoan, colHTHoanThue, colSoTienNopOFAs, numericCells, dateCells, colAbc,
                        colOFAs, currenByDefautEmptyCells, colThueNhapKhauGiamThueData, colOther, colTenCongTruong, colTGDuocMienKK, colThueGTGTGiamThueData,
                       colSoTien, colTyLe, colNotVisiable, checkTable);

                // Reads the trimmed text at row index 51, column E, of the last sheet in the
                // workbook. It is subtracted by 1 here because the Cells indexer is used directly.
                string strTenFile = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // colLoaiTaiKhoan and colSoTaiKhoan fill the two column slots after column B, and
                // the last argument is true.
                Check2HopDongKhongDuocLienTiep(sheet, sheetInfo01_1_3_ttkb, colLoaiTaiLieu, colLoaiTaiKhoan, colSoTaiKhoan, strTenFile, true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion //Autobind sheet 1

        #region Autobind sheet 2
        /// <summary>
        /// Binds sheet 2 the same way as sheet 1, but with sheet 2's own column layout and sheet
        /// info index 2.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
           HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
           HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo01_1_3_4_ttkb = ToKhaiInfo.SheetInfos[2];
                // Returns early when there is no sheet info for index 2, so no locking or row
                // check is done.
                if (sheetInfo01_1_3_4_ttkb == null) return;
                int colLoaiTaiLieu = HTKKFile.ColumnLettersToIndex("B");//Cột loại tài liệu
                int colMauHD = HTKKFile.ColumnLettersToIndex("D");/// Mẫu hóa đơn bán
                int colKyHieuHD = HTKKFile.ColumnLettersToIndex("E"); // Ký hiệu hóa đơn bán
                int colSoHD = HTKKFile.ColumnLettersToIndex("F");//Số hóa đơn bán
                int colNgayLap = HTKKFile.ColumnLettersToIndex("G"); // Ngày lập
                int colTenChuHD = HTKKFile.ColumnLettersToIndex("J"); // Tên chủ nhà thầu phụ hoặc phần chuyển nhượng hợp đồng, tên cơ sở kinh doanh bán hàng hóa dịch vụ
                int colMSThue = HTKKFile.ColumnLettersToIndex("L"); // Mã số thuế NTP
                int colTGThucHien = HTKKFile.ColumnLettersToIndex("O");//Thời gian thực hiện
                int colThanhToanTheToDA = HTKKFile.ColumnLettersToIndex("P");//Thanh toán theo từng dự án CĐT
                int colNgayThuHuong = HTKKFile.ColumnLettersToIndex("Q");//Ngày thu hưởng
                int colLoaiHDHGDD = HTKKFile.ColumnLettersToIndex("R");//Loại hợp đồng hoặc hóa đơn
                int colphanTram = HTKKFile.ColumnLettersToIndex("S");//Phần trăm giá trị hợp đồng
                int colTenCongTrinh = HTKKFile.ColumnLettersToIndex("T");//Tên công trình
                int colDiaDiem = HTKKFile.ColumnLettersToIndex("U"); // Địa điểm hạng mục
                int colCotV = HTKKFile.ColumnLettersToIndex("V");
                int colSoQDPD = HTKKFile.ColumnLettersToIndex("W"); //Số quyết định phê duyệt 
                int colNgayQDPD = HTKKFile.ColumnLettersToIndex("X");
                int colTrietKhauTGP = HTKKFile.ColumnLettersToIndex("Y");
                int colTGMKKPN = HTKKFile.ColumnLettersToIndex("Z");//Thời gian được miễn khấu trừ phát sinh
                int colLyDoMKPN = HTKKFile.ColumnLettersToIndex("AA"); //Lý do miễn khấu trừ phát sinh
                int colTGianMKKLK = HTKKFile.ColumnLettersToIndex("AB");//Thời gian miễn khấu trừ lũy kế
                int colDuaVaoTSCD = HTKKFile.ColumnLettersToIndex("AC");
                int colMoTaHangHoaDV = HTKKFile.ColumnLettersToIndex("AD"); //Mô tả hàng hóa dịch vụ
                int colCotAE = HTKKFile.ColumnLettersToIndex("AE");
                int colTyLe = HTKKFile.ColumnLettersToIndex("AL");//Tỷ lệ MKKLK
                int colSoTien = HTKKFile.ColumnLettersToIndex("AM");//Số tiền
                int colThueGTGT = HTKKFile.ColumnLettersToIndex("AN");//Thuế GTGT
                int colNgayHoanThanhHDXK = HTKKFile.ColumnLettersToIndex("AO");//Ngày hoàn thành xuất khẩu
                int colThueTNDN = HTKKFile.ColumnLettersToIndex("AP");//Thuế TNDN
                int colTenLapHD = HTKKFile.ColumnLettersToIndex("AQ"); //Tên bản lập hóa đơn
                int colMaSoThueLapHD = HTKKFile.ColumnLettersToIndex("AR"); //Mã số thuế bên lập
                int colThueNKTaiMua = HTKKFile.ColumnLettersToIndex("AS"); //Thuế nhập khẩu cảu hàng hóa nhập về nước
                int colLoaiThuNKTaiMua = HTKKFile.ColumnLettersToIndex("AU"); //Tên khoản thu thuế nhập khẩu
                int colSoTienThuNKTaiMua = HTKKFile.ColumnLettersToIndex("AT");
                int colTyLeThuNKTaiMua = HTKKFile.ColumnLettersToIndex("AV");
                int colSoTienNopOFAs = HTKKFile.ColumnLettersToIndex("AI");
                int colSoTienThNKAuThSxXk = HTKKFile.ColumnLettersToIndex("AK");
                int colTDoKKLL = HTKKFile.ColumnLettersToIndex("AJ");

                int loopIndex, colIndexHD;
                for (loopIndex = 0; loopIndex < sheetInfo01_1_3_4_ttkb.Tables.Count; loopIndex++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo01_1_3_4_ttkb.Tables[loopIndex];
                    HTKKCMCDataLocation dataLocation01_1_3_ttkb = tableInfo.Location;
                    colIndexHD = dataLocation01_1_3_ttkb.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowValues01_1_3_ttkb = tableInfo.RowsValues;

                }

                // As on sheet 1, these groups take their role from their argument position.
                // colTyLe appears in both numericCells and numbericAndDate, and colSoTien in both
                // currenByDefautEmptyCells and colAbcc.
                List<int> numericCells = new List<int>();
                numericCells.Add(colNgayLap);
                numericCells.Add(colTenChuHD);
                numericCells.Add(colMSThue);
                numericCells.Add(colTGThucHien);
                numericCells.Add(colThanhToanTheToDA);
                numericCells.Add(colNgayThuHuong);
                numericCells.Add(colLoaiHDHGDD);
                numericCells.Add(colphanTram);
                numericCells.Add(colDiaDiem);
                numericCells.Add(colCotV);
                numericCells.Add(colSoQDPD);
                numericCells.Add(colTrietKhauTGP);
                numericCells.Add(colTyLe);

                List<int> dateCells = new List<int>();
                dateCells.Add(colTGMKKPN);
                dateCells.Add(colLoaiThuNKTaiMua);
                dateCells.Add(colTyLeThuNKTaiMua);

                List<int> currenByDefautEmptyCells = new List<int>();
                currenByDefautEmptyCells.Add(colSoTien);

                List<int> numbericAndDate = new List<int>();
                numbericAndDate.Add(colTyLe);
                numbericAndDate.Add(colThueTNDN);
                numbericAndDate.Add(colTenLapHD);

                List<int> colOther = new List<int>();
                colOther.Add(colMoTaHangHoaDV);

                List<int> colTyLeTNData = new List<int>();
                colTyLeTNData.Add(colTGianMKKLK);
                colTyLeTNData.Add(colDuaVaoTSCD);
                colTyLeTNData.Add(colCotAE);

                List<int> colNotVisiable = new List<int>();
                colNotVisiable.Add(colSoHD);

                List<int> colSoTienNopOFAsData = new List<int>();
                colSoTienNopOFAsData.Add(colLyDoMKPN);

                List<int> colAbcc = new List<int>();
                colAbcc.Add(colSoTien);

                // Rows are grouped by column B, which sheet 2 also uses for colLoaiTaiLieu.
                Dictionary<string, List<int>> checkTable = LayCacHangCungHopDong(sheet, sheetInfo01_1_3_4_ttkb, colLoaiTaiLieu);

                // colKyHieuHD and colMauHD take the slots that sheet 1 fills with colLoaiTaiKhoan
                // and colHTHoanThue. The following lists are also in a different order, so the two
                // calls cannot be compared column by column.
                LockUnLockDongHopDongHoacKy(sheet, sheetInfo01_1_3_4_ttkb, colLoaiTaiLieu, colKyHieuHD, colMauHD, colSoTienNopOFAs, numericCells, dateCells, colSoTienNopOFAsData,
                        colTyLeTNData, currenByDefautEmptyCells, colNotVisiable, numbericAndDate, colTGianMKKLK, colDuaVaoTSCD, colAbcc, colNgayHoanThanhHDXK, colThueTNDN, colOther, checkTable);

                // Same last-sheet cell as in AutoBindData_1: row index 51, column E.
                string strTenFile = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // The two column slots after column B receive colKyHieuHD and colSoHD here.
                Check2HopDongKhongDuocLienTiep(sheet, sheetInfo01_1_3_4_ttkb, colLoaiTaiLieu, colKyHieuHD, colSoHD, strTenFile, true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        #endregion //Autobind sheet 2

        #region Autobind sheet 3

        /// <summary>
        /// Writes only to sheet 0. It reads the _ToKhaiInfo field stored by AutoBindData_0, not its
        /// own ToKhaiInfo argument.
        /// </summary>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The flag is 1 when appendix 3 has sheet data and 0 otherwise. The same rule is
                // applied in AutoBindData_0.
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion  //Autobind sheet 3

        #region Autobind sheet 4
        /// <summary>
        /// Writes the appendix 4 flag on sheet 0, then chooses the sheet 4 title at B_2 from the
        /// period kind and its dates, month or quarter.
        /// </summary>
        public void AutoBindData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Uses the field stored by AutoBindData_0, like AutoBindData_3.
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_4[1], cellCoPhuLuc_01_4[0]].Value = _ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;
                int[] cellNameToKhaiPL_01_5 = GeneralFunctions.ArrayCellId("B_2");
                string nameTK = "";
                // For the D_D kind the title depends on how the TuNgay–DenNgay range lies against
                // the window from 2023-07-01 to 2024-06-30, which is split at 2024-01-01.
                if (PeriodInfo.KieuKy == "D_D")
                {
                    DateTime nghiQuyet110Start = new DateTime(2023, 07, 01);
                    DateTime nghiQuyet110End = new DateTime(2023, 12, 31);

                    DateTime nghiQuyet110Start6Thang = new DateTime(2024, 01, 01);
                    DateTime nghiQuyet110End6Thang = new DateTime(2024, 06, 30);

                    // Both bounds default to the current time and are replaced only when a full
                    // date string is given.
                    DateTime startOfMonth = DateTime.Now;
                    DateTime endOfMonth = DateTime.Now;

                    // The length test requires more than 8 characters, so only a full dd/MM/yyyy
                    // value is parsed. A malformed longer string makes ParseExact throw; the catch
                    // then skips the title write and leaves the cell as it was.
                    if (!string.IsNullOrEmpty(PeriodInfo.TuNgay) && PeriodInfo.TuNgay.Length > 8)
                    {
                        startOfMonth = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    if (!string.IsNullOrEmpty(PeriodInfo.DenNgay) && PeriodInfo.DenNgay.Length > 8)
                    {
                        endOfMonth = DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // True when the start or the end lies inside 2023-07-01..2024-06-30, or when
                    // the range covers the whole window. Both date strings must also be full
                    // length. Example: 01/08/2023–30/11/2023 passes because its start lies inside.
                    if (((DateTime.Compare(startOfMonth, nghiQuyet110End6Thang) <= 0 && DateTime.Compare(nghiQuyet110Start, startOfMonth) <= 0) ||
                         (DateTime.Compare(endOfMonth, nghiQuyet110End6Thang) <= 0 && DateTime.Compare(nghiQuyet110Start, endOfMonth) <= 0) ||
                         (DateTime.Compare(startOfMonth, nghiQuyet110Start) <= 0 && DateTime.Compare(nghiQuyet110End6Thang, endOfMonth) <= 0)) &&
                        PeriodInfo.TuNgay.Length > 8 && PeriodInfo.DenNgay.Length > 8)
                    {

                        // The end lies in 2024-01-01..2024-06-30. If the start is also there, the
                        // period falls only in the second half; otherwise it spans both halves.
                        // Example: 15/12/2023–15/02/2024 gets the combined title.
                        if (DateTime.Compare(endOfMonth, nghiQuyet110End6Thang) <= 0 && DateTime.Compare(nghiQuyet110Start6Thang, endOfMonth) <= 0)
                        {
                            if (DateTime.Compare(startOfMonth, nghiQuyet110End6Thang) <= 0 && DateTime.Compare(nghiQuyet110Start6Thang, startOfMonth) <= 0)
                            {
                                nameTK = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                            else
                            {
                                nameTK = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15  VÀ NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                        }
                        else
                        {
                            // The end is outside the second half. A start before 2024-01-01 with
                            // an end after 2024-06-30 spans both halves. A start on or after
                            // 2024-01-01 gets the second title. Anything else, such as
                            // 01/08/2023–30/11/2023, gets the first title.
                            if (DateTime.Compare(startOfMonth, nghiQuyet110Start6Thang) < 0 && DateTime.Compare(nghiQuyet110End6Thang, endOfMonth) < 0)
                            {
                                nameTK = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15  VÀ NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                            else if (DateTime.Compare(startOfMonth, nghiQuyet110Start6Thang) >= 0)
                            {
                                nameTK = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                            else
                                nameTK = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";

                        }
                    }
                }
                // Months 7 to 12 of 2023 get the first title and months 1 to 6 of 2024 the second.
                // Other months leave the title empty.
                if (PeriodInfo.KieuKy == "M")
                {
                    if (PeriodInfo.Nam.Equals("2023") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 7 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 12))
                    {
                        nameTK = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 1 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6))
                    {
                        nameTK = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // Quarters are compared as strings, so only the exact values "3", "4", "1" and
                    // "2" match.
                    if (PeriodInfo.Nam.Equals("2023") && (PeriodInfo.Quy == "3" || PeriodInfo.Quy == "4"))
                    {
                        nameTK = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && (PeriodInfo.Quy == "1" || PeriodInfo.Quy == "2"))
                    {
                        nameTK = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                // Written even when no rule matched, so an out-of-range period clears the title
                // cell.
                winFpSpread.Sheets[4].Cells[cellNameToKhaiPL_01_5[1], cellNameToKhaiPL_01_5[0]].Text = nameTK;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion  //Autobind sheet 4
        #region Autobind sheet 5
        /// <summary>
        /// Writes the appendix 5 flag on sheet 0, then chooses the sheet 5 title at B_2. The title
        /// strings here have no "Phụ lục" prefix, unlike sheet 4.
        /// </summary>
        public void AutoBindData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Uses the field stored by AutoBindData_0, like AutoBindData_3 and 4.
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_5[1], cellCoPhuLuc_01_5[0]].Value = _ToKhaiInfo.SheetInfos[5] == null ? 0 : 1;
                int[] cellNameToKhaiPL_01_5 = GeneralFunctions.ArrayCellId("B_2");
                string nameTK = "";
                if (PeriodInfo.KieuKy.Equals("D_D"))
                {
                    DateTime nghiQuyet110Start = new DateTime(2024, 07, 01);
                    DateTime nghiQuyet110End = new DateTime(2024, 12, 31);

                    DateTime nghiQuyet110Start6Thang = new DateTime(2025, 01, 01);
                    DateTime nghiQuyet110End6Thang = new DateTime(2025, 06, 30);

                    DateTime nghiQuyet174Start = new DateTime(2025, 07, 01);
                    DateTime nghiQuyet174End = new DateTime(2026, 12, 31);

                    DateTime startOfMonth = DateTime.Now;
                    DateTime endOfMonth = DateTime.Now;

                    // Same parsing rule as sheet 4: only strings longer than 8 characters are
                    // parsed, otherwise the current time stays in place.
                    if (!string.IsNullOrEmpty(PeriodInfo.TuNgay) && PeriodInfo.TuNgay.Length > 8)
                    {
                        startOfMonth = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    if (!string.IsNullOrEmpty(PeriodInfo.DenNgay) && PeriodInfo.DenNgay.Length > 8)
                    {
                        endOfMonth = DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    // For the D_D kind the title comes wholly from
                    // GeneralFunctions.GetTextByDateRange, given the parsed bounds.
                    nameTK = GeneralFunctions.GetTextByDateRange(startOfMonth, endOfMonth);
                }
                // Monthly and quarterly periods share one rule set that reads both Thang and Quy.
                // The non-empty checks let only the filled-in field take part in each test.
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q")
                {
                    // Any month or quarter of 2024 gets the same title.
                    if (PeriodInfo.Nam.Equals("2024"))
                    {
                        nameTK = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2025") && ((ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6 && !string.IsNullOrEmpty(PeriodInfo.Thang)) || (ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) <= 2 && !string.IsNullOrEmpty(PeriodInfo.Quy))))
                    {
                        nameTK = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                    }
                    else if ((PeriodInfo.Nam.Equals("2025") && ((ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) > 6 && !string.IsNullOrEmpty(PeriodInfo.Thang)) || (ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0) > 2 && !string.IsNullOrEmpty(PeriodInfo.Quy)))) || PeriodInfo.Nam.Equals("2026"))
                    {
                        nameTK = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                    }
                }
                // Written even when no rule matched, so a year outside 2024–2026 clears the title
                // cell.
                winFpSpread.Sheets[5].Cells[cellNameToKhaiPL_01_5[1], cellNameToKhaiPL_01_5[0]].Text = nameTK;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion  //Autobind sheet 5
    }
}
