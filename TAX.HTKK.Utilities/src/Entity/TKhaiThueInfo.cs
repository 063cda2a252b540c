/*
 * Holds twenty string values as private fields, each exposed unchanged through its own get/set
 * property, with no validation, conversion or cross-field checks. The constructor sets every field
 * to an empty string, so a fresh instance reads as all empty rather than null. A property returns
 * null only if null is assigned through its setter. Nothing here parses the values, so whatever
 * format callers store, for example in the KyKKhai or Ngay properties, is returned exactly as
 * stored.
 */
using System.Xml.Serialization;

namespace TAX.HTKK.Utilities.Entity
{
    public class TKhaiThueInfo
    {
        /// <summary>
        /// Backing field for MaTKhai; the same field-plus-property pattern repeats for every value
        /// below, and each property reads and writes only its own field.
        /// </summary>
        private string ma_tkhai;

        public string MaTKhai
        {
            get { return ma_tkhai; }
            set { ma_tkhai = value; }
        }
        private string ten_tkhai;

        public string TenTKhai
        {
            get { return ten_tkhai; }
            set { ten_tkhai = value; }
        }
        private string mota_bieumau;

        public string MoTaBMau
        {
            get { return mota_bieumau; }
            set { mota_bieumau = value; }
        }
        private string pban_tkhai_xml;

        public string PbanTKhaiXML
        {
            get { return pban_tkhai_xml; }
            set { pban_tkhai_xml = value; }
        }
        private string loai_tkhai;

        public string LoaiTKhai
        {
            get { return loai_tkhai; }
            set { loai_tkhai = value; }
        }
        private string so_lan;

        /// <summary>
        /// SoLan is typed as string, so any numeric meaning must be parsed by the caller; its
        /// default is an empty string, not zero.
        /// </summary>
        public string SoLan
        {
            get { return so_lan; }
            set { so_lan = value; }
        }
        private string kieu_ky;

        public string KieuKy
        {
            get { return kieu_ky; }
            set { kieu_ky = value; }
        }
        private string ky_kkhai;

        public string KyKKhai
        {
            get { return ky_kkhai; }
            set { ky_kkhai = value; }
        }
        /// <summary>
        /// KyKKhaiTuNgay and KyKKhaiDenNgay are stored independently; nothing checks that both are
        /// set or how they relate to each other.
        /// </summary>
        private string ky_kkhai_tungay;

        public string KyKKhaiTuNgay
        {
            get { return ky_kkhai_tungay; }
            set { ky_kkhai_tungay = value; }
        }
        private string ky_kkhai_denngay;

        public string KyKKhaiDenNgay
        {
            get { return ky_kkhai_denngay; }
            set { ky_kkhai_denngay = value; }
        }
        /// <summary>
        /// KyKKhaiTuThang and KyKKhaiDenThang follow the same rule: two independent strings with no
        /// ordering or format check.
        /// </summary>
        private string ky_kkhai_tuthang;

        public string KyKKhaiTuThang
        {
            get { return ky_kkhai_tuthang; }
            set { ky_kkhai_tuthang = value; }
        }
        private string ky_kkhai_denthang;

        public string KyKKhaiDenThang
        {
            get { return ky_kkhai_denthang; }
            set { ky_kkhai_denthang = value; }
        }
        private string ma_cqt_noinop;

        public string MaCQTNoiNop
        {
            get { return ma_cqt_noinop; }
            set { ma_cqt_noinop = value; }
        }
        private string ten_cqt_noinop;

        public string TenCQTNoiNop
        {
            get { return ten_cqt_noinop; }
            set { ten_cqt_noinop = value; }
        }
        private string ngaylap_tkhai;

        public string NgayLapTKhai
        {
            get { return ngaylap_tkhai; }
            set { ngaylap_tkhai = value; }
        }
        private string ma_lydo_giahan;

        public string MaLyDoGiaHan
        {
            get { return ma_lydo_giahan; }
            set { ma_lydo_giahan = value; }
        }
        private string ly_do_giahan;

        public string LyDoGiaHan
        {
            get { return ly_do_giahan; }
            set { ly_do_giahan = value; }
        }
        private string nguoi_ky;

        public string NguoiKy
        {
            get { return nguoi_ky; }
            set { nguoi_ky = value; }
        }
        private string ngay_ky;

        public string NgayKy
        {
            get { return ngay_ky; }
            set { ngay_ky = value; }
        }
        private string nganh_nghe_kd;

        public string NganhNgheKD
        {
            get { return nganh_nghe_kd; }
            set { nganh_nghe_kd = value; }
        }
        /// <summary>
        ///  ham khoi tao
        /// </summary>
        public TKhaiThueInfo()
        {
            // Every field is reset to an empty string here; a field added to the class later needs
            // a matching line here, or it starts as null.
            ma_tkhai = "";
            ten_tkhai = "";
            mota_bieumau = "";
            pban_tkhai_xml = "";
            loai_tkhai = "";
            so_lan = "";
            kieu_ky = "";
            ky_kkhai = "";
            ky_kkhai_tungay = "";
            ky_kkhai_denngay = "";
            ky_kkhai_tuthang = "";
            ky_kkhai_denthang = "";
            ma_cqt_noinop = "";
            ten_cqt_noinop = "";
            ngaylap_tkhai = "";
            ma_lydo_giahan = "";
            ly_do_giahan = "";
            nguoi_ky = "";
            ngay_ky = "";
            nganh_nghe_kd = "";
        }
    }
}
