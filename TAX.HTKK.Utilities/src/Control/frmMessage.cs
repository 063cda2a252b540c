/*
 * Builds a modal message dialog entirely in code. Every shorter constructor chains into the
 * five-argument one, which fills a two-row table: an optional icon and the wrapped text on top,
 * and the buttons across both columns below. Each button's click handler records the answer in
 * _yes and _cancel, then closes the form. The FormClosed handler covers closing without a button,
 * so callers read Yes and Cancel only after ShowDialog returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Utilities.Control
{
    /// <summary>
    /// The program's message box. The text is the message of the given id in Message.xml, or the
    /// text given directly when the id is empty. The button set: "2" and "5" ask Yes/No ("5"
    /// defaults to No), "6" OK/Cancel, anything else OK alone. The icon: "1" information, "2"
    /// question, "3" warning, anything else none. After ShowDialog, Yes tells whether the user
    /// answered Yes (or OK) and Cancel whether the box was refused or closed.
    /// </summary>
    public class frmMessage : Form
    {
        private bool _yes;
        private bool _cancel;

        public bool Yes
        {
            get { return _yes; }
        }

        public bool Cancel
        {
            get { return _cancel; }
        }

        public frmMessage(string msgId, string buttons)
            : this(msgId, buttons, "", "Thông báo")
        {
        }

        public frmMessage(string msgId, string buttons, string icon)
            : this(msgId, buttons, icon, "Thông báo")
        {
        }

        public frmMessage(string msgId, string buttons, string icon, string caption)
            : this(msgId, "", buttons, icon, caption)
        {
        }

        public frmMessage(string msgId, string message, string buttons, string icon, string caption)
        {
            string text = string.IsNullOrEmpty(msgId) ? message : HTKKFile.GetMessage(msgId);
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Font = new Font("Tahoma", 8.25F);

            TableLayoutPanel layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, RowCount = 2, Padding = new Padding(12) };
            // With no icon, cell (0,0) stays empty and the text still sits in column 1.
            Icon shownIcon = icon == "1" ? SystemIcons.Information : icon == "2" ? SystemIcons.Question : icon == "3" ? SystemIcons.Warning : null;
            if (shownIcon != null)
                layout.Controls.Add(new PictureBox { Image = shownIcon.ToBitmap(), Size = new Size(32, 32), Margin = new Padding(0, 0, 12, 0) }, 0, 0);
            Label label = new Label { Name = "lblMessage", AutoSize = true, MaximumSize = new Size(420, 0), Text = text ?? "" };
            layout.Controls.Add(label, 1, 0);

            FlowLayoutPanel buttonPanel = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, Margin = new Padding(0, 12, 0, 0) };
            // The panel flows right to left, so the first button added ends up at the right edge.
            // No therefore appears to the right of Yes.
            if (buttons == "2" || buttons == "5")
            {
                Button no = AddButton(buttonPanel, "Không", false);
                Button yes = AddButton(buttonPanel, "Có", true);
                // With "5", pressing Enter clicks No, so a stray Enter does not answer Yes.
                AcceptButton = buttons == "5" ? no : yes;
                // Esc clicks this button, which runs its handler and sets Cancel to true.
                CancelButton = no;
            }
            else if (buttons == "6")
            {
                Button cancel = AddButton(buttonPanel, "Hủy bỏ", false);
                AcceptButton = AddButton(buttonPanel, "Đồng ý", true);
                CancelButton = cancel;
            }
            else
            {
                Button ok = AddButton(buttonPanel, "Đồng ý", true);
                AcceptButton = ok;
                // Both Enter and Esc click OK, so Yes becomes true either way. Only closing from
                // the title bar leaves Cancel true.
                CancelButton = ok;
            }
            layout.Controls.Add(buttonPanel, 0, 1);
            layout.SetColumnSpan(buttonPanel, 2);
            Controls.Add(layout);
            // The title-bar close or Alt+F4 runs no click handler, so _yes is still false here and
            // Cancel is set. After a positive click this does nothing.
            FormClosed += delegate { if (!_yes) _cancel = true; };
        }

        /// <summary>
        /// positive fixes the meaning of the button. OK and Đồng ý also report DialogResult.Yes, so
        /// callers should test the Yes property rather than compare with DialogResult.OK.
        /// </summary>
        private Button AddButton(FlowLayoutPanel panel, string caption, bool positive)
        {
            Button button = new Button { Text = caption, AutoSize = true, MinimumSize = new Size(80, 25) };
            button.Click += delegate
            {
                _yes = positive;
                _cancel = !positive;
                DialogResult = positive ? DialogResult.Yes : DialogResult.No;
                Close();
            };
            panel.Controls.Add(button);
            return button;
        }
    }

    /// <summary>Button sets of frmMessage.</summary>
    public static class frmMessageButton
    {
        /// <summary>
        /// "3" matches none of "2", "5" or "6", so it falls to the single OK button.
        /// </summary>
        public const string OK = "3";
    }
}
