/*
 * Holds the general header details of a declaration as a flat set of string properties, each
 * backed by its own private field, plus one helper that turns a "column_row" text into a cell
 * position. The parameterless constructor sets every stored property to String.Empty, so a freshly
 * built object returns empty strings rather than null until a caller assigns values. A few
 * read-only properties return other properties instead of their own state: maCQTQuanLy and
 * tenCQTQuanLy mirror maCQTNoiNop and tenCQTNoiNop, ten mirrors tenNNT, and soluong is fixed at
 * zero. GetCellLocation reads no instance state; it only parses its argument and reports failures
 * through HTKKFile.Log and a null result.
 */
using System;
using System.Reflection;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// The setters apply no validation, so any string, including null, can be assigned after
    /// construction and the getters hand it back unchanged; callers cannot rely on the empty-string
    /// defaults surviving later assignments.
    /// </summary>
    public class HTKKCMCTTinChungInfo
    {
        /// <summary>
        /// All fields are strings, so every value is stored exactly as given with no format, length
        /// or range check; any conversion to numbers or dates is left to the code that reads these
        /// properties.
        /// </summary>
        private String _maDVu;
        private String _tenDVu;
        private String _pbanDVu;
        private String _ttinNhaCCapDVu;
        private String _maTKhai;
        private String _tenTKhai;
        private String _moTaBMau;
        private String _pbanTKhaiXML;
        private String _loaiTKhai;
        private String _soLan;
        private String _kieuKy;
        private String _kyKKhai;
        private String _kyKKhaiTuNgay;
        private String _kyKKhaiDenNgay;
        private String _kyKKhaiTuThang;
        private String _kyKKhaiDenThang;
        private String _maCQTNoiNop;
        private String _tenCQTNoiNop;
        private String _ngayLapTKhai;
        private String _soTKNganHang;
        private String _tenDonViChuQuan;
        private String _maSoThueDonViChuQuan;
        private String _nguoiKy;
        private String _ngayKy;
        private String _nganhNgheKD;
        private String _mst;
        private String _tenNNT;
        private String _dchiNNT;
        private String _phuongXa;
        private String _maHuyenNNT;
        private String _tenXaPhuongNNT;
        private String _maXaPhuongNNT;
        private String _tenHuyenNNT;
        private String _maTinhNNT;
        private String _tenTinhNNT;
        private String _dthoaiNNT;
        private String _faxNNT;
        private String _emailNNT;
        private String _mstDLyThue;
        private String _tenDLyThue;
        private String _dchiDLyThue;
        private String _maHuyenDLyThue;
        private String _tenHuyenDLyThue;
        /// <summary>
        /// _tenXaPhuongDlyThue and _maXaPhuongDlyThue are separate from the "2" fields below, even
        /// though their public property names differ only in the case of one letter; writing one
        /// property leaves the other pair untouched.
        /// </summary>
        private String _tenXaPhuongDlyThue;
        private String _maXaPhuongDlyThue;
        /// <summary>
        /// These two fields back the properties tenXaPhuongDLyThue and maXaPhuongDLyThue, spelled
        /// with a capital L; they hold independent values from the lowercase-l pair above.
        /// </summary>
        private String _tenXaPhuongDLyThue2;
        private String _maXaPhuongDLyThue2;
        private String _maTinhDLyThue;
        private String _tenTinhDLyThue;
        private String _dthoaiDLyThue;
        private String _faxDLyThue;
        private String _emailDLyThue;
        private String _soHDongDLyThue;
        private String _ngayKyHDDLyThue;
        private String _tenNVienDLyThue;
        private String _cchiHNghe;
        private String _tenCQTCapCuc;
        private String _maCQTCapCuc;
        private String _thang;
        private String _quy;
        private String _nam;
        private String _maDonViTinh;
        private String _tenDonViTinh;
        private String _ngay;
        private String _ngayLapTKhaiBS;

        public String maDVu
        {
            get { return _maDVu; }
            set { _maDVu = value; }
        }

        public String tenDVu
        {
            get { return _tenDVu; }
            set { _tenDVu = value; }
        }

        public String pbanDVu
        {
            get { return _pbanDVu; }
            set { _pbanDVu = value; }
        }

        public String ttinNhaCCapDVu
        {
            get { return _ttinNhaCCapDVu; }
            set { _ttinNhaCCapDVu = value; }
        }

        public String maTKhai
        {
            get { return _maTKhai; }
            set { _maTKhai = value; }
        }

        public String tenTKhai
        {
            get { return _tenTKhai; }
            set { _tenTKhai = value; }
        }

        public String moTaBMau
        {
            get { return _moTaBMau; }
            set { _moTaBMau = value; }
        }

        public String pbanTKhaiXML
        {
            get { return _pbanTKhaiXML; }
            set { _pbanTKhaiXML = value; }
        }

        #region Tờ khai thuế TTDB
        public String loaiTKhai
        {
            get { return _loaiTKhai; }
            set { _loaiTKhai = value; }
        }

        public String soLan
        {
            get { return _soLan; }
            set { _soLan = value; }
        }

        public String kieuKy
        {
            get { return _kieuKy; }
            set { _kieuKy = value; }
        }

        public String kyKKhai
        {
            get { return _kyKKhai; }
            set { _kyKKhai = value; }
        }

        public String kyKKhaiTuNgay
        {
            get { return _kyKKhaiTuNgay; }
            set { _kyKKhaiTuNgay = value; }
        }

        public String kyKKhaiDenNgay
        {
            get { return _kyKKhaiDenNgay; }
            set { _kyKKhaiDenNgay = value; }
        }

        public String kyKKhaiTuThang
        {
            get { return _kyKKhaiTuThang; }
            set { _kyKKhaiTuThang = value; }
        }

        public String kyKKhaiDenThang
        {
            get { return _kyKKhaiDenThang; }
            set { _kyKKhaiDenThang = value; }
        }

        public String maCQTNoiNop
        {
            get { return _maCQTNoiNop; }
            set { _maCQTNoiNop = value; }
        }

        /// <summary>
        /// Read-only alias with no storage of its own: it returns whatever maCQTNoiNop currently
        /// holds, so it changes whenever maCQTNoiNop is set and cannot be assigned directly.
        /// </summary>
        public String maCQTQuanLy
        {
            get { return this.maCQTNoiNop; }
        }

        public String tenCQTNoiNop
        {
            get { return _tenCQTNoiNop; }
            set { _tenCQTNoiNop = value; }
        }

        /// <summary>
        /// Read-only alias of tenCQTNoiNop; after the constructor both return String.Empty, and
        /// setting tenCQTNoiNop to "X" makes this return "X" too.
        /// </summary>
        public String tenCQTQuanLy
        {
            get { return this.tenCQTNoiNop; }
        }

        /// <summary>
        /// Returns tenNNT, so code that reads ten sees the same value, including String.Empty right
        /// after construction or null if tenNNT was later set to null.
        /// </summary>
        public String ten
        {
            get { return this.tenNNT; }
        }

        public String ngayLapTKhai
        {
            get { return _ngayLapTKhai; }
            set { _ngayLapTKhai = value; }
        }

        /// <summary>
        /// Always returns 0 regardless of the object's state; no field in this class stores a
        /// count, and there is no setter to change it.
        /// </summary>
        public int soluong
        {
            get { return 0; }
        }
        #endregion
        #region B08  Hoàn thuế GTGT (Đối với trường hợp được hoàn trả vào TK của NNT)
        public String SoTKNganHang
        {
            get { return _soTKNganHang; }
            set { _soTKNganHang = value; }
        }
        public String TenDonViChuQuan
        {
            get { return _tenDonViChuQuan; }
            set { _tenDonViChuQuan = value; }
        }
        public String MaSoThueDonViChuQuan
        {
            get { return _maSoThueDonViChuQuan; }
            set { _maSoThueDonViChuQuan = value; }
        }
        #endregion
        public String nguoiKy
        {
            get { return _nguoiKy; }
            set { _nguoiKy = value; }
        }

        public String ngayKy
        {
            get { return _ngayKy; }
            set { _ngayKy = value; }
        }

        public String nganhNgheKD
        {
            get { return _nganhNgheKD; }
            set { _nganhNgheKD = value; }
        }

        public String mst
        {
            get { return _mst; }
            set { _mst = value; }
        }

        public String tenNNT
        {
            get { return _tenNNT; }
            set { _tenNNT = value; }
        }

        public String dchiNNT
        {
            get { return _dchiNNT; }
            set { _dchiNNT = value; }
        }

        public String phuongXa
        {
            get { return _phuongXa; }
            set { _phuongXa = value; }
        }

        public String maHuyenNNT
        {
            get { return _maHuyenNNT; }
            set { _maHuyenNNT = value; }
        }

        public String tenXaPhuongNNT
        {
            get { return _tenXaPhuongNNT; }
            set { _tenXaPhuongNNT = value; }
        }

        public String maXaPhuongNNT
        {
            get { return _maXaPhuongNNT; }
            set { _maXaPhuongNNT = value; }
        }

        public String tenHuyenNNT
        {
            get { return _tenHuyenNNT; }
            set { _tenHuyenNNT = value; }
        }

        public String maTinhNNT
        {
            get { return _maTinhNNT; }
            set { _maTinhNNT = value; }
        }

        public String tenTinhNNT
        {
            get { return _tenTinhNNT; }
            set { _tenTinhNNT = value; }
        }

        public String dthoaiNNT
        {
            get { return _dthoaiNNT; }
            set { _dthoaiNNT = value; }
        }

        public String faxNNT
        {
            get { return _faxNNT; }
            set { _faxNNT = value; }
        }

        public String emailNNT
        {
            get { return _emailNNT; }
            set { _emailNNT = value; }
        }

        public String mstDLyThue
        {
            get { return _mstDLyThue; }
            set { _mstDLyThue = value; }
        }

        public String tenDLyThue
        {
            get { return _tenDLyThue; }
            set { _tenDLyThue = value; }
        }

        public String dchiDLyThue
        {
            get { return _dchiDLyThue; }
            set { _dchiDLyThue = value; }
        }

        public String maHuyenDLyThue
        {
            get { return _maHuyenDLyThue; }
            set { _maHuyenDLyThue = value; }
        }

        public String tenHuyenDLyThue
        {
            get { return _tenHuyenDLyThue; }
            set { _tenHuyenDLyThue = value; }
        }

        public String tenXaPhuongDlyThue
        {
            get { return _tenXaPhuongDlyThue; }
            set { _tenXaPhuongDlyThue = value; }
        }

        public String maXaPhuongDlyThue
        {
            get { return _maXaPhuongDlyThue; }
            set { _maXaPhuongDlyThue = value; }
        }

        /// <summary>
        /// Reads and writes _tenXaPhuongDLyThue2, not _tenXaPhuongDlyThue, so this property and
        /// tenXaPhuongDlyThue can hold different values at the same time.
        /// </summary>
        public String tenXaPhuongDLyThue
        {
            get { return _tenXaPhuongDLyThue2; }
            set { _tenXaPhuongDLyThue2 = value; }
        }

        /// <summary>
        /// Backed by _maXaPhuongDLyThue2; it is independent of maXaPhuongDlyThue, which uses a
        /// different field despite the near-identical name.
        /// </summary>
        public String maXaPhuongDLyThue
        {
            get { return _maXaPhuongDLyThue2; }
            set { _maXaPhuongDLyThue2 = value; }
        }

        public String maTinhDLyThue
        {
            get { return _maTinhDLyThue; }
            set { _maTinhDLyThue = value; }
        }

        public String tenTinhDLyThue
        {
            get { return _tenTinhDLyThue; }
            set { _tenTinhDLyThue = value; }
        }

        public String dthoaiDLyThue
        {
            get { return _dthoaiDLyThue; }
            set { _dthoaiDLyThue = value; }
        }

        public String faxDLyThue
        {
            get { return _faxDLyThue; }
            set { _faxDLyThue = value; }
        }

        public String emailDLyThue
        {
            get { return _emailDLyThue; }
            set { _emailDLyThue = value; }
        }

        public String soHDongDLyThue
        {
            get { return _soHDongDLyThue; }
            set { _soHDongDLyThue = value; }
        }

        public String ngayKyHDDLyThue
        {
            get { return _ngayKyHDDLyThue; }
            set { _ngayKyHDDLyThue = value; }
        }

        public String tenNVienDLyThue
        {
            get { return _tenNVienDLyThue; }
            set { _tenNVienDLyThue = value; }
        }

        public String cchiHNghe
        {
            get { return _cchiHNghe; }
            set { _cchiHNghe = value; }
        }

        public String tenCQTCapCuc
        {
            get { return _tenCQTCapCuc; }
            set { _tenCQTCapCuc = value; }
        }

        public String maCQTCapCuc
        {
            get { return _maCQTCapCuc; }
            set { _maCQTCapCuc = value; }
        }

        public String thang
        {
            get { return _thang; }
            set { _thang = value; }
        }

        public String quy
        {
            get { return _quy; }
            set { _quy = value; }
        }

        public String nam
        {
            get { return _nam; }
            set { _nam = value; }
        }

        public String maDonViTinh
        {
            get { return _maDonViTinh; }
            set { _maDonViTinh = value; }
        }

        public String tenDonViTinh
        {
            get { return _tenDonViTinh; }
            set { _tenDonViTinh = value; }
        }

        public String ngay
        {
            get { return _ngay; }
            set { _ngay = value; }
        }

        public String ngayLapTKhaiBS
        {
            get { return _ngayLapTKhaiBS; }
            set { _ngayLapTKhaiBS = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public HTKKCMCTTinChungInfo()
        {
            // Each backing field is given String.Empty through its property, so a consumer reading
            // any property after construction gets "" instead of null; the setters are
            // independent, so the order of these assignments does not affect the result.
            this.TenDonViChuQuan = String.Empty;
            this.SoTKNganHang = String.Empty;
            this.MaSoThueDonViChuQuan = String.Empty;
            #region gán giá trị cho đối tượng TTChungInfo
            this.maDVu = String.Empty;
            this.tenDVu = String.Empty;
            this.pbanDVu = String.Empty;
            this.ttinNhaCCapDVu = String.Empty;

            this.maTKhai = String.Empty;
            this.tenTKhai = String.Empty;
            this.moTaBMau = String.Empty;
            this.pbanTKhaiXML = String.Empty;
            this.loaiTKhai = String.Empty;
            this.soLan = String.Empty;
            this.kieuKy = String.Empty;
            this.kyKKhai = String.Empty;
            this.kyKKhaiTuNgay = String.Empty;
            this.kyKKhaiDenNgay = String.Empty;
            this.kyKKhaiTuThang = String.Empty;
            this.kyKKhaiDenThang = String.Empty;

            this.maCQTNoiNop = String.Empty;
            this.tenCQTNoiNop = String.Empty;
            this.ngayLapTKhai = String.Empty;
          
            this.nguoiKy = String.Empty;
            this.ngayKy = String.Empty;

            this.nganhNgheKD = String.Empty;
            this.mst = String.Empty;
            this.tenNNT = String.Empty;
            this.dchiNNT = String.Empty;
            this.phuongXa = String.Empty;
            this.maHuyenNNT = String.Empty;
            this.maXaPhuongNNT = String.Empty;
            this.tenXaPhuongNNT = String.Empty;
            this.tenHuyenNNT = String.Empty;
            this.maTinhNNT = String.Empty;
            this.tenTinhNNT = String.Empty;
            this.dthoaiNNT = String.Empty;
            this.faxNNT = String.Empty;
            this.emailNNT = String.Empty;

            this.mstDLyThue = String.Empty;
            this.tenDLyThue = String.Empty;
            this.dchiDLyThue = String.Empty;
            this.maHuyenDLyThue = String.Empty;
            // Both spelling pairs of the ward fields are defaulted here, each through its own
            // property, so all four backing fields start empty.
            this.maXaPhuongDlyThue = String.Empty;
            this.tenXaPhuongDlyThue = String.Empty;
            this.tenXaPhuongDLyThue = String.Empty;
            this.maXaPhuongDLyThue = String.Empty;
            this.tenHuyenDLyThue = String.Empty; ;
            this.maTinhDLyThue = String.Empty;
            this.tenTinhDLyThue = String.Empty;
            this.dthoaiDLyThue = String.Empty;
            this.faxDLyThue = String.Empty;
            this.emailDLyThue = String.Empty;
            this.soHDongDLyThue = String.Empty;
            this.ngayKyHDDLyThue = String.Empty;
            this.tenNVienDLyThue = String.Empty;

            this.cchiHNghe = String.Empty;
            this.tenCQTCapCuc = String.Empty;
            this.maCQTCapCuc = String.Empty;
            // Thông tin đơn vị tính và tháng quý năm
            this.thang = String.Empty;
            this.quy = String.Empty;
            this.nam = String.Empty;
            this.maDonViTinh = String.Empty;
            this.tenDonViTinh = String.Empty;
            this.ngay = String.Empty;
          
            this.ngayLapTKhaiBS = String.Empty; 
            #endregion
        }

        /// <summary>
        /// Parses a location of the form "column_row" into a new HTKKCMCCellBasicInfo, putting the
        /// first part in ColIndex and the second in RowIndex. It returns null for an empty or null
        /// location, for any text that does not split into exactly two parts, and for any part that
        /// int.Parse rejects; exceptions are logged and never rethrown.
        /// </summary>
        public HTKKCMCCellBasicInfo GetCellLocation(String location)
        {
            // Created up front and returned filled only on success; every failure path replaces it
            // with null, so callers must check the result for null before using it.
            HTKKCMCCellBasicInfo objCellLocInfo = new HTKKCMCCellBasicInfo();
            try
            {
                // A null location throws NullReferenceException at this Length check; the catch
                // below logs it and returns null, matching the result for an empty string.
                if (location.Length > 0)
                {
                    // Split on '_' keeps empty parts, so "3_" yields two parts with the second
                    // empty, which passes the count check and then fails in int.Parse.
                    String[] s = location.Split('_');
                    // Exactly two parts are required: "3_12" passes, while "3" (one part) and
                    // "3_12_5" (three parts) both return null without any exception or log entry.
                    if (s.Length == 2)
                    {
                        // Row comes from the second part and column from the first, so "3_12"
                        // gives ColIndex 3 and RowIndex 12. int.Parse allows surrounding
                        // whitespace and a leading sign, so " 4_-1" yields column 4 and row -1;
                        // letters, empty parts or values outside the Int32 range throw and are
                        // handled in the catch.
                        objCellLocInfo.RowIndex = int.Parse(s[1]);
                        objCellLocInfo.ColIndex = int.Parse(s[0]);
                    }
                    else
                        objCellLocInfo = null;
                }
                else
                    objCellLocInfo = null;
            }
            catch (Exception ex)
            {
                // The log entry is tagged with this method's own name, "GetCellLocation", taken
                // through reflection at the point of failure.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // Setting the result to null here discards a partly filled object, for example one
                // where RowIndex parsed but the column text then failed, so the caller never
                // receives half-set indexes.
                objCellLocInfo = null;
            }
            return objCellLocInfo;
        }
    }
}
