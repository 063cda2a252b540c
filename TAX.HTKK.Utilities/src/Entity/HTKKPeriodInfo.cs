using System.Collections.Generic;

namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// The period and the choices made for a declaration in the period dialog: the kind of period
    /// (KieuKy) and its dates, the declaration type (LoaiToKhai "C" original, "B" supplementary,
    /// "T" replacement) and its number (SoLan), the tax offices and places, and values shared by
    /// name (dicVar).
    /// </summary>
    public class HTKKPeriodInfo
    {
        public HTKKPeriodInfo()
        {
            dicVar = new Dictionary<string, object>();
            // Only some period kinds choose a sub-item; the print footer (getMucLucNganSach)
            // compares it for every form that has one.
            TieuMucHachToanVal = "";
        }

        public string menuID { get; set; }
        public string VersionXML { get; set; }
        public string KieuKy { get; set; }
        public string kyKKhai { get; set; }
        public string Nam { get; set; }
        public string Quy { get; set; }
        public string Thang { get; set; }
        public string Ngay { get; set; }
        public string TuNgay { get; set; }
        public string DenNgay { get; set; }
        public string TuThang { get; set; }
        public string DenThang { get; set; }
        public string TuNam { get; set; }
        public string DenNam { get; set; }
        public string LoaiToKhai { get; set; }
        public string SoLan { get; set; }
        public string NgayLapKHBS { get; set; }
        public int SoNgayNopChamKHBS { get; set; }
        public string KieuKyHoanThue { get; set; }
        public string LanXuatBan { get; set; }
        public string MaQuyetToan { get; set; }
        public string TenQuyetToan { get; set; }
        public string TieuMucHachToanVal { get; set; }
        public string DonViTinhMa { get; set; }
        public string DonViTinhTen { get; set; }
        public string NganhNgheKinhDoanh { get; set; }
        public string MaHSDuAnDT { get; set; }
        public string ThuHo { get; set; }
        public string ToChucKhaiThay { get; set; }
        public string DoanhNghiepHoatDongLienTuc { get; set; }
        public int ToChucCNDNVonChuyenNhuong { get; set; }
        public int ToKhaiPhatSinh { get; set; }
        public bool CTDC { get; set; }
        public bool LNDC { get; set; }
        public string NgayChiaCTLN { get; set; }
        public string NgayTb { get; set; }
        public string SoTB { get; set; }
        public string maCQTCapCuc { get; set; }
        public string tenCQTCapCuc { get; set; }
        public string maCQTQuanLy { get; set; }
        public string tenCQTQuanLy { get; set; }
        public string MaTinh { get; set; }
        public string TenTinh { get; set; }
        public string MaXa { get; set; }
        public string TenXa { get; set; }
        public Dictionary<string, object> dicVar { get; set; }
    }
}
