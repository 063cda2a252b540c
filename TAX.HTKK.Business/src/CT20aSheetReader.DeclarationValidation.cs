/*
 * Validates a two-sheet declaration form held in a FarPoint spread and reports problems by
 * colouring cells and tab strips. isValidDuLieuTK is the entry point: it runs Validate_1 and then
 * Validate_0, reads the resulting tab colours, and merges in per-tab warning levels to decide
 * whether the form may pass. Validate_0 resets and re-checks groups of cells on the first sheet,
 * paints each failing cell pink with a message taken from the last sheet, and then colours the
 * first tab from the worst result. ValidatePeriod_ALL separately checks a chosen month or quarter
 * against today and shows a message box when it refuses it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using TAX.HTKK.Utilities.Control;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;

using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    public partial class CT20aSheetReader
    {
        /// <summary>
        /// Compares the clicked position with the cell of the second option tick; any exception,
        /// such as one from a spread with no sheets, is logged instead of thrown.
        /// </summary>
        public void CellClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                // Row 47 in column B is the second option tick that is checked in
                // Validate_0.
                int altColumn = HTKKFile.ColumnLettersToIndex("B");
                int altRow = 47;
                if (iCol == altColumn && iRow == altRow)
                {

                }
            }
            catch (Exception innerException)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, innerException);
            }
        }
        /// <summary>
        /// Returns false after showing a message when the period is in the future or below the
        /// quarterly minimum. It returns false silently when the month index is not positive or
        /// parsing fails, and true otherwise.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Months are counted as one running number, (year - 1) * 12 + month, so May of
                // year 2 gives 12 + 5 = 17 and comparisons work across year boundaries.
                int dateNow = (DateTime.Now.Year - 1) * 12 + DateTime.Now.Month;
                // The current quarter is the month plus 2, divided by 3 in integer division, so
                // May gives 7 / 3 = 2.
                int dateNowQ = (DateTime.Now.Year - 1) * 4 + (DateTime.Now.Month + 2) / 3;
                // int.Parse throws on an empty or non-numeric year, month or quarter; the catch
                // then logs the error and returns false without showing a message.
                int year = int.Parse(PeriodInfo.Nam);
                if (PeriodInfo.KieuKy == "M")
                {
                    int value = (year - 1) * 12 + int.Parse(PeriodInfo.Thang);
                    // A zero or negative index, for example month 0 in year 1, is refused without
                    // a message.
                    if (value > 0)
                    {
                        if (value > dateNow)
                        {
                            frmMessage message = new frmMessage("0062", "3", "", "Thông báo");
                            message.ShowDialog();
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // Quarters use the same scheme with 4 per year, so quarter 3 of year 2 gives 4
                    // + 3 = 7, which is compared with the current quarter index.
                    int value = (year - 1) * 4 + int.Parse(PeriodInfo.Quy);
                    if (value > dateNowQ)
                    {
                        frmMessage message = new frmMessage("0045", "3", "", "Thông báo");
                        message.ShowDialog();
                        return false;
                    }
                    // This floor check runs only after the future check has passed, so a period
                    // can trigger only one of the two messages.
                    int minValue = 8059;
                    if (value < minValue)
                    {
                        frmMessage message = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        message.ShowDialog();
                        return false;
                    }
                }
                // Period types other than "M" and "Q", such as the "Y" type that Validate_0
                // handles, pass without any check.
                return true;
            }
            catch (Exception innerException)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, innerException);
                return false;
            }
        }
        /// <summary>
        /// Validate_1 runs before Validate_0, and a null SheetInfos entry skips that sheet's check.
        /// This method has no catch, so a SheetInfos list with fewer than two entries throws to the
        /// caller.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            if (ToKhaiInfo.SheetInfos[1] != null)
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            if (ToKhaiInfo.SheetInfos[0] != null)
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);


            // This reads the colours the sheet checks have just painted, before the loop changes
            // any tab.
            bool result = true;
            // Either tab already non-white from the sheet checks makes the form invalid before the
            // warning levels are applied.
            if (winFpSpread.TabStrip[0].BackColor != Color.White || winFpSpread.TabStrip[1].BackColor != Color.White)
                result = false;
            // A level of 2 paints the tab pink without clearing the result. A level of 1 turns a
            // white tab yellow, and a tab already yellow keeps its colour. Any other level resets
            // a tab that is not pink to white.
            foreach (int tabStrip in levelWarning.Keys)
            {
                // Each key is used directly as a TabStrip index, so every key must be a valid tab
                // position.
                int key = tabStrip;
                int value = levelWarning[key];
                if (value == 2)
                    winFpSpread.TabStrip[key].BackColor = Color.Pink;
                else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                {
                    // Inside the loop, this branch is the only one that makes the result false. A
                    // tab already pink or yellow under level 1 falls through to the else branch
                    // and is left unchanged.
                    result = false;
                    winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                }
                else
                {
                    if (value != 1 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                        winFpSpread.TabStrip[key].BackColor = Color.White;
                }
            }

            return result;
        }
        /// <summary>
        /// Each section resets the cells it may mark, reads their values and paints failures pink.
        /// Any failure sets bao to 2, and bao then decides the colour of the first tab.
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Message texts are read from the last sheet, column E, zero-based rows 31, 17 and
                // 33. t3 is used for missing linked fields, t2 for an invalid tax code and t1 for
                // the option ticks.
                string t1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string t2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string t3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[33, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                int altColumn = HTKKFile.ColumnLettersToIndex("B");
                int altRow = 45;
                int altRowKCTT = 47;
                int bao = 0;
                //muc 1
                HTKKFile.RemoveValidate(sheet, 22, HTKKFile.ColumnLettersToIndex("J") - 1, false);
                HTKKFile.RemoveValidate(sheet, 24, HTKKFile.ColumnLettersToIndex("J") - 1, false);
                HTKKFile.RemoveValidate(sheet, 26, HTKKFile.ColumnLettersToIndex("F") - 1, false);
                string kq3 = GeneralFunctions.GetValueCustom(sheet, 23, HTKKFile.ColumnLettersToIndex("J"), "0");
                string kq5 = GeneralFunctions.GetValueCustom(sheet, 25, HTKKFile.ColumnLettersToIndex("J"), "0");
                string kq7 = GeneralFunctions.GetValueCustom(sheet, 27, HTKKFile.ColumnLettersToIndex("F"), "0");
                string th9 = GeneralFunctions.GetValueCustom(sheet, 29, HTKKFile.ColumnLettersToIndex("F"), "0");
                // The three fields are all-or-nothing: the first non-empty one picks a branch, and
                // that branch marks whichever of the other two are empty. With kq3 "x", kq5 empty
                // and kq7 "y", only the kq5 cell goes pink.
                if (!HTKKFormater.isNullString(kq3))
                {
                    if (HTKKFormater.isNullString(kq5))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 24, HTKKFile.ColumnLettersToIndex("J") - 1, t3);
                        bao = 2;
                    }
                    if (HTKKFormater.isNullString(kq7))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 26, HTKKFile.ColumnLettersToIndex("F") - 1, t3);
                        bao = 2;
                    }
                }
                else if (!HTKKFormater.isNullString(kq5))
                {
                    if (HTKKFormater.isNullString(kq3))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 22, HTKKFile.ColumnLettersToIndex("J") - 1, t3);
                        bao = 2;
                    }
                    if (HTKKFormater.isNullString(kq7))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 26, HTKKFile.ColumnLettersToIndex("F") - 1, t3);
                        bao = 2;
                    }
                }
                else if (!HTKKFormater.isNullString(kq7))
                {
                    if (HTKKFormater.isNullString(kq3))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 22, HTKKFile.ColumnLettersToIndex("J") - 1, t3);
                        bao = 2;
                    }
                    if (HTKKFormater.isNullString(kq5))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 24, HTKKFile.ColumnLettersToIndex("J") - 1, t3);
                        bao = 2;
                    }
                }
                // A non-empty th9 requires all three fields. th9 is tested by length rather than
                // isNullString, and its own cell is not reset here.
                if (th9.Length != 0)
                {
                    if (HTKKFormater.isNullString(kq3))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 22, HTKKFile.ColumnLettersToIndex("J") - 1, t3);
                        bao = 2;
                    }
                    if (HTKKFormater.isNullString(kq5))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 24, HTKKFile.ColumnLettersToIndex("J") - 1, t3);
                        bao = 2;
                    }
                    if (HTKKFormater.isNullString(kq7))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 26, HTKKFile.ColumnLettersToIndex("F") - 1, t3);
                        bao = 2;
                    }
                }
                // A filled kq5 must also pass CheckMaSoThue; this runs after the emptiness checks
                // and paints the same cell with the t2 message.
                if (kq5.Length != 0 && !ValidateBase.CheckMaSoThue(kq5))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, 24, HTKKFile.ColumnLettersToIndex("J") - 1, t2);
                    bao = 2;
                }

                //muc 2
                HTKKFile.RemoveValidate(sheet, 53, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                HTKKFile.RemoveValidate(sheet, 54, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                HTKKFile.RemoveValidate(sheet, 57, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                string ks54 = GeneralFunctions.GetValueCustom(sheet, 54, HTKKFile.ColumnLettersToIndex("U"), "NumberCellType");
                string ks55 = GeneralFunctions.GetValueCustom(sheet, 55, HTKKFile.ColumnLettersToIndex("U"), "NumberCellType");
                string ks58 = GeneralFunctions.GetValueCustom(sheet, 58, HTKKFile.ColumnLettersToIndex("U"), "NumberCellType");
                string ks59 = GeneralFunctions.GetValueCustom(sheet, 59, HTKKFile.ColumnLettersToIndex("U"), "NumberCellType");
                // Values are rounded to whole numbers before comparing, and Math.Round rounds
                // halves to even. So ks54 = 100 and ks55 = 100.5 both give 100 and nothing is
                // flagged, while ks55 = 100.6 rounds to 101 and is flagged.
                if (Math.Round(ConvertHelpers.ConvertToDouble(ks55), 0) > Math.Round(ConvertHelpers.ConvertToDouble(ks54), 0))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, 54, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_28")));
                    bao = 2;
                }
                // This chains with the check above: ks58 must not exceed ks55, and ks55 must not
                // exceed ks54.
                if (Math.Round(ConvertHelpers.ConvertToDouble(ks58), 0) > Math.Round(ConvertHelpers.ConvertToDouble(ks55), 0))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, 57, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                    bao = 2;
                }

                //muc kctt
                HTKKFile.RemoveValidate(sheet, altRow - 1, altColumn - 1, false);
                HTKKFile.RemoveValidate(sheet, altRowKCTT - 1, altColumn - 1, false);
                string isKCTT = GeneralFunctions.GetValueCustom(sheet, altRow, altColumn, "2");
                string isKCTP = GeneralFunctions.GetValueCustom(sheet, altRowKCTT, altColumn, "2");
                // Convert.ToBoolean accepts only "True" or "False" in any case. Any other text
                // throws, which skips every later check and the tab colouring.
                if (Convert.ToBoolean(isKCTT) && !winFpSpread.Sheets[1].Visible)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, altRow - 1, altColumn - 1, t1);
                    bao = 2;
                }
                if (Convert.ToBoolean(isKCTP) && !winFpSpread.Sheets[1].Visible)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, altRowKCTT - 1, altColumn - 1, t1);
                    bao = 2;
                }

                //muc 4
                int[] id49 = GeneralFunctions.ArrayCellId("E_49");
                HTKKFile.RemoveValidate(sheet, id49[1], id49[0], false);
                string kq49 = GeneralFunctions.GetValueCustom(sheet, id49[1] + 1, id49[0] + 1, "0");
                if (!HTKKFormater.isNullString(kq49))
                {
                    // IndexOf must be greater than 0, so a value starting with an underscore, or
                    // one with no underscore, falls to the final else and is flagged.
                    if (kq49.IndexOf("_") > 0)
                    {
                        var splitkq49 = kq49.Split('_');
                        // The value must split into exactly four parts, for example "a_b_c_d".
                        // Each failing part repaints the same cell with the E_23 message.
                        if (splitkq49.Length != 4)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, id49[1], id49[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                            bao = 2;
                        }
                        else
                        {
                            // The first part must equal maCQTNoiNop; this condition reduces to
                            // empty or not equal.
                            if (HTKKFormater.isNullString(splitkq49[0]) || ((!HTKKFormater.isNullString(splitkq49[0])) && (!splitkq49[0].Equals(TTinChung.maCQTNoiNop))))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, id49[1], id49[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                                bao = 2;
                            }
                            if (HTKKFormater.isNullString(splitkq49[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, id49[1], id49[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                                bao = 2;
                            }
                            else
                            {
                                // The second part must equal mst when it is not longer than mst,
                                // and otherwise only start with it. With mst "1234567890",
                                // "1234567890001" passes, but "123456789" fails.
                                if ((TTinChung.mst.Length >= splitkq49[1].Length && (!splitkq49[1].Equals(TTinChung.mst))) ||
                                    TTinChung.mst.Length < splitkq49[1].Length && (!splitkq49[1].Substring(0, TTinChung.mst.Length).Equals(TTinChung.mst))
                                    )
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, id49[1], id49[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                                    bao = 2;
                                }
                            }
                            if (HTKKFormater.isNullString(splitkq49[2]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, id49[1], id49[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                                bao = 2;
                            }
                            else
                            {
                                // The third part is normalised to dd/MM/yyyy and must then parse
                                // as a date in that format.
                                DateTime dt = DateTime.Now;
                                string ngaythangguichungtu = HTKKFormater.toDateDDMMYYYY(splitkq49[2], false);
                                if (!HTKKFormater.IsDateTime(ngaythangguichungtu, "dd/MM/yyyy", out dt))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, id49[1], id49[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                                    bao = 2;
                                }
                            }
                            // The fourth part fails when it is empty or when it converts to 0.
                            if (HTKKFormater.isNullString(splitkq49[3]) || ((!HTKKFormater.isNullString(splitkq49[3])) && ConvertHelpers.ConvertToInt(splitkq49[3], 0) == 0))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, id49[1], id49[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                                bao = 2;
                            }
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, id49[1], id49[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                        bao = 2;
                    }

                }

                // The period year and start date decide whether a positive ks58 is forbidden; the
                // cutoff year and cutoff date are fixed in the code.
                string kq45 = PeriodInfo.Nam;
                string kq16 = PeriodInfo.TuNgay;
                DateTime ngaygui = ConvertHelpers.ConvertToDateTime(kq16, "dd/MM/yyyy");
                DateTime ngaymoi = new DateTime(2018, 08, 01);
                string kq2 = PeriodInfo.KieuKy;
                // For annual periods only the year matters: any year after the cutoff year forbids
                // a positive ks58.
                if (kq2.Equals("Y"))
                {
                    if (ConvertHelpers.ConvertToInt(kq45, 0) > 2018)
                    {
                        if (ConvertHelpers.ConvertToDouble(ks58) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, 57, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_36")));
                            bao = 2;
                        }
                    }
                }
                else
                {
                    // Other period types are also caught in the cutoff year itself when the
                    // period's start date falls on or after the cutoff date.
                    if (ConvertHelpers.ConvertToInt(kq45, 0) > 2018 || ((ConvertHelpers.ConvertToInt(kq45, 0) == 2018) && ngaygui >= ngaymoi))
                    {
                        if (ConvertHelpers.ConvertToDouble(ks58) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, 57, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_36")));
                            bao = 2;
                        }
                    }
                }

                //trục tab
                if (bao == 2)
                    winFpSpread.Sheets[0].FpSpread.TabStrip[0].BackColor = Color.Pink;
                else
                    if (bao == 1)
                        winFpSpread.Sheets[0].FpSpread.TabStrip[0].BackColor = Color.Yellow;
                    else
                        winFpSpread.Sheets[0].FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception innerException)
            {
                // An exception ends validation before the tab colouring step, so the first tab
                // keeps whatever colour it had before.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, innerException);
            }
        }
    }
}
