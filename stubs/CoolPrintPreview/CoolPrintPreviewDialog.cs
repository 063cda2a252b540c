// A stand-in for the print preview dialog CoolPrintPreview (CoolPrintPreviewDialog), with the
// members the program uses: a window that shows the pages of its Document, one at a time or
// several side by side, with page and zoom choices. System.Windows.Forms.PrintPreviewControl
// renders and draws the pages.
using System;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace CoolPrintPreview
{
    /// <summary>
    /// A form whose toolbar drives a PrintPreviewControl: the arrow buttons and the page box set
    /// its 0-based StartPage (the box takes a 1-based number on Enter), and every change of
    /// StartPage writes the page back to the box. The zoom list either sets a fixed Zoom on one
    /// page or fits one, two or four pages with AutoZoom.
    /// </summary>
    public class CoolPrintPreviewDialog : Form
    {
        private readonly PrintPreviewControl preview = new PrintPreviewControl();
        private readonly ToolStrip toolStrip = new ToolStrip();
        private readonly ToolStripTextBox txtPage = new ToolStripTextBox { Width = 40 };
        private readonly ToolStripComboBox cboZoom = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private PrintDocument document;

        public CoolPrintPreviewDialog()
        {
            Text = "Print preview";
            StartPosition = FormStartPosition.CenterParent;
            Width = 900;
            Height = 700;
            preview.Dock = DockStyle.Fill;
            preview.AutoZoom = true;
            preview.StartPageChanged += (s, e) => ShowPageNumber();

            ToolStripButton btnFirst = new ToolStripButton("|<");
            btnFirst.Click += (s, e) => GoToPage(0);
            ToolStripButton btnPrev = new ToolStripButton("<");
            btnPrev.Click += (s, e) => GoToPage(preview.StartPage - 1);
            ToolStripButton btnNext = new ToolStripButton(">");
            btnNext.Click += (s, e) => GoToPage(preview.StartPage + 1);
            txtPage.KeyDown += (s, e) =>
            {
                int page;
                if (e.KeyCode == Keys.Enter && int.TryParse(txtPage.Text, out page))
                    GoToPage(page - 1);
            };
            cboZoom.Items.AddRange(new object[] { "Vừa trang", "50%", "75%", "100%", "150%", "2 trang", "4 trang" });
            cboZoom.SelectedIndex = 0;
            cboZoom.SelectedIndexChanged += (s, e) => ApplyZoom();
            ToolStripButton btnClose = new ToolStripButton("Đóng");
            btnClose.Click += (s, e) => Close();
            toolStrip.Items.AddRange(new ToolStripItem[] { btnFirst, btnPrev, txtPage, btnNext, new ToolStripSeparator(), cboZoom, new ToolStripSeparator(), btnClose });

            Controls.Add(preview);
            Controls.Add(toolStrip);
        }

        /// <summary>The document whose pages are shown; they are rendered when the dialog opens.</summary>
        public PrintDocument Document
        {
            get { return document; }
            set { document = value; preview.Document = value; }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            ShowPageNumber();
        }

        private void GoToPage(int page)
        {
            preview.StartPage = Math.Max(0, page);
            ShowPageNumber();
        }

        private void ShowPageNumber()
        {
            txtPage.Text = (preview.StartPage + 1).ToString();
        }

        private void ApplyZoom()
        {
            preview.Rows = 1;
            preview.Columns = 1;
            switch (cboZoom.SelectedIndex)
            {
                case 0: preview.AutoZoom = true; break;
                case 1: preview.Zoom = 0.5; break;
                case 2: preview.Zoom = 0.75; break;
                case 3: preview.Zoom = 1.0; break;
                case 4: preview.Zoom = 1.5; break;
                case 5: preview.Columns = 2; preview.AutoZoom = true; break;
                case 6: preview.Columns = 2; preview.Rows = 2; preview.AutoZoom = true; break;
            }
        }
    }
}
