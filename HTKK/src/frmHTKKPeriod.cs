/*
 * Holds the state of a Windows Forms dialog that is set up from an XML node: the owning
 * frmHTKKSystems form, XML nodes, file names, lists of generated controls and data for combo
 * boxes. The constructor stores its arguments first. It then calls SetDataFile,
 * InitializeComponent, ControlInit with the same node and FormInit, in that order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;

namespace HTKK
{
    public partial class frmHTKKPeriod : Form
    {
        // Các biến toàn cục
        private static XmlNode xmlNode = null;
        /// <summary>
        /// These fields are static, like xmlNode and frmHTKKSystems, so every instance of the form
        /// shares them and each new instance overwrites them.
        /// </summary>
        private static XmlNode xmlNodeGoc = null;
        private string strKieuKy;
        private string strDanhMucNgheFile;
        private int defaultYear;
        private int defaultMonth;
        private int defaultDay;
        // Đường dẫn và tên file data tờ khai chính
        private string strDataFileToKhaiChinh;
        private string strDataFileToKHBS;
        private string strVersionXML;
        private string strSheetNameHeader;
        private string strSheetNameKHBS;
        private static frmHTKKSystems frmHTKKSystems;
        XmlNodeList elemList;
        private int ckbPadL = 5;
        private int ctrPadR = 10;
        /// <summary>
        /// The control lists start empty rather than null. The combo box data lists below stay null
        /// until they are assigned.
        /// </summary>
        private List<CheckBox> listCheckBox = new List<CheckBox>();
        private List<MaskedTextBox> listMaskedTextBox = new List<MaskedTextBox>();
        private List<ComboBox> listComboBox = new List<ComboBox>();
        private List<RadioButton> listRadioButton = new List<RadioButton>();
        private int numberColCheckBox = 2;
        private bool isCheckOptions = false;
        private int widthPeriod = 0;
        private string strFileNameExtend = null;
        private List<KeyValuePair<String, String>> dataCboCQTCapCuc = null;
        private List<KeyValuePair<String, String>> dataCboCQTChiCuc = null;
        private List<KeyValuePair<String, String>> dataCboTinh = null;
        private List<KeyValuePair<String, String>> dataCboHuyen = null;
        private Dictionary<String, String> dataCboDADT = new Dictionary<string, string>();
        /// <summary>
        /// These four fields start as empty strings, not null.
        /// </summary>
        private string _maCQTCapCuc = "";
        private string _tenCQTCapCuc = "";
        private string _maCQTNoiNop = "";
        private string _tenCQTNoiNop = "";
        private string fullNameDataFileToKhaiChinh;

        private ComboBox cbbMaHSDADT;

        public frmHTKKPeriod(frmHTKKSystems _frmHTKKSystems, XmlNode _xmlNode, int _frmThemPhuLuc)
        {
            frmHTKKSystems = _frmHTKKSystems;
            // Both fields get the same reference here, so they point to one node until either one
            // is reassigned.
            xmlNode = _xmlNode;
            xmlNodeGoc = _xmlNode;
            // SetDataFile runs before InitializeComponent, so it runs before that call has set up
            // the designer's controls.
            SetDataFile();
            InitializeComponent();
            ControlInit(_xmlNode);
            FormInit();
        }
    }
}
