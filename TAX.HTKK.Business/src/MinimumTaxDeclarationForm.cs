/*
 * Handles the events of a multi-sheet spreadsheet declaration. Sheet 0 is the main form, sheets 1
 * and 2 are the 01-1 and 01-2 appendices, and for type "B" declarations the last two sheets also
 * receive currency data. Load handlers set section locks from the current entries, fill the shared
 * mapCongThuc formula map and set decimal places from the currency code. Cell-change handlers
 * re-run those locks, recompute editable formulas and copy chosen main-sheet values into 01-1.
 * Validation colours the first three tabs and blocks saving when any of them is pink. Cells are
 * found by path in the sheet metadata, which holds one-based template coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using System.IO;


namespace TAX.HTKK.Business
{
    public class MinimumTaxDeclarationForm
    {
        /// <summary>
        /// ColumnLettersToIndex returns one-based indices, so every Cells lookup subtracts 1. colZ
        /// is the duplicate-checked column of tables 1.3.2 and 1.3.3, and it is also the source of
        /// the reference list in both appendix checks; colT is the duplicate-checked column of
        /// 1.3.4.
        /// </summary>
        int colZ = HTKKFile.ColumnLettersToIndex("Z");
        int colT = HTKKFile.ColumnLettersToIndex("T");

        /// <summary>
        /// ArrayCellId results are used as [column, row] and passed to Cells without subtracting 1,
        /// so they are zero-based. cellMaCt9 is always read on sheet 1, while cell_MaDonViTien and
        /// cell_TenDonViTien are read on sheet 0.
        /// </summary>
        int[] cellMaCt9 = GeneralFunctions.ArrayCellId("AA_26");
        int[] cell_TenDonViTien = GeneralFunctions.ArrayCellId("AS_37");
        int[] cell_MaDonViTien = GeneralFunctions.ArrayCellId("DA_37");
        /// <summary>
        /// The 1.1 yes and no checkboxes; resetOtherCheckboxTK adds 1 to their rows and passes them
        /// as one of its exclusive pairs.
        /// </summary>
        int[] cell_1_1_co = GeneralFunctions.ArrayCellId("E_54");
        int[] cell_1_1_khong = GeneralFunctions.ArrayCellId("E_56");

        // muc 1
        string path_1_3_2_co = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.2/thayDoiBCTC_Co";
        /// <summary>
        /// Paths are matched by exact string equality against each cell's Path in the sheet
        /// metadata. When nothing matches, Find returns null and the next CellTemplate access
        /// throws a NullReferenceException. The co/khong pairs are yes/no checkboxes kept exclusive
        /// by resetOtherCheckboxTK, and the 1.3.4 flag decides whether its table is editable.
        /// </summary>
        string path_1_3_2_khong = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.2/thayDoiBCTC_Khong";
        string path_1_3_3_co = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.3/thayDoiBCTC_Co";
        string path_1_3_3_khong = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.3/thayDoiBCTC_Khong";
        string path_1_3_4_a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.4/thayDoi_AnhHuong";

        // muc 2
        string path_2_1_MaQuyDinhGiamTru = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.1/ma_QuyDinhGiamTru";
        /// <summary>
        /// The four 2.1.1 cells. lockUnlock2_1_1 opens every static cell on the row of a, plus the
        /// single cells b, c and d, only when the ma_QuyDinhGiamTru code list holds a code of 4 or
        /// more.
        /// </summary>
        string path_2_1_1_a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.1/TongDoanhThu/nam_TC";
        string path_2_1_1_b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.1/TongDoanhThu/nam_TCLienTruocThu1";
        string path_2_1_1_c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.1/TongDoanhThu/nam_TCLienTruocThu2";
        string path_2_1_1_d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.1/TongDoanhThu/binhQuan_3NamTC";


        /// <summary>
        /// The four 2.1.2 values. checkTKChinh paints all four pink when a code 01 to 03 is present
        /// and every one of them is 0. lockUnlock2_1_2 changes only the static cells on ct1's row.
        /// </summary>
        string pathMuc_2_1_2_ct1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.1.2/tongDoanhThu";
        string pathMuc_2_1_2_ct2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.1.2/loiNhuan_TruocThue";
        string pathMuc_2_1_2_ct3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.1.2/tongThue_DonGianHoa";
        string pathMuc_2_1_2_ct4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.1.2/thueSuatThucTe_DonGianHoa";

        /// <summary>
        /// pathMuc2_2_check is a checkbox read with Convert.ToBoolean. The start and end paths only
        /// supply the first and last row, inclusive, of the 2.2 block that checkTKChinh scans.
        /// </summary>
        string pathMuc2_2_check = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.2/thueSuatThucTe";
        string pathMuc2_2_Start = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.2/DoanhThu_BCTC/nam_TC";
        string pathMuc2_2_End = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.2/ThuNhap_ThueTTTC/binhQuan_3NamTC";

        /// <summary>
        /// Holds the same path as pathMuc_2_1_2_ct4. ThayDoiDonViTien_Tk uses it to keep that rate
        /// cell out of the currency-based decimal change.
        /// </summary>
        string path_Muc_2_1_2_ct4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.1.2/thueSuatThucTe_DonGianHoa";

        /// <summary>
        /// The two 2.3 count cells are also kept out of the decimal change, so they do not gain 4
        /// decimals for a foreign currency.
        /// </summary>
        string pathMuc_2_3_ct4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.3/soQuocGia_ThueTTTC";
        string pathMuc_2_3_ct6 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.3/soQuocGia";

        //muc 3
        string path_3_1_2_1_ct1_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.1.2.1/chiTienLuong";
        /// <summary>
        /// LayGiaTriTKSangPL_01_1 copies giaTriTaiSan to A6 and chiTienLuong to A9 on 01-1. An edit
        /// on the wage row also makes TinhCongThucChoSua_Tk recompute 3.6 item 3.
        /// </summary>
        string path_3_1_2_1_ct2_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.1.2.1/giaTriTaiSan";

        /// <summary>
        /// Each name/code pair is copied to 01-1 together, but only an edit of the name cell
        /// triggers the copy. A7 receives the asset pair and A10 receives the wage pair.
        /// </summary>
        string path_3_1_2_1_ct2_2_ten = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.1.2.1/ten_TyLeGiamTruTaiSan";
        string path_3_1_2_1_ct2_2_ma = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.1.2.1/ma_TyLeGiamTruTaiSan";

        string path_3_1_2_1_ct1_2_ten = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.1.2.1/ten_TyLeGiamTruTienLuong";
        string path_3_1_2_1_ct1_2_ma = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.1.2.1/ma_TyLeGiamTruTienLuong";

        string path_3_2_3_1_ctB = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.3.1/ct_B";

        string path_3_2_3_3_NamChuyenTiep = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.3.3/nam_ChuyenTiep";
        string path_3_2_3_3_Start = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.3.3/Muc_a/khoan_ChuyenTiep";
        string path_3_2_3_3_a_2_ct1_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.3.3/Muc_a/khoan_TaiSanChuyenTiep";
        string path_3_2_3_3_a_2_ct1_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.3.3/Muc_a/khoan_TaiSanTinhLai";
        string path_3_2_3_3_a_2_ct1_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.3.3/Muc_a/khoan_TaiSanPhatSinh";
        string path_3_2_3_3_a_2_ct1_4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.3.3/Muc_a/khoan_TaiSanGhiNhan";

        /// <summary>
        /// An edit on the row of 3.4 item 1 triggers the 3.6 item 3 recomputation, and item 4 is
        /// copied to B1 on 01-1. Item 5 is kept out of the decimal change and is recomputed after
        /// edits to tables 4.1.1 and 4.2.1.
        /// </summary>
        string pathMuc3_4_ct1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.4/thue_ThuNhapHoacLo";
        string pathMuc3_4_ct4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.4/thue_DieuChinh";
        string pathMuc_3_4_ct5 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.4/thue_ThucTe";

        /// <summary>
        /// 3.6 item 1 keeps its own decimals, and item 3 is the recomputation target for edits to
        /// 3.4 and the wage row. Item 4 is copied to C on 01-1.
        /// </summary>
        string pathMuc_3_6_ct1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.6/thueBoSung_TyLe";
        string pathMuc_3_6_ct3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.6/thueBoSung_LoiNhuan";
        string pathMuc_3_6_ct4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.6/thueBoSung_DieuChinh";

        string path_Muc_3_2_3_1_B = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.3.1/ct_B";
        string path_Muc_3_2_3_1_C = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.3.1/ct_C";
        string path_Muc_3_2_3_1_D = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.3.1/ct_D";

        // tablePath
        string tablePath_1_3_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.2/ChiTietDanhSach";
        /// <summary>
        /// Table paths are matched against TablePath. Each table's DataLocationTemplateRowStart is
        /// its first one-based data row and RowsValues.Count is its row count; the checks and
        /// formatters walk the table row by row from these two values.
        /// </summary>
        string tablePath_1_3_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.3/ChiTietDanhSach";
        string tablePath_1_3_4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.4/ChiTietDanhSach";
        string tablePath_2_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.3/ChiTietDanhSach";
        string tablePath_3_1_2_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.1.2.2/ChiTietDanhSach";
        string tablePath_3_1_2_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.1.2.3/ChiTietDanhSach";
        string tablePath_3_2_3_3_b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.3.3/Muc_b/ChiTietDanhSach";
        string tablePath_3_5_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.5.1/ChiTietDanhSach";
        string tablePath_4_1_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.1.1/ChiTietDanhSach";
        string tablePath_4_1_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.1.2/ChiTietDanhSach";
        string tablePath_4_1_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.1.3/ChiTietDanhSach";
        string tablePath_4_1_4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.1.4/ChiTietDanhSach";
        string tablePath_4_2_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.2.1/ChiTietDanhSach";
        string tablePath_4_4_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.4.1/ChiTietDanhSach";
        string tablePath_4_2_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.2.2/ChiTietDanhSach";
        string tablePath_4_2_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.2.3/ChiTietDanhSach";
        string tablePath_4_3_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.3.3/ChiTietDanhSach";

        // phu luc 01-1
        string pathCt10_KhacVnd_Pl_01_1 = "TKhai_01_TNDN_QDMTT/LoaiTienTNDN/tien_KhacVND";
        /// <summary>
        /// The two 01-1 payment-currency checkboxes, which LockUnLock_Pl_01_1 treats as a radio
        /// pair, and the exchange-rate cell whose row that method locks or opens.
        /// </summary>
        string pathCt10_Vnd_Pl_01_1 = "TKhai_01_TNDN_QDMTT/LoaiTienTNDN/tien_VND";
        string pathCt11_TiGia_Pl_01_1 = "TKhai_01_TNDN_QDMTT/ty_GiaQuyDoi";

        int[] cellKhacVND = GeneralFunctions.ArrayCellId("G_29");
        int[] cellA6 = GeneralFunctions.ArrayCellId("O_47");
        /// <summary>
        /// Zero-based cells on sheet 1. ThayDoiDonViTien_Pl_01_1 converts A7, A10, B and B2 to
        /// one-based positions and keeps them out of the decimal change.
        /// </summary>
        int[] cellA7 = GeneralFunctions.ArrayCellId("O_48");
        int[] cellA10 = GeneralFunctions.ArrayCellId("O_51");
        int[] cellB = GeneralFunctions.ArrayCellId("O_52");
        /// <summary>
        /// B1 is the cell that LayGiaTriTKSangPL_01_1 overwrites with the value of the formula cell
        /// at AA_53 after an edit in table 4.2.1 on the main sheet.
        /// </summary>
        int[] cellB1 = GeneralFunctions.ArrayCellId("O_53");
        int[] cellB1Formular = GeneralFunctions.ArrayCellId("AA_53");
        int[] cellB2 = GeneralFunctions.ArrayCellId("O_54");

        /// <summary>
        /// The column-5 total of 01-1 part II; like E, it keeps its own decimals when the currency
        /// changes.
        /// </summary>
        string pathTongCot5_II = "TKhai_01_TNDN_QDMTT/Muc_II/so_ThueTNDN/tong_TyLePhanBo";
        string pathCtA6_Pl_01_1 = "TKhai_01_TNDN_QDMTT/Muc_I/ct_A6";
        string pathMaCtA7_Pl_01_1 = "TKhai_01_TNDN_QDMTT/Muc_I/ct_A7";
        /// <summary>
        /// These two are looked up by exact match like the other paths and are the name targets of
        /// the A7 and A10 copies.
        /// </summary>
        string pathTenCtA7_Pl_01_1 = "path_ct_A7";
        string pathCtA9_Pl_01_1 = "TKhai_01_TNDN_QDMTT/Muc_I/ct_A9";
        string pathTenCtA10_Pl_01_1 = "path_ct_A10";
        string pathMaCtA10_Pl_01_1 = "TKhai_01_TNDN_QDMTT/Muc_I/ct_A10";
        string pathCtB1_Pl_01_1 = "TKhai_01_TNDN_QDMTT/Muc_I/ct_B1";
        string pathCtC_Pl_01_1 = "TKhai_01_TNDN_QDMTT/Muc_I/ct_C";
        string pathCtD_Pl_01_1 = "TKhai_01_TNDN_QDMTT/Muc_I/ct_D";
        string pathCtE_Pl_01_1 = "TKhai_01_TNDN_QDMTT/Muc_I/ct_E";

        // phu luc 01-1, 01-2 tablePath
        string tablePath_Pl_01_1 = "TKhai_01_TNDN_QDMTT/Muc_II/so_ThueTNDN/ChiTiet";
        /// <summary>
        /// The detail tables of the two appendices. checkPL_01_1 and checkPL_01_2 require each
        /// non-empty column E entry in them to appear among the column Z entries of table 1.3.2 on
        /// the main sheet.
        /// </summary>
        string tablePath_Pl_01_2 = "TKhai_01_TM/ChiTiet";

        /// <summary>
        /// Formula map shared by every recomputation method. It starts empty and is replaced in
        /// AutoBindData_0, so any recomputation that runs before that load works with an empty
        /// list.
        /// </summary>
        List<MapCongThuc> mapCongThuc = new List<MapCongThuc>();

        /// <summary>
        /// Load handler for sheet 0. The generic lock pass runs first so that the section methods
        /// after it can override it with locks based on the values now in the sheet. The formula
        /// map and decimal formats come next, and a type "B" declaration finally locks the currency
        /// name.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // SheetInfos and Sheets are paired by index throughout this class, so the metadata
                // at index n describes grid sheet n.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];

                GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                lockUnlockTable_1_3_4(sView, sInfo);
                lockUnlock2_1_1(sView, sInfo);
                lockUnlock2_1_2(sView, sInfo);
                lockUnlock3_2_3_3(sView, sInfo,PeriodInfo);
                lockUnlockTable_3_2_3_3_b(sView,sInfo, PeriodInfo);

                mapCongThuc = GeneralFunctions.MapCongThucChoSua(PeriodInfo.menuID);

                // Decimal places follow the currency code as loaded, so a declaration reopened
                // with a foreign currency gets 4 decimals before any edit.
                ThayDoiDonViTien_Tk(sView, sInfo);
                if(PeriodInfo.LoaiToKhai == "B")
                {
                    // Declarations of type "B" lock the currency name cell.
                    GeneralFunctions.LockUnLockCol(sView, cell_TenDonViTien[1] + 1, cell_TenDonViTien[0] + 1, true, false);
                }
                
            }
            catch (Exception ex)
            {
                // A failing step ends the whole load: the later locks and formats are not applied,
                // and the exception is only logged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// These three paths are looked up on sheet 1. pathTongHopKhbs is also the MCTPath key
        /// whose label and caption AutoBindData_1 rewrites.
        /// </summary>
        string pathTongHopKhbs = "path_tong_hop_khbs";
        string pathTenDonViTienKhbs = "path_ten_don_vi_tien_khbs";
        string pathMaDonViTienKhbs = "path_ma_don_vi_tien_khbs";
        /// <summary>
        /// Path of item 3b on the second-last sheet; AutoBindData_4 sets its decimals.
        /// </summary>
        string pathKhbs_A_I_3_b = "PL01_KHBS/Muc_A/Muc_I/Muc_3/ct3b";
        /// <summary>
        /// Load handler for sheet 1. It formats and locks 01-1 from the main sheet's currency,
        /// then, for type "B", locks both payment checkboxes and relabels the summary row in the
        /// mapping for this menu.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                ThayDoiDonViTien_Pl_01_1(winFpSpread, ToKhaiInfo);
                LockUnLock_Pl_01_1(winFpSpread, ToKhaiInfo);

                // These lookups are not null-checked, so a missing path throws here and ends the
                // handler through the catch.
                HTKKCMCCellInfo cellKhacVnd = sInfo.StaticCells.Find(x => x.Path == pathCt10_KhacVnd_Pl_01_1);
                HTKKCMCCellInfo cellVnd = sInfo.StaticCells.Find(x => x.Path == pathCt10_Vnd_Pl_01_1);
                string maDvt = sView.Cells[cellMaCt9[1], cellMaCt9[0]].Text;
                // Reads the tien_VND box; Convert.ToBoolean turns an empty (null) value into
                // false.
                bool tien2Vnd = Convert.ToBoolean(sView.Cells[cellVnd.CellTemplate.RowIndex - 1, cellVnd.CellTemplate.ColIndex - 1].Value);
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    // This runs after LockUnLock_Pl_01_1, which opens the boxes for a foreign
                    // currency. Swapping the two would leave the boxes editable for type "B".
                    GeneralFunctions.LockUnLockCol(sView, cellKhacVnd.CellTemplate.RowIndex, cellKhacVnd.CellTemplate.ColIndex, true, false);
                    GeneralFunctions.LockUnLockCol(sView, cellVnd.CellTemplate.RowIndex, cellVnd.CellTemplate.ColIndex, true, false);
                }

                // load giá trị cho tờ tổng hợp khbs
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    // For type "B", a foreign currency with VND payment labels the summary row
                    // (E); every other case labels it (D).
                    if (maDvt != "VND" && tien2Vnd)
                    {
                        // Example: code "USD" on sheet 1 with the tien_VND box ticked gives the
                        // label (E). Code "VND", or "USD" without the tick, gives (D).
                        GeneralFunctions.UpdateFileMapMctKhbs(PeriodInfo.menuID, "MCTPath", pathTongHopKhbs, "MCT", "(E)");
                        GeneralFunctions.UpdateFileMapMctKhbs(PeriodInfo.menuID, "MCTPath", pathTongHopKhbs, "Caption", "Tổng số thuế bổ sung của đơn vị hợp thành theo đồng Việt Nam trong trường hợp khai Tờ khai thông tin bằng đồng ngoại tệ và lựa chọn khai Tờ khai thuế TNDN bổ sung, nộp thuế TNDN bổ sung bằng đồng Việt Nam (nếu có)");
                    }
                    else
                    {
                        GeneralFunctions.UpdateFileMapMctKhbs(PeriodInfo.menuID, "MCTPath", pathTongHopKhbs, "MCT", "(D)");
                        GeneralFunctions.UpdateFileMapMctKhbs(PeriodInfo.menuID, "MCTPath", pathTongHopKhbs, "Caption", "Tổng số thuế bổ sung của đơn vị hợp thành tại Việt Nam (D = A x B + C)");
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        

        /// <summary>
        /// Load handler for sheet 2; it only applies the currency-based decimals to the 01-2 detail
        /// table.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                ThayDoiDonViTien_Pl_01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Load handler for the last sheet, with positions counted from the end of SheetInfos. For
        /// type "B" it formats item 3b on the second-last sheet from the unit code on sheet 1, then
        /// copies sheet 1's currency name onto the last two sheets.
        /// </summary>
        public void AutoBindData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                //load giá trị cho KHTSCNQTN
                SheetView sView1 = winFpSpread.Sheets[1] ;
                HTKKCMCSheetInfo sInfo1 = ToKhaiInfo.SheetInfos[1];

                // Example: with five SheetInfos entries, the last sheet is index 4 and the
                // second-last is index 3.
                int indexKHTSCNQTN = ToKhaiInfo.SheetInfos.Count - 1;
                SheetView sView = winFpSpread.Sheets[indexKHTSCNQTN];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[indexKHTSCNQTN];

                //load khbs
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    // The second-last sheet is used for the type "B" declaration; its 3b cell gets
                    // 0 decimals for VND and 2 otherwise.
                    int index = ToKhaiInfo.SheetInfos.Count - 2;
                    SheetView sView2 = winFpSpread.Sheets[index];
                    HTKKCMCSheetInfo sInfo2 = ToKhaiInfo.SheetInfos[index];

                    if (PeriodInfo.LoaiToKhai == "B")
                    {
                        HTKKCMCCellInfo cell = sInfo2.StaticCells.Find(x => x.Path == pathKhbs_A_I_3_b);
                        HTKKCMCCellInfo cell1 = sInfo1.StaticCells.Find(x => x.Path == pathMaDonViTienKhbs);

                        // The unit comes from sheet 1's KHBS code cell, not from the main sheet's
                        // currency code.
                        string unit = sView1.Cells[cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1].Text;
                        // The cell must carry a NumberCellType; otherwise the cast throws and the
                        // name copy below is skipped.
                        NumberCellType format = (NumberCellType)sView2.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].CellType;
                        if (unit == "VND")
                        {
                            format.DecimalPlaces = 0;
                        }
                        else
                        {
                            format.DecimalPlaces = 2;
                        }

                        sView2.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].CellType = format;
                    }

                    // Zero-based positions: BQ_39 is on the last sheet and AA_37 is on the
                    // second-last.
                    int[] cell3 = GeneralFunctions.ArrayCellId("BQ_39");
                    int[] cell4 = GeneralFunctions.ArrayCellId("AA_37");
                    HTKKCMCCellInfo cell2 = sInfo1.StaticCells.Find(x => x.Path == pathTenDonViTienKhbs);
                    string name = sView1.Cells[cell2.CellTemplate.RowIndex - 1, cell2.CellTemplate.ColIndex - 1].Text;

                    // The currency name from 01-1 is copied to both the last sheet and the
                    // second-last sheet.
                    sView.Cells[cell3[1], cell3[0]].Value = name;
                    sView2.Cells[cell4[1], cell4[0]].Value = name;
                }
                


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Change handler for sheet 0; iRow and iCol are one-based and are compared with template
        /// coordinates. Each block re-runs only the rules tied to the edited row, then the formula
        /// recomputation and the 01-1 copy run for every edit.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCCellInfo cellMaGiamTru = sInfo.StaticCells.Find(x => x.Path == path_2_1_MaQuyDinhGiamTru);
                HTKKCMCCellInfo cellMuc2_2_start = sInfo.StaticCells.Find(x => x.Path == path_3_2_3_3_NamChuyenTiep);

                // Matching is by row alone, so an edit in any column of the deduction code row
                // re-runs both 2.1 locks, which read the same code cell.
                if (iRow == cellMaGiamTru.CellTemplate.RowIndex)
                {
                    lockUnlock2_1_1(sView, sInfo);
                    lockUnlock2_1_2(sView, sInfo);
                }
                if(iRow == cellMuc2_2_start.CellTemplate.RowIndex)
                {
                    // A change of the year re-runs the static-row lock and the table lock
                    // together, so the two stay consistent.
                    lockUnlock3_2_3_3(sView, sInfo,PeriodInfo);
                    lockUnlockTable_3_2_3_3_b(sView, sInfo,PeriodInfo);
                }
                // The currency code cell is zero-based, so +1 matches the one-based iRow; changing
                // it re-formats all three sheets and re-applies the 01-1 locks.
                if(iRow == cell_MaDonViTien[1] + 1)
                {
                    // The main sheet is reformatted first, then both appendices from the same
                    // main-sheet code. LockUnLock_Pl_01_1 then uses the new code to force or free
                    // the payment boxes.
                    ThayDoiDonViTien_Tk(sView, sInfo);
                    ThayDoiDonViTien_Pl_01_1(winFpSpread, ToKhaiInfo);
                    ThayDoiDonViTien_Pl_01_2(winFpSpread, ToKhaiInfo);
                    LockUnLock_Pl_01_1(winFpSpread, ToKhaiInfo);
                }
                // Formula recalculation runs before values are copied to 01-1, so the copy picks
                // up recomputed cells.
                TinhCongThucChoSua_Tk(sView, sInfo,(int)iRow,(int) iCol);

                // Runs for every edit; the method itself checks the row and column to decide
                // whether anything is copied.
                LayGiaTriTKSangPL_01_1(winFpSpread, ToKhaiInfo, (int)iRow, (int)iCol);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Change handler for sheet 1; it only recomputes the 01-1 formulas and column R.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                SheetView sView = winFpSpread.Sheets[1];
                TinhCongThucChoSua_Pl01_1(sView, sInfo, (int)iRow, (int)iCol);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Change handler for sheet 2; a recomputation happens only when the edit is in column T or
        /// X.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                SheetView sView = winFpSpread.Sheets[2];
                TinhCongThucChoSua_Pl01_2(sView, sInfo, (int)iRow, (int)iCol);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void SheetTabChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex)
        {

        }

        /// <summary>
        /// Runs the three sheet checks. Each starts from the level levelWarning holds for its sheet
        /// index (0, 1 or 2) and paints its own tab. Example: a preset level 1 for sheet 2 with no
        /// error found leaves that tab yellow, and the save still goes through.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL_01_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL_01_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // Saving is blocked when any of the first three tabs was coloured pink by the checks
            // above; the checks must run first.
            if (winFpSpread.TabStrip[0].BackColor == Color.Pink) return false;
            if (winFpSpread.TabStrip[1].BackColor == Color.Pink) return false;
            if (winFpSpread.TabStrip[2].BackColor == Color.Pink) return false;
            return true;
        }

        #region Function
        /// <summary>
        /// Main-sheet check covering three rules: no duplicates in the key columns of tables 1.3.2
        /// to 1.3.4, data in 2.1.2 for codes 01 to 03, and data in 2.2 when its flag is ticked.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int maxLevel = 0;
                // TryGetValue sets maxLevel to 0 when the key is absent.
                levelWarning.TryGetValue(0, out maxLevel);
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Messages are read from cells of the sheet template. mess2 goes with the
                // duplicate checks, mess3 with 2.1.2 and mess4 with 2.2.
                string mess = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_61"));
                string mess1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_65"));
                string mess2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_66"));
                string mess3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_110"));

                string mess4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36"));

                HTKKCMCCellInfo cellMaGiamTru = sInfo.StaticCells.Find(x => x.Path == path_2_1_MaQuyDinhGiamTru);
                string maGiamTru = sView.Cells[cellMaGiamTru.CellTemplate.RowIndex - 1, cellMaGiamTru.CellTemplate.ColIndex - 1].Text;

                HTKKCMCTableInfo table_1_3_2 = sInfo.Tables.Find(x => x.TablePath == tablePath_1_3_2);
                // A later nonzero level overwrites maxLevel, so a 1 can replace an earlier 2 from
                // the same pass.
                int levelCheckLaiTaiSanCoDinh = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, table_1_3_2, colZ, mess2, false,-1);
                if (levelCheckLaiTaiSanCoDinh > 0) maxLevel = levelCheckLaiTaiSanCoDinh;

                HTKKCMCTableInfo table_1_3_3 = sInfo.Tables.Find(x => x.TablePath == tablePath_1_3_3);
                int levelCheckLaiTaiSanKHCQNVT = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, table_1_3_3, colZ, mess2, false,-1);
                if (levelCheckLaiTaiSanKHCQNVT > 0) maxLevel = levelCheckLaiTaiSanKHCQNVT;

                HTKKCMCTableInfo table_1_3_4 = sInfo.Tables.Find(x => x.TablePath == tablePath_1_3_4);
                int levelCheckTaiKhoanNganHang = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sView, table_1_3_4, colT, mess2, false,-1);
                if (levelCheckTaiKhoanNganHang > 0) maxLevel = levelCheckTaiKhoanNganHang;

                HTKKCMCCellInfo cellMuc1_tinhBanGia = sInfo.StaticCells.Find(x => x.Path == pathMuc_2_1_2_ct1);
                HTKKCMCCellInfo cellMuc1_tongThue = sInfo.StaticCells.Find(x => x.Path == pathMuc_2_1_2_ct2);
                HTKKCMCCellInfo cellMuc1_tongThue_bang_2 = sInfo.StaticCells.Find(x => x.Path == pathMuc_2_1_2_ct3);
                HTKKCMCCellInfo cellMuc1_thueSuatThue = sInfo.StaticCells.Find(x => x.Path == pathMuc_2_1_2_ct4);

                double tinhBanGia = Convert.ToDouble(sView.Cells[cellMuc1_tinhBanGia.CellTemplate.RowIndex - 1, cellMuc1_tinhBanGia.CellTemplate.ColIndex - 1].Value);
                double tongThue = Convert.ToDouble(sView.Cells[cellMuc1_tongThue.CellTemplate.RowIndex - 1, cellMuc1_tongThue.CellTemplate.ColIndex - 1].Value);
                double tongThue_bang_2 = Convert.ToDouble(sView.Cells[cellMuc1_tongThue_bang_2.CellTemplate.RowIndex - 1, cellMuc1_tongThue_bang_2.CellTemplate.ColIndex - 1].Value);
                double thueSuatThue = Convert.ToDouble(sView.Cells[cellMuc1_thueSuatThue.CellTemplate.RowIndex - 1, cellMuc1_thueSuatThue.CellTemplate.ColIndex - 1].Value);

                // reset trang thai warning
                HTKKFile.RemoveValidate(sView, cellMuc1_tinhBanGia.CellTemplate.RowIndex - 1, cellMuc1_tinhBanGia.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, cellMuc1_tongThue.CellTemplate.RowIndex - 1, cellMuc1_tongThue.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, cellMuc1_tongThue_bang_2.CellTemplate.RowIndex - 1, cellMuc1_tongThue_bang_2.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, cellMuc1_thueSuatThue.CellTemplate.RowIndex - 1, cellMuc1_thueSuatThue.CellTemplate.ColIndex - 1, false);
                // Codes 01 to 03 require 2.1.2 to hold data; if all four values are 0 each is
                // marked as an error. The match is by substring, so "01" anywhere in the text
                // counts.
                if ((maGiamTru.IndexOf("01") >= 0 || maGiamTru.IndexOf("02") >= 0 || maGiamTru.IndexOf("03") >= 0) && tinhBanGia == 0 && tongThue == 0 && tongThue_bang_2 == 0 && thueSuatThue == 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellMuc1_tinhBanGia.CellTemplate.RowIndex - 1, cellMuc1_tinhBanGia.CellTemplate.ColIndex - 1, mess3, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cellMuc1_tongThue.CellTemplate.RowIndex - 1, cellMuc1_tongThue.CellTemplate.ColIndex - 1, mess3, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cellMuc1_tongThue_bang_2.CellTemplate.RowIndex - 1, cellMuc1_tongThue_bang_2.CellTemplate.ColIndex - 1, mess3, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cellMuc1_thueSuatThue.CellTemplate.RowIndex - 1, cellMuc1_thueSuatThue.CellTemplate.ColIndex - 1, mess3, 0);
                    maxLevel = 2;
                }

                HTKKCMCCellInfo cellCheckExist = sInfo.StaticCells.Find(x => x.Path == pathMuc2_2_check);

                HTKKCMCCellInfo cellMuc2_2_Start = sInfo.StaticCells.Find(x => x.Path == pathMuc2_2_Start);
                HTKKCMCCellInfo cellMuc2_2_End = sInfo.StaticCells.Find(x => x.Path == pathMuc2_2_End);
                // When the 2.2 flag is ticked, every static cell between the 2.2 start and end
                // rows is marked as an error if all are zero; one nonzero value clears the check.
                bool isExist = Convert.ToBoolean(sView.Cells[cellCheckExist.CellTemplate.RowIndex - 1, cellCheckExist.CellTemplate.ColIndex - 1].Value);
                // Selection is by row only, so every static cell on the 2.2 rows joins the check,
                // whatever its control type.
                List<HTKKCMCCellInfo> list2_2 = sInfo.StaticCells.FindAll(x => x.CellTemplate.RowIndex >= cellMuc2_2_Start.CellTemplate.RowIndex && x.CellTemplate.RowIndex <= cellMuc2_2_End.CellTemplate.RowIndex);
                HTKKCMCCellInfo cellCheck1CotOkTl;
                // Earlier marks are removed from all 2.2 cells before rechecking so that corrected
                // values do not stay pink.
                foreach (HTKKCMCCellInfo tmp in list2_2)
                {
                    cellCheck1CotOkTl = tmp;
                    HTKKFile.RemoveValidate(sView, cellCheck1CotOkTl.CellTemplate.RowIndex - 1, cellCheck1CotOkTl.CellTemplate.ColIndex - 1, false);
                }
                if (isExist)
                {
                    // Example: three cells holding 0, 0 and 5 leave nothing marked. Three zeros
                    // paint all three cells pink and raise the level to 2.
                    bool isOK = true;
                    foreach (HTKKCMCCellInfo tmp in list2_2)
                    {
                        cellCheck1CotOkTl = tmp;
                        double value = Convert.ToDouble(sView.Cells[cellCheck1CotOkTl.CellTemplate.RowIndex - 1, cellCheck1CotOkTl.CellTemplate.ColIndex - 1].Value);
                        if (value != 0)
                        {
                            isOK = false;
                            break;
                        }
                    }
                    if (isOK)
                    {
                        foreach (HTKKCMCCellInfo tmp in list2_2)
                        {
                            cellCheck1CotOkTl = tmp;
                            HTKKFile.SetNodeBackGroundPink(sView, cellCheck1CotOkTl.CellTemplate.RowIndex - 1, cellCheck1CotOkTl.CellTemplate.ColIndex - 1, mess4, 0);
                            maxLevel = 2;
                        }
                    }
                }

                // Tab colour reflects the worst level found: pink for an error, yellow for a
                // warning, white otherwise.
                if (maxLevel == 2)
                {
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                }
                else if (maxLevel == 1)
                {
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                }
                else
                {
                 sView.FpSpread.TabStrip[0].BackColor = Color.White;
                }
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks appendix 01-1 against table 1.3.2 of the main sheet and paints tab 1. The
        /// starting level comes from levelWarning key 1, and this method can only raise it to 2.
        /// </summary>
        private void checkPL_01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int maxLevel = 0;
                levelWarning.TryGetValue(1, out maxLevel);
                int colE = HTKKFile.ColumnLettersToIndex("E");

                HTKKCMCSheetInfo sInfoK1 = ToKhaiInfo.SheetInfos[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                SheetView sViewK1 = winFpSpread.Sheets[0];
                SheetView sView = winFpSpread.Sheets[1];

                string mess16 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_84"));

                HTKKCMCTableInfo table1 = sInfo.Tables.Find(x => x.TablePath == tablePath_Pl_01_1);
                HTKKCMCTableInfo table2 = sInfoK1.Tables.Find(x => x.TablePath == tablePath_1_3_2);

                int table2RowStart = table2.Location.DataLocationTemplateRowStart;

                List<string> list = new List<string>();
                // Collects the non-empty column Z values of table 1.3.2 on the main sheet; every
                // non-empty column E entry in the appendix table must appear in this list.
                for(int i = 0; i < table2.RowsValues.Count; i++)
                {
                    // Row i of a table is sheet row DataLocationTemplateRowStart + i (one-based),
                    // hence the -1. Text is compared, so the displayed value is what has to match.
                    string val = sViewK1.Cells[table2RowStart + i - 1, colZ - 1].Text;
                    if (!string.IsNullOrEmpty(val)) 
                    {
                        list.Add(val);
                    }
                }
                
                int table1RowStart = table1.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table1.RowsValues.Count; i++)
                {

                    string val = sView.Cells[table1RowStart + i - 1, colE - 1].Text;
                    if (!string.IsNullOrEmpty(val))
                    {
                        // When 1.3.2 has no entries, every non-empty appendix row is an error.
                        if (list.Count == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, table1RowStart + i - 1, colE - 1, mess16, 0);
                            maxLevel = 2;
                        }
                        else
                        {
                            // The comparison is exact and case-sensitive on the displayed text:
                            // "A01" in 1.3.2 does not match "a01" or "A01 " here.
                            if (!list.Contains(val))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, table1RowStart + i - 1, colE - 1, mess16, 0);
                                maxLevel = 2;
                            }
                        }

                    }
                }
                if (maxLevel == 2)
                {
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                }
                else if (maxLevel == 1)
                {
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                }
                else
                {
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
                }
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Applies the same rule as checkPL_01_1 to the 01-2 detail table on sheet 2, with its
        /// message taken from E_103 and its tab at index 2.
        /// </summary>
        private void checkPL_01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int maxLevel = 0;
                levelWarning.TryGetValue(2, out maxLevel);
                int colE = HTKKFile.ColumnLettersToIndex("E");

                HTKKCMCSheetInfo sInfoK1 = ToKhaiInfo.SheetInfos[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];

                SheetView sViewK1 = winFpSpread.Sheets[0];
                SheetView sView = winFpSpread.Sheets[2];

                string mess16 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_103"));

                HTKKCMCTableInfo table1 = sInfo.Tables.Find(x => x.TablePath == tablePath_Pl_01_2);
                HTKKCMCTableInfo table2 = sInfoK1.Tables.Find(x => x.TablePath == tablePath_1_3_2);

                int table2RowStart = table2.Location.DataLocationTemplateRowStart;

                List<string> list = new List<string>();
                // The reference list is rebuilt from the main sheet on each call, so edits to
                // 1.3.2 take effect at the next validation.
                for (int i = 0; i < table2.RowsValues.Count; i++)
                {
                    string val = sViewK1.Cells[table2RowStart + i - 1, colZ - 1].Text;
                    if (!string.IsNullOrEmpty(val))
                    {
                        list.Add(val);
                    }
                }

                int table1RowStart = table1.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table1.RowsValues.Count; i++)
                {

                    string val = sView.Cells[table1RowStart + i - 1, colE - 1].Text;
                    if (!string.IsNullOrEmpty(val))
                    {
                        if (list.Count == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, table1RowStart + i - 1, colE - 1, mess16, 0);
                            maxLevel = 2;
                        }
                        else
                        {
                            if (!list.Contains(val))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, table1RowStart + i - 1, colE - 1, mess16, 0);
                                maxLevel = 2;
                            }
                        }

                    }
                }
                if (maxLevel == 2)
                {
                    sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                }
                else if (maxLevel == 1)
                {
                    sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                }
                else
                {
                    sView.FpSpread.TabStrip[2].BackColor = Color.White;
                }
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Kiem tra table 1 hang (truong hợp check kiểu combobox or checkbox)
        //Return:
        //0: ok
        //1: warning
        //2: error
        public int checkValidateTable1ColOk(SheetView sView, HTKKCMCTableInfo table, List<int> colsCheck, string mess)
        {
            // Marks a row as an error when every checked column still equals its template
            // DefaultValue; the method returns 0 or 2. Example: with defaults "0", a row whose two
            // checked cells are both 0 is painted pink and returns 2, while a 5 in either cell
            // lets the row pass.
            int maxLevelWarning = 0;
            int dataRowStart = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                bool isOk = true;
                foreach (HTKKCMCTableCellInfo cellInfo in table.RowsInfo.Cells)
                {
                    try
                    {
                        // colsCheck holds one-based column indices, as ColumnLettersToIndex
                        // returns them.
                        if (colsCheck.Contains(cellInfo.CellTemplate.ColIndex))
                        {
                            HTKKFile.RemoveValidate(sView, dataRowStart + i - 1, cellInfo.CellTemplate.ColIndex - 1, false);
                            // Control type "16" is numeric and compared as a double; other types
                            // compare the cell text.
                            if (cellInfo.Controltype == "16")
                            {
                                double values = Convert.ToDouble(sView.Cells[dataRowStart + i - 1, cellInfo.CellTemplate.ColIndex - 1].Value);
                                if (values != Convert.ToDouble(cellInfo.DefaultValue))
                                {
                                    isOk = false;
                                }
                            }else
                            {
                                string values = sView.Cells[dataRowStart + i - 1, cellInfo.CellTemplate.ColIndex - 1].Text;
                                if (values != cellInfo.DefaultValue)
                                {
                                    isOk = false;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A cell that throws is logged but leaves isOk unchanged, so it counts as
                        // matching its default.
                        HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                    }
                }

                if (isOk)
                {
                    foreach (HTKKCMCTableCellInfo cellInfo in table.RowsInfo.Cells)
                    {
                        if (colsCheck.Contains(cellInfo.CellTemplate.ColIndex))
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i - 1, cellInfo.CellTemplate.ColIndex - 1, mess, 0);
                    }
                    maxLevelWarning = 2;
                }
            }
            return maxLevelWarning;
        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        #region Muc 1
        /// <summary>
        /// Button handler for sheet 0; adding 1 to the active cell gives the one-based coordinates
        /// the helpers compare with templates.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];

                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex + 1;
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex + 1;
                // Row 20 opens the attached schedule workbook.
                if (iRow == 20) GeneralFunctions.ShowBangKe("Bang_Ke_01_TKTT_QDMTT.xls");

                HTKKCMCCellInfo cellCheck = sInfo.StaticCells.Find(x => x.Path == path_1_3_4_a);
                // The checkbox reset runs before the 1.3.4 lock, so lockUnlockTable_1_3_4 reads
                // the box state that the reset leaves behind.
                resetOtherCheckboxTK(sView, sInfo, iRow, iCol);
                if (iRow == cellCheck.CellTemplate.RowIndex)
                    lockUnlockTable_1_3_4(sView, sInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Muc3
        /// <summary>
        /// Button handler for sheet 1; it re-applies the payment checkbox and rate locks, using the
        /// active cell as the clicked position.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                LockUnLock_Pl_01_1(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #endregion

        #region Load ToKhai PLTKS
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion



        /// <summary>
        /// Keeps yes/no checkboxes exclusive. A click on any of the seven checkbox rows runs the
        /// reset for all four groups, and each call receives the clicked row and column.
        /// </summary>
        public void resetOtherCheckboxTK(SheetView sView, HTKKCMCSheetInfo sInfo, int iRowClick, int iColClick)
        {
            HTKKCMCCellInfo cellCo = sInfo.StaticCells.Find(x => x.Path == path_1_3_2_co);
            HTKKCMCCellInfo cellKhong = sInfo.StaticCells.Find(x => x.Path == path_1_3_2_khong);
            HTKKCMCCellInfo cellCo_1_3_3 = sInfo.StaticCells.Find(x => x.Path == path_1_3_3_co);
            HTKKCMCCellInfo cellKhong_1_3_3 = sInfo.StaticCells.Find(x => x.Path == path_1_3_3_khong);
            HTKKCMCCellInfo cell1_3_4_a = sInfo.StaticCells.Find(x => x.Path == path_1_3_4_a);
            if (iRowClick == cell_1_1_co[1] + 1 || iRowClick == cell_1_1_khong[1] + 1 || iRowClick == cellCo.CellTemplate.RowIndex || iRowClick == cellKhong.CellTemplate.RowIndex || iRowClick == cellCo_1_3_3.CellTemplate.RowIndex || iRowClick == cellKhong_1_3_3.CellTemplate.RowIndex || iRowClick == cell1_3_4_a.CellTemplate.RowIndex)
            {
                GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cell_1_1_co[1] + 1, cell_1_1_khong[1] + 1, iRowClick, iColClick);
                GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cellCo.CellTemplate.RowIndex, cellKhong.CellTemplate.RowIndex, iRowClick, iColClick);
                GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cellCo_1_3_3.CellTemplate.RowIndex, cellKhong_1_3_3.CellTemplate.RowIndex, iRowClick, iColClick);
                // 1.3.4 passes the same row twice because it has only one checkbox.
                GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cell1_3_4_a.CellTemplate.RowIndex, cell1_3_4_a.CellTemplate.RowIndex, iRowClick, iColClick);
            }


            // muc 4.3.3
            HTKKCMCTableInfo table4_3_3 = sInfo.Tables.Find(x => x.TablePath == tablePath_4_3_3);
            // The range upper bound is startIndex + Count, one row past the last data row.
            int startIndex = table4_3_3.Location.DataLocationTemplateRowStart;
            // A click inside table 4.3.3 makes AO and BC exclusive on that row.
            if (iRowClick >= startIndex && iRowClick <= startIndex + table4_3_3.RowsValues.Count)
            {
                List<int> colsChange = new List<int>();
                colsChange.Add(HTKKFile.ColumnLettersToIndex("AO"));
                colsChange.Add(HTKKFile.ColumnLettersToIndex("BC"));
                GeneralFunctions.resetOtherCheckboxDinamic(sView, sInfo, iRowClick, iColClick, colsChange);
            }
        }
        // khoa mo b table 1.3.4
        public void lockUnlockTable_1_3_4(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            HTKKCMCCellInfo cell = sInfo.StaticCells.Find(x => x.Path == path_1_3_4_a);
            HTKKCMCTableInfo table = sInfo.Tables.Find(x => x.TablePath == tablePath_1_3_4);
            bool isTN = Convert.ToBoolean(sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Value);
            // 1.3.4 is locked, and presumably cleared, unless its checkbox is ticked.
            if (!isTN)
            {
                GeneralFunctions.LockUnLockColsInTable(sView, table, GeneralFunctions.getAllColumnsInTable(table), true, true, false);
            }
            else
            {
                GeneralFunctions.LockUnLockColsInTable(sView, table, GeneralFunctions.getAllColumnsInTable(table), false, false, false);
            }
        }
        // khoa mo b 2_1_1
        public void lockUnlock2_1_1(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Opens or locks 2.1.1 from the deduction code list. lockUnlockMultiCellsStatic gets
            // the row of a as both first and last row, so all static cells on that row change,
            // while b, c and d change one cell each.
            HTKKCMCCellInfo cellMaGiamTru = sInfo.StaticCells.Find(x => x.Path == path_2_1_MaQuyDinhGiamTru);
            HTKKCMCCellInfo cellA = sInfo.StaticCells.Find(x => x.Path == path_2_1_1_a);
            HTKKCMCCellInfo cellB = sInfo.StaticCells.Find(x => x.Path == path_2_1_1_b);
            HTKKCMCCellInfo cellC = sInfo.StaticCells.Find(x => x.Path == path_2_1_1_c);
            HTKKCMCCellInfo cellD = sInfo.StaticCells.Find(x => x.Path == path_2_1_1_d);
            // Empty text splits into one empty part, which the loop skips, so no code qualifies
            // and the cells are locked.
            string maGiamTru = sView.Cells[cellMaGiamTru.CellTemplate.RowIndex - 1, cellMaGiamTru.CellTemplate.ColIndex - 1].Text;
            maGiamTru = maGiamTru.Replace("GTTN_", "");
            string[] mangMa = maGiamTru.Split(new string[] { ";" }, StringSplitOptions.None);
            bool checkDoanhThu = false;
            foreach (string ma in mangMa)
            {
                // Codes in the deduction list are split on ";" after "GTTN_" is removed; any code
                // of 4 or more unlocks the revenue cells of 2.1.1. Example: "GTTN_01;GTTN_05"
                // gives 01 and 05, and 05 unlocks. A part that is not a number throws here.
                if (!string.IsNullOrEmpty(ma) && Convert.ToInt32(ma) >= 4)
                {
                    checkDoanhThu = true;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(maGiamTru) && checkDoanhThu)
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellA.CellTemplate.RowIndex, cellA.CellTemplate.RowIndex, false, false);
                GeneralFunctions.LockUnLockCol(sView, cellB.CellTemplate.RowIndex, cellB.CellTemplate.ColIndex, false, false);
                GeneralFunctions.LockUnLockCol(sView, cellC.CellTemplate.RowIndex, cellC.CellTemplate.ColIndex, false, false);
                GeneralFunctions.LockUnLockCol(sView, cellD.CellTemplate.RowIndex, cellD.CellTemplate.ColIndex, false, false);
            }
            else
            {
                // With no qualifying code the cells are locked and, by the second true, presumably
                // cleared.
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellA.CellTemplate.RowIndex, cellA.CellTemplate.RowIndex, true, true);
                GeneralFunctions.LockUnLockCol(sView, cellB.CellTemplate.RowIndex, cellB.CellTemplate.ColIndex, true, true);
                GeneralFunctions.LockUnLockCol(sView, cellC.CellTemplate.RowIndex, cellC.CellTemplate.ColIndex, true, true);
                GeneralFunctions.LockUnLockCol(sView, cellD.CellTemplate.RowIndex, cellD.CellTemplate.ColIndex, true, true);
            }
        }
        // khoa mo b 2_1_2
        public void lockUnlock2_1_2(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Opens or locks the static cells on the row of 2.1.2 item 1. Example:
            // "GTTN_02;GTTN_05" unlocks 2.1.2 through 02 and 2.1.1 through 05.
            HTKKCMCCellInfo cellMaGiamTru = sInfo.StaticCells.Find(x => x.Path == path_2_1_MaQuyDinhGiamTru);

            HTKKCMCCellInfo cellA = sInfo.StaticCells.Find(x => x.Path == pathMuc_2_1_2_ct1);

            string maGiamTru = sView.Cells[cellMaGiamTru.CellTemplate.RowIndex - 1, cellMaGiamTru.CellTemplate.ColIndex - 1].Text;
            maGiamTru = maGiamTru.Replace("GTTN_", "");
            string[] mangMa = maGiamTru.Split(new string[] { ";" }, StringSplitOptions.None);
            bool checkDoanhThu = false;
            foreach (string ma in mangMa)
            {
                // The mirror rule of 2.1.1: any code below 4 unlocks 2.1.2, so a list with codes
                // on both sides unlocks both.
                if (!string.IsNullOrEmpty(ma) && Convert.ToInt32(ma) < 4)
                {
                    checkDoanhThu = true;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(maGiamTru) && checkDoanhThu)
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellA.CellTemplate.RowIndex, cellA.CellTemplate.RowIndex, false, false);
            }
            else
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellA.CellTemplate.RowIndex, cellA.CellTemplate.RowIndex, true, true);
            }
        }


        // khoa mo 3.2.3.3
        public void lockUnlock3_2_3_3(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo)
        {
            // Locks or opens, in one call, every static row from khoan_ChuyenTiep to
            // khoan_TaiSanGhiNhan inclusive.
            HTKKCMCCellInfo cell_year = sInfo.StaticCells.Find(x => x.Path == path_3_2_3_3_NamChuyenTiep);
            HTKKCMCCellInfo cell_start = sInfo.StaticCells.Find(x => x.Path == path_3_2_3_3_Start);
            HTKKCMCCellInfo cell_end = sInfo.StaticCells.Find(x => x.Path == path_3_2_3_3_a_2_ct1_4);
            // The year is compared as text with PeriodInfo.Nam, so a value with a leading space or
            // an extra zero does not match.
            string year = sView.Cells[cell_year.CellTemplate.RowIndex - 1, cell_year.CellTemplate.ColIndex - 1].Text;
            // Transition-year cells are editable only when the year entered equals the period
            // year; an empty year keeps them locked.
            if (!string.IsNullOrEmpty(year) && year == PeriodInfo.Nam)
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cell_start.CellTemplate.RowIndex, cell_end.CellTemplate.RowIndex, false, false);
            }
            else
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cell_start.CellTemplate.RowIndex, cell_end.CellTemplate.RowIndex, true, true);
            }
        }

        // khoa mo table 3.2.3.3(b)
        public void lockUnlockTable_3_2_3_3_b(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo)
        {
            HTKKCMCCellInfo cell_year = sInfo.StaticCells.Find(x => x.Path == path_3_2_3_3_NamChuyenTiep);
            string year = sView.Cells[cell_year.CellTemplate.RowIndex - 1, cell_year.CellTemplate.ColIndex - 1].Text;
            HTKKCMCTableInfo table = sInfo.Tables.Find(x => x.TablePath == tablePath_3_2_3_3_b);
            if (!string.IsNullOrEmpty(year) && year == PeriodInfo.Nam)
            {
                GeneralFunctions.LockUnLockColsInTable(sView, table, GeneralFunctions.getAllColumnsInTable(table), false, false, false);
            }
            else
            {
                GeneralFunctions.LockUnLockColsInTable(sView, table, GeneralFunctions.getAllColumnsInTable(table), true, true, false);
            }
        }

        // format so thap phan
        public void changFormatCellDecimalPlacesStatic(SheetView sView, HTKKCMCSheetInfo sInfo, int decimalPlaces, List<int[]> cellsBoQua)
        {
            // Applies decimalPlaces to each static number cell (control type "16") that is not in
            // cellsBoQua. Example: decimalPlaces 4 and cellsBoQua holding {12, 5} gives 4 decimals
            // to every number cell except row 12, column 5. A cell whose type is not
            // NumberCellType makes the cast throw, which ends the loop for the remaining cells.
            try
            {
                List<HTKKCMCCellInfo> allNumberCell = sInfo.StaticCells.FindAll(x => x.Controltype == "16");
                foreach (HTKKCMCCellInfo cell in allNumberCell)
                {
                    int[] target = new int[] { cell.CellTemplate.RowIndex, cell.CellTemplate.ColIndex };
                    // Cells listed in cellsBoQua, by one-based row and column, keep their own
                    // decimal places.
                    List<int[]> list = cellsBoQua.Where(a => a.SequenceEqual(target)).ToList();
                    if(list == null || list.Count == 0)
                    {
                        NumberCellType format = (NumberCellType)sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].CellType;
                        format.DecimalPlaces = decimalPlaces;
                        sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].CellType = format;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            
        }
        /// <summary>
        /// The columns to change are chosen once from the row template, then formatted on each data
        /// row; colsBoQua holds one-based column indices.
        /// </summary>
        public void changFormatCellDecimalPlacesDinamic(SheetView sView, HTKKCMCTableInfo table, int decimalPlaces, List<int> colsBoQua)
        {
            try
            {
                List<HTKKCMCTableCellInfo> allNumberCell = table.RowsInfo.Cells.FindAll(x => !colsBoQua.Contains(x.CellTemplate.ColIndex) && x.Controltype == "16");
                int table_start = table.Location.DataLocationTemplateRowStart;
                for (int j = 0; j < table.RowsValues.Count; j++)
                {
                    foreach (HTKKCMCTableCellInfo cell in allNumberCell)
                    {
                        NumberCellType format = (NumberCellType)sView.Cells[table_start + j - 1, cell.CellTemplate.ColIndex - 1].CellType;
                        {
                            format.DecimalPlaces = decimalPlaces;
                            sView.Cells[table_start + j - 1, cell.CellTemplate.ColIndex - 1].CellType = format;
                        }
                    }
                }
            }catch(Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // làm tròn số 0
        public void ThayDoiDonViTien_Tk(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Amounts use 0 decimals for VND or an empty currency and 4 decimals otherwise; the
            // listed rate and count cells are left as they are.
            const int decimalPlace = 4;
            // Zero-based lookup of the currency code on sheet 0; an empty code is treated as VND
            // below.
            string maDVT = sView.Cells[cell_MaDonViTien[1], cell_MaDonViTien[0]].Text;
            List<int[]> cellBoQua = new List<int[]>();
            HTKKCMCCellInfo cell4 = sInfo.StaticCells.Find(x => x.Path == path_Muc_2_1_2_ct4);
            HTKKCMCCellInfo cell5 = sInfo.StaticCells.Find(x => x.Path == pathMuc_3_4_ct5);
            HTKKCMCCellInfo cell5_b = sInfo.StaticCells.Find(x => x.Path == pathMuc_3_6_ct1);
            HTKKCMCCellInfo cell2_3_ct4 = sInfo.StaticCells.Find(x => x.Path == pathMuc_2_3_ct4);
            HTKKCMCCellInfo cell2_3_ct6 = sInfo.StaticCells.Find(x => x.Path == pathMuc_2_3_ct6);

            // Template coordinates are already one-based, which matches the target pairs built in
            // changFormatCellDecimalPlacesStatic.
            cellBoQua.Add(new int[] { cell4.CellTemplate.RowIndex, cell4.CellTemplate.ColIndex });
            cellBoQua.Add(new int[] { cell5.CellTemplate.RowIndex, cell5.CellTemplate.ColIndex });
            cellBoQua.Add(new int[] { cell5_b.CellTemplate.RowIndex, cell5_b.CellTemplate.ColIndex });
            cellBoQua.Add(new int[] { cell2_3_ct4.CellTemplate.RowIndex, cell2_3_ct4.CellTemplate.ColIndex });
            cellBoQua.Add(new int[] { cell2_3_ct6.CellTemplate.RowIndex, cell2_3_ct6.CellTemplate.ColIndex });
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                changFormatCellDecimalPlacesStatic(sView, sInfo, 0, cellBoQua);
            }
            else
            {
                changFormatCellDecimalPlacesStatic(sView, sInfo, decimalPlace, cellBoQua);
            }

            // colBoQua is cleared before each table; without these clears, the four 3.5.1
            // exclusions would carry into 4.1.1 and the tables after it.
            List<int> colBoQua = new List<int>();

            // muc 2.3
            HTKKCMCTableInfo table_1_3_2 = sInfo.Tables.Find(x => x.TablePath == tablePath_2_3);
            // Here table_1_3_2 holds the 2.3 table, found by tablePath_2_3.
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_1_3_2, 0, colBoQua);
            }
            else
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_1_3_2, decimalPlace, colBoQua);
            }

            HTKKCMCTableInfo table_3_1_2_2 = sInfo.Tables.Find(x => x.TablePath == tablePath_3_1_2_2);
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_3_1_2_2, 0, colBoQua);
            }
            else
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_3_1_2_2, decimalPlace, colBoQua);
            }


            HTKKCMCTableInfo table_3_1_2_3 = sInfo.Tables.Find(x => x.TablePath == tablePath_3_1_2_3);
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_3_1_2_3, 0, colBoQua);
            }
            else
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_3_1_2_3, decimalPlace, colBoQua);
            }

            // muc 3.2.3.3
            HTKKCMCTableInfo table_3_2_3_3_b = sInfo.Tables.Find(x => x.TablePath == tablePath_3_2_3_3_b);
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_3_2_3_3_b, 0, colBoQua);
            }
            else
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_3_2_3_3_b, decimalPlace, colBoQua);
            }

            // muc 3.5.1
            HTKKCMCTableInfo table_3_5_1 = sInfo.Tables.Find(x => x.TablePath == tablePath_3_5_1);
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                colBoQua.Clear();

                // Columns AP, AS, BH and BK of 3.5.1 keep their own format in both currencies.
                colBoQua.Add(HTKKFile.ColumnLettersToIndex("AP"));
                colBoQua.Add(HTKKFile.ColumnLettersToIndex("AS"));
                colBoQua.Add(HTKKFile.ColumnLettersToIndex("BH"));
                colBoQua.Add(HTKKFile.ColumnLettersToIndex("BK"));

                changFormatCellDecimalPlacesDinamic(sView, table_3_5_1, 0, colBoQua);
            }
            else
            {
                colBoQua.Clear();

                colBoQua.Add(HTKKFile.ColumnLettersToIndex("AP"));
                colBoQua.Add(HTKKFile.ColumnLettersToIndex("AS"));
                colBoQua.Add(HTKKFile.ColumnLettersToIndex("BH"));
                colBoQua.Add(HTKKFile.ColumnLettersToIndex("BK"));

                changFormatCellDecimalPlacesDinamic(sView, table_3_5_1, decimalPlace, colBoQua);
            }

            // muc 4.1.1
            HTKKCMCTableInfo table_4_1_1 = sInfo.Tables.Find(x => x.TablePath == tablePath_4_1_1);
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_1_1, 0, colBoQua);
            }
            else
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_1_1, decimalPlace, colBoQua);
            }

            // muc 4.1.2
            HTKKCMCTableInfo table_4_1_2 = sInfo.Tables.Find(x => x.TablePath == tablePath_4_1_2);
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_1_2, 0, colBoQua);
            }
            else
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_1_2, decimalPlace, colBoQua);
            }

            // muc 4.1.3
            HTKKCMCTableInfo table_4_1_3 = sInfo.Tables.Find(x => x.TablePath == tablePath_4_1_3);
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_1_3, 0, colBoQua);
            }
            else
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_1_3, decimalPlace, colBoQua);
            }

            // muc 4.1.4
            HTKKCMCTableInfo table_4_1_4 = sInfo.Tables.Find(x => x.TablePath == tablePath_4_1_4);
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_1_4, 0, colBoQua);
            }
            else
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_1_4, decimalPlace, colBoQua);
            }

            // muc 4.2.1
            HTKKCMCTableInfo table_4_2_1 = sInfo.Tables.Find(x => x.TablePath == tablePath_4_2_1);
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_2_1, 0, colBoQua);
            }
            else
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_2_1, decimalPlace, colBoQua);
            }

            // muc 4.2.2
            HTKKCMCTableInfo table_4_2_2 = sInfo.Tables.Find(x => x.TablePath == tablePath_4_2_2);
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_2_2, 0, colBoQua);
            }
            else
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_2_2, decimalPlace, colBoQua);
            }

            // muc 4.2.3
            HTKKCMCTableInfo table_4_2_3 = sInfo.Tables.Find(x => x.TablePath == tablePath_4_2_3);
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_2_3, 0, colBoQua);
            }
            else
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_2_3, decimalPlace, colBoQua);
            }

            // muc 4.4.1
            HTKKCMCTableInfo table_4_4_1 = sInfo.Tables.Find(x => x.TablePath == tablePath_4_4_1);
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_4_1, 0, colBoQua);
            }
            else
            {
                colBoQua.Clear();
                changFormatCellDecimalPlacesDinamic(sView, table_4_4_1, decimalPlace, colBoQua);
            }
        }
        /// <summary>
        /// Formats sheet 1 from the currency code on sheet 0. Static numbers and the part II detail
        /// table get 0 or 4 decimals, D gets 2 for a foreign currency, and the KHBS summary follows
        /// sheet 1's own unit code.
        /// </summary>
        public void ThayDoiDonViTien_Pl_01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            const int decimalPlace = 4;
            SheetView sView = winFpSpread.Sheets[0];
            SheetView sView1 = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
            string maDVT = sView.Cells[cell_MaDonViTien[1], cell_MaDonViTien[0]].Text;

            HTKKCMCCellInfo cellTongCt5 = sInfo.StaticCells.Find(x => x.Path == pathTongCot5_II);
            HTKKCMCCellInfo cellE = sInfo.StaticCells.Find(x => x.Path == pathCtE_Pl_01_1);
            HTKKCMCCellInfo cellD = sInfo.StaticCells.Find(x => x.Path == pathCtD_Pl_01_1);

            List<int[]> cellBoQua = new List<int[]>();

            // Fixed cell ids are zero-based, so +1 turns them into the one-based coordinates that
            // cellBoQua is matched against.
            cellBoQua.Add(new int[] { cellA7[1] + 1, cellA7[0] + 1 });
            cellBoQua.Add(new int[] { cellA10[1] + 1, cellA10[0] + 1 });
            cellBoQua.Add(new int[] { cellB[1] + 1, cellB[0] + 1 });
            cellBoQua.Add(new int[] { cellB2[1] + 1, cellB2[0] + 1 });
            // These positions come from the template and are already one-based, so no +1 is added.
            cellBoQua.Add(new int[] { cellTongCt5.CellTemplate.RowIndex, cellTongCt5.CellTemplate.ColIndex });
            cellBoQua.Add(new int[] { cellE.CellTemplate.RowIndex, cellE.CellTemplate.ColIndex });

            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                changFormatCellDecimalPlacesStatic(sView1, sInfo, 0, cellBoQua);            
            }
            else
            {
                changFormatCellDecimalPlacesStatic(sView1, sInfo, decimalPlace, cellBoQua);
            }

            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            { // giu mac dinh khi la VND
            }
            else
            {
                // With a foreign currency D uses 2 decimals rather than 4; with VND its template
                // format is left unchanged.
                NumberCellType format = (NumberCellType)sView1.Cells[cellD.CellTemplate.RowIndex - 1, cellD.CellTemplate.ColIndex - 1].CellType;
                format.DecimalPlaces = 2;
                sView1.Cells[cellD.CellTemplate.RowIndex - 1, cellD.CellTemplate.ColIndex - 1].CellType = format;
            }

            // dong 11

            List<int> colBoQua = new List<int>();
            // Column Q of the 01-1 detail table is a percentage and keeps its format.
            colBoQua.Add(HTKKFile.ColumnLettersToIndex("Q"));
            HTKKCMCTableInfo table2 = sInfo.Tables.Find(x => x.TablePath == tablePath_Pl_01_1);
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                changFormatCellDecimalPlacesDinamic(sView1, table2, 0, colBoQua);
            }
            else
            {
                changFormatCellDecimalPlacesDinamic(sView1, table2, decimalPlace, colBoQua);
            }

            // KHBS 
            HTKKCMCCellInfo cell2 = sInfo.StaticCells.Find(x => x.Path == pathTongHopKhbs);
            // The summary's decimals follow the unit code cell on sheet 1, not the main-sheet code
            // used in the rest of this method.
            HTKKCMCCellInfo cell1 = sInfo.StaticCells.Find(x => x.Path == pathMaDonViTienKhbs);
            string unit = Convert.ToString(sView1.Cells[cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1].Text);
            // The summary cell must carry a NumberCellType; otherwise the cast throws to the
            // caller.
            NumberCellType format1 = (NumberCellType)sView1.Cells[cell2.CellTemplate.RowIndex - 1, cell2.CellTemplate.ColIndex - 1].CellType;
            // The summary amount shows 0 decimals for VND and 2 otherwise, based on the unit code
            // on this sheet.
            if (unit == "VND")
            {
                format1.DecimalPlaces = 0;
            }
            else
            {
                format1.DecimalPlaces = 2;
            }

            sView1.Cells[cell2.CellTemplate.RowIndex - 1, cell2.CellTemplate.ColIndex - 1].CellType = format1;
        }
        /// <summary>
        /// Formats the 01-2 detail table with 0 or 4 decimals from the main sheet's currency code;
        /// no column is excluded.
        /// </summary>
        public void ThayDoiDonViTien_Pl_01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            const int decimalPlace = 4;
            SheetView sView = winFpSpread.Sheets[0];
            SheetView sView2 = winFpSpread.Sheets[2];
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
            string maDVT = sView.Cells[cell_MaDonViTien[1], cell_MaDonViTien[0]].Text;

            List<int> colBoQua = new List<int>();

            HTKKCMCTableInfo table = sInfo.Tables.Find(x => x.TablePath == tablePath_Pl_01_2);
            if (string.IsNullOrEmpty(maDVT) || maDVT == "VND")
            {
                changFormatCellDecimalPlacesDinamic(sView2, table, 0, colBoQua);
            }
            else
            {
                changFormatCellDecimalPlacesDinamic(sView2, table, decimalPlace, colBoQua);
            }
        }

        public void TinhCongThucChoSua_Tk(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol)
        {
            HTKKCMCCellInfo cellChange3_2_3_1_b = sInfo.StaticCells.Find(x => x.Path == path_Muc_3_2_3_1_B);
            HTKKCMCCellInfo cellChange3_2_3_1_c = sInfo.StaticCells.Find(x => x.Path == path_Muc_3_2_3_1_C);
            HTKKCMCCellInfo cellChange3_2_3_1_d = sInfo.StaticCells.Find(x => x.Path == path_Muc_3_2_3_1_D);
            // Matching is by exact row and column, so other cells on the rows of C and D do not
            // trigger it.
            if ((iRow == cellChange3_2_3_1_c.CellTemplate.RowIndex && iCol == cellChange3_2_3_1_c.CellTemplate.ColIndex) || (iRow == cellChange3_2_3_1_d.CellTemplate.RowIndex && iCol == cellChange3_2_3_1_d.CellTemplate.ColIndex))
            {
                // B is kept as C + D whenever C or D is edited; an empty cell converts to 0, so C
                // = 120 with D empty gives B = 120.
                sView.Cells[cellChange3_2_3_1_b.CellTemplate.RowIndex - 1, cellChange3_2_3_1_b.CellTemplate.ColIndex - 1].Value = Convert.ToDouble(sView.Cells[cellChange3_2_3_1_c.CellTemplate.RowIndex - 1, cellChange3_2_3_1_c.CellTemplate.ColIndex - 1].Value) + Convert.ToDouble(sView.Cells[cellChange3_2_3_1_d.CellTemplate.RowIndex - 1, cellChange3_2_3_1_d.CellTemplate.ColIndex - 1].Value);
            }

            // muc 3.2.3.3
            HTKKCMCCellInfo cell3_2_3_3_ctChuyenTiep1_1 = sInfo.StaticCells.Find(x => x.Path == path_3_2_3_3_a_2_ct1_1);
            HTKKCMCCellInfo cell3_2_3_3_ctChuyenTiep1_2 = sInfo.StaticCells.Find(x => x.Path == path_3_2_3_3_a_2_ct1_2);
            HTKKCMCCellInfo cell3_2_3_3_ctChuyenTiep1_3 = sInfo.StaticCells.Find(x => x.Path == path_3_2_3_3_a_2_ct1_3);
            HTKKCMCCellInfo cell3_2_3_3_ctChuyenTiep1_4 = sInfo.StaticCells.Find(x => x.Path == path_3_2_3_3_a_2_ct1_4);
            // Fires on the khoan_TaiSanGhiNhan row for any column left of that cell. Example:
            // khoan_TaiSanChuyenTiep 500, khoan_TaiSanTinhLai 0 and khoan_TaiSanPhatSinh 200 give
            // 300. With TinhLai 400, the result is 400 - 200 = 200.
            if (iRow == cell3_2_3_3_ctChuyenTiep1_4.CellTemplate.RowIndex && iCol < cell3_2_3_3_ctChuyenTiep1_4.CellTemplate.ColIndex)
            {
                double value_1 = Convert.ToDouble(sView.Cells[cell3_2_3_3_ctChuyenTiep1_1.CellTemplate.RowIndex - 1, cell3_2_3_3_ctChuyenTiep1_1.CellTemplate.ColIndex - 1].Value);
                double value_2 = Convert.ToDouble(sView.Cells[cell3_2_3_3_ctChuyenTiep1_2.CellTemplate.RowIndex - 1, cell3_2_3_3_ctChuyenTiep1_2.CellTemplate.ColIndex - 1].Value);
                double value_3 = Convert.ToDouble(sView.Cells[cell3_2_3_3_ctChuyenTiep1_3.CellTemplate.RowIndex - 1, cell3_2_3_3_ctChuyenTiep1_3.CellTemplate.ColIndex - 1].Value);
                if (value_2 != 0)
                {
                    sView.Cells[cell3_2_3_3_ctChuyenTiep1_4.CellTemplate.RowIndex - 1, cell3_2_3_3_ctChuyenTiep1_4.CellTemplate.ColIndex - 1].Value = value_2 - value_3;
                }else
                    sView.Cells[cell3_2_3_3_ctChuyenTiep1_4.CellTemplate.RowIndex - 1, cell3_2_3_3_ctChuyenTiep1_4.CellTemplate.ColIndex - 1].Value = value_1 - value_3;

            }

            // Tính lại công thức loại cho sửa
            bool isCongThuc = false;
            // A row counts as a formula row if any static cell on it has a path in mapCongThuc;
            // only then is the editable-formula update run for a static row.
            foreach (HTKKCMCCellInfo staticCell in sInfo.StaticCells.Where(x => x.CellTemplate.RowIndex == iRow))
            {
                // FindIndex returns -1 when no map entry has this path.
                int index = mapCongThuc.FindIndex(x => x.MCTPath == staticCell.Path);
                if (index >= 0) {
                    isCongThuc = true;
                    break;
                }
            }

            if (isCongThuc)
            {
                GeneralFunctions.CapNhatCongThucLoaiChoSuaCell(sView, sInfo, iRow, iCol, mapCongThuc);
            }
            else
            {
                // Rows that belong to no formula static cell are still recalculated when they fall
                // inside a table.
                int indexTable = GeneralFunctions.DetectIndexOfTable(sInfo, iRow);
                if (indexTable >= 0)
                {
                    GeneralFunctions.CapNhatCongThucLoaiChoSuaCell(sView, sInfo, iRow, iCol, mapCongThuc);
                }
            }

            // tính lại trừ cột 5 mục 3.4
            HTKKCMCTableInfo table_4_1_1 = sInfo.Tables.Find(x => x.TablePath == tablePath_4_1_1);
            // Both table ranges start at the one-based first data row taken from the template.
            int satartIndex_x = table_4_1_1.Location.DataLocationTemplateRowStart;

            HTKKCMCTableInfo table_4_2_1 = sInfo.Tables.Find(x => x.TablePath == tablePath_4_2_1);
            int satartIndex_y = table_4_2_1.Location.DataLocationTemplateRowStart;

            HTKKCMCCellInfo cell3_4_5 = sInfo.StaticCells.Find(x => x.Path == pathMuc_3_4_ct5);
            // Table ranges include startIndex + Count, one row past the last data row, so an edit
            // on that row also triggers the recalculation.
            if ((iRow >= satartIndex_x && iRow <= satartIndex_x + table_4_1_1.RowsValues.Count ) 
                || (iRow >= satartIndex_y && iRow <= satartIndex_y + table_4_2_1.RowsValues.Count )
                || (iRow == cell3_4_5.CellTemplate.RowIndex && iCol < cell3_4_5.CellTemplate.ColIndex)
                )
            {
                // Recalculates 3.4 item 5 whenever a row of table 4.1.1 or 4.2.1 changes, or a
                // cell to its left on its own row.
                GeneralFunctions.CapNhatCongThucLoaiChoSuaCell(sView, sInfo, cell3_4_5.CellTemplate.RowIndex, cell3_4_5.CellTemplate.ColIndex - 1, mapCongThuc);
            }

            // thay đổi công thức cho cột 5 của mục
            HTKKCMCCellInfo cell_3_1_2_1_y = sInfo.StaticCells.Find(x => x.Path == path_3_1_2_1_ct1_1);
            HTKKCMCCellInfo cell3_4_3 = sInfo.StaticCells.Find(x => x.Path == pathMuc3_4_ct1);
            HTKKCMCCellInfo cell3_6_3 = sInfo.StaticCells.Find(x => x.Path == pathMuc_3_6_ct3);
            if ((iRow >= satartIndex_x && iRow <= satartIndex_x + table_4_1_1.RowsValues.Count) || iRow == cell_3_1_2_1_y.CellTemplate.RowIndex || iRow == cell3_4_3.CellTemplate.RowIndex)
            {
                GeneralFunctions.CapNhatCongThucLoaiChoSuaCell(sView, sInfo, cell3_6_3.CellTemplate.RowIndex, 0, mapCongThuc);
            }
        }

        /// <summary>
        /// Recomputes 01-1. It runs the editable formulas for the edited cell, then fills column R
        /// of the part II table with the column Q percentage of D or E.
        /// </summary>
        public void TinhCongThucChoSua_Pl01_1(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol)
        {
            // R is rounded to 4 decimals whatever the currency; the displayed decimals come from
            // the formats set elsewhere.
            const int decimalPlaces = 4;
            GeneralFunctions.CapNhatCongThucLoaiChoSuaCell(sView, sInfo, iRow, iCol, mapCongThuc);
            int indexTable = GeneralFunctions.DetectIndexOfTable(sInfo, iRow);
            if(indexTable >= 0)
            {
                GeneralFunctions.CapNhatCongThucLoaiChoSuaCell(sView, sInfo, iRow, iCol, mapCongThuc);
            }

            // tinh cong thuc cho dong 10
            HTKKCMCCellInfo cellKhacVnd_Tien = sInfo.StaticCells.Find(x => x.Path == pathCt10_Vnd_Pl_01_1);
            HTKKCMCCellInfo cellD = sInfo.StaticCells.Find(x => x.Path == pathCtD_Pl_01_1);
            HTKKCMCCellInfo cellE = sInfo.StaticCells.Find(x => x.Path == pathCtE_Pl_01_1);
            HTKKCMCTableInfo table = sInfo.Tables.Find(x => x.TablePath == tablePath_Pl_01_1);
            int tableStart = table.Location.DataLocationTemplateRowStart;

            // Zero-based positions; +1 converts them below for comparison with the one-based event
            // row and column.
            int[] cellDong11 = GeneralFunctions.ArrayCellId("C_31");
            int[] row_D7 = GeneralFunctions.ArrayCellId("O_41");
            int col_Q = HTKKFile.ColumnLettersToIndex("Q");
            int col_R = HTKKFile.ColumnLettersToIndex("R");

            // The currency code here comes from sheet 1 (cellMaCt9), not from the main sheet.
            string maDVT = sView.Cells[cellMaCt9[1], cellMaCt9[0]].Text;
            bool tien2Vnd = Convert.ToBoolean(sView.Cells[cellKhacVnd_Tien.CellTemplate.RowIndex - 1, cellKhacVnd_Tien.CellTemplate.ColIndex - 1].Value);
            // An empty D or E converts to 0, so a whole-table pass then sets R to 0 in every row.
            double valD = Convert.ToDouble(sView.Cells[cellD.CellTemplate.RowIndex - 1, cellD.CellTemplate.ColIndex - 1].Value);
            double valE = Convert.ToDouble(sView.Cells[cellE.CellTemplate.RowIndex - 1, cellE.CellTemplate.ColIndex - 1].Value);
            // Whole-table recompute of column R runs when cell C_31 is clicked, when any row from
            // O_41's row down to just above the table changes, or when the VND checkbox row
            // changes; otherwise only the edited row is redone below.
            if (iRow == cellDong11[1] + 1 && iCol == cellDong11[0] + 1 || iRow < tableStart && iRow >= row_D7[1] + 1 || iRow == cellKhacVnd_Tien.CellTemplate.RowIndex)
            {
                // All RowsValues.Count rows are rewritten, starting at the table's first data row.
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    if (maDVT != "VND" && tien2Vnd)
                    {
                        // Column R is the column Q percentage applied to E when the currency is
                        // not VND and VND payment is ticked, else to D. Example: Q = 25 and E =
                        // 1,000,000 gives 250,000, rounded to 4 decimals.
                        sView.Cells[tableStart + i - 1, col_R - 1].Value = Math.Round(Convert.ToDouble(sView.Cells[tableStart + i - 1, col_Q - 1].Value) / 100 * valE, decimalPlaces); 
                    }
                    else
                        sView.Cells[tableStart + i - 1, col_R - 1].Value = Math.Round(Convert.ToDouble(sView.Cells[tableStart + i - 1, col_Q - 1].Value) / 100 * valD, decimalPlaces);
                }
            }
            else
            {
                // Only edits in column Q of rows below E recompute that one row's R; edits
                // elsewhere leave R untouched.
                if(iRow > cellE.CellTemplate.RowIndex && iCol == col_Q)
                {
                    // Example: Q = 12.5 and D = 80,000 with a VND code give R = 10,000.
                    if (maDVT != "VND" && tien2Vnd)
                    {
                        sView.Cells[iRow - 1, col_R - 1].Value = Math.Round(Convert.ToDouble(sView.Cells[iRow - 1, col_Q - 1].Value) / 100 * valE, decimalPlaces);
                    }
                    else
                        sView.Cells[iRow - 1, col_R - 1].Value = Math.Round(Convert.ToDouble(sView.Cells[iRow - 1, col_Q - 1].Value) / 100 * valD, decimalPlaces);
                }

            }
        }


        #region Lay gia tri tu Tk sang PL_01_1
        /// <summary>
        /// Copies main-sheet values into 01-1, but only when the edited cell is the exact source
        /// cell. Values are copied as objects, so each target cell's own type formats them.
        /// </summary>
        public void LayGiaTriTKSangPL_01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow, int iCol)
        {
            SheetView sViewTk = winFpSpread.Sheets[0];
            SheetView sViewPl_01_1 = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sInfoTk = ToKhaiInfo.SheetInfos[0];
            HTKKCMCSheetInfo sInfoPl_01_1 = ToKhaiInfo.SheetInfos[1];

            HTKKCMCCellInfo cellTwo = sInfoTk.StaticCells.Find(x => x.Path == path_3_1_2_1_ct2_1);
            HTKKCMCCellInfo cellSix = sInfoPl_01_1.StaticCells.Find(x => x.Path == pathCtA6_Pl_01_1);
            // Each copy fires only on an edit of the exact source cell; edits elsewhere do not
            // sync 01-1.
            if (iRow == cellTwo.CellTemplate.RowIndex && iCol == cellTwo.CellTemplate.ColIndex)
            {
                sViewPl_01_1.Cells[cellSix.CellTemplate.RowIndex - 1, cellSix.CellTemplate.ColIndex - 1].Value = sViewTk.Cells[cellTwo.CellTemplate.RowIndex - 1, cellTwo.CellTemplate.ColIndex - 1].Value;
            }

            HTKKCMCCellInfo cellOne_Ten_Tk = sInfoTk.StaticCells.Find(x => x.Path == path_3_1_2_1_ct2_2_ten);
            HTKKCMCCellInfo cellOne_Ma_Tk = sInfoTk.StaticCells.Find(x => x.Path == path_3_1_2_1_ct2_2_ma);
            HTKKCMCCellInfo cellSeven_Ten_PL01_1 = sInfoPl_01_1.StaticCells.Find(x => x.Path == pathTenCtA7_Pl_01_1);
            HTKKCMCCellInfo cellSeven_Ma_PL01_1 = sInfoPl_01_1.StaticCells.Find(x => x.Path == pathMaCtA7_Pl_01_1);
            // Only the name cell triggers this copy; changing the code cell alone does not copy
            // the pair.
            if (iRow == cellOne_Ten_Tk.CellTemplate.RowIndex && iCol == cellOne_Ten_Tk.CellTemplate.ColIndex)
            {
                sViewPl_01_1.Cells[cellSeven_Ten_PL01_1.CellTemplate.RowIndex - 1, cellSeven_Ten_PL01_1.CellTemplate.ColIndex - 1].Value = sViewTk.Cells[cellOne_Ten_Tk.CellTemplate.RowIndex - 1, cellOne_Ten_Tk.CellTemplate.ColIndex - 1].Value;
                sViewPl_01_1.Cells[cellSeven_Ma_PL01_1.CellTemplate.RowIndex - 1, cellSeven_Ma_PL01_1.CellTemplate.ColIndex - 1].Value = sViewTk.Cells[cellOne_Ma_Tk.CellTemplate.RowIndex - 1, cellOne_Ma_Tk.CellTemplate.ColIndex - 1].Value;
            }

            HTKKCMCCellInfo cellTen = sInfoTk.StaticCells.Find(x => x.Path == path_3_1_2_1_ct1_1);
            HTKKCMCCellInfo cellNin_Pl_01_1 = sInfoPl_01_1.StaticCells.Find(x => x.Path == pathCtA9_Pl_01_1);
            if (iRow == cellTen.CellTemplate.RowIndex && iCol == cellTen.CellTemplate.ColIndex)
            {
                sViewPl_01_1.Cells[cellNin_Pl_01_1.CellTemplate.RowIndex - 1, cellNin_Pl_01_1.CellTemplate.ColIndex - 1].Value = sViewTk.Cells[cellTen.CellTemplate.RowIndex - 1, cellTen.CellTemplate.ColIndex - 1].Value;
            }

            HTKKCMCCellInfo cellTen_Ten_Tk = sInfoTk.StaticCells.Find(x => x.Path == path_3_1_2_1_ct1_2_ten);
            HTKKCMCCellInfo cellTen_Ma_Tk = sInfoTk.StaticCells.Find(x => x.Path == path_3_1_2_1_ct1_2_ma);
            HTKKCMCCellInfo cellTen_Ten_PL01_1 = sInfoPl_01_1.StaticCells.Find(x => x.Path == pathTenCtA10_Pl_01_1);
            HTKKCMCCellInfo cellTen_Ma_PL01_1 = sInfoPl_01_1.StaticCells.Find(x => x.Path == pathMaCtA10_Pl_01_1);
            if (iRow == cellTen_Ten_Tk.CellTemplate.RowIndex && iCol == cellTen_Ten_Tk.CellTemplate.ColIndex)
            {
                sViewPl_01_1.Cells[cellTen_Ten_PL01_1.CellTemplate.RowIndex - 1, cellTen_Ten_PL01_1.CellTemplate.ColIndex - 1].Value = sViewTk.Cells[cellTen_Ten_Tk.CellTemplate.RowIndex - 1, cellTen_Ten_Tk.CellTemplate.ColIndex - 1].Value;
                sViewPl_01_1.Cells[cellTen_Ma_PL01_1.CellTemplate.RowIndex - 1, cellTen_Ma_PL01_1.CellTemplate.ColIndex - 1].Value = sViewTk.Cells[cellTen_Ma_Tk.CellTemplate.RowIndex - 1, cellTen_Ma_Tk.CellTemplate.ColIndex - 1].Value;
            }

            HTKKCMCCellInfo cellEleven_Tk = sInfoTk.StaticCells.Find(x => x.Path == pathMuc3_4_ct4);
            HTKKCMCCellInfo cellEleven_PL01_1 = sInfoPl_01_1.StaticCells.Find(x => x.Path == pathCtB1_Pl_01_1);
            if (iRow == cellEleven_Tk.CellTemplate.RowIndex && iCol == cellEleven_Tk.CellTemplate.ColIndex)
            {
                sViewPl_01_1.Cells[cellEleven_PL01_1.CellTemplate.RowIndex - 1, cellEleven_PL01_1.CellTemplate.ColIndex - 1].Value = sViewTk.Cells[cellEleven_Tk.CellTemplate.RowIndex - 1, cellEleven_Tk.CellTemplate.ColIndex - 1].Value;
            }

            HTKKCMCCellInfo cellFourthen_Tk = sInfoTk.StaticCells.Find(x => x.Path == pathMuc_3_6_ct4);
            HTKKCMCCellInfo cellFourthen_PL01_1 = sInfoPl_01_1.StaticCells.Find(x => x.Path == pathCtC_Pl_01_1);
            if (iRow == cellFourthen_Tk.CellTemplate.RowIndex && iCol == cellFourthen_Tk.CellTemplate.ColIndex)
            {
                sViewPl_01_1.Cells[cellFourthen_PL01_1.CellTemplate.RowIndex - 1, cellFourthen_PL01_1.CellTemplate.ColIndex - 1].Value = sViewTk.Cells[cellFourthen_Tk.CellTemplate.RowIndex - 1, cellFourthen_Tk.CellTemplate.ColIndex - 1].Value;
            }

            // update b2 ct4
            HTKKCMCTableInfo table_4_2_1 = sInfoTk.Tables.Find(x => x.TablePath == tablePath_4_2_1);
            int startIndex = table_4_2_1.Location.DataLocationTemplateRowStart;
            // The range is inclusive up to one row past the last data row of 4.2.1.
            if (iRow >= startIndex && iRow <= startIndex + table_4_2_1.RowsValues.Count)
            {
                // After an edit in table 4.2.1, B1 on 01-1 is set from the formula cell AA_53.
                sViewPl_01_1.Cells[cellB1[1], cellB1[0]].Value = sViewPl_01_1.Cells[cellB1Formular[1], cellB1Formular[0]].Value;
            }

        }
        #endregion


        /// <summary>
        /// iCol is one-based, like ColumnLettersToIndex, so this test matches edits in columns T
        /// and X directly.
        /// </summary>
        public void TinhCongThucChoSua_Pl01_2(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol)
        {
            // cot x loại 4a
            if (iCol == HTKKFile.ColumnLettersToIndex("T") || iCol == HTKKFile.ColumnLettersToIndex("X"))
            {
                GeneralFunctions.CapNhatCongThucLoaiChoSuaCell(sView, sInfo, iRow, iCol, mapCongThuc);
            }
        }

        /// <summary>
        /// Sets the 01-1 payment checkboxes and locks or opens the exchange-rate row and E. It is
        /// called on load, after a change of the main currency code, and from ButtonClick_1.
        /// </summary>
        public void LockUnLock_Pl_01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                SheetView sViewK1 = winFpSpread.Sheets[0];
                SheetView sView = winFpSpread.Sheets[1];
                // The click position comes from the active sheet, so a call from another sheet
                // only re-applies the locks.
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex + 1;
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex + 1;
                HTKKCMCCellInfo cell2 = sInfo.StaticCells.Find(x => x.Path == pathCt10_KhacVnd_Pl_01_1);
                HTKKCMCCellInfo cell1 = sInfo.StaticCells.Find(x => x.Path == pathCt10_Vnd_Pl_01_1);
                HTKKCMCCellInfo cell3 = sInfo.StaticCells.Find(x => x.Path == pathCt11_TiGia_Pl_01_1);

                // The main-sheet currency code, read zero-based, drives all three lock decisions
                // below.
                string maDVT = sViewK1.Cells[cell_MaDonViTien[1], cell_MaDonViTien[0]].Text;
                // lockTiGia stays true unless this call is the tick of the tien_KhacVND box. When
                // it is false, the rate row and E are locked below even for a foreign currency.
                bool lockTiGia = true;
                bool tien2Vnd = false;
                // The two payment checkboxes behave as radio buttons: ticking one clears the
                // other.
                if (iRow == cell2.CellTemplate.RowIndex && iCol == cell2.CellTemplate.ColIndex && Convert.ToBoolean(sView.Cells[cell2.CellTemplate.RowIndex - 1, cell2.CellTemplate.ColIndex - 1].Value))
                {
                    sView.Cells[cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1].Value = false;
                    tien2Vnd = true;
                    lockTiGia = false;
                }else if(iRow == cell1.CellTemplate.RowIndex && iCol == cell1.CellTemplate.ColIndex && Convert.ToBoolean(sView.Cells[cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1].Value))
                {
                    sView.Cells[cell2.CellTemplate.RowIndex - 1, cell2.CellTemplate.ColIndex - 1].Value = false;
                    lockTiGia = true;
                    tien2Vnd = false;
                }
                
                // nếu loại tiền VND thì mặc định VND
                if (cell2 != null)
                {
                    // A VND declaration forces the VND option and locks both boxes.
                    if (!string.IsNullOrEmpty(maDVT) && maDVT == "VND")
                    {
                        // Overwrites whatever the user ticked, so a VND declaration cannot keep
                        // tien_KhacVND set.
                        sView.Cells[cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1].Value = true;
                        sView.Cells[cell2.CellTemplate.RowIndex - 1, cell2.CellTemplate.ColIndex - 1].Value = false;

                        //khóa checkbox lại
                        GeneralFunctions.LockUnLockCol(sView, cell2.CellTemplate.RowIndex, cell2.CellTemplate.ColIndex, true, false);
                        GeneralFunctions.LockUnLockCol(sView, cell1.CellTemplate.RowIndex, cell1.CellTemplate.ColIndex, true, false);
                    }
                    else
                    {
                        //mở checkbox lại
                        GeneralFunctions.LockUnLockCol(sView, cell2.CellTemplate.RowIndex, cell2.CellTemplate.ColIndex, false, false);
                        GeneralFunctions.LockUnLockCol(sView, cell1.CellTemplate.RowIndex, cell1.CellTemplate.ColIndex, false, false);
                    }
                }

                //khóa mở ô tỷ giá
                if (cell3 != null)
                {
                    // The rate and E are editable only for a foreign currency when the VND payment
                    // option was not just chosen in this call.
                    if (!string.IsNullOrEmpty(maDVT) && maDVT != "VND" && lockTiGia)
                    {
                        //mở cho nhập
                        GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cell3.CellTemplate.RowIndex, cell3.CellTemplate.RowIndex, false, false);
                    }
                    else
                        GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cell3.CellTemplate.RowIndex, cell3.CellTemplate.RowIndex, true, true);
                }

                // khoa mo chi tieu E
                HTKKCMCCellInfo cellE = sInfo.StaticCells.Find(x => x.Path == pathCtE_Pl_01_1);
                // E follows the same condition as the rate row, so an empty main currency code
                // locks both, because the test requires a non-empty code.
                if (cellE != null)
                {
                    if (!string.IsNullOrEmpty(maDVT) && maDVT != "VND" && lockTiGia)
                    {
                        GeneralFunctions.LockUnLockCol(sView, cellE.CellTemplate.RowIndex, cellE.CellTemplate.ColIndex, false, false);
                    }
                    else
                        GeneralFunctions.LockUnLockCol(sView, cellE.CellTemplate.RowIndex, cellE.CellTemplate.ColIndex, true, true);
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
