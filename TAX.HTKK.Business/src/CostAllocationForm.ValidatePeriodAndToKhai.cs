/*
 * Checks a tax declaration's period and the entries on its main sheet, marking bad cells pink and
 * colouring the sheet tabs. ValidatePeriod_ALL rejects a period later than the current month or
 * quarter, and quarterly counts below a fixed bound, showing a message dialog where one applies.
 * isValidDuLieuTK runs Validate_1 and then Validate_0. Validate_0 clears earlier marks on sheet 0,
 * reads the cells, marks failures with notes taken from the last sheet or by message id, and sets
 * tab 0 pink or white. isValidDuLieuTK then folds the levelWarning entries into the tab colours
 * and returns a flag built from them. Each method logs and swallows any exception.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.XPath;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CostAllocationForm
    {
        /// <summary>
        /// Implement sự kiện Click của nút kết nối để lấy thông tin
        /// </summary>  
        /// <param name="winFpSpread">Đối tượng chứa toàn bộ các sheet của Tờ khai trong chương trình HTKK</param>
        /// <param name="ToKhaiInfo">Đối tượng chứa thông tin của Tờ khai hiện tại</param>
        /// <param name="TTinChung">Đối tượng chứa thông tin chung của DN</param>
        /// <param name="PeriodInfo">Đối tượng chứa thông tin kỳ của tờ khai</param>
        /// <param name="iRow">chỉ số dòng của cell</param>
        /// <param name="iCol">chỉ số cột của cell</param>
        /// <returns></returns>
        public void CellClick_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView vSheet = winFpSpread.Sheets[0];
                int iColKhac = HTKKFile.ColumnLettersToIndex("B");
                // 48 - 1 turns sheet row 48 into the zero-based index that iRow is compared
                // against.
                int iRowKhac = 48 - 1;
                if (iCol == iColKhac && iRow == iRowKhac)
                {

                }


            }
            catch (Exception ex)
            {
                // Any exception is logged under this method's name and swallowed, so the click
                // handler never throws to its caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

            }
        }

        /// <summary>
        /// Returns false when a monthly period lies past the current month, a quarterly period lies
        /// past the current quarter, or a quarterly count falls below 8059; the first and last
        /// cases show a dialog first. Period types other than M and Q pass once Nam parses.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Periods are compared as running counts, so a year boundary needs no special
                // case. For May 2020 the month count is 2019 * 12 + 5 = 24233. The quarter count
                // uses integer division, so May gives (5 + 2) / 3 = 2.
                int tsoThang = (DateTime.Now.Year - 1) * 12 + DateTime.Now.Month;
                int tsoQuy = (DateTime.Now.Year - 1) * 4 + (DateTime.Now.Month + 2) / 3;
                // Nam must parse as an integer for every period type; a null or non-numeric Nam
                // throws here, and the catch returns false.
                int iNam = Int32.Parse(PeriodInfo.Nam);
                int iThangQuy;
                frmMessage frm;
                if (PeriodInfo.KieuKy == "M")
                {
                    // Example: Nam 2020 with Thang 6 gives 2019 * 12 + 6 = 24234, which fails in
                    // May 2020 (count 24233) as a future month.
                    iThangQuy = ((iNam - 1) * 12 + Int32.Parse(PeriodInfo.Thang));
                    if (iThangQuy > 0)
                    {
                        if (iThangQuy > tsoThang)
                        {
                            frm = new frmMessage("0062", "3", "", "Thông báo");
                            frm.ShowDialog();
                            return false;
                        }
                    }
                    else
                    {
                        // A count of zero or less is rejected without a dialog; for example, Nam 1
                        // with Thang 0 gives 0.
                        return false;
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // Quarters use the same running count: Nam 2020 with Quy 2 gives 2019 * 4 + 2
                    // = 8078. Unlike the monthly branch, a count of zero or less is not rejected
                    // here but falls to the lower-bound check below.
                    iThangQuy = ((iNam - 1) * 4 + Int32.Parse(PeriodInfo.Quy));
                    if (iThangQuy > tsoQuy)
                    {
                        frm = new frmMessage("0045", "3", "", "Thông báo");
                        frm.ShowDialog();
                        return false;

                    }
                    int tsoQuychuan = 8059;
                    // Any quarter whose running count is below 8059 is rejected with its own
                    // message.
                    if (iThangQuy < tsoQuychuan)
                    {
                        frm = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        frm.ShowDialog();
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Parse failures and any other exception are logged and treated as an invalid
                // period.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }


        /// <summary>
        /// Validate dữ liệu trước khi lập kỳ báo cáo
        /// </summary> 
        /// <param name="winFpSpread">Đối tượng chứa toàn bộ các sheet của Tờ khai trong chương trình HTKK</param>
        /// <param name="ToKhaiInfo">Đối tượng chứa thông tin của Tờ khai hiện tại</param>
        /// <param name="TTinChung">Đối tượng chứa thông tin chung của DN</param>
        /// <param name="PeriodInfo">Đối tượng chứa thông tin kỳ của tờ khai</param>
        ///  <param name="HeaderInfo">Đối tượng chứa thông tin chung của tờ khai</param>   
        /// <param name="levelWarning">Chứa giá trị validate</param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Sheet 1 is validated before the main sheet. Validate_0 reads sheet 1's
            // Visible flag and recolours tab 0 itself.
            if (ToKhaiInfo.SheetInfos[1] != null)
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            if (ToKhaiInfo.SheetInfos[0] != null)
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            // Starts true, and nothing below sets it back to true once it is false.
            bool bValidateBackColor = true;
            // If either tab is already non-white before the loop runs, the result is false
            // whatever levelWarning holds.
            if (winFpSpread.TabStrip[0].BackColor != Color.White || winFpSpread.TabStrip[1].BackColor != Color.White)
                bValidateBackColor = false;

            // Each entry maps a tab index to a level. A level-2 entry on a tab that is not pink
            // paints it pink and leaves the flag alone. A level-1 entry on a white tab paints it
            // yellow and clears the flag. A level-2 entry on a pink tab, a level-1 entry on a
            // non-white tab, and any other level fall to the last branch and clear the flag.
            foreach (KeyValuePair<int, int> muc in levelWarning)
            {
                int muc_key = muc.Key;
                int muc_value = muc.Value;
                // them dk neu background =pink thi k thay doi mau lai
                if (muc_value == 2 && winFpSpread.TabStrip[muc_key].BackColor != Color.Pink)
                    winFpSpread.TabStrip[muc_key].BackColor = Color.Pink;
                else if (muc_value == 1 && winFpSpread.TabStrip[muc_key].BackColor == Color.White)
                {
                    bValidateBackColor = false;
                    winFpSpread.TabStrip[muc_key].BackColor = Color.Yellow;
                }
                else
                {
                    bValidateBackColor = false;
                    // Only levels other than 1 and 2 reset the tab to white; a level-1 or level-2
                    // entry that reaches this branch keeps the tab's current colour.
                    if (muc_value != 1 && muc_value != 2) winFpSpread.TabStrip[muc_key].BackColor = Color.White;
                }
            }

            // With an empty levelWarning, the result depends only on whether tabs 0 and 1 are
            // white after the validators ran.
            return bValidateBackColor;
        }

        /// <summary>
        /// Hàm validate sheet Thang trước khi lập tờ khai
        /// </summary>
        ///<param name="winFpSpread">Đối tượng chứa toàn bộ các sheet của Tờ khai trong chương trình HTKK</param>
        /// <param name="ToKhaiInfo">Đối tượng chứa thông tin của Tờ khai hiện tại</param>
        /// <param name="TTinChung">Đối tượng chứa thông tin chung của DN</param>
        /// <param name="PeriodInfo">Đối tượng chứa thông tin kỳ của tờ khai</param>  
        /// <param name="levelWarning">Chứa giá trị validate</param>

        public void Validate_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Notes used as cell messages come from column E, rows 32, 18 and 34, of the last
                // sheet. Here, row numbers and ColumnLettersToIndex results take -1 before they
                // are used with Cells and RemoveValidate, but are passed unchanged to
                // GetValueCustom.
                string ghichuso = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32 - 1, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string ghichuNntGioThue = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18 - 1, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string ghichuthongbao = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[34 - 1, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                SheetView vSheet = winFpSpread.Sheets[0];
                int iColKhac = HTKKFile.ColumnLettersToIndex("B");
                // Rows 45 and 47 of column B, kept unshifted like the other row numbers here.
                int iRowKhac = 45;
                int iRowKhac3 = 47;
                // Stays 0 unless a check fails; every failing check below sets it to 2.
                int isError = 0;

                // Earlier marks on the cells checked next are cleared first, so a cell that now
                // passes loses its pink mark. The same clear-then-check order repeats for each
                // group below.
                HTKKFile.RemoveValidate(vSheet, 23 - 1, HTKKFile.ColumnLettersToIndex("J") - 1, false);
                HTKKFile.RemoveValidate(vSheet, 25 - 1, HTKKFile.ColumnLettersToIndex("J") - 1, false);
                HTKKFile.RemoveValidate(vSheet, 27 - 1, HTKKFile.ColumnLettersToIndex("F") - 1, false);

                string thongTinDong23 = GeneralFunctions.GetValueCustom(vSheet, 23, HTKKFile.ColumnLettersToIndex("J"), "0");
                string maSoThue = GeneralFunctions.GetValueCustom(vSheet, 25, HTKKFile.ColumnLettersToIndex("J"), "0");
                string thongTinDong27 = GeneralFunctions.GetValueCustom(vSheet, 27, HTKKFile.ColumnLettersToIndex("F"), "0");
                string thongTinDong29 = GeneralFunctions.GetValueCustom(vSheet, 29, HTKKFile.ColumnLettersToIndex("F"), "0");

                // Rows 23 (J), 25 (J) and 27 (F) are all-or-none. The first of them found filled,
                // in that order, requires the other two, and each empty one is marked pink with
                // the note from row 34.
                if (!HTKKFormater.isNullString(thongTinDong23))
                {
                    if (HTKKFormater.isNullString(maSoThue))
                    {
                        HTKKFile.SetNodeBackGroundPink(vSheet, 25 - 1, HTKKFile.ColumnLettersToIndex("J") - 1, ghichuthongbao, 0);
                        isError = 2;
                    }

                    if (HTKKFormater.isNullString(thongTinDong27))
                    {
                        HTKKFile.SetNodeBackGroundPink(vSheet, 27 - 1, HTKKFile.ColumnLettersToIndex("F") - 1, ghichuthongbao, 0);
                        isError = 2;
                    }
                }
                else if (!HTKKFormater.isNullString(maSoThue))
                {
                    // Row 23 is known to be empty in this branch, so it is always marked here.
                    if (HTKKFormater.isNullString(thongTinDong23))
                    {
                        HTKKFile.SetNodeBackGroundPink(vSheet, 23 - 1, HTKKFile.ColumnLettersToIndex("J") - 1, ghichuthongbao, 0);
                        isError = 2;
                    }

                    if (HTKKFormater.isNullString(thongTinDong27))
                    {
                        HTKKFile.SetNodeBackGroundPink(vSheet, 27 - 1, HTKKFile.ColumnLettersToIndex("F") - 1, ghichuthongbao, 0);
                        isError = 2;
                    }
                }
                else if (!HTKKFormater.isNullString(thongTinDong27))
                {
                    // Rows 23 and 25 are both empty in this branch, so both are always marked.
                    if (HTKKFormater.isNullString(thongTinDong23))
                    {
                        HTKKFile.SetNodeBackGroundPink(vSheet, 23 - 1, HTKKFile.ColumnLettersToIndex("J") - 1, ghichuthongbao, 0);
                        isError = 2;
                    }

                    if (HTKKFormater.isNullString(maSoThue))
                    {
                        HTKKFile.SetNodeBackGroundPink(vSheet, 25 - 1, HTKKFile.ColumnLettersToIndex("J") - 1, ghichuthongbao, 0);
                        isError = 2;
                    }
                }
                // A filled row 29 (F) requires all three of rows 23, 25 and 27. Row 29 is tested
                // by length rather than by isNullString.
                if (thongTinDong29.Length > 0)
                {
                    if (HTKKFormater.isNullString(thongTinDong23))
                    {
                        HTKKFile.SetNodeBackGroundPink(vSheet, 23 - 1, HTKKFile.ColumnLettersToIndex("J") - 1, ghichuthongbao, 0);
                        isError = 2;
                    }

                    if (HTKKFormater.isNullString(maSoThue))
                    {
                        HTKKFile.SetNodeBackGroundPink(vSheet, 25 - 1, HTKKFile.ColumnLettersToIndex("J") - 1, ghichuthongbao, 0);
                        isError = 2;
                    }

                    if (HTKKFormater.isNullString(thongTinDong27))
                    {
                        HTKKFile.SetNodeBackGroundPink(vSheet, 27 - 1, HTKKFile.ColumnLettersToIndex("F") - 1, ghichuthongbao, 0);
                        isError = 2;
                    }
                }
                // A non-empty tax code must also pass CheckMaSoThue; a failure marks row 25 with
                // the note from row 18 instead.
                if (maSoThue.Length > 0)
                {
                    if (!ValidateBase.CheckMaSoThue(maSoThue))
                    {
                        HTKKFile.SetNodeBackGroundPink(vSheet, 25 - 1, HTKKFile.ColumnLettersToIndex("J") - 1, ghichuNntGioThue, 0);
                        isError = 2;
                    }
                }


                HTKKFile.RemoveValidate(vSheet, 54 - 1, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                HTKKFile.RemoveValidate(vSheet, 55 - 1, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                HTKKFile.RemoveValidate(vSheet, 58 - 1, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                string tongTien = GeneralFunctions.GetValueCustom(vSheet, 54, HTKKFile.ColumnLettersToIndex("U"), "NumberCellType");
                string tongThueDuocMien = GeneralFunctions.GetValueCustom(vSheet, 55, HTKKFile.ColumnLettersToIndex("U"), "NumberCellType");
                string thueGTGT = GeneralFunctions.GetValueCustom(vSheet, 58, HTKKFile.ColumnLettersToIndex("U"), "NumberCellType");

                // Column U amounts may not grow downwards: row 55 may not exceed row 54 (E_28),
                // and row 58 may not exceed row 55 (E_29). Example: 100, 120, 50 marks only row
                // 55; 100, 80, 90 marks only row 58.
                if (ConvertHelpers.ConvertToDouble(tongThueDuocMien) > ConvertHelpers.ConvertToDouble(tongTien))
                {
                    HTKKFile.SetNodeBackGroundPink(vSheet, 55 - 1, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(vSheet, GeneralFunctions.ArrayCellId("E_28")), 0);
                    isError = 2;

                }
                if (ConvertHelpers.ConvertToDouble(thueGTGT) > ConvertHelpers.ConvertToDouble(tongThueDuocMien))
                {
                    HTKKFile.SetNodeBackGroundPink(vSheet, 58 - 1, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(vSheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                    isError = 2;
                }

                HTKKFile.RemoveValidate(vSheet, iRowKhac - 1, iColKhac - 1, false);
                HTKKFile.RemoveValidate(vSheet, iRowKhac3 - 1, iColKhac - 1, false);
                string chonKhac = GeneralFunctions.GetValueCustom(vSheet, iRowKhac, iColKhac, "2");
                string chonKhac3 = GeneralFunctions.GetValueCustom(vSheet, iRowKhac3, iColKhac, "2");
                // Each checkbox in rows 45 and 47 of column B may be ticked only while sheet 1 is
                // visible; otherwise it is marked with the note from row 32. Convert.ToBoolean
                // throws on a non-null string other than True or False, which ends the method in
                // the catch before the tab is recoloured.
                if (Convert.ToBoolean(chonKhac) && !winFpSpread.Sheets[1].Visible)
                {
                    HTKKFile.SetNodeBackGroundPink(vSheet, iRowKhac - 1, iColKhac - 1, ghichuso, 0);
                    isError = 2;
                }
                if (Convert.ToBoolean(chonKhac3) && !winFpSpread.Sheets[1].Visible)
                {
                    HTKKFile.SetNodeBackGroundPink(vSheet, iRowKhac3 - 1, iColKhac - 1, ghichuso, 0);
                    isError = 2;
                }

                // ArrayCellId gives the zero-based column in [0] and the row in [1] for the cell
                // id, so adding 1 converts them for GetValueCustom.
                int[] tb1 = GeneralFunctions.ArrayCellId("E_49");
                HTKKFile.RemoveValidate(vSheet, tb1[1], tb1[0], false);
                string confirmTb1 = GeneralFunctions.GetValueCustom(vSheet, tb1[1] + 1, tb1[0] + 1, "0");
                // A filled cell must hold exactly four parts separated by '_'; an empty cell
                // passes. Every failure below marks the same cell with message E_23, possibly more
                // than once.
                if (!HTKKFormater.isNullString(confirmTb1))
                {
                    // A value with no '_', or one that starts with '_', goes to the else branch
                    // and is marked.
                    if (confirmTb1.IndexOf("_") > 0)
                    {
                        string[] split = confirmTb1.Split('_');
                        if (split.Length != 4)
                        {
                            HTKKFile.SetNodeBackGroundPink(vSheet, tb1[1], tb1[0], HTKKFile.GetMessage(vSheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                            isError = 2;
                        }
                        else
                        {
                            // Part 0 must equal the tax office code maCQTNoiNop.
                            if (HTKKFormater.isNullString(split[0]) || (!HTKKFormater.isNullString(split[0]) && !(split[0].Equals(TTinChung.maCQTNoiNop))))
                            {
                                HTKKFile.SetNodeBackGroundPink(vSheet, tb1[1], tb1[0], HTKKFile.GetMessage(vSheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                                isError = 2;
                            }
                            if (HTKKFormater.isNullString(split[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(vSheet, tb1[1], tb1[0], HTKKFile.GetMessage(vSheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                                isError = 2;
                            }
                            else
                            {
                                // Part 1 must match mst: when it is no longer than mst it must
                                // equal it, and when it is longer it must start with it. With mst
                                // ABC, ABC001 passes and AB fails.
                                if (TTinChung.mst.Length >= split[1].Length && !(split[1].Equals(TTinChung.mst)) || TTinChung.mst.Length < split[1].Length && !(split[1].Substring(0, TTinChung.mst.Length).Equals(TTinChung.mst)))
                                {
                                    HTKKFile.SetNodeBackGroundPink(vSheet, tb1[1], tb1[0], HTKKFile.GetMessage(vSheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                                    isError = 2;
                                }
                            }
                            if (HTKKFormater.isNullString(split[2]))
                            {
                                HTKKFile.SetNodeBackGroundPink(vSheet, tb1[1], tb1[0], HTKKFile.GetMessage(vSheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                                isError = 2;
                            }
                            else
                            {
                                DateTime dNgayLap = DateTime.Now;

                                // Part 2 is reformatted by toDateDDMMYYYY and must then parse as
                                // dd/MM/yyyy.
                                string sNgayLap = HTKKFormater.toDateDDMMYYYY(split[2], false);
                                if (
                                (!HTKKFormater.IsDateTime(sNgayLap, "dd/MM/yyyy", out dNgayLap)))
                                {
                                    HTKKFile.SetNodeBackGroundPink(vSheet, tb1[1], tb1[0], HTKKFile.GetMessage(vSheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                                    isError = 2;
                                }
                            }
                            // Part 3 must convert to a non-zero integer; text that does not
                            // convert gets the default 0 and is marked.
                            if (HTKKFormater.isNullString(split[3]) || (!HTKKFormater.isNullString(split[3]) && ConvertHelpers.ConvertToInt(split[3], 0) == 0))
                            {
                                HTKKFile.SetNodeBackGroundPink(vSheet, tb1[1], tb1[0], HTKKFile.GetMessage(vSheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                                isError = 2;
                            }
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(vSheet, tb1[1], tb1[0], HTKKFile.GetMessage(vSheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                        isError = 2;
                    }
                }

                var Year = PeriodInfo.Nam;
                var TuNgay = PeriodInfo.TuNgay;
                DateTime TuNgay2 = ConvertHelpers.ConvertToDateTime(TuNgay, "dd/MM/yyyy");
                // YEAR2019 holds 1 August 2018, the start date from which a positive row 58 amount
                // is rejected for non-yearly periods.
                DateTime YEAR2019 = new DateTime(2018, 08, 01);
                var Kieuky = PeriodInfo.KieuKy;
                // Yearly periods are checked by year only: a Nam above 2018 forbids a positive row
                // 58 (E_36).
                if (Kieuky.Equals("Y"))
                {
                    if (ConvertHelpers.ConvertToInt(Year, 0) > 2018)
                    {
                        if (ConvertHelpers.ConvertToDouble(thueGTGT) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(vSheet, 58 - 1, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(vSheet, GeneralFunctions.ArrayCellId("E_36")), 0);
                            isError = 2;

                        }
                    }
                }
                else
                {
                    // Other periods are also checked in 2018 when TuNgay is on or after 1 August
                    // 2018. Example: a 2018 period with TuNgay 01/07/2018 is not checked, while
                    // one with TuNgay 01/10/2018 is.
                    if (ConvertHelpers.ConvertToInt(Year, 0) > 2018 || (ConvertHelpers.ConvertToInt(Year, 0) == 2018 && (TuNgay2) >= YEAR2019))
                    {
                        if (ConvertHelpers.ConvertToDouble(thueGTGT) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(vSheet, 58 - 1, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(vSheet, GeneralFunctions.ArrayCellId("E_36")), 0);
                            isError = 2;

                        }
                    }
                }

                // Tab 0 ends pink if any check above failed and white otherwise, overriding
                // whatever colour the tab had before.
                if (isError == 2)
                    vSheet.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (isError == 1)
                    vSheet.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    vSheet.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // An exception is logged and leaves tab 0 with its previous colour, because
                // recolouring is the last step.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

            }
        }
    }
}
