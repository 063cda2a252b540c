using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    /// <summary>
    /// Kiểm tra kỳ kê khai: the checks btnDongY_Click runs on the period entered, and the
    /// values of the period boxes that follow one another (to-month after from-month, fiscal
    /// quarters). Each failed check shows its message and returns false.
    /// </summary>
    public partial class frmHTKKPeriod : Form
    {
        /// <summary>Kiểm tra các ô nhập kỳ: day/month/year, from/to date, from/to month.</summary>
        private bool ValidateBaseControl()
        {
            return CheckNgayThangNam() && CheckTuNgayDenNgay() && CheckTuThangDenThang();
        }

        /// <summary>Phải chọn một kiểu kỳ khi tờ khai có nhiều kiểu kỳ.</summary>
        private bool CheckValidpnVT1_1CheckBox()
        {
            if (!pnVT1_1CheckBox.Visible) return true;
            foreach (Control c in pnVT1_1CheckBox.Controls)
            {
                CheckBox chk = c as CheckBox;
                if (chk != null && chk != chkToChucKhaiThay && chk.Visible && chk.Checked) return true;
            }
            frmMessage frmMessage = new frmMessage("0062", "3", "", "Thông báo");
            frmMessage.ShowDialog();
            return false;
        }

        /// <summary>
        /// Kiểm tra kỳ kê khai (periodInfo, filled from the dialog): the form must be in force
        /// for the period (Menu/Validity@StartDate..EndDate), then the business class's period
        /// hooks: ValidatePeriod_mskYear, ValidatePeriod_ALL, ValidatePeriod_axfpsPhuLuc (the
        /// appendices ticked), CheckThangQuyTuNgayDenNgay (its message is shown here) and
        /// CheckDuplicateMonInYear.
        /// </summary>
        private bool CheckPeriod(HTKKPeriodInfo periodInfo)
        {
            try
            {
                XmlNode validity = xmlNode.SelectSingleNode("Validity[last()]");
                string batDau = Attr(validity, "StartDate"), ketThuc = Attr(validity, "EndDate");
                DateTime dauKy = DateTime.MinValue, cuoiKy = DateTime.MaxValue;
                try
                {
                    dauKy = GeneralFunctions.GetNgayDauKyKeKhai(WinSettings.TTinChung, periodInfo);
                    cuoiKy = GeneralFunctions.GetNgayCuoiKyKeKhai(WinSettings.TTinChung, periodInfo);
                }
                catch (Exception ex)
                {
                    // A period kind without its dates is not held against the validity.
                    HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                }
                if (ketThuc != "" && dauKy > ConvertHelpers.ConvertToDateTime(ketThuc))
                {
                    frmMessage frmMessage = new frmMessage("", "Tờ khai hiệu lực đến " + ketThuc, "3", "3", "Thông báo");
                    frmMessage.ShowDialog();
                    return false;
                }
                if (batDau != "" && cuoiKy < ConvertHelpers.ConvertToDateTime(batDau))
                {
                    frmMessage frmMessage = new frmMessage("", "Tờ khai hiệu lực từ " + batDau, "3", "3", "Thông báo");
                    frmMessage.ShowDialog();
                    return false;
                }

                if (!WinDoWorkEvent.ValidatePeriod_mskYear()) return false;
                if (!WinDoWorkEvent.ValidatePeriod_ALL()) return false;
                if (pnVT2_PhuLucKeKhai.Visible && !WinDoWorkEvent.ValidatePeriod_axfpsPhuLuc(axfpsPhuLuc)) return false;

                string fileNameExtend = WinFnProcess.GetDataFileNameExtend(periodInfo);
                string fullName = WinDoWorkEvent.GetFileNameBySheet(periodInfo, strDataFileToKhaiChinh, HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\", strVersionXML);
                string errorMess = "";
                if (!WinDoWorkEvent.CheckThangQuyTuNgayDenNgay(fullName, fileNameExtend, ref errorMess))
                {
                    if (errorMess != "")
                    {
                        frmMessage frmMessage = new frmMessage("", errorMess, "3", "3", "Thông báo");
                        frmMessage.ShowDialog();
                    }
                    return false;
                }
                return WinDoWorkEvent.CheckDuplicateMonInYear(strDataFileToKhaiChinh, fileNameExtend);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Tờ khai bổ sung: its number (Lần) must be a whole number above zero, and the first
        /// declaration of the same period (sDataFile) must have been saved before.
        /// </summary>
        private bool CheckPeriodKhbs(HTKKPeriodInfo periodInfo, string sDataFile)
        {
            try
            {
                if (txtLan.Visible)
                {
                    if (periodInfo.SoLan.Trim().Length == 0)
                    {
                        frmMessage frmMessage = new frmMessage("0604", "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        txtLan.Focus();
                        return false;
                    }
                    if (!GeneralFunctions.IsNumeric(periodInfo.SoLan) || Convert.ToInt32(periodInfo.SoLan) <= 0)
                    {
                        frmMessage frmMessage = new frmMessage("0605", "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        txtLan.Focus();
                        return false;
                    }
                }
                string loaiToKhai = periodInfo.LoaiToKhai;
                periodInfo.LoaiToKhai = "C";
                string fileChinhThuc = WinDoWorkEvent.GetFileNameBySheet(periodInfo, sDataFile, HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\", strVersionXML);
                periodInfo.LoaiToKhai = loaiToKhai;
                if (!File.Exists(fileChinhThuc))
                {
                    frmMessage frmMessage = new frmMessage("0690", "3", "3", "Thông báo");
                    frmMessage.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>Quyết toán: the settled period may not run beyond 12 months.</summary>
        private bool CheckTruongHopQuyetToan()
        {
            DateTime dauKy = GeneralFunctions.GetNgayDauKyKeKhai(WinSettings.TTinChung, WinSettings.TTPeriodInfo);
            DateTime cuoiKy = GeneralFunctions.GetNgayCuoiKyKeKhai(WinSettings.TTinChung, WinSettings.TTPeriodInfo);
            if (cuoiKy >= dauKy.AddMonths(12))
            {
                frmMessage frmMessage = new frmMessage("0339", "3", "1", "Thông báo");
                frmMessage.ShowDialog();
                mskDenThang.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Nơi nộp: a form filed by province or tax office (Menu@NopTheoTinhCQT "1", "2") needs
        /// the province (1) or the tax office where it is filed.
        /// </summary>
        private bool checkCqtNoiNop()
        {
            string kieuNop = WinSettings.ToKhaiInfo.NopTheoTinhCQT;
            if (string.IsNullOrEmpty(kieuNop) || !pnTinhCQT.Visible) return true;
            bool coNoiNop = !string.IsNullOrEmpty(WinSettings.TTPeriodInfo.maCQTQuanLy)
                || (kieuNop == "1" && !string.IsNullOrEmpty(WinSettings.TTPeriodInfo.MaTinh));
            if (!coNoiNop)
            {
                frmMessage frmMessage = new frmMessage("0652", "3", "3", "Thông báo");
                frmMessage.ShowDialog();
                cboCQTChiCuc.Focus();
            }
            return coNoiNop;
        }

        // Các tờ khai lần đầu của mẫu đã ghi: DataFiles\<mst>\<DataFile>_*.xml (bổ sung, thay thế có tiền tố bs, tt)
        private string[] FileToKhaiLanDau()
        {
            string folder = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst;
            return Directory.Exists(folder) ? Directory.GetFiles(folder, strDataFileToKhaiChinh + "_*.xml") : new string[0];
        }

        /// <summary>Đã có tờ khai lần đầu của mẫu này: a further one is a replacement.</summary>
        private bool isToKhaiLanDau(HTKKPeriodInfo periodInfo)
        {
            return FileToKhaiLanDau().Length > 0;
        }

        /// <summary>Ngày của tờ khai lần đầu: the earliest ddMMyyyy date in its file names (MinValue when none).</summary>
        private DateTime getDateTKLanDau()
        {
            DateTime lanDau = DateTime.MaxValue;
            foreach (string file in FileToKhaiLanDau())
            {
                DateTime ngay;
                foreach (Match m in Regex.Matches(Path.GetFileNameWithoutExtension(file), @"(?<=_)\d{8}(?=_|$)"))
                    if (DateTime.TryParseExact(m.Value, "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out ngay) && ngay < lanDau)
                        lanDau = ngay;
            }
            return lanDau == DateTime.MaxValue ? DateTime.MinValue : lanDau;
        }

        /// <summary>
        /// From the given date (dd/MM/yyyy) the form is declared per currency unit, its file name
        /// carrying the unit: true when the period starts on or after it and no unit is chosen.
        /// </summary>
        private bool checkTenFileKhongPhuThuocDVT(string maToKhai, string ngay)
        {
            DateTime dauKy = GeneralFunctions.GetNgayDauKyKeKhai(WinSettings.TTinChung, WinSettings.TTPeriodInfo);
            return dauKy >= ConvertHelpers.ConvertToDateTime(ngay) && string.IsNullOrEmpty(WinSettings.TTPeriodInfo.DonViTinhMa);
        }

        /// <summary>Kỳ theo năm đã nhập: collection on behalf (thu hộ) is declared from 2021.</summary>
        private void SetPeriodCustom()
        {
            if (!pnThuHo.Visible) return;
            bool tu2021 = ConvertHelpers.ConvertToInt(mskYear.Text, 0) >= 2021;
            chkThuHo.Enabled = tu2021;
            if (!tu2021) chkThuHo.Checked = false;
        }

        /// <summary>
        /// Quyết toán năm: the period runs 12 months from the month (date) it starts, so the
        /// to-month (to-date) follows the from-month (from-date).
        /// </summary>
        private void CheckNextDenThangTheoQuyetToan()
        {
            try
            {
                if (!ckNam.Checked && !pnTruongHopQT.Visible) return;
                DateTime tu;
                if (mskTuThang.Visible && mskDenThang.Visible
                    && DateTime.TryParseExact("01/" + mskTuThang.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out tu))
                    mskDenThang.Text = tu.AddMonths(11).ToString("MM/yyyy", CultureInfo.InvariantCulture);
                if (mskTuNgay.Visible && mskDenNgay.Visible
                    && DateTime.TryParseExact(mskTuNgay.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out tu))
                    mskDenNgay.Text = tu.AddYears(1).AddDays(-1).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Quý theo năm tài chính: the dates of quarter quy of year nam counted from the fiscal
        /// year's first day (NgayBatDauNamTaiChinh "dd/MM", 01/01 when not given).
        /// </summary>
        private void setQuyByNgayBatDauTC(int quy, int nam)
        {
            string[] batDau = (WinSettings.HTKKHeaderInfo.NgayBatDauNamTaiChinh ?? "").Split('/');
            int ngay = batDau.Length > 1 ? ConvertHelpers.ConvertToInt(batDau[0], 1) : 1;
            int thang = batDau.Length > 1 ? ConvertHelpers.ConvertToInt(batDau[1], 1) : 1;
            mskTuNgay.Text = GeneralFunctions.GetNgayDauQuy(quy, nam, ngay, thang).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            mskDenNgay.Text = GeneralFunctions.GetNgayCuoiQuy(quy, nam, ngay, thang).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>Kỳ nửa năm (cbbKy): 1 is January to June, 2 July to December of the year.</summary>
        private void thayDoiTuNgayDenNgayTheoKy()
        {
            int nam = ConvertHelpers.ConvertToInt(mskYear.Text, 0);
            if (nam <= 0 || cbbKy.SelectedIndex < 0) return;
            DateTime tu = new DateTime(nam, cbbKy.SelectedIndex == 0 ? 1 : 7, 1);
            mskTuNgay.Text = tu.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            mskDenNgay.Text = tu.AddMonths(6).AddDays(-1).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The boxes of a panel are chosen one at a time: ticking one clears the others (the
        /// options "tổ chức khai thay" and "cơ sở mới thành lập" are not part of the choice).
        /// </summary>
        private void ResetpnVT1_1CheckBox(string name, bool isChecked, Panel panel)
        {
            if (!isChecked || panel == null) return;
            foreach (Control c in panel.Controls)
            {
                CheckBox chk = c as CheckBox;
                if (chk == null || chk.Name == name || chk == chkToChucKhaiThay || chk == chk_CoSoThanhLap) continue;
                chk.Checked = false;
            }
        }
    }
}
