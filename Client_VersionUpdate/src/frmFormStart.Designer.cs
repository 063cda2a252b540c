namespace HTKK.Forms
{
    partial class frmFormStart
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmFormStart));
            this.panelUpdate = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lbMessVer = new System.Windows.Forms.Label();
            this.pgbar1 = new System.Windows.Forms.ProgressBar();
            this.lb_process = new System.Windows.Forms.Label();
            this.btStop = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblTitleUpdateVersion = new System.Windows.Forms.Label();
            this.btExit = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.btUpdate = new System.Windows.Forms.Button();
            this.lblTitle_Version_bg = new System.Windows.Forms.Label();
            this.panelUpdate.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelUpdate
            // 
            this.panelUpdate.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelUpdate.Controls.Add(this.panel3);
            this.panelUpdate.Controls.Add(this.btStop);
            this.panelUpdate.Controls.Add(this.panel2);
            this.panelUpdate.Controls.Add(this.btExit);
            this.panelUpdate.Controls.Add(this.btCancel);
            this.panelUpdate.Controls.Add(this.btUpdate);
            this.panelUpdate.Location = new System.Drawing.Point(310, 172);
            this.panelUpdate.Name = "panelUpdate";
            this.panelUpdate.Size = new System.Drawing.Size(371, 155);
            this.panelUpdate.TabIndex = 1;
            this.panelUpdate.Visible = false;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.lbMessVer);
            this.panel3.Controls.Add(this.pgbar1);
            this.panel3.Controls.Add(this.lb_process);
            this.panel3.Location = new System.Drawing.Point(7, 40);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(354, 71);
            this.panel3.TabIndex = 7;
            // 
            // lbMessVer
            // 
            this.lbMessVer.AutoSize = true;
            this.lbMessVer.Location = new System.Drawing.Point(51, 29);
            this.lbMessVer.Name = "lbMessVer";
            this.lbMessVer.Size = new System.Drawing.Size(252, 13);
            this.lbMessVer.TabIndex = 2;
            this.lbMessVer.Text = "Có phiên bản mới hơn, bạn nên cập nhật phần mềm";
            // 
            // pgbar1
            // 
            this.pgbar1.Location = new System.Drawing.Point(68, 23);
            this.pgbar1.Name = "pgbar1";
            this.pgbar1.Size = new System.Drawing.Size(187, 23);
            this.pgbar1.TabIndex = 0;
            // 
            // lb_process
            // 
            this.lb_process.AutoSize = true;
            this.lb_process.Location = new System.Drawing.Point(261, 29);
            this.lb_process.Name = "lb_process";
            this.lb_process.Size = new System.Drawing.Size(54, 13);
            this.lb_process.TabIndex = 1;
            this.lb_process.Text = "Loading...";
            // 
            // btStop
            // 
            this.btStop.Location = new System.Drawing.Point(122, 120);
            this.btStop.Name = "btStop";
            this.btStop.Size = new System.Drawing.Size(75, 23);
            this.btStop.TabIndex = 7;
            this.btStop.Text = "Tạm dừng";
            this.btStop.UseVisualStyleBackColor = true;
            this.btStop.Click += new System.EventHandler(this.btStop_Click);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.LightSteelBlue;
            this.panel2.Controls.Add(this.lblTitleUpdateVersion);
            this.panel2.Location = new System.Drawing.Point(3, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(365, 24);
            this.panel2.TabIndex = 3;
            // 
            // lblTitleUpdateVersion
            // 
            this.lblTitleUpdateVersion.AutoSize = true;
            this.lblTitleUpdateVersion.Location = new System.Drawing.Point(6, 5);
            this.lblTitleUpdateVersion.Name = "lblTitleUpdateVersion";
            this.lblTitleUpdateVersion.Size = new System.Drawing.Size(102, 13);
            this.lblTitleUpdateVersion.TabIndex = 0;
            this.lblTitleUpdateVersion.Text = "Cập nhật phần mềm";
            // 
            // btExit
            // 
            this.btExit.Location = new System.Drawing.Point(203, 120);
            this.btExit.Name = "btExit";
            this.btExit.Size = new System.Drawing.Size(75, 23);
            this.btExit.TabIndex = 6;
            this.btExit.Text = "Thoát";
            this.btExit.UseVisualStyleBackColor = true;
            this.btExit.Click += new System.EventHandler(this.btExit_Click);
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(212, 120);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(98, 23);
            this.btCancel.TabIndex = 5;
            this.btCancel.Text = "Không cập nhật";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btUpdate
            // 
            this.btUpdate.Location = new System.Drawing.Point(122, 120);
            this.btUpdate.Name = "btUpdate";
            this.btUpdate.Size = new System.Drawing.Size(75, 23);
            this.btUpdate.TabIndex = 4;
            this.btUpdate.Text = "Tiếp tục";
            this.btUpdate.UseVisualStyleBackColor = true;
            this.btUpdate.Click += new System.EventHandler(this.btUpdate_Click);
            // 
            // lblTitle_Version_bg
            // 
            this.lblTitle_Version_bg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTitle_Version_bg.AutoSize = true;
            this.lblTitle_Version_bg.BackColor = System.Drawing.Color.Transparent;
            this.lblTitle_Version_bg.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle_Version_bg.ForeColor = System.Drawing.Color.DarkRed;
            this.lblTitle_Version_bg.Location = new System.Drawing.Point(901, 502);
            this.lblTitle_Version_bg.Name = "lblTitle_Version_bg";
            this.lblTitle_Version_bg.Size = new System.Drawing.Size(120, 15);
            this.lblTitle_Version_bg.TabIndex = 2;
            this.lblTitle_Version_bg.Text = "Phiên bản: 1.0.95";
            // 
            // frmFormStart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(1034, 582);
            this.Controls.Add(this.lblTitle_Version_bg);
            this.Controls.Add(this.panelUpdate);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmFormStart";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cập nhật phiên bản";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmFormStart_FormClosing);
            this.Load += new System.EventHandler(this.frmFormStart_Load);
            this.panelUpdate.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel panelUpdate;
        private System.Windows.Forms.ProgressBar pgbar1;
        private System.Windows.Forms.Label lb_process;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btExit;
        private System.Windows.Forms.Button btUpdate;
        private System.Windows.Forms.Label lblTitleUpdateVersion;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label lbMessVer;
        private System.Windows.Forms.Button btStop;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Label lblTitle_Version_bg;
    }
}
