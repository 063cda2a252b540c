namespace HTKK
{
    partial class frmWinToKhai
    {
        private System.ComponentModel.IContainer components = null;
        internal FarPoint.Win.Spread.FpSpread winFpSpread;
        internal System.Windows.Forms.Panel panelChild;
        internal System.Windows.Forms.TextBox txtPage;
        internal System.Windows.Forms.FlowLayoutPanel pnToolBar;
        internal System.Windows.Forms.Button btnKiemTra;
        internal System.Windows.Forms.Button btnGhi;
        internal System.Windows.Forms.Button btnXoa;
        internal System.Windows.Forms.Button btnNhapXML;
        internal System.Windows.Forms.Button btnTaiBangKe;
        internal System.Windows.Forms.Button btnKetXuat;
        internal System.Windows.Forms.Button btnIn;
        internal System.Windows.Forms.Button btnDong;
        internal System.Windows.Forms.FlowLayoutPanel pnPage;
        internal System.Windows.Forms.Button btnFirstPage;
        internal System.Windows.Forms.Button btnPrivPage;
        internal System.Windows.Forms.Button btnNextPage;
        internal System.Windows.Forms.Button btnEndPage;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.winFpSpread = new FarPoint.Win.Spread.FpSpread();
            this.panelChild = new System.Windows.Forms.Panel();
            this.txtPage = new System.Windows.Forms.TextBox();
            this.pnToolBar = new System.Windows.Forms.FlowLayoutPanel();
            this.btnKiemTra = new System.Windows.Forms.Button();
            this.btnGhi = new System.Windows.Forms.Button();
            this.btnXoa = new System.Windows.Forms.Button();
            this.btnNhapXML = new System.Windows.Forms.Button();
            this.btnTaiBangKe = new System.Windows.Forms.Button();
            this.btnKetXuat = new System.Windows.Forms.Button();
            this.btnIn = new System.Windows.Forms.Button();
            this.btnDong = new System.Windows.Forms.Button();
            this.pnPage = new System.Windows.Forms.FlowLayoutPanel();
            this.btnFirstPage = new System.Windows.Forms.Button();
            this.btnPrivPage = new System.Windows.Forms.Button();
            this.btnNextPage = new System.Windows.Forms.Button();
            this.btnEndPage = new System.Windows.Forms.Button();
            this.pnToolBar.SuspendLayout();
            this.pnPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnToolBar
            // 
            this.pnToolBar.Controls.Add(this.btnKiemTra);
            this.pnToolBar.Controls.Add(this.btnGhi);
            this.pnToolBar.Controls.Add(this.btnXoa);
            this.pnToolBar.Controls.Add(this.btnNhapXML);
            this.pnToolBar.Controls.Add(this.btnTaiBangKe);
            this.pnToolBar.Controls.Add(this.btnKetXuat);
            this.pnToolBar.Controls.Add(this.btnIn);
            this.pnToolBar.Controls.Add(this.btnDong);
            this.pnToolBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnToolBar.Name = "pnToolBar";
            this.pnToolBar.Size = new System.Drawing.Size(1000, 31);
            // 
            // btnKiemTra
            // 
            this.btnKiemTra.Name = "btnKiemTra";
            this.btnKiemTra.Size = new System.Drawing.Size(90, 25);
            this.btnKiemTra.Text = "Kiểm tra";
            this.btnKiemTra.Click += new System.EventHandler(this.btnKiemTra_Click);
            // 
            // btnGhi
            // 
            this.btnGhi.Name = "btnGhi";
            this.btnGhi.Size = new System.Drawing.Size(90, 25);
            this.btnGhi.Text = "Ghi";
            this.btnGhi.Click += new System.EventHandler(this.btnGhi_Click);
            // 
            // btnXoa
            // 
            this.btnXoa.Name = "btnXoa";
            this.btnXoa.Size = new System.Drawing.Size(90, 25);
            this.btnXoa.Text = "Xóa";
            this.btnXoa.Click += new System.EventHandler(this.btnXoa_Click);
            // 
            // btnNhapXML
            // 
            this.btnNhapXML.Name = "btnNhapXML";
            this.btnNhapXML.Size = new System.Drawing.Size(90, 25);
            this.btnNhapXML.Text = "Nhập XML";
            this.btnNhapXML.Click += new System.EventHandler(this.btnNhapXML_Click);
            // 
            // btnTaiBangKe
            // 
            this.btnTaiBangKe.Name = "btnTaiBangKe";
            this.btnTaiBangKe.Size = new System.Drawing.Size(100, 25);
            this.btnTaiBangKe.Text = "Tải bảng kê";
            this.btnTaiBangKe.Click += new System.EventHandler(this.btnTaiBangKe_Click);
            // 
            // btnKetXuat
            // 
            this.btnKetXuat.Name = "btnKetXuat";
            this.btnKetXuat.Size = new System.Drawing.Size(90, 25);
            this.btnKetXuat.Text = "Kết xuất";
            this.btnKetXuat.Click += new System.EventHandler(this.btnKetXuat_Click);
            // 
            // btnIn
            // 
            this.btnIn.Name = "btnIn";
            this.btnIn.Size = new System.Drawing.Size(90, 25);
            this.btnIn.Text = "In";
            this.btnIn.Click += new System.EventHandler(this.btnIn_Click);
            // 
            // btnDong
            // 
            this.btnDong.Name = "btnDong";
            this.btnDong.Size = new System.Drawing.Size(90, 25);
            this.btnDong.Text = "Đóng";
            this.btnDong.Click += new System.EventHandler(this.btnDong_Click);
            // 
            // pnPage
            // 
            this.pnPage.Controls.Add(this.btnFirstPage);
            this.pnPage.Controls.Add(this.btnPrivPage);
            this.pnPage.Controls.Add(this.txtPage);
            this.pnPage.Controls.Add(this.btnNextPage);
            this.pnPage.Controls.Add(this.btnEndPage);
            this.pnPage.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnPage.Name = "pnPage";
            this.pnPage.Size = new System.Drawing.Size(1000, 29);
            this.pnPage.Visible = false;
            // 
            // btnFirstPage
            // 
            this.btnFirstPage.Name = "btnFirstPage";
            this.btnFirstPage.Size = new System.Drawing.Size(35, 23);
            this.btnFirstPage.Text = "|<";
            this.btnFirstPage.Click += new System.EventHandler(this.btnFirstPage_Click);
            // 
            // btnPrivPage
            // 
            this.btnPrivPage.Name = "btnPrivPage";
            this.btnPrivPage.Size = new System.Drawing.Size(35, 23);
            this.btnPrivPage.Text = "<";
            this.btnPrivPage.Click += new System.EventHandler(this.btnPrivPage_Click);
            // 
            // txtPage
            // 
            this.txtPage.Name = "txtPage";
            this.txtPage.Size = new System.Drawing.Size(50, 20);
            this.txtPage.Text = "1";
            this.txtPage.TextChanged += new System.EventHandler(this.txtPage_TextChanged);
            // 
            // btnNextPage
            // 
            this.btnNextPage.Name = "btnNextPage";
            this.btnNextPage.Size = new System.Drawing.Size(35, 23);
            this.btnNextPage.Text = ">";
            this.btnNextPage.Click += new System.EventHandler(this.btnNextPage_Click);
            // 
            // btnEndPage
            // 
            this.btnEndPage.Name = "btnEndPage";
            this.btnEndPage.Size = new System.Drawing.Size(35, 23);
            this.btnEndPage.Text = ">|";
            this.btnEndPage.Click += new System.EventHandler(this.btnEndPage_Click);
            // 
            // panelChild
            // 
            this.panelChild.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelChild.Name = "panelChild";
            this.panelChild.Visible = false;
            // 
            // winFpSpread
            // 
            this.winFpSpread.Dock = System.Windows.Forms.DockStyle.Fill;
            this.winFpSpread.Name = "winFpSpread";
            this.winFpSpread.Change += new FarPoint.Win.Spread.ChangeEventHandler(this.winFpSpread_Change);
            this.winFpSpread.EditChange += new FarPoint.Win.Spread.EditorNotifyEventHandler(this.winFpSpread_EditChange);
            this.winFpSpread.ButtonClicked += new FarPoint.Win.Spread.EditorNotifyEventHandler(this.winFpSpread_ButtonClicked);
            this.winFpSpread.LeaveCell += new FarPoint.Win.Spread.LeaveCellEventHandler(this.winFpSpread_LeaveCell);
            this.winFpSpread.EnterCell += new FarPoint.Win.Spread.EnterCellEventHandler(this.winFpSpread_EnterCell);
            this.winFpSpread.CellClick += new FarPoint.Win.Spread.CellClickEventHandler(this.winFpSpread_CellClick);
            this.winFpSpread.SheetTabClick += new FarPoint.Win.Spread.SheetTabClickEventHandler(this.winFpSpread_SheetTabClick);
            this.winFpSpread.ActiveSheetChanged += new System.EventHandler(this.winFpSpread_ActiveSheetChanged);
            this.winFpSpread.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.winFpSpread_KeyPress);
            this.winFpSpread.KeyDown += new System.Windows.Forms.KeyEventHandler(this.winFpSpread_KeyDown);
            // 
            // frmWinToKhai
            // 
            this.ClientSize = new System.Drawing.Size(1000, 650);
            this.Controls.Add(this.panelChild);
            this.Controls.Add(this.winFpSpread);
            this.Controls.Add(this.pnPage);
            this.Controls.Add(this.pnToolBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmWinToKhai";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmWinToKhai_FormClosed);
            this.pnToolBar.ResumeLayout(false);
            this.pnPage.ResumeLayout(false);
            this.pnPage.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
