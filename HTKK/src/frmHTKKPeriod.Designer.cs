namespace HTKK
{
    partial class frmHTKKPeriod
    {
        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.RadioButton OptTKThang;
        internal System.Windows.Forms.RadioButton OptTKLanPS;
        internal System.Windows.Forms.CheckBox chkDauTho;
        internal System.Windows.Forms.CheckBox chkKhiThien;
        internal System.Windows.Forms.CheckBox chkCondensate;
        internal System.Windows.Forms.Panel pnVT3Button;
        internal System.Windows.Forms.Button btnDongY;
        internal System.Windows.Forms.Button cmdClose;
        internal System.Windows.Forms.Panel pnVT2_PhuLucKeKhai;
        internal FarPoint.Win.Spread.FpSpread axfpsPhuLuc;
        internal FarPoint.Win.Spread.SheetView axfpsPhuLuc_Sheet1;
        internal System.Windows.Forms.CheckBox chkChonPhuLucKeKhaiAll;
        internal System.Windows.Forms.Panel f;
        internal System.Windows.Forms.Panel pnThongBao;
        internal System.Windows.Forms.MaskedTextBox mskNgayTb;
        internal System.Windows.Forms.Label lblNgayTb;
        internal System.Windows.Forms.TextBox txtSoTb;
        internal System.Windows.Forms.Label lblSoTB;
        internal System.Windows.Forms.Panel pnMst;
        internal System.Windows.Forms.Label lblMst;
        internal System.Windows.Forms.TextBox txtMst;
        internal System.Windows.Forms.Panel pnVT1;
        internal System.Windows.Forms.Panel pnRDLanDauBoXung1;
        internal System.Windows.Forms.Panel pnNgayLap1;
        internal System.Windows.Forms.MaskedTextBox mskNgayLapKHBS1;
        internal System.Windows.Forms.Label lblNgayLapKHBS1;
        internal System.Windows.Forms.Panel pnLan1;
        internal System.Windows.Forms.TextBox txtLan1;
        internal System.Windows.Forms.Label label5;
        internal System.Windows.Forms.Label label4;
        internal System.Windows.Forms.ComboBox cboLoaiToKhai;
        internal System.Windows.Forms.Panel pnTruongHopQT;
        internal System.Windows.Forms.ComboBox cboTruongHopQT;
        internal System.Windows.Forms.Label label3;
        internal System.Windows.Forms.Panel pnLoaiKyHoan;
        internal System.Windows.Forms.ComboBox cboKieuKy;
        internal System.Windows.Forms.Label label2;
        internal System.Windows.Forms.Panel pnChuyenNhuong;
        internal System.Windows.Forms.CheckBox chkDoanhNghiepChuyenNhuong;
        internal System.Windows.Forms.CheckBox chkToChucCaNhanChuyenNhuong;
        internal System.Windows.Forms.Panel pnKhaiTheoPLuatDanSuThue;
        internal System.Windows.Forms.CheckBox chkKhaiTheoPLuatThue;
        internal System.Windows.Forms.CheckBox chkKhaiTheoPLuatDanSu;
        internal System.Windows.Forms.Panel pnTinhCQT;
        internal System.Windows.Forms.Panel pnCCT;
        internal System.Windows.Forms.ComboBox cboCQTChiCuc;
        internal System.Windows.Forms.Label lblCQTChiCuc;
        internal System.Windows.Forms.Panel pnCQTCuc;
        internal System.Windows.Forms.ComboBox cboCQTCuc;
        internal System.Windows.Forms.Label lblCQTCuc;
        internal System.Windows.Forms.Panel pnTinh;
        internal System.Windows.Forms.ComboBox cboTinh;
        internal System.Windows.Forms.Label lblTinh;
        internal System.Windows.Forms.Panel pnMSTCaNhanToChuc;
        internal System.Windows.Forms.CheckBox chkMSTToChuc;
        internal System.Windows.Forms.CheckBox chkMSTCaNhan;
        internal System.Windows.Forms.Panel pnPPhapNopThue;
        internal System.Windows.Forms.Panel pnVT1_1CheckBox;
        internal System.Windows.Forms.CheckBox chkTKLanPS;
        internal System.Windows.Forms.CheckBox ckNam;
        internal System.Windows.Forms.CheckBox chkTKhaiLanXB;
        internal System.Windows.Forms.CheckBox chkTKKy;
        internal System.Windows.Forms.CheckBox chkTKQuy;
        internal System.Windows.Forms.CheckBox chkTuThangDenThang;
        internal System.Windows.Forms.CheckBox chkTuQuyDenQuy;
        internal System.Windows.Forms.CheckBox chkTkhaiThang;
        internal System.Windows.Forms.Panel pnVT1_4LanDauBoXung;
        internal System.Windows.Forms.Panel pnQuyetToan_LienTuc;
        internal System.Windows.Forms.CheckBox cbxCTDC;
        internal System.Windows.Forms.CheckBox chkQTTungNam_HoatDongLienTuc;
        internal System.Windows.Forms.Label lbNgayPS;
        internal System.Windows.Forms.CheckBox cbxLNDC;
        internal System.Windows.Forms.MaskedTextBox mskNgayPS;
        internal System.Windows.Forms.CheckBox chk_CoSoThanhLap;
        internal System.Windows.Forms.CheckBox chkQTNamDau_KhongHoatDongLienTuc;
        internal System.Windows.Forms.Panel pnNgayLap;
        internal System.Windows.Forms.MaskedTextBox mskNgayLapKHBS;
        internal System.Windows.Forms.Label lblNgayLapKHBS;
        internal System.Windows.Forms.Panel pnRDLanDauBoXung;
        internal System.Windows.Forms.RadioButton OptBosung;
        internal System.Windows.Forms.Panel pnLan;
        internal System.Windows.Forms.TextBox txtLan;
        internal System.Windows.Forms.Label lblLan;
        internal System.Windows.Forms.RadioButton OptChinhthuc;
        internal System.Windows.Forms.Panel pnVT1_2NgayThangQuyNam;
        internal System.Windows.Forms.Panel pnKy;
        internal System.Windows.Forms.ComboBox cbbKy;
        internal System.Windows.Forms.Label lblKy;
        internal System.Windows.Forms.Panel pnNam;
        internal System.Windows.Forms.MaskedTextBox mskYear;
        internal System.Windows.Forms.Label lblYear;
        internal System.Windows.Forms.Panel pnNgay;
        internal System.Windows.Forms.Label lblNgay;
        internal System.Windows.Forms.MaskedTextBox mskDay;
        internal System.Windows.Forms.Panel pnQuy;
        internal System.Windows.Forms.ComboBox cbbQuy;
        internal System.Windows.Forms.Label lblQuy;
        internal System.Windows.Forms.Panel pnThang;
        internal System.Windows.Forms.MaskedTextBox mskMonth;
        internal System.Windows.Forms.Label lblMonth;
        internal System.Windows.Forms.Panel pnVT1_5DanhMucNghe;
        internal System.Windows.Forms.Label lblNganhKD;
        internal System.Windows.Forms.ComboBox cboNganhKD;
        internal System.Windows.Forms.Panel pnMaHSDNHT;
        internal System.Windows.Forms.ComboBox cbMaHSDNHT_DADT;
        internal System.Windows.Forms.Label lblChuDADT;
        internal System.Windows.Forms.TextBox txtMaHSDNHT_DADT;
        internal System.Windows.Forms.Label label1;
        internal System.Windows.Forms.Panel pnThuHo;
        internal System.Windows.Forms.CheckBox chkThuHo;
        internal System.Windows.Forms.Panel pnVT1_3TuNgayDenNgay;
        internal System.Windows.Forms.Panel pnDenThang;
        internal System.Windows.Forms.MaskedTextBox mskDenThang;
        internal System.Windows.Forms.Label lblDenThang;
        internal System.Windows.Forms.Panel pnLanXuatBan;
        internal System.Windows.Forms.TextBox txtLanXuatBan;
        internal System.Windows.Forms.Label lblLanXuat;
        internal System.Windows.Forms.Panel pnDenNgay;
        internal System.Windows.Forms.MaskedTextBox mskDenNgay;
        internal System.Windows.Forms.Label lblDenNgay;
        internal System.Windows.Forms.Panel pnTuThang;
        internal System.Windows.Forms.MaskedTextBox mskTuThang;
        internal System.Windows.Forms.Label lblTuThang;
        internal System.Windows.Forms.Panel pnTuNgay;
        internal System.Windows.Forms.MaskedTextBox mskTuNgay;
        internal System.Windows.Forms.Label lblTuNgay;
        internal System.Windows.Forms.PictureBox pbHeader;
        internal System.Windows.Forms.Label lblNgayPsThuNhap;
        internal System.Windows.Forms.CheckBox chkToChucKhaiThay;
        internal System.Windows.Forms.Panel pnLoaiTien;
        internal System.Windows.Forms.Label lblLoaiTien;
        internal System.Windows.Forms.ComboBox cboLoaiTien;
        internal System.Windows.Forms.Panel panel1;
        internal System.Windows.Forms.ComboBox cboXa;
        internal System.Windows.Forms.Label lblXa;

        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmHTKKPeriod));
            this.OptTKThang = new System.Windows.Forms.RadioButton();
            this.OptTKLanPS = new System.Windows.Forms.RadioButton();
            this.chkDauTho = new System.Windows.Forms.CheckBox();
            this.chkKhiThien = new System.Windows.Forms.CheckBox();
            this.chkCondensate = new System.Windows.Forms.CheckBox();
            this.pnVT3Button = new System.Windows.Forms.Panel();
            this.btnDongY = new System.Windows.Forms.Button();
            this.cmdClose = new System.Windows.Forms.Button();
            this.pnVT2_PhuLucKeKhai = new System.Windows.Forms.Panel();
            this.axfpsPhuLuc = new FarPoint.Win.Spread.FpSpread();
            this.axfpsPhuLuc_Sheet1 = new FarPoint.Win.Spread.SheetView();
            this.chkChonPhuLucKeKhaiAll = new System.Windows.Forms.CheckBox();
            this.f = new System.Windows.Forms.Panel();
            this.pnThongBao = new System.Windows.Forms.Panel();
            this.mskNgayTb = new System.Windows.Forms.MaskedTextBox();
            this.lblNgayTb = new System.Windows.Forms.Label();
            this.txtSoTb = new System.Windows.Forms.TextBox();
            this.lblSoTB = new System.Windows.Forms.Label();
            this.pnMst = new System.Windows.Forms.Panel();
            this.lblMst = new System.Windows.Forms.Label();
            this.txtMst = new System.Windows.Forms.TextBox();
            this.pnVT1 = new System.Windows.Forms.Panel();
            this.pnRDLanDauBoXung1 = new System.Windows.Forms.Panel();
            this.pnNgayLap1 = new System.Windows.Forms.Panel();
            this.mskNgayLapKHBS1 = new System.Windows.Forms.MaskedTextBox();
            this.lblNgayLapKHBS1 = new System.Windows.Forms.Label();
            this.pnLan1 = new System.Windows.Forms.Panel();
            this.txtLan1 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.cboLoaiToKhai = new System.Windows.Forms.ComboBox();
            this.pnTruongHopQT = new System.Windows.Forms.Panel();
            this.cboTruongHopQT = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.pnLoaiKyHoan = new System.Windows.Forms.Panel();
            this.cboKieuKy = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.pnChuyenNhuong = new System.Windows.Forms.Panel();
            this.chkDoanhNghiepChuyenNhuong = new System.Windows.Forms.CheckBox();
            this.chkToChucCaNhanChuyenNhuong = new System.Windows.Forms.CheckBox();
            this.pnKhaiTheoPLuatDanSuThue = new System.Windows.Forms.Panel();
            this.chkKhaiTheoPLuatThue = new System.Windows.Forms.CheckBox();
            this.chkKhaiTheoPLuatDanSu = new System.Windows.Forms.CheckBox();
            this.pnTinhCQT = new System.Windows.Forms.Panel();
            this.pnCCT = new System.Windows.Forms.Panel();
            this.cboCQTChiCuc = new System.Windows.Forms.ComboBox();
            this.lblCQTChiCuc = new System.Windows.Forms.Label();
            this.pnCQTCuc = new System.Windows.Forms.Panel();
            this.cboCQTCuc = new System.Windows.Forms.ComboBox();
            this.lblCQTCuc = new System.Windows.Forms.Label();
            this.pnTinh = new System.Windows.Forms.Panel();
            this.cboTinh = new System.Windows.Forms.ComboBox();
            this.lblTinh = new System.Windows.Forms.Label();
            this.pnMSTCaNhanToChuc = new System.Windows.Forms.Panel();
            this.chkMSTToChuc = new System.Windows.Forms.CheckBox();
            this.chkMSTCaNhan = new System.Windows.Forms.CheckBox();
            this.pnPPhapNopThue = new System.Windows.Forms.Panel();
            this.pnVT1_1CheckBox = new System.Windows.Forms.Panel();
            this.chkTKLanPS = new System.Windows.Forms.CheckBox();
            this.ckNam = new System.Windows.Forms.CheckBox();
            this.chkTKhaiLanXB = new System.Windows.Forms.CheckBox();
            this.chkTKKy = new System.Windows.Forms.CheckBox();
            this.chkTKQuy = new System.Windows.Forms.CheckBox();
            this.chkTuThangDenThang = new System.Windows.Forms.CheckBox();
            this.chkTuQuyDenQuy = new System.Windows.Forms.CheckBox();
            this.chkTkhaiThang = new System.Windows.Forms.CheckBox();
            this.pnVT1_4LanDauBoXung = new System.Windows.Forms.Panel();
            this.pnQuyetToan_LienTuc = new System.Windows.Forms.Panel();
            this.cbxCTDC = new System.Windows.Forms.CheckBox();
            this.chkQTTungNam_HoatDongLienTuc = new System.Windows.Forms.CheckBox();
            this.lbNgayPS = new System.Windows.Forms.Label();
            this.cbxLNDC = new System.Windows.Forms.CheckBox();
            this.mskNgayPS = new System.Windows.Forms.MaskedTextBox();
            this.chk_CoSoThanhLap = new System.Windows.Forms.CheckBox();
            this.chkQTNamDau_KhongHoatDongLienTuc = new System.Windows.Forms.CheckBox();
            this.pnNgayLap = new System.Windows.Forms.Panel();
            this.mskNgayLapKHBS = new System.Windows.Forms.MaskedTextBox();
            this.lblNgayLapKHBS = new System.Windows.Forms.Label();
            this.pnRDLanDauBoXung = new System.Windows.Forms.Panel();
            this.OptBosung = new System.Windows.Forms.RadioButton();
            this.pnLan = new System.Windows.Forms.Panel();
            this.txtLan = new System.Windows.Forms.TextBox();
            this.lblLan = new System.Windows.Forms.Label();
            this.OptChinhthuc = new System.Windows.Forms.RadioButton();
            this.pnVT1_2NgayThangQuyNam = new System.Windows.Forms.Panel();
            this.pnKy = new System.Windows.Forms.Panel();
            this.cbbKy = new System.Windows.Forms.ComboBox();
            this.lblKy = new System.Windows.Forms.Label();
            this.pnNam = new System.Windows.Forms.Panel();
            this.mskYear = new System.Windows.Forms.MaskedTextBox();
            this.lblYear = new System.Windows.Forms.Label();
            this.pnNgay = new System.Windows.Forms.Panel();
            this.lblNgay = new System.Windows.Forms.Label();
            this.mskDay = new System.Windows.Forms.MaskedTextBox();
            this.pnQuy = new System.Windows.Forms.Panel();
            this.cbbQuy = new System.Windows.Forms.ComboBox();
            this.lblQuy = new System.Windows.Forms.Label();
            this.pnThang = new System.Windows.Forms.Panel();
            this.mskMonth = new System.Windows.Forms.MaskedTextBox();
            this.lblMonth = new System.Windows.Forms.Label();
            this.pnVT1_5DanhMucNghe = new System.Windows.Forms.Panel();
            this.lblNganhKD = new System.Windows.Forms.Label();
            this.cboNganhKD = new System.Windows.Forms.ComboBox();
            this.pnMaHSDNHT = new System.Windows.Forms.Panel();
            this.cbMaHSDNHT_DADT = new System.Windows.Forms.ComboBox();
            this.lblChuDADT = new System.Windows.Forms.Label();
            this.txtMaHSDNHT_DADT = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pnThuHo = new System.Windows.Forms.Panel();
            this.chkThuHo = new System.Windows.Forms.CheckBox();
            this.pnVT1_3TuNgayDenNgay = new System.Windows.Forms.Panel();
            this.pnDenThang = new System.Windows.Forms.Panel();
            this.mskDenThang = new System.Windows.Forms.MaskedTextBox();
            this.lblDenThang = new System.Windows.Forms.Label();
            this.pnLanXuatBan = new System.Windows.Forms.Panel();
            this.txtLanXuatBan = new System.Windows.Forms.TextBox();
            this.lblLanXuat = new System.Windows.Forms.Label();
            this.pnDenNgay = new System.Windows.Forms.Panel();
            this.mskDenNgay = new System.Windows.Forms.MaskedTextBox();
            this.lblDenNgay = new System.Windows.Forms.Label();
            this.pnTuThang = new System.Windows.Forms.Panel();
            this.mskTuThang = new System.Windows.Forms.MaskedTextBox();
            this.lblTuThang = new System.Windows.Forms.Label();
            this.pnTuNgay = new System.Windows.Forms.Panel();
            this.mskTuNgay = new System.Windows.Forms.MaskedTextBox();
            this.lblTuNgay = new System.Windows.Forms.Label();
            this.pbHeader = new System.Windows.Forms.PictureBox();
            this.chkToChucKhaiThay = new System.Windows.Forms.CheckBox();
            this.pnLoaiTien = new System.Windows.Forms.Panel();
            this.lblLoaiTien = new System.Windows.Forms.Label();
            this.cboLoaiTien = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cboXa = new System.Windows.Forms.ComboBox();
            this.lblXa = new System.Windows.Forms.Label();
            this.lblNgayPsThuNhap = new System.Windows.Forms.Label();
            this.pnVT3Button.SuspendLayout();
            this.pnVT2_PhuLucKeKhai.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axfpsPhuLuc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.axfpsPhuLuc_Sheet1)).BeginInit();
            this.f.SuspendLayout();
            this.pnThongBao.SuspendLayout();
            this.pnMst.SuspendLayout();
            this.pnVT1.SuspendLayout();
            this.pnRDLanDauBoXung1.SuspendLayout();
            this.pnNgayLap1.SuspendLayout();
            this.pnLan1.SuspendLayout();
            this.pnTruongHopQT.SuspendLayout();
            this.pnLoaiKyHoan.SuspendLayout();
            this.pnChuyenNhuong.SuspendLayout();
            this.pnKhaiTheoPLuatDanSuThue.SuspendLayout();
            this.pnTinhCQT.SuspendLayout();
            this.pnCCT.SuspendLayout();
            this.pnCQTCuc.SuspendLayout();
            this.pnTinh.SuspendLayout();
            this.pnMSTCaNhanToChuc.SuspendLayout();
            this.pnPPhapNopThue.SuspendLayout();
            this.pnVT1_1CheckBox.SuspendLayout();
            this.pnVT1_4LanDauBoXung.SuspendLayout();
            this.pnQuyetToan_LienTuc.SuspendLayout();
            this.pnNgayLap.SuspendLayout();
            this.pnRDLanDauBoXung.SuspendLayout();
            this.pnLan.SuspendLayout();
            this.pnVT1_2NgayThangQuyNam.SuspendLayout();
            this.pnKy.SuspendLayout();
            this.pnNam.SuspendLayout();
            this.pnNgay.SuspendLayout();
            this.pnQuy.SuspendLayout();
            this.pnThang.SuspendLayout();
            this.pnVT1_5DanhMucNghe.SuspendLayout();
            this.pnMaHSDNHT.SuspendLayout();
            this.pnThuHo.SuspendLayout();
            this.pnVT1_3TuNgayDenNgay.SuspendLayout();
            this.pnDenThang.SuspendLayout();
            this.pnLanXuatBan.SuspendLayout();
            this.pnDenNgay.SuspendLayout();
            this.pnTuThang.SuspendLayout();
            this.pnTuNgay.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbHeader)).BeginInit();
            this.pnLoaiTien.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // OptTKThang
            // 
            this.OptTKThang.AutoSize = true;
            this.OptTKThang.Location = new System.Drawing.Point(12, 737);
            this.OptTKThang.Name = "OptTKThang";
            this.OptTKThang.Size = new System.Drawing.Size(91, 17);
            this.OptTKThang.TabIndex = 25;
            this.OptTKThang.Text = "Tờ khai tháng";
            this.OptTKThang.UseVisualStyleBackColor = true;
            // 
            // OptTKLanPS
            // 
            this.OptTKLanPS.AutoSize = true;
            this.OptTKLanPS.Location = new System.Drawing.Point(185, 737);
            this.OptTKLanPS.Name = "OptTKLanPS";
            this.OptTKLanPS.Size = new System.Drawing.Size(124, 17);
            this.OptTKLanPS.TabIndex = 26;
            this.OptTKLanPS.Text = "Tờ khai lần phát sinh";
            this.OptTKLanPS.UseVisualStyleBackColor = true;
            // 
            // chkDauTho
            // 
            this.chkDauTho.AutoSize = true;
            this.chkDauTho.Location = new System.Drawing.Point(0, 769);
            this.chkDauTho.Name = "chkDauTho";
            this.chkDauTho.Size = new System.Drawing.Size(64, 17);
            this.chkDauTho.TabIndex = 33;
            this.chkDauTho.Text = "Dầu thô";
            this.chkDauTho.UseVisualStyleBackColor = true;
            // 
            // chkKhiThien
            // 
            this.chkKhiThien.AutoSize = true;
            this.chkKhiThien.Location = new System.Drawing.Point(156, 769);
            this.chkKhiThien.Name = "chkKhiThien";
            this.chkKhiThien.Size = new System.Drawing.Size(98, 17);
            this.chkKhiThien.TabIndex = 34;
            this.chkKhiThien.Text = "Khí thiên nhiên";
            this.chkKhiThien.UseVisualStyleBackColor = true;
            // 
            // chkCondensate
            // 
            this.chkCondensate.AutoSize = true;
            this.chkCondensate.Location = new System.Drawing.Point(69, 769);
            this.chkCondensate.Name = "chkCondensate";
            this.chkCondensate.Size = new System.Drawing.Size(83, 17);
            this.chkCondensate.TabIndex = 35;
            this.chkCondensate.Text = "Condensate";
            this.chkCondensate.UseVisualStyleBackColor = true;
            // 
            // pnVT3Button
            // 
            this.pnVT3Button.Controls.Add(this.btnDongY);
            this.pnVT3Button.Controls.Add(this.cmdClose);
            this.pnVT3Button.Location = new System.Drawing.Point(4, 673);
            this.pnVT3Button.Name = "pnVT3Button";
            this.pnVT3Button.Size = new System.Drawing.Size(372, 28);
            this.pnVT3Button.TabIndex = 1;
            // 
            // btnDongY
            // 
            this.btnDongY.Location = new System.Drawing.Point(103, 2);
            this.btnDongY.Name = "btnDongY";
            this.btnDongY.Size = new System.Drawing.Size(80, 25);
            this.btnDongY.TabIndex = 8;
            this.btnDongY.Text = "Đồn&g ý";
            this.btnDongY.UseVisualStyleBackColor = true;
            this.btnDongY.Click += new System.EventHandler(this.btnDongY_Click);
            // 
            // cmdClose
            // 
            this.cmdClose.Location = new System.Drawing.Point(188, 2);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new System.Drawing.Size(80, 25);
            this.cmdClose.TabIndex = 6;
            this.cmdClose.Text = "Đó&ng";
            this.cmdClose.UseVisualStyleBackColor = true;
            this.cmdClose.Click += new System.EventHandler(this.Close_Click);
            // 
            // pnVT2_PhuLucKeKhai
            // 
            this.pnVT2_PhuLucKeKhai.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnVT2_PhuLucKeKhai.Controls.Add(this.axfpsPhuLuc);
            this.pnVT2_PhuLucKeKhai.Controls.Add(this.chkChonPhuLucKeKhaiAll);
            this.pnVT2_PhuLucKeKhai.Location = new System.Drawing.Point(4, 572);
            this.pnVT2_PhuLucKeKhai.Name = "pnVT2_PhuLucKeKhai";
            this.pnVT2_PhuLucKeKhai.Size = new System.Drawing.Size(372, 95);
            this.pnVT2_PhuLucKeKhai.TabIndex = 2;
            // 
            // axfpsPhuLuc
            // 
            this.axfpsPhuLuc.AccessibleDescription = "axfpsPhuLuc, Sheet1, Row 0, Column 0, ";
            this.axfpsPhuLuc.Location = new System.Drawing.Point(4, 26);
            this.axfpsPhuLuc.Name = "axfpsPhuLuc";
            this.axfpsPhuLuc.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.axfpsPhuLuc_Sheet1});
            this.axfpsPhuLuc.Size = new System.Drawing.Size(350, 63);
            this.axfpsPhuLuc.TabIndex = 2;
            this.axfpsPhuLuc.ButtonClicked += new FarPoint.Win.Spread.EditorNotifyEventHandler(this.axfpsPhuLuc_ButtonClicked);
            // 
            // axfpsPhuLuc_Sheet1
            // 
            this.axfpsPhuLuc_Sheet1.Reset();
            this.axfpsPhuLuc_Sheet1.SheetName = "Sheet1";
            // Formulas and custom names must be loaded with R1C1 reference style
            this.axfpsPhuLuc_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            this.axfpsPhuLuc_Sheet1.ColumnCount = 1;
            this.axfpsPhuLuc_Sheet1.ColumnFooter.DefaultStyle.HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.General;
            this.axfpsPhuLuc_Sheet1.ColumnFooter.DefaultStyle.NoteIndicatorColor = System.Drawing.Color.Red;
            this.axfpsPhuLuc_Sheet1.ColumnFooter.DefaultStyle.Parent = "ColumnHeaderDefaultEnhanced";
            this.axfpsPhuLuc_Sheet1.ColumnFooter.DefaultStyle.VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.General;
            this.axfpsPhuLuc_Sheet1.ColumnFooterSheetCornerStyle.HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.General;
            this.axfpsPhuLuc_Sheet1.ColumnFooterSheetCornerStyle.NoteIndicatorColor = System.Drawing.Color.Red;
            this.axfpsPhuLuc_Sheet1.ColumnFooterSheetCornerStyle.Parent = "CornerFooterDefaultEnhanced";
            this.axfpsPhuLuc_Sheet1.ColumnFooterSheetCornerStyle.VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.General;
            this.axfpsPhuLuc_Sheet1.ColumnHeader.DefaultStyle.HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.General;
            this.axfpsPhuLuc_Sheet1.ColumnHeader.DefaultStyle.NoteIndicatorColor = System.Drawing.Color.Red;
            this.axfpsPhuLuc_Sheet1.ColumnHeader.DefaultStyle.Parent = "ColumnHeaderDefaultEnhanced";
            this.axfpsPhuLuc_Sheet1.ColumnHeader.DefaultStyle.VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.General;
            this.axfpsPhuLuc_Sheet1.Columns.Get(0).Width = 308F;
            this.axfpsPhuLuc_Sheet1.DefaultStyle.HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.General;
            this.axfpsPhuLuc_Sheet1.DefaultStyle.NoteIndicatorColor = System.Drawing.Color.Red;
            this.axfpsPhuLuc_Sheet1.DefaultStyle.Parent = "DataAreaDefault";
            this.axfpsPhuLuc_Sheet1.DefaultStyle.VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.General;
            this.axfpsPhuLuc_Sheet1.FilterBar.DefaultStyle.HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.General;
            this.axfpsPhuLuc_Sheet1.FilterBar.DefaultStyle.NoteIndicatorColor = System.Drawing.Color.Red;
            this.axfpsPhuLuc_Sheet1.FilterBar.DefaultStyle.Parent = "FilterBarDefaultEnhanced";
            this.axfpsPhuLuc_Sheet1.FilterBar.DefaultStyle.VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.General;
            this.axfpsPhuLuc_Sheet1.FilterBarHeaderStyle.HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.General;
            this.axfpsPhuLuc_Sheet1.FilterBarHeaderStyle.NoteIndicatorColor = System.Drawing.Color.Red;
            this.axfpsPhuLuc_Sheet1.FilterBarHeaderStyle.Parent = "RowHeaderDefaultEnhanced";
            this.axfpsPhuLuc_Sheet1.FilterBarHeaderStyle.VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.General;
            this.axfpsPhuLuc_Sheet1.RowHeader.Columns.Default.Resizable = false;
            this.axfpsPhuLuc_Sheet1.RowHeader.DefaultStyle.HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.General;
            this.axfpsPhuLuc_Sheet1.RowHeader.DefaultStyle.NoteIndicatorColor = System.Drawing.Color.Red;
            this.axfpsPhuLuc_Sheet1.RowHeader.DefaultStyle.Parent = "RowHeaderDefaultEnhanced";
            this.axfpsPhuLuc_Sheet1.RowHeader.DefaultStyle.VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.General;
            this.axfpsPhuLuc_Sheet1.SheetCornerStyle.HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.General;
            this.axfpsPhuLuc_Sheet1.SheetCornerStyle.NoteIndicatorColor = System.Drawing.Color.Red;
            this.axfpsPhuLuc_Sheet1.SheetCornerStyle.Parent = "CornerDefaultEnhanced";
            this.axfpsPhuLuc_Sheet1.SheetCornerStyle.VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.General;
            this.axfpsPhuLuc_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // chkChonPhuLucKeKhaiAll
            // 
            this.chkChonPhuLucKeKhaiAll.AutoSize = true;
            this.chkChonPhuLucKeKhaiAll.Location = new System.Drawing.Point(8, 5);
            this.chkChonPhuLucKeKhaiAll.Name = "chkChonPhuLucKeKhaiAll";
            this.chkChonPhuLucKeKhaiAll.Size = new System.Drawing.Size(127, 17);
            this.chkChonPhuLucKeKhaiAll.TabIndex = 1;
            this.chkChonPhuLucKeKhaiAll.Text = "Chọn phụ lục kê khai";
            this.chkChonPhuLucKeKhaiAll.UseVisualStyleBackColor = true;
            this.chkChonPhuLucKeKhaiAll.CheckedChanged += new System.EventHandler(this.chkChonPhuLucKeKhaiAll_CheckedChanged);
            this.chkChonPhuLucKeKhaiAll.Click += new System.EventHandler(this.chkChonPhuLucKeKhaiAll_Click);
            // 
            // f
            // 
            this.f.Controls.Add(this.pnVT1);
            this.f.Controls.Add(this.pnVT2_PhuLucKeKhai);
            this.f.Controls.Add(this.pnVT3Button);
            this.f.Location = new System.Drawing.Point(3, 25);
            this.f.Name = "f";
            this.f.Size = new System.Drawing.Size(1080, 709);
            this.f.TabIndex = 54;
            // 
            // pnThongBao
            // 
            this.pnThongBao.Controls.Add(this.mskNgayTb);
            this.pnThongBao.Controls.Add(this.lblNgayTb);
            this.pnThongBao.Controls.Add(this.txtSoTb);
            this.pnThongBao.Controls.Add(this.lblSoTB);
            this.pnThongBao.Location = new System.Drawing.Point(396, 459);
            this.pnThongBao.Name = "pnThongBao";
            this.pnThongBao.Size = new System.Drawing.Size(372, 59);
            this.pnThongBao.TabIndex = 164;
            this.pnThongBao.Visible = false;
            // 
            // mskNgayTb
            // 
            this.mskNgayTb.Location = new System.Drawing.Point(177, 31);
            this.mskNgayTb.Mask = "00/00/0000";
            this.mskNgayTb.Name = "mskNgayTb";
            this.mskNgayTb.Size = new System.Drawing.Size(90, 20);
            this.mskNgayTb.TabIndex = 57;
            this.mskNgayTb.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.mskNgayTb.ValidatingType = typeof(System.DateTime);
            this.mskNgayTb.Leave += new System.EventHandler(this.mskNgayTb_Leave);
            // 
            // lblNgayTb
            // 
            this.lblNgayTb.AutoSize = true;
            this.lblNgayTb.Location = new System.Drawing.Point(5, 34);
            this.lblNgayTb.Name = "lblNgayTb";
            this.lblNgayTb.Size = new System.Drawing.Size(166, 13);
            this.lblNgayTb.TabIndex = 53;
            this.lblNgayTb.Text = "Ngày thông báo giải trình bổ sung";
            // 
            // txtSoTb
            // 
            this.txtSoTb.Location = new System.Drawing.Point(175, 5);
            this.txtSoTb.MaxLength = 12;
            this.txtSoTb.Name = "txtSoTb";
            this.txtSoTb.Size = new System.Drawing.Size(92, 20);
            this.txtSoTb.TabIndex = 52;
            // 
            // lblSoTB
            // 
            this.lblSoTB.AutoSize = true;
            this.lblSoTB.Location = new System.Drawing.Point(4, 8);
            this.lblSoTB.Name = "lblSoTB";
            this.lblSoTB.Size = new System.Drawing.Size(154, 13);
            this.lblSoTB.TabIndex = 51;
            this.lblSoTB.Text = "Số thông báo giải trình bổ sung";
            // 
            // pnMst
            // 
            this.pnMst.Controls.Add(this.lblMst);
            this.pnMst.Controls.Add(this.txtMst);
            this.pnMst.Location = new System.Drawing.Point(687, 457);
            this.pnMst.Name = "pnMst";
            this.pnMst.Size = new System.Drawing.Size(356, 34);
            this.pnMst.TabIndex = 55;
            this.pnMst.Visible = false;
            // 
            // lblMst
            // 
            this.lblMst.AutoSize = true;
            this.lblMst.Location = new System.Drawing.Point(7, 10);
            this.lblMst.Name = "lblMst";
            this.lblMst.Size = new System.Drawing.Size(232, 13);
            this.lblMst.TabIndex = 0;
            this.lblMst.Text = "MST Doanh nghiệp/ Đơn vị sự nghiệp công lập";
            // 
            // txtMst
            // 
            this.txtMst.Location = new System.Drawing.Point(250, 5);
            this.txtMst.Name = "txtMst";
            this.txtMst.Size = new System.Drawing.Size(92, 20);
            this.txtMst.TabIndex = 1;
            this.txtMst.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtMst_KeyPress);
            // 
            // pnVT1
            // 
            this.pnVT1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnVT1.Controls.Add(this.lblNgayPsThuNhap);
            this.pnVT1.Controls.Add(this.pnThongBao);
            this.pnVT1.Controls.Add(this.pnMst);
            this.pnVT1.Controls.Add(this.pnLoaiTien);
            this.pnVT1.Controls.Add(this.pnRDLanDauBoXung1);
            this.pnVT1.Controls.Add(this.pnTruongHopQT);
            this.pnVT1.Controls.Add(this.pnLoaiKyHoan);
            this.pnVT1.Controls.Add(this.pnChuyenNhuong);
            this.pnVT1.Controls.Add(this.pnKhaiTheoPLuatDanSuThue);
            this.pnVT1.Controls.Add(this.pnTinhCQT);
            this.pnVT1.Controls.Add(this.pnMSTCaNhanToChuc);
            this.pnVT1.Controls.Add(this.pnPPhapNopThue);
            this.pnVT1.Controls.Add(this.pnVT1_1CheckBox);
            this.pnVT1.Controls.Add(this.pnVT1_4LanDauBoXung);
            this.pnVT1.Controls.Add(this.pnVT1_2NgayThangQuyNam);
            this.pnVT1.Controls.Add(this.pnVT1_5DanhMucNghe);
            this.pnVT1.Controls.Add(this.pnMaHSDNHT);
            this.pnVT1.Controls.Add(this.pnThuHo);
            this.pnVT1.Controls.Add(this.pnVT1_3TuNgayDenNgay);
            this.pnVT1.Location = new System.Drawing.Point(0, 3);
            this.pnVT1.Name = "pnVT1";
            this.pnVT1.Size = new System.Drawing.Size(1062, 552);
            this.pnVT1.TabIndex = 53;
            // 
            // pnRDLanDauBoXung1
            // 
            this.pnRDLanDauBoXung1.Controls.Add(this.pnNgayLap1);
            this.pnRDLanDauBoXung1.Controls.Add(this.pnLan1);
            this.pnRDLanDauBoXung1.Controls.Add(this.label4);
            this.pnRDLanDauBoXung1.Controls.Add(this.cboLoaiToKhai);
            this.pnRDLanDauBoXung1.Location = new System.Drawing.Point(2, 32);
            this.pnRDLanDauBoXung1.Name = "pnRDLanDauBoXung1";
            this.pnRDLanDauBoXung1.Size = new System.Drawing.Size(324, 62);
            this.pnRDLanDauBoXung1.TabIndex = 162;
            this.pnRDLanDauBoXung1.Visible = false;
            // 
            // pnNgayLap1
            // 
            this.pnNgayLap1.Controls.Add(this.mskNgayLapKHBS1);
            this.pnNgayLap1.Controls.Add(this.lblNgayLapKHBS1);
            this.pnNgayLap1.Location = new System.Drawing.Point(105, 32);
            this.pnNgayLap1.Name = "pnNgayLap1";
            this.pnNgayLap1.Size = new System.Drawing.Size(171, 26);
            this.pnNgayLap1.TabIndex = 57;
            this.pnNgayLap1.Visible = false;
            // 
            // mskNgayLapKHBS1
            // 
            this.mskNgayLapKHBS1.Location = new System.Drawing.Point(87, 3);
            this.mskNgayLapKHBS1.Mask = "00/00/0000";
            this.mskNgayLapKHBS1.Name = "mskNgayLapKHBS1";
            this.mskNgayLapKHBS1.Size = new System.Drawing.Size(70, 20);
            this.mskNgayLapKHBS1.TabIndex = 55;
            this.mskNgayLapKHBS1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.mskNgayLapKHBS1.ValidatingType = typeof(System.DateTime);
            this.mskNgayLapKHBS1.TextChanged += new System.EventHandler(this.mskNgayLapKHBS1_TextChanged);
            // 
            // lblNgayLapKHBS1
            // 
            this.lblNgayLapKHBS1.AutoSize = true;
            this.lblNgayLapKHBS1.Location = new System.Drawing.Point(4, 6);
            this.lblNgayLapKHBS1.Name = "lblNgayLapKHBS1";
            this.lblNgayLapKHBS1.Size = new System.Drawing.Size(81, 13);
            this.lblNgayLapKHBS1.TabIndex = 56;
            this.lblNgayLapKHBS1.Text = "Ngày lập KHBS";
            // 
            // pnLan1
            // 
            this.pnLan1.Controls.Add(this.txtLan1);
            this.pnLan1.Controls.Add(this.label5);
            this.pnLan1.Location = new System.Drawing.Point(232, 3);
            this.pnLan1.Name = "pnLan1";
            this.pnLan1.Size = new System.Drawing.Size(86, 25);
            this.pnLan1.TabIndex = 47;
            this.pnLan1.Visible = false;
            // 
            // txtLan1
            // 
            this.txtLan1.Location = new System.Drawing.Point(35, 3);
            this.txtLan1.MaxLength = 2;
            this.txtLan1.Name = "txtLan1";
            this.txtLan1.Size = new System.Drawing.Size(30, 20);
            this.txtLan1.TabIndex = 52;
            this.txtLan1.TextChanged += new System.EventHandler(this.txtLan1_TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(4, 8);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(25, 13);
            this.label5.TabIndex = 51;
            this.label5.Text = "Lần";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 8);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(62, 13);
            this.label4.TabIndex = 1;
            this.label4.Text = "Loại tờ khai";
            // 
            // cboLoaiToKhai
            // 
            this.cboLoaiToKhai.FormattingEnabled = true;
            this.cboLoaiToKhai.Items.AddRange(new object[] {
            "Lần đầu",
            "Thay thế"});
            this.cboLoaiToKhai.Location = new System.Drawing.Point(105, 5);
            this.cboLoaiToKhai.Name = "cboLoaiToKhai";
            this.cboLoaiToKhai.Size = new System.Drawing.Size(118, 21);
            this.cboLoaiToKhai.TabIndex = 0;
            this.cboLoaiToKhai.SelectedIndexChanged += new System.EventHandler(this.cboLoaiToKhai_SelectedIndexChanged);
            this.cboLoaiToKhai.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboLoaiToKhai_KeyPress);
            // 
            // pnTruongHopQT
            // 
            this.pnTruongHopQT.Controls.Add(this.cboTruongHopQT);
            this.pnTruongHopQT.Controls.Add(this.label3);
            this.pnTruongHopQT.Location = new System.Drawing.Point(597, 704);
            this.pnTruongHopQT.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.pnTruongHopQT.Name = "pnTruongHopQT";
            this.pnTruongHopQT.Size = new System.Drawing.Size(372, 52);
            this.pnTruongHopQT.TabIndex = 161;
            this.pnTruongHopQT.Visible = false;
            // 
            // cboTruongHopQT
            // 
            this.cboTruongHopQT.FormattingEnabled = true;
            this.cboTruongHopQT.Location = new System.Drawing.Point(14, 30);
            this.cboTruongHopQT.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cboTruongHopQT.Name = "cboTruongHopQT";
            this.cboTruongHopQT.Size = new System.Drawing.Size(340, 28);
            this.cboTruongHopQT.TabIndex = 1;
            this.cboTruongHopQT.SelectedIndexChanged += new System.EventHandler(this.cboTruongHopQT_SelectedIndexChanged);
            this.cboTruongHopQT.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboTruongHopQT_KeyDown);
            this.cboTruongHopQT.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboTruongHopQT_KeyPress);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 7);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(173, 20);
            this.label3.TabIndex = 0;
            this.label3.Text = "Trường hợp quyết toán:";
            // 
            // pnLoaiKyHoan
            // 
            this.pnLoaiKyHoan.Controls.Add(this.cboKieuKy);
            this.pnLoaiKyHoan.Controls.Add(this.label2);
            this.pnLoaiKyHoan.Location = new System.Drawing.Point(411, 503);
            this.pnLoaiKyHoan.Name = "pnLoaiKyHoan";
            this.pnLoaiKyHoan.Size = new System.Drawing.Size(349, 39);
            this.pnLoaiKyHoan.TabIndex = 160;
            this.pnLoaiKyHoan.Visible = false;
            // 
            // cboKieuKy
            // 
            this.cboKieuKy.FormattingEnabled = true;
            this.cboKieuKy.Location = new System.Drawing.Point(67, 9);
            this.cboKieuKy.Name = "cboKieuKy";
            this.cboKieuKy.Size = new System.Drawing.Size(275, 21);
            this.cboKieuKy.TabIndex = 1;
            this.cboKieuKy.SelectedIndexChanged += new System.EventHandler(this.cboKieuKy_SelectedIndexChanged);
            this.cboKieuKy.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboKieuKy_KeyPress);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 11);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(42, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Kiểu kỳ";
            // 
            // pnChuyenNhuong
            // 
            this.pnChuyenNhuong.Controls.Add(this.chkDoanhNghiepChuyenNhuong);
            this.pnChuyenNhuong.Controls.Add(this.chkToChucCaNhanChuyenNhuong);
            this.pnChuyenNhuong.Location = new System.Drawing.Point(398, 288);
            this.pnChuyenNhuong.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.pnChuyenNhuong.Name = "pnChuyenNhuong";
            this.pnChuyenNhuong.Size = new System.Drawing.Size(372, 50);
            this.pnChuyenNhuong.TabIndex = 60;
            this.pnChuyenNhuong.Visible = false;
            // 
            // chkDoanhNghiepChuyenNhuong
            // 
            this.chkDoanhNghiepChuyenNhuong.AutoSize = true;
            this.chkDoanhNghiepChuyenNhuong.Location = new System.Drawing.Point(4, 27);
            this.chkDoanhNghiepChuyenNhuong.Name = "chkDoanhNghiepChuyenNhuong";
            this.chkDoanhNghiepChuyenNhuong.Size = new System.Drawing.Size(234, 17);
            this.chkDoanhNghiepChuyenNhuong.TabIndex = 57;
            this.chkDoanhNghiepChuyenNhuong.Text = "Doanh nghiệp có vốn được chuyển nhượng";
            this.chkDoanhNghiepChuyenNhuong.UseVisualStyleBackColor = true;
            this.chkDoanhNghiepChuyenNhuong.CheckedChanged += new System.EventHandler(this.chkDoanhNghiepChuyenNhuong_CheckedChanged);
            // 
            // chkToChucCaNhanChuyenNhuong
            // 
            this.chkToChucCaNhanChuyenNhuong.AutoSize = true;
            this.chkToChucCaNhanChuyenNhuong.Location = new System.Drawing.Point(4, 5);
            this.chkToChucCaNhanChuyenNhuong.Name = "chkToChucCaNhanChuyenNhuong";
            this.chkToChucCaNhanChuyenNhuong.Size = new System.Drawing.Size(235, 17);
            this.chkToChucCaNhanChuyenNhuong.TabIndex = 56;
            this.chkToChucCaNhanChuyenNhuong.Text = "Tổ chức/cá nhân nhận vốn chuyển nhượng";
            this.chkToChucCaNhanChuyenNhuong.UseVisualStyleBackColor = true;
            this.chkToChucCaNhanChuyenNhuong.CheckedChanged += new System.EventHandler(this.chkToChucCaNhanChuyenNhuong_CheckedChanged);
            // 
            // pnKhaiTheoPLuatDanSuThue
            // 
            this.pnKhaiTheoPLuatDanSuThue.Controls.Add(this.chkKhaiTheoPLuatThue);
            this.pnKhaiTheoPLuatDanSuThue.Controls.Add(this.chkKhaiTheoPLuatDanSu);
            this.pnKhaiTheoPLuatDanSuThue.Location = new System.Drawing.Point(473, 15);
            this.pnKhaiTheoPLuatDanSuThue.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.pnKhaiTheoPLuatDanSuThue.Name = "pnKhaiTheoPLuatDanSuThue";
            this.pnKhaiTheoPLuatDanSuThue.Size = new System.Drawing.Size(364, 88);
            this.pnKhaiTheoPLuatDanSuThue.TabIndex = 60;
            this.pnKhaiTheoPLuatDanSuThue.Visible = false;
            // 
            // chkKhaiTheoPLuatThue
            // 
            this.chkKhaiTheoPLuatThue.Location = new System.Drawing.Point(3, 55);
            this.chkKhaiTheoPLuatThue.Name = "chkKhaiTheoPLuatThue";
            this.chkKhaiTheoPLuatThue.Size = new System.Drawing.Size(333, 33);
            this.chkKhaiTheoPLuatThue.TabIndex = 57;
            this.chkKhaiTheoPLuatThue.Text = "Doanh nghiệp, tổ chức kinh tế khai thuế thay, nộp thuế thay theo pháp luật thuế";
            this.chkKhaiTheoPLuatThue.UseVisualStyleBackColor = true;
            this.chkKhaiTheoPLuatThue.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // chkKhaiTheoPLuatDanSu
            // 
            this.chkKhaiTheoPLuatDanSu.Location = new System.Drawing.Point(4, 2);
            this.chkKhaiTheoPLuatDanSu.Name = "chkKhaiTheoPLuatDanSu";
            this.chkKhaiTheoPLuatDanSu.Size = new System.Drawing.Size(357, 55);
            this.chkKhaiTheoPLuatDanSu.TabIndex = 56;
            this.chkKhaiTheoPLuatDanSu.Text = "Cá nhân cho thuê tài sản trực tiếp khai thuế/ Tổ chức, cá nhân khai thuế thay, nộp" +
    " thuế thay cho cá nhân ủy quyền theo quy định của pháp luật dân sự";
            this.chkKhaiTheoPLuatDanSu.UseVisualStyleBackColor = true;
            this.chkKhaiTheoPLuatDanSu.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // pnTinhCQT
            // 
            this.pnTinhCQT.Controls.Add(this.panel1);
            this.pnTinhCQT.Controls.Add(this.pnCCT);
            this.pnTinhCQT.Controls.Add(this.pnCQTCuc);
            this.pnTinhCQT.Controls.Add(this.pnTinh);
            this.pnTinhCQT.Location = new System.Drawing.Point(398, 338);
            this.pnTinhCQT.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.pnTinhCQT.Name = "pnTinhCQT";
            this.pnTinhCQT.Size = new System.Drawing.Size(372, 141);
            this.pnTinhCQT.TabIndex = 60;
            this.pnTinhCQT.Visible = false;
            // 
            // pnCCT
            // 
            this.pnCCT.Controls.Add(this.cboCQTChiCuc);
            this.pnCCT.Controls.Add(this.lblCQTChiCuc);
            this.pnCCT.Location = new System.Drawing.Point(4, 91);
            this.pnCCT.Name = "pnCCT";
            this.pnCCT.Size = new System.Drawing.Size(358, 25);
            this.pnCCT.TabIndex = 11;
            // 
            // cboCQTChiCuc
            // 
            this.cboCQTChiCuc.DropDownWidth = 500;
            this.cboCQTChiCuc.FormattingEnabled = true;
            this.cboCQTChiCuc.Location = new System.Drawing.Point(108, 3);
            this.cboCQTChiCuc.Name = "cboCQTChiCuc";
            this.cboCQTChiCuc.Size = new System.Drawing.Size(238, 21);
            this.cboCQTChiCuc.TabIndex = 1;
            this.cboCQTChiCuc.Text = "Cơ quan thuế chi cục";
            this.cboCQTChiCuc.SelectedIndexChanged += new System.EventHandler(this.cboCQTChiCuc_SelectedIndexChanged);
            this.cboCQTChiCuc.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboCQTChiCuc_KeyDown);
            this.cboCQTChiCuc.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboCQTChiCuc_KeyPress);
            // 
            // lblCQTChiCuc
            // 
            this.lblCQTChiCuc.AutoSize = true;
            this.lblCQTChiCuc.Location = new System.Drawing.Point(3, 5);
            this.lblCQTChiCuc.Name = "lblCQTChiCuc";
            this.lblCQTChiCuc.Size = new System.Drawing.Size(67, 13);
            this.lblCQTChiCuc.TabIndex = 5;
            this.lblCQTChiCuc.Text = "CQT nơi nộp";
            // 
            // pnCQTCuc
            // 
            this.pnCQTCuc.Controls.Add(this.cboCQTCuc);
            this.pnCQTCuc.Controls.Add(this.lblCQTCuc);
            this.pnCQTCuc.Location = new System.Drawing.Point(4, 57);
            this.pnCQTCuc.Name = "pnCQTCuc";
            this.pnCQTCuc.Size = new System.Drawing.Size(358, 31);
            this.pnCQTCuc.TabIndex = 10;
            // 
            // cboCQTCuc
            // 
            this.cboCQTCuc.FormattingEnabled = true;
            this.cboCQTCuc.Location = new System.Drawing.Point(108, 3);
            this.cboCQTCuc.Name = "cboCQTCuc";
            this.cboCQTCuc.Size = new System.Drawing.Size(238, 21);
            this.cboCQTCuc.TabIndex = 0;
            this.cboCQTCuc.SelectedIndexChanged += new System.EventHandler(this.cboCQTCuc_SelectedIndexChanged);
            this.cboCQTCuc.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboCQTCuc_KeyDown);
            this.cboCQTCuc.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboCQTCuc_KeyPress);
            // 
            // lblCQTCuc
            // 
            this.lblCQTCuc.AutoSize = true;
            this.lblCQTCuc.Location = new System.Drawing.Point(2, 5);
            this.lblCQTCuc.Name = "lblCQTCuc";
            this.lblCQTCuc.Size = new System.Drawing.Size(78, 13);
            this.lblCQTCuc.TabIndex = 4;
            this.lblCQTCuc.Text = "Thuế tỉnh/CCT";
            // 
            // pnTinh
            // 
            this.pnTinh.Controls.Add(this.cboTinh);
            this.pnTinh.Controls.Add(this.lblTinh);
            this.pnTinh.Location = new System.Drawing.Point(4, 6);
            this.pnTinh.Name = "pnTinh";
            this.pnTinh.Size = new System.Drawing.Size(358, 25);
            this.pnTinh.TabIndex = 8;
            // 
            // cboTinh
            // 
            this.cboTinh.FormattingEnabled = true;
            this.cboTinh.Location = new System.Drawing.Point(173, 3);
            this.cboTinh.Name = "cboTinh";
            this.cboTinh.Size = new System.Drawing.Size(173, 21);
            this.cboTinh.TabIndex = 2;
            this.cboTinh.Text = "Chọn tỉnh";
            this.cboTinh.Visible = false;
            this.cboTinh.SelectedIndexChanged += new System.EventHandler(this.cboTinh_SelectedIndexChanged);
            this.cboTinh.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboTinh_KeyDown);
            this.cboTinh.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboTinh_KeyPress);
            // 
            // lblTinh
            // 
            this.lblTinh.AutoSize = true;
            this.lblTinh.Location = new System.Drawing.Point(3, 6);
            this.lblTinh.Name = "lblTinh";
            this.lblTinh.Size = new System.Drawing.Size(28, 13);
            this.lblTinh.TabIndex = 3;
            this.lblTinh.Text = "Tỉnh";
            // 
            // pnMSTCaNhanToChuc
            // 
            this.pnMSTCaNhanToChuc.Controls.Add(this.chkMSTToChuc);
            this.pnMSTCaNhanToChuc.Controls.Add(this.chkMSTCaNhan);
            this.pnMSTCaNhanToChuc.Location = new System.Drawing.Point(398, 249);
            this.pnMSTCaNhanToChuc.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.pnMSTCaNhanToChuc.Name = "pnMSTCaNhanToChuc";
            this.pnMSTCaNhanToChuc.Size = new System.Drawing.Size(372, 26);
            this.pnMSTCaNhanToChuc.TabIndex = 59;
            this.pnMSTCaNhanToChuc.Visible = false;
            // 
            // chkMSTToChuc
            // 
            this.chkMSTToChuc.AutoSize = true;
            this.chkMSTToChuc.Location = new System.Drawing.Point(179, 5);
            this.chkMSTToChuc.Name = "chkMSTToChuc";
            this.chkMSTToChuc.Size = new System.Drawing.Size(118, 17);
            this.chkMSTToChuc.TabIndex = 57;
            this.chkMSTToChuc.Text = "Mã số thuế tổ chức";
            this.chkMSTToChuc.UseVisualStyleBackColor = true;
            this.chkMSTToChuc.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // chkMSTCaNhan
            // 
            this.chkMSTCaNhan.AutoSize = true;
            this.chkMSTCaNhan.Location = new System.Drawing.Point(4, 5);
            this.chkMSTCaNhan.Name = "chkMSTCaNhan";
            this.chkMSTCaNhan.Size = new System.Drawing.Size(121, 17);
            this.chkMSTCaNhan.TabIndex = 56;
            this.chkMSTCaNhan.Text = "Mã số thuế cá nhân";
            this.chkMSTCaNhan.UseVisualStyleBackColor = true;
            this.chkMSTCaNhan.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // pnPPhapNopThue
            // 
            this.pnPPhapNopThue.Location = new System.Drawing.Point(3, -6);
            this.pnPPhapNopThue.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.pnPPhapNopThue.Name = "pnPPhapNopThue";
            this.pnPPhapNopThue.Size = new System.Drawing.Size(350, 34);
            this.pnPPhapNopThue.TabIndex = 59;
            this.pnPPhapNopThue.Visible = false;
            // 
            // pnVT1_1CheckBox
            // 
            this.pnVT1_1CheckBox.Controls.Add(this.chkTKLanPS);
            this.pnVT1_1CheckBox.Controls.Add(this.ckNam);
            this.pnVT1_1CheckBox.Controls.Add(this.chkTKhaiLanXB);
            this.pnVT1_1CheckBox.Controls.Add(this.chkTKKy);
            this.pnVT1_1CheckBox.Controls.Add(this.chkTKQuy);
            this.pnVT1_1CheckBox.Controls.Add(this.chkTuThangDenThang);
            this.pnVT1_1CheckBox.Controls.Add(this.chkTuQuyDenQuy);
            this.pnVT1_1CheckBox.Controls.Add(this.chkTkhaiThang);
            this.pnVT1_1CheckBox.Location = new System.Drawing.Point(2, 126);
            this.pnVT1_1CheckBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.pnVT1_1CheckBox.Name = "pnVT1_1CheckBox";
            this.pnVT1_1CheckBox.Size = new System.Drawing.Size(920, 23);
            this.pnVT1_1CheckBox.TabIndex = 2;
            // 
            // chkTKLanPS
            // 
            this.chkTKLanPS.AutoSize = true;
            this.chkTKLanPS.Location = new System.Drawing.Point(633, 3);
            this.chkTKLanPS.Name = "chkTKLanPS";
            this.chkTKLanPS.Size = new System.Drawing.Size(125, 17);
            this.chkTKLanPS.TabIndex = 57;
            this.chkTKLanPS.Text = "Tờ khai lần phát sinh";
            this.chkTKLanPS.UseVisualStyleBackColor = true;
            this.chkTKLanPS.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // ckNam
            // 
            this.ckNam.AutoSize = true;
            this.ckNam.Location = new System.Drawing.Point(110, 4);
            this.ckNam.Name = "ckNam";
            this.ckNam.Size = new System.Drawing.Size(87, 17);
            this.ckNam.TabIndex = 56;
            this.ckNam.Text = "Tờ khai Năm";
            this.ckNam.UseVisualStyleBackColor = true;
            this.ckNam.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // chkTKhaiLanXB
            // 
            this.chkTKhaiLanXB.AutoSize = true;
            this.chkTKhaiLanXB.Location = new System.Drawing.Point(9, 3);
            this.chkTKhaiLanXB.Name = "chkTKhaiLanXB";
            this.chkTKhaiLanXB.Size = new System.Drawing.Size(101, 17);
            this.chkTKhaiLanXB.TabIndex = 42;
            this.chkTKhaiLanXB.Text = "TK lần xuất bán";
            this.chkTKhaiLanXB.UseVisualStyleBackColor = true;
            this.chkTKhaiLanXB.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // chkTKKy
            // 
            this.chkTKKy.AutoSize = true;
            this.chkTKKy.Location = new System.Drawing.Point(199, 4);
            this.chkTKKy.Name = "chkTKKy";
            this.chkTKKy.Size = new System.Drawing.Size(76, 17);
            this.chkTKKy.TabIndex = 41;
            this.chkTKKy.Text = "Tờ khai kỳ";
            this.chkTKKy.UseVisualStyleBackColor = true;
            this.chkTKKy.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // chkTKQuy
            // 
            this.chkTKQuy.AutoSize = true;
            this.chkTKQuy.Location = new System.Drawing.Point(276, 4);
            this.chkTKQuy.Name = "chkTKQuy";
            this.chkTKQuy.Size = new System.Drawing.Size(82, 17);
            this.chkTKQuy.TabIndex = 40;
            this.chkTKQuy.Text = "Tờ khai quý";
            this.chkTKQuy.UseVisualStyleBackColor = true;
            this.chkTKQuy.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // chkTuThangDenThang
            // 
            this.chkTuThangDenThang.AutoSize = true;
            this.chkTuThangDenThang.Location = new System.Drawing.Point(465, 4);
            this.chkTuThangDenThang.Name = "chkTuThangDenThang";
            this.chkTuThangDenThang.Size = new System.Drawing.Size(156, 17);
            this.chkTuThangDenThang.TabIndex = 39;
            this.chkTuThangDenThang.Text = "Tờ khai từ tháng đến tháng";
            this.chkTuThangDenThang.UseVisualStyleBackColor = true;
            this.chkTuThangDenThang.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // chkTuQuyDenQuy
            // 
            this.chkTuQuyDenQuy.AutoSize = true;
            this.chkTuQuyDenQuy.Location = new System.Drawing.Point(781, 3);
            this.chkTuQuyDenQuy.Name = "chkTuQuyDenQuy";
            this.chkTuQuyDenQuy.Size = new System.Drawing.Size(136, 17);
            this.chkTuQuyDenQuy.TabIndex = 58;
            this.chkTuQuyDenQuy.Text = "Tờ khai từ quý đến quý";
            this.chkTuQuyDenQuy.UseVisualStyleBackColor = true;
            this.chkTuQuyDenQuy.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // chkTkhaiThang
            // 
            this.chkTkhaiThang.AutoSize = true;
            this.chkTkhaiThang.Location = new System.Drawing.Point(363, 3);
            this.chkTkhaiThang.Name = "chkTkhaiThang";
            this.chkTkhaiThang.Size = new System.Drawing.Size(92, 17);
            this.chkTkhaiThang.TabIndex = 37;
            this.chkTkhaiThang.Text = "Tờ khai tháng";
            this.chkTkhaiThang.UseVisualStyleBackColor = true;
            this.chkTkhaiThang.CheckedChanged += new System.EventHandler(this.CheckedChanged);
            // 
            // pnVT1_4LanDauBoXung
            // 
            this.pnVT1_4LanDauBoXung.Controls.Add(this.pnQuyetToan_LienTuc);
            this.pnVT1_4LanDauBoXung.Controls.Add(this.pnNgayLap);
            this.pnVT1_4LanDauBoXung.Controls.Add(this.pnRDLanDauBoXung);
            this.pnVT1_4LanDauBoXung.Location = new System.Drawing.Point(2, 242);
            this.pnVT1_4LanDauBoXung.Name = "pnVT1_4LanDauBoXung";
            this.pnVT1_4LanDauBoXung.Size = new System.Drawing.Size(372, 135);
            this.pnVT1_4LanDauBoXung.TabIndex = 51;
            // 
            // pnQuyetToan_LienTuc
            // 
            this.pnQuyetToan_LienTuc.Controls.Add(this.cbxCTDC);
            this.pnQuyetToan_LienTuc.Controls.Add(this.chkQTTungNam_HoatDongLienTuc);
            this.pnQuyetToan_LienTuc.Controls.Add(this.lbNgayPS);
            this.pnQuyetToan_LienTuc.Controls.Add(this.cbxLNDC);
            this.pnQuyetToan_LienTuc.Controls.Add(this.mskNgayPS);
            this.pnQuyetToan_LienTuc.Controls.Add(this.chk_CoSoThanhLap);
            this.pnQuyetToan_LienTuc.Controls.Add(this.chkQTNamDau_KhongHoatDongLienTuc);
            this.pnQuyetToan_LienTuc.ImeMode = System.Windows.Forms.ImeMode.On;
            this.pnQuyetToan_LienTuc.Location = new System.Drawing.Point(3, 0);
            this.pnQuyetToan_LienTuc.Name = "pnQuyetToan_LienTuc";
            this.pnQuyetToan_LienTuc.Size = new System.Drawing.Size(321, 49);
            this.pnQuyetToan_LienTuc.TabIndex = 55;
            this.pnQuyetToan_LienTuc.Visible = false;
            // 
            // cbxCTDC
            // 
            this.cbxCTDC.AutoSize = true;
            this.cbxCTDC.Checked = true;
            this.cbxCTDC.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbxCTDC.Location = new System.Drawing.Point(7, 5);
            this.cbxCTDC.Name = "cbxCTDC";
            this.cbxCTDC.Size = new System.Drawing.Size(108, 17);
            this.cbxCTDC.TabIndex = 58;
            this.cbxCTDC.Text = "Cổ tức được chia";
            this.cbxCTDC.UseVisualStyleBackColor = true;
            this.cbxCTDC.Visible = false;
            this.cbxCTDC.CheckedChanged += new System.EventHandler(this.CheckedQTChanged);
            // 
            // chkQTTungNam_HoatDongLienTuc
            // 
            this.chkQTTungNam_HoatDongLienTuc.AutoSize = true;
            this.chkQTTungNam_HoatDongLienTuc.Checked = true;
            this.chkQTTungNam_HoatDongLienTuc.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkQTTungNam_HoatDongLienTuc.Location = new System.Drawing.Point(7, 5);
            this.chkQTTungNam_HoatDongLienTuc.Name = "chkQTTungNam_HoatDongLienTuc";
            this.chkQTTungNam_HoatDongLienTuc.Size = new System.Drawing.Size(266, 17);
            this.chkQTTungNam_HoatDongLienTuc.TabIndex = 55;
            this.chkQTTungNam_HoatDongLienTuc.Text = "Doanh nghiệp đáp ứng giả định hoạt động liên tục";
            this.chkQTTungNam_HoatDongLienTuc.UseVisualStyleBackColor = true;
            this.chkQTTungNam_HoatDongLienTuc.CheckedChanged += new System.EventHandler(this.CheckedQTChanged);
            // 
            // lbNgayPS
            // 
            this.lbNgayPS.AutoSize = true;
            this.lbNgayPS.Location = new System.Drawing.Point(146, 7);
            this.lbNgayPS.Name = "lbNgayPS";
            this.lbNgayPS.Size = new System.Drawing.Size(78, 13);
            this.lbNgayPS.TabIndex = 57;
            this.lbNgayPS.Text = "Ngày phát sinh";
            this.lbNgayPS.Visible = false;
            // 
            // cbxLNDC
            // 
            this.cbxLNDC.AutoSize = true;
            this.cbxLNDC.Location = new System.Drawing.Point(194, 5);
            this.cbxLNDC.Name = "cbxLNDC";
            this.cbxLNDC.Size = new System.Drawing.Size(124, 17);
            this.cbxLNDC.TabIndex = 59;
            this.cbxLNDC.Text = "Lợi nhuận được chia";
            this.cbxLNDC.UseVisualStyleBackColor = true;
            this.cbxLNDC.Visible = false;
            this.cbxLNDC.CheckedChanged += new System.EventHandler(this.CheckedQTChanged);
            // 
            // mskNgayPS
            // 
            this.mskNgayPS.Location = new System.Drawing.Point(229, 4);
            this.mskNgayPS.Mask = "00/00/0000";
            this.mskNgayPS.Name = "mskNgayPS";
            this.mskNgayPS.Size = new System.Drawing.Size(70, 20);
            this.mskNgayPS.TabIndex = 57;
            this.mskNgayPS.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.mskNgayPS.ValidatingType = typeof(System.DateTime);
            this.mskNgayPS.Visible = false;
            this.mskNgayPS.Leave += new System.EventHandler(this.mskNgayPS_Leave);
            // 
            // chk_CoSoThanhLap
            // 
            this.chk_CoSoThanhLap.AutoSize = true;
            this.chk_CoSoThanhLap.Location = new System.Drawing.Point(8, 6);
            this.chk_CoSoThanhLap.Name = "chk_CoSoThanhLap";
            this.chk_CoSoThanhLap.Size = new System.Drawing.Size(119, 17);
            this.chk_CoSoThanhLap.TabIndex = 57;
            this.chk_CoSoThanhLap.Text = "Cơ sở mới thành lập";
            this.chk_CoSoThanhLap.UseVisualStyleBackColor = true;
            this.chk_CoSoThanhLap.Visible = false;
            this.chk_CoSoThanhLap.CheckedChanged += new System.EventHandler(this.chk_CoSoThanhLap_CheckedChanged);
            // 
            // chkQTNamDau_KhongHoatDongLienTuc
            // 
            this.chkQTNamDau_KhongHoatDongLienTuc.AutoSize = true;
            this.chkQTNamDau_KhongHoatDongLienTuc.Location = new System.Drawing.Point(7, 26);
            this.chkQTNamDau_KhongHoatDongLienTuc.Name = "chkQTNamDau_KhongHoatDongLienTuc";
            this.chkQTNamDau_KhongHoatDongLienTuc.Size = new System.Drawing.Size(299, 17);
            this.chkQTNamDau_KhongHoatDongLienTuc.TabIndex = 56;
            this.chkQTNamDau_KhongHoatDongLienTuc.Text = "Doanh nghiệp không đáp ứng giả định hoạt động liên tục";
            this.chkQTNamDau_KhongHoatDongLienTuc.UseVisualStyleBackColor = true;
            this.chkQTNamDau_KhongHoatDongLienTuc.CheckedChanged += new System.EventHandler(this.CheckedQTChanged);
            // 
            // pnNgayLap
            // 
            this.pnNgayLap.Controls.Add(this.mskNgayLapKHBS);
            this.pnNgayLap.Controls.Add(this.lblNgayLapKHBS);
            this.pnNgayLap.Location = new System.Drawing.Point(115, 105);
            this.pnNgayLap.Name = "pnNgayLap";
            this.pnNgayLap.Size = new System.Drawing.Size(171, 26);
            this.pnNgayLap.TabIndex = 56;
            this.pnNgayLap.Visible = false;
            // 
            // mskNgayLapKHBS
            // 
            this.mskNgayLapKHBS.Location = new System.Drawing.Point(87, 3);
            this.mskNgayLapKHBS.Mask = "00/00/0000";
            this.mskNgayLapKHBS.Name = "mskNgayLapKHBS";
            this.mskNgayLapKHBS.Size = new System.Drawing.Size(70, 20);
            this.mskNgayLapKHBS.TabIndex = 55;
            this.mskNgayLapKHBS.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.mskNgayLapKHBS.ValidatingType = typeof(System.DateTime);
            this.mskNgayLapKHBS.Leave += new System.EventHandler(this.mskNgayLapKHBS_Leave);
            // 
            // lblNgayLapKHBS
            // 
            this.lblNgayLapKHBS.AutoSize = true;
            this.lblNgayLapKHBS.Location = new System.Drawing.Point(4, 6);
            this.lblNgayLapKHBS.Name = "lblNgayLapKHBS";
            this.lblNgayLapKHBS.Size = new System.Drawing.Size(81, 13);
            this.lblNgayLapKHBS.TabIndex = 56;
            this.lblNgayLapKHBS.Text = "Ngày lập KHBS";
            // 
            // pnRDLanDauBoXung
            // 
            this.pnRDLanDauBoXung.Controls.Add(this.OptBosung);
            this.pnRDLanDauBoXung.Controls.Add(this.pnLan);
            this.pnRDLanDauBoXung.Controls.Add(this.OptChinhthuc);
            this.pnRDLanDauBoXung.Location = new System.Drawing.Point(3, 52);
            this.pnRDLanDauBoXung.Name = "pnRDLanDauBoXung";
            this.pnRDLanDauBoXung.Size = new System.Drawing.Size(321, 48);
            this.pnRDLanDauBoXung.TabIndex = 52;
            // 
            // OptBosung
            // 
            this.OptBosung.AutoSize = true;
            this.OptBosung.Location = new System.Drawing.Point(7, 26);
            this.OptBosung.Name = "OptBosung";
            this.OptBosung.Size = new System.Drawing.Size(102, 17);
            this.OptBosung.TabIndex = 50;
            this.OptBosung.Text = "Tờ khai bổ sung";
            this.OptBosung.UseVisualStyleBackColor = true;
            this.OptBosung.CheckedChanged += new System.EventHandler(this.OptBosung_CheckedChanged);
            // 
            // pnLan
            // 
            this.pnLan.Controls.Add(this.txtLan);
            this.pnLan.Controls.Add(this.lblLan);
            this.pnLan.Location = new System.Drawing.Point(163, 21);
            this.pnLan.Name = "pnLan";
            this.pnLan.Size = new System.Drawing.Size(80, 25);
            this.pnLan.TabIndex = 46;
            this.pnLan.Visible = false;
            // 
            // txtLan
            // 
            this.txtLan.Location = new System.Drawing.Point(35, 3);
            this.txtLan.MaxLength = 2;
            this.txtLan.Name = "txtLan";
            this.txtLan.Size = new System.Drawing.Size(30, 20);
            this.txtLan.TabIndex = 52;
            this.txtLan.TextChanged += new System.EventHandler(this.txtLan_TextChanged);
            this.txtLan.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtLan_KeyPress);
            this.txtLan.Leave += new System.EventHandler(this.txtLan_Leave);
            // 
            // lblLan
            // 
            this.lblLan.AutoSize = true;
            this.lblLan.Location = new System.Drawing.Point(4, 8);
            this.lblLan.Name = "lblLan";
            this.lblLan.Size = new System.Drawing.Size(25, 13);
            this.lblLan.TabIndex = 51;
            this.lblLan.Text = "Lần";
            // 
            // OptChinhthuc
            // 
            this.OptChinhthuc.AutoSize = true;
            this.OptChinhthuc.Checked = true;
            this.OptChinhthuc.Location = new System.Drawing.Point(7, 3);
            this.OptChinhthuc.Name = "OptChinhthuc";
            this.OptChinhthuc.Size = new System.Drawing.Size(100, 17);
            this.OptChinhthuc.TabIndex = 41;
            this.OptChinhthuc.TabStop = true;
            this.OptChinhthuc.Text = "Tờ khai lần đầu";
            this.OptChinhthuc.UseVisualStyleBackColor = true;
            this.OptChinhthuc.CheckedChanged += new System.EventHandler(this.OptChinhthuc_CheckedChanged);
            // 
            // pnVT1_2NgayThangQuyNam
            // 
            this.pnVT1_2NgayThangQuyNam.Controls.Add(this.pnKy);
            this.pnVT1_2NgayThangQuyNam.Controls.Add(this.pnNam);
            this.pnVT1_2NgayThangQuyNam.Controls.Add(this.pnNgay);
            this.pnVT1_2NgayThangQuyNam.Controls.Add(this.pnQuy);
            this.pnVT1_2NgayThangQuyNam.Controls.Add(this.pnThang);
            this.pnVT1_2NgayThangQuyNam.Location = new System.Drawing.Point(3, 159);
            this.pnVT1_2NgayThangQuyNam.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.pnVT1_2NgayThangQuyNam.Name = "pnVT1_2NgayThangQuyNam";
            this.pnVT1_2NgayThangQuyNam.Size = new System.Drawing.Size(768, 38);
            this.pnVT1_2NgayThangQuyNam.TabIndex = 7;
            // 
            // pnKy
            // 
            this.pnKy.Controls.Add(this.cbbKy);
            this.pnKy.Controls.Add(this.lblKy);
            this.pnKy.Location = new System.Drawing.Point(276, 2);
            this.pnKy.Name = "pnKy";
            this.pnKy.Size = new System.Drawing.Size(74, 30);
            this.pnKy.TabIndex = 47;
            // 
            // cbbKy
            // 
            this.cbbKy.FormattingEnabled = true;
            this.cbbKy.Items.AddRange(new object[] {
            "1",
            "2"});
            this.cbbKy.Location = new System.Drawing.Point(24, 3);
            this.cbbKy.Name = "cbbKy";
            this.cbbKy.Size = new System.Drawing.Size(40, 21);
            this.cbbKy.TabIndex = 44;
            this.cbbKy.SelectedIndexChanged += new System.EventHandler(this.cbbKy_SelectedIndexChanged);
            this.cbbKy.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cbbKy_KeyPress);
            // 
            // lblKy
            // 
            this.lblKy.AutoSize = true;
            this.lblKy.Location = new System.Drawing.Point(3, 6);
            this.lblKy.Name = "lblKy";
            this.lblKy.Size = new System.Drawing.Size(19, 13);
            this.lblKy.TabIndex = 43;
            this.lblKy.Text = "Kỳ";
            // 
            // pnNam
            // 
            this.pnNam.Controls.Add(this.mskYear);
            this.pnNam.Controls.Add(this.lblYear);
            this.pnNam.Location = new System.Drawing.Point(575, 2);
            this.pnNam.Name = "pnNam";
            this.pnNam.Size = new System.Drawing.Size(96, 30);
            this.pnNam.TabIndex = 47;
            // 
            // mskYear
            // 
            this.mskYear.Location = new System.Drawing.Point(36, 3);
            this.mskYear.Mask = "0000";
            this.mskYear.Name = "mskYear";
            this.mskYear.Size = new System.Drawing.Size(50, 20);
            this.mskYear.TabIndex = 54;
            this.mskYear.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.mskYear.Leave += new System.EventHandler(this.mskYear_Leave);
            // 
            // lblYear
            // 
            this.lblYear.AutoSize = true;
            this.lblYear.Location = new System.Drawing.Point(3, 6);
            this.lblYear.Name = "lblYear";
            this.lblYear.Size = new System.Drawing.Size(29, 13);
            this.lblYear.TabIndex = 17;
            this.lblYear.Text = "Năm";
            // 
            // pnNgay
            // 
            this.pnNgay.Controls.Add(this.lblNgay);
            this.pnNgay.Controls.Add(this.mskDay);
            this.pnNgay.Location = new System.Drawing.Point(5, 2);
            this.pnNgay.Name = "pnNgay";
            this.pnNgay.Size = new System.Drawing.Size(83, 30);
            this.pnNgay.TabIndex = 45;
            // 
            // lblNgay
            // 
            this.lblNgay.AutoSize = true;
            this.lblNgay.Location = new System.Drawing.Point(3, 6);
            this.lblNgay.Name = "lblNgay";
            this.lblNgay.Size = new System.Drawing.Size(32, 13);
            this.lblNgay.TabIndex = 11;
            this.lblNgay.Text = "Ngày";
            // 
            // mskDay
            // 
            this.mskDay.Location = new System.Drawing.Point(35, 3);
            this.mskDay.Mask = "00";
            this.mskDay.Name = "mskDay";
            this.mskDay.Size = new System.Drawing.Size(40, 20);
            this.mskDay.TabIndex = 52;
            this.mskDay.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.mskDay.Leave += new System.EventHandler(this.mskDay_Leave);
            // 
            // pnQuy
            // 
            this.pnQuy.Controls.Add(this.cbbQuy);
            this.pnQuy.Controls.Add(this.lblQuy);
            this.pnQuy.Location = new System.Drawing.Point(443, 2);
            this.pnQuy.Name = "pnQuy";
            this.pnQuy.Size = new System.Drawing.Size(87, 30);
            this.pnQuy.TabIndex = 46;
            // 
            // cbbQuy
            // 
            this.cbbQuy.BackColor = System.Drawing.SystemColors.Window;
            this.cbbQuy.FormattingEnabled = true;
            this.cbbQuy.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4"});
            this.cbbQuy.Location = new System.Drawing.Point(32, 3);
            this.cbbQuy.Name = "cbbQuy";
            this.cbbQuy.Size = new System.Drawing.Size(40, 21);
            this.cbbQuy.TabIndex = 44;
            this.cbbQuy.SelectedIndexChanged += new System.EventHandler(this.cbbQuy_SelectedIndexChanged);
            this.cbbQuy.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cbbQuy_KeyPress);
            // 
            // lblQuy
            // 
            this.lblQuy.AutoSize = true;
            this.lblQuy.Location = new System.Drawing.Point(3, 6);
            this.lblQuy.Name = "lblQuy";
            this.lblQuy.Size = new System.Drawing.Size(26, 13);
            this.lblQuy.TabIndex = 43;
            this.lblQuy.Text = "Quý";
            // 
            // pnThang
            // 
            this.pnThang.Controls.Add(this.mskMonth);
            this.pnThang.Controls.Add(this.lblMonth);
            this.pnThang.Location = new System.Drawing.Point(139, 2);
            this.pnThang.Name = "pnThang";
            this.pnThang.Size = new System.Drawing.Size(90, 30);
            this.pnThang.TabIndex = 46;
            // 
            // mskMonth
            // 
            this.mskMonth.Location = new System.Drawing.Point(43, 3);
            this.mskMonth.Mask = "00";
            this.mskMonth.Name = "mskMonth";
            this.mskMonth.Size = new System.Drawing.Size(40, 20);
            this.mskMonth.TabIndex = 53;
            this.mskMonth.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.mskMonth.Leave += new System.EventHandler(this.mskMonth_Leave);
            // 
            // lblMonth
            // 
            this.lblMonth.AutoSize = true;
            this.lblMonth.Location = new System.Drawing.Point(3, 6);
            this.lblMonth.Name = "lblMonth";
            this.lblMonth.Size = new System.Drawing.Size(38, 13);
            this.lblMonth.TabIndex = 16;
            this.lblMonth.Text = "Tháng";
            // 
            // pnVT1_5DanhMucNghe
            // 
            this.pnVT1_5DanhMucNghe.Controls.Add(this.lblNganhKD);
            this.pnVT1_5DanhMucNghe.Controls.Add(this.cboNganhKD);
            this.pnVT1_5DanhMucNghe.Location = new System.Drawing.Point(2, 383);
            this.pnVT1_5DanhMucNghe.Name = "pnVT1_5DanhMucNghe";
            this.pnVT1_5DanhMucNghe.Size = new System.Drawing.Size(372, 43);
            this.pnVT1_5DanhMucNghe.TabIndex = 51;
            // 
            // lblNganhKD
            // 
            this.lblNganhKD.AutoSize = true;
            this.lblNganhKD.Location = new System.Drawing.Point(1, 5);
            this.lblNganhKD.Name = "lblNganhKD";
            this.lblNganhKD.Size = new System.Drawing.Size(116, 13);
            this.lblNganhKD.TabIndex = 23;
            this.lblNganhKD.Text = "Danh mục ngành nghề";
            // 
            // cboNganhKD
            // 
            this.cboNganhKD.DropDownWidth = 340;
            this.cboNganhKD.FormattingEnabled = true;
            this.cboNganhKD.Location = new System.Drawing.Point(5, 20);
            this.cboNganhKD.Name = "cboNganhKD";
            this.cboNganhKD.Size = new System.Drawing.Size(340, 21);
            this.cboNganhKD.TabIndex = 24;
            this.cboNganhKD.SelectedIndexChanged += new System.EventHandler(this.cboNganhKD_SelectedIndexChanged);
            this.cboNganhKD.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboNganhKD_KeyDown);
            this.cboNganhKD.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboNganhKD_KeyPress);
            // 
            // pnMaHSDNHT
            // 
            this.pnMaHSDNHT.Controls.Add(this.cbMaHSDNHT_DADT);
            this.pnMaHSDNHT.Controls.Add(this.lblChuDADT);
            this.pnMaHSDNHT.Controls.Add(this.txtMaHSDNHT_DADT);
            this.pnMaHSDNHT.Controls.Add(this.label1);
            this.pnMaHSDNHT.Location = new System.Drawing.Point(4, 432);
            this.pnMaHSDNHT.Name = "pnMaHSDNHT";
            this.pnMaHSDNHT.Size = new System.Drawing.Size(372, 59);
            this.pnMaHSDNHT.TabIndex = 159;
            this.pnMaHSDNHT.Visible = false;
            // 
            // cbMaHSDNHT_DADT
            // 
            this.cbMaHSDNHT_DADT.FormattingEnabled = true;
            this.cbMaHSDNHT_DADT.Location = new System.Drawing.Point(120, 3);
            this.cbMaHSDNHT_DADT.Name = "cbMaHSDNHT_DADT";
            this.cbMaHSDNHT_DADT.Size = new System.Drawing.Size(223, 21);
            this.cbMaHSDNHT_DADT.TabIndex = 54;
            this.cbMaHSDNHT_DADT.SelectedIndexChanged += new System.EventHandler(this.cbMaHSDNHT_DADT_SelectedIndexChanged);
            this.cbMaHSDNHT_DADT.TextChanged += new System.EventHandler(this.cbMaHSDNHT_DADT_TextChanged);
            this.cbMaHSDNHT_DADT.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cbMaHSDNHT_DADT_KeyDown);
            this.cbMaHSDNHT_DADT.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cbMaHSDNHT_DADT_KeyPress);
            // 
            // lblChuDADT
            // 
            this.lblChuDADT.AutoSize = true;
            this.lblChuDADT.Location = new System.Drawing.Point(5, 34);
            this.lblChuDADT.Name = "lblChuDADT";
            this.lblChuDADT.Size = new System.Drawing.Size(90, 13);
            this.lblChuDADT.TabIndex = 53;
            this.lblChuDADT.Text = "Tên dự án đầu tư";
            this.lblChuDADT.Click += new System.EventHandler(this.label3_Click);
            // 
            // txtMaHSDNHT_DADT
            // 
            this.txtMaHSDNHT_DADT.Enabled = false;
            this.txtMaHSDNHT_DADT.Location = new System.Drawing.Point(120, 5);
            this.txtMaHSDNHT_DADT.MaxLength = 12;
            this.txtMaHSDNHT_DADT.Name = "txtMaHSDNHT_DADT";
            this.txtMaHSDNHT_DADT.Size = new System.Drawing.Size(81, 20);
            this.txtMaHSDNHT_DADT.TabIndex = 52;
            this.txtMaHSDNHT_DADT.Visible = false;
            this.txtMaHSDNHT_DADT.TextChanged += new System.EventHandler(this.txtMaHSDNHT_DADT_TextChanged);
            this.txtMaHSDNHT_DADT.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtMaHSDNHT_DADT_KeyPress);
            this.txtMaHSDNHT_DADT.Leave += new System.EventHandler(this.txtMaHSDNHT_DADT_Leave);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(107, 13);
            this.label1.TabIndex = 51;
            this.label1.Text = "Mã hồ sơ khai DAĐT";
            // 
            // pnThuHo
            // 
            this.pnThuHo.Controls.Add(this.chkThuHo);
            this.pnThuHo.Location = new System.Drawing.Point(3, 503);
            this.pnThuHo.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.pnThuHo.Name = "pnThuHo";
            this.pnThuHo.Size = new System.Drawing.Size(372, 38);
            this.pnThuHo.TabIndex = 58;
            this.pnThuHo.Visible = false;
            // 
            // chkThuHo
            // 
            this.chkThuHo.AutoSize = true;
            this.chkThuHo.Location = new System.Drawing.Point(5, 10);
            this.chkThuHo.Name = "chkThuHo";
            this.chkThuHo.Size = new System.Drawing.Size(240, 17);
            this.chkThuHo.TabIndex = 57;
            this.chkThuHo.Text = "Hoạt động thu hộ CQNN có thẩm quyền giao";
            this.chkThuHo.UseVisualStyleBackColor = true;
            this.chkThuHo.CheckedChanged += new System.EventHandler(this.chkThuHo_CheckedChanged);
            // 
            // pnVT1_3TuNgayDenNgay
            // 
            this.pnVT1_3TuNgayDenNgay.Controls.Add(this.pnDenThang);
            this.pnVT1_3TuNgayDenNgay.Controls.Add(this.pnLanXuatBan);
            this.pnVT1_3TuNgayDenNgay.Controls.Add(this.pnDenNgay);
            this.pnVT1_3TuNgayDenNgay.Controls.Add(this.pnTuThang);
            this.pnVT1_3TuNgayDenNgay.Controls.Add(this.pnTuNgay);
            this.pnVT1_3TuNgayDenNgay.Location = new System.Drawing.Point(2, 208);
            this.pnVT1_3TuNgayDenNgay.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.pnVT1_3TuNgayDenNgay.Name = "pnVT1_3TuNgayDenNgay";
            this.pnVT1_3TuNgayDenNgay.Size = new System.Drawing.Size(768, 30);
            this.pnVT1_3TuNgayDenNgay.TabIndex = 48;
            // 
            // pnDenThang
            // 
            this.pnDenThang.Controls.Add(this.mskDenThang);
            this.pnDenThang.Controls.Add(this.lblDenThang);
            this.pnDenThang.Location = new System.Drawing.Point(584, 1);
            this.pnDenThang.Name = "pnDenThang";
            this.pnDenThang.Size = new System.Drawing.Size(119, 25);
            this.pnDenThang.TabIndex = 48;
            // 
            // mskDenThang
            // 
            this.mskDenThang.Location = new System.Drawing.Point(62, 3);
            this.mskDenThang.Mask = "00/0000";
            this.mskDenThang.Name = "mskDenThang";
            this.mskDenThang.Size = new System.Drawing.Size(50, 20);
            this.mskDenThang.TabIndex = 57;
            this.mskDenThang.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.mskDenThang.Leave += new System.EventHandler(this.mskDenThang_Leave);
            // 
            // lblDenThang
            // 
            this.lblDenThang.AutoSize = true;
            this.lblDenThang.Location = new System.Drawing.Point(3, 6);
            this.lblDenThang.Name = "lblDenThang";
            this.lblDenThang.Size = new System.Drawing.Size(57, 13);
            this.lblDenThang.TabIndex = 9;
            this.lblDenThang.Text = "Đến tháng";
            // 
            // pnLanXuatBan
            // 
            this.pnLanXuatBan.Controls.Add(this.txtLanXuatBan);
            this.pnLanXuatBan.Controls.Add(this.lblLanXuat);
            this.pnLanXuatBan.Location = new System.Drawing.Point(2, 3);
            this.pnLanXuatBan.Name = "pnLanXuatBan";
            this.pnLanXuatBan.Size = new System.Drawing.Size(175, 25);
            this.pnLanXuatBan.TabIndex = 47;
            // 
            // txtLanXuatBan
            // 
            this.txtLanXuatBan.Location = new System.Drawing.Point(72, 3);
            this.txtLanXuatBan.MaxLength = 255;
            this.txtLanXuatBan.Name = "txtLanXuatBan";
            this.txtLanXuatBan.Size = new System.Drawing.Size(100, 20);
            this.txtLanXuatBan.TabIndex = 20;
            this.txtLanXuatBan.TextChanged += new System.EventHandler(this.txtLanXuatBan_TextChanged);
            this.txtLanXuatBan.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtLanXuatBan_KeyPress);
            this.txtLanXuatBan.Leave += new System.EventHandler(this.txtLanXuatBan_Leave);
            // 
            // lblLanXuat
            // 
            this.lblLanXuat.AutoSize = true;
            this.lblLanXuat.Location = new System.Drawing.Point(3, 6);
            this.lblLanXuat.Name = "lblLanXuat";
            this.lblLanXuat.Size = new System.Drawing.Size(69, 13);
            this.lblLanXuat.TabIndex = 19;
            this.lblLanXuat.Text = "Lần xuất bán";
            // 
            // pnDenNgay
            // 
            this.pnDenNgay.Controls.Add(this.mskDenNgay);
            this.pnDenNgay.Controls.Add(this.lblDenNgay);
            this.pnDenNgay.Location = new System.Drawing.Point(321, 3);
            this.pnDenNgay.Name = "pnDenNgay";
            this.pnDenNgay.Size = new System.Drawing.Size(134, 25);
            this.pnDenNgay.TabIndex = 46;
            // 
            // mskDenNgay
            // 
            this.mskDenNgay.Location = new System.Drawing.Point(58, 3);
            this.mskDenNgay.Mask = "00/00/0000";
            this.mskDenNgay.Name = "mskDenNgay";
            this.mskDenNgay.Size = new System.Drawing.Size(70, 20);
            this.mskDenNgay.TabIndex = 55;
            this.mskDenNgay.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.mskDenNgay.ValidatingType = typeof(System.DateTime);
            this.mskDenNgay.Leave += new System.EventHandler(this.mskDenNgay_Leave);
            // 
            // lblDenNgay
            // 
            this.lblDenNgay.AutoSize = true;
            this.lblDenNgay.Location = new System.Drawing.Point(3, 6);
            this.lblDenNgay.Name = "lblDenNgay";
            this.lblDenNgay.Size = new System.Drawing.Size(53, 13);
            this.lblDenNgay.TabIndex = 9;
            this.lblDenNgay.Text = "Đến ngày";
            // 
            // pnTuThang
            // 
            this.pnTuThang.Controls.Add(this.mskTuThang);
            this.pnTuThang.Controls.Add(this.lblTuThang);
            this.pnTuThang.Location = new System.Drawing.Point(465, 2);
            this.pnTuThang.Name = "pnTuThang";
            this.pnTuThang.Size = new System.Drawing.Size(113, 25);
            this.pnTuThang.TabIndex = 47;
            // 
            // mskTuThang
            // 
            this.mskTuThang.Location = new System.Drawing.Point(54, 3);
            this.mskTuThang.Mask = "00/0000";
            this.mskTuThang.Name = "mskTuThang";
            this.mskTuThang.Size = new System.Drawing.Size(50, 20);
            this.mskTuThang.TabIndex = 56;
            this.mskTuThang.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.mskTuThang.TextChanged += new System.EventHandler(this.mskTuThang_TextChanged);
            this.mskTuThang.Leave += new System.EventHandler(this.mskTuThang_Leave);
            // 
            // lblTuThang
            // 
            this.lblTuThang.AutoSize = true;
            this.lblTuThang.Location = new System.Drawing.Point(3, 6);
            this.lblTuThang.Name = "lblTuThang";
            this.lblTuThang.Size = new System.Drawing.Size(50, 13);
            this.lblTuThang.TabIndex = 7;
            this.lblTuThang.Text = "Từ tháng";
            // 
            // pnTuNgay
            // 
            this.pnTuNgay.Controls.Add(this.mskTuNgay);
            this.pnTuNgay.Controls.Add(this.lblTuNgay);
            this.pnTuNgay.Location = new System.Drawing.Point(180, 3);
            this.pnTuNgay.Name = "pnTuNgay";
            this.pnTuNgay.Size = new System.Drawing.Size(129, 25);
            this.pnTuNgay.TabIndex = 45;
            // 
            // mskTuNgay
            // 
            this.mskTuNgay.Location = new System.Drawing.Point(51, 3);
            this.mskTuNgay.Mask = "00/00/0000";
            this.mskTuNgay.Name = "mskTuNgay";
            this.mskTuNgay.Size = new System.Drawing.Size(70, 20);
            this.mskTuNgay.TabIndex = 54;
            this.mskTuNgay.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.mskTuNgay.ValidatingType = typeof(System.DateTime);
            this.mskTuNgay.Leave += new System.EventHandler(this.mskTuNgay_Leave);
            // 
            // lblTuNgay
            // 
            this.lblTuNgay.AutoSize = true;
            this.lblTuNgay.Location = new System.Drawing.Point(3, 6);
            this.lblTuNgay.Name = "lblTuNgay";
            this.lblTuNgay.Size = new System.Drawing.Size(46, 13);
            this.lblTuNgay.TabIndex = 7;
            this.lblTuNgay.Text = "Từ ngày";
            // 
            // pbHeader
            // 
            this.pbHeader.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.pbHeader.Image = ((System.Drawing.Image)(resources.GetObject("pbHeader.Image")));
            this.pbHeader.Location = new System.Drawing.Point(0, 0);
            this.pbHeader.Margin = new System.Windows.Forms.Padding(10, 3, 10, 3);
            this.pbHeader.Name = "pbHeader";
            this.pbHeader.Size = new System.Drawing.Size(1095, 20);
            this.pbHeader.TabIndex = 0;
            this.pbHeader.TabStop = false;
            // 
            // chkToChucKhaiThay
            // 
            this.chkToChucKhaiThay.AutoSize = true;
            this.chkToChucKhaiThay.Location = new System.Drawing.Point(273, 769);
            this.chkToChucKhaiThay.Name = "chkToChucKhaiThay";
            this.chkToChucKhaiThay.Size = new System.Drawing.Size(112, 17);
            this.chkToChucKhaiThay.TabIndex = 55;
            this.chkToChucKhaiThay.Text = "Tổ chức khai thay";
            this.chkToChucKhaiThay.UseVisualStyleBackColor = true;
            this.chkToChucKhaiThay.Visible = false;
            // 
            // lblNgayPsThuNhap
            // 
            this.lblNgayPsThuNhap.AutoSize = true;
            this.lblNgayPsThuNhap.Location = new System.Drawing.Point(828, 400);
            this.lblNgayPsThuNhap.Name = "lblNgayPsThuNhap";
            this.lblNgayPsThuNhap.Size = new System.Drawing.Size(123, 13);
            this.lblNgayPsThuNhap.TabIndex = 54;
            this.lblNgayPsThuNhap.Text = "Ngày phát sinh thu nhập";
            this.lblNgayPsThuNhap.Visible = false;
            // 
            // pnLoaiTien
            // 
            this.pnLoaiTien.Controls.Add(this.cboLoaiTien);
            this.pnLoaiTien.Controls.Add(this.lblLoaiTien);
            this.pnLoaiTien.Location = new System.Drawing.Point(767, 498);
            this.pnLoaiTien.Name = "pnLoaiTien";
            this.pnLoaiTien.Size = new System.Drawing.Size(236, 29);
            this.pnLoaiTien.TabIndex = 163;
            this.pnLoaiTien.Visible = false;
            // 
            // lblLoaiTien
            // 
            this.lblLoaiTien.AutoSize = true;
            this.lblLoaiTien.Location = new System.Drawing.Point(7, 7);
            this.lblLoaiTien.Name = "lblLoaiTien";
            this.lblLoaiTien.Size = new System.Drawing.Size(80, 13);
            this.lblLoaiTien.TabIndex = 0;
            this.lblLoaiTien.Text = "Loại đơn vị tiền";
            // 
            // cboLoaiTien
            // 
            this.cboLoaiTien.FormattingEnabled = true;
            this.cboLoaiTien.Location = new System.Drawing.Point(94, 4);
            this.cboLoaiTien.Name = "cboLoaiTien";
            this.cboLoaiTien.Size = new System.Drawing.Size(134, 21);
            this.cboLoaiTien.TabIndex = 1;
            this.cboLoaiTien.Text = "Đồng Việt Nam";
            this.cboLoaiTien.SelectedIndexChanged += new System.EventHandler(this.cboLoaiTien_SelectedIndexChanged);
            this.cboLoaiTien.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboLoaiTien_KeyPress);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cboXa);
            this.panel1.Controls.Add(this.lblXa);
            this.panel1.Location = new System.Drawing.Point(4, 33);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(358, 25);
            this.panel1.TabIndex = 9;
            // 
            // cboXa
            // 
            this.cboXa.FormattingEnabled = true;
            this.cboXa.Location = new System.Drawing.Point(173, 3);
            this.cboXa.Name = "cboXa";
            this.cboXa.Size = new System.Drawing.Size(173, 21);
            this.cboXa.TabIndex = 2;
            this.cboXa.Text = "Chọn xã";
            this.cboXa.Visible = false;
            this.cboXa.SelectedIndexChanged += new System.EventHandler(this.cboXa_SelectedIndexChanged);
            // 
            // lblXa
            // 
            this.lblXa.AutoSize = true;
            this.lblXa.Location = new System.Drawing.Point(3, 6);
            this.lblXa.Name = "lblXa";
            this.lblXa.Size = new System.Drawing.Size(108, 13);
            this.lblXa.TabIndex = 3;
            this.lblXa.Text = "Xã/Phường/Đặc khu";
            // 
            // frmHTKKPeriod
            // 
            this.AcceptButton = this.btnDongY;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(1095, 663);
            this.Controls.Add(this.chkToChucKhaiThay);
            this.Controls.Add(this.f);
            this.Controls.Add(this.chkCondensate);
            this.Controls.Add(this.chkKhiThien);
            this.Controls.Add(this.chkDauTho);
            this.Controls.Add(this.OptTKLanPS);
            this.Controls.Add(this.OptTKThang);
            this.Controls.Add(this.pbHeader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmHTKKPeriod";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Chọn kỳ tính thuế";
            this.Load += new System.EventHandler(this.frmHTKKPeriod_Load);
            this.Shown += new System.EventHandler(this.frmHTKKPeriod_Shown);
            this.pnVT3Button.ResumeLayout(false);
            this.pnVT2_PhuLucKeKhai.ResumeLayout(false);
            this.pnVT2_PhuLucKeKhai.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axfpsPhuLuc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.axfpsPhuLuc_Sheet1)).EndInit();
            this.f.ResumeLayout(false);
            this.pnThongBao.ResumeLayout(false);
            this.pnThongBao.PerformLayout();
            this.pnMst.ResumeLayout(false);
            this.pnMst.PerformLayout();
            this.pnVT1.ResumeLayout(false);
            this.pnRDLanDauBoXung1.ResumeLayout(false);
            this.pnRDLanDauBoXung1.PerformLayout();
            this.pnNgayLap1.ResumeLayout(false);
            this.pnNgayLap1.PerformLayout();
            this.pnLan1.ResumeLayout(false);
            this.pnLan1.PerformLayout();
            this.pnTruongHopQT.ResumeLayout(false);
            this.pnTruongHopQT.PerformLayout();
            this.pnLoaiKyHoan.ResumeLayout(false);
            this.pnLoaiKyHoan.PerformLayout();
            this.pnChuyenNhuong.ResumeLayout(false);
            this.pnChuyenNhuong.PerformLayout();
            this.pnKhaiTheoPLuatDanSuThue.ResumeLayout(false);
            this.pnTinhCQT.ResumeLayout(false);
            this.pnCCT.ResumeLayout(false);
            this.pnCCT.PerformLayout();
            this.pnCQTCuc.ResumeLayout(false);
            this.pnCQTCuc.PerformLayout();
            this.pnTinh.ResumeLayout(false);
            this.pnTinh.PerformLayout();
            this.pnMSTCaNhanToChuc.ResumeLayout(false);
            this.pnMSTCaNhanToChuc.PerformLayout();
            this.pnPPhapNopThue.ResumeLayout(false);
            this.pnVT1_1CheckBox.ResumeLayout(false);
            this.pnVT1_1CheckBox.PerformLayout();
            this.pnVT1_4LanDauBoXung.ResumeLayout(false);
            this.pnQuyetToan_LienTuc.ResumeLayout(false);
            this.pnQuyetToan_LienTuc.PerformLayout();
            this.pnNgayLap.ResumeLayout(false);
            this.pnNgayLap.PerformLayout();
            this.pnRDLanDauBoXung.ResumeLayout(false);
            this.pnRDLanDauBoXung.PerformLayout();
            this.pnLan.ResumeLayout(false);
            this.pnLan.PerformLayout();
            this.pnVT1_2NgayThangQuyNam.ResumeLayout(false);
            this.pnKy.ResumeLayout(false);
            this.pnKy.PerformLayout();
            this.pnNam.ResumeLayout(false);
            this.pnNam.PerformLayout();
            this.pnNgay.ResumeLayout(false);
            this.pnNgay.PerformLayout();
            this.pnQuy.ResumeLayout(false);
            this.pnQuy.PerformLayout();
            this.pnThang.ResumeLayout(false);
            this.pnThang.PerformLayout();
            this.pnVT1_5DanhMucNghe.ResumeLayout(false);
            this.pnVT1_5DanhMucNghe.PerformLayout();
            this.pnMaHSDNHT.ResumeLayout(false);
            this.pnMaHSDNHT.PerformLayout();
            this.pnThuHo.ResumeLayout(false);
            this.pnThuHo.PerformLayout();
            this.pnVT1_3TuNgayDenNgay.ResumeLayout(false);
            this.pnDenThang.ResumeLayout(false);
            this.pnDenThang.PerformLayout();
            this.pnLanXuatBan.ResumeLayout(false);
            this.pnLanXuatBan.PerformLayout();
            this.pnDenNgay.ResumeLayout(false);
            this.pnDenNgay.PerformLayout();
            this.pnTuThang.ResumeLayout(false);
            this.pnTuThang.PerformLayout();
            this.pnTuNgay.ResumeLayout(false);
            this.pnTuNgay.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbHeader)).EndInit();
            this.pnLoaiTien.ResumeLayout(false);
            this.pnLoaiTien.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
