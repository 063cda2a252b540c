using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace HTKK
{
    /// <summary>
    /// The main window: the owner of the period dialog and of the declaration window
    /// (WinSettings.myHTKKSystems). Its menu is the tree of Menu.xml (/Root/Menu by ParentID);
    /// a form picked in it opens the period dialog in the window's panel.
    /// </summary>
    public partial class frmHTKKSystems : Form
    {
        public frmHTKKSystems()
        {
            InitializeComponent();
            WinSettings.myHTKKSystems = this;
        }

        private void frmHTKKSystems_Load(object sender, EventArgs e)
        {
            foreach (XmlNode node in WinSettings.xmlDocMenu.SelectNodes("/Root/Menu[not(@ParentID) or @ParentID='']"))
            {
                if (node.Attributes["Caption"] != null) mnuMain.Items.Add(CreateMenuItem(node));
            }
            mnuMain.Items.Add(CreateToolsMenu());
            ShowTaxpayer();
        }

        private ToolStripMenuItem CreateMenuItem(XmlNode node)
        {
            string id = node.Attributes["ID"].Value;
            ToolStripMenuItem item = new ToolStripMenuItem(node.Attributes["Caption"].Value);
            item.Name = "mnu" + id;
            item.Tag = node;
            foreach (XmlNode child in WinSettings.xmlDocMenu.SelectNodes("/Root/Menu[@ParentID='" + id + "']"))
            {
                if (child.Attributes["Caption"] != null) item.DropDownItems.Add(CreateMenuItem(child));
            }
            // A form is a Menu with sheets; the others only group their children.
            if (node.SelectSingleNode("Validity/Sheet") != null) item.Click += new EventHandler(mnuToKhai_Click);
            return item;
        }

        /// <summary>
        /// Picks the form: the menu state is set, its info is read for the period dialog, and the
        /// dialog is shown in the window.
        /// </summary>
        private void mnuToKhai_Click(object sender, EventArgs e)
        {
            XmlNode node = (XmlNode)((ToolStripMenuItem)sender).Tag;
            WinSettings.MenuID = node.Attributes["ID"].Value;
            WinSettings.xmlMenuNode = node;
            WinSettings.KieuKy = node.Attributes["KieuKy"] == null ? "" : node.Attributes["KieuKy"].Value;
            WinSettings.DicSheet = new Dictionary<string, int>();
            WinSettings.ToKhaiInfo = WinFnProcess.GetToKhaiInfo(node, WinSettings.TTPeriodInfo);
            FormProcess.AddControl(new frmHTKKPeriod(this, node, 0), panelMain);
        }

        /// <summary>
        /// The tools of WinDoWorkEvent, after the forms: sign an exported declaration, back up the
        /// data folder to a zip and restore it, convert the data of an old version from its zip.
        /// </summary>
        private ToolStripMenuItem CreateToolsMenu()
        {
            ToolStripMenuItem tools = new ToolStripMenuItem("Công cụ") { Name = "mnuCongCu" };
            tools.DropDownItems.Add(new ToolStripMenuItem("Ký điện tử tờ khai", null, delegate { WinDoWorkEvent.WinDoWorkSignXml(); }) { Name = "mnuKyDienTu" });
            tools.DropDownItems.Add(new ToolStripMenuItem("Sao lưu dữ liệu", null, delegate { ChooseZip(new SaveFileDialog(), WinDoWorkEvent.WinDoWorkBackup); }) { Name = "mnuSaoLuu" });
            tools.DropDownItems.Add(new ToolStripMenuItem("Khôi phục dữ liệu", null, delegate { ChooseZip(new OpenFileDialog(), WinDoWorkEvent.WinDoWorkRestore); }) { Name = "mnuKhoiPhuc" });
            tools.DropDownItems.Add(new ToolStripMenuItem("Chuyển đổi dữ liệu", null, delegate { ChooseZip(new OpenFileDialog(), WinDoWorkEvent.WinDoWorkConvert); }) { Name = "mnuChuyenDoi" });
            return tools;
        }

        private static void ChooseZip(FileDialog dialog, Action<string> work)
        {
            using (dialog)
            {
                dialog.Filter = "Zip file (.zip) |*.zip";
                if (dialog.ShowDialog() == DialogResult.OK) work(dialog.FileName);
            }
        }

        /// <summary>The current taxpayer in the title.</summary>
        public void ShowTaxpayer()
        {
            Text = "HTKK";
            if (!string.IsNullOrEmpty(WinSettings.HTKKHeaderInfo.mst))
                Text += " - " + WinSettings.HTKKHeaderInfo.mst + " - " + WinSettings.HTKKHeaderInfo.tenNNT;
        }
    }
}
