/*
 * Builds a small print-selection dialog in code. Three radio buttons share one table, and two text
 * boxes are enabled only while the range choice is ticked. Clicking Đồng ý turns the checked radio
 * into a number and stores it in options. The caller reads GetOptions after ShowDialog, and
 * GetStart and GetEnd only when that number is 3.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TAX.HTKK.Utilities.Control
{
    /// <summary>
    /// Asks which rows of a list to tick for printing: all (option 1), none (option 2) or the
    /// rows from GetStart to GetEnd (option 3). Closing without "Đồng ý" gives option 0.
    /// </summary>
    public class frmThongTinIn : Form
    {
        private readonly RadioButton rdoTatCa = new RadioButton { Text = "Chọn tất cả", AutoSize = true, Checked = true };
        private readonly RadioButton rdoBoChon = new RadioButton { Text = "Bỏ chọn tất cả", AutoSize = true };
        private readonly RadioButton rdoKhoang = new RadioButton { Text = "Chọn từ dòng", AutoSize = true };
        /// <summary>
        /// Starts disabled because "Chọn tất cả" is checked at first.
        /// </summary>
        private readonly TextBox txtStart = new TextBox { Width = 60, Enabled = false };
        private readonly TextBox txtEnd = new TextBox { Width = 60, Enabled = false };
        /// <summary>
        /// Stays 0 unless Đồng ý is clicked, so Đóng, Esc or the title-bar close all give 0.
        /// </summary>
        private int options;

        public frmThongTinIn()
        {
            Text = "Thông tin in";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Font = new Font("Tahoma", 8.25F);

            // Runs when the range choice gains or loses its check. The boxes are only disabled,
            // not cleared, so any typed text survives a switch to another choice.
            rdoKhoang.CheckedChanged += delegate { txtStart.Enabled = txtEnd.Enabled = rdoKhoang.Checked; };

            Button ok = new Button { Text = "Đồng ý", AutoSize = true };
            Button close = new Button { Text = "Đóng", AutoSize = true };
            ok.Click += delegate
            {
                // Any state other than the first two checked is counted as the range choice.
                options = rdoTatCa.Checked ? 1 : rdoBoChon.Checked ? 2 : 3;
                DialogResult = DialogResult.OK;
                Close();
            };
            close.Click += delegate { Close(); };
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            buttons.Controls.Add(close);
            // Right-to-left flow places Đóng at the right edge with Đồng ý to its left.
            buttons.Controls.Add(ok);

            // The three choices share one parent, so they act as one radio group.
            TableLayoutPanel layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 4, RowCount = 4, Padding = new Padding(12) };
            layout.Controls.Add(rdoTatCa, 0, 0);
            layout.SetColumnSpan(rdoTatCa, 4);
            layout.Controls.Add(rdoBoChon, 0, 1);
            layout.SetColumnSpan(rdoBoChon, 4);
            layout.Controls.Add(rdoKhoang, 0, 2);
            layout.Controls.Add(txtStart, 1, 2);
            layout.Controls.Add(new Label { Text = "đến dòng", AutoSize = true, Margin = new Padding(3, 6, 3, 0) }, 2, 2);
            layout.Controls.Add(txtEnd, 3, 2);
            layout.Controls.Add(buttons, 0, 3);
            layout.SetColumnSpan(buttons, 4);
            Controls.Add(layout);
            AcceptButton = ok;
            CancelButton = close;
        }

        public int GetOptions()
        {
            return options;
        }

        public string GetStart()
        {
            // Returns the raw text without checking it. It may be empty or not a number, and it is
            // returned even when options is not 3.
            return txtStart.Text.Trim();
        }

        public string GetEnd()
        {
            return txtEnd.Text.Trim();
        }
    }
}
