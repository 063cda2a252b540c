/*
 * Sets up and maintains a tax form spread across FarPoint sheets: the main sheet (index 0),
 * appendix sheets 1 and 2, and, when PeriodInfo.LoaiToKhai is "B", the last two sheets. The
 * AutoBindData_* methods prepare each sheet when it loads. The CellChange_*, ButtonClick_* and
 * isValidDuLieuTK handlers keep it consistent afterwards: they reformat money cells by currency
 * code, recompute row formulas, and copy coded rows between tables. They also expand rows into
 * year blocks and lock or unlock cells. Cells are found either by fixed ids from
 * GeneralFunctions.ArrayCellId or by matching the path fields against template Path and TablePath
 * values. AutoBindData_0 fills the shared fields mapAnHienBang and mapCongThuc, so it must run
 * before the handlers that read them. The AutoBindData_*, CellChange_* and ButtonClick_* methods
 * catch exceptions and log them, so one failure ends the rest of that call.
 */
using System.Xml.Linq;
using System.IO;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using System.Collections.Generic;
using System;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win;
using Newtonsoft.Json;
using System.Drawing;
using Newtonsoft.Json.Linq;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Rows and columns passed between methods are one-based: the template RowIndex/ColIndex and
    /// the iRow/iCol event arguments. Each sView.Cells access therefore subtracts one. The int[]
    /// ids from ArrayCellId are used unshifted, with index 1 as the row and index 0 as the column,
    /// and get +1 before they are compared with event coordinates.
    /// </summary>
    public class Iir01TaxFormHandler
    {
        /// <summary>
        /// One-based column numbers compared directly with iCol. Column D edits on the main sheet
        /// and column C edits on sheet 1 trigger show/hide and sum recalculation.
        /// </summary>
        int colC = HTKKFile.ColumnLettersToIndex("C");
        int colD = HTKKFile.ColumnLettersToIndex("D");

        // Cac Cell
        int[] cell_TenDonViTien = GeneralFunctions.ArrayCellId("AS_37");
        /// <summary>
        /// Zero-based pairs addressed as Cells[id[1], id[0]]. cell_MaDonViTien holds the currency
        /// code that sets decimal places on sheets 0 to 2.
        /// </summary>
        int[] cell_MaDonViTien = GeneralFunctions.ArrayCellId("FS_37");
        /// <summary>
        /// The two cells of one yes/no pair; resetOtherCheckboxTK handles them together when either
        /// row is clicked.
        /// </summary>
        int[] cell_1_1_co = GeneralFunctions.ArrayCellId("E_55");
        int[] cell_1_1_khong = GeneralFunctions.ArrayCellId("E_57");
        /// <summary>
        /// Receive the first five characters of PeriodInfo.TuNgay and PeriodInfo.DenNgay in
        /// AutoBindData_0.
        /// </summary>
        int[] cell_1_2_1_ct2 = GeneralFunctions.ArrayCellId("AH_67");
        int[] cell_1_2_1_ct3 = GeneralFunctions.ArrayCellId("AT_67");

        // Path Checkboxes
        string pathMuc_1_3_2_1_co = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.2.1/thayDoiBCTC_Co";
        /// <summary>
        /// Static-cell paths, matched by exact string equality against HTKKCMCCellInfo.Path. If a
        /// path has no template cell, Find returns null and the next CellTemplate access throws.
        /// </summary>
        string pathMuc_1_3_2_1_khong = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.2.1/thayDoiBCTC_Khong";

        /// <summary>
        /// Second yes/no pair, under the nested ChiTietQuyDinhChiuThue node.
        /// </summary>
        string pathMuc_1_3_2_1_d_co = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.2.1/ThongTinQuyDinhChiuThue/ChiTietQuyDinhChiuThue/giamTruTrachNhiem_Co";
        string pathMuc_1_3_2_1_d_khong = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.2.1/ThongTinQuyDinhChiuThue/ChiTietQuyDinhChiuThue/giamTruTrachNhiem_Khong";

        string pathMuc_1_3_2_2_co = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.2.2/thayDoiBCTC_Co";
        string pathMuc_1_3_2_2_khong = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.2.2/thayDoiBCTC_Khong";

        /// <summary>
        /// Single checkbox; its row is passed as both ends of the pair.
        /// </summary>
        string pathMuc_1_3_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.3/thayDoi_AnhHuong";

        /// <summary>
        /// These two cells and the two 3.8.3 cells below keep their template number format when
        /// ThayDoiDonViTien_Tk changes decimal places.
        /// </summary>
        string path_Muc_2_3_ct4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.3/soQuocGia_ThueTTTC";
        string path_Muc_2_3_ct6 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.3/soQuocGia";

        string path_Muc_3_8_3_TongCt3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.8.3/tongSoLuongNhanVien";
        string path_Muc_3_8_3_TongCt5 = "path_tong_ct5";

        // Path tables
        string tablePath_Muc_1_3_2_1_b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.2.1/ThongTinDVHopThanh/ChiTietTTDVHopThanh";
        string tablePath_Muc_1_3_2_1_d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.2.1/ThongTinQuyDinhChiuThue/ChiTietQuyDinhChiuThue/ChiTietTTQuyDinhChiuThue";

        /// <summary>
        /// Columns CI and CO of this table keep their format during currency reformatting.
        /// </summary>
        string tablePath_Muc_1_3_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_1/Muc_1.3.3/ChiTietThayDoi";

        string tablePath_Muc_2_1_2_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.1.2.1/ChiTietQDGiamTru";
        string tablePath_Muc_2_1_2_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_2/Muc_2.1.2.2/ChiTietGiamTruTN";

        /// <summary>
        /// Target of the coded rows copied from table 4.1.1.
        /// </summary>
        string tablePath_Muc_3_1_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.1.1/ChiTietXacDinhTN_Lo";

        /// <summary>
        /// Target of the coded rows copied from table 4.2.1.
        /// </summary>
        string tablePath_Muc_3_2_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.1/ChiTietTongSoThueDC";

        /// <summary>
        /// Table 3.8.1 is summed on load and has CN derived from BR and CF. Its column CF keeps its
        /// format, and its rows are the source for sheet-1 table II.
        /// </summary>
        string tablePath_Muc_3_8_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.8.1/Bang1/ChiTietBang1";

        string tablePath_Muc_3_2_4_1_a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.4.1/TomTatTongQuat/ChiTietTomTatTongQuat";
        string tablePath_Muc_3_2_4_1_b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.4.1/PhanTichDieuChinh/ChiTietPhanTichDieuChinh";
        
        /// <summary>
        /// An edit in column D of a row coded "02" expands that row into six rows and triggers
        /// sibling-row syncing.
        /// </summary>
        string tablePath_Muc_3_2_4_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.4.2/ChiTietCoCheThuHoi";
        
        string tablePath_Muc_3_2_4_3_a1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.4.3/Muc_a.1/ChiTietKTHoanLai";
        string tablePath_Muc_3_2_4_3_a2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.4.3/Muc_a.2/ChiTietTSHoanLai";
        string tablePath_Muc_3_2_4_3_b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.4.3/Muc_b/ChiTietPhaiTra";

        string tablePath_Muc_3_3_3_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.3.3/Muc_3.3.3.1/ChiTietThuHoi";

        /// <summary>
        /// Tables 3.4, 3.5.1, 3.6 and 3.7 are used only to choose which columns keep their format
        /// during reformatting.
        /// </summary>
        string tablePath_Muc_3_4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.4/ChiTietApDung";

        string tablePath_Muc_3_5_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.5.1/ChiTietSoThueBS";

        string tablePath_Muc_3_6 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.6/ChiTietSoThueBoSungTT";

        string tablePath_Muc_3_7 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.7/ChiTietTinhToanThueBs";

        /// <summary>
        /// Columns V and AJ of this table keep their format during reformatting.
        /// </summary>
        string tablePath_Muc_3_8_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.8.3/ChiTietKhauTruThue";

        string tablePath_Muc_4_1_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.1.1/ChiTietDanhSach";

        /// <summary>
        /// Tables 4.1.2 and 4.1.3 share the CL rules in TinhCongThuc_Tk_4_1_2 and
        /// TinhCongThuc_Tk_4_1_3.
        /// </summary>
        string tablePath_Muc_4_1_2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.1.2/ChiTietPhanBoCSTT";

        string tablePath_Muc_4_1_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.1.3/ChiTietPhanBoDVTC";

        /// <summary>
        /// Columns CO and CC of 4.1.5 keep their format during reformatting.
        /// </summary>
        string tablePath_Muc_4_1_5 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.1.5/ChiTietDieuChinhTNQD";

        string tablePath_Muc_4_2_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.2.1/ChiTietDieuChinhCP";

        string tablePath_Muc_4_2_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.2.3/ChiTietDieuChinhHoanLai";

        /// <summary>
        /// Each data row of this table holds a BC/BH checkbox pair that resetOtherCheckboxTK keeps
        /// exclusive.
        /// </summary>
        string tablePath_Muc_4_3_3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_4/Muc_4.3.3/ChiTietLuaChonDieuChinh";

        string path_Muc_3_2_4_3_NamChuyenTiep = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Muc_3/Muc_3.2.4.3/nam_ChuyenTiep";

        // PL_01_1 Cells
        int[] cellMaCt9 = GeneralFunctions.ArrayCellId("AA_26");
        /// <summary>
        /// The two ct10 checkboxes on sheet 1. LockUnLock_Pl_01_1 keeps them mutually exclusive and
        /// forces VND on when the main-sheet code is VND.
        /// </summary>
        int[] cellCt10_KhacVnd_Pl_01_1 = GeneralFunctions.ArrayCellId("G_29");
        int[] cellCt10_Vnd_Pl_01_1 = GeneralFunctions.ArrayCellId("M_29");
        /// <summary>
        /// Only the row of this id is used, to set the edit state of the static cells on that row.
        /// </summary>
        int[] cellCt11_TiGia_Pl_01_1 = GeneralFunctions.ArrayCellId("C_31");

        /// <summary>
        /// Table II on sheet 1 is filled from main-sheet table 3.8.1. The static cell at
        /// sumCt10_Path_Muc_II receives the column T total of its rows coded "02".
        /// </summary>
        string tablePath_Muc_II = "TKhai_01_TNDN_IIR/Muc_II/so_ThueTNDN/ChiTiet";
        string sumCt10_Path_Muc_II = "TKhai_01_TNDN_IIR/Muc_II/so_ThueTNDN/tong_SoThuePhanBo";

        /// <summary>
        /// ct17 and ct18 are left out of the general sheet-1 reformat; only ct17 gets its own 0 or
        /// 2 decimals afterwards.
        /// </summary>
        string ct17PlPath = "TKhai_01_TNDN_IIR/Muc_III/ct17";
        string ct18PlPath = "TKhai_01_TNDN_IIR/Muc_III/ct18";

        /// <summary>
        /// Static cells on sheet 1 holding the summary value, currency name and currency code read
        /// by the KHBS-sheet handling.
        /// </summary>
        string pathTongHopKhbs = "path_tong_hop_khbs";
        string pathTenDonViTienKhbs = "path_ten_don_vi_tien_khbs";
        string pathMaDonViTienKhbs = "path_ma_don_vi_tien_khbs";

        // PL01_2
        JArray mapAnHienBang = null;

        /// <summary>
        /// Detail table of sheet 2; it is the only table that ThayDoiDonViTien_Pl_01_2 reformats.
        /// </summary>
        string tablePath_Pl_01_2 = "TKhai_01_TM/ChiTiet";

        /// <summary>
        /// Cell on the KHBS sheet whose decimal places follow the sheet-1 KHBS currency code.
        /// </summary>
        string pathKhbs_A_I_3_b = "PL01_KHBS/Muc_A/Muc_I/Muc_3/ct3b";

        /// <summary>
        /// mapAnHienBang stays null and mapCongThuc stays empty until AutoBindData_0 loads them.
        /// While mapCongThuc is empty, the static-cell search in TinhCongThucChoSua_Tk never
        /// matches.
        /// </summary>
        List<MapCongThuc> mapCongThuc = new List<MapCongThuc>();

        /// Ham AutoBindData ket thuc
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Prepares the main sheet. All steps run in order inside one try, so an exception
            // skips every later step; examples are a period string shorter than five characters, a
            // missing JSON file, or a template path with no match.
            try
            {
                int iVal26 = HTKKFile.ColumnLettersToIndex("Z");
                
                #region "formao kỳ báo cáo"
                // Template info and the live sheet are paired by the same index throughout this
                // class.
                HTKKCMCSheetInfo sInfo0 = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView sView0 = winFpSpread.Sheets[0];
                // Substring(0, 5) keeps the first five characters of each period bound and throws
                // on a shorter string.
                sView0.Cells[cell_1_2_1_ct2[1], cell_1_2_1_ct2[0]].Text = PeriodInfo.TuNgay.Substring(0,5);
                sView0.Cells[cell_1_2_1_ct3[1], cell_1_2_1_ct3[0]].Text = PeriodInfo.DenNgay.Substring(0, 5);
                #endregion


                #region "map ẩn hiện bảng từ file"

                // The path is relative, so it resolves against the process working directory. The
                // top-level key equal to this form's MenuID selects the show/hide array; if that
                // key is absent, the indexer returns null and mapAnHienBang stays null.
                string text = File.ReadAllText("MapAnHienCotTrongBang.json");
                JObject json = JObject.Parse(text);
                mapAnHienBang = (JArray)json[ToKhaiInfo.MenuID];

                #endregion
                ////Xử lý chung không phụ thuộc vào từng tờ khai
                GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                // Loaded before any change handler reads it; later formula updates search this
                // list by MCTPath.
                mapCongThuc = GeneralFunctions.MapCongThucChoSua(PeriodInfo.menuID);

                //// Đổi đơn vị tiền
                ThayDoiDonViTien_Tk(sView0, sInfo0);

                // For form type "B", the currency-name cell is passed to LockUnLockCol with true,
                // false, the same flags the sheet-1 ct10 cells get in that case.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    GeneralFunctions.LockUnLockCol(sView0, cell_TenDonViTien[1] + 1, cell_TenDonViTien[0] + 1, true, false);
                }

                //// Ẩn hiện cột
                GeneralFunctions.lockUnlockColsInTableByFile(sView0, sInfo0, -1, -1, mapAnHienBang);

                // Tinh toán các công thức có sẵn 
                LoadCongThucCacBangTheoFileTk(sView0, sInfo0);

                // Lock các bảng tổng số năm chuyển tiếp 
                HTKKCMCCellInfo cell3_8_4 = sInfo0.StaticCells.Find(x => x.Path == path_Muc_3_2_4_3_NamChuyenTiep);
                // RowIndex and ColIndex are one-based, hence the -1 when reading the transit-year
                // cell.
                string value3_8_4 = sView0.Cells[(cell3_8_4.CellTemplate.RowIndex) - 1, (cell3_8_4.CellTemplate.ColIndex) - 1].Text;

                // On load only the mismatch case acts: the locking call runs when the cell is
                // empty or differs from PeriodInfo.Nam. When the cell equals the year, the tables
                // keep their template state.
                if (string.IsNullOrEmpty(value3_8_4) || value3_8_4 != PeriodInfo.Nam)
                    lockUnlockTableNamChuyenTiep_3_2_4_3(sView0, sInfo0, PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the file-driven sums for tables 3.8.1, 4.1.1, 4.2.1 and 4.2.3. Each call passes the
        /// table's first data row and column D, the same arguments CellChange_0 passes for a column
        /// D edit. A table path without a match makes Find return null and throws; AutoBindData_0
        /// catches and logs it.
        /// </summary>
        public void LoadCongThucCacBangTheoFileTk(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            {
                HTKKCMCTableInfo table_8_1 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_3_8_1);
                int dataStart_8_1 = table_8_1.Location.DataLocationTemplateRowStart;
                GeneralFunctions.sumInTableByFile(sView, sInfo, dataStart_8_1, HTKKFile.ColumnLettersToIndex("D"), mapAnHienBang);
            }

            {
                HTKKCMCTableInfo Table_4_1_1 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_4_1_1);
                int dataStart_4_1_1 = Table_4_1_1.Location.DataLocationTemplateRowStart;
                GeneralFunctions.sumInTableByFile(sView, sInfo, dataStart_4_1_1, HTKKFile.ColumnLettersToIndex("D"), mapAnHienBang);
            }

            {
                HTKKCMCTableInfo Table_4_2_1 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_4_2_1);
                int dataStart_4_2_1 = Table_4_2_1.Location.DataLocationTemplateRowStart;
                GeneralFunctions.sumInTableByFile(sView, sInfo, dataStart_4_2_1, HTKKFile.ColumnLettersToIndex("D"), mapAnHienBang);
            }

            {
                HTKKCMCTableInfo Table_4_2_3 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_4_2_3);
                int dataStart_4_2_3 = Table_4_2_3.Location.DataLocationTemplateRowStart;
                GeneralFunctions.sumInTableByFile(sView, sInfo, dataStart_4_2_3, HTKKFile.ColumnLettersToIndex("D"), mapAnHienBang);
            }
            
        }

        /// <summary>
        /// Prepares sheet 1: currency formatting and ct10/ct11 locking first. Then, for form type
        /// "B", it rewrites the map entry of path_tong_hop_khbs, choosing MCT [18] with the
        /// foreign-currency caption or MCT [17] with the other caption.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                SheetView sViewPl0101 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoPl0101 = ToKhaiInfo.SheetInfos[1];

                #region "Xử lý chung không phụ thuộc vào từng tờ khai"
                // LockUnLock_Pl_01_1 runs before ct10 is read here. So when the main-sheet code is
                // VND, the VND box is already forced on.
                ThayDoiDonViTien_Pl_01_1(winFpSpread, ToKhaiInfo);
                LockUnLock_Pl_01_1(winFpSpread, ToKhaiInfo, -1, -1);

                #region "lock ct10"
                // This currency code comes from sheet 1 (AA_26), not from the main-sheet code
                // cell.
                string madonvitien = sViewPl0101.Cells[cellMaCt9[1], cellMaCt9[0]].Text;
                // An empty checkbox value (null) converts to false.
                bool ct10Vnd = Convert.ToBoolean(sViewPl0101.Cells[cellCt10_Vnd_Pl_01_1[1], cellCt10_Vnd_Pl_01_1[0]].Value);
                // For type "B", both ct10 boxes are passed to LockUnLockCol with true, false.
                // These are the last flags set on them in this method.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    GeneralFunctions.LockUnLockCol(sViewPl0101, cellCt10_KhacVnd_Pl_01_1[1] + 1, cellCt10_KhacVnd_Pl_01_1[0] + 1, true, false);
                    GeneralFunctions.LockUnLockCol(sViewPl0101, cellCt10_Vnd_Pl_01_1[1] + 1, cellCt10_Vnd_Pl_01_1[0] + 1, true, false);

                }
                #endregion

                if (PeriodInfo.LoaiToKhai == "B")
                {
                    HTKKCMCCellInfo cellTongHopKhbs = sInfoPl0101.StaticCells.Find(x => x.Path == pathTongHopKhbs);
                    // Example: code "USD" with the VND box ticked selects [18]. Code "VND", or
                    // "USD" with the box unticked, selects [17].
                    if (madonvitien != "VND" && ct10Vnd) // ngoai te, nop bang VND
                    {
                        GeneralFunctions.UpdateFileMapMctKhbs(PeriodInfo.menuID, "MCTPath", "path_tong_hop_khbs", "MCT", "[18]");
                        GeneralFunctions.UpdateFileMapMctKhbs(PeriodInfo.menuID, "MCTPath", "path_tong_hop_khbs", "Caption", "Tổng số thuế phân bổ cho công ty mẹ từ số thuế bổ sung của các đơn vị hợp thành chịu thuế suất thấp sau khi bù trừ nghĩa vụ thuế theo đồng Việt Nam trong trường hợp khai Tờ khai thông tin bằng đồng ngoại tệ và lựa chọn khai Tờ khai thuế TNDN bổ sung, nộp thuế TNDN bổ sung bằng đồng Việt Nam (nếu có)");

                    }
                    else
                    {
                        GeneralFunctions.UpdateFileMapMctKhbs(PeriodInfo.menuID, "MCTPath", "path_tong_hop_khbs", "MCT", "[17]");
                        GeneralFunctions.UpdateFileMapMctKhbs(PeriodInfo.menuID, "MCTPath", "path_tong_hop_khbs", "Caption", "Tổng số thuế phân bổ cho công ty mẹ tại Việt Nam từ số thuế bổ sung của các đơn vị hợp thành chịu thuế suất thấp sau khi bù trừ nghĩa vụ thuế theo quy định IIR");
                    }

                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Prepares sheet 2 by reformatting its detail table for the main-sheet currency code.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                ThayDoiDonViTien_Pl_01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }

        }

        //// phu luc 01-9
        public void AutoBindData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            // Copies currency settings from sheet 1 to the last two sheets, and only for form type
            // "B". Those sheets are taken by position, so ToKhaiInfo.SheetInfos and
            // winFpSpread.Sheets must list them in the same order.
            try
            {
                SheetView sViewPl0101 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoPl0101 = ToKhaiInfo.SheetInfos[1];

                // Count-1 is used as the PL 01-9 sheet and Count-2 as the KHBS sheet.
                int pl0109SheetIndex = ToKhaiInfo.SheetInfos.Count - 1;
                SheetView sViewPl0109 = winFpSpread.Sheets[pl0109SheetIndex];
                HTKKCMCSheetInfo sInfoPl0109 = ToKhaiInfo.SheetInfos[pl0109SheetIndex];

                int khbsSheetIndex = ToKhaiInfo.SheetInfos.Count - 2;
                SheetView sViewKHBS = winFpSpread.Sheets[khbsSheetIndex];
                HTKKCMCSheetInfo sInfoKHBS = ToKhaiInfo.SheetInfos[khbsSheetIndex];

                #region "Sheet KHBS"
                #region "Xử lý chung không phụ thuộc vào từng tờ khai"
                //// Đổi đơn vị tiền cho các cell tham chieu
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    if (PeriodInfo.LoaiToKhai == "B")
                    {
                        // The KHBS-sheet cell is checked for null before use; the sheet-1
                        // currency-code cell is read without a check.
                        HTKKCMCCellInfo cellIsuiTuXd_A1_I3_b = sInfoKHBS.StaticCells.Find(x => x.Path == pathKhbs_A_I_3_b);
                        HTKKCMCCellInfo cellMaDonViTienKhbs = sInfoPl0101.StaticCells.Find(x => x.Path == pathMaDonViTienKhbs);
                        string donVitien = sViewPl0101.Cells[(cellMaDonViTienKhbs.CellTemplate.RowIndex) - 1, (cellMaDonViTienKhbs.CellTemplate.ColIndex) - 1].Text;

                        if (cellIsuiTuXd_A1_I3_b != null)
                        {
                            FarPoint.Win.Spread.CellType.NumberCellType cellType = sViewKHBS.Cells[(cellIsuiTuXd_A1_I3_b.CellTemplate.RowIndex) - 1, (cellIsuiTuXd_A1_I3_b.CellTemplate.ColIndex) - 1].CellType as FarPoint.Win.Spread.CellType.NumberCellType;
                            // Gives 0 places for code "VND" and 2 for any other code, including an
                            // empty cell. The changed type object is assigned back to the cell; a
                            // non-number cell type makes the as-cast null, and the assignment
                            // throws into the catch.
                            cellType.DecimalPlaces = donVitien == "VND" ? 0 : 2;
                            sViewKHBS.Cells[(cellIsuiTuXd_A1_I3_b.CellTemplate.RowIndex) - 1, (cellIsuiTuXd_A1_I3_b.CellTemplate.ColIndex) - 1].CellType = cellType;
                        }
                    }

                    // BQ_39 is written on the last sheet and AA_37 on the KHBS sheet, both with
                    // the currency name read from sheet 1.
                    int[] idTenDonViTienKhbs = GeneralFunctions.ArrayCellId("BQ_39");
                    int[] idTenDonViTienPlQt = GeneralFunctions.ArrayCellId("AA_37");

                    HTKKCMCCellInfo cellTenDonViTienKhbs = sInfoPl0101.StaticCells.Find(x => x.Path == pathTenDonViTienKhbs);
                    string tenDonViTien = sViewPl0101.Cells[(cellTenDonViTienKhbs.CellTemplate.RowIndex) - 1, (cellTenDonViTienKhbs.CellTemplate.ColIndex) - 1].Text;
                    sViewPl0109.Cells[idTenDonViTienKhbs[1], idTenDonViTienKhbs[0]].Value = tenDonViTien;
                    sViewKHBS.Cells[idTenDonViTienPlQt[1], idTenDonViTienPlQt[0]].Value = tenDonViTien;


                }


                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }

        }
        /// /Event Change
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Runs on every main-sheet edit. Each step checks for itself whether the edited row
            // and column concern it. Row expansion runs before the sibling-row sync and the column
            // D sums, so those steps see the inserted rows.
            try
            {
                HTKKCMCSheetInfo sInfoTk = ToKhaiInfo.SheetInfos[0];
                SheetView sViewTk = winFpSpread.Sheets[0];

                #region "DaysangPL01_1"
                // Any edit on the currency-code row, not only in the code cell, reformats sheets
                // 0, 1 and 2. It also re-evaluates the ct10 and ct11 edit states on sheet 1.
                if (iRow == cell_MaDonViTien[1] + 1)
                {
                    ThayDoiDonViTien_Tk(sViewTk, sInfoTk);
                    ThayDoiDonViTien_Pl_01_1(winFpSpread, ToKhaiInfo);
                    ThayDoiDonViTien_Pl_01_2(winFpSpread, ToKhaiInfo);
                    LockUnLock_Pl_01_1(winFpSpread, ToKhaiInfo, -1, -1);

                }

                // A column D edit refreshes the file-driven show/hide state of that row.
                if (iCol == colD)
                    GeneralFunctions.lockUnlockColsInTableByFile(sViewTk, sInfoTk, (int)iRow, (int)iCol, mapAnHienBang);

                TinhCongThucChoSua_Tk(sViewTk, sInfoTk, (int)iRow, (int)iCol);
                // Copies 3.8.1 into sheet-1 table II whenever the edited row lies in 3.8.1's
                // range, whatever the column.
                DayBangTuToKhaiSangPl_01_1_Table3_8_1(winFpSpread, ToKhaiInfo, (int)iRow, (int)iCol);

                #endregion

                #region "Thao tac day bang nhieu dong the loai"

                // Each copy checks the edited row against its own source table's range, so only
                // copies whose range contains the row do work.
                DayBangTu_4_1_1Sang_3_1_1(winFpSpread, ToKhaiInfo, (int)iRow, (int)iCol);
                DayBangTu_4_2_1Sang_3_2_1(winFpSpread, ToKhaiInfo, (int)iRow, (int)iCol);
                DayBangTu_4_2_3Sang_3_2_4_1_b(winFpSpread, ToKhaiInfo, (int)iRow, (int)iCol);

                #endregion

                #region "Thao tac them nhieu dong noi dung thay doi"   
                // bang 3.2.4.2
                List<int> cols3_2_4_2 = new List<int>();
                // Column order matters: the i-th new row gets the first i of these columns passed
                // to LockUnLockCol.
                cols3_2_4_2.Add(HTKKFile.ColumnLettersToIndex("BI"));
                cols3_2_4_2.Add(HTKKFile.ColumnLettersToIndex("BO"));
                cols3_2_4_2.Add(HTKKFile.ColumnLettersToIndex("BT"));
                cols3_2_4_2.Add(HTKKFile.ColumnLettersToIndex("BZ"));
                cols3_2_4_2.Add(HTKKFile.ColumnLettersToIndex("CF"));
                ThemNhieuDongNamTaiChinh_3_2_4_2(sViewTk, sInfoTk, (int)iRow, (int)iCol, tablePath_Muc_3_2_4_2, cols3_2_4_2);
                //bang 3.3.3.1
                List<int> cols3_3_3_1 = new List<int>();
                cols3_3_3_1.Add(HTKKFile.ColumnLettersToIndex("BI"));
                cols3_3_3_1.Add(HTKKFile.ColumnLettersToIndex("BO"));
                cols3_3_3_1.Add(HTKKFile.ColumnLettersToIndex("BT"));
                cols3_3_3_1.Add(HTKKFile.ColumnLettersToIndex("BZ"));
                cols3_3_3_1.Add(HTKKFile.ColumnLettersToIndex("CF"));
                ThemNhieuDongNamTaiChinh_3_3_3_1(sViewTk, sInfoTk, (int)iRow, (int)iCol, tablePath_Muc_3_3_3_1, cols3_3_3_1);
                #endregion

                #region "Thao tac sua mot dong noi dung"
                // bang 3.2.4.2
                sua1DongCacDongKhacCungLoaiAnTheo(sViewTk, sInfoTk, (int)iRow, (int)iCol, tablePath_Muc_3_2_4_2, "FS", "02", "W", "FU");
                // Two calls per table: one syncs column W together with FU, the other syncs AG
                // alone. Both act only on rows whose FS value is "02".
                sua1DongCacDongKhacCungLoaiAnTheo(sViewTk, sInfoTk, (int)iRow, (int)iCol, tablePath_Muc_3_2_4_2, "FS", "02", "AG", "");
                //bang 3.3.3.1
                sua1DongCacDongKhacCungLoaiAnTheo(sViewTk, sInfoTk, (int)iRow, (int)iCol, tablePath_Muc_3_3_3_1, "FS", "02", "W", "FU");
                sua1DongCacDongKhacCungLoaiAnTheo(sViewTk, sInfoTk, (int)iRow, (int)iCol, tablePath_Muc_3_3_3_1, "FS", "02", "AG", "");
                #endregion

                #region "lock table nam chuyen tiep 3_2_4_3 khi sua 3_2_4_3 cell nam chuyen tiep"

                HTKKCMCCellInfo cell3_8_4 = sInfoTk.StaticCells.Find(x => x.Path == path_Muc_3_2_4_3_NamChuyenTiep);
                // RowIndex is one-based like iRow, so the two are compared without adjustment.
                if (iRow == cell3_8_4.CellTemplate.RowIndex)
                {
                    lockUnlockTableNamChuyenTiep_3_2_4_3(sViewTk, sInfoTk, PeriodInfo);
                }
                #endregion


                #region "Thao tac fomat tat ca cac bang co cong thuc - tinh toan lai cong thu theo nam thay doi"
                // fomat tat ca cac bang co cong thuc
                if (iCol == colD)
                    GeneralFunctions.sumInTableByFile(sViewTk, sInfoTk, (int)iRow, (int)iCol, mapAnHienBang);

                // Both CL formulas run on every edit. Each does nothing unless the row lies in its
                // table and the column is D, AX or CC.
                TinhCongThuc_Tk_4_1_2(sViewTk, sInfoTk, (int)iRow, (int)iCol);
                TinhCongThuc_Tk_4_1_3(sViewTk, sInfoTk, (int)iRow, (int)iCol);


                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// For sheet-1 edits: a column C edit refreshes show/hide, then the formula hook runs, then
        /// a column C edit redoes the file-driven sums for that row.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                SheetView sView = winFpSpread.Sheets[1];
                #region "Luc dong"
                if (iCol == colC)
                    GeneralFunctions.lockUnlockColsInTableByFile(sView, sInfo, (int)iRow, (int)iCol, mapAnHienBang);
                TinhCongThucChoSua_Pl01_1(sView, sInfo, (int)iRow, (int)iCol);

                if (iCol == colC)
                    GeneralFunctions.sumInTableByFile(sView, sInfo, (int)iRow, (int)iCol, mapAnHienBang);


                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet-2 edits run only the formula-map update, which reacts just to columns T and X.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                SheetView sView = winFpSpread.Sheets[2];
                #region "Luc dong"
                TinhCongThucChoSua_Pl01_2(sView, sInfo, (int)iRow, (int)iCol);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void SheetTabChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex)
        {

        }

        //Check validate
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // These two checks recolour tabs 0 and 1 from the warning levels. Validation then
            // fails if tab 0, 1 or 2 is pink; tab 2 is not recoloured here and keeps whatever
            // colour it already had.
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL_01_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            

            if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                return false;

            if (winFpSpread.TabStrip[1].BackColor == Color.Pink)
                return false;

            if (winFpSpread.TabStrip[2].BackColor == Color.Pink)
                return false;

            return true;
        }

        /// <summary>
        /// Colours tab 0 from levelWarning key 0: 2 gives pink, 1 yellow, anything else white. An
        /// absent key leaves the level at 0, which gives white.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelPageTk = 0;
                levelWarning.TryGetValue(0, out levelPageTk);

                HTKKCMCSheetInfo sInfoMau = ToKhaiInfo.SheetInfos[0];

                if (levelPageTk == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelPageTk == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same colouring as checkTKChinh, for tab 1 from levelWarning key 1.
        /// </summary>
        private void checkPL_01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelPageTk = 0;
                levelWarning.TryGetValue(1, out levelPageTk);

                int colD_Api = HTKKFile.ColumnLettersToIndex("E");

                HTKKCMCSheetInfo sInfoTk = ToKhaiInfo.SheetInfos[0];
                HTKKCMCSheetInfo sInfoPl01_1 = ToKhaiInfo.SheetInfos[1];

                SheetView sViewTk = winFpSpread.Sheets[0];
                SheetView sViewPl01_1 = winFpSpread.Sheets[1];

                if (levelPageTk == 2)
                    sViewPl01_1.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (levelPageTk == 1)
                    sViewPl01_1.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sViewPl01_1.FpSpread.TabStrip[1].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks each non-empty column E entry of the sheet-2 detail table against the non-empty
        /// column Z texts of a main-sheet table. Each unmatched entry is marked pink with the E_103
        /// message and the level rises to 2; tab 2 is then coloured. If column Z yields no values,
        /// every non-empty entry is marked.
        /// </summary>
        private void checkPL_01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelPageTk = 0;
                levelWarning.TryGetValue(2, out levelPageTk);

                int colD_Api = HTKKFile.ColumnLettersToIndex("E");

                HTKKCMCSheetInfo sInfoTk = ToKhaiInfo.SheetInfos[0];
                HTKKCMCSheetInfo sInfoPl01_2 = ToKhaiInfo.SheetInfos[2];

                SheetView sViewTk = winFpSpread.Sheets[0];
                SheetView sViewPl01_2 = winFpSpread.Sheets[2];

                string msgCt103 = HTKKFile.GetMessage(sViewPl01_2, GeneralFunctions.ArrayCellId("E_103"));

                HTKKCMCTableInfo table_Pl_01_2 = sInfoPl01_2.Tables.Find(x => x.TablePath == tablePath_Pl_01_2);

                HTKKCMCTableInfo table_ThongTinDuLieu = sInfoTk.Tables.Find(x => x.TablePath == "ff");
                int dataStart_ThongTinDuLieu = table_ThongTinDuLieu.Location.DataLocationTemplateRowStart;

                List<string> values = new List<string>();

                for (int i = 0; i < table_ThongTinDuLieu.RowsValues.Count; i++)
                {
                    // dataStart is one-based, so data row i is at zero-based dataStart + i - 1.
                    string value = sViewTk.Cells[dataStart_ThongTinDuLieu + i - 1, HTKKFile.ColumnLettersToIndex("Z") - 1].Text;
                    if (!string.IsNullOrEmpty(value))
                    {
                        values.Add(value);
                    }
                }

                int dataStart_Pl_01_2 = table_Pl_01_2.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table_Pl_01_2.RowsValues.Count; i++)
                {
                    string value23 = sViewPl01_2.Cells[dataStart_Pl_01_2 + i - 1, colD_Api - 1].Text;
                    if (!string.IsNullOrEmpty(value23))
                    {
                        if (values.Count == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewPl01_2, dataStart_Pl_01_2 + i - 1, colD_Api - 1, msgCt103);
                            levelPageTk = 2;
                        }
                        else
                        {
                            // Exact, case-sensitive string comparison.
                            if (!values.Contains(value23))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPl01_2, dataStart_Pl_01_2 + i - 1, colD_Api - 1, msgCt103);
                                levelPageTk = 2;
                            }
                        }
                    }
                }

                // A level of 2 passed in through levelWarning keeps the tab pink even when every
                // entry matches.
                if (levelPageTk == 2)
                    sViewPl01_2.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (levelPageTk == 1)
                    sViewPl01_2.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sViewPl01_2.FpSpread.TabStrip[2].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        ///Ket thuc check validate
        public int checkValidateTable1ColOk(SheetView sView, HTKKCMCTableInfo table, List<int> colsCheck, string mess)
        {
            // Returns 2 if at least one data row has all checked columns still at their template
            // default, marking those cells pink with mess; otherwise returns 0. Example: with
            // colsCheck {BI, BO} and defaults "0", a row where both cells are blank or 0 is
            // marked.
            int result = 0;
            int dataStart = table.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                bool isDefault = true;
                foreach (HTKKCMCTableCellInfo cellInfo in table.RowsInfo.Cells)
                {
                    try
                    {
                        if (colsCheck.Contains(cellInfo.CellTemplate.ColIndex))
                        {
                            //xoa bo validate
                            HTKKFile.RemoveValidate(sView, dataStart + i - 1, cellInfo.CellTemplate.ColIndex - 1, false);

                            // Controltype "16" cells compare as numbers, so a blank cell (null
                            // converts to 0) equals a default of "0". Other cells compare their
                            // text exactly.
                            if (cellInfo.Controltype == "16")
                            {
                                double value = Convert.ToDouble(sView.Cells[dataStart + i - 1, cellInfo.CellTemplate.ColIndex - 1].Value);
                                if (value != Convert.ToDouble(cellInfo.DefaultValue))
                                {
                                    isDefault = false;
                                }
                            }
                            else
                            {
                                string value = sView.Cells[dataStart + i - 1, cellInfo.CellTemplate.ColIndex - 1].Text;
                                if (value != cellInfo.DefaultValue)
                                {
                                    isDefault = false;
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed conversion is logged and that cell is skipped, so the row's
                        // status depends on the other checked cells.
                        HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                    }
                }
                if (isDefault)
                {
                    foreach (HTKKCMCTableCellInfo cellInfo in table.RowsInfo.Cells)
                    {
                        if (colsCheck.Contains(cellInfo.CellTemplate.ColIndex))
                            HTKKFile.SetNodeBackGroundPink(sView, dataStart + i - 1, cellInfo.CellTemplate.ColIndex - 1, mess);
                    }
                    // With an empty colsCheck no cell is compared, so every row counts as default
                    // and the result is 2 with nothing marked.
                    result = 2;
                }
            }
            return result;
        }


        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        //Ham su ly button Click

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                // Active indices are zero-based; +1 gives the one-based coordinates the helpers
                // compare with template RowIndex.
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex + 1;
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex + 1;

                resetOtherCheckboxTK(sView, sInfo, iRow, iCol);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Lock and Unlock khi click
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex + 1;
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex + 1;
                // Passing the clicked cell lets LockUnLock_Pl_01_1 clear the other ct10 box when
                // one is ticked.
                LockUnLock_Pl_01_1(winFpSpread, ToKhaiInfo, iRow, iCol);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #region "Ham xu ly"

        /// <summary>
        /// When a click lands on the row of a yes/no pair, resetOtherCheckboxStatic gets both rows
        /// of that pair and the clicked cell. Every path used here must exist in the template;
        /// otherwise Find returns null, the access throws, and ButtonClick_0 logs it.
        /// </summary>
        public void resetOtherCheckboxTK(SheetView sView, HTKKCMCSheetInfo sInfo, int iRowClick, int iColClick)
        {

            HTKKCMCCellInfo cell_1_3_2_1_co = sInfo.StaticCells.Find(x => x.Path == pathMuc_1_3_2_1_co);
            HTKKCMCCellInfo cell_1_3_2_1_khong = sInfo.StaticCells.Find(x => x.Path == pathMuc_1_3_2_1_khong);
            HTKKCMCCellInfo cell_1_3_2_1_d_co = sInfo.StaticCells.Find(x => x.Path == pathMuc_1_3_2_1_d_co);
            HTKKCMCCellInfo cell_1_3_2_1_d_khong = sInfo.StaticCells.Find(x => x.Path == pathMuc_1_3_2_1_d_khong);
            HTKKCMCCellInfo cell_1_3_2_2_co = sInfo.StaticCells.Find(x => x.Path == pathMuc_1_3_2_2_co);
            HTKKCMCCellInfo cell_1_3_2_2_khong = sInfo.StaticCells.Find(x => x.Path == pathMuc_1_3_2_2_khong);

            HTKKCMCCellInfo cell_1_3_3 = sInfo.StaticCells.Find(x => x.Path == pathMuc_1_3_3);



            // The cell_1_1 ids are zero-based, so +1 gives the one-based rows the helper expects.
            if (iRowClick == cell_1_1_co[1] + 1 || iRowClick == cell_1_1_khong[1] + 1)
                GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cell_1_1_co[1] + 1, cell_1_1_khong[1] + 1, iRowClick, iColClick);

            if (iRowClick == cell_1_3_2_1_co.CellTemplate.RowIndex || iRowClick == cell_1_3_2_1_khong.CellTemplate.RowIndex)
                GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cell_1_3_2_1_co.CellTemplate.RowIndex, cell_1_3_2_1_khong.CellTemplate.RowIndex, iRowClick, iColClick);

            if (iRowClick == cell_1_3_2_1_d_co.CellTemplate.RowIndex || iRowClick == cell_1_3_2_1_d_khong.CellTemplate.RowIndex)
                GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cell_1_3_2_1_d_co.CellTemplate.RowIndex, cell_1_3_2_1_d_khong.CellTemplate.RowIndex, iRowClick, iColClick);

            if (iRowClick == cell_1_3_2_2_co.CellTemplate.RowIndex || iRowClick == cell_1_3_2_2_khong.CellTemplate.RowIndex)
                GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cell_1_3_2_2_co.CellTemplate.RowIndex, cell_1_3_2_2_khong.CellTemplate.RowIndex, iRowClick, iColClick);

            // Single checkbox: its row is passed as both ends of the pair.
            if (iRowClick == cell_1_3_3.CellTemplate.RowIndex)
                GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, cell_1_3_3.CellTemplate.RowIndex, cell_1_3_3.CellTemplate.RowIndex, iRowClick, iColClick);

            HTKKCMCTableInfo table_Muc_4_3_3 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_4_3_3);
            int dataStart_Muc_4_3_3 = table_Muc_4_3_3.Location.DataLocationTemplateRowStart;
            
            // Rows from the first data row through dataStart + RowsValues.Count use the dynamic
            // reset between the BC and BH boxes of the clicked row.
            if (iRowClick >= dataStart_Muc_4_3_3 && iRowClick <= dataStart_Muc_4_3_3 + table_Muc_4_3_3.RowsValues.Count)
            {
                List<int> colCheckboxs = new List<int>();
                colCheckboxs.Add(HTKKFile.ColumnLettersToIndex("BC"));
                colCheckboxs.Add(HTKKFile.ColumnLettersToIndex("BH"));
                GeneralFunctions.resetOtherCheckboxDinamic(sView, sInfo, iRowClick, iColClick, colCheckboxs);
            }

        }

        /// <summary>
        /// Sets DecimalPlaces on every static cell with Controltype "16" except those in
        /// cellsBoQua. Each cellsBoQua entry is {RowIndex, ColIndex} in one-based template
        /// coordinates. Entries are matched element by element with SequenceEqual, so the row must
        /// come first.
        /// </summary>
        public void changFormatCellDecimalPlacesStatic(SheetView sView, HTKKCMCSheetInfo sInfo, int decimalPlaces, List<int[]> cellsBoQua)
        {
            try
            {
                // loc ra tất cả cell là ô nhập tiền
                List<HTKKCMCCellInfo> cellsTien = sInfo.StaticCells.FindAll(x => x.Controltype == "16");
                foreach (HTKKCMCCellInfo cell in cellsTien)
                {
                    int[] target = new int[] { cell.CellTemplate.RowIndex, cell.CellTemplate.ColIndex };
                    List<int[]> cellBoQuas = cellsBoQua.Where(a => a.SequenceEqual(target)).ToList();
                    if (cellBoQuas == null || cellBoQuas.Count == 0)
                    {
                        // The as-cast yields null for a non-number cell type, and the next line
                        // then throws. The catch logs it and the remaining cells keep their old
                        // format.
                        FarPoint.Win.Spread.CellType.NumberCellType cellType = sView.Cells[(cell.CellTemplate.RowIndex) - 1, (cell.CellTemplate.ColIndex) - 1].CellType as FarPoint.Win.Spread.CellType.NumberCellType;
                        cellType.DecimalPlaces = decimalPlaces;
                        // The change is written back by assigning the modified type object to the
                        // cell again.
                        sView.Cells[(cell.CellTemplate.RowIndex) - 1, (cell.CellTemplate.ColIndex) - 1].CellType = cellType;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Applies DecimalPlaces to each Controltype "16" column of the table not listed in
        /// colsBoQua. It covers the RowsValues.Count data rows from DataLocationTemplateRowStart.
        /// An empty colsBoQua reformats every such column.
        /// </summary>
        public void changFormatCellDecimalPlacesDinamic(SheetView sView, HTKKCMCTableInfo table, int decimalPlaces, List<int> colsBoQua)
        {
            #region changFormatCellDecimalPlacesDinamic tables
            try
            {
                // loc ra tất cả cell là ô nhập tiền
                List<HTKKCMCTableCellInfo> cells = table.RowsInfo.Cells.FindAll(x => !(colsBoQua.Contains(x.CellTemplate.ColIndex)) && x.Controltype == "16");

                int dataStart = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    foreach (HTKKCMCTableCellInfo cell in cells)
                    {
                        // As in the static version, a non-number cell type leads to an exception
                        // that ends the loop in the catch.
                        FarPoint.Win.Spread.CellType.NumberCellType cellType = sView.Cells[(dataStart + i) - 1, (cell.CellTemplate.ColIndex) - 1].CellType as FarPoint.Win.Spread.CellType.NumberCellType;
                        cellType.DecimalPlaces = decimalPlaces;
                        sView.Cells[(dataStart + i) - 1, (cell.CellTemplate.ColIndex) - 1].CellType = cellType;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            #endregion
        }

        /// <summary>
        /// Reformats every money cell of the main sheet from the code in cell_MaDonViTien. Example:
        /// "USD" gives 4 places, while "VND" or an empty cell gives 0. The rule is evaluated on
        /// each call, so switching back to VND restores 0.
        /// </summary>
        public void ThayDoiDonViTien_Tk(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            #region "fomat số"
            string madonvitien = sView.Cells[cell_MaDonViTien[1], cell_MaDonViTien[0]].Text;
            int decimalPlaces = string.IsNullOrEmpty(madonvitien) || madonvitien == "VND" ? 0 : 4;
            
            List<int[]> cellsBoQua = new List<int[]>();

            HTKKCMCCellInfo ct4TongSoQuocGiaThueThuNhap = sInfo.StaticCells.Find(x => x.Path == path_Muc_2_3_ct4);
            HTKKCMCCellInfo ct6TongSoQuocGiaDauTu = sInfo.StaticCells.Find(x => x.Path == path_Muc_2_3_ct6);
            HTKKCMCCellInfo ct3SoLuongLaoDongBq = sInfo.StaticCells.Find(x => x.Path == path_Muc_3_8_3_TongCt3);
            HTKKCMCCellInfo ct5SoTienDau = sInfo.StaticCells.Find(x => x.Path == path_Muc_3_8_3_TongCt5);

            // These four cells keep their format whatever the currency. Each must exist in the
            // template, or the CellTemplate access throws out of this method.
            cellsBoQua.Add(new int[2] { ct4TongSoQuocGiaThueThuNhap.CellTemplate.RowIndex, ct4TongSoQuocGiaThueThuNhap.CellTemplate.ColIndex });
            cellsBoQua.Add(new int[2] { ct6TongSoQuocGiaDauTu.CellTemplate.RowIndex, ct6TongSoQuocGiaDauTu.CellTemplate.ColIndex });
            cellsBoQua.Add(new int[2] { ct3SoLuongLaoDongBq.CellTemplate.RowIndex, ct3SoLuongLaoDongBq.CellTemplate.ColIndex });
            cellsBoQua.Add(new int[2] { ct5SoTienDau.CellTemplate.RowIndex, ct5SoTienDau.CellTemplate.ColIndex });

            changFormatCellDecimalPlacesStatic(sView, sInfo, decimalPlaces, cellsBoQua);

            List<int> colsList = new List<int>();

            // vì tạm thời không biết bảng nào trong template là bảng nào (không xét "ghi chú: cột nào không khóa làm mẫu"),
            // nên load hết bảng trong template ra nếu bảng nào phát hiện có trong spread thì lấy ra, format lại đơn vị tiền nếu cột cấu hình format=16
            foreach (HTKKCMCTableInfo tableTemplate in sInfo.Tables)
            {
                // The same list is reused for every table, so it is cleared first to stop one
                // table's exclusions reaching the next.
                colsList.Clear();

                HTKKCMCTableInfo table1_3_2_1_b = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_1_3_2_1_b);
                HTKKCMCTableInfo table1_3_2_1_d = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_1_3_2_1_d);
                HTKKCMCTableInfo table3_8_4 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_1_3_3);
                HTKKCMCTableInfo table3_10 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_2_1_2_1);

                HTKKCMCTableInfo table3_13 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_2_1_2_2);

                HTKKCMCTableInfo table3_17 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_3_4);

                HTKKCMCTableInfo table3_18_1 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_3_5_1);

                HTKKCMCTableInfo table3_18_2 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_3_6);

                HTKKCMCTableInfo table3_19 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_3_7);

                // Each table gets only the exclusion columns listed for its own path. A table that
                // matches none of these paths is reformatted in all its Controltype "16" columns.
                if (tableTemplate.TablePath == table1_3_2_1_b.TablePath)
                    colsList.Add(HTKKFile.ColumnLettersToIndex("CB")); // ct38

                if (tableTemplate.TablePath == table1_3_2_1_d.TablePath)
                    colsList.Add(HTKKFile.ColumnLettersToIndex("AU")); // ct9

                if (tableTemplate.TablePath == table3_8_4.TablePath)
                {
                    colsList.Add(HTKKFile.ColumnLettersToIndex("CI")); // ct76
                    colsList.Add(HTKKFile.ColumnLettersToIndex("CO")); // ct78
                }

                if (tableTemplate.TablePath == table3_10.TablePath)
                    colsList.Add(HTKKFile.ColumnLettersToIndex("BT")); // ct122

                if (tableTemplate.TablePath == table3_13.TablePath)
                    colsList.Add(HTKKFile.ColumnLettersToIndex("W")); // ct163

                if (tableTemplate.TablePath == table3_17.TablePath)
                    colsList.Add(HTKKFile.ColumnLettersToIndex("BR")); // ct223

                if (tableTemplate.TablePath == table3_18_1.TablePath)
                {
                    colsList.Add(HTKKFile.ColumnLettersToIndex("BT")); // ct235
                    colsList.Add(HTKKFile.ColumnLettersToIndex("BY")); // ct239
                    colsList.Add(HTKKFile.ColumnLettersToIndex("CO")); // ct258
                    colsList.Add(HTKKFile.ColumnLettersToIndex("CP")); // ct259
                }

                if (tableTemplate.TablePath == table3_18_2.TablePath)
                    colsList.Add(HTKKFile.ColumnLettersToIndex("BE")); // ct242

                if (tableTemplate.TablePath == table3_19.TablePath)
                    colsList.Add(HTKKFile.ColumnLettersToIndex("AQ")); // ct245

                if (tableTemplate.TablePath == tablePath_Muc_3_8_1)
                    colsList.Add(HTKKFile.ColumnLettersToIndex("CF"));

                if (tableTemplate.TablePath == tablePath_Muc_3_8_3)
                {
                    colsList.Add(HTKKFile.ColumnLettersToIndex("V"));
                    colsList.Add(HTKKFile.ColumnLettersToIndex("AJ"));
                }

                if (tableTemplate.TablePath == tablePath_Muc_4_1_5)
                {
                    colsList.Add(HTKKFile.ColumnLettersToIndex("CO"));
                    colsList.Add(HTKKFile.ColumnLettersToIndex("CC"));
                }

                changFormatCellDecimalPlacesDinamic(sView, tableTemplate, decimalPlaces, colsList);

            }
            #endregion
        }


        //thay doi don vi tien mau tk Pl_01_1
        public void ThayDoiDonViTien_Pl_01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            #region "fomat số"
            // Reformats sheet 1 from the main-sheet currency code, then gives ct17 and the KHBS
            // summary cell their own rules.
            SheetView sViewTk = winFpSpread.Sheets[0];

            HTKKCMCSheetInfo sInfoPl_01_1 = ToKhaiInfo.SheetInfos[1];
            SheetView sViewPl_01_1 = winFpSpread.Sheets[1];

            string madonvitien = sViewTk.Cells[cell_MaDonViTien[1], cell_MaDonViTien[0]].Text;
            // Same rule as the main sheet: empty or "VND" gives 0 places, any other code gives 4.
            int decimalPlaces = string.IsNullOrEmpty(madonvitien) || madonvitien == "VND" ? 0 : 4;

            HTKKCMCTableInfo tableII = sInfoPl_01_1.Tables.Find(x => x.TablePath == tablePath_Muc_II);
            List<int[]> cellsBoQua = new List<int[]>();
            HTKKCMCCellInfo ct17TongThue = sInfoPl_01_1.StaticCells.Find(x => x.Path == ct17PlPath);
            HTKKCMCCellInfo ct18ThueBoSung = sInfoPl_01_1.StaticCells.Find(x => x.Path == ct18PlPath);

            // ct17 and ct18 are skipped in the general pass. Only ct17 is set afterwards, so ct18
            // keeps its template format.
            cellsBoQua.Add(new int[2] { ct17TongThue.CellTemplate.RowIndex, ct17TongThue.CellTemplate.ColIndex });
            cellsBoQua.Add(new int[2] { ct18ThueBoSung.CellTemplate.RowIndex, ct18ThueBoSung.CellTemplate.ColIndex });

            changFormatCellDecimalPlacesStatic(sViewPl_01_1, sInfoPl_01_1, decimalPlaces, cellsBoQua);

            // ct17 định dạng theo đơn vị tiền của tờ khai
            FarPoint.Win.Spread.CellType.NumberCellType cellTypeCt17 = (FarPoint.Win.Spread.CellType.NumberCellType)sViewPl_01_1.Cells[ct17TongThue.CellTemplate.RowIndex - 1, ct17TongThue.CellTemplate.ColIndex - 1].CellType;
            // Only an exact "VND" gives 0 here. Any other code, including an empty cell, gives 2;
            // so an empty code leaves general cells at 0 places and ct17 at 2.
            cellTypeCt17.DecimalPlaces = madonvitien == "VND" ? 0 : 2;
            sViewPl_01_1.Cells[ct17TongThue.CellTemplate.RowIndex - 1, ct17TongThue.CellTemplate.ColIndex - 1].CellType = cellTypeCt17;

            // ô tổng hợp KHBS định dạng theo mã đơn vị tiền KHBS
            HTKKCMCCellInfo cellTongHopKhbs = sInfoPl_01_1.StaticCells.Find(x => x.Path == pathTongHopKhbs);
            HTKKCMCCellInfo cellMaDonViTienKhbs = sInfoPl_01_1.StaticCells.Find(x => x.Path == pathMaDonViTienKhbs);
            // The KHBS summary cell follows the currency code held on sheet 1 itself, independent
            // of the main-sheet code.
            string donViTienKhbs = sViewPl_01_1.Cells[cellMaDonViTienKhbs.CellTemplate.RowIndex - 1, cellMaDonViTienKhbs.CellTemplate.ColIndex - 1].Text;
            FarPoint.Win.Spread.CellType.NumberCellType cellTypeTongHop = (FarPoint.Win.Spread.CellType.NumberCellType)sViewPl_01_1.Cells[cellTongHopKhbs.CellTemplate.RowIndex - 1, cellTongHopKhbs.CellTemplate.ColIndex - 1].CellType;
            cellTypeTongHop.DecimalPlaces = donViTienKhbs == "VND" ? 0 : 2;
            sViewPl_01_1.Cells[cellTongHopKhbs.CellTemplate.RowIndex - 1, cellTongHopKhbs.CellTemplate.ColIndex - 1].CellType = cellTypeTongHop;

            //list luu cac cot can fomat
            List<int> colsList = new List<int>();
            // vì tạm thời không biết bảng nào trong template là bảng nào (không xét "ghi chú: cột nào không khóa làm mẫu"),
            // nên load hết bảng trong template ra nếu bảng nào phát hiện có trong spread thì lấy ra, format lại đơn vị tiền nếu cột cấu hình format=16
            foreach (HTKKCMCTableInfo tableTemplate in sInfoPl_01_1.Tables)
            {
                colsList.Clear();

                // Column S of table II keeps its format; other sheet-1 tables reformat all their
                // Controltype "16" columns.
                if (tableTemplate.TablePath == tablePath_Muc_II)
                    colsList.Add(HTKKFile.ColumnLettersToIndex("S"));

                changFormatCellDecimalPlacesDinamic(sViewPl_01_1, tableTemplate, decimalPlaces, colsList);

            }
            #endregion
        }


        //thay doi don vi tien mau tk Pl_01_2
        public void ThayDoiDonViTien_Pl_01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            #region "fomat số"
            // Formats only the detail table of sheet 2, with no excluded columns, using the
            // main-sheet rule of 0 or 4 places.
            SheetView sViewTk = winFpSpread.Sheets[0];

            HTKKCMCSheetInfo sInfoPl_01_2 = ToKhaiInfo.SheetInfos[2];
            SheetView sViewPl_01_2 = winFpSpread.Sheets[2];

            string madonvitien = sViewTk.Cells[cell_MaDonViTien[1], cell_MaDonViTien[0]].Text;
            int decimalPlaces = string.IsNullOrEmpty(madonvitien) || madonvitien == "VND" ? 0 : 4;

            // list luu cac cot can fomat
            List<int> colsList = new List<int>();

            // chỉ fomat cho bảng chi tiết
            HTKKCMCTableInfo tablePl_01_2 = sInfoPl_01_2.Tables.Find(x => x.TablePath == tablePath_Pl_01_2);
            changFormatCellDecimalPlacesDinamic(sViewPl_01_2, tablePl_01_2, decimalPlaces, colsList);
            #endregion
        }

        //tính toán công thức cho một số cột của table
        public void TinhCongThucChoSua_Tk(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol)
        {
            // Derives computed columns of the edited row in three tables. It then applies the
            // formula map when the row holds a mapped static cell or lies inside a table.
            HTKKCMCTableInfo table_III_2_4_1_a = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_3_2_4_1_a);
            int dataStart_III_2_4_1_a = table_III_2_4_1_a.Location.DataLocationTemplateRowStart;
            if (iRow >= dataStart_III_2_4_1_a && iRow <= dataStart_III_2_4_1_a + table_III_2_4_1_a.RowsValues.Count )
            {
                if (iCol == HTKKFile.ColumnLettersToIndex("BI") || iCol == HTKKFile.ColumnLettersToIndex("BQ"))
                {
                    // AZ = BI + BQ, recomputed when either addend is edited; blank cells count as
                    // 0. Example: BI 100 and BQ 50 give AZ 150.
                    sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("AZ") - 1].Value = Convert.ToDouble(sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("BI") - 1].Value) + Convert.ToDouble(sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("BQ") - 1].Value);
                }
            }

            HTKKCMCTableInfo table_III_2_4_3_a2 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_3_2_4_3_a2);
            int dataStart_III_2_4_3_a2 = table_III_2_4_3_a2.Location.DataLocationTemplateRowStart;
            if (iRow >= dataStart_III_2_4_3_a2 && iRow <= dataStart_III_2_4_3_a2 + table_III_2_4_3_a2.RowsValues.Count)
            {
                // Any edit at or to the right of column AQ recomputes BL.
                if (iCol >= HTKKFile.ColumnLettersToIndex("AQ"))
                {
                    double value22 = Convert.ToDouble(sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("AQ") - 1].Value);
                    double value29 = Convert.ToDouble(sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("AX") - 1].Value);
                    double value36 = Convert.ToDouble(sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("BE") - 1].Value);

                    // BL = AX - BE when AX is non-zero, else AQ - BE. Example: AQ 500, AX 0 and BE
                    // 120 give 380; with AX 400 the result is 280.
                    if (value29 != 0)
                    {
                        sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("BL") - 1].Value = value29 - value36;
                    }
                    else
                        sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("BL") - 1].Value = value22 - value36;
                }
            }

            HTKKCMCTableInfo tableTemplate = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_3_8_1);
            int dataStartTemplate = tableTemplate.Location.DataLocationTemplateRowStart;
            if (iRow >= dataStartTemplate && iRow <= dataStartTemplate + tableTemplate.RowsValues.Count)
            {
                // Triggered by an edit in column D or in any column from BR through CF.
                if (iCol == HTKKFile.ColumnLettersToIndex("D") || (iCol >= HTKKFile.ColumnLettersToIndex("BR") && iCol <= HTKKFile.ColumnLettersToIndex("CF")))
                {
                    string maCTTM = sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("FS") - 1].Text;
                    double cotSoThuAnDinh = Convert.ToDouble(sView.Cells[(iRow) - 1, HTKKFile.ColumnLettersToIndex("BR") - 1].Value);
                    double cotThueSuat = Convert.ToDouble(sView.Cells[(iRow) - 1, HTKKFile.ColumnLettersToIndex("CF") - 1].Value);
                    // Only rows whose FS code is "04" get a computed CN; other rows keep whatever
                    // CN holds.
                    if (maCTTM == "04")
                    {
                        // CN = BR × CF / 100, rounded to four places. Example: BR 1000 and CF 15
                        // give 150.
                        sView.Cells[(iRow) - 1, HTKKFile.ColumnLettersToIndex("CN") - 1].Value = Math.Round((cotSoThuAnDinh * (cotThueSuat / 100)),4);
                    }
                }
            }

            // Collects the static cells on the edited row; one whose path appears in mapCongThuc
            // is enough.
            IEnumerable<HTKKCMCCellInfo> staticCells = sInfo.StaticCells.Where(x => x.CellTemplate.RowIndex == iRow);
            bool isTinhToanDoanhNghiep = false;
            foreach (HTKKCMCCellInfo c in staticCells)
            {
                int index = mapCongThuc.FindIndex(x => x.MCTPath == c.Path);
                if (index >= 0)
                {
                    isTinhToanDoanhNghiep = true;
                    break;
                }
            }
            if (isTinhToanDoanhNghiep)
            {
                GeneralFunctions.CapNhatCongThucLoaiChoSuaCell(sView, sInfo, iRow, iCol, mapCongThuc);
            }
            else
            {
                // Otherwise the row must belong to a table according to DetectIndexOfTable. Both
                // branches make the same call, so the update runs when either condition holds.
                int indexTablePath = GeneralFunctions.DetectIndexOfTable(sInfo, iRow);
                if (indexTablePath >= 0)
                {
                    GeneralFunctions.CapNhatCongThucLoaiChoSuaCell(sView, sInfo, iRow, iCol, mapCongThuc);
                }
            }
        }

        /// <summary>
        /// For table 4.1.2 rows edited in D, AX or CC, a row coded "03" in FS gets CL = AX - CC. A
        /// row coded "04" gets CL = 0 and recomputes CL on the nearest "03" row above it. Example:
        /// AX 900 and CC 300 on an "03" row give CL 600.
        /// </summary>
        public void TinhCongThuc_Tk_4_1_2(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol)
        {
            HTKKCMCTableInfo tableTemplate = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_4_1_2);
            int dataStartTemplate = tableTemplate.Location.DataLocationTemplateRowStart;
            if (iRow >= dataStartTemplate && iRow <= dataStartTemplate + tableTemplate.RowsValues.Count)
            {
                if (iCol == HTKKFile.ColumnLettersToIndex("D") || iCol == HTKKFile.ColumnLettersToIndex("AX") || iCol == HTKKFile.ColumnLettersToIndex("CC"))
                {
                    string maCTTM = sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("FS") - 1].Text;
                    double cotNhaMayDieuHanhTruocKhiThue = Convert.ToDouble(sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("AX") - 1].Value);
                    double cotTongThuNhapChalDung = Convert.ToDouble(sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("CC") - 1].Value);
                    if (maCTTM == "03")
                    {
                        sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("CL") - 1].Value = cotNhaMayDieuHanhTruocKhiThue - cotTongThuNhapChalDung;
                    }
                    if (maCTTM == "04")
                    {
                        sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("CL") - 1].Value = 0;
                        // Walks upward from the row above the edited one and stops at the first
                        // "03" row or the first data row; rows with other codes are passed over.
                        for (int i = iRow - 1; i >= dataStartTemplate; i--)
                        {
                            string maCTTM_Uper = sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("FS") - 1].Text;
                            if (maCTTM_Uper == "03")
                            {
                                double cotNhaMayDieuHanhTruocKhiThue_Uper = Convert.ToDouble(sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("AX") - 1].Value);
                                double cotTongThuNhapChalDung_Uper = Convert.ToDouble(sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("CC") - 1].Value);
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("CL") - 1].Value = cotNhaMayDieuHanhTruocKhiThue_Uper - cotTongThuNhapChalDung_Uper;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same CL rules as TinhCongThuc_Tk_4_1_2, applied to table 4.1.3.
        /// </summary>
        public void TinhCongThuc_Tk_4_1_3(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol)
        {
            HTKKCMCTableInfo tableTemplate = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_4_1_3);
            int dataStartTemplate = tableTemplate.Location.DataLocationTemplateRowStart;
            if (iRow >= dataStartTemplate && iRow <= dataStartTemplate + tableTemplate.RowsValues.Count)
            {
                if (iCol == HTKKFile.ColumnLettersToIndex("D") || iCol == HTKKFile.ColumnLettersToIndex("AX") || iCol == HTKKFile.ColumnLettersToIndex("CC"))
                {
                    string maCTTM = sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("FS") - 1].Text;
                    double cotNhaMayDieuHanhTruocKhiThue = Convert.ToDouble(sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("AX") - 1].Value);
                    double cotTongThuNhapChalDung = Convert.ToDouble(sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("CC") - 1].Value);
                    if (maCTTM == "03")
                    {
                        sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("CL") - 1].Value = cotNhaMayDieuHanhTruocKhiThue - cotTongThuNhapChalDung;
                    }
                    if (maCTTM == "04")
                    {
                        sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("CL") - 1].Value = 0;
                        for (int i = iRow - 1; i >= dataStartTemplate; i--)
                        {
                            string maCTTM_Uper = sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("FS") - 1].Text;
                            if (maCTTM_Uper == "03")
                            {
                                double cotNhaMayDieuHanhTruocKhiThue_Uper = Convert.ToDouble(sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("AX") - 1].Value);
                                double cotTongThuNhapChalDung_Uper = Convert.ToDouble(sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("CC") - 1].Value);
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("CL") - 1].Value = cotNhaMayDieuHanhTruocKhiThue_Uper - cotTongThuNhapChalDung_Uper;
                                break;
                            }
                        }
                    }
                }
            }
        }

        public void TinhCongThucChoSua_Pl01_1(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol)
        {
        }

        /// <summary>
        /// Passes T and X edits on sheet 2 to the formula map; edits in other columns do nothing.
        /// </summary>
        public void TinhCongThucChoSua_Pl01_2(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol)
        {
            if (iCol == HTKKFile.ColumnLettersToIndex("T") || iCol == HTKKFile.ColumnLettersToIndex("X"))
            {
                GeneralFunctions.CapNhatCongThucLoaiChoSuaCell(sView, sInfo, iRow, iCol, mapCongThuc);
            }
        }

        /// <summary>
        /// Keeps the two ct10 checkboxes exclusive and sets the edit state of ct10 and the ct11 row
        /// from the main-sheet code. With -1, -1 the current box values are read; with a clicked
        /// cell, that click decides the values.
        /// </summary>
        public void LockUnLock_Pl_01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow, int iCol)
        {
            try
            {

                HTKKCMCSheetInfo sInfoPl_01_1 = ToKhaiInfo.SheetInfos[1];

                SheetView sViewTk = winFpSpread.Sheets[0];
                SheetView sViewPl_01_1 = winFpSpread.Sheets[1];

                string madonvitien = sViewTk.Cells[cell_MaDonViTien[1], cell_MaDonViTien[0]].Text;
                // Defaults for a click that ticked neither box: VND on, other currency off.
                bool ct10Vnd = true;
                bool ct10KhacVnd = false;

                if (iRow > 0 && iCol > 0)
                {
                    // Ticking the other-currency box clears the VND box, and ticking VND clears
                    // the other. Unticking a box leaves the other box as it is.
                    if (iRow == cellCt10_KhacVnd_Pl_01_1[1] + 1 && iCol == cellCt10_KhacVnd_Pl_01_1[0] + 1 && Convert.ToBoolean(sViewPl_01_1.Cells[cellCt10_KhacVnd_Pl_01_1[1], cellCt10_KhacVnd_Pl_01_1[0]].Value))
                    {
                        sViewPl_01_1.Cells[cellCt10_Vnd_Pl_01_1[1], cellCt10_Vnd_Pl_01_1[0]].Value = false;
                        ct10KhacVnd = true;
                        ct10Vnd = false;
                    }
                    else if (iRow == cellCt10_Vnd_Pl_01_1[1] + 1 && iCol == cellCt10_Vnd_Pl_01_1[0] + 1 && Convert.ToBoolean(sViewPl_01_1.Cells[cellCt10_Vnd_Pl_01_1[1], cellCt10_Vnd_Pl_01_1[0]].Value))
                    {
                        sViewPl_01_1.Cells[cellCt10_KhacVnd_Pl_01_1[1], cellCt10_KhacVnd_Pl_01_1[0]].Value = false;
                        ct10Vnd = true;
                        ct10KhacVnd = false;
                    }
                }

                else
                {
                    ct10Vnd = Convert.ToBoolean(sViewPl_01_1.Cells[cellCt10_Vnd_Pl_01_1[1], cellCt10_Vnd_Pl_01_1[0]].Value);
                    ct10KhacVnd = Convert.ToBoolean(sViewPl_01_1.Cells[cellCt10_KhacVnd_Pl_01_1[1], cellCt10_KhacVnd_Pl_01_1[0]].Value);
                }

                if (cellCt10_KhacVnd_Pl_01_1 != null)
                {
                    // A "VND" main-sheet code forces the VND box on and the other off whatever was
                    // clicked, and passes both boxes to LockUnLockCol with true. Any other code,
                    // including empty, passes false.
                    if (!string.IsNullOrEmpty(madonvitien) && madonvitien == "VND")
                    {
                        sViewPl_01_1.Cells[cellCt10_Vnd_Pl_01_1[1], cellCt10_Vnd_Pl_01_1[0]].Value = true;
                        sViewPl_01_1.Cells[cellCt10_KhacVnd_Pl_01_1[1], cellCt10_KhacVnd_Pl_01_1[0]].Value = false;
                        GeneralFunctions.LockUnLockCol(sViewPl_01_1, cellCt10_KhacVnd_Pl_01_1[1] + 1, cellCt10_KhacVnd_Pl_01_1[0] + 1, true, false);
                        GeneralFunctions.LockUnLockCol(sViewPl_01_1, cellCt10_Vnd_Pl_01_1[1] + 1, cellCt10_Vnd_Pl_01_1[0] + 1, true, false);
                    }
                    else
                    {
                        GeneralFunctions.LockUnLockCol(sViewPl_01_1, cellCt10_KhacVnd_Pl_01_1[1] + 1, cellCt10_KhacVnd_Pl_01_1[0] + 1, false, false);
                        GeneralFunctions.LockUnLockCol(sViewPl_01_1, cellCt10_Vnd_Pl_01_1[1] + 1, cellCt10_Vnd_Pl_01_1[0] + 1, false, false);
                    }
                }

                if (cellCt11_TiGia_Pl_01_1 != null)
                {
                    // Example: code "USD" with the VND box on calls lockUnlockMultiCellsStatic on
                    // the ct11 row with false, false. "USD" with the other box on, or code "VND",
                    // calls it with true, true.
                    if (!string.IsNullOrEmpty(madonvitien) && madonvitien != "VND" && ct10Vnd)
                    { // ngoai te
                        GeneralFunctions.lockUnlockMultiCellsStatic(sViewPl_01_1, sInfoPl_01_1, (cellCt11_TiGia_Pl_01_1[1]) + 1, (cellCt11_TiGia_Pl_01_1[1]) + 1, false, false);
                    }
                    else
                        //VND
                        GeneralFunctions.lockUnlockMultiCellsStatic(sViewPl_01_1, sInfoPl_01_1, (cellCt11_TiGia_Pl_01_1[1]) + 1, (cellCt11_TiGia_Pl_01_1[1]) + 1, true, true);

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }

        }



        // hàm day bảng từ bảng 3.8.1 ở TK qua Pl_01_1 bảng số thuế TNDN mục II
        public void DayBangTuToKhaiSangPl_01_1_Table3_8_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow, int iCol)
        {
            // When the edited main-sheet row lies in table 3.8.1, copies its rows coded "01", "02"
            // or "04" in FS into sheet-1 table II, then refreshes the "02" total.
            SheetView sViewPlTK = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo sInfoPlTK = ToKhaiInfo.SheetInfos[0];

            SheetView sViewPl_01_1 = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sInfoPl_01_1 = ToKhaiInfo.SheetInfos[1];

            HTKKCMCTableInfo tableSourcePl01_1 = sInfoPlTK.Tables.Find(x => x.TablePath == tablePath_Muc_3_8_1);
            HTKKCMCTableInfo tableDestPl01_1 = sInfoPl_01_1.Tables.Find(x => x.TablePath == tablePath_Muc_II);
            int dataStart_SourcePlTK = tableSourcePl01_1.Location.DataLocationTemplateRowStart;
            int dataStart_DestPl01_1 = tableDestPl01_1.Location.DataLocationTemplateRowStart;

            if (iRow >= dataStart_SourcePlTK && iRow <= dataStart_SourcePlTK + tableSourcePl01_1.RowsValues.Count)
            {
                // Source and destination columns pair by position: D to C, FS to AA, O to E, W to
                // D, and so on down to CN into T. Both lists must keep the same length and order.
                List<int> sourceCols = new List<int>() {
                                                HTKKFile.ColumnLettersToIndex("D"),
                                                HTKKFile.ColumnLettersToIndex("FS"),
                                                HTKKFile.ColumnLettersToIndex("O"),
                                                HTKKFile.ColumnLettersToIndex("W"),
                                                HTKKFile.ColumnLettersToIndex("AC"),
                                                HTKKFile.ColumnLettersToIndex("FT"),
                                                HTKKFile.ColumnLettersToIndex("BE"),
                                                HTKKFile.ColumnLettersToIndex("AX"),
                                                HTKKFile.ColumnLettersToIndex("BR"),
                                                HTKKFile.ColumnLettersToIndex("BY"),
                                                HTKKFile.ColumnLettersToIndex("BL"),
                                                HTKKFile.ColumnLettersToIndex("CF"),
                                                HTKKFile.ColumnLettersToIndex("CN")
                                                    };
                List<int> destCols = new List<int>() {
                                                HTKKFile.ColumnLettersToIndex("C"),
                                                HTKKFile.ColumnLettersToIndex("AA"),
                                                HTKKFile.ColumnLettersToIndex("E"),
                                                HTKKFile.ColumnLettersToIndex("D"),
                                                HTKKFile.ColumnLettersToIndex("I"),
                                                HTKKFile.ColumnLettersToIndex("AB"),
                                                HTKKFile.ColumnLettersToIndex("N"),
                                                HTKKFile.ColumnLettersToIndex("O"),
                                                HTKKFile.ColumnLettersToIndex("P"),
                                                HTKKFile.ColumnLettersToIndex("Q"),
                                                HTKKFile.ColumnLettersToIndex("R"),
                                                HTKKFile.ColumnLettersToIndex("S"),
                                                HTKKFile.ColumnLettersToIndex("T")
                                            };

                List<string> maCTTMs = new List<string>() { "01", "02", "04" };
                GeneralFunctions.TongHopTuBangSangBangTheoLoai(winFpSpread, ToKhaiInfo, 0, 1, tablePath_Muc_3_8_1, tablePath_Muc_II, sourceCols, destCols, maCTTMs, HTKKFile.ColumnLettersToIndex("FS"));
                // Runs after the copy so the total reads the newly copied values.
                Pl_01_1_Table3_8_1_SumCt10(sViewPl_01_1, sInfoPl_01_1);
            }
        }

        // tinh toán tổng của ct 10 
        public void Pl_01_1_Table3_8_1_SumCt10(SheetView sView, HTKKCMCSheetInfo sInfo)
        {

            // Sums column T over the table II rows whose AA code is "02" and writes the result to
            // the sum cell; a blank T counts as 0. Example: rows coded 01 (T 70), 02 (T 100) and
            // 02 (T 50) give 150.
            HTKKCMCTableInfo table = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_II);
            int dataStart = table.Location.DataLocationTemplateRowStart;
            HTKKCMCCellInfo cellInfo = sInfo.StaticCells.Find(x => x.Path == sumCt10_Path_Muc_II);
            double value = 0;
            for (int i = 0; i < table.RowsValues.Count; i++)
            {
                string maCTTM = sView.Cells[dataStart + i - 1, HTKKFile.ColumnLettersToIndex("AA") - 1].Text;
                if (maCTTM == "02")
                {
                    value += Convert.ToDouble(sView.Cells[dataStart + i - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Value);
                }
            }
            sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Value = value;

        }

        /// <summary>
        /// When the edited row lies in table 4.1.1, copies its rows coded "01" or "02" into table
        /// 3.1.1 on the same sheet. Here tableDestPl01_1 holds 4.1.1, the source, and
        /// tableSourcePl01_1 holds 3.1.1, the target; the range check uses 4.1.1.
        /// </summary>
        public void DayBangTu_4_1_1Sang_3_1_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow, int iCol)
        {
            SheetView sViewPlTK = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo sInfoPlTK = ToKhaiInfo.SheetInfos[0];

            HTKKCMCTableInfo tableSourcePl01_1 = sInfoPlTK.Tables.Find(x => x.TablePath == tablePath_Muc_3_1_1);
            HTKKCMCTableInfo tableDestPl01_1 = sInfoPlTK.Tables.Find(x => x.TablePath == tablePath_Muc_4_1_1);
            int dataStart_SourcePlTK = tableDestPl01_1.Location.DataLocationTemplateRowStart;
            int dataStart_DestPl01_1 = tableSourcePl01_1.Location.DataLocationTemplateRowStart;


            if (iRow >= dataStart_SourcePlTK && iRow <= dataStart_SourcePlTK + tableDestPl01_1.RowsValues.Count)
            {
                List<int> sourceCols = new List<int>();
                // Every 4.1.1 column except AI and AO is copied, paired by position with all 3.1.1
                // columns in template order.
                foreach (HTKKCMCTableCellInfo cellNguon in tableDestPl01_1.RowsInfo.Cells)
                {
                    if(cellNguon.CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("AI") 
                        && cellNguon.CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("AO"))
                        sourceCols.Add(cellNguon.CellTemplate.ColIndex);
                }
                    

                List<int> destCols = new List<int>();
                foreach (HTKKCMCTableCellInfo cellDich in tableSourcePl01_1.RowsInfo.Cells)
                {
                    destCols.Add(cellDich.CellTemplate.ColIndex);
                }

                List<string> maCTTMs = new List<string>() { "01", "02" };
                GeneralFunctions.TongHopTuBangSangBangTheoLoai(winFpSpread, ToKhaiInfo, 0, 0, tablePath_Muc_4_1_1, tablePath_Muc_3_1_1, sourceCols, destCols, maCTTMs, HTKKFile.ColumnLettersToIndex("FS"));
                // After the copy, the sheet's active row index is set to iRow.
                winFpSpread.Sheets[0].ActiveRowIndex = iRow;
            }
        }

        /// <summary>
        /// Same copy from 4.2.1 into 3.2.1, skipping source columns AI and AR. Again
        /// tableDestPl01_1 holds the source table.
        /// </summary>
        public void DayBangTu_4_2_1Sang_3_2_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow, int iCol)
        {
            SheetView sViewPlTK = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo sInfoPlTK = ToKhaiInfo.SheetInfos[0];

            HTKKCMCTableInfo tableSourcePl01_1 = sInfoPlTK.Tables.Find(x => x.TablePath == tablePath_Muc_3_2_1);
            HTKKCMCTableInfo tableDestPl01_1 = sInfoPlTK.Tables.Find(x => x.TablePath == tablePath_Muc_4_2_1);
            int dataStart_SourcePlTK = tableDestPl01_1.Location.DataLocationTemplateRowStart;
            int dataStart_DestPl01_1 = tableSourcePl01_1.Location.DataLocationTemplateRowStart;


            if (iRow >= dataStart_SourcePlTK && iRow <= dataStart_SourcePlTK + tableDestPl01_1.RowsValues.Count)
            {
                List<int> sourceCols = new List<int>();
                foreach (HTKKCMCTableCellInfo cellNguon in tableDestPl01_1.RowsInfo.Cells)
                {
                    if (cellNguon.CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("AI")
                        && cellNguon.CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("AR"))
                        sourceCols.Add(cellNguon.CellTemplate.ColIndex);
                }


                List<int> destCols = new List<int>();
                foreach (HTKKCMCTableCellInfo cellDich in tableSourcePl01_1.RowsInfo.Cells)
                {
                    destCols.Add(cellDich.CellTemplate.ColIndex);
                }

                List<string> maCTTMs = new List<string>() { "01", "02" };
                GeneralFunctions.TongHopTuBangSangBangTheoLoai(winFpSpread, ToKhaiInfo, 0, 0, tablePath_Muc_4_2_1, tablePath_Muc_3_2_1, sourceCols, destCols, maCTTMs, HTKKFile.ColumnLettersToIndex("FS"));
                winFpSpread.Sheets[0].ActiveRowIndex = iRow;
            }
        }

        public void DayBangTu_4_2_3Sang_3_2_4_1_b(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow, int iCol)
        {
            SheetView sViewPlTK = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo sInfoPlTK = ToKhaiInfo.SheetInfos[0];

            HTKKCMCTableInfo tableSourcePl01_1 = sInfoPlTK.Tables.Find(x => x.TablePath == tablePath_Muc_3_2_4_1_b);
            HTKKCMCTableInfo tableDestPl01_1 = sInfoPlTK.Tables.Find(x => x.TablePath == tablePath_Muc_4_2_3);
            int dataStart_SourcePlTK = tableDestPl01_1.Location.DataLocationTemplateRowStart;
            int dataStart_DestPl01_1 = tableSourcePl01_1.Location.DataLocationTemplateRowStart;


            if (iRow >= dataStart_SourcePlTK && iRow <= dataStart_SourcePlTK + tableDestPl01_1.RowsValues.Count)
            {
                List<int> sourceCols = new List<int>();
                foreach (HTKKCMCTableCellInfo cellNguon in tableDestPl01_1.RowsInfo.Cells)
                {
                    if (cellNguon.CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("AI")
                        && cellNguon.CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("AR"))
                        sourceCols.Add(cellNguon.CellTemplate.ColIndex);
                }


                List<int> destCols = new List<int>();
                foreach (HTKKCMCTableCellInfo cellDich in tableSourcePl01_1.RowsInfo.Cells)
                {
                    destCols.Add(cellDich.CellTemplate.ColIndex);
                }

                List<string> maCTTMs = new List<string>() { "01", "02" };
                GeneralFunctions.TongHopTuBangSangBangTheoLoai(winFpSpread, ToKhaiInfo, 0, 0, tablePath_Muc_4_2_3, tablePath_Muc_3_2_4_1_b, sourceCols, destCols, maCTTMs, HTKKFile.ColumnLettersToIndex("FS"));
                winFpSpread.Sheets[0].ActiveRowIndex = iRow;
            }
        }

        /// <summary>
        /// When column D of a row coded "02" in FS is edited, expands that row into a block of six.
        /// The block is the edited row plus five new rows, filled with template defaults and fixed
        /// labels. A growing prefix of colsLock is then passed to LockUnLockCol. Other columns or
        /// codes return with no change.
        /// </summary>
        public void ThemNhieuDongNamTaiChinh_3_2_4_2(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol, string tablePath, List<int> colsLock)
        {
            if (iCol != colD)
                return;

            // index is passed to InsertTableRow. A path without a match gives -1, and the indexer
            // throws.
            int index = sInfo.Tables.FindIndex(x => x.TablePath == tablePath);
            HTKKCMCTableInfo table = sInfo.Tables[index];

            int dataStart = table.Location.DataLocationTemplateRowStart;
            List<HTKKCMCRowValue> rows = new List<HTKKCMCRowValue>();

            if (iRow >= dataStart && iRow <= dataStart + table.RowsValues.Count)
            {
                string maCTTMSua = sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("FS") - 1].Text;
                if (maCTTMSua == "02")
                {
                    // lay rong
                    for (int j = 0; j < 6; j++)
                    {
                        // Each of the six rows starts from the template DefaultValue of every
                        // table cell, in RowsInfo.Cells order.
                        HTKKCMCRowValue rowValue = new HTKKCMCRowValue();
                        foreach (HTKKCMCTableCellInfo tableCell in table.RowsInfo.Cells)
                        {
                            rowValue.RowValue.Add("");
                        }

                        int index4 = 0;
                        foreach (HTKKCMCTableCellInfo cellInfo in table.RowsInfo.Cells)
                        {
                            rowValue.RowValue[index4] = cellInfo.DefaultValue;

                            index4++;
                        }

                        rows.Add(rowValue);
                    }

                    for (int i = 0; i < rows.Count; i++)
                    {
                        HTKKCMCRowValue rowValue = rows[i];
                        // Slots 0, 1 and 7 are overwritten with a fixed group label, the code
                        // "02", and a year label that differs per row. The last row gets the
                        // reporting-year label; each row needs at least eight cells.
                        rowValue.RowValue[0] = "Nhóm đơn vị tính toán thuế";
                        rowValue.RowValue[1] = "02";
                        rowValue.RowValue[7] = i == 0 ? "Năm tài chính liền trước thứ 5" :
                                               i == 1 ? "Năm tài chính liền trước thứ 4" :
                                               i == 2 ? "Năm tài chính liền trước thứ 3" :
                                               i == 3 ? "Năm tài chính liền trước thứ 2" :
                                               i == 4 ? "Năm tài chính liền trước thứ nhất" : "Năm tài chính báo cáo";
                    }

                    // The loop stops when j1 reaches rows.Count - 1, so five rows are inserted;
                    // the edited row supplies the sixth.
                    int j1 = 0;
                    foreach (HTKKCMCRowValue dataRow in rows)
                    {
                        HTKKCMCRowValue rowValue = dataRow;
                        GeneralFunctions.InsertTableRow(sView, (iRow + j1 - 1), -1, (iRow + j1 - 1), -1, -1, sInfo, index);
                        j1++;
                        if (j1 == rows.Count - 1)
                        {
                            break;
                        }
                    }

                    // Values go into the edited row and the five rows below it. Each row's
                    // show/hide state is refreshed as for a column D edit.
                    for (int i = 0; i < rows.Count; i++)
                    {
                        int index4 = 0;
                        foreach (HTKKCMCTableCellInfo cellInfo in table.RowsInfo.Cells)
                        {
                            sView.Cells[iRow + i - 1, cellInfo.CellTemplate.ColIndex - 1].Value = rows[i].RowValue[index4];
                            index4++;
                        }

                        GeneralFunctions.lockUnlockColsInTableByFile(sView, sInfo, iRow + i, colD, mapAnHienBang);
                    }

                    // Row iRow + i gets the first i entries of colsLock passed with true, true:
                    // one column in the first new row, all five in the fifth. The edited row is
                    // left as it is.
                    for (int i = 1; i < rows.Count; i++)
                    {
                        for (int j = 0; j < colsLock.Count; j++)
                        {
                            GeneralFunctions.LockUnLockCol(sView, iRow + i, colsLock[j], true, true);
                            if (j + 1 == i)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same expansion as ThemNhieuDongNamTaiChinh_3_2_4_2, but into five rows (four inserted)
        /// with five labels.
        /// </summary>
        public void ThemNhieuDongNamTaiChinh_3_3_3_1(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol, string tablePath, List<int> colsLock)
        {
            if (iCol != colD)
                return;

            int index = sInfo.Tables.FindIndex(x => x.TablePath == tablePath);
            HTKKCMCTableInfo table = sInfo.Tables[index];

            int dataStart = table.Location.DataLocationTemplateRowStart;
            List<HTKKCMCRowValue> rows = new List<HTKKCMCRowValue>();

            if (iRow >= dataStart && iRow <= dataStart + table.RowsValues.Count)
            {
                string maCTTMSua = sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("FS") - 1].Text;
                if (maCTTMSua == "02")
                {
                    // lay rong
                    for (int j = 0; j < 5; j++)
                    {
                        HTKKCMCRowValue rowValue = new HTKKCMCRowValue();
                        foreach (HTKKCMCTableCellInfo tableCell in table.RowsInfo.Cells)
                        {
                            rowValue.RowValue.Add("");
                        }

                        int index4 = 0;
                        foreach (HTKKCMCTableCellInfo cellInfo in table.RowsInfo.Cells)
                        {
                            rowValue.RowValue[index4] = cellInfo.DefaultValue;

                            index4++;
                        }

                        rows.Add(rowValue);
                    }

                    for (int i = 0; i < rows.Count; i++)
                    {
                        HTKKCMCRowValue rowValue = rows[i];
                        rowValue.RowValue[0] = "Nhóm đơn vị tính toán thuế";
                        rowValue.RowValue[1] = "02";
                        rowValue.RowValue[7] = i == 0 ? "Năm tài chính liền trước thứ 4" :
                                               i == 1 ? "Năm tài chính liền trước thứ 3" :
                                               i == 2 ? "Năm tài chính liền trước thứ 2" :
                                               i == 3 ? "Năm tài chính liền trước thứ nhất" : "Năm tài chính báo cáo";
                    }

                    int j1 = 0;
                    foreach (HTKKCMCRowValue dataRow in rows)
                    {
                        HTKKCMCRowValue rowValue = dataRow;
                        GeneralFunctions.InsertTableRow(sView, (iRow + j1 - 1), -1, (iRow + j1 - 1), -1, -1, sInfo, index);
                        j1++;
                        if (j1 == rows.Count - 1)
                        {
                            break;
                        }
                    }

                    for (int i = 0; i < rows.Count; i++)
                    {
                        int index4 = 0;
                        foreach (HTKKCMCTableCellInfo cellInfo in table.RowsInfo.Cells)
                        {
                            sView.Cells[iRow + i - 1, cellInfo.CellTemplate.ColIndex - 1].Value = rows[i].RowValue[index4];
                            index4++;
                        }

                        GeneralFunctions.lockUnlockColsInTableByFile(sView, sInfo, iRow + i, colD, mapAnHienBang);
                    }

                    for (int i = 1; i < rows.Count; i++)
                    {
                        for (int j = 0; j < colsLock.Count; j++)
                        {
                            GeneralFunctions.LockUnLockCol(sView, iRow + i, colsLock[j], true, true);
                            if (j + 1 == i)
                            {
                                break;
                            }
                        }
                        // The last row also gets CF. With the list from CellChange_0, that row
                        // ends with BI, BO, BT and BZ from the prefix plus CF.
                        if (i == rows.Count - 1)
                            GeneralFunctions.LockUnLockCol(sView, iRow + i, HTKKFile.ColumnLettersToIndex("CF"), true, true);
                    }
                }
            }
        }

        public void lockUnlockTableNamChuyenTiep_3_2_4_3(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo)
        {
            HTKKCMCCellInfo cell3_8_3 = sInfo.StaticCells.Find(x => x.Path == path_Muc_3_2_4_3_NamChuyenTiep);
            string value3_8_3 = sView.Cells[(cell3_8_3.CellTemplate.RowIndex) - 1, (cell3_8_3.CellTemplate.ColIndex) - 1].Text;
            HTKKCMCTableInfo table3_8_3_a_1 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_3_2_4_3_a1);
            HTKKCMCTableInfo table3_8_3_a_2 = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_3_2_4_3_a2);
            HTKKCMCTableInfo table3_8_3_b = sInfo.Tables.Find(x => x.TablePath == tablePath_Muc_3_2_4_3_b);
            if (!string.IsNullOrEmpty(value3_8_3) && value3_8_3 == PeriodInfo.Nam)
            {
                GeneralFunctions.LockUnLockColsInTable(sView, table3_8_3_a_1, GeneralFunctions.getAllColumnsInTable(table3_8_3_a_1), false, false, false);
                GeneralFunctions.LockUnLockColsInTable(sView, table3_8_3_a_2, GeneralFunctions.getAllColumnsInTable(table3_8_3_a_2), false, false, false);
                GeneralFunctions.LockUnLockColsInTable(sView, table3_8_3_b, GeneralFunctions.getAllColumnsInTable(table3_8_3_b), false, false, false);
            }
            else
            {
                GeneralFunctions.LockUnLockColsInTable(sView, table3_8_3_a_1, GeneralFunctions.getAllColumnsInTable(table3_8_3_a_1), true, true, false);
                GeneralFunctions.LockUnLockColsInTable(sView, table3_8_3_a_2, GeneralFunctions.getAllColumnsInTable(table3_8_3_a_2), true, true, false);
                GeneralFunctions.LockUnLockColsInTable(sView, table3_8_3_b, GeneralFunctions.getAllColumnsInTable(table3_8_3_b), true, true, false);
            }
        }
        // sửa một dòng thì các dòng liền kề cùng loại được cập nhật theo
        public void sua1DongCacDongKhacCungLoaiAnTheo(SheetView sView, HTKKCMCSheetInfo sInfo, int iRow, int iCol,
                                                            string tablePath, string colMaLoai, string maLoaiSoSanh, string colTenEdit, string colMaEdit)
        {
            // Copies the edited colTenEdit text, and the colMaEdit text when given, to adjacent
            // rows above and below. Only rows whose colMaLoai value equals maLoaiSoSanh are
            // changed, and each walk stops at the first row with another value.
            if (iCol != HTKKFile.ColumnLettersToIndex(colTenEdit))
                return;

            int index = sInfo.Tables.FindIndex(x => x.TablePath == tablePath);
            HTKKCMCTableInfo table = sInfo.Tables[index];

            int dataStart = table.Location.DataLocationTemplateRowStart;
            List<HTKKCMCRowValue> rows = new List<HTKKCMCRowValue>();

            if (iRow >= dataStart && iRow <= dataStart + table.RowsValues.Count)
            {
                // tên điều kiện
                object maLoai = sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex(colMaLoai) - 1].Value;

                // object.Equals needs the cell Value to be the same string, so a numeric 2 in the
                // cell does not match "02".
                if (object.Equals(maLoai, maLoaiSoSanh))
                {
                    string value = sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex(colTenEdit) - 1].Text;
                    string valueMa = "";
                    if (!string.IsNullOrEmpty(colMaEdit))
                        valueMa = sView.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex(colMaEdit) - 1].Text;

                    //up
                    for (int i = iRow; i >= dataStart; i--)
                    {
                        // The upward walk includes the edited row itself and stops at the first
                        // non-matching row or at the first data row.
                        object maLoaiTmp = sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex(colMaLoai) - 1].Value;
                        if (object.Equals(maLoaiTmp, maLoaiSoSanh))
                        {
                            sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex(colTenEdit) - 1].Value = value;
                            if (!string.IsNullOrEmpty(colMaEdit))
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex(colMaEdit) - 1].Value = valueMa;
                        }
                        else
                        {
                            break;
                        }
                    }

                    //down
                    for (int i = iRow; i <= dataStart + table.RowsValues.Count; i++)
                    {
                        // The downward walk also starts at the edited row and runs through row
                        // dataStart + RowsValues.Count unless a non-matching row stops it first.
                        object maLoaiTmp = sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex(colMaLoai) - 1].Value;
                        if (object.Equals(maLoaiTmp, maLoaiSoSanh))
                        {
                            sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex(colTenEdit) - 1].Value = value;
                            if (!string.IsNullOrEmpty(colMaEdit))
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex(colMaEdit) - 1].Value = valueMa;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
