/*
 * Handles the confirm button on the period form by running a long ordered chain of checks and,
 * only if every one passes, opening the selected tờ khai through WinFnProcess.OpenToKhai. The
 * checks cover the entered period, the period-kind checkboxes, the appendix ticks in the
 * axfpsPhuLuc grid, the tax office codes and the files already saved for the taxpayer. Most checks
 * are keyed on the form's menuID. Each failing check shows a modal frmMessage, sometimes moves
 * focus, and returns, so the first failure in source order is the one the user sees.
 * WinSettings.TTPeriodInfo is the shared state: GetPeriodInfo receives it part way through, later
 * checks read period kind, year, office codes and LoaiToKhai from it, and several steps write
 * dicVar entries, TuNgay, NganhNgheKinhDoanh or LanXuatBan into it before the open. Any exception
 * anywhere in the chain is caught and logged, and the form is not opened.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Security;
using System.Security.Cryptography;
using System.Resources;
using System.Text.RegularExpressions;
#endregion

namespace HTKK
{
    public partial class frmHTKKPeriod : Form
    {
        /// <summary>
        /// Order is part of the contract here. Every block returns on its first failure, so a new
        /// check placed earlier pre-empts all later ones. Several blocks also read values that an
        /// earlier block stored on WinSettings.TTPeriodInfo.
        /// </summary>
        private void btnDongY_Click(object sender, EventArgs e)
        {
            // One try block covers everything, including the final open. A DateTime built from an
            // impossible day or month, a ParseExact on malformed text, or a null SelectedValue
            // therefore ends in the catch at the bottom rather than in a message dialog.
            try
            {
                // Moving focus to the button first makes the control being edited lose focus. Its
                // Leave and Validating events run before any of its text is read below.
                btnDongY.Focus();
                // kiem tra ngay tao ho so
                if (!CheckValidpnVT1_1CheckBox())
                {
                    // A false result from CheckValidpnVT1_1CheckBox stops the handler. This line
                    // adds no message of its own.
                    return;
                }

                // For S5, at least one of chkToChucCaNhanChuyenNhuong and
                // chkDoanhNghiepChuyenNhuong must be ticked. With both clear, message 0017 is
                // shown and focus goes to the first box so the user lands on the choice.
                if (menuID == "S5")
                {
                    if (!chkToChucCaNhanChuyenNhuong.Checked && !chkDoanhNghiepChuyenNhuong.Checked)
                    {
                        frmMessage frmMessage = new frmMessage("0017", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        chkToChucCaNhanChuyenNhuong.Focus();
                        return;
                    }
                }

                // kiểm tra ngày 05/11/2026
                if ((menuID == "Z3" || menuID == "Z4") &&
                    chkTKLanPS.Checked)
                {
                    // Z3 and Z4 filed per occurrence (chkTKLanPS) need the entered date to be on
                    // or after this cutoff. The test is a strict "<", so the cutoff day itself
                    // passes and the day before it gets 0714.
                    var dateCheck = new DateTime(2026, 11, 5);
                    // The date is rebuilt from the three masked boxes. If the converted numbers
                    // are not a real calendar day, for example day 31 in a 30-day month, the
                    // DateTime constructor throws and the outer catch ends the handler.
                    var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text),
                        ConvertHelpers.ConvertToInt(mskDay.Text));
                    if (d1 < dateCheck)
                    {
                        frmMessage frmMessage = new frmMessage("0714", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                if ((menuID == "D4" || menuID == "D5") &&
                    chkTKLanPS.Checked)
                {
                    // D4 and D5 per occurrence apply the mirror rule with ">": the cutoff day
                    // passes and the day after gets 0715. This cutoff sits exactly one day before
                    // the Z3/Z4 one, so the two pairs of menus accept disjoint, adjacent ranges of
                    // occurrence dates.
                    DateTime dateCheck = new DateTime(2026, 11, 4);
                    var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text),
                        ConvertHelpers.ConvertToInt(mskDay.Text));
                    if (d1 > dateCheck)
                    {
                        frmMessage frmMessage = new frmMessage("0715", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                // kiểm tra năm lớn hơn năm 2025
                if ("~J7~J8~K2~K3~J9~".IndexOf("~" + menuID + "~") > (-1))
                {
                    // Wrapping menuID in tildes before IndexOf means only whole entries of the
                    // list match; "~J7~" is found, but text spanning two entries is not. For these
                    // menus any year above 2025 gets 0671, whatever period kind is chosen.
                    if (ConvertHelpers.ConvertToInt(mskYear.Text) > 2025)
                    {
                        frmMessage frmMessage = new frmMessage("0671", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }

                // kiểm tra năm của từ ngày, đến ngày
                if (menuID == "W1")
                {
                    // For W1, both ends of the from-to range must lie in the selected year. The
                    // test only fires when both boxes hold the full 10 characters. Substring(6, 4)
                    // takes the year out of the dd/MM/yyyy layout, so a from-date whose last four
                    // characters differ from mskYear gives 0706. A partly typed range skips this
                    // test entirely.
                    if (mskTuNgay.Text.Length == 10
                        && mskDenNgay.Text.Length == 10
                        && (mskTuNgay.Text.Substring(6, 4) != mskYear.Text
                            || mskDenNgay.Text.Substring(6, 4) != mskYear.Text))
                    {
                        var fm = new frmMessage("0706", "3",
                            "", "Thông báo");
                        fm.ShowDialog();
                        return;
                    }
                }
                // Y4 only restricts per-occurrence entry: an occurrence date earlier than m gives
                // 0697. Monthly or quarterly Y4 entries pass this block untouched.
                if (menuID == "Y4")
                {
                    DateTime m = new DateTime(2026, 10, 1);
                    if (chkTKLanPS.Checked)
                    {
                        var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text),
                            ConvertHelpers.ConvertToInt(mskDay.Text));
                        if (d1 < m)
                        {
                            frmMessage frmMessage = new frmMessage("0697", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                };
                // U1 and U2 refuse any entered date on or after the cutoff with 0701. This block
                // does not look at the period-kind checkboxes; it always builds the date from
                // mskDay, mskMonth and mskYear.
                if ((menuID == "U2" || menuID == "U1"))
                {
                    DateTime m = new DateTime(2026, 10, 1);
                    var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text),
                        ConvertHelpers.ConvertToInt(mskDay.Text));
                    if (d1 >= m)
                    {
                        frmMessage frmMessage = new frmMessage("0701", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                // T5 uses the same cutoff and message as U1/U2 but picks the date by mode. Per
                // occurrence it uses the entered day. Otherwise it uses the end of the range in
                // mskDenNgay, so a range that ends on or after m is refused even if it starts
                // before.
                if (menuID == "T5")
                {
                    DateTime m = new DateTime(2026, 10, 1);
                    if (chkTKLanPS.Checked)
                    {
                        var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text),
                            ConvertHelpers.ConvertToInt(mskDay.Text));
                        if (d1 >= m)
                        {
                            frmMessage frmMessage = new frmMessage("0701", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else
                    {
                        var d = ConvertHelpers.ConvertToDateTime(mskDenNgay.Text);
                        if (d >= m)
                        {
                            frmMessage frmMessage = new frmMessage("0701", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }
                //kiểm tra thời gian kê khai
                if (menuID == "R5")
                {
                    // R5 has two lower limits. Monthly entry compares the first day of the chosen
                    // month with m0, so a month before m0's month gets 0672. Per-occurrence entry
                    // compares the full date with m, so a date in m's month but before m's day
                    // gets 0673. Quarterly R5 is not limited here.
                    var m0 = new DateTime(2026, 02, 1);
                    DateTime m = new DateTime(2026, 02, 14);
                    if (chkTkhaiThang.Checked)
                    {
                        // Day is fixed at 1 so the test works by whole months; choosing m0's own
                        // month yields exactly m0 and passes.
                        var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text), 1);
                        if (d1 < m0)
                        {
                            frmMessage frmMessage = new frmMessage("0672",
                                "3",
                                "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else if (chkTKLanPS.Checked)
                    {
                        var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text),
                           ConvertHelpers.ConvertToInt(mskDay.Text));
                        if (d1 < m)
                        {
                            frmMessage frmMessage = new frmMessage("0673",
                                "3",
                                "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }

                }
                // T4 refuses entered dates on or after dtm with 0674. The limit is parsed from
                // dd/MM/yyyy text through the same ConvertToDateTime helper used for user input
                // elsewhere in this handler.
                if (menuID == "T4")
                {
                    var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text), ConvertHelpers.ConvertToInt(mskDay.Text));
                    var dtm = ConvertHelpers.ConvertToDateTime("17/03/2026");
                    if (d1 >= dtm)
                    {
                        frmMessage frmMessage = new frmMessage("0674",
                            "3",
                            "", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }

                // X8 and Y6 have separate lower limits for monthly and quarterly entry. Monthly
                // compares the first day of the chosen month with m (0703). Quarterly puts the
                // quarter number from cbbQuy into the month slot, so quarter 2 becomes month 2. In
                // m1's year that means quarter 2 is refused with 0704, while quarter 3 becomes
                // month 3, equals m1 and passes.
                if (menuID == "X8" || menuID == "Y6")
                {
                    var m = new DateTime(2026, 07, 1);
                    var m1 = new DateTime(2026, 03, 1);
                    if (chkTkhaiThang.Checked)
                    {
                        var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text), 1);
                        if (d1 < m)
                        {
                            frmMessage frmMessage = new frmMessage("0703", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else if (chkTKQuy.Checked)
                    {
                        var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(cbbQuy.Text), 1);
                        if (d1 < m1)
                        {
                            frmMessage frmMessage = new frmMessage("0704", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }

                }

                // R4 requires appendix row 0 (cell 0,0 of the axfpsPhuLuc sheet) when the last
                // period of a year is chosen.
                if (menuID == "R4")
                {
                    // "&&" binds tighter than "||", so the condition reads as (quarterly and
                    // quarter 4) or (monthly and month text "12"), and that result is then
                    // combined with row 0 being unticked. Only when both parts hold is 0368 shown.
                    if ((chkTKQuy.Checked && ConvertHelpers.ToIntOrDefault(cbbQuy.SelectedItem, 0) == 4 || chkTkhaiThang.Checked && mskMonth.Text == "12") && !Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value))
                    {
                        frmMessage frmMessage = new frmMessage("0368", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                // U5 forbids ticking appendix rows 2 and 3 together: either alone passes, both
                // give 0709.
                if (menuID == "U5")
                {
                    if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[2, 0].Value) && Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[3, 0].Value))
                    {
                        frmMessage frmMessage = new frmMessage("0709", "3", "",
                           "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                // Q8 applies the same pairing rule and message as U5, but to rows 4 and 3.
                if (menuID == "Q8")
                {
                    if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[4, 0].Value) && Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[3, 0].Value))
                    {
                        frmMessage frmMessage = new frmMessage("0709", "3", "",
                           "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                if (menuID == "X8")
                {
                    // X8 repeats the R4 rule: quarter 4 or month 12 without row 0 ticked gives
                    // 0368.
                    if ((chkTKQuy.Checked && ConvertHelpers.ToIntOrDefault(cbbQuy.SelectedItem, 0) == 4 || chkTkhaiThang.Checked && mskMonth.Text == "12") && !Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value))
                    {
                        frmMessage frmMessage = new frmMessage("0368", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                // Menu 95 is refused here unconditionally with 0651. None of the checks below and
                // no open ever run for it from this button.
                if (menuID == "95")
                {
                    frmMessage frmMessage = new frmMessage("0651", "3", "",
                   "Thông báo");
                    frmMessage.ShowDialog();
                    btnDongY.Focus();
                    return;
                }

                //Kiểm tra thời gian kê khai
                if (menuID == "P2")
                {
                    // For P2, the chosen month must not start before dStartDate. Compare(start,
                    // first-of-month) > 0 means the month's first day is earlier. Since dStartDate
                    // is the last day of a month, the month after it is the earliest that passes
                    // and its own month is refused with 0653.
                    DateTime dStartDate = new DateTime(2025, 6, 30);
                    if (DateTime.Compare(dStartDate, new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text), 1)) > 0)
                    {
                        frmMessage frmMessage = new frmMessage("0653", "3", "3", "Thông báo");
                        frmMessage.ShowDialog();
                        mskMonth.Focus();
                        return;
                    }
                }

                //Kiểm tra ngày lập KHBS
                if (OptBosung.Checked)
                {
                    // In supplementary mode (OptBosung), a filing date is required. Stripping the
                    // mask's slashes and placeholder underscores leaves nothing when the box was
                    // never filled, which gives 0071. Focus returns to the box in both failure
                    // cases.
                    if (HTKKFormater.isNullString(mskNgayLapKHBS.Text.Replace("/", "").Replace("_", "")))
                    {
                        frmMessage frmMessage = new frmMessage("0071", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        mskNgayLapKHBS.Focus();
                        return;
                    }
                    // A filing date later than DateTime.Now gives 0224. Because Now carries the
                    // current time of day, a date parsed as today's midnight compares lower and is
                    // accepted.
                    if (ConvertHelpers.ConvertToDateTime(mskNgayLapKHBS.Text) > DateTime.Now)
                    {
                        frmMessage frmMessage = new frmMessage("0224", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        mskNgayLapKHBS.Focus();
                        return;
                    }
                }
                // For Q8 with appendix row 1 ticked, the stored period must be one of two allowed
                // windows. These TTPeriodInfo values are read before this handler's own
                // GetPeriodInfo call further down.
                if (menuID.Equals("Q8") && Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                {
                    if (WinSettings.TTPeriodInfo.KieuKy == "M")
                    {
                        // Monthly: only the first two months of one fixed year pass, and the empty
                        // branch is the pass case; every other month gives 0667. Convert.ToInt32
                        // throws on non-numeric Nam or Thang and ends in the catch.
                        if ((Convert.ToInt32(WinSettings.TTPeriodInfo.Nam) == 2026
                            && (Convert.ToInt32(WinSettings.TTPeriodInfo.Thang) == 1 || Convert.ToInt32(WinSettings.TTPeriodInfo.Thang) == 2))
                            )
                        { }
                        else
                        {
                            frmMessage frmMessage = new frmMessage("0667", "3", "3", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else if (WinSettings.TTPeriodInfo.KieuKy == "Q")
                    {
                        // Quarterly: only quarter 1 of that same year passes; anything else gives
                        // 0668. Other period kinds are not limited by this block.
                        if ((Convert.ToInt32(WinSettings.TTPeriodInfo.Nam) == 2026 && Convert.ToInt32(WinSettings.TTPeriodInfo.Quy) == 1)
                            )
                        { }
                        else
                        {
                            frmMessage frmMessage = new frmMessage("0668", "3", "3", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }
                // Q8 upper limits depend on TTPeriodInfo.KieuKy. M compares the first day of the
                // chosen month with m. Q compares quarter-as-month with m1. D compares the full
                // entered date with m2. Each breach gives 0671.
                if (menuID == "Q8")
                {
                    DateTime m = new DateTime(2026, 5, 1);
                    DateTime m1 = new DateTime(2026, 1, 1);
                    DateTime m2 = new DateTime(2026, 4, 30);
                    if (WinSettings.TTPeriodInfo.KieuKy == "M")
                    {
                        var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text), 1);
                        if (d1 > m)
                        {
                            frmMessage frmMessage = new frmMessage("0671", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    if (WinSettings.TTPeriodInfo.KieuKy == "Q")
                    {
                        // The quarter number again stands in for the month. With m1 in month 1,
                        // any quarter above 1 in m1's year, or any quarter of a later year, is
                        // over the limit.
                        var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(cbbQuy.Text), 1);
                        if (d1 > m1)
                        {
                            frmMessage frmMessage = new frmMessage("0671", "3", "3", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    if (WinSettings.TTPeriodInfo.KieuKy == "D")
                    {
                        var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text), ConvertHelpers.ConvertToInt(mskDay.Text));
                        if (d1 > m2)
                        {
                            frmMessage frmMessage = new frmMessage("0671", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }
                // U5 lower limits: monthly and daily periods that fall in a year before m's year
                // give 0677 or 0683. Quarterly entry only compares the stored year with the same
                // year and gives 0678 below it.
                if (menuID == "U5")
                {
                    DateTime m = new DateTime(2026, 1, 1);
                    if (WinSettings.TTPeriodInfo.KieuKy == "M")
                    {
                        var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text), 1);
                        if (d1 < m)
                        {
                            frmMessage frmMessage = new frmMessage("0677", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    if (WinSettings.TTPeriodInfo.KieuKy == "Q")
                    {
                        if (Convert.ToInt32(WinSettings.TTPeriodInfo.Nam) < 2026)
                        {
                            frmMessage frmMessage = new frmMessage("0678", "3", "3", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    if (WinSettings.TTPeriodInfo.KieuKy == "D")
                    {
                        var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text), ConvertHelpers.ConvertToInt(mskDay.Text));
                        if (d1 < m)
                        {
                            frmMessage frmMessage = new frmMessage("0683", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }

                //Ngay thong bao khong duoc lon hon ngay hien tai
                if (menuID == "B8")
                {
                    // For B8, an empty notice date is accepted; the empty first branch is that
                    // case. Only a filled date later than now is refused with 0642, with focus
                    // moved back to mskNgayTb.
                    if (HTKKFormater.isNullString(mskNgayTb.Text.Replace("/", "").Replace("_", "")))
                    {
                    }
                    else if (ConvertHelpers.ConvertToDateTime(mskNgayTb.Text) > DateTime.Now)
                    {
                        frmMessage frmMessage = new frmMessage("0642",
                            "3",
                            "", "Thông báo");
                        frmMessage.ShowDialog();
                        mskNgayTb.Focus();
                        return;
                    }
                }

                // Old CoSoMoiThanhLap and NgayThanhLap entries are removed first. This stops a
                // previous press from leaving stale values behind and keeps the Add calls below
                // from meeting an existing key.
                if (WinSettings.TTPeriodInfo.dicVar.ContainsKey("CoSoMoiThanhLap")) WinSettings.TTPeriodInfo.dicVar.Remove("CoSoMoiThanhLap");
                if (WinSettings.TTPeriodInfo.dicVar.ContainsKey("NgayThanhLap")) WinSettings.TTPeriodInfo.dicVar.Remove("NgayThanhLap");

                if (chk_CoSoThanhLap.Checked)
                {
                    // The flag is added before the date is validated. A failed date check below
                    // therefore leaves CoSoMoiThanhLap in dicVar without NgayThanhLap; the next
                    // press clears both again at the top of this step.
                    WinSettings.TTPeriodInfo.dicVar.Add("CoSoMoiThanhLap", "true");
                    if (HTKKFormater.isNullString(mskNgayPS.Text.Replace("/", "").Replace("_", "")))
                    {
                        frmMessage frmMessage = new frmMessage("0071",
                            "3",
                            "", "Thông báo");
                        frmMessage.ShowDialog();
                        mskNgayPS.Focus();
                        return;
                    }
                    // A date in mskNgayPS later than now gives 0223. Only after both date checks
                    // pass is the raw masked text stored under NgayThanhLap.
                    if (ConvertHelpers.ConvertToDateTime(mskNgayPS.Text) > DateTime.Now)
                    {
                        frmMessage frmMessage = new frmMessage("0223",
                            "3",
                            "", "Thông báo");
                        frmMessage.ShowDialog();
                        mskNgayPS.Focus();
                        return;
                    }
                    WinSettings.TTPeriodInfo.dicVar.Add("NgayThanhLap", mskNgayPS.Text);
                }

                // ValidateBaseControl runs only when WinSettings.KieuKy is not "0", and its false
                // result ends the handler with no message added here.
                if (!WinSettings.KieuKy.Equals("0"))
                {
                    if (!ValidateBaseControl())
                    {
                        return;
                    }
                }

                // GetPeriodInfo receives the shared TTPeriodInfo here. Most checks from this point
                // read KieuKy, Nam, Thang, LoaiToKhai and the office codes from that object
                // instead of from controls.
                GetPeriodInfo(WinSettings.TTPeriodInfo);

                // This block is keyed on WinSettings.MenuID through a substring search, not on the
                // form's menuID field used by most other blocks.
                if ("N7~".IndexOf(WinSettings.MenuID) >= 0)
                {
                    WinSettings.TTPeriodInfo.NgayLapKHBS = mskNgayLapKHBS1.Text.Trim();
                    WinSettings.TTPeriodInfo.SoLan = txtLan1.Text.Trim();
                    // These three fields are overwritten after GetPeriodInfo. Combo index 0 maps
                    // to "C" and index 1 to "T"; any other index, including -1 when nothing is
                    // selected, gives an empty string.
                    WinSettings.TTPeriodInfo.LoaiToKhai = cboLoaiToKhai.SelectedIndex == 0 ? "C" : cboLoaiToKhai.SelectedIndex == 1 ? "T" : "";

                    // The filing-date checks apply whenever the type is not "C" and the date box
                    // is visible, so an empty type also requires the date. They use the same
                    // messages as the OptBosung block above.
                    if (WinSettings.TTPeriodInfo.LoaiToKhai != "C" && mskNgayLapKHBS1.Visible)
                    {
                        if (HTKKFormater.isNullString(mskNgayLapKHBS1.Text.Replace("/", "").Replace("_", "")))
                        {
                            frmMessage frmMessage = new frmMessage("0071", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            mskNgayLapKHBS1.Focus();
                            return;
                        }
                        if (ConvertHelpers.ConvertToDateTime(mskNgayLapKHBS1.Text) > DateTime.Now)
                        {
                            frmMessage frmMessage = new frmMessage("0224", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            mskNgayLapKHBS1.Focus();
                            return;
                        }
                    }
                    // A visible txtLan1 must not be empty after trimming, else 0604.
                    if (txtLan1.Text.Trim().Length == 0 && txtLan1.Visible)
                    {
                        frmMessage frmMessage = new frmMessage("0604", "3",
                            "1", "Thông báo");
                        frmMessage.ShowDialog();
                        txtLan.Focus();
                        return;
                    }
                    if (txtLan1.Text.Trim().Length > 0 && txtLan1.Visible)
                    {
                        // The value must be numeric and at least 1, else 0605; zero or a negative
                        // count fails. Convert.ToInt32 is only reached when IsNumeric accepted the
                        // text, because of the short-circuit order of the two tests.
                        if (!GeneralFunctions.IsNumeric(txtLan1.Text.Trim()) || (GeneralFunctions.IsNumeric(txtLan1.Text.Trim()) && Convert.ToInt32(txtLan1.Text.Trim()) <= 0))
                        {
                            frmMessage frmMessage = new frmMessage("0605", "3",
                               "1", "Thông báo");
                            frmMessage.ShowDialog();
                            txtLan.Focus();
                            return;
                        }

                    }
                }

                //Tinh so ngay nop cham cua to khai bo sung
                if (menuID == "21" && WinSettings.TTPeriodInfo.LoaiToKhai == "B")
                {
                    // Menu 21 supplementary filings read element P_53 from a saved XML in the
                    // taxpayer's DataFiles folder. The file name is built from the period with its
                    // slashes removed and the XML version with its dots removed, so dd/MM/yyyy
                    // becomes ddMMyyyy and a version a.b becomes ab.
                    string MST = GeneralFunctions.GetValueInXml("../DataFiles/" + WinSettings.HTKKHeaderInfo.mst + "/03_TNDN_DK_" + WinSettings.TTPeriodInfo.kyKKhai.Replace("/", "") + "_" + WinSettings.TTPeriodInfo.VersionXML.Replace(".", "") + ".xml", "P_53");
                    int iApp = 0;
                    DateTime d = DateTime.MinValue;
                    DateTime d1 = DateTime.MinValue;
                    // TryParseExact sets d and d1 to DateTime.MinValue when the text does not
                    // match dd/MM/yyyy, so an unparsable period makes the AddDays below start from
                    // year 1 instead of throwing.
                    DateTime.TryParseExact(WinSettings.TTPeriodInfo.kyKKhai, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out d);
                    DateTime.TryParseExact(WinSettings.TTPeriodInfo.NgayLapKHBS, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out d1);
                    // A P_53 value equal to the taxpayer's own mst selects the longer allowance.
                    if (MST == WinSettings.HTKKHeaderInfo.mst)
                    {
                        // The allowance is the number of days from the period date to the same day
                        // six months later: 181 to 184 depending on the months crossed, for
                        // example 184 from the first of July. The chained assignment stores the
                        // same number in SoNgayNopChamKHBS and iApp. ParseExact here throws on a
                        // bad period string, unlike the TryParseExact above.
                        WinSettings.TTPeriodInfo.SoNgayNopChamKHBS =
                        iApp = (int)((DateTime.ParseExact(WinSettings.TTPeriodInfo.kyKKhai, "dd/MM/yyyy", CultureInfo.CurrentCulture).AddMonths(6)) - (DateTime.ParseExact(WinSettings.TTPeriodInfo.kyKKhai, "dd/MM/yyyy", CultureInfo.CurrentCulture))).TotalDays;
                    }
                    else
                    {
                        // Any other P_53 value, including an empty one from a missing element,
                        // gives a flat 10 days.
                        WinSettings.TTPeriodInfo.SoNgayNopChamKHBS = iApp = 10;
                    }
                    // kyTinhThue is the period date plus the allowance, moved off a weekend.
                    // Saturday goes forward 2 days and Sunday 1, so both land on the following
                    // Monday.
                    DateTime kyTinhThue = d.AddDays(iApp);
                    if (kyTinhThue.DayOfWeek == DayOfWeek.Saturday)
                    {
                        kyTinhThue = kyTinhThue.AddDays(2);
                    }
                    else if (kyTinhThue.DayOfWeek == DayOfWeek.Sunday)
                    {
                        kyTinhThue = kyTinhThue.AddDays(1);
                    }
                }
                //Kiểm tra phụ lục theo năm kê khai
                if (menuID == "03")
                {
                    // Menu 03 stores the header's NgayBatDauNamTaiChinh under
                    // NGAY_BAT_DAU_NAM_TAI_CHINH, removing an older entry first so Add does not
                    // hit an existing key. It then limits appendix rows by the entered year.
                    if (WinSettings.TTPeriodInfo.dicVar.ContainsKey("NGAY_BAT_DAU_NAM_TAI_CHINH")) WinSettings.TTPeriodInfo.dicVar.Remove("NGAY_BAT_DAU_NAM_TAI_CHINH");
                    WinSettings.TTPeriodInfo.dicVar.Add("NGAY_BAT_DAU_NAM_TAI_CHINH", WinSettings.HTKKHeaderInfo.NgayBatDauNamTaiChinh);
                    if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2017)
                    {
                        // Rows 15 to 18 are refused before 2017 with 0482 and, by the next block,
                        // after 2019 with 0515. Together they are accepted only for 2017, 2018 and
                        // 2019.
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[18, 0].Value) ||
                            Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[15, 0].Value) ||
                            Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[16, 0].Value) ||
                            Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[17, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0482", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    if (ConvertHelpers.ConvertToInt(mskYear.Text) > 2019)
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[18, 0].Value) ||
                            Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[15, 0].Value) ||
                            Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[16, 0].Value) ||
                            Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[17, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0515", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    // Rows 19 to 22 are accepted only from 2019 on; an earlier year with any of
                    // them ticked gives 0506.
                    if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2019)
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[19, 0].Value) ||
                            Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[20, 0].Value) ||
                            Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[21, 0].Value) ||
                            Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[22, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0506", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    // The negated test means row 11 is refused from 2017 on (0483), so it is
                    // accepted only for years before 2017.
                    if (!(ConvertHelpers.ConvertToInt(mskYear.Text) < 2017))
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[11, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0483", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    // The "< 2020 or > 2020" pair means any year except 2020, so row 23 is
                    // accepted only for 2020; other years give 0503.
                    if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2020 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2020)
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[23, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0503", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2019)
                    {
                        // Row 24 needs 2019 or later; an earlier year gives 0528.
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[24, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0528", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }

                // CheckTruongHopQuyetToan only runs when TTPeriodInfo carries a MaQuyetToan, and
                // its false result ends the handler with no message added here.
                if (!string.IsNullOrEmpty(WinSettings.TTPeriodInfo.MaQuyetToan))
                {
                    if (!CheckTruongHopQuyetToan()) return;
                }
                // Kiểm tra thu hộ theo năm
                if (menuID == "71" || menuID == "D4")
                {
                    // For menus 71 and D4, ticking chkThuHo is refused for years before 2021 with
                    // 0516. From 2021 on, the D4 rules further down still apply.
                    if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 && chkThuHo.Checked)
                    {
                        frmMessage frmMessage = new frmMessage("0516", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                if (menuID == "02")
                {
                    // Menu 02 ties txtMaHSDNHT_DADT to the year. From 2021 on it is mandatory
                    // (0517); before 2021 it must stay empty (0518). Trimming means a field of
                    // spaces counts as empty.
                    if (ConvertHelpers.ConvertToInt(mskYear.Text) >= 2021 && txtMaHSDNHT_DADT.Text.Trim().Equals(""))
                    {
                        frmMessage frmMessage = new frmMessage("0517", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        txtMaHSDNHT_DADT.Focus();
                        return;
                    }
                    if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 && !txtMaHSDNHT_DADT.Text.Trim().Equals(""))
                    {
                        frmMessage frmMessage = new frmMessage("0518", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        txtMaHSDNHT_DADT.Focus();
                        return;
                    }
                }
                if (menuID == "D2")
                {
                    // D2 always needs a value in cbMaHSDNHT_DADT, else 0597. The office check for
                    // D2 further down relies on this, since it only runs when the box has text.
                    if (cbMaHSDNHT_DADT.Text.Trim().Equals(""))
                    {
                        frmMessage frmMessage = new frmMessage("0597", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        cbMaHSDNHT_DADT.Focus();
                        return;
                    }
                }
                if (menuID == "U7")
                {
                    // U7 is allowed only for taxpayer codes in this tilde-delimited list, and the
                    // empty branch is the pass case. Wrapping the code in tildes means a code that
                    // is only part of a listed entry does not match.
                    string mst = "~0100100417~0100231226998~0104009085~0106356736~2300130532~";
                    if (mst.IndexOf("~" + WinSettings.HTKKHeaderInfo.mst + "~") > (-1))
                    {
                    }
                    else
                    {
                        frmMessage frmMessage = new frmMessage("0689", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                    // U7 also needs maCQTQuanLy to equal this one office code, else 0686.
                    if (!WinSettings.TTPeriodInfo.maCQTQuanLy.Equals("82700"))
                    {
                        frmMessage frmMessage = new frmMessage("0686", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        cbMaHSDNHT_DADT.Focus();
                        return;
                    }

                }
                // Menu 99 with a value chosen in cbMaHSDNHT_DADT checks the managing office, but
                // only for periods at or after a threshold.
                if (menuID == "99")
                {
                    if (!cbMaHSDNHT_DADT.Text.Trim().Equals(""))
                    {
                        if (WinSettings.TTPeriodInfo.KieuKy == "M")
                        {
                            // For monthly periods, DenThang is turned into a date by
                            // convertMonthToDate and compared with the threshold month. From the
                            // threshold on, the two listed office codes give 0685. Any other
                            // office must equal the office getMaCQTQuanLyDADT returns for the
                            // chosen code, else 0635.
                            if(DateTime.Compare(GeneralFunctions.convertMonthToDate(WinSettings.TTPeriodInfo.DenThang),GeneralFunctions.convertMonthToDate("07/2026"))>=0)
                            {
                                if (WinSettings.TTPeriodInfo.maCQTQuanLy.Equals("82500")
                                    || WinSettings.TTPeriodInfo.maCQTQuanLy.Equals("82700"))
                                {
                                    frmMessage frmMessage = new frmMessage("0685", "3", "", "Thông báo");
                                    frmMessage.ShowDialog();
                                    cbMaHSDNHT_DADT.Focus();
                                    return;
                                }
                                else
                                {
                                    if (!getMaCQTQuanLyDADT(cbMaHSDNHT_DADT.Text)
                                        .Equals(WinSettings.TTPeriodInfo.maCQTQuanLy))
                                    {
                                        frmMessage frmMessage = new frmMessage("0635", "3", "", "Thông báo");
                                        frmMessage.ShowDialog();
                                        cbMaHSDNHT_DADT.Focus();
                                        return;

                                    }
                                }
                            }
                            
                        }
                        else
                        {
                            // For other period kinds, DenThang is split on '/' into a period
                            // number at index 0 and a year at index 1.
                            string[] arrDenThang = WinSettings.TTPeriodInfo.DenThang.Split('/');
                            if(arrDenThang.Length>1)
                            {
                                double nam=Convert.ToDouble(arrDenThang[1]);
                                double quy = Convert.ToDouble(arrDenThang[0]);
                                // A later year, or the threshold year from period 3 on, is inside
                                // the rule. For example, period 2 of that year skips the office
                                // check and period 3 applies it.
                                if (nam > 2026 || (nam==2026 && quy>=3))
                                {
                                    if (WinSettings.TTPeriodInfo.maCQTQuanLy.Equals("82500")|| WinSettings.TTPeriodInfo.maCQTQuanLy.Equals("82700"))
                                    {
                                        frmMessage frmMessage = new frmMessage("0685", "3", "", "Thông báo");
                                        frmMessage.ShowDialog();
                                        cbMaHSDNHT_DADT.Focus();
                                        return;
                                    }
                                    else
                                    {
                                        if (!getMaCQTQuanLyDADT(cbMaHSDNHT_DADT.Text)
                                        .Equals(WinSettings.TTPeriodInfo.maCQTQuanLy))
                                        {
                                            frmMessage frmMessage = new frmMessage("0635", "3", "", "Thông báo");
                                            frmMessage.ShowDialog();
                                            cbMaHSDNHT_DADT.Focus();
                                            return;

                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When DenThang has no '/', the threshold is not applied. The two
                                // listed codes pass, and any other office is still matched against
                                // getMaCQTQuanLyDADT, giving 0635 on a mismatch.
                                if (!(WinSettings.TTPeriodInfo.maCQTQuanLy.Equals("82500")
                                    || WinSettings.TTPeriodInfo.maCQTQuanLy.Equals("82700")))
                                {
                                    if (!getMaCQTQuanLyDADT(cbMaHSDNHT_DADT.Text)
                                        .Equals(WinSettings.TTPeriodInfo.maCQTQuanLy))
                                    {
                                        frmMessage frmMessage = new frmMessage("0635", "3", "", "Thông báo");
                                        frmMessage.ShowDialog();
                                        cbMaHSDNHT_DADT.Focus();
                                        return;

                                    }
                                }
                            }
                            
                        }
                        
                    }
                }


                // D2 applies the menu 99 office rule with no period threshold: with a code chosen,
                // the two listed offices give 0685 and any other must match getMaCQTQuanLyDADT
                // (0635).
                if (menuID == "D2")
                {
                    if (!cbMaHSDNHT_DADT.Text.Trim().Equals(""))
                    {
                       if (WinSettings.TTPeriodInfo.maCQTQuanLy.Equals("82500")
                            || WinSettings.TTPeriodInfo.maCQTQuanLy.Equals("82700"))
                        {
                            frmMessage frmMessage = new frmMessage("0685", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            cbMaHSDNHT_DADT.Focus();
                            return;
                        }
                        else
                        {
                            if (!getMaCQTQuanLyDADT(cbMaHSDNHT_DADT.Text)
                                .Equals(WinSettings.TTPeriodInfo.maCQTQuanLy))
                            {
                                frmMessage frmMessage = new frmMessage("0635", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                cbMaHSDNHT_DADT.Focus();
                                return;

                            }
                        }
                    }
                }
                if (menuID == "73" || menuID == "55")
                {
                    // For menus 73 and 55, appendix row 0 is accepted only for 2020 (0503) and row
                    // 1 only for 2021 (0541).
                    if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2020 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2020)
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0503", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0541", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else
                    {
                        // Within 2021, menu 55 with ckNam ticked still refuses row 1 with 0542, so
                        // that row passes only for non-yearly 2021 periods. Menu 73 has no such
                        // restriction.
                        if (menuID == "55" && ckNam.Checked)
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                            {
                                frmMessage frmMessage = new frmMessage("0542", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }

                    }


                }
                if (menuID == "T5")
                {
                    // T5: row 0 is accepted only for 2021 (0541), and within 2021 only when ckNam
                    // is ticked (0616 otherwise).
                    if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0541", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else
                    {
                        if (!ckNam.Checked && Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0616", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }
                if (menuID == "H6")
                {
                    // H6 with a from-month entered: the text is read as MM/yyyy with "01/"
                    // prepended. Text that does not fit dd/MM/yyyy makes ParseExact throw and ends
                    // in the catch.
                    if (!String.IsNullOrEmpty(mskTuThang.Text))
                    {
                        var dtTuThang1 = DateTime.ParseExact("01/" + mskTuThang.Text, "dd/MM/yyyy",
                            CultureInfo.CurrentCulture);
                        // A from-month in a year before 2022 gives 0577 and returns focus to
                        // mskTuThang.
                        if (dtTuThang1.Year < 2022)
                        {
                            frmMessage frmMessage = new frmMessage("0577", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            mskTuThang.Focus();
                            return;
                        }
                    }
                }

                // Appendix row 1 for menu 28 depends on which period box is ticked, checked in the
                // order ckNam, chkTKQuy, chkTkhaiThang, chkTKLanPS. Only the first ticked one is
                // used.
                if (menuID == "28")
                {
                    if (ckNam.Checked)
                    {
                        // Yearly entry never allows row 1: ticking it gives 0543 for any year.
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0543", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else if (chkTKQuy.Checked)
                    {
                        // Quarterly: row 1 is refused outside 2021, and within 2021 for quarters 1
                        // and 2; quarters 3 and 4 of 2021 pass. Both cases give 0544.
                        if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                            {
                                frmMessage frmMessage = new frmMessage("0544", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                        else
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value) && ConvertHelpers.ConvertToInt(cbbQuy.Text) < 3)
                            {
                                frmMessage frmMessage = new frmMessage("0544", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                    }
                    else if (chkTkhaiThang.Checked)
                    {
                        // Monthly: row 1 is accepted only for months 7 to 12 of 2021; anything
                        // else gives 0545.
                        if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                            {
                                frmMessage frmMessage = new frmMessage("0545", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                        else
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value) && ConvertHelpers.ConvertToInt(mskMonth.Text) < 7)
                            {
                                frmMessage frmMessage = new frmMessage("0545", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                    }
                    else if (chkTKLanPS.Checked)
                    {
                        if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                            {
                                frmMessage frmMessage = new frmMessage("0546", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                        else
                        {
                            // Per occurrence within 2021, the date must lie between m and n
                            // inclusive; the strict comparisons let both end days pass.
                            DateTime m = new DateTime(2021, 7, 1);
                            DateTime n = new DateTime(2021, 12, 31);
                            var dPS = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text), ConvertHelpers.ConvertToInt(mskDay.Text));
                            // Row 1 with an occurrence date outside that window gives 0546, the
                            // same message as for other years.
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value) && (dPS < m || dPS > n))
                            {
                                frmMessage frmMessage = new frmMessage("0546", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                    }
                }
                // For menu 71, a ticked chkThuHo rules out row 0 altogether (0552). Without it,
                // row 0 is limited to late 2021 by period kind.
                if (menuID == "71")
                {
                    if (chkThuHo.Checked)
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0552", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else
                    {
                        if (chkTKQuy.Checked)
                        {
                            if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                            {
                                if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value))
                                {
                                    frmMessage frmMessage = new frmMessage("0549", "3", "", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                            else
                            {
                                // Quarterly within 2021: only quarter 4 passes with row 0 ticked;
                                // quarters 1 to 3 give 0549.
                                if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value) && ConvertHelpers.ConvertToInt(cbbQuy.Text) < 4)
                                {
                                    frmMessage frmMessage = new frmMessage("0549", "3", "", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                        }
                        else if (chkTkhaiThang.Checked)
                        {
                            if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                            {
                                if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value))
                                {
                                    frmMessage frmMessage = new frmMessage("0550", "3", "", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                            else
                            {
                                // Monthly within 2021: only months 11 and 12 pass with row 0
                                // ticked; earlier months give 0550.
                                if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value) && ConvertHelpers.ConvertToInt(mskMonth.Text) < 11)
                                {
                                    frmMessage frmMessage = new frmMessage("0550", "3", "", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                        }
                        else if (chkTKLanPS.Checked)
                        {
                            if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                            {
                                if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value))
                                {
                                    frmMessage frmMessage = new frmMessage("0551", "3", "", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                            else
                            {
                                DateTime m = new DateTime(2021, 11, 1);
                                DateTime n = new DateTime(2021, 12, 31);
                                var dPS = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text), ConvertHelpers.ConvertToInt(mskDay.Text));
                                // Per occurrence within 2021: the date must fall from m through n
                                // inclusive, otherwise row 0 gives 0551. Yearly menu 71 entries
                                // are not limited here.
                                if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value) && (dPS < m || dPS > n))
                                {
                                    frmMessage frmMessage = new frmMessage("0551", "3", "", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }

                            }
                        }
                    }
                }
                // D4 limits appendix row 0 to 2022. Any quarter of 2022 passes (0599 otherwise).
                // Months from 2 onward pass (0600). Occurrence dates from m through n pass (0601).
                // Yearly D4 entries are not checked.
                if (menuID == "D4")
                {
                    if (chkTKQuy.Checked)
                    {
                        if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2022 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2022)
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value))
                            {
                                frmMessage frmMessage = new frmMessage("0599", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                    }
                    else if (chkTkhaiThang.Checked)
                    {
                        if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2022 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2022)
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value))
                            {
                                frmMessage frmMessage = new frmMessage("0600", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                        else
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value) && ConvertHelpers.ConvertToInt(mskMonth.Text) < 2)
                            {
                                frmMessage frmMessage = new frmMessage("0600", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                    }
                    else if (chkTKLanPS.Checked)
                    {
                        if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2022 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2022)
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value))
                            {
                                frmMessage frmMessage = new frmMessage("0601", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                        else
                        {
                            DateTime m = new DateTime(2022, 2, 1);
                            DateTime n = new DateTime(2022, 12, 31);
                            var dPS = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text), ConvertHelpers.ConvertToInt(mskDay.Text));
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value) && (dPS < m || dPS > n))
                            {
                                frmMessage frmMessage = new frmMessage("0601", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                    }
                }
                if (menuID == "01" || menuID == "I5")
                {
                    // For menus 01 and I5, appendix row 5 is refused outright (0553) unless
                    // cboNganhKD's value is "07", "00" or "1701".
                    if (!"07".Equals(ConvertHelpers.ConvertToString(cboNganhKD.SelectedValue)) && !"00".Equals(ConvertHelpers.ConvertToString(cboNganhKD.SelectedValue))
                            && !"1701".Equals(ConvertHelpers.ConvertToString(cboNganhKD.SelectedValue))
                        )
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[5, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0553", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else
                    {
                        // For those three values, row 5 follows the menu 71 pattern: only quarter
                        // 4 of 2021 (0549) or months 11 and 12 of 2021 (0550). There is no
                        // per-occurrence or yearly branch.
                        if (chkTKQuy.Checked)
                        {
                            if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                            {
                                if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[5, 0].Value))
                                {
                                    frmMessage frmMessage = new frmMessage("0549", "3", "", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                            else
                            {
                                if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[5, 0].Value) && ConvertHelpers.ConvertToInt(cbbQuy.Text) < 4)
                                {
                                    frmMessage frmMessage = new frmMessage("0549", "3", "", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                        }
                        else if (chkTkhaiThang.Checked)
                        {
                            if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                            {
                                if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[5, 0].Value))
                                {
                                    frmMessage frmMessage = new frmMessage("0550", "3", "", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                            else
                            {
                                if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[5, 0].Value) && ConvertHelpers.ConvertToInt(mskMonth.Text) < 11)
                                {
                                    frmMessage frmMessage = new frmMessage("0550", "3", "", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                        }
                    }

                }
                if (menuID == "D1")
                {
                    // D1 uses the same shape for appendix row 4. It is refused (0614) unless the
                    // line value is "00", "06" or "05". For those values, the D4 limits to 2022
                    // apply to quarterly and monthly entry.
                    if (!"00".Equals(ConvertHelpers.ConvertToString(cboNganhKD.SelectedValue)) && !"06".Equals(ConvertHelpers.ConvertToString(cboNganhKD.SelectedValue))
                            && !"05".Equals(ConvertHelpers.ConvertToString(cboNganhKD.SelectedValue))
                        )
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[4, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0614", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else
                    {
                        if (chkTKQuy.Checked)
                        {
                            if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2022 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2022)
                            {
                                if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[4, 0].Value))
                                {
                                    frmMessage frmMessage = new frmMessage("0599", "3", "", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                        }
                        else if (chkTkhaiThang.Checked)
                        {
                            if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2022 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2022)
                            {
                                if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[4, 0].Value))
                                {
                                    frmMessage frmMessage = new frmMessage("0600", "3", "", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                            else
                            {
                                // Monthly D1 in 2022 needs month 2 or later for row 4, else 0600.
                                if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[4, 0].Value) && ConvertHelpers.ConvertToInt(mskMonth.Text) < 2)
                                {
                                    frmMessage frmMessage = new frmMessage("0600", "3", "", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                        }
                    }
                }
                if (menuID == "38")
                {

                    // Menu 38 checks row 0 without looking at the period boxes. It is accepted
                    // only in 2021 and only from quarter 3 as read from cbbQuy, else 0544.
                    if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0544", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value) && ConvertHelpers.ConvertToInt(cbbQuy.Text) < 3)
                        {
                            frmMessage frmMessage = new frmMessage("0544", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }
                // Menu 31 follows menu 28's quarterly and monthly rules for row 1. Only quarters 3
                // and 4 of 2021 (0544) or months 7 to 12 of 2021 (0545) pass. Yearly and
                // per-occurrence entries are not limited.
                if (menuID == "31")
                {
                    if (chkTKQuy.Checked)
                    {
                        if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                            {
                                frmMessage frmMessage = new frmMessage("0544", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                        else
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value) && ConvertHelpers.ConvertToInt(cbbQuy.Text) < 3)
                            {
                                frmMessage frmMessage = new frmMessage("0544", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                    }
                    else if (chkTkhaiThang.Checked)
                    {
                        if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                            {
                                frmMessage frmMessage = new frmMessage("0545", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                        else
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value) && ConvertHelpers.ConvertToInt(mskMonth.Text) < 7)
                            {
                                frmMessage frmMessage = new frmMessage("0545", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                    }

                }
                if (menuID == "T8" || menuID == "T9")
                {
                    // T8 and T9 have upper limits that depend on mode: m for monthly originals, m1
                    // one month later for monthly supplementary filings, and m2 for per-occurrence
                    // dates.
                    var m = new DateTime(2026, 02, 1);
                    var m1 = new DateTime(2026, 03, 1);
                    DateTime m2 = new DateTime(2026, 2, 14);
                    if (chkTkhaiThang.Checked)
                    {
                        var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text), 1);
                        // "&&" binds tighter than "||", so each month limit is paired with its own
                        // option button. An original from m's month on, or a supplementary filing
                        // from m1's month on, gives 0671.
                        if (d1 >= m && OptChinhthuc.Checked || d1 >= m1 && OptBosung.Checked)
                        {
                            frmMessage frmMessage = new frmMessage("0671", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else if (chkTKLanPS.Checked)
                    {
                        var d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text),
                            ConvertHelpers.ConvertToInt(mskDay.Text));
                        // Per-occurrence T8/T9 dates on or after m2 give 0671 as well.
                        if (d1 >= m2)
                        {
                            frmMessage frmMessage = new frmMessage("0671", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }

                }
                if (menuID == "30")
                {
                    // For menu 30 yearly entry, row 1 is accepted only for 2021, else 0548.
                    if (ckNam.Checked)
                    {
                        if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                            {
                                frmMessage frmMessage = new frmMessage("0548", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;

                            }
                        }
                    }
                    else if (chkTKQuy.Checked)
                    {
                        // Quarterly menu 30 uses the from-to range rather than the quarter number.
                        var dFrom = ConvertHelpers.ConvertToDateTime(mskTuNgay.Text);
                        var dTo = ConvertHelpers.ConvertToDateTime(mskDenNgay.Text);
                        var m = new DateTime(2021, 7, 1);
                        var n = new DateTime(2021, 12, 31);
                        // Row 1 is refused (0547) when the range ends before m or starts after n,
                        // that is when it does not touch the m..n window at all. A range sharing
                        // even one day with the window passes.
                        if (dTo < m || dFrom > n)
                        {
                            if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                            {
                                frmMessage frmMessage = new frmMessage("0547", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                    }
                }
                if (menuID == "29")
                {
                    // Menu 29 accepts appendix row 0 only for 2021, else 0548.
                    if (ConvertHelpers.ConvertToInt(mskYear.Text) < 2021 || ConvertHelpers.ConvertToInt(mskYear.Text) > 2021)
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0548", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }
                // kiểm tra nếu tờ khai hết hiệu lực
                if (("78~A1~A2~R4~C9~D6~Q9~M9~J5~L2~L7~D3~D4~D5~L8~I9~P1~M8~").Contains(menuID))
                {
                    // CheckToKhaiHetHieuLuc is called for every listed menu, but D4 and D5 ignore
                    // its result.
                    string hetHieuLuc = GeneralFunctions.CheckToKhaiHetHieuLuc(menuID, WinSettings.TTPeriodInfo);
                    if (menuID == "D5" || menuID == "D4")
                    {

                    }
                    else
                    {
                        // For the other listed menus, a non-empty result is put after the prefix
                        // text in a free-text message, and the handler stops.
                        if (!string.IsNullOrEmpty(hetHieuLuc))
                        {
                            frmMessage frmMessage = new frmMessage("",
                                    "Tờ khai hiệu lực đến " + hetHieuLuc, "3", "3", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }
                // kiểm tra nếu tờ khai chưa có hiệu lực
                if (("U9~X1~X2~Z7~Z8~Z2~Z3~Z4~").Contains(menuID))
                {
                    // Same pattern for the start of validity: a non-empty result from
                    // CheckToKhaiBatDauCoHieuLuc is shown after its prefix and stops the handler.
                    string batDauCoHieuLuc = GeneralFunctions.CheckToKhaiBatDauCoHieuLuc(menuID, WinSettings.TTPeriodInfo);
                    if (!string.IsNullOrEmpty(batDauCoHieuLuc))
                    {
                        {
                            frmMessage frmMessage = new frmMessage("",
                                    "Tờ khai hiệu lực từ " + batDauCoHieuLuc, "3", "3", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }
                if (!WinSettings.KieuKy.Equals("0"))
                {
                    // CheckPeriod runs after the validity checks, so their messages take
                    // precedence, and it is skipped when WinSettings.KieuKy is "0".
                    if (!CheckPeriod(WinSettings.TTPeriodInfo)) return;
                }

                if (menuID == "G4" || menuID == "N5" || menuID == "H5" || menuID == "O7" || menuID == "P5" || menuID == "U6" || "U8~".Contains(WinSettings.MenuID))
                {
                    // For these menus, an original filing is refused (0529) when isToKhaiLanDau
                    // reports true for the stored period.
                    if (isToKhaiLanDau(WinSettings.TTPeriodInfo) && OptChinhthuc.Checked)
                    {
                        frmMessage frmMessage = new frmMessage("0529", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                    // For supplementary filings, the stored period date must not be earlier than
                    // the date getDateTKLanDau returns, else 0530.
                    if (OptBosung.Checked)
                    {
                        if ("U8~".Contains(WinSettings.MenuID))
                        {
                            var dtTheoLan = getDateTKLanDau();
                            // For U8, an empty Ngay counts as day "01", so a monthly period is
                            // compared from its first day. The other menus convert Ngay as it is.
                            var m =
                                new DateTime(ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Nam),
                                    ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang),
                                    ConvertHelpers.ConvertToInt(String.IsNullOrEmpty(WinSettings.TTPeriodInfo.Ngay) ? "01" : WinSettings.TTPeriodInfo.Ngay)
                                    );
                            if (m < dtTheoLan)
                            {
                                frmMessage frmMessage = new frmMessage("0530", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                        else
                        {
                            var dtTheoLan = getDateTKLanDau();
                            var m =
                                new DateTime(ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Nam),
                                    ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang),
                                    ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Ngay)
                                    );
                            if (m < dtTheoLan)
                            {
                                frmMessage frmMessage = new frmMessage("0530", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                    }
                }

                // Kiểm tra tờ khai M1
                if (menuID == "M1")
                {
                    // M1 builds today's month and day in the chosen year and compares that with
                    // the first day of month 2 of the same year. It passes only while today is in
                    // January, whatever year is chosen.
                    var m = new DateTime(ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Nam),
                        ConvertHelpers.ConvertToInt(DateTime.Now.Month),
                        ConvertHelpers.ConvertToInt(DateTime.Now.Day)
                        );
                    var m1 = new DateTime(ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Nam),
                        ConvertHelpers.ConvertToInt("2"),
                        ConvertHelpers.ConvertToInt("1")
                        );
                    // From February on, this comparison is always on or after month 2 and gives
                    // 0633. Together with the next test, only a year not earlier than the current
                    // one passes, and only during January.
                    if (DateTime.Compare(m, m1) >= 0)
                    {
                        frmMessage frmMessage = new frmMessage("0633", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }

                    // Không cho lập tờ khai của năm trước
                    if (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Nam) < DateTime.Now.Year)
                    {
                        frmMessage frmMessage1 = new frmMessage("0638", "3", "", "Thông báo");
                        frmMessage1.ShowDialog();
                        return;
                    }
                }
                if (("~O1~O2~O3~O4~O5~").IndexOf("~" + menuID + "~") >= 0 || "O6".Equals(menuID))
                {
                    // For O1 to O6, the stored Ngay, Thang and Nam are joined and parsed as
                    // dd/MM/yyyy. Text that does not fit the format makes ParseExact throw and
                    // ends in the catch.
                    var s = WinSettings.TTPeriodInfo.Ngay + "/" + WinSettings.TTPeriodInfo.Thang + "/" +
                        WinSettings.TTPeriodInfo.Nam;
                    var dtTKday = DateTime.ParseExact(s, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    var dLimitDate = DateTime.ParseExact("31/10/2022", "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    // A period date before dLimitDate gives 0637 and returns focus to mskDay.
                    if (DateTime.Compare(dtTKday, dLimitDate) < 0)
                    {
                        frmMessage frmMessage = new frmMessage("0637", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        mskDay.Focus();
                        return;
                    }
                }

                // O1 to O5 also need txtMst: empty gives 0051, and a value refused by
                // ValidateBase.CheckMaSoThue gives 0047. O6 is limited only by the date test
                // above.
                if (("~O1~O2~O3~O4~O5~").IndexOf("~" + menuID + "~") >= 0)
                {
                    //Kiểm tra mã số thuế
                    if (HTKKFormater.isNullString(txtMst.Text))
                    {
                        frmMessage frmMessage = new frmMessage("0051",
                            "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        txtMst.Focus();
                        return;
                    }

                    if (!ValidateBase.CheckMaSoThue(txtMst.Text))
                    {
                        frmMessage frmMessage = new frmMessage("0047",
                            "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        txtMst.Focus();
                        return;
                    }
                }
                // These four menus only need txtMst to be non-empty here (0017); its format is not
                // checked in this block.
                if (menuID == "P6" || menuID == "P1" || menuID == "X7" || menuID.Equals("Y9"))
                {
                    //Kiểm tra mã số thuế
                    if (HTKKFormater.isNullString(txtMst.Text))
                    {
                        frmMessage frmMessage = new frmMessage("0017",
                            "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        txtMst.Focus();
                        return;
                    }
                }

                // 1. ky to khai
                WinDoWorkEvent.event_Leave(axfpsPhuLuc, listCheckBox, listMaskedTextBox, listComboBox, listRadioButton, "btnDongY_Click");


                // 2. kiem tra to khai phu luc chua ky
                strFileNameExtend = WinFnProcess.GetDataFileNameExtend(WinSettings.TTPeriodInfo);
                // strFileNameExtend, derived from TTPeriodInfo just above, names the data file
                // whose appendices GetPhuLucDaKeKhai looks up. The result replaces the shared
                // WinSettings.DicSheet.
                WinSettings.DicSheet = WinFnProcess.GetPhuLucDaKeKhai(pnVT2_PhuLucKeKhai.Visible, strFileNameExtend);


                // 3.1. ten file to khai chinh
                fullNameDataFileToKhaiChinh = WinDoWorkEvent.GetFileNameBySheet(WinSettings.TTPeriodInfo, strDataFileToKhaiChinh, HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\", strVersionXML);


                // 3.2. kiem tra neu to khai thang/quy da ton tai
                bool isTokhaithangQuy = false;
                // Duplicate check against saved files under the base name strDataFileToKhaiChinh.
                // Monthly periods call ExistTokhaiThangQuy with true and a hit gives 0126.
                if (WinSettings.TTPeriodInfo.KieuKy.Equals("M"))
                {
                    isTokhaithangQuy = ExistTokhaiThangQuy(strDataFileToKhaiChinh, true, WinSettings.TTPeriodInfo);
                    if (isTokhaithangQuy)
                    {
                        frmMessage frmMessage = new frmMessage("0126", "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                else if (WinSettings.TTPeriodInfo.KieuKy.Equals("Q"))
                {
                    // Quarterly periods call it with false (0125 on a hit), except menus 10, 67,
                    // 42, A4, 99 and H6, which skip the duplicate test here.
                    if (!menuID.Equals("10") && !menuID.Equals("67") && !menuID.Equals("42") && !menuID.Equals("A4") && !menuID.Equals("99") && !menuID.Equals("H6"))
                    {
                        isTokhaithangQuy = ExistTokhaiThangQuy(strDataFileToKhaiChinh, false, WinSettings.TTPeriodInfo);
                        // For L2 and L7, an existing quarterly file is disregarded once the period
                        // built from kyKKhai reaches m.
                        if (menuID == "L2" || menuID == "L7")
                        {
                            DateTime m = ConvertHelpers.ConvertToDateTime("01/02/2026"); DateTime kyTT = ConvertHelpers.ConvertToDateTime("01/0" + WinSettings.TTPeriodInfo.kyKKhai);
                            if (kyTT >= m)
                            {
                                isTokhaithangQuy = false;
                            }
                        }
                        if (isTokhaithangQuy)
                        {
                            frmMessage frmMessage = new frmMessage("0125", "3", "1", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }
                if (menuID == "99")
                {
                    // Menu 99 with a business line other than "0039" must be filed at
                    // _maCQTNoiNop, else 0649. A null selection skips this check.
                    if (cboNganhKD.SelectedValue != null && !cboNganhKD.SelectedValue.Equals("0039"))
                    {
                        if (WinSettings.TTPeriodInfo.maCQTQuanLy != _maCQTNoiNop)
                        {
                            frmMessage frmMessage = new frmMessage("0649", "3", "1", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }
                if (menuID == "A4" || menuID == "99" || menuID == "H6")
                {
                    if (cboNganhKD.SelectedValue != null && cboNganhKD.SelectedValue.Equals("0039"))
                    {
                        // For A4, 99 and H6 with line "0039", mskDenThang is split as period/year.
                        // A year of 2021 or later with cbMaHSDNHT_DADT blank gives 0517.
                        String[] thangs = mskDenThang.Text.Split('/');
                        if (thangs != null && thangs.Length > 1)
                        {
                            if (ConvertHelpers.ConvertToInt(thangs[1]) >= 2021 && cbMaHSDNHT_DADT.Text.Trim().Equals(""))
                            {
                                frmMessage frmMessage = new frmMessage("0517", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                cbMaHSDNHT_DADT.Focus();
                                return;
                            }
                        }

                    }
                }
                if (menuID == "A4" || menuID == "99" || menuID == "H6")
                {
                    // Overlap check against ranges already saved for this taxpayer. It lists
                    // 01_DNHT_*.xml, or 01A_DNHT_*.xml for H6, in the taxpayer's data folder.
                    // Directory.GetFiles throws when that folder does not exist, which ends in the
                    // catch.
                    string folder = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst;
                    string[] list = Directory.GetFiles(folder, WinSettings.MenuID != "H6" ? "01_DNHT_*.xml" : "01A_DNHT_*.xml");
                    bool isIgnoreRemaining = true;
                    if (chkTuQuyDenQuy.Checked)
                    {
                        // In quarter-range mode, the two masked boxes hold quarter/year. Index 0
                        // is the quarter and index 1 the year; text without '/' makes [1] throw.
                        string fromMonth = mskTuThang.Text.Split('/')[0];
                        string fromYear = mskTuThang.Text.Split('/')[1];
                        string toMonth = mskDenThang.Text.Split('/')[0];
                        string toYear = mskDenThang.Text.Split('/')[1];

                        for (int i = 0; i < list.Length; i++)
                        {
                            string k = list[i];
                            string sFind = "";
                            // Saved names carry MaHSDuAnDT after the prefix when one is set, so
                            // the search prefix includes it. A "Q" right after the prefix marks a
                            // quarter-based file.
                            if (WinSettings.TTPeriodInfo.MaHSDuAnDT.Equals(""))
                            {
                                sFind = WinSettings.MenuID != "H6" ? "01_DNHT_Q" : "01A_DNHT_Q";
                            }
                            else
                            {
                                sFind = (WinSettings.MenuID != "H6" ? "01_DNHT_" : "01A_DNHT_") + WinSettings.TTPeriodInfo.MaHSDuAnDT + "_Q";
                            }

                            if (k.Contains(sFind))
                            {
                                // Replacing the prefix with "_" and splitting on '_' leaves the
                                // from and to periods as the third- and second-last pieces. Each
                                // piece is two digits of period and four of year. For example, a
                                // name ending "01_DNHT_Q012025_022025_x.xml" gives from quarter 01
                                // of 2025 and to quarter 02 of 2025.
                                k = k.Replace(sFind, "_");
                                var arr = k.Split('_');
                                string fromQuater = arr[arr.Length - 3].Substring(0, 2);
                                string fromQuaterYear = arr[arr.Length - 3].Substring(2, 4);
                                string toQuater = arr[arr.Length - 2].Substring(0, 2);
                                string toQuaterYear = arr[arr.Length - 2].Substring(2, 4);
                                // Periods are compared as year followed by the two-digit period,
                                // for example 202502, so integer order matches time order. A saved
                                // quarter range identical to the one entered is not treated as
                                // overlap.
                                if (ConvertHelpers.ConvertToInt(fromYear + fromMonth) != ConvertHelpers.ConvertToInt(fromQuaterYear + fromQuater)
                                 || ConvertHelpers.ConvertToInt(toYear + toMonth) != ConvertHelpers.ConvertToInt(toQuaterYear + toQuater))
                                {
                                    // nam truoc ma da cong nam sau.
                                    // - xem tiep tu month
                                    // - xem den month
                                    if (ConvertHelpers.ConvertToInt(fromYear + fromMonth) <= ConvertHelpers.ConvertToInt(toQuaterYear + toQuater) &&
                                        ConvertHelpers.ConvertToInt(toYear + toMonth) >= ConvertHelpers.ConvertToInt(fromQuaterYear + fromQuater))
                                    {
                                        // Any other saved quarter range that overlaps the entered
                                        // one (start ≤ saved end and end ≥ saved start) gives
                                        // 0466.
                                        isIgnoreRemaining = false;
                                        frmMessage frmMessage = new frmMessage("0466", "3", "1", "Thông báo");
                                        frmMessage.ShowDialog();
                                        return;
                                    }
                                }
                            }
                            if (WinSettings.TTPeriodInfo.MaHSDuAnDT.Equals(""))
                            {
                                sFind = WinSettings.MenuID != "H6" ? "01_DNHT_" : "01A_DNHT_";
                            }
                            else
                            {
                                sFind = (WinSettings.MenuID != "H6" ? "01_DNHT_" : "01A_DNHT_") + WinSettings.TTPeriodInfo.MaHSDuAnDT + "_";
                            }
                            // Month-based saved files are those with no "Q" anywhere in the path.
                            // The entered quarters are widened to months before the same overlap
                            // test.
                            if (k.Contains(sFind) && !k.Contains("Q"))
                            {
                                k = k.Replace(sFind, "_");
                                var arr = k.Split('_');
                                string fromMonthPS = arr[arr.Length - 3].Substring(0, 2);
                                string fromMonthPSYear = arr[arr.Length - 3].Substring(2, 4);
                                string toMonthPS = arr[arr.Length - 2].Substring(0, 2);
                                string toMonthPSYear = arr[arr.Length - 2].Substring(2, 4);
                                // Quarter q starts at month 3q−2 and ends at month 3q, padded to
                                // two digits; quarter 2, for example, covers 04 through 06. Any
                                // overlap with a saved month range gives 0468, including an exact
                                // one.
                                if (ConvertHelpers.ConvertToInt(fromYear + (ConvertHelpers.ConvertToInt(fromMonth) * 3 - 2).ToString().PadLeft(2, '0')) <= ConvertHelpers.ConvertToInt(toMonthPSYear + toMonthPS) &&
                                        ConvertHelpers.ConvertToInt(toYear + (ConvertHelpers.ConvertToInt(toMonth) * 3).ToString().PadLeft(2, '0')) >= ConvertHelpers.ConvertToInt(fromMonthPSYear + fromMonthPS))
                                {
                                    isIgnoreRemaining = false;
                                    frmMessage frmMessage = new frmMessage("0468", "3", "1", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // In month-range mode, the same scan runs with the roles swapped. Saved
                        // quarter ranges are widened to months (3q−2 to 3q) and compared with the
                        // entered months; any overlap gives 0467.
                        string fromPeriod = mskTuThang.Text.Split('/')[0];
                        string fromYear = mskTuThang.Text.Split('/')[1];
                        string toPeriod = mskDenThang.Text.Split('/')[0];
                        string toYear = mskDenThang.Text.Split('/')[1];

                        for (int i = 0; i < list.Length; i++)
                        {
                            string k = list[i];
                            string sFind = "";
                            if (WinSettings.TTPeriodInfo.MaHSDuAnDT.Equals(""))
                            {
                                sFind = WinSettings.MenuID != "H6" ? "01_DNHT_Q" : "01A_DNHT_Q";
                            }
                            else
                            {
                                sFind = (WinSettings.MenuID != "H6" ? "01_DNHT_" : "01A_DNHT_") + WinSettings.TTPeriodInfo.MaHSDuAnDT + "_Q";
                            }

                            if (k.Contains(sFind))
                            {
                                k = k.Replace(sFind, "_");
                                var arr = k.Split('_');
                                string fromQuater = arr[arr.Length - 3].Substring(0, 2);
                                string fromQuaterYear = arr[arr.Length - 3].Substring(2, 4);
                                string toQuater = arr[arr.Length - 2].Substring(0, 2);
                                string toQuaterYear = arr[arr.Length - 2].Substring(2, 4);
                                if (ConvertHelpers.ConvertToInt(fromYear + fromPeriod) <= ConvertHelpers.ConvertToInt(toQuaterYear + (ConvertHelpers.ConvertToInt(toQuater) * 3).ToString().PadLeft(2, '0')) &&
                                        ConvertHelpers.ConvertToInt(toYear + toPeriod) >= ConvertHelpers.ConvertToInt(fromQuaterYear + (ConvertHelpers.ConvertToInt(fromQuater) * 3 - 2).ToString().PadLeft(2, '0')))
                                {
                                    isIgnoreRemaining = false;
                                    frmMessage frmMessage = new frmMessage("0467", "3", "1", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                            if (WinSettings.TTPeriodInfo.MaHSDuAnDT.Equals(""))
                            {
                                sFind = WinSettings.MenuID != "H6" ? "01_DNHT_" : "01A_DNHT_";
                            }
                            else
                            {
                                sFind = (WinSettings.MenuID != "H6" ? "01_DNHT_" : "01A_DNHT_") + WinSettings.TTPeriodInfo.MaHSDuAnDT + "_";
                            }
                            if (k.Contains(sFind) && !k.Contains("Q"))
                            {
                                k = k.Replace(sFind, "_");
                                // For H6, any "TT" text is removed from the remaining name before
                                // it is split into period pieces.
                                if (menuID.Equals("H6"))
                                {
                                    k = k.Replace("TT", "");
                                }
                                var arr = k.Split('_');
                                string fromMonthPS = arr[arr.Length - 3].Substring(0, 2);
                                string fromMonthPSYear = arr[arr.Length - 3].Substring(2, 4);
                                string toMonthPS = arr[arr.Length - 2].Substring(0, 2);
                                string toMonthPSYear = arr[arr.Length - 2].Substring(2, 4);
                                // A saved month range identical to the entered one passes. Any
                                // other overlapping month range gives 0469.
                                if (ConvertHelpers.ConvertToInt(fromYear + fromPeriod) != ConvertHelpers.ConvertToInt(fromMonthPSYear + fromMonthPS)
                                 || ConvertHelpers.ConvertToInt(toYear + toPeriod) != ConvertHelpers.ConvertToInt(toMonthPSYear + toMonthPS))
                                {
                                    // nam truoc ma da cong nam sau.
                                    // - xem tiep tu month
                                    // - xem den month
                                    if (ConvertHelpers.ConvertToInt(fromYear + fromPeriod) <= ConvertHelpers.ConvertToInt(toMonthPSYear + toMonthPS) &&
                                        ConvertHelpers.ConvertToInt(toYear + toPeriod) >= ConvertHelpers.ConvertToInt(fromMonthPSYear + fromMonthPS))
                                    {
                                        isIgnoreRemaining = false;
                                        frmMessage frmMessage = new frmMessage("0469", "3", "1", "Thông báo");
                                        frmMessage.ShowDialog();
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    if (!isIgnoreRemaining)
                    {

                    }
                }

                if (menuID == "L9" || menuID == "I1" || menuID == "I2" || menuID == "G3" || menuID == "P1" || menuID == "P6" || menuID == "X7" || menuID.Equals("Y9"))
                {
                    // For these menus, txtLanXuatBan must not be empty (0604), and its text must
                    // be numeric and at least 1, else 0605.
                    if (string.IsNullOrEmpty(txtLanXuatBan.Text))
                    {
                        frmMessage frmMessage = new frmMessage("0604", "3",
                            "1", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                    //kiem tra lan xuat ban phai la so lon hon 0
                if(!string.IsNullOrEmpty(txtLanXuatBan.Text) && !GeneralFunctions.IsNumeric(txtLanXuatBan.Text) || 
                    (!string.IsNullOrEmpty(txtLanXuatBan.Text) && GeneralFunctions.IsNumeric(txtLanXuatBan.Text) && Convert.ToInt32(txtLanXuatBan.Text) <= 0))
                    {
                        frmMessage frmMessage = new frmMessage("0605", "3",
                            "1", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                    
                }

                if (cboNganhKD.Visible && pnVT1_5DanhMucNghe.Visible)
                {
                    // When both the business-line combo and its panel are shown, blank combo text
                    // gives 0596. For Z3 this only applies while the combo is enabled.
                    if (menuID == "Z3")
                    {
                        if (cboNganhKD.Enabled)
                        {
                            if (string.IsNullOrEmpty(cboNganhKD.Text))
                            {
                                frmMessage frmMessage = new frmMessage("0596", "3",
                                    "1", "Thông báo");
                                frmMessage.ShowDialog();
                                cboNganhKD.Focus();
                                return;
                            }
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(cboNganhKD.Text))
                        {
                            frmMessage frmMessage = new frmMessage("0596", "3",
                                "1", "Thông báo");
                            frmMessage.ShowDialog();
                            cboNganhKD.Focus();
                            return;
                        }
                    }

                }
                if (pnTruongHopQT.Visible && cboTruongHopQT.Visible)
                {
                    // A visible cboTruongHopQT on a visible panel must have text, else the same
                    // 0596, with focus moved to it.
                    if (string.IsNullOrEmpty(cboTruongHopQT.Text))
                    {
                        frmMessage frmMessage = new frmMessage("0596", "3",
                                "1", "Thông báo");
                        frmMessage.ShowDialog();
                        cboTruongHopQT.Focus();
                        return;
                    }
                }

                // Kiem tra co quan thue quan ly
                if (menuID == "G6")
                {
                    // G6 refuses a period whose maCQTQuanLy equals maCQTCapCuc, giving 0571.
                    if (WinSettings.TTPeriodInfo.maCQTQuanLy == WinSettings.TTPeriodInfo.maCQTCapCuc)
                    {
                        frmMessage frmMessage = new frmMessage("0571", "3",
                                    "1", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }

                if (menuID == "G5")
                {
                    // G5 treats rows 0 and 1 as mutually exclusive (0532). When that passes, at
                    // least one of ckNam, chkTkhaiThang, chkTKQuy and chkTKLanPS must be ticked
                    // (0062).
                    if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value) && Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                    {
                        frmMessage frmMessage = new frmMessage("0532",
                                    "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                    else if (ckNam.Checked == false && chkTkhaiThang.Checked == false && chkTKQuy.Checked == false && chkTKLanPS.Checked == false)
                    {
                        frmMessage frmMessage = new frmMessage("0062",
                            "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                if (WinSettings.ToKhaiInfo.NopTheoTinhCQT == "3")
                {
                    // When ToKhaiInfo.NopTheoTinhCQT is "3", all eight code and name fields listed
                    // here must be non-empty, else 0652.
                    if (String.IsNullOrEmpty(WinSettings.TTPeriodInfo.MaTinh) || String.IsNullOrEmpty(WinSettings.TTPeriodInfo.TenTinh)
                        || String.IsNullOrEmpty(WinSettings.TTPeriodInfo.MaXa) || String.IsNullOrEmpty(WinSettings.TTPeriodInfo.TenXa)
                        || String.IsNullOrEmpty(WinSettings.TTPeriodInfo.maCQTCapCuc) || String.IsNullOrEmpty(WinSettings.TTPeriodInfo.tenCQTCapCuc)
                        || String.IsNullOrEmpty(WinSettings.TTPeriodInfo.maCQTQuanLy) || String.IsNullOrEmpty(WinSettings.TTPeriodInfo.tenCQTQuanLy))
                    {
                        frmMessage frmMessage = new frmMessage("0652",
                            "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }


                if (menuID == "G7")
                {
                    // G7 chains four rules and shows only the first that fails: G6's office rule
                    // (0571), G5's row 0/1 exclusion (0532), a ban on row 0 for M or Q periods
                    // (0570), and the need for one period box (0062). Here chkTKKy counts in place
                    // of chkTKLanPS.
                    if (WinSettings.TTPeriodInfo.maCQTQuanLy == WinSettings.TTPeriodInfo.maCQTCapCuc)
                    {
                        frmMessage frmMessage = new frmMessage("0571", "3",
                                    "1", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                    else if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value) && Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                    {
                        frmMessage frmMessage = new frmMessage("0532",
                                    "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                    else if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value) && (WinSettings.TTPeriodInfo.KieuKy == "M" || WinSettings.TTPeriodInfo.KieuKy == "Q"))
                    {
                        frmMessage frmMessage = new frmMessage("0570", "3",
                                    "1", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                    else if (ckNam.Checked == false && chkTKKy.Checked == false && chkTkhaiThang.Checked == false && chkTKQuy.Checked == false)
                    {
                        frmMessage frmMessage = new frmMessage("0062", "3",
                                    "1", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }

                if (menuID == "T8" || menuID == "R5")
                {
                    if (WinSettings.TTPeriodInfo.KieuKy != "M")
                    {
                        // For T8 and R5 periods other than monthly, appendix rows 0 to 2 are
                        // unticked in the grid itself before any test. The tests below then see
                        // them clear, and the change remains on the sheet.
                        axfpsPhuLuc.Sheets[0].Cells[0, 0].Value = false;
                        axfpsPhuLuc.Sheets[0].Cells[1, 0].Value = false;
                        axfpsPhuLuc.Sheets[0].Cells[2, 0].Value = false;
                    }
                    // SelectedValue.ToString() throws when nothing is selected, which ends in the
                    // catch. Row 1 needs line "03", else 0572.
                    if (cboNganhKD.SelectedValue.ToString() != "03")
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0572",
                                    "3", "3", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    // Line "04" must be filed at _maCQTNoiNop, else 0630. Row 2 is accepted only
                    // with line "04", else 0631.
                    if (cboNganhKD.SelectedValue.ToString() == "04")
                    {
                        if (WinSettings.TTPeriodInfo.maCQTQuanLy != _maCQTNoiNop)
                        {
                            frmMessage frmMessage = new frmMessage("0630", "3",
                                "1", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    if (cboNganhKD.SelectedValue.ToString() != "04")
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[2, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0631", "3", "3", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }

                if (menuID == "L2" || menuID == "L7")
                {
                    // For L2 and L7, the period date is formed by putting "01/" in front of
                    // kyKKhai. Monthly originals (LoaiToKhai "C") from m on are refused with 0682.
                    DateTime m = ConvertHelpers.ConvertToDateTime("01/04/2026"); DateTime kyTT = ConvertHelpers.ConvertToDateTime("01/" + WinSettings.TTPeriodInfo.kyKKhai);
                    if (WinSettings.TTPeriodInfo.KieuKy == "M")
                    {
                        if (kyTT >= m && WinSettings.TTPeriodInfo.LoaiToKhai.Equals("C"))
                        {
                            frmMessage frmMessage = new frmMessage("0682", "3", "1", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }

                if (menuID == "T6" || menuID == "U2" || menuID == "Y5")
                {
                    // For T6, U2 and Y5, TieuMucHachToanVal "2" requires filing at _maCQTNoiNop,
                    // else 0584.
                    if (WinSettings.TTPeriodInfo.TieuMucHachToanVal == "2")
                    {
                        if (WinSettings.TTPeriodInfo.maCQTQuanLy != _maCQTNoiNop)
                        {
                            frmMessage frmMessage = new frmMessage("0584", "3",
                                "1", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }

                    // TuNgay is stored before it is checked, so a short or empty value stays on
                    // TTPeriodInfo when 0681 stops the handler. The check needs exactly the 10
                    // characters of dd/MM/yyyy.
                    WinSettings.TTPeriodInfo.TuNgay = mskTuNgay.Text;
                    if (string.IsNullOrEmpty(WinSettings.TTPeriodInfo.TuNgay) || WinSettings.TTPeriodInfo.TuNgay.Length != 10)
                    {
                        var fm = new frmMessage("0681", "3", "", "Thông báo");
                        fm.ShowDialog();
                        return;
                    }
                    // d1 is the entered date, m2 the stored range start, and m and m1 are fixed
                    // limits for the two dates.
                    DateTime d1 = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text), ConvertHelpers.ConvertToInt(mskMonth.Text), ConvertHelpers.ConvertToInt(mskDay.Text));
                    DateTime m = ConvertHelpers.ConvertToDateTime("17/03/2026");
                    DateTime m1 = ConvertHelpers.ConvertToDateTime("15/12/2025");
                    DateTime m2 = ConvertHelpers.ConvertToDateTime(WinSettings.TTPeriodInfo.TuNgay);
                    if (menuID == "Y5")
                    {
                        // Y5 refuses an entered date earlier than its own range start with 0698.
                        if (d1 < m2)
                        {
                            var fm = new frmMessage("0698", "3", "", "Thông báo");
                            fm.ShowDialog();
                            return;
                        }
                    }
                    // One case is "entered date from m on and range start from m1 on". T6 is
                    // refused inside that case (0680) and U2 outside it (0679), so each menu
                    // passes only one side. Y5 is not refused by either branch.
                    if (d1 >= m && m2 >= m1)
                    {
                        if (menuID == "T6")
                        {
                            var fm = new frmMessage("0680", "3", "", "Thông báo");
                            fm.ShowDialog();
                            return;
                        }
                    }
                    else
                    {
                        if (menuID == "U2")
                        {
                            var fm = new frmMessage("0679", "3", "", "Thông báo");
                            fm.ShowDialog();
                            return;
                        }
                    }

                }
                // Kiem tra tieu muc hach toan
                if (menuID == "D1" || WinSettings.MenuID.Equals("Z5"))
                {
                    // D1 and Z5 pick a rule by TieuMucHachToanVal. "00", "01" and "05" require
                    // filing at _maCQTNoiNop and give 0611, 0612 or 0608. Any other value passes
                    // this block.
                    if (WinSettings.TTPeriodInfo.TieuMucHachToanVal == "00")
                    {
                        if (WinSettings.TTPeriodInfo.maCQTQuanLy != _maCQTNoiNop)
                        {
                            frmMessage frmMessage = new frmMessage("0611", "3",
                                "1", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else if (WinSettings.TTPeriodInfo.TieuMucHachToanVal == "01")
                    {
                        if (WinSettings.TTPeriodInfo.maCQTQuanLy != _maCQTNoiNop)
                        {
                            frmMessage frmMessage = new frmMessage("0612", "3",
                                "1", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else if (WinSettings.TTPeriodInfo.TieuMucHachToanVal == "05")
                    {
                        if (WinSettings.TTPeriodInfo.maCQTQuanLy != _maCQTNoiNop)
                        {
                            frmMessage frmMessage = new frmMessage("0608", "3",
                                "1", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else if (WinSettings.TTPeriodInfo.TieuMucHachToanVal == "02")
                    {
                        // "02" and "06" are refused (0609, 0610) when the first three characters
                        // of maCQTQuanLy, or the whole MaTinh, equal the first three of
                        // _maCQTNoiNop. Both office codes must be longer than three characters for
                        // either test to apply, which also keeps Substring within range.
                        if ((WinSettings.TTPeriodInfo.maCQTQuanLy.Length > 3 && _maCQTNoiNop.Length > 3 && WinSettings.TTPeriodInfo.maCQTQuanLy.Substring(0, 3) == _maCQTNoiNop.Substring(0, 3))
                            || (WinSettings.TTPeriodInfo.maCQTQuanLy.Length > 3 && _maCQTNoiNop.Length > 3 && WinSettings.TTPeriodInfo.MaTinh == _maCQTNoiNop.Substring(0, 3)))
                        {
                            frmMessage frmMessage = new frmMessage("0609", "3",
                                "1", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else if (WinSettings.TTPeriodInfo.TieuMucHachToanVal == "06")
                    {
                        if ((WinSettings.TTPeriodInfo.maCQTQuanLy.Length > 3 && _maCQTNoiNop.Length > 3 && WinSettings.TTPeriodInfo.maCQTQuanLy.Substring(0, 3) == _maCQTNoiNop.Substring(0, 3))
                            || (WinSettings.TTPeriodInfo.maCQTQuanLy.Length > 3 && _maCQTNoiNop.Length > 3 && WinSettings.TTPeriodInfo.MaTinh == _maCQTNoiNop.Substring(0, 3)))
                        {
                            frmMessage frmMessage = new frmMessage("0610", "3",
                                "1", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }
                // Kiem tra neu to khai ky gan nhat trung thi khong dc luu
                if (WinSettings.TTPeriodInfo.LoaiToKhai.Equals("C") && WinSettings.TTPeriodInfo.KieuKy.Equals("Y"))
                {
                    // Yearly originals are checked for an already saved period. For menus 93, 89,
                    // 44 and 42, the base name gets "_" plus a suffix chosen from
                    // TieuMucHachToanVal.
                    if (WinSettings.TTPeriodInfo.menuID.Equals("93") 
                        || WinSettings.TTPeriodInfo.menuID.Equals("89") 
                        || WinSettings.TTPeriodInfo.menuID.Equals("44") 
                        || WinSettings.TTPeriodInfo.menuID.Equals("42"))
                    {
                        string strLoaiDK = "";
                        // "1", "2" and "3" map to DT, KTN and CD. Any other value leaves the
                        // suffix empty, so the name ends in a bare "_". CheckKyKKTrung finding a
                        // match gives 0340.
                        if (WinSettings.TTPeriodInfo.TieuMucHachToanVal.Equals("1"))
                            strLoaiDK = "DT";
                        else if (WinSettings.TTPeriodInfo.TieuMucHachToanVal.Equals("2"))
                            strLoaiDK = "KTN";
                        else if (WinSettings.TTPeriodInfo.TieuMucHachToanVal.Equals("3"))
                            strLoaiDK = "CD";
                        if (CheckKyKKTrung(strDataFileToKhaiChinh + "_" + strLoaiDK, WinSettings.TTPeriodInfo))
                        {
                            frmMessage frmMessage = new frmMessage("0340",
                                "3", "1", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else if (WinSettings.TTPeriodInfo.menuID.Equals("41")
                      || WinSettings.TTPeriodInfo.menuID.Equals("37")
                      || WinSettings.TTPeriodInfo.menuID.Equals("76"))
                    { }
                    else
                    {
                        // Menus 41, 37 and 76 skip the duplicate test in the empty branch above.
                        // The menus listed here use the date-based CheckKyKKTrungNgay and give
                        // 0344.
                        if ("03,78,58,53,54,A1,A3,H1,H3,A8,H8,A2,A5,A6,A7,B3,B4,C1,C2,C3,C4,C5,X3".Contains(WinSettings.TTPeriodInfo.menuID) || "U9".Equals(WinSettings.TTPeriodInfo.menuID) || "X1".Equals(WinSettings.TTPeriodInfo.menuID) || "X2".Equals(WinSettings.TTPeriodInfo.menuID))
                        {
                            if (CheckKyKKTrungNgay(strDataFileToKhaiChinh, WinSettings.TTPeriodInfo))
                            {
                                frmMessage frmMessage = new frmMessage("0344",
                                    "3", "1", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                        else if ("N8,C6,C7,T5,H4".Contains(WinSettings.TTPeriodInfo.menuID))
                        {
                            // N8, C6, C7, T5 and H4 use CheckKyKKTrungNgay1, also with 0344.
                            if (CheckKyKKTrungNgay1(strDataFileToKhaiChinh, WinSettings.TTPeriodInfo))
                            {
                                frmMessage frmMessage = new frmMessage("0344",
                                    "3", "1", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                        else
                        {
                            // All other menus use CheckKyKKTrung. Menu 39 still makes the call,
                            // because it is evaluated first, but its result is ignored.
                            if (CheckKyKKTrung(strDataFileToKhaiChinh, WinSettings.TTPeriodInfo) && !WinSettings.TTPeriodInfo.menuID.Equals("39"))
                            {
                                frmMessage frmMessage = new frmMessage("0340",
                                    "3", "1", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }

                    }
                }
                else if (WinSettings.TTPeriodInfo.LoaiToKhai.Equals("B") && WinSettings.TTPeriodInfo.KieuKy.Equals("Y"))
                {
                    // Yearly supplementary filings repeat the scheme with the name prefixed by
                    // "bs" and SoLan. For example, SoLan "2" and base name X give "bs2X". Here
                    // only 03, N8 and C6 use the date-based check.
                    if (WinSettings.TTPeriodInfo.menuID.Equals("93")
                        || WinSettings.TTPeriodInfo.menuID.Equals("89")
                        || WinSettings.TTPeriodInfo.menuID.Equals("44")
                        || WinSettings.TTPeriodInfo.menuID.Equals("42"))
                    {
                        string strLoaiDK = "";
                        if (WinSettings.TTPeriodInfo.TieuMucHachToanVal.Equals("1"))
                            strLoaiDK = "DT";
                        else if (WinSettings.TTPeriodInfo.TieuMucHachToanVal.Equals("2"))
                            strLoaiDK = "KTN";
                        else if (WinSettings.TTPeriodInfo.TieuMucHachToanVal.Equals("3"))
                            strLoaiDK = "CD";
                        if (CheckKyKKTrung("bs" + WinSettings.TTPeriodInfo.SoLan + strDataFileToKhaiChinh + "_" + strLoaiDK, WinSettings.TTPeriodInfo))
                        {
                            frmMessage frmMessage = new frmMessage("0340",
                                "3", "1", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else if (WinSettings.TTPeriodInfo.menuID.Equals("41")
                      || WinSettings.TTPeriodInfo.menuID.Equals("37")
                      || WinSettings.TTPeriodInfo.menuID.Equals("76"))
                    { }
                    else
                    {
                        if (WinSettings.TTPeriodInfo.menuID.Equals("03") || WinSettings.TTPeriodInfo.menuID.Equals("N8"))
                        {
                            if (CheckKyKKTrungNgay("bs" + WinSettings.TTPeriodInfo.SoLan + strDataFileToKhaiChinh, WinSettings.TTPeriodInfo))
                            {
                                frmMessage frmMessage = new frmMessage("0344",
                                    "3", "1", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                        else if (WinSettings.TTPeriodInfo.menuID.Equals("C6"))
                        {
                            if (CheckKyKKTrungNgay("bs" + WinSettings.TTPeriodInfo.SoLan + strDataFileToKhaiChinh, WinSettings.TTPeriodInfo))
                            {
                                frmMessage frmMessage = new frmMessage("0344",
                                    "3", "1", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                        else
                        {
                            if (CheckKyKKTrung("bs" + WinSettings.TTPeriodInfo.SoLan + strDataFileToKhaiChinh, WinSettings.TTPeriodInfo) && !WinSettings.TTPeriodInfo.menuID.Equals("39"))
                            {
                                frmMessage frmMessage = new frmMessage("0340",
                                    "3", "1", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                    }
                }

                // checkCqtNoiNop runs for every menu that reaches this point; a false result ends
                // the handler with no message added here.
                if (!checkCqtNoiNop()) { return; }

                // Lap to khai bo sung phai lap sau to chinh thuc.
                if (WinSettings.TTPeriodInfo.LoaiToKhai.Equals("B") && "I5~K1~K6~K8~K9~M7~N1~N9~O8~O9~".IndexOf(WinSettings.MenuID) < 0)
                {
                    // G4, N5, H5, O7, P5, U6 and U8 already went through the getDateTKLanDau test
                    // above, and P7 is also exempt; for all of these the empty branch skips
                    // CheckPeriodKhbs.
                    if (WinSettings.TTPeriodInfo.menuID.Equals("G4") || WinSettings.TTPeriodInfo.menuID.Equals("N5") ||
                        WinSettings.TTPeriodInfo.menuID.Equals("H5") || WinSettings.TTPeriodInfo.menuID.Equals("O7") ||
                        WinSettings.TTPeriodInfo.menuID.Equals("P5") || WinSettings.TTPeriodInfo.menuID.Equals("U6") ||
                        WinSettings.TTPeriodInfo.menuID.Equals("P7") || "U8~".Contains(WinSettings.MenuID))
                    {

                    }
                    else
                    {
                        // For every other supplementary filing outside the I5…O9 list,
                        // CheckPeriodKhbs decides against strDataFileToKhaiChinh, and false ends
                        // the handler.
                        if (!CheckPeriodKhbs(WinSettings.TTPeriodInfo, strDataFileToKhaiChinh)) return;
                    }

                }
                // kiểm tra chi cục không cho lập
                if (menuID == "D5" || menuID == "Z4")
                {
                    // D5 and Z4 reload the taxpayer header with GetHeaderInfo(mst, false). Unless
                    // its maCQTCapCuc is the listed code, a MaTinh sharing its first three
                    // characters with the header's maTinhNNT gives 0624.
                    var headerInfo = GeneralFunctions.GetHeaderInfo(WinSettings.HTKKHeaderInfo.mst, false);
                    if (headerInfo.maCQTCapCuc != "82500")
                    {
                        // Substring(0, 3) throws for codes shorter than three characters, which
                        // ends in the catch. An empty MaTinh skips the test.
                        if (!String.IsNullOrEmpty(WinSettings.TTPeriodInfo.MaTinh) &&
                        headerInfo.maTinhNNT.Substring(0, 3) == WinSettings.TTPeriodInfo.MaTinh.Substring(0, 3))
                        {
                            frmMessage frmMessage = new frmMessage("0624", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }

                }

                //Kiem tra thu ho
                if (menuID == "D4")
                {
                    // D4 refuses chkThuHo for per-occurrence (D) periods with 0593.
                    if (WinSettings.TTPeriodInfo.KieuKy == "D"
                        && chkThuHo.Checked)
                    {
                        frmMessage frmMessage = new frmMessage("0593", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                    var headerInfo = GeneralFunctions.GetHeaderInfo(WinSettings.HTKKHeaderInfo.mst, true);
                    // Otherwise, a ticked chkThuHo needs maCQTQuanLy equal to maCQTNoiNop from a
                    // fresh GetHeaderInfo(mst, true), else 0594.
                    if (chkThuHo.Checked && WinSettings.TTPeriodInfo.maCQTQuanLy != headerInfo.maCQTNoiNop)
                    {
                        frmMessage frmMessage = new frmMessage("0594", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }

                //Kiem tra co quan thue cap cuc
                if (menuID == "G9")
                {
                    var headerInfo = GeneralFunctions.GetHeaderInfo(WinSettings.HTKKHeaderInfo.mst, true);
                    // For G9, with row 0 or 1 ticked, TTPeriodInfo.maCQTCapCuc must equal the
                    // header's maCQTCapCuc, else 0613.
                    if ((Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value) || Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value)) &&
                        WinSettings.TTPeriodInfo.maCQTCapCuc != headerInfo.maCQTCapCuc)
                    {
                        frmMessage frmMessage = new frmMessage("0613",
                            "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }

                if (menuID == "T8" || menuID == "R5")
                {

                    // This second T8/R5 pass runs after the earlier unticking of rows for
                    // non-monthly periods. Row 1 without line "03" gives 0572 here as well.
                    if ((cboNganhKD.SelectedValue.ToString() != "03") && Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                    {
                        frmMessage frmMessage = new frmMessage("0572",
                                    "3", "3", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                    // For D periods with line "03" or "02", a ticked row 1 gives 0586.
                    if (WinSettings.TTPeriodInfo.KieuKy == "D" && (cboNganhKD.SelectedValue.ToString() == "03" || cboNganhKD.SelectedValue.ToString() == "02"))
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0586", "3", "3", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    var headerInfo = GeneralFunctions.GetHeaderInfo(WinSettings.HTKKHeaderInfo.mst, true);
                    // Lines "03" and "02" both require maCQTCapCuc to match the header, giving
                    // 0607 and 0606 respectively.
                    if ((cboNganhKD.SelectedValue.ToString() == "03") && WinSettings.TTPeriodInfo.maCQTCapCuc != headerInfo.maCQTCapCuc)
                    {
                        frmMessage frmMessage = new frmMessage("0607", "3",
                            "3", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                    if ((cboNganhKD.SelectedValue.ToString() == "02") && WinSettings.TTPeriodInfo.maCQTCapCuc != headerInfo.maCQTCapCuc)
                    {
                        frmMessage frmMessage = new frmMessage("0606", "3",
                            "3", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                    // Only after all T8/R5 checks pass is the trimmed combo text stored as
                    // NganhNgheKinhDoanh.
                    WinSettings.TTPeriodInfo.NganhNgheKinhDoanh = cboNganhKD.Text.Trim();
                }
                if (menuID.Equals("N8"))
                {
                    int indexCell = 20;
                    // For N8, appendix row 20 is accepted only when the stored year is 2021, else
                    // 0669. Convert.ToInt32 throws on a non-numeric Nam.
                    if (!(Convert.ToInt32(WinSettings.TTPeriodInfo.Nam) == 2021))
                    {
                        if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[indexCell, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0669", "3", "3", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }
                if (menuID == "Q9" || menuID == "Y7")
                {
                    // Q9 and Y7 per-occurrence entry needs row 1 (0666). Other kinds need row 0 or
                    // row 1 (0670).
                    if (chkTKLanPS.Checked)
                    {
                        if (!Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0666", "3", "3", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    else
                    {
                        if (!Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[0, 0].Value)
                            && !Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                        {
                            frmMessage frmMessage = new frmMessage("0670", "3", "3", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    if (Convert.ToBoolean(axfpsPhuLuc.Sheets[0].Cells[1, 0].Value))
                    {
                        // With row 1 ticked, the two listed office codes, and any maCQTQuanLy
                        // equal to maCQTCapCuc, give 0688.
                        if (WinSettings.TTPeriodInfo.maCQTQuanLy.Equals("82700")
                            || WinSettings.TTPeriodInfo.maCQTQuanLy.Equals("82500")
                            || WinSettings.TTPeriodInfo.maCQTQuanLy==WinSettings.TTPeriodInfo.maCQTCapCuc)
                        {
                            frmMessage frmMessage = new frmMessage("0688", "3", "3", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }

                }
                if (menuID == "R9")
                {
                    // For R9, the raw txtLanXuatBan text is copied to TTPeriodInfo.LanXuatBan.
                    WinSettings.TTPeriodInfo.LanXuatBan = txtLanXuatBan.Text;
                }
                if (menuID == "U1")
                {
                    // U1 with TieuMucHachToanVal "2" needs a non-zero ToChucCNDNVonChuyenNhuong,
                    // else 0675.
                    if (WinSettings.TTPeriodInfo.TieuMucHachToanVal == "2" && WinSettings.TTPeriodInfo.ToChucCNDNVonChuyenNhuong == 0)
                    {
                        frmMessage frmMessage = new frmMessage("0675", "3", "3", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                if (menuID == "Y3")
                {
                    // Y3 applies the same test for values "1" and "2", with separate messages 0694
                    // and 0695.
                    if (WinSettings.TTPeriodInfo.TieuMucHachToanVal == "1" && WinSettings.TTPeriodInfo.ToChucCNDNVonChuyenNhuong == 0)
                    {
                        frmMessage frmMessage = new frmMessage("0694", "3", "3", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                    if (WinSettings.TTPeriodInfo.TieuMucHachToanVal == "2" && WinSettings.TTPeriodInfo.ToChucCNDNVonChuyenNhuong == 0)
                    {
                        frmMessage frmMessage = new frmMessage("0695", "3", "3", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                if (menuID == "R6")
                {
                    // R6 needs a non-zero ToChucCNDNVonChuyenNhuong whatever TieuMucHachToanVal
                    // is, else 0676.
                    if (WinSettings.TTPeriodInfo.ToChucCNDNVonChuyenNhuong == 0)
                    {
                        frmMessage frmMessage = new frmMessage("0676", "3", "3", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                if (WinSettings.TTPeriodInfo.LoaiToKhai == "T")
                {
                    if (menuID == "U8")
                    {
                        string folder = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\";
                        // Filings of type "T" for U8 need the previous file in their sequence to
                        // exist. The expected path is built from the template DataFile name and
                        // the current XML version by GetFileNameBySheet.
                        string fileDataFileTemplate = WinFnProcess.getMenuChildenAttrById(WinSettings.MenuID, 0, "DataFile");

                        string source = HTKKConfig.INTERFACE_TEMPLATES + @"\xml\" + fileDataFileTemplate + "_" + WinSettings.ToKhaiInfo.VersionXML.Replace(".", "") + ".xml";
                        string dest = WinDoWorkEvent.GetFileNameBySheet(WinSettings.TTPeriodInfo, fileDataFileTemplate, folder, WinSettings.ToKhaiInfo.VersionXML);
                        
                        // The regex matches the first "tt" followed by non-underscore characters
                        // up to "_". What GetNumberInString extracts from that match is the
                        // sequence number, and an empty result skips the test.
                        Match match = Regex.Match(dest, @"tt[^_]*_");
                        if (match.Success)
                        {
                            string ln = GeneralFunctions.GetNumberInString(match.Value);
                            if (!string.IsNullOrEmpty(ln))
                            {
                                // The number is stepped back by one, so "tt3_" becomes "tt2_".
                                // "tt1_" is removed entirely, pointing at the unnumbered base
                                // file.
                                if (ln == "1") dest = dest.Replace("tt" + ln + "_", ""); else dest = dest.Replace("tt" + ln + "_", "tt" + (Convert.ToInt32(ln) - 1) + "_");
                                // A missing previous file gives 0690.
                                if (!File.Exists(dest))
                                {
                                    frmMessage frmMessage = new frmMessage("0690", "3", "3", "Thông báo");
                                    frmMessage.ShowDialog();
                                    return;
                                }
                            }
                        }
                    }
                    
                }


                //kiem tra nhung to khai khong con phu hop sau ngay 01/07/2026
                if (menuID == "R9" || menuID == "R6")
                {
                    // checkTenFileKhongPhuThuocDVT decides, for the given cutoff text, whether R9
                    // or R6 are refused. D periods get 0691 and other kinds get 0692.
                    bool bResultCheck = checkTenFileKhongPhuThuocDVT(menuID, "01/07/2026");
                    if (bResultCheck)
                    {
                        frmMessage frmMessage = new frmMessage(
                            WinSettings.TTPeriodInfo.KieuKy == "D" ? "0691" : "0692", "3", "3", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                //kiem tra nhung to khai khong con phu hop sau ngay 30/09/2026
                if (menuID == "E9" )
                {
                    // E9 makes the same call with its own cutoff text and message 0693.
                    bool bResultCheck = checkTenFileKhongPhuThuocDVT(menuID, "30/09/2026");
                    if (bResultCheck)
                    {
                        frmMessage frmMessage = new frmMessage("0693", "3", "3", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                }
                //thong bao cho nguoi dung
                if (menuID == "Y7")
                {
                    // Y7 only gets an informational message. There is no return, so the handler
                    // goes on to the Z3 block and the open.
                    var fm = new frmMessage("0699", "3", "", "Thông báo");
                    fm.ShowDialog();
                }
                if (menuID == "Z3")
                {
                    // For Z3, TieuMucHachToanVal "01" and "06" require filing at _maCQTNoiNop
                    // (0708) and a ToChucCNDNVonChuyenNhuong other than 1 (0710).
                    if (WinSettings.TTPeriodInfo.TieuMucHachToanVal == "01" ||
                        WinSettings.TTPeriodInfo.TieuMucHachToanVal == "06")
                    {
                        if (WinSettings.TTPeriodInfo.maCQTQuanLy != _maCQTNoiNop)
                        {
                            frmMessage frmMessage = new frmMessage("0708", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                        if (WinSettings.TTPeriodInfo.ToChucCNDNVonChuyenNhuong == 1)
                        {
                            frmMessage frmMessage = new frmMessage("0710", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                    if (WinSettings.TTPeriodInfo.TieuMucHachToanVal == "02" ||
                        WinSettings.TTPeriodInfo.TieuMucHachToanVal == "03" ||
                        WinSettings.TTPeriodInfo.TieuMucHachToanVal == "04" ||
                        WinSettings.TTPeriodInfo.TieuMucHachToanVal == "05")
                    {
                        // Values "02" to "05" need one of the two ChuyenNhuong boxes ticked
                        // (0017). Away from _maCQTNoiNop, the two boxes may not both be ticked
                        // (0713).
                        if (!chkToChucCaNhanChuyenNhuong.Checked && !chkDoanhNghiepChuyenNhuong.Checked)
                        {
                            frmMessage frmMessage = new frmMessage("0017", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                        if (WinSettings.TTPeriodInfo.maCQTQuanLy != _maCQTNoiNop)
                        {
                            if (chkToChucCaNhanChuyenNhuong.Checked && chkDoanhNghiepChuyenNhuong.Checked)
                            {
                                frmMessage frmMessage = new frmMessage("0713", "3", "", "Thông báo");
                                frmMessage.ShowDialog();
                                return;
                            }
                        }
                    }
                    if (chkDoanhNghiepChuyenNhuong.Checked)
                    {
                        // Whatever the value, a ticked chkDoanhNghiepChuyenNhuong requires filing
                        // at _maCQTNoiNop, else 0708. Passing this block is the last step before
                        // the tờ khai is opened.
                        if (WinSettings.TTPeriodInfo.maCQTQuanLy != _maCQTNoiNop)
                        {
                            frmMessage frmMessage = new frmMessage("0708", "3",
                                "1", "Thông báo");
                            frmMessage.ShowDialog();
                            return;
                        }
                    }
                }
                // 4. Mo to khai
                WinFnProcess.OpenToKhai(this, axfpsPhuLuc.Sheets[0], pnVT2_PhuLucKeKhai.Visible, WinSettings.TTPeriodInfo);
            }
            catch (Exception ex)
            {
                // Any exception from the checks, the file scans or the open lands here. It is
                // logged under this method's name, no frmMessage is shown from this block, and the
                // form stays open for another press.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }


    }
}
