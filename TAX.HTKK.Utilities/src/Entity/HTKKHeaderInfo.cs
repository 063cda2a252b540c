/*
 * Carries a flat record of string values for one header: taxpayer details, two tax-office records,
 * a parent unit and a second set of contact details, each exposed through a get/set property over
 * a private field. Nothing in the class checks, parses or links the values; one caller fills the
 * properties one at a time and another reads them back. The constructor puts an empty string into
 * every field, so a fresh instance reads as all-blank rather than null until something is
 * assigned.
 */
using System;

namespace TAX.HTKK.Utilities.Entity
{
    public class HTKKHeaderInfo
    {
        /// <summary>
        /// Every backing field is a string, codes, dates, phone numbers and the account number
        /// included, so leading zeros and any formatting a caller supplies are kept exactly as
        /// given.
        /// </summary>
        private string _mst;
        private string _tenNNT;
        private string _dchiNNT;
        private string _tenHuyenNNT;
        private string _tenTinhNNT;
        private string _maHuyenNNT;
        private string _maTinhNNT;
        private string _dthoaiNNT;
        private string _faxNNT;
        private string _emailNNT;
        private string _nganhNgheKD;
        private string _soTKNganHang;
        private string _ngayBatDauNamTaiChinh;
        private string _nguoiKy;
        private string _tenCQTCapCuc;
        private string _tenCQTNoiNop;
        private string _maCQTCapCuc;
        private string _maCQTNoiNop;
        private string _tenDonViChuQuan;
        private string _maSoThueDonViChuQuan;
        private string _thongTinDaiLy;
        /// <summary>
        /// Fields with the DLyThue suffix form a second set of address and contact fields parallel
        /// to the NNT ones above; values in one set never flow into the other.
        /// </summary>
        private string _mstDLyThue;
        private string _tenDLyThue;
        private string _dchiDLyThue;
        private string _tenHuyenDLyThue;
        private string _tenTinhDLyThue;
        private string _maHuyenDLyThue;
        private string _maTinhDLyThue;
        private string _dthoaiDLyThue;
        private string _faxDLyThue;
        private string _emailDLyThue;
        private string _soHDongDLyThue;
        private string _ngayKyHDDLyThue;
        private string _tenNVienDLyThue;
        private string _cchiHNghe;
        private string _thongTinDonViChuQuan;
        /// <summary>
        /// These two are declared after the rest but, like every field, get an empty string in the
        /// constructor and a property of their own.
        /// </summary>
        private string _maXaPhuongNNT;
        private string _tenXaPhuongNNT;
        /// <summary>
        /// The two fields here with lower-case l and the two below with upper-case L are four
        /// distinct fields with four distinct properties; C# names are case-sensitive, so a value
        /// written through one spelling is not returned by the other, and a caller must read back
        /// with the spelling it wrote.
        /// </summary>
        private string _maXaPhuongDlyThue;
        private string _tenXaPhuongDlyThue;
        private string _tenXaPhuongDLyThue;
        private string _maXaPhuongDLyThue;

        /// <summary>
        /// Each property is a pass-through: the getter returns the field and the setter stores the
        /// value unchanged, so assigning null makes the getter return null and the empty-string
        /// default no longer holds for that property.
        /// </summary>
        public string mst
        {
            get { return _mst; }
            set { _mst = value; }
        }

        public string tenNNT
        {
            get { return _tenNNT; }
            set { _tenNNT = value; }
        }

        public string dchiNNT
        {
            get { return _dchiNNT; }
            set { _dchiNNT = value; }
        }

        public string tenHuyenNNT
        {
            get { return _tenHuyenNNT; }
            set { _tenHuyenNNT = value; }
        }

        public string tenTinhNNT
        {
            get { return _tenTinhNNT; }
            set { _tenTinhNNT = value; }
        }

        /// <summary>
        /// Code and name properties for the same place are independent; setting maHuyenNNT neither
        /// looks up nor changes tenHuyenNNT, so callers keep each pair in step themselves.
        /// </summary>
        public string maHuyenNNT
        {
            get { return _maHuyenNNT; }
            set { _maHuyenNNT = value; }
        }

        public string maTinhNNT
        {
            get { return _maTinhNNT; }
            set { _maTinhNNT = value; }
        }

        public string maXaPhuongNNT
        {
            get { return _maXaPhuongNNT; }
            set { _maXaPhuongNNT = value; }
        }

        public string tenXaPhuongNNT
        {
            get { return _tenXaPhuongNNT; }
            set { _tenXaPhuongNNT = value; }
        }

        public string dthoaiNNT
        {
            get { return _dthoaiNNT; }
            set { _dthoaiNNT = value; }
        }

        public string faxNNT
        {
            get { return _faxNNT; }
            set { _faxNNT = value; }
        }

        public string emailNNT
        {
            get { return _emailNNT; }
            set { _emailNNT = value; }
        }

        public string nganhNgheKD
        {
            get { return _nganhNgheKD; }
            set { _nganhNgheKD = value; }
        }

        /// <summary>
        /// SoTKNganHang and the other PascalCase properties behave exactly like the camelCase ones;
        /// the mixed casing only changes how callers must spell the names.
        /// </summary>
        public string SoTKNganHang
        {
            get { return _soTKNganHang; }
            set { _soTKNganHang = value; }
        }

        /// <summary>
        /// The date is held as text, not a DateTime, so no format is enforced and comparing two
        /// values compares strings rather than dates.
        /// </summary>
        public string NgayBatDauNamTaiChinh
        {
            get { return _ngayBatDauNamTaiChinh; }
            set { _ngayBatDauNamTaiChinh = value; }
        }

        public string nguoiKy
        {
            get { return _nguoiKy; }
            set { _nguoiKy = value; }
        }

        /// <summary>
        /// The CapCuc and NoiNop pairs are two separate office records, each with its own name and
        /// code; filling one does not fill the other.
        /// </summary>
        public string tenCQTCapCuc
        {
            get { return _tenCQTCapCuc; }
            set { _tenCQTCapCuc = value; }
        }

        public string tenCQTNoiNop
        {
            get { return _tenCQTNoiNop; }
            set { _tenCQTNoiNop = value; }
        }

        public string maCQTCapCuc
        {
            get { return _maCQTCapCuc; }
            set { _maCQTCapCuc = value; }
        }

        public string maCQTNoiNop
        {
            get { return _maCQTNoiNop; }
            set { _maCQTNoiNop = value; }
        }

        /// <summary>
        /// TenDonViChuQuan and MaSoThueDonViChuQuan are stored apart from ThongTinDonViChuQuan
        /// further down; none of the three is built from the others.
        /// </summary>
        public string TenDonViChuQuan
        {
            get { return _tenDonViChuQuan; }
            set { _tenDonViChuQuan = value; }
        }

        public string MaSoThueDonViChuQuan
        {
            get { return _maSoThueDonViChuQuan; }
            set { _maSoThueDonViChuQuan = value; }
        }

        /// <summary>
        /// ThongTinDaiLy is a separate string from the DLyThue fields that follow; setting it does
        /// not split into them, and setting them does not update it.
        /// </summary>
        public string ThongTinDaiLy
        {
            get { return _thongTinDaiLy; }
            set { _thongTinDaiLy = value; }
        }

        public string mstDLyThue
        {
            get { return _mstDLyThue; }
            set { _mstDLyThue = value; }
        }

        public string tenDLyThue
        {
            get { return _tenDLyThue; }
            set { _tenDLyThue = value; }
        }

        public string dchiDLyThue
        {
            get { return _dchiDLyThue; }
            set { _dchiDLyThue = value; }
        }

        public string tenHuyenDLyThue
        {
            get { return _tenHuyenDLyThue; }
            set { _tenHuyenDLyThue = value; }
        }

        /// <summary>
        /// tenXaPhuongDLyThue and maXaPhuongDLyThue (upper-case L) read and write their own
        /// upper-case-L fields, not the lower-case-l fields used by the two properties below.
        /// </summary>
        public string tenXaPhuongDLyThue
        {
            get { return _tenXaPhuongDLyThue; }
            set { _tenXaPhuongDLyThue = value; }
        }

        public string maXaPhuongDLyThue
        {
            get { return _maXaPhuongDLyThue; }
            set { _maXaPhuongDLyThue = value; }
        }

        /// <summary>
        /// Uses the lower-case-l field; for example, setting tenXaPhuongDlyThue to "A" leaves
        /// tenXaPhuongDLyThue at its empty default.
        /// </summary>
        public string tenXaPhuongDlyThue
        {
            get { return _tenXaPhuongDlyThue; }
            set { _tenXaPhuongDlyThue = value; }
        }

        public string maXaPhuongDlyThue
        {
            get { return _maXaPhuongDlyThue; }
            set { _maXaPhuongDlyThue = value; }
        }

        public string tenTinhDLyThue
        {
            get { return _tenTinhDLyThue; }
            set { _tenTinhDLyThue = value; }
        }

        public string maHuyenDLyThue
        {
            get { return _maHuyenDLyThue; }
            set { _maHuyenDLyThue = value; }
        }

        public string maTinhDLyThue
        {
            get { return _maTinhDLyThue; }
            set { _maTinhDLyThue = value; }
        }

        public string dthoaiDLyThue
        {
            get { return _dthoaiDLyThue; }
            set { _dthoaiDLyThue = value; }
        }

        public string faxDLyThue
        {
            get { return _faxDLyThue; }
            set { _faxDLyThue = value; }
        }

        public string emailDLyThue
        {
            get { return _emailDLyThue; }
            set { _emailDLyThue = value; }
        }

        public string soHDongDLyThue
        {
            get { return _soHDongDLyThue; }
            set { _soHDongDLyThue = value; }
        }

        /// <summary>
        /// Like NgayBatDauNamTaiChinh, this keeps a date as unparsed text.
        /// </summary>
        public string ngayKyHDDLyThue
        {
            get { return _ngayKyHDDLyThue; }
            set { _ngayKyHDDLyThue = value; }
        }

        public string tenNVienDLyThue
        {
            get { return _tenNVienDLyThue; }
            set { _tenNVienDLyThue = value; }
        }

        public string cchiHNghe
        {
            get { return _cchiHNghe; }
            set { _cchiHNghe = value; }
        }

        public string ThongTinDonViChuQuan
        {
            get { return _thongTinDonViChuQuan; }
            set { _thongTinDonViChuQuan = value; }
        }

        /// <summary>
        /// Covers all 42 fields, the four XaPhuong fields of the second set under both spellings
        /// included; each assignment is independent, so their order does not matter, and a field
        /// added later needs its own line here to start non-null.
        /// </summary>
        public HTKKHeaderInfo()
        {
            // Mã số thuế
            this._mst = String.Empty;

            // Tên NNT
            this._tenNNT = String.Empty;

            // Địa chỉ NNT
            this._dchiNNT = String.Empty;

            // Huyện
            this._tenHuyenNNT = String.Empty;

            // Tỉnh
            this._tenTinhNNT = String.Empty;

            // Mã Huyện
            this._maHuyenNNT = String.Empty;

            // Mã tỉnh
            this._maTinhNNT = String.Empty;

            // Điện thoại NNT
            this._dthoaiNNT = String.Empty;

            // Fax NNT
            this._faxNNT = String.Empty;

            // Email NNT
            this._emailNNT = String.Empty;

            // Ngành nghề kinh doanh
            this._nganhNgheKD = String.Empty;

            // Số tài khoản ngân hàng NNT
            this._soTKNganHang = String.Empty;

            // Ngày bắt đầu năm tài chính
            this._ngayBatDauNamTaiChinh = String.Empty;

            // Người ký
            this._nguoiKy = String.Empty;

            // Tên CQT cấp cục
            this._tenCQTCapCuc = String.Empty;

            // Tên CQT nơi nộp
            this._tenCQTNoiNop = String.Empty;

            // Mã CQT cấp cục
            this._maCQTCapCuc = String.Empty;

            // Mã CQT nơi nộp
            this._maCQTNoiNop = String.Empty;

            // Tên đơn vị chủ quản
            this._tenDonViChuQuan = String.Empty;

            // Mã số thuế của đơn vị chủ quản
            this._maSoThueDonViChuQuan = String.Empty;

            // Thông tin đại lý 
            this._thongTinDaiLy = String.Empty;

            // Mã số thuế đại lý thuế
            this._mstDLyThue = String.Empty;

            // Tên đại lý thuế
            this._tenDLyThue = String.Empty;

            // Địa chỉ
            this._dchiDLyThue = String.Empty;

            // Tên Huyện
            this._tenHuyenDLyThue = String.Empty;

            // Tên Tỉnh
            this._tenTinhDLyThue = String.Empty;

            // Mã huyện
            this._maHuyenDLyThue = String.Empty;

            // Mã tỉnh
            this._maTinhDLyThue = String.Empty;

            // Số điện thoại
            this._dthoaiDLyThue = String.Empty;

            // Số fax
            this._faxDLyThue = String.Empty;

            // Email
            this._emailDLyThue = String.Empty;

            // Số hợp đồng của đại lý thuế
            this._soHDongDLyThue = String.Empty;

            // Ngày ký hợp đồng của đại lý thuế
            this._ngayKyHDDLyThue = String.Empty;

            // Tên nhân viên đại lý thuế
            this._tenNVienDLyThue = String.Empty;

            // Chứng chỉ hành nghề của đại lý thuế
            this._cchiHNghe = String.Empty;

            // Thông tin đơn vị chủ quản
            this._thongTinDonViChuQuan = String.Empty;

            // Mã xã phường của người nộp thuế
            this._maXaPhuongNNT = String.Empty;

            // Tên xã phường của người nộp thuế
            this._tenXaPhuongNNT = String.Empty;

            // Tên xã phường của đại lý thuế
            this._tenXaPhuongDlyThue = String.Empty;

            // Mã xã phường của đại lý thuế
            this._maXaPhuongDlyThue = String.Empty;

            // Tên xã phường của đại lý thuế
            this._tenXaPhuongDLyThue = String.Empty;

            // Mã xã phường của đại lý thuế
            this._maXaPhuongDLyThue = String.Empty;
        }
    }
}
