namespace HTKK
{
    partial class frmWinSelectExport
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWinSelectExport));
            this.panel1 = new System.Windows.Forms.Panel();
            this.radKetXuatExcel = new System.Windows.Forms.RadioButton();
            this.radKetXuatXML = new System.Windows.Forms.RadioButton();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.fpSpreadExp = new FarPoint.Win.Spread.FpSpread();
            this.fpSpreadExp_Sheet1 = new FarPoint.Win.Spread.SheetView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpreadExp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpreadExp_Sheet1)).BeginInit();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.radKetXuatExcel);
            this.panel1.Controls.Add(this.radKetXuatXML);
            this.panel1.Location = new System.Drawing.Point(5, 27);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(286, 66);
            this.panel1.TabIndex = 3;
            // 
            // radKetXuatExcel
            // 
            this.radKetXuatExcel.AutoSize = true;
            this.radKetXuatExcel.Location = new System.Drawing.Point(18, 35);
            this.radKetXuatExcel.Name = "radKetXuatExcel";
            this.radKetXuatExcel.Size = new System.Drawing.Size(93, 17);
            this.radKetXuatExcel.TabIndex = 1;
            this.radKetXuatExcel.Text = "Kết xuất Excel";
            this.radKetXuatExcel.UseVisualStyleBackColor = true;
            // 
            // radKetXuatXML
            // 
            this.radKetXuatXML.AutoSize = true;
            this.radKetXuatXML.Checked = true;
            this.radKetXuatXML.Location = new System.Drawing.Point(18, 9);
            this.radKetXuatXML.Name = "radKetXuatXML";
            this.radKetXuatXML.Size = new System.Drawing.Size(89, 17);
            this.radKetXuatXML.TabIndex = 0;
            this.radKetXuatXML.TabStop = true;
            this.radKetXuatXML.Text = "Kết xuất XML";
            this.radKetXuatXML.UseVisualStyleBackColor = true;
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(149, 97);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(80, 25);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "Đó&ng";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnExport
            // 
            this.btnExport.Location = new System.Drawing.Point(62, 97);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(80, 25);
            this.btnExport.TabIndex = 4;
            this.btnExport.Text = "&Kết xuất";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // fpSpreadExp
            // 
            this.fpSpreadExp.AccessibleDescription = "";
            this.fpSpreadExp.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.fpSpreadExp.Location = new System.Drawing.Point(0, 156);
            this.fpSpreadExp.Name = "fpSpreadExp";
            this.fpSpreadExp.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpreadExp_Sheet1});
            this.fpSpreadExp.Size = new System.Drawing.Size(10, 10);
            this.fpSpreadExp.TabIndex = 4;
            this.fpSpreadExp.Visible = false;
            // 
            // fpSpreadExp_Sheet1
            // 
            this.fpSpreadExp_Sheet1.Reset();
            this.fpSpreadExp_Sheet1.SheetName = "Sheet1";
            // 
            // panel2
            // 
            this.panel2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel2.BackgroundImage")));
            this.panel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel2.Controls.Add(this.label3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(295, 21);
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
            this.label3.Text = "Kết xuất file";
            // 
            // frmWinSelectExport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(295, 126);
            this.ControlBox = false;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.fpSpreadExp);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "frmWinSelectExport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Kết xuất file";
            this.Load += new System.EventHandler(this.frmWinSelectExport_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmWinSelectExport_FormClosed);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpreadExp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpreadExp_Sheet1)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.RadioButton radKetXuatExcel;
        private System.Windows.Forms.RadioButton radKetXuatXML;
        private FarPoint.Win.Spread.FpSpread fpSpreadExp;
        private FarPoint.Win.Spread.SheetView fpSpreadExp_Sheet1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label3;
    }
}
