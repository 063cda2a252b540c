/*
 * Shows a version's release notes in a centered window whose single read-only, scrollable text box
 * fills the client area, with the version appended to the title.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace HTKK.Forms
{
    /// <summary>Shows the release notes of a version (Version\VersionInfo\Version&lt;version&gt;.txt).</summary>
    public class frmVersionInfo : Form
    {
        /// <summary>
        /// The notes file is read here, so a missing or unreadable path throws from the
        /// constructor, before the form is shown.
        /// </summary>
        public frmVersionInfo(string version, string notesPath)
        {
            Text = "Thông tin cập nhật phiên bản " + version;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(600, 400);
            Controls.Add(new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Both,
                Dock = DockStyle.Fill,
                Text = File.ReadAllText(notesPath)
            });
        }
    }
}
