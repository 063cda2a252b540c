/*
 * Binds and guards the sheets of a contract declaration held in an FpSpread workbook.
 * AutoBindData_0 fills header cells on sheet 0 from the period data, sets the two law-basis ticks
 * and applies the locks that follow from them. AutoBindData_1 and AutoBindData_2 pass per-sheet
 * column groups to LockUnLockDongHopDongHoacKy and then run Check2HopDongKhongDuocLienTiep with a
 * value read from the last sheet. AutoBindData_0 stores its declaration, period and header
 * arguments in instance fields that Refresh_1 and Refresh_2 reuse, so it has to run first.
 * CellChange_0 keeps the law-basis ticks from being set together and reapplies locking. Cell IDs
 * resolve to arrays read as [column, row], both zero-based, and column letters give 1-based
 * indexes that direct cell access here reduces by one.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
  public partial class ContractCatalog
  {
    /// <summary>
    /// Static delegates that take a string pair and return text; being static, they are shared by
    /// every ContractCatalog instance.
    /// </summary>
    private static Func<KeyValuePair<string, string>, string> PairKeyTextSelector;
    private static Func<KeyValuePair<string, string>, string> PairValueTextSelector;

    /// <summary>
    /// Gọi hàm tạo biểu
    /// </summary>
    /// <param name="winFpSpread"></param>
    /// <param name="TTinChung"></param>
    public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
    {
      // Every step runs inside one try block, and an exception is only logged. Cells written
      // before the failure keep their new values, and later steps such as the locking calls are
      // skipped.
      try
      {
        // These are kept in fields so that Refresh_1 and Refresh_2 can call
        // CheckChonLoaiNopThue without arguments. AutoBindData_0 must therefore run before
        // either refresh, or they pass whatever the fields held before.
        _PeriodInfo = PeriodInfo;
        _HeaderInfo = HeaderInfo;
        _ToKhaiInfo = ToKhaiInfo;

        SheetView sheet1 = winFpSpread.Sheets[0];
        int STT_COL_INDEX = HTKKFile.ColumnLettersToIndex("L");
        int H6_COL_INDEX = HTKKFile.ColumnLettersToIndex("AA");
        int H64_COL_INDEX = HTKKFile.ColumnLettersToIndex("AM");
        int H18_COL_INDEX = HTKKFile.ColumnLettersToIndex("AC");
        int H19_COL_INDEX = HTKKFile.ColumnLettersToIndex("AD");
        
        // Each result is used as Cells[arr[1], arr[0]], so element 1 is the row and element 0 the
        // column. F_42 feeds sMa242 and I_186 feeds sMa1 below.
        int[] arrCellIDKyKeKhaiThue = GeneralFunctions.ArrayCellId("F_42");
        int[] arrCellIDNguoiNopThueThayMA05 = GeneralFunctions.ArrayCellId("F_44");
        int[] arrCellIDNguoiKyID242 = GeneralFunctions.ArrayCellId("H_54");
        int[] arrCellIDHopDongMua = GeneralFunctions.ArrayCellId("E_64");
        int[] arrCellIDHopDongBan = GeneralFunctions.ArrayCellId("J_64");
        int[] arrCellIDHopDongXuatNhapKhau = GeneralFunctions.ArrayCellId("Q_64");
        int[] arrCellCapTinhPhuongMa = GeneralFunctions.ArrayCellId("I_186");
        int[] arrCellIDHopDongMua_DD = GeneralFunctions.ArrayCellId("H_194");
        int[] arrCellIDHopDongBan_DD = GeneralFunctions.ArrayCellId("S_194");

        int[] arrCellIDMa1 = GeneralFunctions.ArrayCellId("F_40");

        string sTenHDong = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
        int rowIndex;
        // The row is given in sheet terms: subtracting one gives zero-based row 36. The same minus
        // one turns the 1-based index of column AA into the zero-based column.
        rowIndex = 37;
        // Fills the cell only when it is empty, so a value already typed there is kept. A null or
        // empty ToChucKhaiThay leaves the cell unchanged.
        if (string.IsNullOrEmpty(sheet1.Cells[rowIndex - 1, H6_COL_INDEX - 1].Text) && !string.IsNullOrEmpty(PeriodInfo.ToChucKhaiThay))
        {
          sheet1.Cells[rowIndex - 1, H6_COL_INDEX - 1].Text = PeriodInfo.ToChucKhaiThay;
        }
        // The guard tests the code maCQTQuanLy but writes both the name into AC and the code into
        // AD. The blank test on AC trims spaces, so a cell holding only spaces counts as empty.
        if (string.IsNullOrEmpty(sheet1.Cells[rowIndex - 1, H18_COL_INDEX - 1].Text.Trim()) 
            && !string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
        {
          sheet1.Cells[rowIndex - 1, H18_COL_INDEX - 1].Text = PeriodInfo.tenCQTQuanLy;
          sheet1.Cells[rowIndex - 1, H19_COL_INDEX - 1].Text = PeriodInfo.maCQTQuanLy;
        }

        // Both law-basis ticks are read before the quarterly or monthly override below. The
        // override also sets bchkKhaiTheoPLuatDanSu to the forced false, so the branch before
        // LockUnlockTheoLoaiNopThue at the end follows the ticks now on the sheet.
        bool bchkKhaiTheoPLuatDanSu = System.Convert.ToBoolean(sheet1.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
        bool bchkKhaiTheoPLuatDanThue= System.Convert.ToBoolean(sheet1.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);
        // Both texts are read before CheckChonLoaiNopThue runs, so the emptiness passed to
        // LockUnlockTheoLoaiNopThue at the end reflects these cells as they were at this point.
        string sMa242 = sheet1.Cells[arrCellIDKyKeKhaiThue[1], arrCellIDKyKeKhaiThue[0]].Text;
        string sMa1 = sheet1.Cells[arrCellCapTinhPhuongMa[1], arrCellCapTinhPhuongMa[0]].Text;
        // D_D is the only period type that unlocks cell F_40; every other value, null included,
        // locks it.
        if (PeriodInfo.KieuKy == "D_D")
        {
          sheet1.Cells[arrCellIDMa1[1], arrCellIDMa1[0]].Locked = false;
        }
        else
          sheet1.Cells[arrCellIDMa1[1], arrCellIDMa1[0]].Locked = true;
        // Nếu là quý hoặc tháng thì tự động chọn khai theo pháp luật thuế
        if (PeriodInfo.KieuKy == "Q" || PeriodInfo.KieuKy == "M")
        {
          sheet1.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value = false;
          sheet1.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value = true;
          sheet1.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Locked = true;
          sheet1.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Locked = true;
          bchkKhaiTheoPLuatDanSu = false;
        }
        // Called with the arguments rather than the stored fields, and before the locking step.
        CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo);
        // Example: on a yearly period with the civil-law tick set and F_42 blank, the call passes
        // true. A Q or M period always takes the else branch because the flag was forced false, so
        // it passes whether I_186 is blank.
        if (bchkKhaiTheoPLuatDanSu==true)
          LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, string.IsNullOrEmpty(sMa242));
        else
          LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, string.IsNullOrEmpty(sMa1));
      }
      catch (Exception exp)
      {
        // GetCurrentMethod names the method that holds this catch, so the log entry reads
        // AutoBindData_0 even when an inner call threw.
        HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exp);
      }
    }

    /// <summary>
    /// Đổ dữ liệu chỉ tiêu kỳ kê khai
    /// </summary>
    /// <param name="winFpSpread"></param>
    /// <param name="ToKhaiInfo"></param>
    /// <param name="TTinChung"></param>
    /// <param name="PeriodInfo"></param>
    public void AutoBindData_1(FpSpread winFpSpread,HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
    {
      try
      {
        SheetView sheet1 = winFpSpread.Sheets[1]; 
        HTKKCMCSheetInfo _sheetInfo = ToKhaiInfo.SheetInfos[1];
        // Sheet 1 is paired with SheetInfos[1] by position. A null sheet info ends the method
        // quietly before any lock is touched.
        if (_sheetInfo == null) return;

        #region "Các biến khai báo vị trí"
        // These letters follow this sheet's layout. AutoBindData_2 uses the same names with
        // different letters for several columns, so a layout change on one sheet must be made in
        // both methods separately.
        int STT_COL_INDEX = HTKKFile.ColumnLettersToIndex("B"); //'STT
        int TEN_HANG_COL_INDEX = HTKKFile.ColumnLettersToIndex("D"); //'Tên hàng hóa, dịch vụ 
        int MST_NDTGT_COL_INDEX = HTKKFile.ColumnLettersToIndex("E"); //'MST người bán, cung cấp
        int TenNguoiDTGTCon_COL_INDEX = HTKKFile.ColumnLettersToIndex("F");//Tên người bán hàng hóa, dịch vụ
        int SO_HOP_DONG_COL_INDEX = HTKKFile.ColumnLettersToIndex("G");//'Số
        int DIEU_KHOAN_HD_COL_INDEX = HTKKFile.ColumnLettersToIndex("J");//'Phương thức thanh toán
        int COL_K_INDEX = HTKKFile.ColumnLettersToIndex("K");
        int NGAY_HOP_DONG_COL_INDEX = HTKKFile.ColumnLettersToIndex("L");//'Ngày mua
        int NGAY_NOP_TIEN_CK_DAT_COL_INDEX = HTKKFile.ColumnLettersToIndex("M");//Ngày nộp tiền cọc
        int NgayBanGiao_COL_INDEX = HTKKFile.ColumnLettersToIndex("N");//Ngày bán
        int NGAY_THANH_LY_COL_INDEX = HTKKFile.ColumnLettersToIndex("O");//Ngày thanh lý
        int NgayBatDauTinhKH = HTKKFile.ColumnLettersToIndex("P");
        int NgayXHDonGTGT = HTKKFile.ColumnLettersToIndex("S");//Ngày xuất hóa đơn
        int GiaTriHopDong_COL_INDEX = HTKKFile.ColumnLettersToIndex("U");//Giá trị hợp đồng sau thuế GTGT
        int TienChenhLech_COL_INDEX = HTKKFile.ColumnLettersToIndex("T");//Tiền chênh lệch
        int TienCoc_COL_INDEX = HTKKFile.ColumnLettersToIndex("V");//Tiền đặt cọc
        int GiaTriHmucDTu = HTKKFile.ColumnLettersToIndex("W");//Giá trị hạng mục đầu tư
        int ThoiGianBoSung_COL_INDEX = HTKKFile.ColumnLettersToIndex("AA");//Thời gian bổ sung thêm
        int ThoiGianCTSua_COL_INDEX = HTKKFile.ColumnLettersToIndex("AB");//Thời gian cải tạo sửa
        int ThoiGianKHao_COL_INDEX = HTKKFile.ColumnLettersToIndex("AC"); //Thời gian khấu hao
        int ThoiGianKHTiep_COL_INDEX = HTKKFile.ColumnLettersToIndex("AD");
        int Thang = HTKKFile.ColumnLettersToIndex("AE");
        int TLKHao_COL_INDEX = HTKKFile.ColumnLettersToIndex("AI");
        int ThueSuat = HTKKFile.ColumnLettersToIndex("AJ");
        int ThueGTGT_COL_INDEX = HTKKFile.ColumnLettersToIndex("AK");
        int DA_THU_TRUOC_COL_INDEX = HTKKFile.ColumnLettersToIndex("AL");
        int NhomNganhNghe_COL_INDEX = HTKKFile.ColumnLettersToIndex("AM");
        int SPhamGImua_COL_INDEX = HTKKFile.ColumnLettersToIndex("AQ");
        int ThueGTGT1_COL_INDEX = HTKKFile.ColumnLettersToIndex("AR");
        int DA_THU_TRUOC1_COL_INDEX = HTKKFile.ColumnLettersToIndex("AS");
        int ThSuatKHau = HTKKFile.ColumnLettersToIndex("AU");
        int TLKhao = HTKKFile.ColumnLettersToIndex("AT");
        int NDaTtruocTcoThuat_COL_INDEX = HTKKFile.ColumnLettersToIndex("AV");
        int ThoiGianThuTien_COL_INDEX = HTKKFile.ColumnLettersToIndex("AF");
        int LyDoKhacKTTien_COL_INDEX = HTKKFile.ColumnLettersToIndex("AH");
        int GhiChu_COL_INDEX = HTKKFile.ColumnLettersToIndex("AG");
        int ThuocDoiTuongHCDN = HTKKFile.ColumnLettersToIndex("BB");
        #endregion "Các biến khai báo vị trí"

        // The lists group columns that LockUnLockDongHopDongHoacKy receives as units. A column can
        // sit in more than one list, as TLKHao_COL_INDEX does in tt1 and tt4, and ThueSuat in tt3
        // and tt8.
        List<int> lstIndextt1 = new List<int>();
        lstIndextt1.Add(SO_HOP_DONG_COL_INDEX); lstIndextt1.Add(DIEU_KHOAN_HD_COL_INDEX); lstIndextt1.Add(COL_K_INDEX);
        lstIndextt1.Add(NGAY_HOP_DONG_COL_INDEX); lstIndextt1.Add(NGAY_NOP_TIEN_CK_DAT_COL_INDEX); lstIndextt1.Add(NgayBanGiao_COL_INDEX); lstIndextt1.Add(NGAY_THANH_LY_COL_INDEX); lstIndextt1.Add(NgayXHDonGTGT); lstIndextt1.Add(TienChenhLech_COL_INDEX); lstIndextt1.Add(TienCoc_COL_INDEX); lstIndextt1.Add(TLKHao_COL_INDEX); 
        List<int> lstIndextt2 = new List<int>();
        lstIndextt2.Add(GiaTriHmucDTu); lstIndextt2.Add(ThSuatKHau); lstIndextt2.Add(NDaTtruocTcoThuat_COL_INDEX);
        List<int> lstIndextt3 = new List<int>();
        lstIndextt3.Add(ThueSuat);
        List<int> lstIndextt4 = new List<int>();
        lstIndextt4.Add(TLKHao_COL_INDEX);lstIndextt4.Add(NhomNganhNghe_COL_INDEX);lstIndextt4.Add(SPhamGImua_COL_INDEX);
        List<int> lstIndextt5 = new List<int>();
        lstIndextt5.Add(ThoiGianBoSung_COL_INDEX);
        List<int> lstIndextt6 = new List<int>();
        lstIndextt6.Add(ThoiGianCTSua_COL_INDEX);lstIndextt6.Add(ThoiGianKHao_COL_INDEX);lstIndextt6.Add(Thang);
        List<int> lstIndextt7 = new List<int>();
        lstIndextt7.Add(TenNguoiDTGTCon_COL_INDEX);
        List<int> lstIndextt8 = new List<int>();
        lstIndextt8.Add(ThueSuat);
        // The lists go in by position, not in name order: third is tt5, fourth tt6, then tt3, tt7
        // and tt4. AutoBindData_2 fills the same positions from its own lists; for example, column
        // AA lands third in both methods.
        LockUnLockDongHopDongHoacKy(sheet1, _sheetInfo, STT_COL_INDEX, MST_NDTGT_COL_INDEX, TEN_HANG_COL_INDEX, ThoiGianThuTien_COL_INDEX, lstIndextt1, lstIndextt2, lstIndextt5, lstIndextt6, lstIndextt3, lstIndextt7, lstIndextt4, ThoiGianCTSua_COL_INDEX, ThoiGianKHao_COL_INDEX, lstIndextt8, DA_THU_TRUOC_COL_INDEX, NhomNganhNghe_COL_INDEX);
        // Reads the last sheet, whatever its index, at zero-based row 51 (sheet row 52) in column
        // E. The trimmed text goes to the consecutive-contract check, and an empty cell yields an
        // empty string.
        string sTenCheckTracHoaDon = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
        // Runs after the locking pass. The final true is passed the same way in AutoBindData_2.
        Check2HopDongKhongDuocLienTiep(sheet1, _sheetInfo, STT_COL_INDEX, MST_NDTGT_COL_INDEX, TenNguoiDTGTCon_COL_INDEX, sTenCheckTracHoaDon, true);
      }
      catch (Exception exp)
      {
        HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exp);
      }
    }

    /// <summary>
    /// Đổ dữ liệu PL KH xác định giá trị TS
    /// </summary>
    /// <param name="winFpSpread"></param>
    /// <param name="TTinChung"></param>
    public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
    {
      try
      {
        // Mirrors AutoBindData_1 for sheet 2 and SheetInfos[2]. A null sheet info returns before
        // any change is made.
        SheetView sheet1 = winFpSpread.Sheets[2];
        HTKKCMCSheetInfo _sheetInfo = ToKhaiInfo.SheetInfos[2];
        if (_sheetInfo == null) return;

        #region "Các biến khai báo vị trí"
        int STT_COL_INDEX = HTKKFile.ColumnLettersToIndex("B"); //'STT
        int TEN_HANG_COL_INDEX = HTKKFile.ColumnLettersToIndex("D"); //'Tên hàng hóa, dịch vụ 
        int MST_NDTGT_COL_INDEX = HTKKFile.ColumnLettersToIndex("E"); //'MST người bán, cung cấp
        int TenNguoiDTGTCon_COL_INDEX = HTKKFile.ColumnLettersToIndex("F");//Tên người bán hàng hóa, dịch vụ
        int SO_HOP_DONG_COL_INDEX = HTKKFile.ColumnLettersToIndex("G");//'Số
        int DIEU_KHOAN_HD_COL_INDEX = HTKKFile.ColumnLettersToIndex("J");//'Phương thức thanh toán
        int NGAY_HOP_DONG_COL_INDEX = HTKKFile.ColumnLettersToIndex("L");//'Ngày mua
        // Here O, P, Q and R hold the start, handover, deposit and settlement dates. On sheet 1
        // the deposit date is in M and the handover date in N, so the date columns do not line up
        // between the sheets.
        int NgayBatDauTinhKH = HTKKFile.ColumnLettersToIndex("O");
        int NGAY_NOP_TIEN_CK_DAT_COL_INDEX = HTKKFile.ColumnLettersToIndex("Q");//Ngày nộp tiền cọc
        int NgayBanGiao_COL_INDEX = HTKKFile.ColumnLettersToIndex("P");//Ngày bán
        int NGAY_THANH_LY_COL_INDEX = HTKKFile.ColumnLettersToIndex("R");//Ngày thanh lý
        int COL_S_INDEX = HTKKFile.ColumnLettersToIndex("S");
        int NgayXHDonGTGT = HTKKFile.ColumnLettersToIndex("U");//Ngày xuất hóa đơn
        int TienChenhLech_COL_INDEX = HTKKFile.ColumnLettersToIndex("T");//Tiền chênh lệch
        int GiaTriHopDong_COL_INDEX = HTKKFile.ColumnLettersToIndex("V");//Giá trị hợp đồng sau thuế GTGT
        int TienCoc_COL_INDEX = HTKKFile.ColumnLettersToIndex("W");//Tiền đặt cọc
        int GTCTSuaChuaKhCo_COL_INDEX = HTKKFile.ColumnLettersToIndex("Y");//Giá trị cải tạo, sửa chữa khác
        int GiaTriCCoPNghiep_COL_INDEX = HTKKFile.ColumnLettersToIndex("X");//Giá trị cải tạo, sửa chữa cố định đủ ĐK ghi TSCĐ
        int NamBatDauTTinh_COL_INDEX = HTKKFile.ColumnLettersToIndex("Z");//Năm bắt đầu tính bổ sung
        int ThoiGianBoSung_COL_INDEX = HTKKFile.ColumnLettersToIndex("AA");//Thời gian bổ sung thêm
        int ThoiGianCTSua_COL_INDEX = HTKKFile.ColumnLettersToIndex("AB");//Thời gian cải tạo sửa
        int ThoiGianKHao_COL_INDEX = HTKKFile.ColumnLettersToIndex("AC"); //Thời gian khấu hao
        int ThoiGianKHTiep_COL_INDEX = HTKKFile.ColumnLettersToIndex("AD");
        int Thang = HTKKFile.ColumnLettersToIndex("AE");
        int TLKHao_COL_INDEX = HTKKFile.ColumnLettersToIndex("AL");
        int ThueSuat = HTKKFile.ColumnLettersToIndex("AM");
        int ThueGTGT_COL_INDEX = HTKKFile.ColumnLettersToIndex("AN");
        int DA_THU_TRUOC_COL_INDEX = HTKKFile.ColumnLettersToIndex("AO");
        int NhomNganhNghe_COL_INDEX = HTKKFile.ColumnLettersToIndex("AP");
        int SPhamGImua_COL_INDEX = HTKKFile.ColumnLettersToIndex("AQ");
        int ThueGTGT1_COL_INDEX = HTKKFile.ColumnLettersToIndex("AR");
        int DA_THU_TRUOC1_COL_INDEX = HTKKFile.ColumnLettersToIndex("AS");
        int ThSuatKHau = HTKKFile.ColumnLettersToIndex("AT");
        int TLKhao = HTKKFile.ColumnLettersToIndex("AU");
        int NDaTtruocTcoThuat_COL_INDEX = HTKKFile.ColumnLettersToIndex("AV");
        int ThoiGianThuTien_COL_INDEX = HTKKFile.ColumnLettersToIndex("AI");
        int LyDoKhacKTTien_COL_INDEX = HTKKFile.ColumnLettersToIndex("AK");
        int GhiChu_COL_INDEX = HTKKFile.ColumnLettersToIndex("AJ");
        #endregion "Các biến khai báo vị trí"

        // This group includes the contract-value column V, the deposit column W and column Y.
        // Sheet 1's first group instead carries T and K, which have no place here.
        List<int> lstIndex2tt1 = new List<int>();
        lstIndex2tt1.Add(SO_HOP_DONG_COL_INDEX);lstIndex2tt1.Add(DIEU_KHOAN_HD_COL_INDEX);lstIndex2tt1.Add(NGAY_HOP_DONG_COL_INDEX);
        lstIndex2tt1.Add(NgayBatDauTinhKH);lstIndex2tt1.Add(NgayBanGiao_COL_INDEX);lstIndex2tt1.Add(NGAY_NOP_TIEN_CK_DAT_COL_INDEX);lstIndex2tt1.Add(NGAY_THANH_LY_COL_INDEX);lstIndex2tt1.Add(COL_S_INDEX);lstIndex2tt1.Add(NgayXHDonGTGT);lstIndex2tt1.Add(GiaTriHopDong_COL_INDEX);lstIndex2tt1.Add(TienCoc_COL_INDEX);lstIndex2tt1.Add(GTCTSuaChuaKhCo_COL_INDEX);lstIndex2tt1.Add(TLKHao_COL_INDEX);
        List<int> lstIndex2tt2 = new List<int>();
        lstIndex2tt2.Add(NamBatDauTTinh_COL_INDEX);lstIndex2tt2.Add(TLKhao);lstIndex2tt2.Add(NDaTtruocTcoThuat_COL_INDEX);
        List<int> lstIndex2tt3 = new List<int>();
        lstIndex2tt3.Add(ThueSuat);
        List<int> lstIndex2tt4 = new List<int>();
        lstIndex2tt4.Add(TLKHao_COL_INDEX);lstIndex2tt4.Add(NhomNganhNghe_COL_INDEX);lstIndex2tt4.Add(SPhamGImua_COL_INDEX);
        List<int> lstIndex2tt5 = new List<int>();
        lstIndex2tt5.Add(ThoiGianCTSua_COL_INDEX);lstIndex2tt5.Add(ThoiGianKHao_COL_INDEX);lstIndex2tt5.Add(Thang);
        List<int> lstIndex2tt6 = new List<int>();
        lstIndex2tt6.Add(TenNguoiDTGTCon_COL_INDEX);
        List<int> lstIndex2tt7 = new List<int>();
        lstIndex2tt7.Add(ThoiGianBoSung_COL_INDEX);
        List<int> lstIndex2tt8 = new List<int>();
        lstIndex2tt8.Add(ThueSuat);
        // Positions match the call in AutoBindData_1: lstIndex2tt7 goes third, lstIndex2tt5 fourth
        // and lstIndex2tt6 sixth.
        LockUnLockDongHopDongHoacKy(sheet1, _sheetInfo, STT_COL_INDEX, MST_NDTGT_COL_INDEX, TEN_HANG_COL_INDEX, ThoiGianThuTien_COL_INDEX, lstIndex2tt1, lstIndex2tt2, lstIndex2tt7, lstIndex2tt5, lstIndex2tt3, lstIndex2tt6, lstIndex2tt4, ThoiGianCTSua_COL_INDEX, ThoiGianKHao_COL_INDEX, lstIndex2tt8, DA_THU_TRUOC_COL_INDEX, NhomNganhNghe_COL_INDEX);

        // Same source cell as in AutoBindData_1, read again here so this sheet's check sees the
        // current value.
        string sTenCheckTracHoaDon = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
        Check2HopDongKhongDuocLienTiep(sheet1, _sheetInfo, STT_COL_INDEX, MST_NDTGT_COL_INDEX, TenNguoiDTGTCon_COL_INDEX, sTenCheckTracHoaDon, true);
      }
      catch (Exception exp)
      {
        HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exp);
      }
    }
    public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
    {
      try
      {
      }
      catch (Exception exp)
      {
        HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exp);
      }
    }
    /// <summary>
    /// Refreshing sheet 0 changes nothing; the handler returns without touching the sheet.
    /// </summary>
    public void Refresh_0(FpSpread winFpSpread, int actionType)
    {
      try
      {
      }
      catch (Exception exp)
      {
        HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exp);
      }
    }
    public void Refresh_1(FpSpread winFpSpread, int actionType)
    {
      try
      {
        // This repeats the payment-type check with the declaration and period stored by
        // AutoBindData_0, not with fresh arguments.
        CheckChonLoaiNopThue(winFpSpread, _ToKhaiInfo, _PeriodInfo);
      }
      catch (Exception exp)
      {
        HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exp);
      }
    }
    /// <summary>
    /// Uses the same stored fields as Refresh_1, so a refresh of sheet 1 or of sheet 2 performs the
    /// same check.
    /// </summary>
    public void Refresh_2(FpSpread winFpSpread, int actionType)
    {
      try
      {
        CheckChonLoaiNopThue(winFpSpread, _ToKhaiInfo, _PeriodInfo);
      }
      catch (Exception exp)
      {
        HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exp);
      }
    }
    /// <summary>
    /// Edits on sheets 1 and 2 have no per-edit handling. In this file, their locks are set only by
    /// the binding methods.
    /// </summary>
    public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
    {
    }
    public void CellEditchange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
    {
    }

    /// <summary>
    /// No try block here, so an exception from the conversions or helper calls reaches the caller,
    /// unlike in the binding and refresh methods.
    /// </summary>
    public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
    {
      int[] arrCellIDKyKeKhaiThue = GeneralFunctions.ArrayCellId("F_42");
      int[] arrCellCapTinhPhuongMa = GeneralFunctions.ArrayCellId("I_186");
      // Nếu chọn khai theo PL Dân sự hay Thuế TN        
      if (iRow != khaiTheoPLuatDanSu[1] + 1 && iRow != khaiTheoPLuatDanThue[1] + 1)
        return;

      SheetView sheet1 = winFpSpread.Sheets[0];

      bool bchkKhaiTheoPLuatDanSu = System.Convert.ToBoolean(sheet1.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
      bool bchkKhaiTheoPLuatDanThue = System.Convert.ToBoolean(sheet1.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);

      // Ticking civil law clears the tax-law tick, both in the sheet and in the local flag.
      // Unticking either one leaves the other alone, so both can end up clear.
      if (iRow==khaiTheoPLuatDanSu[1] + 1 && bchkKhaiTheoPLuatDanSu)
      {
        sheet1.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value = false;
        bchkKhaiTheoPLuatDanThue = false;
      }
      // If both ticks share one row, the civil-law branch wins: it clears bchkKhaiTheoPLuatDanThue
      // first, so this branch is skipped.
      if (iRow==khaiTheoPLuatDanThue[1] + 1 && bchkKhaiTheoPLuatDanThue)
      {
        sheet1.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value = false;
        bchkKhaiTheoPLuatDanSu = false;
      }
      string sMa242 = sheet1.Cells[arrCellIDKyKeKhaiThue[1], arrCellIDKyKeKhaiThue[0]].Text;
      string sMa1 = sheet1.Cells[arrCellCapTinhPhuongMa[1], arrCellCapTinhPhuongMa[0]].Text;
      if (bchkKhaiTheoPLuatDanSu)
        LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, true);
      else
        LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, true);

      // The check runs after locking here, the reverse of AutoBindData_0, which checks before
      // locking.
      if (!CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, PeriodInfo))
      {
      }
    }
  }
}
