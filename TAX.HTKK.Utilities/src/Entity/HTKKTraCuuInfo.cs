/*
 * Carries a form of the look-up map and one saved declaration of it as plain settable properties
 * with no logic of their own. Only the constructor sets starting values; every other member starts
 * at its type's default.
 */
using System.Collections.Generic;

namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// A form of the look-up map (/Root/Map with its Validity children), and a saved declaration
    /// of that form found in the data folder, its period and type read from the file name.
    /// </summary>
    public class HTKKTraCuuInfo
    {
        public HTKKTraCuuInfo()
        {
            // Validity starts empty, not null, so entries can be added to it at once.
            Validity = new List<HTKKTraCuuValidity>();
            // The look-up compares it with "" for every saved file; only some forms' files set it.
            MaHSDuAnDT = "";
        }

        public List<HTKKTraCuuValidity> Validity { get; set; }
        /// <summary>
        /// ListDateNumber and dicVar get no list in the constructor and stay null until a caller
        /// assigns one, so adding to them before that throws.
        /// </summary>
        public List<int> ListDateNumber { get; set; }
        /// <summary>
        /// This is an int, as in HTKKPeriodInfo, so it starts at 0, while most other members here
        /// are strings that start null.
        /// </summary>
        public int ToChucCNDNVonChuyenNhuong { get; set; }
        /// <summary>
        /// This dicVar maps names to strings, unlike the Dictionary&lt;string, object&gt; that
        /// HTKKPeriodInfo and HTKKCMCSheetInfo hold under the same name. Values moved from those
        /// dictionaries into this one must first be turned into text.
        /// </summary>
        public Dictionary<string, string> dicVar { get; set; }
        public string ID { get; set; }
        public string TieuMucHachToan { get; set; }
        public string Prefix { get; set; }
        public string LoaiTK { get; set; }
        public string maCQTQuanLy { get; set; }
        public string maTinh { get; set; }
        public string MaHSDuAnDT { get; set; }
        public string DonViTinhMa { get; set; }
        public string maXa { get; set; }
        public string NganhNgheKD { get; set; }
        public string tenXa { get; set; }
        public string DonViTinhTen { get; set; }
        public string LanXuatBan { get; set; }
        public string KieuKyHoanThue { get; set; }
        public string NopTheoTinhCQT { get; set; }
        public string ThuHo { get; set; }
        public string tenCQTQuanLy { get; set; }
        public string DoanhNghiepHoatDongLienTuc { get; set; }
        public string maCQTCapCuc { get; set; }
        public string tenCQTCapCuc { get; set; }
        public string tenTinh { get; set; }
        public string maHuyen { get; set; }
        public string tenHuyen { get; set; }
        public string Month { get; set; }
        public string Caption { get; set; }
        public string Day { get; set; }
        public string FinanceYear { get; set; }
        public string TkThangQuy { get; set; }
        public string Lan { get; set; }
        public string ThreeMonth { get; set; }
        public string Year { get; set; }
        public string DataFile { get; set; }
        public string DenNgay { get; set; }
        public string DenThang { get; set; }
        public string EndDate { get; set; }
        public string FileName { get; set; }
        public string KieuKy { get; set; }
        public string KyKeKhai { get; set; }
        public string KyTinhThueShow { get; set; }
        public string LoaiTKShow { get; set; }
        public string Ngay { get; set; }
        public string NgayLapKHBS { get; set; }
        public string Quy { get; set; }
        public string StartDate { get; set; }
        public string TenToKhai { get; set; }
        public string Thang { get; set; }
        public string ThueKhauTru { get; set; }
        public string ThuePhaiNop { get; set; }
        public string TuNgay { get; set; }
        public string TuThang { get; set; }
        public string VersionAPP { get; set; }
        public string VersionXML { get; set; }
    }
}
