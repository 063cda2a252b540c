using System.Windows.Forms;

namespace HTKK
{
    /// <summary>
    /// Hosting of the borderless child forms (export, load list, print options) inside a panel of
    /// their owner window, and freezing a control while many of its children are moved.
    /// </summary>
    public static class FormProcess
    {
        /// <summary>
        /// Embeds the form in the panel, filling it, and shows both. Whatever the panel held
        /// before is removed, so one child form is shown at a time.
        /// </summary>
        public static void AddControl(Form frm, Panel panel)
        {
            panel.Controls.Clear();
            frm.TopLevel = false;
            frm.FormBorderStyle = FormBorderStyle.None;
            frm.Dock = DockStyle.Fill;
            panel.Controls.Add(frm);
            panel.Visible = true;
            panel.BringToFront();
            frm.Show();
        }

        /// <summary>
        /// Called by a child form when it closes: the panel is emptied and hidden, and the
        /// declaration's spread gets the focus back.
        /// </summary>
        public static void ChildFormClosed(frmWinToKhai frmToKhai, Panel panel)
        {
            panel.Controls.Clear();
            panel.Visible = false;
            if (frmToKhai.winFpSpread != null)
                frmToKhai.winFpSpread.Focus();
        }

        /// <summary>
        /// Stops laying out the control until EndControlUpdate, so a run of moves and visibility
        /// changes is drawn once.
        /// </summary>
        public static void BeginControlUpdate(Control control)
        {
            if (control == null) return;
            control.SuspendLayout();
        }

        public static void EndControlUpdate(Control control)
        {
            if (control == null) return;
            control.ResumeLayout(true);
            control.Invalidate(true);
        }
    }
}
