namespace HTKK
{
    partial class frmWinToKhai
    {
        private System.ComponentModel.IContainer components = null;
        internal FarPoint.Win.Spread.FpSpread winFpSpread;
        internal System.Windows.Forms.Panel panelChild;
        internal System.Windows.Forms.TextBox txtPage;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.winFpSpread = new FarPoint.Win.Spread.FpSpread();
            this.panelChild = new System.Windows.Forms.Panel();
            this.txtPage = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // panelChild
            // 
            this.panelChild.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelChild.Name = "panelChild";
            this.panelChild.Visible = false;
            // 
            // txtPage
            // 
            this.txtPage.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.txtPage.Name = "txtPage";
            this.txtPage.Text = "1";
            this.txtPage.TextChanged += new System.EventHandler(this.txtPage_TextChanged);
            // 
            // winFpSpread
            // 
            this.winFpSpread.Dock = System.Windows.Forms.DockStyle.Fill;
            this.winFpSpread.Name = "winFpSpread";
            // 
            // frmWinToKhai
            // 
            this.ClientSize = new System.Drawing.Size(1000, 650);
            this.Controls.Add(this.panelChild);
            this.Controls.Add(this.winFpSpread);
            this.Controls.Add(this.txtPage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmWinToKhai";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
