/*
 * Copies the period-entry controls of frmHTKKPeriod into the HTKKPeriodInfo object the caller
 * passes in, reading and sometimes changing form state but returning nothing. GetPeriodInfo first
 * reads the generic fields: a control's value counts only while it is visible, and hidden ones
 * usually write an empty string. It then sets the declaration kind from the official and
 * supplementary options. A switch on the form-level strKieuKy derives the period type KieuKy, the
 * period key kyKKhai and the start and end dates TuNgay and DenNgay, often varied per menuID.
 * Per-menu overrides run after the switch, and one try block logs and swallows any failure.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Security;
using System.Runtime.InteropServices;
using Ionic.Zip;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Business;
namespace HTKK
{
    public partial class frmHTKKPeriod : Form
    {
       
        #region Private methods
        /// <summary>
        /// Fills periodInfo in place in a fixed order: generic reads, then the declaration kind,
        /// then the strKieuKy switch, then per-menu overrides. A later step overwrites an earlier
        /// one, so the last matching step decides a field. Passing a null periodInfo throws at the
        /// first assignment, and the catch below logs it. Many cases rebuild dates from the same
        /// boxes read earlier, so changing a generic read can change a case result. Any field this
        /// method never reaches keeps whatever value the caller's object already held.
        /// </summary>
        private void GetPeriodInfo(HTKKPeriodInfo periodInfo)
        {
            // One try covers the whole body. A parse failure, a null SelectedItem or
            // SelectedValue, or an out-of-range month or quarter handed to DateTime stops filling
            // at that point. The object then keeps what was written so far, and nothing is
            // rethrown to the caller.
            try
            {
                //Loại tờ khai
                periodInfo.menuID = menuID;
                //Năm
                periodInfo.Nam = mskYear.Text.Trim();

                // In the block starting here, each range, month and day box counts only while it
                // is visible, and a hidden box writes "" so a value from an earlier layout is
                // cleared. Quy comes from cbbQuy when it is visible, defaulting to "1" with no
                // selection; otherwise it comes from cbbKy, defaulting to "". If neither is
                // visible, Quy is "". Ngay is copied without trimming, unlike the others. Several
                // switch cases later rebuild TuNgay, DenNgay, Thang and Quy from the same
                // controls.
                if (mskTuNgay.Visible) periodInfo.TuNgay = mskTuNgay.Text.Trim(); else periodInfo.TuNgay = "";
                //Đến ngày
                if (mskDenNgay.Visible) periodInfo.DenNgay = mskDenNgay.Text.Trim(); else periodInfo.DenNgay = "";
                //Từ tháng
                if (mskTuThang.Visible) periodInfo.TuThang = mskTuThang.Text.Trim(); else periodInfo.TuThang = "";
                //Đến tháng
                if (mskDenThang.Visible) periodInfo.DenThang = mskDenThang.Text.Trim(); else periodInfo.DenThang = "";
                //Tháng
                if (mskMonth.Visible) periodInfo.Thang = mskMonth.Text.Trim(); else periodInfo.Thang = "";
                //Quý
                if (cbbQuy.Visible) periodInfo.Quy = cbbQuy.SelectedItem != null ? cbbQuy.SelectedItem.ToString() : "1";
                else if (cbbKy.Visible) periodInfo.Quy = cbbKy.SelectedItem != null ? cbbKy.SelectedItem.ToString() : "";
                else periodInfo.Quy = "";
                //Ngày
                if (mskDay.Visible) periodInfo.Ngay = mskDay.Text.ToString(); else periodInfo.Ngay = "";
                //Mã hồ sơ dự án đầu tư
                if (cbMaHSDNHT_DADT.Visible)
                {
                    // A blank project-code combo leaves MaHSDuAnDT unchanged rather than clearing
                    // it. Later blocks in this method may still overwrite the value.
                    if (cbMaHSDNHT_DADT.Text.Trim().Length > 0)
                    {
                        // MaHSDuAnDT has three possible sources in this method: this combo, txtMst
                        // and txtMaHSDNHT_DADT. They run in that order, so the last visible,
                        // applicable one wins.
                        periodInfo.MaHSDuAnDT = cbMaHSDNHT_DADT.Text.Trim();
                    }
                }
                //Mã số thuế

                if (pnMst.Visible)
                {
                    // The list wraps every code in "~" delimiters, so the search below matches
                    // whole codes only. For example, "O3" is found as "~O3~", while a partial code
                    // such as "O" is not.
                    string type = "~O1~O2~O3~O4~O5~";
                    // IndexOf returns -1 when the delimited code is absent, so only the five
                    // listed menus enter here.
                    if (type.IndexOf("~" + menuID + "~") >= 0)
                    {
                        // For these menus MaHSDuAnDT carries the trimmed tax-code box instead of a
                        // project code, overwriting any value taken from the combo above.
                        periodInfo.MaHSDuAnDT = txtMst.Text.Trim();
                    }
                    // A second set of menus stores the same trimmed txtMst text in MaHSDuAnDT. It
                    // is compared code by code rather than through a delimited list.
                    if (menuID == "P6" || menuID == "P1" || menuID == "X7" || menuID.Equals("Y9"))
                    {
                        // The same assignment as the list above, applied when the tax-code panel
                        // is visible and menuID is one of these four codes.
                        periodInfo.MaHSDuAnDT = txtMst.Text.Trim();
                    }
                }

                //Đơn vị tính
                if (pnLoaiTien.Visible)
                {
                    // The currency unit is copied only for the menus in this delimited list, and
                    // only while pnLoaiTien is visible. Other menus leave DonViTinhMa and
                    // DonViTinhTen untouched here; case "26" and case "38" fill them from
                    // cboNganhKD instead.
                    string menuIdGroup = "~K2~K3~J7~E6~E7~D7~R6~X5~R9~E9~W4~";
                    // Exact-code match, as with the list above: "~" + menuID + "~" must appear as
                    // a whole token.
                    if (menuIdGroup.IndexOf("~" + menuID + "~") >= 0)
                    {
                        // With no item selected, both currency fields keep their previous values.
                        if (cboLoaiTien.SelectedItem != null)
                        {
                            // The code comes from SelectedValue and the name from the displayed
                            // Text, so the pair depends on how the combo's value member is bound.
                            periodInfo.DonViTinhMa = cboLoaiTien.SelectedValue.ToString();
                            // The display name is the combo's current text, taken as shown.
                            periodInfo.DonViTinhTen = cboLoaiTien.Text;
                        }
                    }
                }

                // The notice number and notice date are copied only while their panel is visible.
                // A hidden panel leaves SoTB and NgayTb unchanged rather than clearing them.
                if (pnThongBao.Visible)//Số thông báo and ngày thông báo
                {
                    // Copied without trimming, unlike most other text fields in this method.
                    periodInfo.SoTB = txtSoTb.Text;
                    // Raw masked text, so an unfilled mask is passed on as it appears in the box.
                    periodInfo.NgayTb = mskNgayTb.Text;
                }

                //Mã hồ sơ dự án hoặc mã hồ sơ NHT trong trường hợp tờ khai T9

                if (txtMaHSDNHT_DADT.Visible)
                {
                    // This block runs after the combo and txtMst blocks. When this text box is
                    // visible and not blank, it decides MaHSDuAnDT over both of them.
                    if (txtMaHSDNHT_DADT.Text.Trim().Length > 0)
                    {
                        // Trimmed text replaces any earlier MaHSDuAnDT value.
                        periodInfo.MaHSDuAnDT = txtMaHSDNHT_DADT.Text.Trim();
                    }
                }


                //Thu hồ nợ thừa
                if (chkThuHo.Visible)
                {
                    // ThuHo is "TH" when the box is checked and "" when unchecked. A hidden check
                    // box leaves ThuHo as it was.
                    if (chkThuHo.Checked)
                    {
                        // The flag value written when the visible box is checked.
                        periodInfo.ThuHo = "TH";
                    }
                    else periodInfo.ThuHo = "";
                }

                //Quyết toán


                if (cboTruongHopQT.Visible)
                {
                    // The settlement name is the combo's trimmed display text. The code below is
                    // written only when a value is bound, so with no selection the name is still
                    // overwritten while MaQuyetToan keeps its earlier value.
                    periodInfo.TenQuyetToan = cboTruongHopQT.Text.Trim();
                    // The SelectedValue null check prevents a NullReferenceException when nothing
                    // is selected.
                    if (cboTruongHopQT.SelectedValue != null) periodInfo.MaQuyetToan = cboTruongHopQT.SelectedValue.ToString().Trim();
                }

                //Thông tin bổ sung - ngày lập kế hoạch bổ sung
                if (OptBosung.Checked) periodInfo.NgayLapKHBS = mskNgayLapKHBS.Text.ToString(); else periodInfo.NgayLapKHBS = "";

                //Ngành nghề kinh doanh
                if (!string.IsNullOrEmpty(cboNganhKD.SelectedText))
                {
                    // SelectedText is the highlighted part of the combo's edit box, not the chosen
                    // item, so this often does nothing. Cases "19", "11", "39", "43", "44", "8",
                    // "9", "14", "28", "33", "34" and the Z3 override read cboNganhKD.Text
                    // instead.
                    periodInfo.NganhNgheKinhDoanh = cboNganhKD.SelectedText;
                }

                // When the panel is visible and both boxes are checked, "KL" wins because it is
                // assigned second. When neither is checked, the field keeps its earlier value.
                if (pnQuyetToan_LienTuc.Visible)
                {
                    // "LT" is assigned first and can be overwritten by the next line.
                    if (chkQTTungNam_HoatDongLienTuc.Checked) periodInfo.DoanhNghiepHoatDongLienTuc = "LT";
                    // Assigned second, so it takes precedence whenever both boxes are checked.
                    if (chkQTNamDau_KhongHoatDongLienTuc.Checked) periodInfo.DoanhNghiepHoatDongLienTuc = "KL";
                }
                else
                {
                    // A hidden panel always clears the flag, so the object carries no continuity
                    // choice for layouts without that panel.
                    periodInfo.DoanhNghiepHoatDongLienTuc = string.Empty;
                }

                // The declaration kind is first set from the official option here. The block at
                // the menu list below may replace "B" with "T", and case "0" forces "C" again, so
                // the final LoaiToKhai depends on all three steps.
                if (OptChinhthuc.Checked)
                {
                    // Only menu "95" keeps a count for an official declaration. Case "10" writes
                    // txtLan into SoLan again for the same menu.
                    if (menuID.Equals("95"))
                    {
                        // txtLan is copied untrimmed here, while the supplementary branch trims
                        // it.
                        periodInfo.SoLan = txtLan.Text;
                        // "C" is written for every official declaration, whatever the menu.
                        periodInfo.LoaiToKhai = "C";
                    }
                    else
                    {
                        // Official declarations of other menus carry an empty count.
                        periodInfo.SoLan = "";
                        // Same kind as the menu-95 branch; the two branches differ only in SoLan.
                        periodInfo.LoaiToKhai = "C";
                    }
                }
                else
                {
                    // For a supplementary declaration the count is the trimmed txtLan text. Case
                    // "8" may later replace SoLan with txtLanXuatBan for some menus.
                    periodInfo.SoLan = txtLan.Text.Trim();
                    // "B" may be replaced by "T" in the menu-list block below.
                    periodInfo.LoaiToKhai = "B";
                }

                //Tổ chức khai thay
                if (chkToChucKhaiThay.Checked)
                {
                    // Written as "1" or "0" on every call, so this flag is never left from an
                    // earlier call.
                    periodInfo.ToChucKhaiThay = "1";
                }
                else
                {
                    // An unchecked box writes "0".
                    periodInfo.ToChucKhaiThay = "0";
                }

                //Form 04/KK-TNCN
                if (pnChuyenNhuong.Visible)
                {
                    // The transfer type is 1 when the first box is checked, 2 when only the second
                    // is checked, and 0 when neither is. When both are checked, the first test
                    // wins and gives 1.
                    periodInfo.ToChucCNDNVonChuyenNhuong = chkToChucCaNhanChuyenNhuong.Checked ? 1 :
                        chkDoanhNghiepChuyenNhuong.Checked ? 2 : 0;

                    // Only menu Z3 distinguishes the case where both boxes are checked.
                    if (menuID.Equals("Z3"))
                    {
                        // Both boxes checked upgrades the value from 1 to 3 for Z3 alone.
                        if (chkToChucCaNhanChuyenNhuong.Checked && chkDoanhNghiepChuyenNhuong.Checked)
                        {
                            // 3 marks both boxes checked, for Z3 only.
                            periodInfo.ToChucCNDNVonChuyenNhuong = 3;
                        }
                    }
                }

                // These menus use "T" instead of "B" for a non-official declaration. The last test
                // reads WinSettings.MenuID, not the form's menuID field. It is a substring test,
                // so it is true for "U8" and also for any shorter piece of "U8~", such as "U" or
                // "8".
                if (menuID.Equals("G4") || menuID.Equals("N5") || menuID.Equals("H5")
                    || menuID.Equals("O7") || menuID.Equals("P5")
                    || menuID.Equals("U6") || "U8~".Contains(WinSettings.MenuID))
                {
                    // The official option decides between "C" and "T", overriding the "C"/"B"
                    // choice made above.
                    if (OptChinhthuc.Checked)
                    {
                        // Same value as before for official declarations of these menus.
                        periodInfo.LoaiToKhai = "C";
                    }
                    else
                    {
                        // Replaces "B" for these menus.
                        periodInfo.LoaiToKhai = "T";
                    }
                }

                // strKieuKy is a form field holding the layout code. It picks how KieuKy, kyKKhai,
                // TuNgay and DenNgay are derived. No default branch exists, so an unlisted code
                // keeps only the generic values set above. Local variables such as key, iQ1,
                // month, year, quarter, startDate and endDate are declared in one case and reused
                // in later ones. This works because a switch body forms one scope; each later case
                // assigns them before use, and moving or deleting a case can break that.
                switch (strKieuKy)
                {
                    // Yearly layout: the period key is the year text, and KieuKy becomes "Y".
                    case "10":
                        // kyKKhai is the raw year text.
                        periodInfo.kyKKhai = periodInfo.Nam;
                        // Yearly period type.
                        periodInfo.KieuKy = "Y";

                        //Lần
                        if (menuID == "95")
                            periodInfo.SoLan = txtLan.Text;

                        // For these three menus the range is the whole calendar year. int.Parse
                        // throws on a blank or non-numeric year, which ends in the catch.
                        if (menuID == "19" || menuID == "22" || menuID == "95")
                        {
                            // Repeats the yearly key before the dates are built.
                            periodInfo.kyKKhai = periodInfo.Nam;
                            // Starts on 1 January of the year held in Nam.
                            DateTime startDateQtt = new DateTime(int.Parse(periodInfo.Nam), 1, 1);
                            // Adding a year and removing a day lands on 31 December. For example,
                            // 2023 gives 01/01/2023 to 31/12/2023.
                            DateTime endDateQtt = startDateQtt.AddYears(1).AddDays(-1);
                            // Built by hand with '/' and zero-padded day and month, for example
                            // "01/01/2023".
                            periodInfo.TuNgay = startDateQtt.Day.ToString().PadLeft(2, '0') + "/" + (startDateQtt.Month.ToString().PadLeft(2, '0')) + "/" + startDateQtt.Year;
                            // Same format for the last day, for example "31/12/2023".
                            periodInfo.DenNgay = endDateQtt.Day.ToString().PadLeft(2, '0') + "/" + (endDateQtt.Month.ToString().PadLeft(2, '0')) + "/" + endDateQtt.Year;
                        }
                        // Leaves the switch; the post-switch overrides still run.
                        break;
                    //Từ ngày tháng năm+ đến tháng năm
                    case "12":
                        // Yearly key from the year text; the month range is re-read below.
                        periodInfo.kyKKhai = periodInfo.Nam;

                        // Yearly period type for this layout.
                        periodInfo.KieuKy = "Y";
                        // Untrimmed text is copied regardless of visibility, replacing the trimmed
                        // or blank value set in the generic block.
                        periodInfo.TuThang = mskTuThang.Text;
                        // Same for the end month.
                        periodInfo.DenThang = mskDenThang.Text;
                        // Leaves the switch.
                        break;
                    //Từ ngày tháng (từ quý năm) đến ngày tháng (đến quý năm)
                    case "24":

                        // Yearly key; the dates always cover the full calendar year here.
                        periodInfo.kyKKhai = periodInfo.Nam;
                        // int.Parse throws on a non-numeric year, and the catch logs it.
                        DateTime startDate = new DateTime(int.Parse(periodInfo.Nam), 1, 1);
                        // 31 December of the same year, via next 1 January minus one day.
                        DateTime endDate = startDate.AddYears(1).AddDays(-1);

                        // For example, year 2024 gives "01/01/2024".
                        periodInfo.TuNgay = startDate.Day.ToString().PadLeft(2, '0') + "/" + (startDate.Month.ToString().PadLeft(2, '0')) + "/" + startDate.Year;
                        // For example, year 2024 gives "31/12/2024".
                        periodInfo.DenNgay = endDate.Day.ToString().PadLeft(2, '0') + "/" + (endDate.Month.ToString().PadLeft(2, '0')) + "/" + endDate.Year;

                        // Yearly period type.
                        periodInfo.KieuKy = "Y";

                        // Only these three menus carry the issue number from txtLanXuatBan.
                        if (menuID == "L9" || menuID == "I1" || menuID == "I2")
                        {
                            // Trimmed issue number.
                            periodInfo.LanXuatBan = txtLanXuatBan.Text.Trim();
                        }
                        // Leaves the switch.
                        break;
                    // Layout with a monthly or quarterly choice. If neither option is checked,
                    // only the generic fields stay.
                    case "5":
                        // tháng/năm
                        if (chkTkhaiThang.Checked)
                        {
                            // Monthly: the dates span the chosen month.
                            periodInfo.KieuKy = "M";

                            // Converted from the trimmed year text; a result of 0 stops the case.
                            int iNam = ConvertHelpers.ConvertToInt(mskYear.Text.Trim(), 0);
                            // Converted from the trimmed month text; a result of 0 stops the case.
                            int iThang = ConvertHelpers.ConvertToInt(mskMonth.Text.Trim(), 0);

                            // break leaves the switch, not just the if, so TuNgay and DenNgay keep
                            // their generic values, and the post-switch overrides still run. A
                            // month of 13 or more passes this test and then throws in the DateTime
                            // constructor.
                            if (iNam == 0 || iThang == 0) break;


                            // First day of the month.
                            DateTime startDateItem = new DateTime(iNam, iThang, 1);
                            // Last day through next month minus one day. For example, 2/2024 gives
                            // 29/02/2024 and 2/2023 gives 28/02/2023.
                            DateTime endDateItem = startDateItem.AddMonths(1).AddDays(-1);

                            // For example, "01/02/2024".
                            periodInfo.TuNgay = startDateItem.Day.ToString().PadLeft(2, '0') + "/"
                                + (startDateItem.Month.ToString().PadLeft(2, '0')) + "/" + startDateItem.Year;
                            // For example, "29/02/2024".
                            periodInfo.DenNgay = endDateItem.Day.ToString().PadLeft(2, '0') + "/"
                                    + (endDateItem.Month.ToString().PadLeft(2, '0')) + "/" + endDateItem.Year;

                            // The month is zero-padded, so "3" becomes "03".
                            periodInfo.Thang = mskMonth.Text.Trim().PadLeft(2, '0');
                            // The year is re-read from the box, trimmed.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // Monthly key such as "03/2024".
                            periodInfo.kyKKhai = periodInfo.Thang + "/" + periodInfo.Nam;
                        }
                        // quý/năm
                        else if (chkTKQuy.Checked)
                        {
                            // Quarterly: the dates span the three months of the chosen quarter.
                            periodInfo.KieuKy = "Q";

                            // A missing quarter selection or blank year stops the case before
                            // anything else is set.
                            if (cbbQuy.SelectedItem == null || HTKKFormater.isNullString(mskYear.Text)) break;

                            // Quy is re-read from the combo, replacing the generic value.
                            periodInfo.Quy = cbbQuy.SelectedItem.ToString();
                            // Year re-read from the box, trimmed.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // Quarterly key such as "3/2024".
                            periodInfo.kyKKhai = periodInfo.Quy + "/" + periodInfo.Nam;

                            // Converted year; 0 here would make the DateTime constructor throw.
                            int iNam = ConvertHelpers.ConvertToInt(periodInfo.Nam, 0);
                            // Converted quarter, expected in the range 1 to 4.
                            int iQuy = ConvertHelpers.ConvertToInt(periodInfo.Quy, 0);
                            // The quarter's first month: quarter 3 gives 3*3-2 = 7.
                            int iStartMonth = iQuy * 3 - 2;
                            // The quarter's last month: quarter 3 gives 9.
                            int iEndMonth = iQuy * 3;

                            // ToString("dd/MM/yyyy") replaces "/" with the current culture's date
                            // separator, unlike the dates concatenated by hand. For quarter 3 of
                            // 2024 this gives 01/07/2024 under a '/' culture.
                            periodInfo.TuNgay = new DateTime(iNam, iStartMonth, 1).ToString("dd/MM/yyyy");
                            // DaysInMonth supplies the last day: quarter 3 of 2024 ends on
                            // 30/09/2024.
                            periodInfo.DenNgay = new DateTime(iNam, iEndMonth, DateTime.DaysInMonth(iNam, iEndMonth)).ToString("dd/MM/yyyy");
                        }
                        // Shared exit for both options.
                        break;

                    // Monthly or quarterly, plus a business line when its combo is visible.
                    case "19":
                        // Monthly option; the same month arithmetic as case "5".
                        if (chkTkhaiThang.Checked)
                        {

                            // Monthly period type.
                            periodInfo.KieuKy = "M";

                            // A result of 0 stops the case.
                            int iNam = ConvertHelpers.ConvertToInt(mskYear.Text.Trim(), 0);
                            // A result of 0 stops the case.
                            int iThang = ConvertHelpers.ConvertToInt(mskMonth.Text.Trim(), 0);

                            // break leaves the switch, so the business-line block at the end of
                            // this case is skipped too.
                            if (iNam == 0 || iThang == 0) break;

                            // First day of the month.
                            DateTime startDate1 = new DateTime(iNam, iThang, 1);
                            // Last day of the month, via next month minus one day.
                            DateTime endDate1 = startDate1.AddMonths(1).AddDays(-1);

                            // For example, "01/05/2024".
                            periodInfo.TuNgay = startDate1.Day.ToString().PadLeft(2, '0') + "/" + (startDate1.Month.ToString().PadLeft(2, '0')) + "/" + startDate1.Year;
                            // For example, "31/05/2024".
                            periodInfo.DenNgay = endDate1.Day.ToString().PadLeft(2, '0') + "/" + (endDate1.Month.ToString().PadLeft(2, '0')) + "/" + endDate1.Year;

                            // The key is built directly from the boxes; Thang and Nam themselves
                            // are not re-set in this branch.
                            periodInfo.kyKKhai = mskMonth.Text.Trim().ToString().PadLeft(2, '0') + "/" + mskYear.Text.Trim();
                        }
                        else if (chkTKQuy.Checked)
                        {
                            // Quarterly period type.
                            periodInfo.KieuKy = "Q";
                            // A missing quarter or blank year leaves the switch, again skipping
                            // the business line below.
                            if (cbbQuy.SelectedItem == null || HTKKFormater.isNullString(mskYear.Text.Trim())) break;
                            // The key comes from the combo and the box. The dates below are
                            // computed from the Nam and Quy values set by the generic block
                            // instead.
                            periodInfo.kyKKhai = cbbQuy.SelectedItem.ToString() + "/" + mskYear.Text.Trim();
                            // periodInfo.Nam was set from mskYear at the start of the method.
                            int iNam = ConvertHelpers.ConvertToInt(periodInfo.Nam, 0);
                            // periodInfo.Quy was set from cbbQuy, or defaulted to "1", in the
                            // generic block.
                            int iQuy = ConvertHelpers.ConvertToInt(periodInfo.Quy, 0);
                            // For example, quarter 2 gives month 4.
                            int iStartMonth = iQuy * 3 - 2;
                            // For example, quarter 2 gives month 6.
                            int iEndMonth = iQuy * 3;
                            // For example, quarter 2 of 2024 gives 01/04/2024.
                            periodInfo.TuNgay = new DateTime(iNam, iStartMonth, 1).ToString("dd/MM/yyyy");
                            // Start plus three months minus one day, for example 30/06/2024. The
                            // iEndMonth value is not used for this date.
                            periodInfo.DenNgay = new DateTime(iNam, iStartMonth, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");
                        }
                        // The business line is taken only while its combo is visible.
                        if (cboNganhKD.Visible)
                        {
                            // Display text of the combo.
                            periodInfo.NganhNgheKinhDoanh = cboNganhKD.Text;
                            // Stores "" when no value is bound, so no exception is thrown here.
                            periodInfo.TieuMucHachToanVal = cboNganhKD.SelectedValue != null ? cboNganhKD.SelectedValue.ToString() : "";
                        }
                        // Leaves the switch.
                        break;

                    // Monthly or quarterly layout that parses the boxes directly.
                    case "27":
                        // Monthly option.
                        if (chkTkhaiThang.Checked)
                        {
                            // Monthly period type.
                            periodInfo.KieuKy = "M";
                            // A year of "0" means the current year for the dates.
                            int iNam = 0;
                            // Only the exact text "0" is replaced; the key below still shows "0".
                            if (mskYear.Text.Trim().Equals("0"))
                            {
                                // Current year from the system clock.
                                iNam = DateTime.Now.Year;
                            }
                            else
                                iNam = int.Parse(mskYear.Text.Trim());

                            // int.Parse throws on a blank month, and the catch logs it.
                            int iThang = int.Parse(mskMonth.Text.Trim());
                            // First day of the month.
                            DateTime startDate2 = new DateTime(iNam, iThang, 1);
                            // Last day of the month.
                            DateTime endDate2 = startDate2.AddMonths(1).AddDays(-1);

                            // For example, "01/07/2025".
                            periodInfo.TuNgay = startDate2.Day.ToString().PadLeft(2, '0') + "/" + (startDate2.Month.ToString().PadLeft(2, '0')) + "/" + startDate2.Year;
                            // For example, "31/07/2025".
                            periodInfo.DenNgay = endDate2.Day.ToString().PadLeft(2, '0') + "/" + (endDate2.Month.ToString().PadLeft(2, '0')) + "/" + endDate2.Year;

                            // The key uses the raw year text, so a year of "0" gives a key such as
                            // "07/0".
                            periodInfo.kyKKhai = mskMonth.Text.Trim().ToString().PadLeft(2, '0') + "/" + mskYear.Text.Trim();
                        }
                        else if (chkTKQuy.Checked)
                        {
                            // Quarterly period type.
                            periodInfo.KieuKy = "Q";
                            // With no quarter selected, the key is "1" with no year.
                            periodInfo.kyKKhai = cbbQuy.SelectedItem != null ? cbbQuy.SelectedItem.ToString() + "/" + mskYear.Text.Trim() : "1";
                            // Year from the generic read.
                            int iNam = ConvertHelpers.ConvertToInt(periodInfo.Nam, 0);
                            // Quarter from the generic read; the default "1" applies when cbbQuy
                            // had no selection.
                            int iQuy = ConvertHelpers.ConvertToInt(periodInfo.Quy, 0);

                            // For example, quarter 4 gives month 10.
                            int iStartMonth = iQuy * 3 - 2;
                            // For example, quarter 4 gives month 12.
                            int iEndMonth = iQuy * 3;
                            // For example, quarter 4 of 2024 gives 01/10/2024.
                            periodInfo.TuNgay = new DateTime(iNam, iStartMonth, 1).ToString("dd/MM/yyyy");
                            // For example, quarter 4 of 2024 gives 31/12/2024.
                            periodInfo.DenNgay = new DateTime(iNam, iStartMonth, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");
                        }
                        // Leaves the switch.
                        break;

                    // Yearly layout with an optional business line.
                    case "11":
                        // Yearly key from the year text.
                        periodInfo.kyKKhai = periodInfo.Nam;
                        // Yearly period type.
                        periodInfo.KieuKy = "Y";
                        // Business line only while the combo is visible.
                        if (cboNganhKD.Visible)
                        {
                            // Display text of the combo.
                            periodInfo.NganhNgheKinhDoanh = cboNganhKD.Text;
                            // "" when no value is bound.
                            periodInfo.TieuMucHachToanVal = cboNganhKD.SelectedValue != null ? cboNganhKD.SelectedValue.ToString() : "";
                        }
                        // Leaves the switch.
                        break;

                    // Free date range. For the menus tested below, Nam becomes the third "/" part
                    // of the end date, so "31/12/2023" gives "2023". Fewer than three parts throw
                    // and end in the catch.
                    case "22":
                        //Từ ngày tháng năm+ đến ngày tháng năm
                        if (menuID == "80" || menuID == "82" || menuID == "C9" || menuID == "D6" || menuID.Equals("X9") || menuID == "Y1")
                            periodInfo.Nam = mskDenNgay.Text.Trim().Split('/')[2];
                        // The key is the year, possibly the one taken from the end date.
                        periodInfo.kyKKhai = periodInfo.Nam;
                        // Raw start-date text.
                        periodInfo.TuNgay = mskTuNgay.Text;
                        // Raw end-date text.
                        periodInfo.DenNgay = mskDenNgay.Text;
                        // Date-to-date period type.
                        periodInfo.KieuKy = "D_D";
                        // Leaves the switch.
                        break;
                    // Yearly layout whose currency unit comes from cboNganhKD.
                    case "26":
                        // Yearly period type, set even if the year check below fails.
                        periodInfo.KieuKy = "Y";
                        // Only used as a guard; Nam keeps its text value.
                        int intNam = ConvertHelpers.ConvertToInt(mskYear.Text.Trim(), 0);

                        // A year converting to 0 leaves the switch with only KieuKy changed.
                        if (intNam == 0) break;
                        // Raw start-date text.
                        periodInfo.TuNgay = mskTuNgay.Text;
                        // Raw end-date text.
                        periodInfo.DenNgay = mskDenNgay.Text;
                        // Yearly key.
                        periodInfo.kyKKhai = periodInfo.Nam;
                        // The unit name comes from cboNganhKD here, replacing any cboLoaiTien
                        // value.
                        periodInfo.DonViTinhTen = cboNganhKD.Text;
                        // The code is copied only when a value is bound.
                        if (cboNganhKD.SelectedValue != null) periodInfo.DonViTinhMa = cboNganhKD.SelectedValue.ToString();
                        // Leaves the switch.
                        break;
                    // Yearly key with a month range; the same fields as case "12".
                    case "25":
                        // Yearly key from the year text.
                        periodInfo.kyKKhai = periodInfo.Nam;
                        // Raw start-month text.
                        periodInfo.TuThang = mskTuThang.Text;
                        // Raw end-month text.
                        periodInfo.DenThang = mskDenThang.Text;
                        // Yearly period type.
                        periodInfo.KieuKy = "Y";
                        // Leaves the switch.
                        break;
                    // The start month is text in "MM/yyyy" form. For example, "03/2024" gives Nam
                    // "2024" and then Quy or Thang "03". Text without "/" throws at the Split
                    // index.
                    case "39":
                        // Raw start-month text.
                        periodInfo.TuThang = mskTuThang.Text;
                        // Raw end-month text.
                        periodInfo.DenThang = mskDenThang.Text;
                        // The key is the start month, for example "03/2024".
                        periodInfo.kyKKhai = mskTuThang.Text;
                        // The second part of the start month supplies the year.
                        periodInfo.Nam = mskTuThang.Text.Split('/')[1];
                        // The range check box decides between quarter and month.
                        if (chkTuQuyDenQuy.Checked)
                        {
                            // Quarterly period type.
                            periodInfo.KieuKy = "Q";
                            // The first part is stored as the quarter.
                            periodInfo.Quy = mskTuThang.Text.Split('/')[0];
                        }
                        else
                        {
                            // Monthly period type.
                            periodInfo.KieuKy = "M";
                            // The first part is stored as the month.
                            periodInfo.Thang = mskTuThang.Text.Split('/')[0];
                        }
                        // Business line only while the combo is visible.
                        if (cboNganhKD.Visible)
                        {
                            // Display text of the combo.
                            periodInfo.NganhNgheKinhDoanh = cboNganhKD.Text;
                            // "" when no value is bound.
                            periodInfo.TieuMucHachToanVal = cboNganhKD.SelectedValue != null ? cboNganhKD.SelectedValue.ToString() : "";
                        }
                        // Leaves the switch.
                        break;
                    // Like case "39", but the key and the month or quarter come from the end
                    // month. The kind comes from cboKieuKy.
                    case "43":

                        // Raw start-month text.
                        periodInfo.TuThang = mskTuThang.Text;
                        // Raw end-month text.
                        periodInfo.DenThang = mskDenThang.Text;
                        // The key is the end month, for example "06/2024".
                        periodInfo.kyKKhai = mskDenThang.Text;
                        // The year still comes from the start month.
                        periodInfo.Nam = mskTuThang.Text.Split('/')[1];

                        // Throws if cboKieuKy has no SelectedValue, which ends in the catch.
                        string key = cboKieuKy.SelectedValue.ToString();
                        // The chosen kind is kept as text in KieuKyHoanThue.
                        periodInfo.KieuKyHoanThue = key;
                        // Keys "1" and "4" give monthly, "2" and "3" give quarterly. Any other key
                        // leaves KieuKy and the month and quarter fields as they were.
                        if (key == "1")
                        {
                            // Monthly period type.
                            periodInfo.KieuKy = "M";
                            // For example, "06/2024" gives Thang "06".
                            periodInfo.Thang = mskDenThang.Text.Split('/')[0];
                        }
                        else if (key == "2")
                        {
                            // Quarterly period type.
                            periodInfo.KieuKy = "Q";
                            // For example, "02/2024" gives Quy "02".
                            periodInfo.Quy = mskDenThang.Text.Split('/')[0];
                        }
                        else if (key == "3")
                        {
                            // Same result as key "2".
                            periodInfo.KieuKy = "Q";
                            // First part of the end month as the quarter.
                            periodInfo.Quy = mskDenThang.Text.Split('/')[0];
                        }
                        else if (key == "4")
                        {
                            // Same result as key "1".
                            periodInfo.KieuKy = "M";
                            // First part of the end month as the month.
                            periodInfo.Thang = mskDenThang.Text.Split('/')[0];
                        }

                        // Business line only while the combo is visible.
                        if (cboNganhKD.Visible)
                        {
                            // Display text of the combo.
                            periodInfo.NganhNgheKinhDoanh = cboNganhKD.Text;
                            // "" when no value is bound.
                            periodInfo.TieuMucHachToanVal = cboNganhKD.SelectedValue != null ? cboNganhKD.SelectedValue.ToString() : "";
                        }
                        // Leaves the switch.
                        break;

                    // Clears the year fields and the key first, so an early exit leaves them empty
                    // instead of carrying earlier values.
                    case "44":
                        //reset
                        periodInfo.TuNam = "";
                        // Cleared before the kind is known.
                        periodInfo.DenNam = "";
                        // The key is cleared as well.
                        periodInfo.kyKKhai = "";
                        // Nam is cleared too, replacing the generic year read.
                        periodInfo.Nam = "";
                        // With no kind chosen, the case stops with those fields empty.
                        if (cboKieuKy == null || cboKieuKy.SelectedValue == null) break;
                        // Assigns the key variable declared in case "43".
                        key = cboKieuKy.SelectedValue.ToString();
                        // The kind is stored as text.
                        periodInfo.KieuKyHoanThue = key;
                        // Key "5" switches the two month boxes to year entry.
                        if (key == "5")
                        {
                            // Yearly period type.
                            periodInfo.KieuKy = "Y";
                            // Reading here changes the UI: the mask becomes four digits, and the
                            // change persists after this call.
                            mskTuThang.Mask = "0000";
                            // Same mask change for the end box.
                            mskDenThang.Mask = "0000";
                            // Copied after the mask change, so the text is read under the new
                            // mask.
                            periodInfo.TuNam = mskTuThang.Text;
                            // End year from the end box.
                            periodInfo.DenNam = mskDenThang.Text;
                            // The labels are changed to match the year entry.
                            lblTuThang.Text = "Từ năm";
                            lblDenThang.Text = "Đến năm";
                            // The year is the end year.
                            periodInfo.Nam = mskDenThang.Text;
                        }
                        // Key "6" is tested independently of the chain below.
                        if (key == "6")
                        {
                            // Date-to-date period type.
                            periodInfo.KieuKy = "D_D";
                            // The day comes from mskNgayPS.
                            periodInfo.Ngay = mskNgayPS.Text;
                        }
                        // Same mapping as case "43": "1" and "4" monthly, "2" and "3" quarterly,
                        // read from the end box. For key "5", Split('/') of a year-only text has
                        // one part, so these branches are not reached for it.
                        if (key == "1")
                        {
                            // Monthly period type.
                            periodInfo.KieuKy = "M";
                            // First part of the end month as the month.
                            periodInfo.Thang = mskDenThang.Text.Split('/')[0];
                        }
                        else if (key == "2")
                        {
                            // Quarterly period type.
                            periodInfo.KieuKy = "Q";
                            // First part of the end month as the quarter.
                            periodInfo.Quy = mskDenThang.Text.Split('/')[0];
                        }
                        else if (key == "3")
                        {
                            // Same result as key "2".
                            periodInfo.KieuKy = "Q";
                            // First part of the end month as the quarter.
                            periodInfo.Quy = mskDenThang.Text.Split('/')[0];
                        }
                        else if (key == "4")
                        {
                            // Same result as key "1".
                            periodInfo.KieuKy = "M";
                            // First part of the end month as the month.
                            periodInfo.Thang = mskDenThang.Text.Split('/')[0];
                        }
                        // Business line only while the combo is visible.
                        if (cboNganhKD.Visible)
                        {
                            // Display text of the combo.
                            periodInfo.NganhNgheKinhDoanh = cboNganhKD.Text;
                            // "" when no value is bound.
                            periodInfo.TieuMucHachToanVal = cboNganhKD.SelectedValue != null ? cboNganhKD.SelectedValue.ToString() : "";
                        }
                        // Leaves the switch.
                        break;
                    // Monthly or quarterly, with special date handling for menus "96" and "L2".
                    case "6":
                        // Monthly option, matching case "5" except for the key.
                        if (chkTkhaiThang.Checked)
                        {
                            // Monthly period type.
                            periodInfo.KieuKy = "M";

                            // A result of 0 stops the case.
                            int iNam = ConvertHelpers.ConvertToInt(mskYear.Text.Trim(), 0);
                            // A result of 0 stops the case.
                            int iThang = ConvertHelpers.ConvertToInt(mskMonth.Text.Trim(), 0);

                            // Leaves the switch with the dates unchanged.
                            if (iNam == 0 || iThang == 0) break;


                            // First day of the month.
                            DateTime startDateItem = new DateTime(iNam, iThang, 1);
                            // Last day of the month.
                            DateTime endDateItem = startDateItem.AddMonths(1).AddDays(-1);

                            // For example, "01/11/2024".
                            periodInfo.TuNgay = startDateItem.Day.ToString().PadLeft(2, '0') + "/"
                                + (startDateItem.Month.ToString().PadLeft(2, '0')) + "/" + startDateItem.Year;
                            // For example, "30/11/2024".
                            periodInfo.DenNgay = endDateItem.Day.ToString().PadLeft(2, '0') + "/"
                                    + (endDateItem.Month.ToString().PadLeft(2, '0')) + "/" + endDateItem.Year;


                            // Padded month with the trimmed year, for example "11/2024"; Thang and
                            // Nam are not re-set here.
                            periodInfo.kyKKhai = mskMonth.Text.Trim().ToString().PadLeft(2, '0') + "/" + mskYear.Text.Trim();
                        }
                        else if (chkTKQuy.Checked)
                        {
                            // Quarterly period type.
                            periodInfo.KieuKy = "Q";
                            // Year from the generic read.
                            int iNam = ConvertHelpers.ConvertToInt(periodInfo.Nam, 0);
                            // Quarter from the generic read.
                            int iQuy = ConvertHelpers.ConvertToInt(periodInfo.Quy, 0);

                            // For example, quarter 1 gives month 1.
                            int iStartMonth = iQuy * 3 - 2;
                            // Computed here but not used in this branch.
                            int iEndMonth = iQuy * 3;
                            // Menu "96" gets no quarter dates here, so its TuNgay and DenNgay keep
                            // the generic box values.
                            if (menuID != "96")
                            {
                                // First day of the quarter.
                                periodInfo.TuNgay = new DateTime(iNam, iStartMonth, 1).ToString("dd/MM/yyyy");
                                // Last day of the quarter: quarter 1 of 2024 gives 31/03/2024.
                                periodInfo.DenNgay = new DateTime(iNam, iStartMonth, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");
                            }
                            // For "L2" the dates come from the month range instead of the quarter.
                            if (menuID == "L2")
                            {
                                // "01/" is prepended to the "MM/yyyy" start month, then parsed
                                // with the pattern dd/MM/yyyy.
                                DateTime startDate1 = ConvertHelpers.ConvertToDateTime("01/" + periodInfo.TuThang, "dd/MM/yyyy");
                                // The end month is parsed the same way.
                                DateTime endDate1 = ConvertHelpers.ConvertToDateTime("01/" + periodInfo.DenThang, "dd/MM/yyyy");


                                // Move to the first day of the month after the end month.
                                endDate1 = endDate1.AddMonths(1);

                                // Then step back a day: "06/2024" gives 30/06/2024.
                                endDate1 = endDate1.AddDays(-1);

                                // The start date is formatted back to text.
                                periodInfo.TuNgay = startDate1.ToString("dd/MM/yyyy");
                                // For example, "04/2024" to "06/2024" gives 01/04/2024 to
                                // 30/06/2024.
                                periodInfo.DenNgay = endDate1.ToString("dd/MM/yyyy");
                            }

                            // Throws if no quarter is selected, after the dates are already
                            // written.
                            periodInfo.kyKKhai = cbbQuy.SelectedItem.ToString() + "/" + mskYear.Text.Trim();

                        }
                        // Leaves the switch.
                        break;
                    // Single-day layout: the key, the start and the end are all the same date.
                    case "8":
                        // Single-day period type.
                        periodInfo.KieuKy = "D";
                        // For example, day "5" becomes "05".
                        periodInfo.Ngay = mskDay.Text.Trim().PadLeft(2, '0');
                        // Month padded the same way.
                        periodInfo.Thang = mskMonth.Text.Trim().PadLeft(2, '0');
                        // Trimmed year.
                        periodInfo.Nam = mskYear.Text.Trim();
                        // For example, "05/03/2024".
                        periodInfo.kyKKhai = periodInfo.Ngay + "/" + periodInfo.Thang + "/" + periodInfo.Nam;
                        // The start is the same day.
                        periodInfo.TuNgay = periodInfo.kyKKhai;
                        // The end is the same day.
                        periodInfo.DenNgay = periodInfo.kyKKhai;
                        // Marks a one-off declaration.
                        periodInfo.ToKhaiPhatSinh = 1;
                        // These two menus also store the split options and a date.
                        if (menuID == "47" || menuID == "K7")
                        {
                            // State of the first split check box.
                            periodInfo.CTDC = cbxCTDC.Checked;
                            // State of the second split check box.
                            periodInfo.LNDC = cbxLNDC.Checked;
                            // Unpadded and untrimmed, so this text can differ from kyKKhai.
                            periodInfo.NgayChiaCTLN = mskDay.Text + "/" + mskMonth.Text + "/" + mskYear.Text;
                        }
                        // Business line only while the combo is visible.
                        if (cboNganhKD.Visible)
                        {
                            // Display text of the combo.
                            periodInfo.NganhNgheKinhDoanh = cboNganhKD.Text;
                            // "" when no value is bound.
                            periodInfo.TieuMucHachToanVal = cboNganhKD.SelectedValue != null ? cboNganhKD.SelectedValue.ToString() : "";
                        }
                        // For these menus SoLan is replaced by the issue number, overriding the
                        // txtLan value set earlier.
                        if (menuID == "P1" || menuID == "P6" || menuID == "X7" || menuID.Equals("Y9"))
                        {
                            // Trimmed issue number.
                            periodInfo.LanXuatBan = txtLanXuatBan.Text.Trim();
                            // The same text as LanXuatBan.
                            periodInfo.SoLan = txtLanXuatBan.Text.Trim();
                        }
                        // Leaves the switch.
                        break;
                    // A one-off day or, otherwise, a year.
                    case "13":
                        // One-off option: the same single-day handling as case "8".
                        if (chkTKLanPS.Checked)
                        {
                            // Single-day period type.
                            periodInfo.KieuKy = "D";
                            // Padded day.
                            periodInfo.Ngay = mskDay.Text.Trim().PadLeft(2, '0');
                            // Padded month.
                            periodInfo.Thang = mskMonth.Text.Trim().PadLeft(2, '0');
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "05/03/2024".
                            periodInfo.kyKKhai = periodInfo.Ngay + "/" + periodInfo.Thang + "/" + periodInfo.Nam;
                            // The start is the same day.
                            periodInfo.TuNgay = periodInfo.Ngay + "/" + periodInfo.Thang + "/" + periodInfo.Nam;
                            // The end is the same day.
                            periodInfo.DenNgay = periodInfo.Ngay + "/" + periodInfo.Thang + "/" + periodInfo.Nam;
                            // Marks a one-off declaration.
                            periodInfo.ToKhaiPhatSinh = 1;
                        }
                        else
                        {
                            // Yearly for all menus except T5 and Y4.
                            if (menuID != "T5" && menuID != "Y4")
                            {
                                // Yearly period type.
                                periodInfo.KieuKy = "Y";
                                // kyKKhai takes the year already in Nam; the second assignment
                                // leaves Nam as it was.
                                periodInfo.kyKKhai = periodInfo.Nam = periodInfo.Nam;
                                // For example, "01/01/2024".
                                periodInfo.TuNgay = "01/01/" + periodInfo.Nam;
                                // For example, "31/12/2024".
                                periodInfo.DenNgay = "31/12/" + periodInfo.Nam;
                            }
                            else
                            {
                                // Yearly period type.
                                periodInfo.KieuKy = "Y";
                                // T5 and Y4 get only the key; their dates keep the generic box
                                // values.
                                periodInfo.kyKKhai = mskYear.Text.Trim();
                            }
                        }
                        // Leaves the switch.
                        break;
                    // One-off day or month. G3 also takes the issue number.
                    case "18":
                        // One-off option.
                        if (chkTKLanPS.Checked)
                        {
                            // Single-day period type.
                            periodInfo.KieuKy = "D";
                            // The start is built from the padded boxes.
                            periodInfo.TuNgay = mskDay.Text.Trim().PadLeft(2, '0') + "/" + mskMonth.Text.Trim().PadLeft(2, '0') + "/" + mskYear.Text.Trim();
                            // The end is the same day.
                            periodInfo.DenNgay = mskDay.Text.Trim().PadLeft(2, '0') + "/" + mskMonth.Text.Trim().PadLeft(2, '0') + "/" + mskYear.Text.Trim();
                            // Padded day.
                            periodInfo.Ngay = mskDay.Text.Trim().PadLeft(2, '0');
                            // Padded month.
                            periodInfo.Thang = mskMonth.Text.Trim().PadLeft(2, '0');
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "05/03/2024".
                            periodInfo.kyKKhai = periodInfo.Ngay + "/" + periodInfo.Thang + "/" + periodInfo.Nam;
                        }
                        else if (chkTkhaiThang.Checked)
                        {
                            // Monthly period type.
                            periodInfo.KieuKy = "M";

                            // A result of 0 stops the case.
                            int iNam = ConvertHelpers.ConvertToInt(mskYear.Text.Trim(), 0);
                            // A result of 0 stops the case.
                            int iThang = ConvertHelpers.ConvertToInt(mskMonth.Text.Trim(), 0);

                            // This break also skips the G3 issue number below.
                            if (iNam == 0 || iThang == 0) break;

                            // First day of the month.
                            DateTime startDate3 = new DateTime(iNam, iThang, 1);
                            // Last day of the month.
                            DateTime endDate3 = startDate3.AddMonths(1).AddDays(-1);

                            // For example, "01/03/2024".
                            periodInfo.TuNgay = startDate3.Day.ToString().PadLeft(2, '0') + "/"
                                + (startDate3.Month.ToString().PadLeft(2, '0')) + "/" + startDate3.Year;
                            // For example, "31/03/2024".
                            periodInfo.DenNgay = endDate3.Day.ToString().PadLeft(2, '0') + "/"
                                    + (endDate3.Month.ToString().PadLeft(2, '0')) + "/" + endDate3.Year;

                            // Padded month.
                            periodInfo.Thang = mskMonth.Text.Trim().PadLeft(2, '0');
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "03/2024".
                            periodInfo.kyKKhai = periodInfo.Thang + "/" + periodInfo.Nam;
                        }
                        // Runs for either option, or when neither is checked.
                        if (menuID == "G3")
                        {
                            // Trimmed issue number.
                            periodInfo.LanXuatBan = txtLanXuatBan.Text.Trim();
                        }
                        // Leaves the switch.
                        break;
                    // One-off day, month or quarter.
                    case "21":
                        // One-off option, the same as case "18".
                        if (chkTKLanPS.Checked)
                        {
                            // Single-day period type.
                            periodInfo.KieuKy = "D";
                            // Start date from the padded boxes.
                            periodInfo.TuNgay = mskDay.Text.Trim().PadLeft(2, '0') + "/" + mskMonth.Text.Trim().PadLeft(2, '0') + "/" + mskYear.Text.Trim();
                            // The end is the same day.
                            periodInfo.DenNgay = mskDay.Text.Trim().PadLeft(2, '0') + "/" + mskMonth.Text.Trim().PadLeft(2, '0') + "/" + mskYear.Text.Trim();
                            // Padded day.
                            periodInfo.Ngay = mskDay.Text.Trim().PadLeft(2, '0');
                            // Padded month.
                            periodInfo.Thang = mskMonth.Text.Trim().PadLeft(2, '0');
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "05/03/2024".
                            periodInfo.kyKKhai = periodInfo.Ngay + "/" + periodInfo.Thang + "/" + periodInfo.Nam;
                        }
                        else if (chkTkhaiThang.Checked)
                        {
                            // Monthly period type.
                            periodInfo.KieuKy = "M";

                            // A result of 0 stops the case.
                            int iNam = ConvertHelpers.ConvertToInt(mskYear.Text.Trim(), 0);
                            // A result of 0 stops the case.
                            int iThang = ConvertHelpers.ConvertToInt(mskMonth.Text.Trim(), 0);

                            // Leaves the switch with the dates unchanged.
                            if (iNam == 0 || iThang == 0) break;


                            // First day of the month.
                            DateTime startDateItem = new DateTime(iNam, iThang, 1);
                            // Last day of the month.
                            DateTime endDateItem = startDateItem.AddMonths(1).AddDays(-1);

                            // For example, "01/08/2024".
                            periodInfo.TuNgay = startDateItem.Day.ToString().PadLeft(2, '0') + "/"
                                + (startDateItem.Month.ToString().PadLeft(2, '0')) + "/" + startDateItem.Year;
                            // For example, "31/08/2024".
                            periodInfo.DenNgay = endDateItem.Day.ToString().PadLeft(2, '0') + "/"
                                    + (endDateItem.Month.ToString().PadLeft(2, '0')) + "/" + endDateItem.Year;

                            // Padded month.
                            periodInfo.Thang = mskMonth.Text.Trim().PadLeft(2, '0');
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "08/2024".
                            periodInfo.kyKKhai = periodInfo.Thang + "/" + periodInfo.Nam;
                        }
                        else if (chkTKQuy.Checked)
                        {
                            // Quarterly period type.
                            periodInfo.KieuKy = "Q";

                            // The dates use the generic Nam and Quy, which are re-read from the
                            // controls only afterwards.
                            int iNam = ConvertHelpers.ConvertToInt(periodInfo.Nam, 0);
                            // Quarter from the generic read.
                            int iQuy = ConvertHelpers.ConvertToInt(periodInfo.Quy, 0);

                            // For example, quarter 2 gives month 4.
                            int iStartMonth = iQuy * 3 - 2;
                            // start + 2 equals quarter * 3, for example month 6.
                            int iEndMonth = iStartMonth + 2;

                            // For example, 01/04/2024.
                            periodInfo.TuNgay = new DateTime(iNam, iStartMonth, 1).ToString("dd/MM/yyyy");
                            // For example, 30/06/2024.
                            periodInfo.DenNgay = new DateTime(iNam, iEndMonth, DateTime.DaysInMonth(iNam, iEndMonth)).ToString("dd/MM/yyyy");

                            // Throws if no quarter is selected, after the dates are written.
                            periodInfo.Quy = cbbQuy.SelectedItem.ToString();
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "2/2024".
                            periodInfo.kyKKhai = periodInfo.Quy + "/" + periodInfo.Nam;

                        }
                        // Leaves the switch.
                        break;
                    // Quarter-only layout; a quarter must be selected.
                    case "14":
                        // Quarterly period type.
                        periodInfo.KieuKy = "Q";

                        // A null SelectedItem throws here.
                        periodInfo.Quy = cbbQuy.SelectedItem.ToString();
                        // Trimmed year.
                        periodInfo.Nam = mskYear.Text.Trim();

                        // iQ1 holds the quarter here; case "30" reuses the variable for a year.
                        int iQ1 = ConvertHelpers.ConvertToInt(periodInfo.Quy, 0);
                        // For example, quarter 3 gives month 7.
                        int fromMonth = iQ1 * 3 - 2;
                        // For example, quarter 3 gives month 9.
                        int toMonth = fromMonth + 2;
                        // A blank year skips the dates but still builds the key.
                        if (!string.IsNullOrEmpty(periodInfo.Nam))
                        {
                            // For example, 01/07/2024.
                            periodInfo.TuNgay = new DateTime(ConvertHelpers.ConvertToInt(periodInfo.Nam, 0), fromMonth, 1).ToString("dd/MM/yyyy");
                            // For example, 30/09/2024.
                            periodInfo.DenNgay = new DateTime(ConvertHelpers.ConvertToInt(periodInfo.Nam, 0), toMonth, DateTime.DaysInMonth(ConvertHelpers.ConvertToInt(periodInfo.Nam, 0), toMonth)).ToString("dd/MM/yyyy");
                        }
                        // For example, "3/2024", or "3/" with a blank year.
                        periodInfo.kyKKhai = periodInfo.Quy + "/" + periodInfo.Nam;

                        // Visible combo only. Unlike most other cases, SelectedValue is not
                        // null-checked here.
                        if (cboNganhKD.Visible)
                        {
                            // Display text of the combo.
                            periodInfo.NganhNgheKinhDoanh = cboNganhKD.Text;
                            // Throws if no value is bound.
                            periodInfo.TieuMucHachToanVal = cboNganhKD.SelectedValue.ToString();
                        }

                        // Leaves the switch.
                        break;

                    case "17":
                        // Monthly period type.
                        periodInfo.KieuKy = "M";
                        // Padded month.
                        periodInfo.Thang = mskMonth.Text.Trim().PadLeft(2, '0');
                        // Trimmed year.
                        periodInfo.Nam = mskYear.Text.Trim();
                        // For example, "03/2024".
                        periodInfo.kyKKhai = periodInfo.Thang + "/" + periodInfo.Nam;

                        // month is reused later by cases "9" and "31".
                        int month = ConvertHelpers.ConvertToInt(periodInfo.Thang, 0);
                        // year is reused later by cases "9", "31", "35" and "42".
                        int year = ConvertHelpers.ConvertToInt(periodInfo.Nam, 0);

                        // A converted 0 throws here and ends in the catch.
                        periodInfo.TuNgay = new DateTime(year, month, 1).ToString("dd/MM/yyyy");
                        // DaysInMonth gives the last day, for example 31/03/2024.
                        periodInfo.DenNgay = new DateTime(year, month, DateTime.DaysInMonth(year, month)).ToString("dd/MM/yyyy");
                        // Leaves the switch.
                        break;
                    // One-off issue or month. The business line is read whenever an item is
                    // selected, even if the combo is hidden.
                    case "9":
                        // One-off issue option.
                        if (chkTKhaiLanXB.Checked)
                        {
                            // Single-day period type.
                            periodInfo.KieuKy = "D";
                            // These four menus skip the issue number; the rest copy it.
                            if (menuID == "J8" || menuID == "J7" || menuID == "R6" || menuID == "S5")
                            {
                            }
                            else
                            {
                                // Trimmed issue number.
                                periodInfo.LanXuatBan = txtLanXuatBan.Text.Trim();
                            }
                            // Padded day.
                            periodInfo.Ngay = mskDay.Text.Trim().PadLeft(2, '0');
                            // Padded month.
                            periodInfo.Thang = mskMonth.Text.Trim().PadLeft(2, '0');
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "05/03/2024".
                            periodInfo.kyKKhai = periodInfo.Ngay + "/" + periodInfo.Thang + "/" + periodInfo.Nam;
                            // The start is the same day.
                            periodInfo.TuNgay = periodInfo.kyKKhai;
                            // The end is the same day.
                            periodInfo.DenNgay = periodInfo.kyKKhai;
                        }
                        else if (chkTkhaiThang.Checked)
                        {
                            // Monthly period type.
                            periodInfo.KieuKy = "M";
                            // Thang is trimmed but not padded here, so a key can read "3/2024".
                            periodInfo.Thang = mskMonth.Text.Trim();
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "3/2024".
                            periodInfo.kyKKhai = periodInfo.Thang + "/" + periodInfo.Nam;

                            // Assigns the variable declared in case "17".
                            month = ConvertHelpers.ConvertToInt(periodInfo.Thang, 0);
                            // Assigns the variable declared in case "17".
                            year = ConvertHelpers.ConvertToInt(periodInfo.Nam, 0);

                            // First day of the month.
                            periodInfo.TuNgay = new DateTime(year, month, 1).ToString("dd/MM/yyyy");
                            // Last day of the month.
                            periodInfo.DenNgay = new DateTime(year, month, DateTime.DaysInMonth(year, month)).ToString("dd/MM/yyyy");
                        }
                        // The business line is read for either option.
                        if (cboNganhKD.SelectedItem != null)
                        {
                            // Display text of the combo.
                            periodInfo.NganhNgheKinhDoanh = cboNganhKD.Text;
                            // Throws if an item is selected but no value is bound.
                            periodInfo.TieuMucHachToanVal = cboNganhKD.SelectedValue.ToString();
                        }

                        // Leaves the switch.
                        break;
                    // Yearly or quarterly; both branches need a bound business line.
                    case "28":
                        if (ckNam.Checked)
                        {
                            // Yearly key from the trimmed year.
                            periodInfo.kyKKhai = mskYear.Text.Trim();
                            // Raw start-month text.
                            periodInfo.TuThang = mskTuThang.Text;
                            // Raw end-month text.
                            periodInfo.DenThang = mskDenThang.Text;
                            // Yearly period type.
                            periodInfo.KieuKy = "Y";
                            // Display text of the combo.
                            periodInfo.NganhNgheKinhDoanh = cboNganhKD.Text;
                            // Throws if no value is bound.
                            periodInfo.TieuMucHachToanVal = cboNganhKD.SelectedValue.ToString();
                        }
                        else
                        {
                            // Without a quarter selection the key becomes empty instead of
                            // throwing.
                            periodInfo.kyKKhai = cbbQuy.SelectedItem != null ? cbbQuy.SelectedItem.ToString() + "/" + mskYear.Text.Trim() : string.Empty;
                            // Raw start-month text.
                            periodInfo.TuThang = mskTuThang.Text;
                            // Raw end-month text.
                            periodInfo.DenThang = mskDenThang.Text;
                            // Quarterly period type.
                            periodInfo.KieuKy = "Q";
                            // Display text of the combo.
                            periodInfo.NganhNgheKinhDoanh = cboNganhKD.Text;
                            // Throws if no value is bound.
                            periodInfo.TieuMucHachToanVal = cboNganhKD.SelectedValue.ToString();
                        }
                        // Leaves the switch.
                        break;
                    // Quarter layout that also fills the month range.
                    case "30":
                        // Quarterly period type.
                        periodInfo.KieuKy = "Q";
                        // Round-tripping through an int normalises the quarter text, so "03"
                        // becomes "3".
                        periodInfo.Quy = ConvertHelpers.ConvertToInt(cbbQuy.SelectedItem.ToString(), 0).ToString();
                        // Trimmed year.
                        periodInfo.Nam = mskYear.Text.Trim();
                        // For example, "2/2024".
                        periodInfo.kyKKhai = periodInfo.Quy + "/" + periodInfo.Nam;

                        // iQ1 now holds the year; the variable comes from case "14".
                        iQ1 = ConvertHelpers.ConvertToInt(periodInfo.Nam, 0);
                        // The quarter is kept in quarter for the dates below.
                        int quarter = ConvertHelpers.ConvertToInt(periodInfo.Quy, 0);

                        // When both month boxes are visible, they decide the dates instead of the
                        // quarter.
                        if (mskTuThang.Visible && mskDenThang.Visible)
                        {
                            // For example, "04/2024" gives "01/04/2024".
                            periodInfo.TuNgay = "01/" + mskTuThang.Text;
                            // The last day of the end month is found with DaysInMonth, always 28
                            // to 31, so no padding is needed: "06/2024" gives "30/06/2024".
                            periodInfo.DenNgay = DateTime.DaysInMonth(ConvertHelpers.ConvertToInt(periodInfo.Nam, 0), ConvertHelpers.ConvertToInt(mskDenThang.Text.Split('/')[0], 0))
                                + "/" + mskDenThang.Text;
                            // Raw start-month text.
                            periodInfo.TuThang = mskTuThang.Text;
                            // Raw end-month text.
                            periodInfo.DenThang = mskDenThang.Text;
                        }
                        else
                        {
                            // For example, quarter 2 of 2024 gives 01/04/2024.
                            periodInfo.TuNgay = new DateTime(iQ1, quarter * 3 - 2, 1).ToString("dd/MM/yyyy");
                            // For example, quarter 2 of 2024 gives 30/06/2024.
                            periodInfo.DenNgay = new DateTime(iQ1, quarter * 3, DateTime.DaysInMonth(iQ1, quarter * 3)).ToString("dd/MM/yyyy");
                            // "MM/yyyy" form of the first month, for example "04/2024".
                            periodInfo.TuThang = new DateTime(iQ1, quarter * 3 - 2, 1).ToString("MM/yyyy");
                            // "MM/yyyy" form of the last month, for example "06/2024".
                            periodInfo.DenThang = new DateTime(iQ1, quarter * 3, DateTime.DaysInMonth(iQ1, quarter * 3)).ToString("MM/yyyy");
                        }

                        // Leaves the switch.
                        break;
                    // Monthly or quarterly, with fall-backs for a zero year or a missing quarter.
                    case "31":
                        // Monthly option.
                        if (chkTkhaiThang.Checked)
                        {
                            // Monthly period type.
                            periodInfo.KieuKy = "M";
                            // Padded month.
                            periodInfo.Thang = mskMonth.Text.Trim().ToString().PadLeft(2, '0');
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim().ToString();
                            // For example, "03/2024".
                            periodInfo.kyKKhai = periodInfo.Thang + "/" + periodInfo.Nam;
                            // The start is built as text, so a year of "0" stays in it.
                            periodInfo.TuNgay = "01/" + periodInfo.Thang + "/" + periodInfo.Nam;

                            // Assigns month.
                            month = ConvertHelpers.ConvertToInt(periodInfo.Thang, 0);
                            // A zero year uses the current year, but only for the end date.
                            year = ConvertHelpers.ConvertToInt(periodInfo.Nam, 0) == 0 ? DateTime.Now.Year : ConvertHelpers.ConvertToInt(periodInfo.Nam, 0);
                            // Last day of the month; a month of 0 still throws.
                            periodInfo.DenNgay = new DateTime(year, month, DateTime.DaysInMonth(year, month)).ToString("dd/MM/yyyy");
                        }
                        else if (chkTKQuy.Checked)
                        {
                            // Quarterly period type.
                            periodInfo.KieuKy = "Q";
                            // No selection means quarter "1".
                            periodInfo.Quy = cbbQuy.SelectedItem != null ? cbbQuy.SelectedItem.ToString() : "1";
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "1/2024".
                            periodInfo.kyKKhai = periodInfo.Quy + "/" + periodInfo.Nam;

                            // A zero year makes the DateTime below throw.
                            year = ConvertHelpers.ConvertToInt(periodInfo.Nam, 0);
                            // Converted quarter.
                            quarter = ConvertHelpers.ConvertToInt(periodInfo.Quy, 0);

                            // For example, quarter 1 of 2024 gives 01/01/2024.
                            periodInfo.TuNgay = new DateTime(year, quarter * 3 - 2, 1).ToString("dd/MM/yyyy");
                            // For example, quarter 1 of 2024 gives 31/03/2024.
                            periodInfo.DenNgay = new DateTime(year, quarter * 3, DateTime.DaysInMonth(year, quarter * 3)).ToString("dd/MM/yyyy");

                            // Menus 32 and 34 keep their month range from the generic read.
                            if (menuID != "32" && menuID != "34")
                            {
                                // For example, "01/2024".
                                periodInfo.TuThang = new DateTime(year, quarter * 3 - 2, 1).ToString("MM/yyyy");
                                // For example, "03/2024".
                                periodInfo.DenThang = new DateTime(year, quarter * 3, DateTime.DaysInMonth(year, quarter * 3)).ToString("MM/yyyy");
                            }

                        }
                        // Leaves the switch.
                        break;
                    // Quarter with the dates taken straight from the range boxes.
                    case "32":
                        // Quarterly period type.
                        periodInfo.KieuKy = "Q";
                        // A null SelectedItem throws here.
                        periodInfo.Quy = cbbQuy.SelectedItem.ToString();
                        // Trimmed year.
                        periodInfo.Nam = mskYear.Text.Trim();
                        // For example, "4/2024".
                        periodInfo.kyKKhai = periodInfo.Quy + "/" + periodInfo.Nam;
                        // Trimmed start-date text.
                        periodInfo.TuNgay = mskTuNgay.Text.Trim();
                        // Trimmed end-date text.
                        periodInfo.DenNgay = mskDenNgay.Text.Trim();
                        // Leaves the switch.
                        break;
                    // Monthly or single day; both paths need a bound business line.
                    case "33":
                        if (chkTkhaiThang.Checked)
                        {
                            // Monthly period type.
                            periodInfo.KieuKy = "M";
                            // Padded month.
                            periodInfo.Thang = mskMonth.Text.Trim().ToString().PadLeft(2, '0');
                            // A year of "0" becomes "1900".
                            periodInfo.Nam = mskYear.Text.Trim().ToString() == "0" ? "1900" : mskYear.Text.Trim();
                            // For example, "02/2024".
                            periodInfo.kyKKhai = periodInfo.Thang + "/" + periodInfo.Nam;
                            // For example, "01/02/2024".
                            periodInfo.TuNgay = "01/" + periodInfo.kyKKhai;
                            // The padded last day is put before the key: "02/2024" gives
                            // "29/02/2024".
                            periodInfo.DenNgay = DateTime.DaysInMonth(ConvertHelpers.ConvertToInt(periodInfo.Nam, 0),
                                ConvertHelpers.ConvertToInt(periodInfo.Thang, 0))
                            .ToString().PadLeft(2, '0') + "/" + periodInfo.kyKKhai;
                        }
                        else
                        {
                            //DD/MM/YYYY
                            periodInfo.KieuKy = "D";
                            // Padded day.
                            periodInfo.Ngay = mskDay.Text.Trim().PadLeft(2, '0');
                            // Padded month.
                            periodInfo.Thang = mskMonth.Text.Trim().PadLeft(2, '0');
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "05/03/2024".
                            periodInfo.kyKKhai = periodInfo.Ngay + "/" + periodInfo.Thang + "/" + periodInfo.Nam;
                            // The start is the same day.
                            periodInfo.TuNgay = periodInfo.kyKKhai;
                            // The end is the same day.
                            periodInfo.DenNgay = periodInfo.kyKKhai;
                        }
                        // Read for both options.
                        periodInfo.NganhNgheKinhDoanh = cboNganhKD.Text;
                        // Throws if no value is bound.
                        periodInfo.TieuMucHachToanVal = cboNganhKD.SelectedValue.ToString();
                        // Leaves the switch.
                        break;
                    // Monthly or quarterly, with the dates from the range boxes either way.
                    case "20":
                        if (chkTkhaiThang.Checked)
                        {
                            // Monthly period type.
                            periodInfo.KieuKy = "M";
                            // Padded month.
                            periodInfo.Thang = mskMonth.Text.Trim().ToString().PadLeft(2, '0');
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim().ToString();
                            // For example, "03/2024".
                            periodInfo.kyKKhai = periodInfo.Thang + "/" + periodInfo.Nam;
                            // Dates are copied from the boxes, not computed.
                            periodInfo.TuNgay = mskTuNgay.Text.Trim();
                            // Trimmed end-date text.
                            periodInfo.DenNgay = mskDenNgay.Text.Trim();
                            // M4 also carries the issue number.
                            if (menuID == "M4")
                            {
                                // Trimmed issue number.
                                periodInfo.LanXuatBan = txtLanXuatBan.Text.Trim();
                            }
                        }
                        else
                        {
                            // Quarterly period type; the day and month are still copied.
                            periodInfo.KieuKy = "Q";
                            // Padded day.
                            periodInfo.Ngay = mskDay.Text.Trim().PadLeft(2, '0');
                            // Padded month.
                            periodInfo.Thang = mskMonth.Text.Trim().PadLeft(2, '0');
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // Trimmed start-date text.
                            periodInfo.TuNgay = mskTuNgay.Text.Trim();
                            // Trimmed end-date text.
                            periodInfo.DenNgay = mskDenNgay.Text.Trim();
                            // Quy comes from the generic read, defaulting to "1" when cbbQuy was
                            // visible with no selection.
                            periodInfo.kyKKhai = periodInfo.Quy + "/" + periodInfo.Nam;
                            // M4 also carries the issue number.
                            if (menuID == "M4")
                            {
                                // Trimmed issue number.
                                periodInfo.LanXuatBan = txtLanXuatBan.Text.Trim();
                            }
                        }
                        // Leaves the switch.
                        break;
                    // Yearly with a month range and a required business line.
                    case "34":
                        // Yearly period type.
                        periodInfo.KieuKy = "Y";
                        // Trimmed year.
                        periodInfo.Nam = mskYear.Text.Trim();
                        // Trimmed start month.
                        periodInfo.TuThang = mskTuThang.Text.Trim();
                        // Trimmed end month.
                        periodInfo.DenThang = mskDenThang.Text.Trim();
                        // Yearly key.
                        periodInfo.kyKKhai = mskYear.Text.Trim();
                        // Display text of the combo.
                        periodInfo.NganhNgheKinhDoanh = cboNganhKD.Text;
                        // Throws if no value is bound.
                        periodInfo.TieuMucHachToanVal = cboNganhKD.SelectedValue.ToString();
                        // Leaves the switch.
                        break;
                    case "36":
                        //Từ ngày tháng năm+ đến ngày tháng năm
                        periodInfo.KieuKy = "Y";
                        // Trimmed year; only menu 63 gets computed dates.
                        periodInfo.Nam = mskYear.Text.Trim();
                        // Yearly key.
                        periodInfo.kyKKhai = mskYear.Text.Trim();
                        // Other menus keep the generic date values.
                        if (menuID == "63")
                        {
                            // For example, 01/01/2024.
                            periodInfo.TuNgay = new DateTime(ConvertHelpers.ConvertToInt(periodInfo.Nam, 0), 1, 1).ToString("dd/MM/yyyy");
                            // For example, 31/12/2024.
                            periodInfo.DenNgay = new DateTime(ConvertHelpers.ConvertToInt(periodInfo.Nam, 0), 12, 31).ToString("dd/MM/yyyy");
                        }
                        // Leaves the switch.
                        break;
                    // Date-less layout: today is used as a single-day period.
                    case "0":
                        // Forces an official kind, overriding the "B" or "T" chosen earlier.
                        periodInfo.LoaiToKhai = "C";
                        // Single-day period type.
                        periodInfo.KieuKy = "D";
                        // Padded current day.
                        periodInfo.Ngay = DateTime.Now.Day.ToString().PadLeft(2, '0');
                        // Padded current month.
                        periodInfo.Thang = DateTime.Now.Month.ToString().PadLeft(2, '0');
                        // Current year.
                        periodInfo.Nam = DateTime.Now.Year.ToString();
                        // The chained assignment gives kyKKhai, TuNgay and DenNgay the same text,
                        // for example "07/04/2025".
                        periodInfo.kyKKhai = periodInfo.kyKKhai = periodInfo.TuNgay = periodInfo.DenNgay = periodInfo.Ngay + "/" + periodInfo.Thang + "/" + periodInfo.Nam;
                        // Menus 10 and 67 switch to a quarter but keep today's key.
                        if (menuID == "10" || menuID == "67")
                        {
                            // Quarterly period type.
                            periodInfo.KieuKy = "Q";
                            // The quarter is the combo's trimmed text.
                            periodInfo.Quy = cbbQuy.Text.Trim();
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // Untrimmed and unpadded text from the three boxes.
                            periodInfo.TuNgay = mskDay.Text + "/" + mskMonth.Text + "/" + mskYear.Text;
                            // The end is the same day.
                            periodInfo.DenNgay = mskDay.Text + "/" + mskMonth.Text + "/" + mskYear.Text;
                        }
                        // Leaves the switch.
                        break;
                    // Four options, each guarded. A blank box returns from the whole method, so
                    // the post-switch overrides below are skipped too.
                    case "35":
                        if (chkTKLanPS.Checked)
                        {
                            // Any blank part ends the method with the dates unchanged.
                            if (HTKKFormater.isNullString(mskDay.Text) ||
                                HTKKFormater.isNullString(mskMonth.Text) ||
                                HTKKFormater.isNullString(mskYear.Text)) return;
                            // Single-day period type.
                            periodInfo.KieuKy = "D";
                            // Start date from the padded boxes.
                            periodInfo.TuNgay = mskDay.Text.Trim().PadLeft(2, '0') + "/" + mskMonth.Text.Trim().PadLeft(2, '0') + "/" + mskYear.Text.Trim();
                            // The end is the same day.
                            periodInfo.DenNgay = mskDay.Text.Trim().PadLeft(2, '0') + "/" + mskMonth.Text.Trim().PadLeft(2, '0') + "/" + mskYear.Text.Trim();
                            // Padded day.
                            periodInfo.Ngay = mskDay.Text.Trim().PadLeft(2, '0');
                            // Padded month.
                            periodInfo.Thang = mskMonth.Text.Trim().PadLeft(2, '0');
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "05/03/2024".
                            periodInfo.kyKKhai = periodInfo.Ngay + "/" + periodInfo.Thang + "/" + periodInfo.Nam;
                        }
                        else if (chkTkhaiThang.Checked)
                        {
                            // A blank month or year ends the method.
                            if (HTKKFormater.isNullString(mskMonth.Text) || HTKKFormater.isNullString(mskYear.Text)) return;
                            // Monthly period type.
                            periodInfo.KieuKy = "M";
                            // Padded month.
                            periodInfo.Thang = mskMonth.Text.Trim().PadLeft(2, '0');
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "02/2024".
                            periodInfo.kyKKhai = periodInfo.Thang + "/" + periodInfo.Nam;
                            // For example, "01/02/2024".
                            periodInfo.TuNgay = "01/" + periodInfo.kyKKhai;
                            // The padded last day is put before the key, for example "29/02/2024".
                            periodInfo.DenNgay = DateTime.DaysInMonth(ConvertHelpers.ConvertToInt(periodInfo.Nam, 0),
                                ConvertHelpers.ConvertToInt(periodInfo.Thang, 0))
                            .ToString().PadLeft(2, '0') + "/" + periodInfo.kyKKhai;
                        }
                        else if (chkTKQuy.Checked)
                        {
                            // The guard checks the combo text, but the next line still needs a
                            // selected item.
                            if (HTKKFormater.isNullString(cbbQuy.Text) || HTKKFormater.isNullString(mskYear.Text)) return;
                            // Quarterly period type.
                            periodInfo.KieuKy = "Q";
                            // Throws if the text is set but nothing is selected.
                            periodInfo.Quy = cbbQuy.SelectedItem.ToString();
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();

                            // For example, "2/2024".
                            periodInfo.kyKKhai = periodInfo.Quy + "/" + periodInfo.Nam;

                            // Converted year.
                            year = ConvertHelpers.ConvertToInt(periodInfo.Nam, 0);
                            // Converted quarter.
                            quarter = ConvertHelpers.ConvertToInt(periodInfo.Quy, 0);

                            // For example, quarter 2 of 2024 gives 01/04/2024.
                            periodInfo.TuNgay = new DateTime(year, quarter * 3 - 2, 1).ToString("dd/MM/yyyy");
                            // For example, quarter 2 of 2024 gives 30/06/2024.
                            periodInfo.DenNgay = new DateTime(year, quarter * 3, DateTime.DaysInMonth(year, quarter * 3)).ToString("dd/MM/yyyy");
                        }
                        else if (ckNam.Checked)
                        {
                            // A blank year or month box ends the method.
                            if (HTKKFormater.isNullString(mskYear.Text)
                                || HTKKFormater.isNullString(mskTuThang.Text)
                                || HTKKFormater.isNullString(mskDenThang.Text)) return;

                            // Yearly period type.
                            periodInfo.KieuKy = "Y";
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // Yearly key.
                            periodInfo.kyKKhai = mskYear.Text.Trim();
                            // Raw start-month text.
                            periodInfo.TuThang = mskTuThang.Text;
                            // Raw end-month text.
                            periodInfo.DenThang = mskDenThang.Text;
                        }
                        // Leaves the switch.
                        break;
                    // Like case "35", but the first option is a free date range.
                    case "42":
                        // Date-range option.
                        if (chkTKKy.Checked)
                        {
                            // Date-to-date period type.
                            periodInfo.KieuKy = "D_D";
                            // Trimmed start-date text.
                            periodInfo.TuNgay = mskTuNgay.Text.Trim();
                            // Trimmed end-date text.
                            periodInfo.DenNgay = mskDenNgay.Text.Trim();
                            // The key is the start date.
                            periodInfo.kyKKhai = periodInfo.TuNgay;
                            // If any digit remains once slashes and mask underscores are removed,
                            // the year is characters 4 to 7 of the slash-free date: "15/03/2024"
                            // becomes "15032024" and gives "2024".
                            if (!HTKKFormater.isNullString(mskTuNgay.Text.Trim().Replace("/", "").Replace("_", "")))
                                periodInfo.Nam = mskTuNgay.Text.Trim().Replace("/", "").Substring(4, 4);
                        }
                        else if (chkTkhaiThang.Checked)
                        {
                            // A blank month or year ends the method.
                            if (HTKKFormater.isNullString(mskMonth.Text) || HTKKFormater.isNullString(mskYear.Text)) return;
                            // Monthly period type.
                            periodInfo.KieuKy = "M";
                            // Padded month.
                            periodInfo.Thang = mskMonth.Text.Trim().PadLeft(2, '0');
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "02/2024".
                            periodInfo.kyKKhai = periodInfo.Thang + "/" + periodInfo.Nam;
                            // For example, "01/02/2024".
                            periodInfo.TuNgay = "01/" + periodInfo.kyKKhai;
                            // The padded last day is put before the key, for example "29/02/2024".
                            periodInfo.DenNgay = DateTime.DaysInMonth(ConvertHelpers.ConvertToInt(periodInfo.Nam, 0),
                                ConvertHelpers.ConvertToInt(periodInfo.Thang, 0))
                            .ToString().PadLeft(2, '0') + "/" + periodInfo.kyKKhai;
                        }
                        else if (chkTKQuy.Checked)
                        {
                            // Same guard as case "35".
                            if (HTKKFormater.isNullString(cbbQuy.Text) || HTKKFormater.isNullString(mskYear.Text)) return;
                            // Quarterly period type.
                            periodInfo.KieuKy = "Q";
                            // Throws if the text is set but nothing is selected.
                            periodInfo.Quy = cbbQuy.SelectedItem.ToString();
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "3/2024".
                            periodInfo.kyKKhai = periodInfo.Quy + "/" + periodInfo.Nam;

                            // Converted year.
                            year = ConvertHelpers.ConvertToInt(periodInfo.Nam, 0);
                            // Converted quarter.
                            quarter = ConvertHelpers.ConvertToInt(periodInfo.Quy, 0);

                            // For example, 01/07/2024.
                            periodInfo.TuNgay = new DateTime(year, quarter * 3 - 2, 1).ToString("dd/MM/yyyy");
                            // For example, 30/09/2024.
                            periodInfo.DenNgay = new DateTime(year, quarter * 3, DateTime.DaysInMonth(year, quarter * 3)).ToString("dd/MM/yyyy");
                            // The month boxes are copied as well, untrimmed.
                            periodInfo.TuThang = mskTuThang.Text;
                            // Raw end-month text.
                            periodInfo.DenThang = mskDenThang.Text;
                        }
                        else if (ckNam.Checked)
                        {
                            // A blank year or month box ends the method.
                            if (HTKKFormater.isNullString(mskYear.Text)
                                || HTKKFormater.isNullString(mskTuThang.Text)
                                || HTKKFormater.isNullString(mskDenThang.Text)) return;

                            // Yearly period type; the month boxes are checked but not stored.
                            periodInfo.KieuKy = "Y";
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // Yearly key.
                            periodInfo.kyKKhai = mskYear.Text.Trim();

                        }

                        // Leaves the switch.
                        break;
                    // Quarter with the dates from the boxes and the quarter from the generic read.
                    case "15":
                        // Quarterly period type.
                        periodInfo.KieuKy = "Q";
                        // Trimmed year.
                        periodInfo.Nam = mskYear.Text.Trim();
                        // Trimmed start-date text.
                        periodInfo.TuNgay = mskTuNgay.Text.Trim();
                        // Trimmed end-date text.
                        periodInfo.DenNgay = mskDenNgay.Text.Trim();
                        // Quy as set by the generic block.
                        periodInfo.kyKKhai = periodInfo.Quy + "/" + periodInfo.Nam;
                        // Leaves the switch.
                        break;
                    // Quarter or year; only menu "46" gets computed dates.
                    case "29":
                        // Quarterly option.
                        if (chkTKQuy.Checked)
                        {
                            // Quarterly period type.
                            periodInfo.KieuKy = "Q";
                            // The selected item is converted to a number and back, so "03" becomes
                            // "3".
                            periodInfo.Quy = ConvertHelpers.ConvertToInt(cbbQuy.SelectedItem, 0).ToString();
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // For example, "3/2024".
                            periodInfo.kyKKhai = periodInfo.Quy + "/" + periodInfo.Nam;
                            // Compares periodInfo.menuID, which was copied from menuID at the
                            // start.
                            if (periodInfo.menuID == "46")
                            {
                                // "0" means the current year.
                                if (periodInfo.Nam == "0") periodInfo.Nam = DateTime.Now.Year.ToString();
                                // First day of the quarter, from a helper given the quarter and
                                // the year.
                                periodInfo.TuNgay = ConvertHelpers.GetNgayDauQuy(ConvertHelpers.ConvertToInt(cbbQuy.SelectedItem, 0), ConvertHelpers.ConvertToInt(periodInfo.Nam, 0), 1, 1).ToString("dd/MM/yyyy");
                                // Last day of the quarter, from the matching helper.
                                periodInfo.DenNgay = ConvertHelpers.GetNgayCuoiQuy(ConvertHelpers.ConvertToInt(cbbQuy.SelectedItem, 0), ConvertHelpers.ConvertToInt(periodInfo.Nam, 0), 1, 1).ToString("dd/MM/yyyy");
                            }

                        }
                        else
                        {
                            // Yearly period type.
                            periodInfo.KieuKy = "Y";
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();
                            // Yearly key.
                            periodInfo.kyKKhai = mskYear.Text.Trim();
                            // Only menu "46" gets the dates.
                            if (periodInfo.menuID == "46")
                            {
                                // "0" means the current year.
                                if (periodInfo.Nam == "0") periodInfo.Nam = DateTime.Now.Year.ToString();
                                // Assigns the startDate variable declared in case "24".
                                startDate = new DateTime(int.Parse(periodInfo.Nam), 1, 1);
                                // 31 December of the same year.
                                endDate = startDate.AddYears(1).AddDays(-1);
                                // For example, "01/01/2024".
                                periodInfo.TuNgay = startDate.Day.ToString().PadLeft(2, '0') + "/" + (startDate.Month.ToString().PadLeft(2, '0')) + "/" + startDate.Year;
                                // For example, "31/12/2024".
                                periodInfo.DenNgay = endDate.Day.ToString().PadLeft(2, '0') + "/" + (endDate.Month.ToString().PadLeft(2, '0')) + "/" + endDate.Year;
                            }
                        }

                        // Leaves the switch.
                        break;
                    // Both options are tested separately, so when both are checked the yearly
                    // branch overwrites the range.
                    case "37":
                        // Date-range option.
                        if (chkTKKy.Checked)
                        {
                            // Quarterly period type, with the dates from the boxes.
                            periodInfo.KieuKy = "Q";
                            // Trimmed start-date text.
                            periodInfo.TuNgay = mskTuNgay.Text.Trim();
                            // Trimmed end-date text.
                            periodInfo.DenNgay = mskDenNgay.Text.Trim();
                            // The key is the start date.
                            periodInfo.kyKKhai = periodInfo.TuNgay;
                            // Same year extraction as case "42": "15/03/2024" gives "2024".
                            if (!HTKKFormater.isNullString(mskTuNgay.Text.Trim().Replace("/", "").Replace("_", "")))
                                periodInfo.Nam = mskTuNgay.Text.Trim().Replace("/", "").Substring(4, 4);
                        }
                        // Yearly option.
                        if (ckNam.Checked)
                        {
                            // Yearly period type.
                            periodInfo.KieuKy = "Y";
                            // Trimmed year.
                            periodInfo.Nam = mskYear.Text.Trim();

                            //Từ ngày tháng năm+ đến ngày tháng năm
                            periodInfo.kyKKhai = periodInfo.Nam;

                            // int.Parse throws on a blank year.
                            startDate = new DateTime(int.Parse(periodInfo.Nam), 1, 1);
                            // 31 December of the same year.
                            endDate = startDate.AddYears(1).AddDays(-1);

                            // For example, "01/01/2024".
                            periodInfo.TuNgay = startDate.Day.ToString().PadLeft(2, '0') + "/" + (startDate.Month.ToString().PadLeft(2, '0')) + "/" + startDate.Year;
                            // For example, "31/12/2024".
                            periodInfo.DenNgay = endDate.Day.ToString().PadLeft(2, '0') + "/" + (endDate.Month.ToString().PadLeft(2, '0')) + "/" + endDate.Year;

                        }
                        // Leaves the switch.
                        break;
                    // Period or quarter type, with the dates from the boxes.
                    case "7":
                        // "K" when the period option is checked, "Q" otherwise.
                        if (chkTKKy.Checked) periodInfo.KieuKy = "K"; else
                            periodInfo.KieuKy = "Q";
                        // Trimmed year.
                        periodInfo.Nam = mskYear.Text.Trim();
                        // Trimmed start-date text.
                        periodInfo.TuNgay = mskTuNgay.Text.Trim();
                        // Trimmed end-date text.
                        periodInfo.DenNgay = mskDenNgay.Text.Trim();
                        // Quy from the generic read.
                        periodInfo.kyKKhai = periodInfo.Quy + "/" + periodInfo.Nam;
                        // Leaves the switch.
                        break;
                    // Quarter layout whose currency unit comes from cboNganhKD.
                    case "38":
                        // Quarterly period type.
                        periodInfo.KieuKy = "Q";
                        // A null SelectedItem throws here.
                        periodInfo.Quy = cbbQuy.SelectedItem.ToString();
                        // Trimmed year.
                        periodInfo.Nam = mskYear.Text.Trim();
                        // The dates are copied only when the start box is non-empty after trimming
                        // spaces and then any leading or trailing '/'.
                        if (!string.IsNullOrEmpty(mskTuNgay.Text.Trim().Trim('/')))
                        {
                            // Trimmed start-date text.
                            periodInfo.TuNgay = mskTuNgay.Text.Trim();
                            // Trimmed end-date text.
                            periodInfo.DenNgay = mskDenNgay.Text.Trim();
                        }
                        // For example, "1/2024".
                        periodInfo.kyKKhai = periodInfo.Quy + "/" + periodInfo.Nam;
                        // The unit name is taken from cboNganhKD.
                        periodInfo.DonViTinhTen = cboNganhKD.Text;
                        // Throws if no value is bound.
                        periodInfo.DonViTinhMa = cboNganhKD.SelectedValue.ToString();
                        // Leaves the switch.
                        break;
                }
                // The overrides from here on run after the switch, so they win over any case. They
                // are skipped only when a case returned early or an exception was thrown.
                if (menuID == "R9")
                    periodInfo.LanXuatBan = txtLanXuatBan.Text;


                // For X1 and X2 the key becomes cbbKy's zero-based index as text, for example "0"
                // for the first item, or "-1" with nothing selected.
                if (menuID == "X1" || menuID == "X2")
                {
                    // The index replaces any key set in the switch.
                    periodInfo.kyKKhai = cbbKy.SelectedIndex.ToString();
                }

                // For U8, the issue number comes from the project-code combo.
                if (cbMaHSDNHT_DADT.Visible)
                {
                    // The same substring test on WinSettings.MenuID as the block after the
                    // transfer type.
                    if ("U8~".Contains(WinSettings.MenuID))
                    {
                        // Untrimmed combo text.
                        periodInfo.LanXuatBan = cbMaHSDNHT_DADT.Text;
                    }
                }

                // Z3 re-reads the business line whenever its combo is visible and enabled.
                if (menuID == "Z3")
                {
                    // Both Visible and Enabled must be true.
                    if (cboNganhKD.Visible && cboNganhKD.Enabled)
                    {
                        // Display text of the combo.
                        periodInfo.NganhNgheKinhDoanh = cboNganhKD.Text;
                        // Throws if no value is bound.
                        periodInfo.TieuMucHachToanVal = cboNganhKD.SelectedValue.ToString();
                    }
                }

                // A substring test on WinSettings.MenuID: true for "X6" and for any piece of it,
                // such as "X" or "6".
                if ("X6".Contains(WinSettings.MenuID))
                {
                    // Changes the UI as a side effect of reading: the panel stays hidden after
                    // this call.
                    pnNgayLap.Visible = false;
                }

            }
            catch (Exception ex)
            {
                // Logs the method name with the exception and does not rethrow, so the caller
                // cannot tell a partly filled periodInfo from a complete one.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        #endregion
    }
}
