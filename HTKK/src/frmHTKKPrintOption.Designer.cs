namespace HTKK
{
    partial class frmHTKKPrintOption
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel2 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.lblMayIn = new System.Windows.Forms.Label();
            this.cboPrinter = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.radTatCa = new System.Windows.Forms.RadioButton();
            this.radTrang = new System.Windows.Forms.RadioButton();
            this.txtTrang = new System.Windows.Forms.TextBox();
            this.lvSheet = new System.Windows.Forms.ListView();
            this.colSheet = new System.Windows.Forms.ColumnHeader();
            this.colSoTrang = new System.Windows.Forms.ColumnHeader();
            this.colTuTrang = new System.Windows.Forms.ColumnHeader();
            this.colDenTrang = new System.Windows.Forms.ColumnHeader();
            this.lblTongSoTrang = new System.Windows.Forms.Label();
            this.btnXemTruoc = new System.Windows.Forms.Button();
            this.btnIn = new System.Windows.Forms.Button();
            this.btnDong = new System.Windows.Forms.Button();
            this.fpSpreadReport = new FarPoint.Win.Spread.FpSpread();
            this.fpSpreadReport_Sheet1 = new FarPoint.Win.Spread.SheetView();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpreadReport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpreadReport_Sheet1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.SteelBlue;
            this.panel2.Controls.Add(this.label3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(420, 21);
            this.panel2.TabIndex = 27;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Location = new System.Drawing.Point(1, 3);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(75, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "In tờ khai";
            // 
            // lblMayIn
            // 
            this.lblMayIn.AutoSize = true;
            this.lblMayIn.Location = new System.Drawing.Point(8, 32);
            this.lblMayIn.Name = "lblMayIn";
            this.lblMayIn.Size = new System.Drawing.Size(40, 13);
            this.lblMayIn.TabIndex = 0;
            this.lblMayIn.Text = "Máy in";
            // 
            // cboPrinter
            // 
            this.cboPrinter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboPrinter.Location = new System.Drawing.Point(60, 28);
            this.cboPrinter.Name = "cboPrinter";
            this.cboPrinter.Size = new System.Drawing.Size(350, 21);
            this.cboPrinter.TabIndex = 1;
            this.cboPrinter.SelectedIndexChanged += new System.EventHandler(this.cboPrinter_SelectedIndexChanged);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.radTatCa);
            this.panel1.Controls.Add(this.radTrang);
            this.panel1.Controls.Add(this.txtTrang);
            this.panel1.Location = new System.Drawing.Point(8, 56);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(402, 58);
            this.panel1.TabIndex = 2;
            // 
            // radTatCa
            // 
            this.radTatCa.AutoSize = true;
            this.radTatCa.Checked = true;
            this.radTatCa.Location = new System.Drawing.Point(10, 6);
            this.radTatCa.Name = "radTatCa";
            this.radTatCa.Size = new System.Drawing.Size(57, 17);
            this.radTatCa.TabIndex = 0;
            this.radTatCa.TabStop = true;
            this.radTatCa.Text = "Tất cả các trang";
            this.radTatCa.UseVisualStyleBackColor = true;
            // 
            // radTrang
            // 
            this.radTrang.AutoSize = true;
            this.radTrang.Location = new System.Drawing.Point(10, 31);
            this.radTrang.Name = "radTrang";
            this.radTrang.Size = new System.Drawing.Size(57, 17);
            this.radTrang.TabIndex = 1;
            this.radTrang.Text = "Trang";
            this.radTrang.UseVisualStyleBackColor = true;
            this.radTrang.CheckedChanged += new System.EventHandler(this.radTrang_CheckedChanged);
            // 
            // txtTrang
            // 
            this.txtTrang.Enabled = false;
            this.txtTrang.Location = new System.Drawing.Point(80, 29);
            this.txtTrang.Name = "txtTrang";
            this.txtTrang.Size = new System.Drawing.Size(160, 20);
            this.txtTrang.TabIndex = 2;
            // 
            // lvSheet
            // 
            this.lvSheet.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colSheet,
            this.colSoTrang,
            this.colTuTrang,
            this.colDenTrang});
            this.lvSheet.FullRowSelect = true;
            this.lvSheet.GridLines = true;
            this.lvSheet.Location = new System.Drawing.Point(8, 122);
            this.lvSheet.Name = "lvSheet";
            this.lvSheet.Size = new System.Drawing.Size(402, 110);
            this.lvSheet.TabIndex = 3;
            this.lvSheet.UseCompatibleStateImageBehavior = false;
            this.lvSheet.View = System.Windows.Forms.View.Details;
            // 
            // colSheet
            // 
            this.colSheet.Text = "Tờ khai / phụ lục";
            this.colSheet.Width = 190;
            // 
            // colSoTrang
            // 
            this.colSoTrang.Text = "Số trang";
            this.colSoTrang.Width = 65;
            // 
            // colTuTrang
            // 
            this.colTuTrang.Text = "Từ trang";
            this.colTuTrang.Width = 65;
            // 
            // colDenTrang
            // 
            this.colDenTrang.Text = "Đến trang";
            this.colDenTrang.Width = 65;
            // 
            // lblTongSoTrang
            // 
            this.lblTongSoTrang.AutoSize = true;
            this.lblTongSoTrang.Location = new System.Drawing.Point(8, 242);
            this.lblTongSoTrang.Name = "lblTongSoTrang";
            this.lblTongSoTrang.Size = new System.Drawing.Size(80, 13);
            this.lblTongSoTrang.TabIndex = 4;
            this.lblTongSoTrang.Text = "Tổng số trang:";
            // 
            // btnXemTruoc
            // 
            this.btnXemTruoc.Location = new System.Drawing.Point(150, 236);
            this.btnXemTruoc.Name = "btnXemTruoc";
            this.btnXemTruoc.Size = new System.Drawing.Size(80, 25);
            this.btnXemTruoc.TabIndex = 5;
            this.btnXemTruoc.Text = "&Xem trước";
            this.btnXemTruoc.UseVisualStyleBackColor = true;
            this.btnXemTruoc.Click += new System.EventHandler(this.btnXemTruoc_Click);
            // 
            // btnIn
            // 
            this.btnIn.Location = new System.Drawing.Point(240, 236);
            this.btnIn.Name = "btnIn";
            this.btnIn.Size = new System.Drawing.Size(80, 25);
            this.btnIn.TabIndex = 6;
            this.btnIn.Text = "&In";
            this.btnIn.UseVisualStyleBackColor = true;
            this.btnIn.Click += new System.EventHandler(this.btnIn_Click);
            // 
            // btnDong
            // 
            this.btnDong.Location = new System.Drawing.Point(330, 236);
            this.btnDong.Name = "btnDong";
            this.btnDong.Size = new System.Drawing.Size(80, 25);
            this.btnDong.TabIndex = 7;
            this.btnDong.Text = "Đó&ng";
            this.btnDong.UseVisualStyleBackColor = true;
            this.btnDong.Click += new System.EventHandler(this.btnDong_Click);
            // 
            // fpSpreadReport
            // 
            this.fpSpreadReport.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.fpSpreadReport.Location = new System.Drawing.Point(0, 260);
            this.fpSpreadReport.Name = "fpSpreadReport";
            this.fpSpreadReport.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpreadReport_Sheet1});
            this.fpSpreadReport.Size = new System.Drawing.Size(10, 10);
            this.fpSpreadReport.TabIndex = 8;
            this.fpSpreadReport.Visible = false;
            // 
            // fpSpreadReport_Sheet1
            // 
            this.fpSpreadReport_Sheet1.Reset();
            this.fpSpreadReport_Sheet1.SheetName = "Sheet1";
            // 
            // frmHTKKPrintOption
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 270);
            this.ControlBox = false;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.lblMayIn);
            this.Controls.Add(this.cboPrinter);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lvSheet);
            this.Controls.Add(this.lblTongSoTrang);
            this.Controls.Add(this.btnXemTruoc);
            this.Controls.Add(this.btnIn);
            this.Controls.Add(this.btnDong);
            this.Controls.Add(this.fpSpreadReport);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "frmHTKKPrintOption";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "In tờ khai";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmHTKKPrintOption_FormClosed);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpreadReport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpreadReport_Sheet1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblMayIn;
        private System.Windows.Forms.ComboBox cboPrinter;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton radTatCa;
        private System.Windows.Forms.RadioButton radTrang;
        private System.Windows.Forms.TextBox txtTrang;
        private System.Windows.Forms.ListView lvSheet;
        private System.Windows.Forms.ColumnHeader colSheet;
        private System.Windows.Forms.ColumnHeader colSoTrang;
        private System.Windows.Forms.ColumnHeader colTuTrang;
        private System.Windows.Forms.ColumnHeader colDenTrang;
        private System.Windows.Forms.Label lblTongSoTrang;
        private System.Windows.Forms.Button btnXemTruoc;
        private System.Windows.Forms.Button btnIn;
        private System.Windows.Forms.Button btnDong;
        internal FarPoint.Win.Spread.FpSpread fpSpreadReport;
        private FarPoint.Win.Spread.SheetView fpSpreadReport_Sheet1;
    }
}
