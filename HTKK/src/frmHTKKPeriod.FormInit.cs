using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    /// <summary>
    /// Khởi tạo màn hình chọn kỳ: the menu node is read into the form's settings (SetDataFile,
    /// ControlInit), the panels of its period layout are shown (FormInit), and once the dialog is
    /// on screen its lists are filled and its controls laid out (Load, Resize).
    /// </summary>
    public partial class frmHTKKPeriod : Form
    {
        // Mã tờ khai (Menu@ID)
        private string menuID = "";
        // Menu@PeriodType: "11" khi từ ngày - đến ngày được tính theo kỳ đã chọn
        private string periodTypeValue = "";

        private static string Attr(XmlNode node, string name)
        {
            return node == null || node.Attributes[name] == null ? "" : node.Attributes[name].Value;
        }

        /// <summary>
        /// Tờ khai chính và phụ lục của mẫu (xmlNode), read before the controls exist: the version,
        /// the data file of the first Sheet (the declaration itself) and the Sheet nodes after it,
        /// the appendices listed in axfpsPhuLuc (row i = elemList[i]).
        /// </summary>
        private void SetDataFile()
        {
            strVersionXML = Attr(xmlNode, "VersionXML");
            XmlNodeList sheets = xmlNode.SelectNodes("descendant::Sheet");
            strDataFileToKhaiChinh = sheets.Count > 0 ? Attr(sheets[0], "DataFile") : "";
            elemList = xmlNode.SelectNodes("descendant::Sheet[position()>1]");
        }

        /// <summary>
        /// Đọc thuộc tính của mẫu tờ khai: menuID, the period layout (Menu@KieuKy, "0" when none),
        /// the global settings the dialog and its checks read, and the business class whose period
        /// hooks the dialog calls. The control lists go to the business hooks (event_Leave).
        /// </summary>
        private void ControlInit(XmlNode node)
        {
            menuID = Attr(node, "ID");
            strKieuKy = Attr(node, "KieuKy");
            if (strKieuKy == "") strKieuKy = "0";
            periodTypeValue = Attr(node, "PeriodType");

            WinSettings.MenuID = menuID;
            WinSettings.xmlMenuNode = node;
            WinSettings.KieuKy = strKieuKy;
            WinSettings.TTPeriodInfo = new HTKKPeriodInfo();
            WinSettings.TTPeriodInfo.VersionXML = strVersionXML;
            WinSettings.ToKhaiInfo.VersionXML = strVersionXML;
            WinSettings.ToKhaiInfo.NopTheoTinhCQT = Attr(node, "NopTheoTinhCQT");
            WinSettings.InstanceClass = WinDoWorkEvent.GetInstance(Attr(node, "ClassName"));

            AddControls(this);
        }

        private void AddControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is CheckBox) listCheckBox.Add((CheckBox)c);
                else if (c is MaskedTextBox) listMaskedTextBox.Add((MaskedTextBox)c);
                else if (c is ComboBox) listComboBox.Add((ComboBox)c);
                else if (c is RadioButton) listRadioButton.Add((RadioButton)c);
                AddControls(c);
            }
        }

        /// <summary>
        /// Hiển thị theo kiểu kỳ (strKieuKy, the cases of GetPeriodInfo): which period kinds the
        /// form offers (month, quarter, year, occurrence, ...) with the first one chosen, the date
        /// boxes of the chosen kind, the first/supplementary choice, the appendix list and the
        /// options of some forms. The default period is the previous month (quarter) and its year,
        /// or the year the business class gives (GetDefaultYear).
        /// </summary>
        private void FormInit()
        {
            try
            {
                DateTime now = DateTime.Now;
                DateTime kyTruoc = now.AddMonths(-1);
                defaultDay = now.Day;
                defaultMonth = kyTruoc.Month;
                defaultYear = kyTruoc.Year;
                string namNghiepVu = WinDoWorkEvent.GetDefaultYear();
                if (!string.IsNullOrEmpty(namNghiepVu)) defaultYear = ConvertHelpers.ConvertToInt(namNghiepVu, defaultYear);

                mskDay.Text = defaultDay.ToString().PadLeft(2, '0');
                mskMonth.Text = defaultMonth.ToString().PadLeft(2, '0');
                mskYear.Text = defaultYear.ToString();
                cbbQuy.SelectedIndex = (defaultMonth - 1) / 3;
                cbbKy.SelectedIndex = defaultMonth <= 6 ? 0 : 1;
                mskTuNgay.Text = "01/01/" + defaultYear;
                mskDenNgay.Text = "31/12/" + defaultYear;
                mskTuThang.Text = "01/" + defaultYear;
                mskDenThang.Text = "12/" + defaultYear;
                mskNgayLapKHBS.Text = now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                OptChinhthuc.Checked = true;

                // Các kiểu kỳ của tờ khai; kiểu đầu tiên được chọn
                bool lanXB = false, thang = false, ky = false, quy = false, nam = false, tuThang = false, lanPS = false, tuQuy = false;
                CheckBox chon = null;
                switch (strKieuKy)
                {
                    case "5": case "6": case "19": case "20": case "27": case "31":
                        thang = quy = true; chon = chkTkhaiThang; break;
                    case "21":
                        lanPS = thang = quy = true; chon = chkTkhaiThang; break;
                    case "35":
                        lanPS = thang = quy = nam = true; chon = chkTkhaiThang; break;
                    case "42":
                        ky = thang = quy = nam = true; chon = chkTkhaiThang; break;
                    case "13":
                        lanPS = nam = true; chon = ckNam; break;
                    case "18": case "33":
                        lanPS = thang = true; chon = chkTkhaiThang; break;
                    case "9":
                        lanXB = thang = true; chon = chkTkhaiThang; break;
                    case "28": case "29":
                        nam = quy = true; chon = ckNam; break;
                    case "37":
                        ky = nam = true; chon = ckNam; break;
                    case "7":
                        ky = quy = true; chon = chkTKQuy; break;
                    case "39":
                        tuThang = tuQuy = true; chon = chkTuThangDenThang; break;
                }
                bool coKieuKy = chon != null;
                ShowDetailpnVT1_1CheckBox(lanXB, thang, ky, quy, nam, tuThang, lanPS, tuQuy);
                if (coKieuKy) chon.Checked = true;

                // Kỳ hoàn thuế (43, 44): kiểu kỳ chọn trong danh sách
                pnLoaiKyHoan.Visible = strKieuKy == "43" || strKieuKy == "44";
                if (pnLoaiKyHoan.Visible)
                {
                    Dictionary<string, string> kieuKy = new Dictionary<string, string>
                        { { "1", "Tháng" }, { "2", "Quý" }, { "3", "Từ tháng đến quý" }, { "4", "Từ quý đến tháng" }, { "5", "Năm" } };
                    cboKieuKy.DataSource = new BindingSource(kieuKy, null);
                    cboKieuKy.DisplayMember = "Value";
                    cboKieuKy.ValueMember = "Key";
                }

                ShowDetailpnVT1(coKieuKy, false, false, false, strKieuKy != "0");
                ShowPeriodPanels();
                ShowDetailpnVT1_4LanDauBoXung(false, true, false);
                ShowDetailpnVT2_PhuLucKeKhai(elemList.Count > 0);

                // Tùy chọn riêng của một số tờ khai
                pnThuHo.Visible = "~71~D4~Z3~".Contains("~" + menuID + "~");
                ShowDetailpnMst("~O1~O2~O3~O4~O5~P6~P1~X7~Y9~".Contains("~" + menuID + "~"));
                ShowDetailpnSoTb(menuID == "B8");
                ShowDetailpnMaHSDADT("~02~D2~99~U8~".Contains("~" + menuID + "~"));
                txtMaHSDNHT_DADT.Visible = menuID == "02";
                cbMaHSDNHT_DADT.Visible = menuID != "02";
                ShowDetailpnVonChuyenNhuong("~S5~Z3~U1~Y3~R6~".Contains("~" + menuID + "~"), false);
                ResetCQTTinhToEmpty(true, true, true, true);
                // Các ô của mẫu khác để dưới màn hình trong thiết kế, không dùng ở đây
                OptTKThang.Visible = OptTKLanPS.Visible = chkDauTho.Visible = chkKhiThien.Visible = chkCondensate.Visible = false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Ô nhập của kiểu kỳ đang chọn: occurrence = day, month, year; month = month, year;
        /// quarter = quarter, year; year = year; period (kỳ) = half year, or from/to date for 37 and
        /// 42; from month to month (quarter) = the two months. Layouts without a choice of kind take
        /// the boxes their case of GetPeriodInfo reads.
        /// </summary>
        private void ShowPeriodPanels()
        {
            bool ngay = false, thang = false, ky = false, quy = false, nam = false, lanXB = false, tuNgay = false, tuThang = false;
            if (chkTKLanPS.Checked || chkTKhaiLanXB.Checked) { ngay = thang = nam = true; lanXB = chkTKhaiLanXB.Checked; }
            else if (chkTkhaiThang.Checked) thang = nam = true;
            else if (chkTKQuy.Checked) quy = nam = true;
            else if (ckNam.Checked) nam = true;
            else if (chkTKKy.Checked)
            {
                if (strKieuKy == "37" || strKieuKy == "42") tuNgay = true;
                else ky = nam = true;
            }
            else if (chkTuThangDenThang.Checked || chkTuQuyDenQuy.Checked) tuThang = true;
            else
            {
                switch (strKieuKy)
                {
                    case "10": case "11": case "24": case "36": nam = true; break;
                    case "12": case "25": case "34": nam = tuThang = true; break;
                    case "22": case "26": nam = tuNgay = true; break;
                    case "8": ngay = thang = nam = true; break;
                    case "14": case "30": quy = nam = true; break;
                    case "15": case "32": case "38": quy = nam = tuNgay = true; break;
                    case "17": thang = nam = true; break;
                    case "43": case "44": tuThang = true; break;
                }
            }
            if (strKieuKy == "7" || strKieuKy == "20" || periodTypeValue == "11") tuNgay = true;
            if (strKieuKy == "28") tuThang = true;
            if ("~L9~I1~I2~G3~M4~R9~P1~P6~X7~Y9~".Contains("~" + menuID + "~")) lanXB = true;

            ShowDetailpnVT1_2NgayThangQuyNam(ngay, thang, ky, quy, nam);
            ShowDetailpnVT1_3TuNgayDenNgay(lanXB, tuNgay, tuNgay, tuThang, tuThang);
            pnVT1_2NgayThangQuyNam.Visible = ngay || thang || ky || quy || nam;
            pnVT1_3TuNgayDenNgay.Visible = lanXB || tuNgay || tuThang;
        }

        private void frmHTKKPeriod_Load(object sender, EventArgs e)
        {
            try
            {
                // Nơi nộp: theo tỉnh (1), theo cơ quan thuế (2), theo tỉnh, xã và cơ quan thuế (3)
                string kieuNop = WinSettings.ToKhaiInfo.NopTheoTinhCQT;
                if (kieuNop == "1") ShowDetailpnTinhCQT(true, false, true, true, kieuNop);
                else if (kieuNop == "2") ShowDetailpnTinhCQT(false, false, true, true, kieuNop);
                else if (kieuNop == "3") ShowDetailpnTinhCQT(true, true, true, true, kieuNop);

                getTTDuAnDT();
                loadDMNN_01GTGT();
                GetPeriodInfo(WinSettings.TTPeriodInfo);
                UpdatePeriodByVerSion();
                if (pnVT2_PhuLucKeKhai.Visible) LoadPhuLucSpread();
                checkSuDungLoaiToKhai();
                SetPeriodCustom();
                Resize();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void frmHTKKPeriod_Shown(object sender, EventArgs e)
        {
            foreach (Control c in new Control[] { mskDay, mskMonth, cbbQuy, cbbKy, mskYear, mskTuNgay, mskTuThang, btnDongY })
            {
                if (c.Visible)
                {
                    c.Focus();
                    break;
                }
            }
        }

        private void Close_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sắp xếp lại màn hình: the period kinds in rows of numberColCheckBox, the date boxes side
        /// by side, the shown panels one under another in pnVT1, then the appendix list and the
        /// buttons, and the dialog sized to them.
        /// </summary>
        private new void Resize()
        {
            try
            {
                int y = 3;
                List<Control> kieuKy = new Control[] { chkTKhaiLanXB, chkTkhaiThang, chkTKKy, chkTKQuy, ckNam, chkTuThangDenThang, chkTKLanPS, chkTuQuyDenQuy, chkToChucKhaiThay }
                    .Where(c => c.Parent == pnVT1_1CheckBox && c.Visible).ToList();
                int colWidth = kieuKy.Count == 0 ? 0 : kieuKy.Max(c => c.Width) + ctrPadR;
                for (int i = 0; i < kieuKy.Count; i++)
                    kieuKy[i].Location = new Point(ckbPadL + i % numberColCheckBox * colWidth, y + i / numberColCheckBox * (kieuKy[i].Height + ckbPadL));
                if (kieuKy.Count > 0)
                    pnVT1_1CheckBox.Size = new Size(ckbPadL + Math.Min(kieuKy.Count, numberColCheckBox) * colWidth, y + (kieuKy.Count + numberColCheckBox - 1) / numberColCheckBox * (kieuKy[0].Height + ckbPadL));

                LayRow(pnVT1_2NgayThangQuyNam, pnNgay, pnThang, pnKy, pnQuy, pnNam);
                LayRow(pnVT1_3TuNgayDenNgay, pnLanXuatBan, pnTuNgay, pnDenNgay, pnTuThang, pnDenThang);

                y = 0;
                foreach (Control c in new Control[] { pnQuyetToan_LienTuc, pnRDLanDauBoXung, pnNgayLap })
                {
                    if (!c.Visible) continue;
                    c.Location = new Point(c.Left, y);
                    y += c.Height + 2;
                }
                pnVT1_4LanDauBoXung.Height = y;

                y = 3;
                widthPeriod = 0;
                foreach (Control c in new Control[] { pnKhaiTheoPLuatDanSuThue, pnVT1_1CheckBox, pnMSTCaNhanToChuc, pnChuyenNhuong, pnLoaiKyHoan,
                    pnVT1_2NgayThangQuyNam, pnVT1_3TuNgayDenNgay, pnRDLanDauBoXung1, pnVT1_4LanDauBoXung, pnTinhCQT, pnVT1_5DanhMucNghe,
                    pnMaHSDNHT, pnThuHo, pnMst, pnLoaiTien, pnThongBao, pnTruongHopQT })
                {
                    if (!c.Visible) continue;
                    c.Location = new Point(2, y);
                    y += c.Height + ckbPadL;
                    widthPeriod = Math.Max(widthPeriod, c.Right);
                }
                widthPeriod = Math.Max(widthPeriod, pnVT3Button.Width + 4);
                pnVT1.Bounds = new Rectangle(0, 3, widthPeriod + 4, y > 3 ? y : 0);

                y = pnVT1.Bottom + ckbPadL;
                if (pnVT2_PhuLucKeKhai.Visible)
                {
                    pnVT2_PhuLucKeKhai.Location = new Point(4, y);
                    y = pnVT2_PhuLucKeKhai.Bottom + ckbPadL;
                }
                pnVT3Button.Location = new Point(4, y);
                f.Size = new Size(pnVT1.Width + 4, pnVT3Button.Bottom + ckbPadL);
                if (Dock == DockStyle.None) ClientSize = new Size(f.Right + ctrPadR, f.Bottom + ctrPadR);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void LayRow(Panel row, params Control[] items)
        {
            int x = 2;
            foreach (Control c in items)
            {
                if (!c.Visible) continue;
                c.Location = new Point(x, c.Top);
                x += c.Width + ckbPadL;
            }
            row.Width = Math.Max(x, 2);
        }

        /// <summary>
        /// Danh sách phụ lục: one row per appendix Sheet (row i = elemList[i]), a box to tick and
        /// its name. The appendices already declared for the period on screen are ticked
        /// (WinSettings.DicSheet, GetPhuLucDaKeKhai), then the business class may adjust the list
        /// (its LoadPhuLucSpread hook).
        /// </summary>
        private void LoadPhuLucSpread()
        {
            try
            {
                SheetView sView = axfpsPhuLuc.Sheets[0];
                sView.RowHeader.Visible = false;
                sView.ColumnHeader.Visible = false;
                sView.ColumnCount = 2;
                sView.RowCount = elemList.Count;
                sView.Columns[0].Width = 24;
                sView.Columns[1].Width = axfpsPhuLuc.Width - 28 - SystemInformation.VerticalScrollBarWidth;
                sView.Columns[1].Locked = true;
                for (int i = 0; i < elemList.Count; i++)
                {
                    sView.Cells[i, 0].CellType = new CheckBoxCellType();
                    sView.Cells[i, 0].Locked = false;
                    sView.Cells[i, 1].Text = Attr(elemList[i], "SheetName");
                }
                axfpsPhuLuc.TabStripPolicy = TabStripPolicy.Never;
                axfpsPhuLuc.Height = Math.Max(1, Math.Min(elemList.Count, 6)) * 20 + SystemInformation.HorizontalScrollBarHeight + 4;
                pnVT2_PhuLucKeKhai.Height = axfpsPhuLuc.Bottom + ckbPadL;

                GetPeriodInfo(WinSettings.TTPeriodInfo);
                strFileNameExtend = WinFnProcess.GetDataFileNameExtend(WinSettings.TTPeriodInfo);
                WinSettings.DicSheet = WinFnProcess.GetPhuLucDaKeKhai(pnVT2_PhuLucKeKhai.Visible, strFileNameExtend);
                WinSpreadProcess.BindDataToPhuLucSpread(sView, elemList, chkChonPhuLucKeKhaiAll, null);
                WinDoWorkEvent.event_Leave(axfpsPhuLuc, listCheckBox, listMaskedTextBox, listComboBox, listRadioButton, "LoadPhuLucSpread");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Phiên bản tờ khai theo kỳ: when VersionToKhai.XML lists versions of the form, the one
        /// whose Validity holds the start of the period on screen becomes the form's node (else the
        /// node from the menu, xmlNodeGoc); its version is what the period's file names carry.
        /// </summary>
        private void UpdatePeriodByVerSion()
        {
            XmlNode node = xmlNodeGoc;
            try
            {
                if (File.Exists("VersionToKhai.XML"))
                {
                    HTKKPeriodInfo kyChon = new HTKKPeriodInfo();
                    GetPeriodInfo(kyChon);
                    DateTime dauKy = GeneralFunctions.GetNgayDauKyKeKhai(WinSettings.TTinChung, kyChon);
                    foreach (XmlNode version in WinDoWorkEvent.getMenuNode(menuID))
                    {
                        XmlNode validity = version.SelectSingleNode("Validity");
                        if (validity != null && ConvertHelpers.ConvertToDateTime(Attr(validity, "StartDate")) <= dauKy
                            && (Attr(validity, "EndDate") == "" || dauKy <= ConvertHelpers.ConvertToDateTime(Attr(validity, "EndDate"))))
                            node = version;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            try
            {
                if (node != xmlNode)
                {
                    xmlNode = node;
                    WinSettings.xmlMenuNode = node;
                    SetDataFile();
                    if (pnVT2_PhuLucKeKhai.Visible) LoadPhuLucSpread();
                }
                WinSettings.TTPeriodInfo.VersionXML = strVersionXML;
                WinSettings.ToKhaiInfo.VersionXML = strVersionXML;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Danh mục ngành nghề của tờ khai (Catalogue_DM_NNKD.xml, Item Value "mẫu###mã###tên",
        /// the lines of this form's data file) into cboNganhKD, keeping the choice; the panel shows
        /// only when the form has lines. S5 fills it by its transfer option (ChkLoDauKhi).
        /// </summary>
        private void loadDMNN_01GTGT()
        {
            try
            {
                if (menuID == "S5") return;
                Dictionary<string, string> data = new Dictionary<string, string>();
                string fileName = HTKKConfig.INTERFACE_INI + @"\Catalogue_DM_NNKD.xml";
                if (File.Exists(fileName))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(fileName);
                    foreach (XmlNode item in xmlDoc.GetElementsByTagName("Item"))
                    {
                        string[] val = Regex.Split(Attr(item, "Value"), "###");
                        if (val.Length >= 3 && val[0] == strDataFileToKhaiChinh && !data.ContainsKey(val[1]))
                            data.Add(val[1], val[2]);
                    }
                }
                if (data.Count > 0)
                {
                    object chon = cboNganhKD.SelectedValue;
                    cboNganhKD.DataSource = new BindingSource(data, null);
                    cboNganhKD.DisplayMember = "Value";
                    cboNganhKD.ValueMember = "Key";
                    if (chon != null && data.ContainsKey(chon.ToString())) cboNganhKD.SelectedValue = chon;
                }
                ShowDetailpnVT1_5DanhMucNghe(data.Count > 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
