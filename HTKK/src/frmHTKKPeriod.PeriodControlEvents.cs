using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;

namespace HTKK
{
    /// <summary>
    /// Sự kiện của màn hình chọn kỳ: the period kinds and options chosen, the appendix list, the
    /// place and tax office of filing, and the boxes whose change reloads the appendices already
    /// declared for the period.
    /// </summary>
    public partial class frmHTKKPeriod : Form
    {
        // Kiểu kỳ (tháng, quý, năm, lần phát sinh ...) và các lựa chọn khác: chọn một trong nhóm
        private void CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                CheckBox chk = sender as CheckBox;
                if (chk == null) return;
                ResetpnVT1_1CheckBox(chk.Name, chk.Checked, chk.Parent as Panel);
                if (chk.Parent != pnVT1_1CheckBox || !chk.Checked) return;
                ShowPeriodPanels();
                if (!Visible) return;
                Resize();
                UpdatePeriodByVerSion();
                if (pnVT2_PhuLucKeKhai.Visible) LoadPhuLucSpread();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void OptChinhthuc_CheckedChanged(object sender, EventArgs e)
        {
            if (!OptChinhthuc.Checked) return;
            pnLan.Visible = false;
            pnNgayLap.Visible = false;
            if (!Visible) return;
            Resize();
            if (pnVT2_PhuLucKeKhai.Visible) LoadPhuLucSpread();
        }

        // Tờ khai bổ sung: lần bổ sung (1 khi chưa nhập) và ngày lập KHBS
        private void OptBosung_CheckedChanged(object sender, EventArgs e)
        {
            if (!OptBosung.Checked) return;
            pnLan.Visible = true;
            pnNgayLap.Visible = true;
            if (txtLan.Text.Trim().Length == 0) txtLan.Text = "1";
            if (!Visible) return;
            Resize();
            if (pnVT2_PhuLucKeKhai.Visible) LoadPhuLucSpread();
        }

        private void txtLan_TextChanged(object sender, EventArgs e)
        {
            WinSettings.TTPeriodInfo.SoLan = txtLan.Text.Trim();
        }

        private void txtLan_Leave(object sender, EventArgs e)
        {
            if (pnVT2_PhuLucKeKhai.Visible) LoadPhuLucSpread();
        }

        // Chỉ nhập số
        private void txtLan_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar)) e.Handled = true;
        }

        private void txtLanXuatBan_TextChanged(object sender, EventArgs e)
        {
            WinSettings.TTPeriodInfo.LanXuatBan = txtLanXuatBan.Text.Trim();
        }

        private void txtLanXuatBan_Leave(object sender, EventArgs e)
        {
            if (pnVT2_PhuLucKeKhai.Visible) LoadPhuLucSpread();
        }

        private void txtLanXuatBan_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar)) e.Handled = true;
        }

        private void txtMaHSDNHT_DADT_TextChanged(object sender, EventArgs e)
        {
            WinSettings.TTPeriodInfo.MaHSDuAnDT = txtMaHSDNHT_DADT.Text.Trim();
        }

        private void txtMaHSDNHT_DADT_Leave(object sender, EventArgs e)
        {
            if (pnVT2_PhuLucKeKhai.Visible) LoadPhuLucSpread();
        }

        private void txtMaHSDNHT_DADT_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar)) e.Handled = true;
        }

        private void cbMaHSDNHT_DADT_TextChanged(object sender, EventArgs e)
        {
            lblChuDADT.Text = "Tên dự án đầu tư: " + (dataCboDADT.ContainsKey(cbMaHSDNHT_DADT.Text) ? dataCboDADT[cbMaHSDNHT_DADT.Text] : "");
        }

        // Các danh sách chỉ chọn, không gõ
        private void cbMaHSDNHT_DADT_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        private void label3_Click(object sender, EventArgs e)
        {
        }

        private void mskNgayPS_Leave(object sender, EventArgs e)
        {
            if (!HTKKFormater.isNullString(mskNgayPS.Text.Replace("/", "").Replace("_", "")))
                mskNgayPS.Text = HTKKFormater.FormatDdmmyyyy(mskNgayPS.Text);
        }

        // Cơ sở mới thành lập: nhập ngày thành lập
        private void chk_CoSoThanhLap_CheckedChanged(object sender, EventArgs e)
        {
            lbNgayPS.Visible = chk_CoSoThanhLap.Checked;
            mskNgayPS.Visible = chk_CoSoThanhLap.Checked;
        }

        // Thu hộ đổi tên tệp dữ liệu của kỳ
        private void chkThuHo_CheckedChanged(object sender, EventArgs e)
        {
            if (Visible && pnVT2_PhuLucKeKhai.Visible) LoadPhuLucSpread();
        }

        private void chkChonPhuLucKeKhaiAll_Click(object sender, EventArgs e)
        {
            axfpsPhuLucSetAllValues(chkChonPhuLucKeKhaiAll.Checked);
        }

        // Một phụ lục được đánh dấu: ô chọn tất cả theo danh sách
        private void axfpsPhuLuc_ButtonClicked(object sender, EditorNotifyEventArgs e)
        {
            SheetView sView = axfpsPhuLuc.Sheets[0];
            bool all = sView.RowCount > 0;
            for (int i = 0; i < sView.RowCount; i++)
                all = all && sView.Cells[i, 0].Value is bool && (bool)sView.Cells[i, 0].Value;
            chkChonPhuLucKeKhaiAll.Checked = all;
        }

        // Quý, kỳ nửa năm: các ngày theo kỳ được tính lại như khi rời ô năm
        private void cbbQuy_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!Visible) return;
            string quy = WinSettings.TTPeriodInfo.Quy;
            mskYear_Leave(sender, e);
            if (pnVT2_PhuLucKeKhai.Visible && !cbbQuy.Text.Equals(quy)) LoadPhuLucSpread();
        }

        private void cbbQuy_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        private void cbbKy_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!Visible) return;
            if (menuID == "X1" || menuID == "X2") thayDoiTuNgayDenNgayTheoKy();
            mskYear_Leave(sender, e);
            if (pnVT2_PhuLucKeKhai.Visible) LoadPhuLucSpread();
        }

        private void cbbKy_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        // Kiểu kỳ hoàn: năm (5) nhập từ năm - đến năm, các kiểu khác từ tháng - đến tháng
        private void cboKieuKy_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                bool theoNam = cboKieuKy.SelectedValue != null && cboKieuKy.SelectedValue.ToString() == "5";
                mskTuThang.Mask = mskDenThang.Mask = theoNam ? "0000" : "00/0000";
                lblTuThang.Text = theoNam ? "Từ năm" : "Từ tháng";
                lblDenThang.Text = theoNam ? "Đến năm" : "Đến tháng";
                if (Visible && pnVT2_PhuLucKeKhai.Visible) LoadPhuLucSpread();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void cboKieuKy_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        // Tờ khai lần đầu / thay thế (N7): lần và ngày lập của tờ khai thay thế
        private void cboLoaiToKhai_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                bool thayThe = cboLoaiToKhai.SelectedIndex == 1;
                pnLan1.Visible = thayThe;
                pnNgayLap1.Visible = thayThe;
                WinSettings.TTPeriodInfo.LoaiToKhai = thayThe ? "T" : "C";
                strFileNameExtend = WinFnProcess.GetDataFileNameExtend(WinSettings.TTPeriodInfo);
                WinSettings.DicSheet = WinFnProcess.GetPhuLucDaKeKhai(pnVT2_PhuLucKeKhai.Visible, strFileNameExtend);
                WinSpreadProcess.BindDataToPhuLucSpread(axfpsPhuLuc.Sheets[0], elemList, chkChonPhuLucKeKhaiAll, null);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void cboTruongHopQT_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckNextDenThangTheoQuyetToan();
        }

        private void cboTruongHopQT_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        // Không xóa lựa chọn của danh sách bằng phím Delete
        private void cboTruongHopQT_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete) e.Handled = true;
        }

        // Ngành nghề đổi tên tệp dữ liệu của kỳ
        private void cboNganhKD_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Visible && pnVT2_PhuLucKeKhai.Visible) LoadPhuLucSpread();
        }

        private void cboNganhKD_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        private void cboNganhKD_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete) e.Handled = true;
        }

        /// <summary>
        /// Tỉnh nơi nộp: its code and name go to the period; with the ward shown (filing by ward),
        /// the wards of the province are listed and the tax offices wait for the ward.
        /// </summary>
        private void cboTinh_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                string tenTinh = cboTinh.Text.Trim();
                string maTinh = dataCboTinh == null ? null : dataCboTinh.FirstOrDefault(x => x.Key == tenTinh).Value;
                WinSettings.TTPeriodInfo.TenTinh = maTinh == null ? "" : tenTinh;
                WinSettings.TTPeriodInfo.MaTinh = maTinh ?? "";
                if (!cboXa.Visible) return;
                ResetCQTTinhToEmpty(false, true, true, true);
                if (maTinh == null) return;
                List<string> xa = new List<string> { "Chọn phường xã" };
                xa.AddRange(HTKKWinDictionaryDiaDanh.getDanhMucPhuongXaMoi(maTinh).Values);
                cboXa.DataSource = xa;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void cboTinh_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        private void cboTinh_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete) e.Handled = true;
        }

        /// <summary>
        /// Cục thuế: its code and name go to the period; unless the offices come from the ward,
        /// the offices under it are listed for the office of filing.
        /// </summary>
        private void cboCQTCuc_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                string ten = cboCQTCuc.Text.Trim();
                string ma;
                if (!HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.TryGetValue(ten, out ma)) ma = HTKKWinDictionaryDiaDanh.getMaCqtMoiByTenCqt(ten);
                WinSettings.TTPeriodInfo.maCQTCapCuc = ma;
                WinSettings.TTPeriodInfo.tenCQTCapCuc = ma == "" ? "" : ten;
                if (cboXa.Visible || ma == "") return;
                cboCQTChiCuc.DataSource = HTKKWinDictionaryDiaDanh.getCoQuanThueQuanLybyMaCoQuanThueCapCuc(ma).Values.ToList();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void cboCQTCuc_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        private void cboCQTCuc_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete) e.Handled = true;
        }

        // Cơ quan thuế nơi nộp: mã và tên vào kỳ; tên tệp dữ liệu mang mã này
        private void cboCQTChiCuc_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                string ten = cboCQTChiCuc.Text.Trim();
                string ma = HTKKWinDictionaryDiaDanh.getMaCoQuanThueQuanLy(WinSettings.TTPeriodInfo.maCQTCapCuc, ten);
                if (ma == "") ma = HTKKWinDictionaryDiaDanh.getMaCqtMoiByTenCqt(ten);
                WinSettings.TTPeriodInfo.maCQTQuanLy = ma;
                WinSettings.TTPeriodInfo.tenCQTQuanLy = ma == "" ? "" : ten;
                if (Visible && pnVT2_PhuLucKeKhai.Visible) LoadPhuLucSpread();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void cboCQTChiCuc_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        private void cboCQTChiCuc_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete) e.Handled = true;
        }

        /// <summary>
        /// Các cục thuế (tên → mã) for the list of provincial departments.
        /// </summary>
        private void getCQTCapCuc()
        {
            dataCboCQTCapCuc = HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.ToList();
            cboCQTCuc.DataSource = dataCboCQTCapCuc.Select(x => x.Key).ToList();
        }

        /// <summary>
        /// Nơi nộp mặc định: the taxpayer's department and office of filing (HTKKHeaderInfo), chosen
        /// in the lists and put in the period.
        /// </summary>
        private void defaultCQT()
        {
            _maCQTCapCuc = WinSettings.HTKKHeaderInfo.maCQTCapCuc ?? "";
            _tenCQTCapCuc = !string.IsNullOrEmpty(WinSettings.HTKKHeaderInfo.tenCQTCapCuc) ? WinSettings.HTKKHeaderInfo.tenCQTCapCuc
                : HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(_maCQTCapCuc, false);
            _maCQTNoiNop = WinSettings.HTKKHeaderInfo.maCQTNoiNop ?? "";
            _tenCQTNoiNop = !string.IsNullOrEmpty(WinSettings.HTKKHeaderInfo.tenCQTNoiNop) ? WinSettings.HTKKHeaderInfo.tenCQTNoiNop
                : HTKKWinDictionaryDiaDanh.GetTenCoQuanThueQuanLy(_maCQTNoiNop);
            cboCQTCuc.Text = _tenCQTCapCuc;
            cboCQTChiCuc.Text = _tenCQTNoiNop;
            WinSettings.TTPeriodInfo.maCQTCapCuc = _maCQTCapCuc;
            WinSettings.TTPeriodInfo.tenCQTCapCuc = _tenCQTCapCuc;
            WinSettings.TTPeriodInfo.maCQTQuanLy = _maCQTNoiNop;
            WinSettings.TTPeriodInfo.tenCQTQuanLy = _tenCQTNoiNop;
        }

        /// <summary>
        /// Xóa nơi nộp: the lists asked for (province, ward, department, office of filing) are
        /// emptied with their codes and names in the period.
        /// </summary>
        private void ResetCQTTinhToEmpty(bool tinh, bool xa, bool cqtCuc, bool cqtChiCuc)
        {
            if (tinh)
            {
                WinSettings.TTPeriodInfo.MaTinh = WinSettings.TTPeriodInfo.TenTinh = "";
                Empty(cboTinh);
            }
            if (xa)
            {
                WinSettings.TTPeriodInfo.MaXa = WinSettings.TTPeriodInfo.TenXa = "";
                Empty(cboXa);
            }
            if (cqtCuc)
            {
                WinSettings.TTPeriodInfo.maCQTCapCuc = WinSettings.TTPeriodInfo.tenCQTCapCuc = "";
                Empty(cboCQTCuc);
            }
            if (cqtChiCuc)
            {
                WinSettings.TTPeriodInfo.maCQTQuanLy = WinSettings.TTPeriodInfo.tenCQTQuanLy = "";
                Empty(cboCQTChiCuc);
            }
        }

        private static void Empty(ComboBox combo)
        {
            combo.DataSource = null;
            combo.Items.Clear();
            combo.Text = "";
        }
    }
}
