/*
 * Lays out the period-selection area of frmHTKKPeriod and keeps its date fields consistent. The
 * ShowDetail* helpers switch groups of checkboxes and panels on or off, then chain their positions
 * so each Location is computed from the control placed just before it. ShowDetailpnTinhCQT fills
 * the province combo and picks a layout by the typeNopCQT code; when NopTheoTinhCQT is "3" it
 * calls loadDefaultTinhCqtTheoDiaBan, which prefills province, ward and tax-office choices from
 * WinSettings.HTKKHeaderInfo and copies them into WinSettings.TTPeriodInfo. The day, month, year
 * and from-date Leave handlers pad or normalise their text and derive from/to dates and month
 * ranges from the period type. They compare the new text with the value saved in TTPeriodInfo to
 * decide whether to reload the appendix sheet, call UpdatePeriodByVerSion, and log exceptions
 * through HTKKFile.Log instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using System.Windows.Forms.VisualStyles;
using TAX.HTKK.Business;
using TAX.HTKK.ComputeHash;
using Ionic.Zip;
using System.Reflection;
using System.Data.OleDb;
using FarPoint.Win;
using System.Reflection.Emit;
using System.Management;

namespace HTKK
{
    #region Class frmHTKKPeriod
    public partial class frmHTKKPeriod : System.Windows.Forms.Form
    {
        #region hàm phụ
        /// <summary>
        /// Shows or hides each period-type checkbox and arranges the visible ones in one of three
        /// layouts. Each layout also sets numberColCheckBox to the column count chosen for it. Any
        /// exception is logged and swallowed, so a half-applied layout can remain on screen.
        /// </summary>
        void ShowDetailpnVT1_1CheckBox(bool chkTKhaiLanXBShow, bool chkTkhaiThangShow, bool chkTKKyShow, bool chkTKQuyShow, bool ckNamShow, bool chkTuThangDenThangShow, bool chkTKLanPSShow, bool chkTuQuyDenQuyShow)
        {
            try
            {
                chkTKhaiLanXB.Visible = chkTKhaiLanXBShow;
                chkTkhaiThang.Visible = chkTkhaiThangShow;
                chkTKKy.Visible = chkTKKyShow;
                chkTKQuy.Visible = chkTKQuyShow;
                ckNam.Visible = ckNamShow;
                chkTuThangDenThang.Visible = chkTuThangDenThangShow;
                chkTuQuyDenQuy.Visible = chkTuQuyDenQuyShow;
                chkTKLanPS.Visible = chkTKLanPSShow;

                // Year plus period, with every other box hidden: the year box takes the first
                // column's X, and the period box is placed just after it on the same row, giving a
                // two-column layout.
                if (chkTKhaiLanXBShow == false && chkTkhaiThangShow == false && ckNamShow == true && chkTKQuyShow == false && chkTKKyShow == true && chkTuThangDenThangShow == false && chkTKLanPSShow == false && chkTuQuyDenQuyShow == false)
                {
                    ckNam.Location = new Point(chkTKhaiLanXB.Location.X, ckNam.Location.Y);

                    chkTKKy.Location = new Point(ckNam.Location.X + 1, ckNam.Location.Y);
                    this.numberColCheckBox = 2;
                }
                else
                {
                    // Month, quarter, year and the arising-time box are all shown together, so
                    // they are laid out as two rows of two. Any other combination falls through to
                    // the single-row branch.
                    if (chkTkhaiThangShow == true && chkTKQuyShow == true && ckNamShow == true && chkTKLanPSShow == true)
                    {
                        this.numberColCheckBox = 2;
                        var pn = ckNam.Parent;
                        // Doubles the parent panel's current height to make room for the second
                        // row. The new height is based on the height at the moment of the call, so
                        // calling this branch again grows the panel again.
                        pn.Height = pn.Height * 2 + ctrPadR - 5;
                        ckNam.Location = new Point(chkTKhaiLanXB.Location.X, ckNam.Location.Y);
                        chkTKQuy.Location = new Point(ckNam.Location.X + 1, ckNam.Location.Y);
                        // The second row's Y is the year box's Y plus one checkbox height and the
                        // padding. The monthly and arising-time boxes share that row.
                        chkTkhaiThang.Location = new Point(ckNam.Location.X, ckNam.Location.Y + chkTkhaiThang.Height + ctrPadR - 3);
                        chkTKLanPS.Location = new Point(ckNam.Location.X + 1, ckNam.Location.Y + chkTkhaiThang.Height + ctrPadR - 3);

                        // For period kind "35", a third row is added below the monthly box: the
                        // panel grows by one more checkbox height, and chkToChucKhaiThay is moved
                        // into pnVT1_1CheckBox and shown.
                        if (strKieuKy == "35")
                        {
                            pnVT1_1CheckBox.Height = pn.Height + chkToChucKhaiThay.Height + ctrPadR - 5;
                            pnVT1_1CheckBox.Controls.Add(chkToChucKhaiThay);
                            chkToChucKhaiThay.Visible = true;
                            chkToChucKhaiThay.Location = new Point(ckNam.Location.X, chkTkhaiThang.Location.Y + chkToChucKhaiThay.Height + ctrPadR - 3);
                        }
                        // For period kind "42", the panel grows and chkToChucKhaiThay is added to
                        // it, but its Visible and Location are left as they were.
                        if (strKieuKy == "42")
                        {
                            pnVT1_1CheckBox.Height = pn.Height + chkToChucKhaiThay.Height + ctrPadR - 5;
                            pnVT1_1CheckBox.Controls.Add(chkToChucKhaiThay);
                        }
                    }
                    else
                    {
                        this.numberColCheckBox = 3;
                        // Every box gets the first box's Y. Each X is read from the box placed
                        // just before, so the assignment order below decides the left-to-right
                        // order.
                        var y = chkTKhaiLanXB.Location.Y;

                        chkTkhaiThang.Location = new Point(chkTKhaiLanXB.Location.X + 1, y);
                        chkTKKy.Location = new Point(chkTkhaiThang.Location.X + 1, y);
                        chkTKQuy.Location = new Point(chkTKKy.Location.X + 1, y);
                        ckNam.Location = new Point(chkTKQuy.Location.X + 1, y);
                        chkTuThangDenThang.Location = new Point(ckNam.Location.X + 1, y);
                        chkTKLanPS.Location = new Point(chkTuThangDenThang.Location.X + 1, y);
                        chkTuQuyDenQuy.Location = new Point(chkTKLanPS.Location.X + 1, y);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Shows the day/month/period/quarter/year input panels as requested and chains their X
        /// positions starting from pnNgay. Each panel keeps its own Y.
        /// </summary>
        void ShowDetailpnVT1_2NgayThangQuyNam(bool pnNgayShow, bool pnThangShow, bool pnKyShow, bool pnQuyShow, bool pnNamShow)
        {
            //begin 
            FormProcess.BeginControlUpdate(pnVT1_2NgayThangQuyNam);
            pnNam.Visible = pnNamShow;
            pnNgay.Visible = pnNgayShow;
            pnKy.Visible = pnKyShow;
            pnQuy.Visible = pnQuyShow;
            pnThang.Visible = pnThangShow;

            // Each X is taken from the panel placed on the previous line, so the month, period,
            // quarter and year panels must be placed in this order.
            pnThang.Location = new Point(pnNgay.Location.X + 1, pnThang.Location.Y);
            pnKy.Location = new Point(pnThang.Location.X + 1, pnKy.Location.Y);
            pnQuy.Location = new Point(pnKy.Location.X + 1, pnQuy.Location.Y);
            pnNam.Location = new Point(pnQuy.Location.X + 1, pnNam.Location.Y);
            // end 
            FormProcess.EndControlUpdate(pnVT1_2NgayThangQuyNam);
        }
        /// <summary>
        /// Same pattern for the issue-number and from/to date and month panels. Here the update
        /// bracket is taken on WinSettings.myHTKKSystems, not on the panel being changed.
        /// </summary>
        void ShowDetailpnVT1_3TuNgayDenNgay(bool pnLanXuatBanShow, bool pnTuNgayShow, bool pnDenNgayShow, bool pnTuThangShow, bool pnDenThangShow)
        {
            //begin 
            FormProcess.BeginControlUpdate(WinSettings.myHTKKSystems);
            pnLanXuatBan.Visible = pnLanXuatBanShow;
            pnTuNgay.Visible = pnTuNgayShow;
            pnDenNgay.Visible = pnDenNgayShow;
            pnTuThang.Visible = pnTuThangShow;
            pnDenThang.Visible = pnDenThangShow;

            // Chains X positions from pnLanXuatBan through pnTuNgay, pnDenNgay and pnTuThang to
            // pnDenThang. Each Y stays unchanged.
            pnTuNgay.Location = new Point(pnLanXuatBan.Location.X + 1, pnTuNgay.Location.Y);
            pnDenNgay.Location = new Point(pnTuNgay.Location.X + 1, pnDenNgay.Location.Y);
            pnTuThang.Location = new Point(pnDenNgay.Location.X + 1, pnTuThang.Location.Y);
            pnDenThang.Location = new Point(pnTuThang.Location.X + 1, pnDenThang.Location.Y);
            // end 
            FormProcess.EndControlUpdate(WinSettings.myHTKKSystems);
        }
        void ShowDetailpnVT1_5DanhMucNghe(bool pnVT1_5DanhMucNgheShow)
        {
            pnVT1_5DanhMucNghe.Visible = pnVT1_5DanhMucNgheShow;
        }
        void ShowDetailpnMst(bool pnMst)
        {
            this.pnMst.Visible = pnMst;
        }
        void ShowDetailpnLoaiTien(bool pnLoaiTien)
        {
            this.pnLoaiTien.Visible = pnLoaiTien;
        }
        void ShowDetailpnMaHSDADT(bool pnMaHSDADT)
        {
            this.pnMaHSDNHT.Visible = pnMaHSDADT;
        }
        void ShowDetailpnSoTb(bool pnSoTb)
        {
            this.pnThongBao.Visible = pnSoTb;
        }

        /// <summary>
        /// Sets the settlement, first/supplementary and creation-date panels, then restacks them
        /// vertically.
        /// </summary>
        void ShowDetailpnVT1_4LanDauBoXung(bool pnQuyetToan_LienTuc, bool pnRDLanDauBoXungShow, bool pnNgayLapShow)
        {
            this.pnQuyetToan_LienTuc.Visible = pnQuyetToan_LienTuc;

            // The first/supplementary radio panel is updated only when WinSettings.MenuID is not
            // found as a substring of "N7~". Otherwise it keeps its current visibility.
            if (("N7~".IndexOf(WinSettings.MenuID) < 0)) this.pnRDLanDauBoXung.Visible = pnRDLanDauBoXungShow;
            // For menu "47" or "K7", the settlement panel is forced visible at height 20 whatever
            // the argument says. Its two combos are shown and its two checkboxes hidden.
            if (menuID == "47" || menuID == "K7")
            {
                this.pnQuyetToan_LienTuc.Height = 20;
                this.pnQuyetToan_LienTuc.Visible = true;
                cbxCTDC.Visible = true;
                cbxLNDC.Visible = true;
                chkQTTungNam_HoatDongLienTuc.Visible = false;
                chkQTNamDau_KhongHoatDongLienTuc.Visible = false;
            }

            pnNgayLap.Visible = pnNgayLapShow;
            // Restacks vertically: the radio panel goes one pixel below the settlement panel's Y,
            // and the date panel one pixel below the radio panel. The order matters because each
            // line reads the Y set just before it.
            pnRDLanDauBoXung.Location = new System.Drawing.Point(pnRDLanDauBoXung.Location.X, this.pnQuyetToan_LienTuc.Location.Y + 1);
            pnNgayLap.Location = new System.Drawing.Point(pnNgayLap.Location.X, pnRDLanDauBoXung.Location.Y + 1);
        }
        /// <summary>
        /// Toggles the five top-level sub-panels of the first area independently. Their positions
        /// are left untouched.
        /// </summary>
        void ShowDetailpnVT1(bool pnVT1_1CheckBoxShow, bool pnVT1_2NgayThangQuyNamShow, bool pnVT1_3TuNgayDenNgayShow, bool pnVT1_5DanhMucNgheShow, bool pnVT1_4LanDauBoXungShow)
        {
            pnVT1_1CheckBox.Visible = pnVT1_1CheckBoxShow;
            pnVT1_2NgayThangQuyNam.Visible = pnVT1_2NgayThangQuyNamShow;
            pnVT1_3TuNgayDenNgay.Visible = pnVT1_3TuNgayDenNgayShow;
            pnVT1_5DanhMucNghe.Visible = pnVT1_5DanhMucNgheShow;
            pnVT1_4LanDauBoXung.Visible = pnVT1_4LanDauBoXungShow;
        }

        void ShowDetailpnVT2_PhuLucKeKhai(bool pnVT2_PhuLucKeKhaiShow)
        {
            pnVT2_PhuLucKeKhai.Visible = pnVT2_PhuLucKeKhaiShow;
            // The appendix panel is aligned to pnVT1's X and placed just under pnQuy's Y. The
            // button panel follows it, just under pnNam's Y.
            pnVT2_PhuLucKeKhai.Location = new System.Drawing.Point(pnVT1.Location.X, pnQuy.Location.Y + 1);
            pnVT3Button.Location = new System.Drawing.Point(pnVT2_PhuLucKeKhai.Location.X, pnNam.Location.Y + 1);
        }

        /// <summary>
        /// Controls the transfer panel. When both flags are false, the panel is hidden and both
        /// boxes are unchecked. Otherwise exactly one box ends up checked, the
        /// organisation/individual box winning when both flags are true, and both stay enabled.
        /// </summary>
        void ShowDetailpnVonChuyenNhuong(bool showChkToChucCaNhanChuyenNhuong, bool showChkDoanhNghiepChuyenNhuong)
        {
            if (showChkToChucCaNhanChuyenNhuong == false && showChkDoanhNghiepChuyenNhuong == false)
            {
                pnChuyenNhuong.Visible = false;
                chkToChucCaNhanChuyenNhuong.Checked = false;
                chkDoanhNghiepChuyenNhuong.Checked = false;
            }
            else
            {
                pnChuyenNhuong.Visible = true;
                if (showChkToChucCaNhanChuyenNhuong == true)
                {
                    chkToChucCaNhanChuyenNhuong.Checked = true;
                    chkToChucCaNhanChuyenNhuong.Enabled = true;
                    chkDoanhNghiepChuyenNhuong.Checked = false;
                    chkDoanhNghiepChuyenNhuong.Enabled = true;
                }
                else
                {
                    chkDoanhNghiepChuyenNhuong.Checked = true;
                    chkDoanhNghiepChuyenNhuong.Enabled = true;
                    chkToChucCaNhanChuyenNhuong.Checked = false;
                    chkToChucCaNhanChuyenNhuong.Enabled = true;
                }

                
                // Places the transfer panel above the date panel: its Y is the date panel's Y
                // minus that panel's height, plus the padding minus 3.
                pnChuyenNhuong.Location = new Point(pnVT1_2NgayThangQuyNam.Location.X, pnVT1_2NgayThangQuyNam.Location.Y - pnVT1_2NgayThangQuyNam.Height + ctrPadR - 3);
            }
        }

        /// <summary>
        /// Configures the province and tax-office selectors. It sets visibility, loads the
        /// tax-department list and its default, fills the province combo, optionally prefills from
        /// the header, then shrinks and rearranges panels by typeNopCQT before calling Resize.
        /// </summary>
        void ShowDetailpnTinhCQT(bool cboTinhShow, bool cboXaShow, bool cboCQTCucShow, bool cboCQTChiCucShow, string typeNopCQT)
        {
            try
            {
                // The container is shown only if the province or either tax-office combo is shown.
                // Asking for the ward combo alone leaves the container hidden.
                if (cboTinhShow || cboCQTCucShow || cboCQTChiCucShow)
                    this.pnTinhCQT.Visible = true;
                else
                    this.pnTinhCQT.Visible = false;
                this.cboTinh.Visible = cboTinhShow;
                this.lblTinh.Visible = cboTinhShow;
                this.panel1.Visible = cboXaShow;
                this.cboXa.Visible = cboXaShow;
                this.lblXa.Visible = cboXaShow;
                this.cboCQTCuc.Visible = cboCQTCucShow;
                this.lblCQTCuc.Visible = cboCQTCucShow;
                this.cboCQTChiCuc.Visible = cboCQTChiCucShow;
                this.lblCQTChiCuc.Visible = cboCQTChiCucShow;
                if (cboCQTCucShow || cboCQTChiCucShow)
                {
                    // The department list and its default are loaded before the province combo is
                    // filled, so they do not depend on the province choice.
                    getCQTCapCuc();
                    defaultCQT();
                }

                if (cboTinhShow)
                {
                    // The newer province dictionary is used only when the ward combo is shown and
                    // NopTheoTinhCQT is "3". In every other case the older dictionary is used.
                    var dicTinhCqtTheoDiaBan = cboXaShow && WinSettings.ToKhaiInfo.NopTheoTinhCQT == "3" ?
                        HTKKWinDictionaryDiaDanh.dicTinhTPMoi : HTKKWinDictionaryDiaDanh.dicTinhTP;
                    // dataCboTinh keeps the key/value pairs, while the combo itself receives only
                    // the keys.
                    dataCboTinh = new Dictionary<string, string>(dicTinhCqtTheoDiaBan).ToList();
                   
                    List<string> tinhListNew = new List<string>();
                    // A placeholder entry is put first, so the province names start at the combo's
                    // second item.
                    tinhListNew.Add("Chọn tỉnh");
                    tinhListNew.AddRange(new Dictionary<string, string>(dicTinhCqtTheoDiaBan).Keys.ToList());
                    cboTinh.DataSource = tinhListNew;
                }

                // Prefills province, ward and tax offices only for submission mode "3". This runs
                // after the province DataSource is set, so setting cboTinh.Text can select an
                // existing item.
                if (WinSettings.ToKhaiInfo.NopTheoTinhCQT == "3")
                {
                    loadDefaultTinhCqtTheoDiaBan();
                }
                if (typeNopCQT.Equals("2"))
                {
                    // Mode "2" moves the branch panel to where panel1 sits and the department
                    // panel to the province row. The container shrinks by the province and panel1
                    // heights plus 20.
                    this.pnCCT.Location = new System.Drawing.Point(this.panel1.Location.X, this.panel1.Location.Y + 2);
                    this.pnCQTCuc.Location = new System.Drawing.Point(this.pnTinh.Location.X, this.pnTinh.Location.Y);
                    // Each height change is relative to the current height, so every call shrinks
                    // pnTinhCQT again.
                    this.pnTinhCQT.Height = this.pnTinhCQT.Height - this.pnTinh.Height - this.panel1.Height - 20;
                }
                else if (typeNopCQT.Equals("1"))
                {
                    // Mode "1" puts the branch panel under the department panel and the department
                    // panel where panel1 is. Only the province row's height plus 20 is removed.
                    this.pnCCT.Location = new System.Drawing.Point(this.pnCQTCuc.Location.X, this.pnCQTCuc.Location.Y + 10);
                    this.pnCQTCuc.Location = new System.Drawing.Point(this.panel1.Location.X, this.panel1.Location.Y + 5);
                    this.pnTinhCQT.Height = this.pnTinhCQT.Height - this.pnTinh.Height - 20;
                }
                else
                {
                    // Any other mode keeps the current arrangement apart from nudging the
                    // department panel down 5 pixels and trimming 20 from the container.
                    this.pnCQTCuc.Location = new System.Drawing.Point(this.pnCQTCuc.Location.X, this.pnCQTCuc.Location.Y + 5);
                    this.pnTinhCQT.Height = this.pnTinhCQT.Height - 20;
                }
                // Called last so it runs after all the height and position changes above.
                Resize();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Prefills the location and tax-office selectors from the taxpayer header and mirrors them
        /// into WinSettings.TTPeriodInfo, so the chosen period carries the same codes and names.
        /// </summary>
        void loadDefaultTinhCqtTheoDiaBan()
        {
            //load lần đầu
            if (!string.IsNullOrEmpty(WinSettings.HTKKHeaderInfo.tenTinhNNT) && cboTinh.Visible)
            {
                // The ward list is loaded by province code, and both tax-office lists by ward
                // code. All three are loaded only when a province name exists and the province
                // combo is visible.
                cboTinh.Text = WinSettings.HTKKHeaderInfo.tenTinhNNT;
                var dicXa = HTKKWinDictionaryDiaDanh.getDanhMucPhuongXaMoi(WinSettings.HTKKHeaderInfo.maTinhNNT);
                cboXa.DataSource = dicXa.Values.ToList();
                cboCQTCuc.DataSource = GeneralFunctions.loadCqtCapCucTheoDiaBanXa(WinSettings.HTKKHeaderInfo.maXaPhuongNNT).Values.ToList();
                cboCQTChiCuc.DataSource = GeneralFunctions.loadCqtCapChiCucTheoDiaBanXa(WinSettings.HTKKHeaderInfo.maXaPhuongNNT).Values.ToList();
            }

            // These text assignments and the copies into TTPeriodInfo run even when the lists
            // above were not reloaded.
            cboXa.Text = WinSettings.HTKKHeaderInfo.tenXaPhuongNNT;
            
            cboCQTCuc.Text = WinSettings.HTKKHeaderInfo.tenCQTCapCuc;
            // The branch combo shows _tenCQTNoiNop rather than a header value. The same field and
            // _maCQTNoiNop are stored as the managing office below.
            cboCQTChiCuc.Text = _tenCQTNoiNop;
            
            WinSettings.TTPeriodInfo.TenTinh = WinSettings.HTKKHeaderInfo.tenTinhNNT;
            WinSettings.TTPeriodInfo.MaTinh = WinSettings.HTKKHeaderInfo.maTinhNNT;
            //
            WinSettings.TTPeriodInfo.TenXa = WinSettings.HTKKHeaderInfo.tenXaPhuongNNT;
            WinSettings.TTPeriodInfo.MaXa = WinSettings.HTKKHeaderInfo.maXaPhuongNNT;
            //
            WinSettings.TTPeriodInfo.tenCQTCapCuc = WinSettings.HTKKHeaderInfo.tenCQTCapCuc;
            WinSettings.TTPeriodInfo.maCQTCapCuc = WinSettings.HTKKHeaderInfo.maCQTCapCuc;

            WinSettings.TTPeriodInfo.tenCQTQuanLy = _tenCQTNoiNop;
            WinSettings.TTPeriodInfo.maCQTQuanLy = _maCQTNoiNop;

            //
            if (menuID == "Y7")
            {
                // For menu "Y7", the ward's record is looked up by ward code. Its department code
                // is the first three characters of the branch code followed by "00"; for example,
                // branch code "10105" gives "10100". If either lookup finds nothing, Find returns
                // null and the next member access throws.
                var diaBanChiCuc = TAX.HTKK.Utilities.Core.HTKKWinDictionaryDiaDanh._cqtDiaBan.Find(x => x.MaXa == WinSettings.HTKKHeaderInfo.maXaPhuongNNT);
                var maCuc = diaBanChiCuc.MaCQT.Substring(0, 3) + "00";
                var diaBanCuc = TAX.HTKK.Utilities.Core.HTKKWinDictionaryDiaDanh._cqtDiaBan.Find(x => x.MaCQT == maCuc);
                cboCQTCuc.Text = diaBanCuc.TenCQT;
                cboCQTChiCuc.Text = diaBanChiCuc.TenCQT;
            }
        }

        #endregion

        #region     Event
        /// <summary>
        /// Handles the settlement checkboxes. A sender that is not a CheckBox is replaced by a
        /// fresh unnamed, unchecked box, so ResetpnVT1_1CheckBox always receives a name and a
        /// state.
        /// </summary>
        private void CheckedQTChanged(object sender, EventArgs e)
        {
            try
            {
                CheckBox dat = new CheckBox();
                if (sender is CheckBox)
                    dat = (CheckBox)sender;
                ResetpnVT1_1CheckBox(dat.Name, dat.Checked, pnQuyetToan_LienTuc);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void chkChonPhuLucKeKhaiAll_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sets the first column of every unlocked row in the appendix sheet, then syncs the
        /// select-all box to the same value. Locked rows keep their value.
        /// </summary>
        private void axfpsPhuLucSetAllValues(bool value)
        {
            for (int i = 0; i < axfpsPhuLuc.Sheets[0].RowCount; i++)
            {
                if (axfpsPhuLuc.Sheets[0].Cells[i, 0].Locked == false)
                    axfpsPhuLuc.Sheets[0].Cells[i, 0].Value = value;
            }
            chkChonPhuLucKeKhaiAll.Checked = value;
        }

        /// <summary>
        /// Locks or unlocks the first column of every row. The select-all box is disabled while the
        /// rows are locked and enabled otherwise.
        /// </summary>
        private void axfpsPhuLucLockAllValues(bool value)
        {
            for (int i = 0; i < axfpsPhuLuc.Sheets[0].RowCount; i++)
            {
                axfpsPhuLuc.Sheets[0].Cells[i, 0].Locked = value;
            }
            chkChonPhuLucKeKhaiAll.Enabled = value == true ? false : true;
        }

        private void mskDay_Leave(object sender, EventArgs e)
        {
            try
            {
                // Pads single-digit input, so "5" becomes "05". This keeps the comparison with the
                // saved day value consistent.
                mskDay.Text = mskDay.Text.PadLeft(2, '0');
                //phuluc
                if ((pnVT2_PhuLucKeKhai.Visible) && (!mskDay.Text.Equals(WinSettings.TTPeriodInfo.Ngay)))
                {
                    LoadPhuLucSpread();
                }

                UpdatePeriodByVerSion();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void mskMonth_Leave(object sender, EventArgs e)
        {
            try
            {
                // An empty month skips all steps, including UpdatePeriodByVerSion.
                if (mskMonth.Text.Length > 0)
                {
                    // phu luc
                    if (pnVT2_PhuLucKeKhai.Visible == true)
                    {
                        // Both branches pad the month to two digits. In the visible-appendix
                        // branch the padding happens before the comparison, so "3" and a saved
                        // "03" count as equal.
                        mskMonth.Text = mskMonth.Text.PadLeft(2, '0');
                        if (!mskMonth.Text.Equals(WinSettings.TTPeriodInfo.Thang))
                        {
                            LoadPhuLucSpread();
                        }
                    }
                    else
                    {
                        mskMonth.Text = mskMonth.Text.PadLeft(2, '0');
                    }
                    // For period type "11" with the monthly box checked, the date range becomes
                    // the whole month. The end is the first of the next month minus one day; for
                    // month "02" and year "2024" this gives 01/02/2024 to 29/02/2024. int.Parse
                    // throws on a non-numeric year, and the catch then logs it and skips the steps
                    // below.
                    if (periodTypeValue.Equals("11"))
                    {
                        int year = int.Parse(mskYear.Text);
                        if (chkTkhaiThang.Checked)
                        {
                            int month = int.Parse(mskMonth.Text);
                            mskTuNgay.Text = "01/" + month.ToString().PadLeft(2, '0') + "/" + year.ToString();
                            DateTime date = new DateTime(year, month, 1).AddMonths(1);
                            date = date.AddDays(-1);
                            mskDenNgay.Text = date.ToString("dd/MM/yyyy");
                        }
                    }

                    // The related list is reloaded only when the month actually changed from the
                    // saved value.
                    if (!mskMonth.Text.Equals(WinSettings.TTPeriodInfo.Thang))
                    {
                        loadDMNN_01GTGT();
                    }

                    // Forwards the Leave to the shared handler with every control list and this
                    // handler's name as the tag.
                    WinDoWorkEvent.event_Leave(axfpsPhuLuc, listCheckBox, listMaskedTextBox, listComboBox, listRadioButton, "mskMonth_Leave");

                    UpdatePeriodByVerSion();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void Period_31()
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Recomputes every field that depends on the year: month ranges, from/to dates,
        /// quarter-based ranges, the appendix sheet and the enabled state of the project code
        /// fields. Later blocks can overwrite what earlier ones wrote, so their order decides the
        /// final values.
        /// </summary>
        private void mskYear_Leave(object sender, EventArgs e)
        {
            
            try
            {
                if (mskYear.Text.Length > 0)
                {
                    // The fiscal start is read as "day/month" text: it is split on '/' below, and
                    // the year is appended to it to form the from-date.
                    string NgayThangNamTaiChinh = WinSettings.HTKKHeaderInfo.NgayBatDauNamTaiChinh;
                    // A valid year is passed through DateUtils to parse and reformat it, which
                    // normalises the text.
                    if (TAX.HTKK.Utilities.Core.HTKKFormater.IsYear(mskYear.Text))
                    {
                        DateUtils date = new DateUtils();

                        DateTime dt = date.ToDate(mskYear.Text, "YYYY").Value;
                        mskYear.Text = date.ToString(dt, "YYYY");
                    }

                    //cot F - Quyet toan
                    if ("P8,P9,Q1,Q2,Q3".Contains(menuID))
                    {
                        axfpsPhuLucSetAllValues(true);                        
                    }

                    if (menuID.Equals("31"))
                    {
                        Period_31();
                    }

                    // For menu "28" with the year box checked, the month range is rewritten to
                    // 01..02 of the new year, but only when the year differs from the saved one.
                    if (menuID.Equals("28"))
                    {
                        //Kiểm tra họ chọn hiện thuế năm thì mới hiện tháng
                        if (ckNam.Checked)
                        {
                            if(!mskYear.Text.Equals(WinSettings.TTPeriodInfo.Nam))
                            {
                                mskTuThang.Text = "01/" + mskYear.Text;
                                mskDenThang.Text = "02/" + mskYear.Text;
                            }
                        }
                    }
                    else
                    {
                        // For the other menus, a yearly, non-quarterly period with both month
                        // boxes visible gets the full range 01..12.
                        if (ckNam.Checked && !chkTKQuy.Checked)
                        {
                            if (mskTuThang.Visible && mskDenThang.Visible)
                            {
                                mskTuThang.Text = "01/" + mskYear.Text;
                                mskDenThang.Text = "12/" + mskYear.Text;
                            }
                        }
                    }
                    // Date ranges are set only when both date boxes are visible and a fiscal start
                    // exists.
                    if(mskTuNgay.Visible==true && mskDenNgay.Visible==true)
                    {
                        if (!NgayThangNamTaiChinh.Equals(""))
                        {
                            // The listed menus use the fiscal year. The from-date is the fiscal
                            // start plus the year, and the to-date comes from NgayCuoiNamTaiChinh,
                            // called with the year, the fiscal month (namTC[1]) and the fiscal day
                            // (namTC[0]).
                            if ("03,78,58,53,54,A2,A5,A6,A7,B3,B4,C1,C2,C3,C4,C5,N8,X3".Contains(menuID) || ("N8,C6,C7,T5,H4,P8,P9,Q2,U3,U4,X4,Y4".Contains(menuID)) || ("U9".Equals(menuID)))
                            {
                                var namTC = NgayThangNamTaiChinh.Split('/');

                                mskTuNgay.Text = NgayThangNamTaiChinh + "/" + mskYear.Text;
                                var cDenNgay = new DateUtils();
                                mskDenNgay.Text = cDenNgay.ToString(GeneralFunctions.NgayCuoiNamTaiChinh(TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(mskYear.Text, 0), TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(namTC[1], 0), TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(namTC[0], 0)), "DDMMYYYY");
                            }
                            else if(strKieuKy.Equals("15"))
                            {
                                int ngayDauQuy, ngayCuoiQuy;
                                ngayDauQuy = TAX.HTKK.Business.GeneralFunctions.QuarterToFirstMonth(cbbQuy.SelectedIndex + 1);
                                ngayCuoiQuy = TAX.HTKK.Business.GeneralFunctions.QuarterToLastMonth(cbbQuy.SelectedIndex + 1);
                                var year = 0;
                                if(int.TryParse(mskYear.Text.Trim(), out year))
                                {
                                    var tungay = new DateTime(year, ngayDauQuy, 1);
                                    var denngay = new DateTime(year, ngayCuoiQuy, DateTime.DaysInMonth(year, ngayCuoiQuy));
                                    mskTuNgay.Text = tungay.ToString("dd/MM/yyyy");
                                    mskDenNgay.Text = denngay.ToString("dd/MM/yyyy");
                                }
                            }
                            else
                            {
                                // Every other case uses the calendar year, 01/01 to 31/12.
                                mskTuNgay.Text = "01/01/" + mskYear.Text;
                                mskDenNgay.Text = "31/12/" + mskYear.Text;
                            }
                        }
                    }
                    if(mskTuThang.Visible==true && mskDenThang.Visible == true)
                    {
                        // The month range is recomputed here whenever both boxes are visible. This
                        // overwrites the values set above: quarterly periods get the quarter's
                        // first and last months, and others get 01..12.
                        if(WinSettings.TTPeriodInfo.KieuKy.Equals("Q"))
                        {
                            mskTuThang.Text = TAX.HTKK.Business.GeneralFunctions.QuarterToFirstMonth(cbbQuy.SelectedIndex + 1).ToString().PadLeft(2, '0') + "/" + mskYear.Text;
                            mskDenThang.Text = TAX.HTKK.Business.GeneralFunctions.QuarterToLastMonth(cbbQuy.SelectedIndex + 1).ToString().PadLeft(2, '0') + "/" + mskYear.Text;
                        }
                        else
                        {
                            mskTuThang.Text = "01/" + mskYear.Text;
                            mskDenThang.Text = "12/" + mskYear.Text;
                        }
                    }


                    // Period type "11" recomputes the date range once more, overwriting the
                    // fiscal-year values above. The checks run in order: kind "38", then monthly,
                    // then the period box, with quarterly as the fallback.
                    if (periodTypeValue.Equals("11"))
                    {
                        int year = int.Parse(mskYear.Text);
                        if (strKieuKy == "38")
                        {
                            // Kind "38" hands both the quarter and the year to
                            // setQuyByNgayBatDauTC, but only when both parse to numbers greater
                            // than zero.
                            if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(cbbQuy.Text, 0) > 0 && TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(mskYear.Text, 0) > 0)
                                setQuyByNgayBatDauTC(TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(cbbQuy.Text, 0), TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(mskYear.Text, 0));
                        }
                        else if (chkTkhaiThang.Checked)
                        {
                            int month = int.Parse(mskMonth.Text);
                            mskTuNgay.Text = "01/" + month.ToString().PadLeft(2, '0') + "/" + year.ToString();
                            DateTime date = new DateTime(year, month, 1).AddMonths(1);
                            date = date.AddDays(-1);
                            mskDenNgay.Text = date.ToString("dd/MM/yyyy");
                        }
                        else if (chkTKKy.Checked)
                        {
                            // The period combo is handled only at SelectedIndex 0 (January to
                            // June, ending on the 30th) and SelectedIndex 1 (July to December,
                            // ending on the 31st). Any other index leaves the dates unchanged.
                            if (cbbKy.SelectedIndex == 1)
                            {
                                mskTuNgay.Text = "01/07" + (mskYear.Text);
                                mskDenNgay.Text = (DateTime.DaysInMonth((TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(mskYear.Text, 0)), 12)).ToString() + "/12/" + (mskYear.Text);
                            }
                            if (cbbKy.SelectedIndex == 0)
                            {
                                mskTuNgay.Text = "01/01" + (mskYear.Text);
                                mskDenNgay.Text = (DateTime.DaysInMonth((TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(mskYear.Text, 0)), 6)).ToString() + "/06/" + (mskYear.Text);
                            }
                        }
                        else
                        {

                            // Quarterly fallback: the quarter is parsed from the combo text with
                            // int.Parse, so empty text throws and the catch below logs it.
                            int quy = int.Parse(cbbQuy.Text);
                            var dateFrom = GeneralFunctions.GetNgayDauQuy(quy, year, 1, 1);
                            var dateTo = GeneralFunctions.GetNgayCuoiQuy(quy, year, 1, 1);

                            mskTuNgay.Text = dateFrom.ToString("dd/MM/yyyy");
                            mskDenNgay.Text = dateTo.ToString("dd/MM/yyyy");
                        }
                    }
                    // Menus "X1" and "X2" refresh the range by period, then realign it to the
                    // fiscal start when a quarter is shown and both the quarter and the year are
                    // positive.
                    if (menuID == "X1" || menuID == "X2")
                    {
                        thayDoiTuNgayDenNgayTheoKy();
                        if (cbbQuy.Visible && !string.IsNullOrEmpty(mskYear.Text) && TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(cbbQuy.Text, 0) > 0 && TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(mskYear.Text, 0) > 0)
                            setQuyByNgayBatDauTC(TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(cbbQuy.Text, 0), TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(mskYear.Text, 0));
                    }


                    //phu luc
                    if ((pnVT2_PhuLucKeKhai.Visible) && (!mskYear.Text.Equals(WinSettings.TTPeriodInfo.Nam)))
                    {
                        LoadPhuLucSpread();
                    }
                    // SetPeriodCustom runs before UpdatePeriodByVerSion. The related list is
                    // reloaded afterwards, and only when the year changed from the saved value.
                    SetPeriodCustom();
                    UpdatePeriodByVerSion();
                    if (!mskYear.Text.Equals(WinSettings.TTPeriodInfo.Nam))
                    {
                        loadDMNN_01GTGT();
                    }

                    // Years below 2021, including text that ConvertToInt maps to the fallback 0,
                    // disable and clear the visible project code combo. Later years re-enable it.
                    if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(mskYear.Text, 0) < 2021)
                    {
                        if (cbMaHSDNHT_DADT.Visible)
                        {
                            cbMaHSDNHT_DADT.Enabled = false;
                            cbMaHSDNHT_DADT.Text = "";
                        }
                    }
                    else
                    {
                        if (cbMaHSDNHT_DADT.Visible)
                        {
                            cbMaHSDNHT_DADT.Enabled = true;
                        }
                    }

                    // The same year rule is applied to the project code text box.
                    if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(mskYear.Text, 0) < 2021)
                    {
                        if (txtMaHSDNHT_DADT.Visible)
                        {
                            txtMaHSDNHT_DADT.Enabled = false;
                            txtMaHSDNHT_DADT.Text = "";
                        }
                    }
                    else
                    {
                        if (txtMaHSDNHT_DADT.Visible)
                        {
                            txtMaHSDNHT_DADT.Enabled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Normalises a valid from-date to dd/MM/yyyy and reloads the appendix sheet if the date
        /// changed. Invalid text is left as typed, but UpdatePeriodByVerSion and
        /// CheckNextDenThangTheoQuyetToan still run afterwards.
        /// </summary>
        private void mskTuNgay_Leave(object sender, EventArgs e)
        {
            try
            {
                bool isDate;
                DateTime date = TAX.HTKK.Utilities.Core.HTKKFormater.ConvertToDateTime(mskTuNgay.Text, out isDate);
                if (isDate == false)
                {

                }
                else
                {
                    mskTuNgay.Text = TAX.HTKK.Utilities.Core.HTKKFormater.FormatDdmmyyyy(mskTuNgay.Text);
                    if ((pnVT2_PhuLucKeKhai.Visible) && (!mskTuNgay.Text.Equals(WinSettings.TTPeriodInfo.TuNgay)))
                    {
                        LoadPhuLucSpread();
                    }
                }
                UpdatePeriodByVerSion();
                CheckNextDenThangTheoQuyetToan();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
    #endregion
}
