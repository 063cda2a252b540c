using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using FarPoint.Win;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;

namespace HTKK
{
    public partial class frmHTKKPeriod : Form
    {
        // Các biến toàn cục
        private static XmlNode xmlNode = null;
        /// <summary>
        /// Static and shared across instances. It starts as the same node reference as xmlNode, not
        /// a copy, so changes made through either one show in both.
        /// </summary>
        private static XmlNode xmlNodeGoc = null;
        private string strKieuKy;
        private string strDanhMucNgheFile;
        private int defaultYear;
        private int defaultMonth;
        private int defaultDay;
        // Đường dẫn và tên file data tờ khai chính
        private string strDataFileToKhaiChinh;
        private string strDataFileToKHBS;
        private string strVersionXML;
        private string strSheetNameHeader;
        private string strSheetNameKHBS;
        /// <summary>
        /// Static, so it holds the owner passed to the most recently built dialog, not necessarily
        /// the owner of this one.
        /// </summary>
        private static frmHTKKSystems frmHTKKSystems;
        XmlNodeList elemList;
        private int ckbPadL = 5;
        private int ctrPadR = 10;
        /// <summary>
        /// The control lists start empty rather than null, so they can be added to and iterated
        /// straight away.
        /// </summary>
        private List<CheckBox> listCheckBox = new List<CheckBox>();
        private List<MaskedTextBox> listMaskedTextBox = new List<MaskedTextBox>();
        private List<ComboBox> listComboBox = new List<ComboBox>();
        private List<RadioButton> listRadioButton = new List<RadioButton>();
        private int numberColCheckBox = 2;
        private bool isCheckOptions = false;
        private int widthPeriod = 0;
        private string strFileNameExtend = null;
        /// <summary>
        /// These four combo data lists start null, unlike the other lists, and stay null until
        /// something assigns them; code reading them must allow for null.
        /// </summary>
        private List<KeyValuePair<String, String>> dataCboCQTCapCuc = null;
        private List<KeyValuePair<String, String>> dataCboCQTChiCuc = null;
        private List<KeyValuePair<String, String>> dataCboTinh = null;
        private List<KeyValuePair<String, String>> dataCboHuyen = null;
        /// <summary>
        /// Starts as an empty dictionary rather than null, so it can be read without a null check,
        /// though a lookup may find no entry.
        /// </summary>
        private Dictionary<String, String> dataCboDADT = new Dictionary<string, string>();
        /// <summary>
        /// The tax office codes and names start as empty strings, not null.
        /// </summary>
        private string _maCQTCapCuc = "";
        private string _tenCQTCapCuc = "";
        private string _maCQTNoiNop = "";
        private string _tenCQTNoiNop = "";
        private string fullNameDataFileToKhaiChinh;

        private System.ComponentModel.IContainer components = null;
        private RadioButton OptTKThang;
        private RadioButton OptTKLanPS;
        private CheckBox chkDauTho;
        private CheckBox chkKhiThien;
        private CheckBox chkCondensate;
        private Panel pnVT3Button;
        private Button btnDongY;
        private Button cmdClose;
        private Panel pnVT2_PhuLucKeKhai;
        private FpSpread axfpsPhuLuc;
        private SheetView axfpsPhuLuc_Sheet1;
        private CheckBox chkChonPhuLucKeKhaiAll;
        private Panel f;
        private Panel pnVT1;
        private Panel pnVT1_1CheckBox;
        private CheckBox chkTKLanPS;
        private CheckBox ckNam;
        private CheckBox chkTKhaiLanXB;
        private CheckBox chkTKKy;
        private CheckBox chkTKQuy;
        private CheckBox chkTuThangDenThang;
        private CheckBox chkTkhaiThang;
        private Panel pnVT1_4LanDauBoXung;
        private Panel pnQuyetToan_LienTuc;
        private CheckBox chkQTNamDau_KhongHoatDongLienTuc;
        private CheckBox chkQTTungNam_HoatDongLienTuc;
        private Panel pnNgayLap;
        private MaskedTextBox mskNgayLapKHBS;
        private Label lblNgayLapKHBS;
        private Panel pnRDLanDauBoXung;
        private RadioButton OptBosung;
        private Panel pnLan;
        private Label lblLan;
        private RadioButton OptChinhthuc;
        private Panel pnVT1_2NgayThangQuyNam;
        private Panel pnKy;
        private ComboBox cbbKy;
        private Label lblKy;
        private Panel pnNam;
        private MaskedTextBox mskYear;
        private Label lblYear;
        private Panel pnNgay;
        private Label lblNgay;
        private MaskedTextBox mskDay;
        private Panel pnQuy;
        private ComboBox cbbQuy;
        private Label lblQuy;
        private Panel pnThang;
        private MaskedTextBox mskMonth;
        private Label lblMonth;
        private Panel pnVT1_5DanhMucNghe;
        private Label lblNganhKD;
        private ComboBox cboNganhKD;
        private Panel pnVT1_3TuNgayDenNgay;
        private Panel pnDenThang;
        private MaskedTextBox mskDenThang;
        private Label lblDenThang;
        private Panel pnLanXuatBan;
        private Label lblLanXuat;
        private Panel pnDenNgay;
        private MaskedTextBox mskDenNgay;
        private Label lblDenNgay;
        private Panel pnTuThang;
        private MaskedTextBox mskTuThang;
        private Label lblTuThang;
        private Panel pnTuNgay;
        private MaskedTextBox mskTuNgay;
        private Label lblTuNgay;
        private PictureBox pbHeader;
        private TextBox txtLanXuatBan;
        private TextBox txtLan;
        private CheckBox chkToChucKhaiThay;
        private CheckBox chk_CoSoThanhLap;
        private Label lbNgayPS;
        private MaskedTextBox mskNgayPS;
        private CheckBox cbxLNDC;
        private CheckBox cbxCTDC;
        private CheckBox chkTuQuyDenQuy;
        private Panel pnMaHSDNHT;
        private TextBox txtMaHSDNHT_DADT;
        private Label label1;
        private Label lblChuDADT;
        private Panel pnThuHo;
        private CheckBox chkThuHo;
        private ComboBox cbbMaHSDADT;
        private Panel pnPPhapNopThue;
        private CheckBox chkMSTCaNhan;
        private CheckBox chkMSTToChuc;
        private Panel pnMSTCaNhanToChuc;
        private Panel pnTinhCQT;
        private ComboBox cboCQTChiCuc;
        private ComboBox cboCQTCuc;
        private Panel pnKhaiTheoPLuatDanSuThue;
        private CheckBox chkKhaiTheoPLuatThue;
        private CheckBox chkKhaiTheoPLuatDanSu;
        private ComboBox cboTinh;
        private Label lblCQTChiCuc;
        private Label lblCQTCuc;
        private Label lblTinh;
        private Panel pnChuyenNhuong;
        private CheckBox chkDoanhNghiepChuyenNhuong;
        private CheckBox chkToChucCaNhanChuyenNhuong;
        private Panel pnCCT;
        private Panel pnCQTCuc;
        private Panel pnTinh;
        private Panel pnLoaiKyHoan;
        private ComboBox cboKieuKy;
        private Label label2;
        private Panel pnTruongHopQT;
        private ComboBox cboTruongHopQT;
        private Label label3;
        private Panel pnRDLanDauBoXung1;
        private Label label4;
        private ComboBox cboLoaiToKhai;
        private Panel pnLan1;
        private TextBox txtLan1;
        private Label label5;
        private Panel pnNgayLap1;
        private MaskedTextBox mskNgayLapKHBS1;
        private Label lblNgayLapKHBS1;
        private ComboBox cbMaHSDNHT_DADT;
        private TextBox txtMst;
        private Label lblMst;
        private Panel pnMst;
        private Panel pnLoaiTien;
        private ComboBox cboLoaiTien;
        private Label lblLoaiTien;
        private Panel pnThongBao;
        private MaskedTextBox mskNgayTb;
        private Label lblNgayTb;
        private TextBox txtSoTb;
        private Label lblSoTB;
        private Panel panel1;
        private ComboBox cboXa;
        private Label lblXa;
        private Label lblNgayPsThuNhap;

        public frmHTKKPeriod(frmHTKKSystems _frmHTKKSystems, XmlNode _xmlNode, int _frmThemPhuLuc)
        {
            // These three fields are static, so building a new dialog overwrites the values seen
            // by every other open instance of this form.
            frmHTKKSystems = _frmHTKKSystems;
            xmlNode = _xmlNode;
            xmlNodeGoc = _xmlNode;
            // Runs before InitializeComponent, while every designer control field is still null,
            // so it must not touch any control.
            SetDataFile();
            InitializeComponent();
            // Placed after InitializeComponent so the designer controls already exist when it
            // runs, and before FormInit.
            ControlInit(_xmlNode);
            FormInit();
        }
    }
}
