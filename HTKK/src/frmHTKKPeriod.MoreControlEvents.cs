/*
 * Event handlers and helpers for the period-selection form. They react to the declaration-type,
 * revision-count, project-code, currency, date, ward and transferor controls by updating the
 * shared WinSettings.TTPeriodInfo and refilling dependent combo boxes and the appendix spread.
 * Much of the behaviour is switched by the current menu ID. Investment-project codes and appendix
 * lists come from XML files whose rows pack fields into one string separated by "###". Exceptions
 * in most handlers are logged through HTKKFile.Log rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.Runtime.InteropServices;
using FarPoint.Win.Spread;
using System.IO;
using TAX.HTKK.Utilities.Core;
using System.Text.RegularExpressions;
using TAX.HTKK.Business;
using Ionic.Zip;
using TAX.HTKK.ComputeHash;
using System.Reflection;
using System.Linq;

namespace HTKK
{
    public partial class frmHTKKPeriod : Form
    {
        public void checkSuDungLoaiToKhai()
        {
            // Substring test: any MenuID that occurs inside "N7~", such as "N7", switches the form
            // to the second revision panel layout.
            if ("N7~".IndexOf(WinSettings.MenuID) >= 0)
            {
                pnRDLanDauBoXung1.Visible = true; pnRDLanDauBoXung.Visible = false;
                // Places the panel one pixel below the top of pnQuyetToan_LienTuc and makes it two
                // pixels taller than pnNgayLap1.
                pnRDLanDauBoXung1.Location = new System.Drawing.Point(pnRDLanDauBoXung1.Location.X, pnQuyetToan_LienTuc.Location.Y + 1);
                pnRDLanDauBoXung1.Size = new System.Drawing.Size(pnRDLanDauBoXung1.Size.Width, pnNgayLap1.Size.Height + 2);
                cboLoaiToKhai.SelectedIndex = 0;

                // The extension is derived from the period info, so the appendix list and spread
                // are rebuilt in this order for the current settings.
                strFileNameExtend = WinFnProcess.GetDataFileNameExtend(WinSettings.TTPeriodInfo);
                WinSettings.DicSheet = WinFnProcess.GetPhuLucDaKeKhai(pnVT2_PhuLucKeKhai.Visible, strFileNameExtend);
                WinSpreadProcess.BindDataToPhuLucSpread(axfpsPhuLuc.Sheets[0], elemList, chkChonPhuLucKeKhaiAll, null);
            }
        }

        private void txtLan1_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // SoLan is stored before the extension is rebuilt, so the new revision count takes
                // part in choosing the appendix data file.
                WinSettings.TTPeriodInfo.SoLan = txtLan1.Text.Trim();

                strFileNameExtend = WinFnProcess.GetDataFileNameExtend(WinSettings.TTPeriodInfo);
                WinSettings.DicSheet = WinFnProcess.GetPhuLucDaKeKhai(pnVT2_PhuLucKeKhai.Visible, strFileNameExtend);
                WinSpreadProcess.BindDataToPhuLucSpread(axfpsPhuLuc.Sheets[0], elemList, chkChonPhuLucKeKhaiAll, null);
            }
            catch(Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        private void mskNgayLapKHBS1_TextChanged(object sender, EventArgs e)
        {
            WinSettings.TTPeriodInfo.NgayLapKHBS = mskNgayLapKHBS1.Text.Trim();
        }

        private void cboLoaiToKhai_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Swallows every typed character so the declaration type can only be picked from the
            // list.
            e.Handled = true;
        }

        private void mskTuThang_TextChanged(object sender, EventArgs e)
        {
            CheckNextDenThangTheoQuyetToan();
        }

        private void getTTDuAnDT()
        {  
            // Only menus D2 and 99 use the investment-project list; other menus return without
            // touching the combo.
            if(!(WinSettings.MenuID == "D2" || WinSettings.MenuID == "99")) return;
            // Cleared first so repeated calls do not keep codes from an earlier taxpayer or file.
            dataCboDADT.Clear();
            try
            {
                string masothue = WinSettings.HTKKHeaderInfo.mst;
                // The file is read from DATAFILES\<tax code>\DK_Ma_du_an_DT_100.xml for the
                // taxpayer in the header.
                string pathXML = HTKKConfig.DATAFILES + @"\" + masothue;
                string fileName = pathXML + "\\" + "DK_Ma_du_an_DT_100.xml";
                int MA_DAU_TU = HTKKFile.ColumnLettersToIndex("F");
                int MA_DU_AN = HTKKFile.ColumnLettersToIndex("I");

                if (File.Exists(fileName))
                {
                    XmlDataDocument xmlDoc = new XmlDataDocument();

                    using (FileStream fileStream = new FileStream(fileName, FileMode.Open, System.IO.FileAccess.Read))
                    {
                        xmlDoc.Load(fileStream);
                    }
                    XmlNodeList rowDatas = xmlDoc.GetElementsByTagName("RowData");

                    foreach (XmlNode rowData in rowDatas)
                    {
                        string rowContent = rowData.InnerText;
                        // For row text "a###123###b###Name", rowVal[1] is "123" and rowVal[3] is
                        // "Name"; rowVal[0] is the active flag.
                        string[] rowVal = Regex.Split(rowContent, "###");
                        bool state = ConvertHelpers.ConvertToBool(rowVal[0]);
                        string maDuAn = rowVal[1];
                        string tenDuAn = rowVal[3];
                        // Only rows whose flag converts to true are kept, and the first row wins
                        // when a code repeats.
                        if (!dataCboDADT.ContainsKey(maDuAn) && state)
                            dataCboDADT.Add(maDuAn, tenDuAn);
                    }
                }

                // With no file the combo is bound to an empty list; Text and the label are reset
                // so no project appears selected.
                cbMaHSDNHT_DADT.DataSource = dataCboDADT.Keys.ToList();
                cbMaHSDNHT_DADT.Text = "";
                lblChuDADT.Text = "Tên dự án đầu tư: ";
            }
            catch(Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Scans the same project file for the first row whose field 1 equals maDADT exactly and
        /// returns field 18 of that row. Returns "" when the file is absent, no row matches, or any
        /// exception is logged.
        /// </summary>
        private string getMaCQTQuanLyDADT(string maDADT)
        {
            try
            {
                string masothue = WinSettings.HTKKHeaderInfo.mst;
                string pathXML = HTKKConfig.DATAFILES + @"\" + masothue;
                string fileName = pathXML + "\\" + "DK_Ma_du_an_DT_100.xml";
                string maCQT = "";

                if (File.Exists(fileName))
                {
                    XmlDataDocument xmlDoc = new XmlDataDocument();

                    using (FileStream fileStream = new FileStream(fileName, FileMode.Open, System.IO.FileAccess.Read))
                    {
                        xmlDoc.Load(fileStream);
                    }
                    XmlNodeList rowDatas = xmlDoc.GetElementsByTagName("RowData");

                    foreach (XmlNode rowData in rowDatas)
                    {
                        string rowContent = rowData.InnerText;
                        string[] rowVal = Regex.Split(rowContent, "###");
                        bool state = ConvertHelpers.ConvertToBool(rowVal[0]);
                        string MaDA = rowVal[1];
                        if (MaDA.Equals(maDADT))
                        {
                            maCQT = rowVal[18];
                            break;
                        }
                    }
                }

                return maCQT;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                return "";
            }

        }
        private void cbMaHSDNHT_DADT_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                string maDA = "";
                // Non-empty text is normalised: a value that converts to 0 is cleared, otherwise
                // it is replaced by the string form of its numeric value, so the lookup below uses
                // the same form as the dictionary keys.
                if (!cbMaHSDNHT_DADT.Text.Equals(""))
                {
                    if(ConvertHelpers.ConvertToDouble(cbMaHSDNHT_DADT.Text) == 0)
                    {
                        cbMaHSDNHT_DADT.Text = "";
                    }
                    else
                        cbMaHSDNHT_DADT.Text = ConvertHelpers.ConvertToString(ConvertHelpers.ConvertToDouble(cbMaHSDNHT_DADT.Text)); ;
                }
                // The name is shown only when the normalised code is a key loaded by getTTDuAnDT;
                // otherwise the label keeps just its prefix.
                lblChuDADT.Text = "Tên dự án đầu tư: " + (dataCboDADT.ContainsKey(cbMaHSDNHT_DADT.Text)? dataCboDADT[cbMaHSDNHT_DADT.Text] : "");
               
                // Substring test against "U8~"; for that menu the chosen project code is also
                // stored in LanXuatBan.
                if ("U8~".Contains(WinSettings.MenuID))
                {
                    WinSettings.TTPeriodInfo.LanXuatBan = cbMaHSDNHT_DADT.Text;
                }
            }
            catch(Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        private void cbMaHSDNHT_DADT_KeyDown(object sender, KeyEventArgs e)
        {
            // Marks key events as handled so the project code is meant to come from the list.
            e.Handled = true;
        }

        private void txtMst_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Menus P6, P1, X7 and Y9 accept any character in the tax-code box; every other menu
            // allows only digits and control keys such as Backspace.
            if (menuID == "P6" || menuID == "P1" || menuID == "X7" || menuID.Equals("Y9")) return;
            if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }
        private void cboLoaiTien_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        private void cboLoaiTien_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (pnLoaiTien.Visible)
                {
                    // The appendix spread is reloaded only when the chosen unit differs from the
                    // one already stored, so reselecting the same unit does nothing.
                    if (!cboLoaiTien.SelectedValue.Equals(WinSettings.TTPeriodInfo.DonViTinhMa))
                    {
                        LoadPhuLucSpread();
                    }
                }
            }
            catch(Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        private void mskNgayTb_Leave(object sender, EventArgs e)
        {
            try
            {
                // Slashes and underscores are the mask's separators and placeholders; an untouched
                // mask strips to nothing and is left as is, anything else is reformatted.
                if (!HTKKFormater.isNullString(mskNgayTb.Text.Replace("/", "").Replace("_","")))
                {
                    string formated = HTKKFormater.FormatDdmmyyyy(mskNgayTb.Text);
                    mskNgayTb.Text = formated;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        private void cboXa_SelectedIndexChanged(object sender, EventArgs e)
        {
            string tenTinh = cboTinh.Text.Trim();
            string tenXa = cboXa.Text.Trim();
            // The placeholder entry clears the dependent tax-office selections and records no
            // ward.
            if (tenXa == "Chọn phường xã")
            {
                ResetCQTTinhToEmpty(false, true, true, true);
                return;
            }

            // Looks up the province by its displayed name; an unmatched name yields a default pair
            // whose Value is passed on unchanged.
            var tinh = HTKKWinDictionaryDiaDanh.dicTinhTPMoi.FirstOrDefault(tg => tg.Key == tenTinh);
            string maXa = HTKKWinDictionaryDiaDanh.getMaPhuongXaMoi(tenXa, tinh.Value);
            // An empty ward code leaves TTPeriodInfo and the tax-office combos untouched.
            if (!string.IsNullOrEmpty(maXa))
            {
                WinSettings.TTPeriodInfo.MaXa = maXa;
                WinSettings.TTPeriodInfo.TenXa = tenXa;

                ResetCQTTinhToEmpty(false, false, true, true);

                //Chỉ load CQT từ địa bàn người dùng chọn
                //Cqt cấp cục
                cboCQTCuc.DataSource = GeneralFunctions.loadCqtCapCucTheoDiaBanXa(maXa).Values.ToList();
                //Cqt cấp Chi cục
                cboCQTChiCuc.DataSource = GeneralFunctions.loadCqtCapChiCucTheoDiaBanXa(maXa).Values.ToList();

                if (menuID == "Y7")
                {
                    // For Y7 the managing office is the entry whose MoTa equals the upper-cased
                    // province name; its parent is found by keeping the first three characters of
                    // its code and appending "00", so "ABC12" looks up "ABC00".
                    var CQTQuanLy = HTKKWinDictionaryDiaDanh._cqtDiaBan.Find(delegate (CQTDiaBan tg) { return tg.MoTa == tenTinh.ToUpper();});
                    string maCuc = CQTQuanLy.MaCQT.Substring(0, 3) + "00";
                    var maChiCuc = HTKKWinDictionaryDiaDanh._cqtDiaBan.Find(tg => tg.MaCQT == maCuc);
                    cboCQTCuc.Text = maChiCuc.TenCQT;
                    cboCQTChiCuc.Text = CQTQuanLy.TenCQT;
                }
            }
        }

        /// <summary>
        /// Passing true enables all four location and tax-office combos; false disables them.
        /// </summary>
        private void lockTinhXaCqt(bool isLock)
        {
            cboTinh.Enabled = isLock;
            cboXa.Enabled = isLock;
            cboCQTCuc.Enabled = isLock;
            cboCQTChiCuc.Enabled = isLock;
        }
        //lò đầu khí
        private void ChkLoDauKhi(object sender, EventArgs e)
        {
            try
            {
                // Only menu S5 uses this, and only when the sender is a checkbox that has just
                // become checked.
                if (menuID != "S5") return;
                var check = sender as CheckBox;

                if (check == null || !check.Checked) return;


                // Keeps the two transferor checkboxes mutually exclusive by unchecking the other
                // one, which raises its own CheckedChanged.
                if (check.Name == chkToChucCaNhanChuyenNhuong.Name)
                {
                    if (chkDoanhNghiepChuyenNhuong.Checked) chkDoanhNghiepChuyenNhuong.Checked = false;
                }
                else if (check.Name == chkDoanhNghiepChuyenNhuong.Name)
                {
                    if (chkToChucCaNhanChuyenNhuong.Checked) chkToChucCaNhanChuyenNhuong.Checked = false;
                }

                Dictionary<string, string> data = new Dictionary<string, string>();
                string fileName = HTKKConfig.INTERFACE_INI + @"\Catalogue_DM_NNKD.xml";
                if (File.Exists(fileName))
                {
                    XmlDataDocument xmlDoc = new XmlDataDocument();
                    using (FileStream fileStream = new FileStream(fileName, FileMode.Open, System.IO.FileAccess.Read))
                    {
                        xmlDoc.Load(fileStream);
                    }
                    XmlNodeList rowDatas = xmlDoc.GetElementsByTagName("Item");
                    // The checked transferor type selects which parent codes are kept from the
                    // catalogue: "1" to "6" for organisations and individuals, "7" to "9"
                    // otherwise.
                    List<string> dsParent = chkToChucCaNhanChuyenNhuong.Checked
                                                    ? new List<string>() {"1", "2", "3", "4", "5", "6"}
                                                    : new List<string>() { "7", "8", "9" };
                    foreach (XmlNode rowData in rowDatas)
                    {
                        if (rowData.Attributes["Value"] != null)
                        {
                            string rowContent = rowData.Attributes["Value"].Value;
                            string[] rowVal = Regex.Split(rowContent, "###");
                            // Entries with fewer than three fields are skipped; field 1 is the
                            // parent code used as key and field 2 the displayed text, first
                            // occurrence kept.
                            if (rowVal.Length < 3) continue;
                            if (dsParent.Contains(rowVal[1]))
                            {
                                if (!data.ContainsKey(rowVal[1])) data.Add(rowVal[1], rowVal[2]);
                            }
                        }
                    }
                }

                // With no matching entries the business-line combo keeps its previous list;
                // otherwise it is rebound and the first entry selected.
                if (data != null && data.Count > 0)
                {
                    cboNganhKD.DataSource = new BindingSource(data, null);
                    cboNganhKD.DisplayMember = "Value";
                    cboNganhKD.ValueMember = "Key";
                    cboNganhKD.Refresh();
                    cboNganhKD.SelectedIndex = 0;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        private void chkToChucCaNhanChuyenNhuong_CheckedChanged(object sender, EventArgs e)
        {
            // For Z3 the first cell of the appendix sheet is cleared in every case and locked only
            // while organisations/individuals is checked and enterprise is not.
            if (menuID == "Z3")
            {
                SheetView sheetPhuLuc = axfpsPhuLuc.Sheets[0];
                if (chkToChucCaNhanChuyenNhuong.Checked && !chkDoanhNghiepChuyenNhuong.Checked)
                {
                    sheetPhuLuc.Cells[0, 0].Value = false;
                    sheetPhuLuc.Cells[0, 0].Locked = true;
                }
                else
                {
                    sheetPhuLuc.Cells[0, 0].Value = false;
                    sheetPhuLuc.Cells[0, 0].Locked = false;
                }
            }
            else
            {
                // Outside Z3, checking this box unchecks the enterprise box, and S5 then reloads
                // the business-line list.
                if (chkToChucCaNhanChuyenNhuong.Checked)
                {
                    chkDoanhNghiepChuyenNhuong.Checked = false;
                }
                if (WinSettings.MenuID == "S5")
                {
                    ChkLoDauKhi(sender,e);
                }
            }
        }

        private void chkDoanhNghiepChuyenNhuong_CheckedChanged(object sender, EventArgs e)
        {
            // Same rule as the other transferor handler; the lock depends on both boxes, so the
            // result is identical whichever box raised the event.
            if (menuID == "Z3")
            {
                SheetView sheetPhuLuc = axfpsPhuLuc.Sheets[0];
                if (chkToChucCaNhanChuyenNhuong.Checked && !chkDoanhNghiepChuyenNhuong.Checked)
                {
                    sheetPhuLuc.Cells[0, 0].Value = false;
                    sheetPhuLuc.Cells[0, 0].Locked = true;
                }
                else
                {
                    sheetPhuLuc.Cells[0, 0].Value = false;
                    sheetPhuLuc.Cells[0, 0].Locked = false;
                }
            }
            else
            {
                // Outside Z3, checking this box unchecks the organisations/individuals box before
                // S5 reloads the business-line list.
                if (chkDoanhNghiepChuyenNhuong.Checked)
                {
                    chkToChucCaNhanChuyenNhuong.Checked = false;
                }
                if (WinSettings.MenuID == "S5")
                {
                    ChkLoDauKhi(sender, e);
                }
            }
        }

    }
}
