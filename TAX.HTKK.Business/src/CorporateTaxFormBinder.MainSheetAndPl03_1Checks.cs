/*
 * Runs the validation checks for the main sheet and the first three annex sheets of a spreadsheet
 * tax declaration, and resets the main sheet's annex-total formula. Each check method takes its
 * starting warning level from levelWarning, keyed by sheet index, and evaluates rules on cell
 * values. A failing cell is coloured pink (error, level 2) or yellow (warning, level 1) with a
 * message, and a passing cell has its mark removed. The sheet's tab is then coloured by the final
 * level. Exceptions are logged and swallowed, so marks set before a failure stay in place and the
 * tab colour is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxFormBinder
    {
        #region Check validate

        /// <summary>
        /// Validates sheet 0 and colours tab 0. The level never drops: errors set 2, and most
        /// warnings set 1 only while the level is still 0. The result appears only in cell marks,
        /// dialogs and the tab colour, because levelWarning is read here but never written back.
        /// </summary>
        private void checkTKChinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelCheck = 0;
                // When key 0 is absent, TryGetValue leaves levelCheck at 0, so the sheet starts
                // with no warning.
                levelWarning.TryGetValue(0, out levelCheck);
                SheetView sheetBCTK = winFpSpread.Sheets[0];
                frmMessage objfrm;

                // The annex-presence checks apply only when LoaiToKhai is "C". The arithmetic,
                // locking and date checks after this block run for every declaration type.
                if (PeriodInfo.LoaiToKhai == "C")
                {
                    // Đánh dấu phụ lục 03-1C
                    if ((bool)sheetBCTK.Cells[9, 3].Value)
                    {
                        // When the checkbox at row 9, column 3 is ticked, SheetInfos[13] must
                        // exist. Otherwise the cell is marked pink with message 0337 and a modal
                        // dialog blocks until it is closed. An unticked box or an existing sheet
                        // clears the mark.
                        if (ToKhaiInfo.SheetInfos[13] == null)
                        {
                            objfrm = new frmMessage("0337", "3");
                            HTKKFile.SetNodeBackGroundPink(sheetBCTK, 9, 3, HTKKFile.GetMessage("0337"));
                            levelCheck = 2;
                            objfrm.ShowDialog();
                        }
                        else HTKKFile.RemoveValidate(sheetBCTK, 9, 3);
                    }
                    else HTKKFile.RemoveValidate(sheetBCTK, 9, 3);

                    // Đánh dấu phụ lục 03-1A hoặc 03-1B
                    if ((bool)sheetBCTK.Cells[11, 3].Value)
                    {
                        // The required sheet depends on the year, which is parsed with default 0,
                        // so an unparsable year falls into the "< 2017" branch. Examples: Nam
                        // "2016" needs SheetInfos[12], "2018" needs [16], "2019" accepts either
                        // [16] or [20], and "2021" needs [20].
                        if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2017)
                        {
                            if (ToKhaiInfo.SheetInfos[12] == null)
                            {
                                objfrm = new frmMessage("0338", "3");
                                HTKKFile.SetNodeBackGroundPink(sheetBCTK, 11, 3, HTKKFile.GetMessage("0338"));
                                levelCheck = 2;
                                objfrm.ShowDialog();
                            }
                            else HTKKFile.RemoveValidate(sheetBCTK, 11, 3);
                        }
                        else if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2019 && ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) >= 2017)
                        {
                            // Years 2017 and 2018 require SheetInfos[16]. A missing sheet raises
                            // error 0508 on the same checkbox cell.
                            if (ToKhaiInfo.SheetInfos[16] == null)
                            {
                                objfrm = new frmMessage("0508", "3");
                                HTKKFile.SetNodeBackGroundPink(sheetBCTK, 11, 3, HTKKFile.GetMessage("0508"));
                                levelCheck = 2;
                                objfrm.ShowDialog();
                            }
                            else HTKKFile.RemoveValidate(sheetBCTK, 11, 3);
                        }
                        else if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) > 2019)
                        {
                            // Years after 2019 require SheetInfos[20], with message 0509.
                            if (ToKhaiInfo.SheetInfos[20] == null)
                            {
                                objfrm = new frmMessage("0509", "3");
                                HTKKFile.SetNodeBackGroundPink(sheetBCTK, 11, 3, HTKKFile.GetMessage("0509"));
                                levelCheck = 2;
                                objfrm.ShowDialog();
                            }
                            else HTKKFile.RemoveValidate(sheetBCTK, 11, 3);
                        }
                        else if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) == 2019)
                        {
                            // For 2019 the error is raised only when both [20] and [16] are
                            // missing. Having either one clears the mark.
                            if (ToKhaiInfo.SheetInfos[20] == null && ToKhaiInfo.SheetInfos[16] == null)
                            {
                                objfrm = new frmMessage("0526", "3");
                                HTKKFile.SetNodeBackGroundPink(sheetBCTK, 11, 3, HTKKFile.GetMessage("0526"));
                                levelCheck = 2;
                                objfrm.ShowDialog();
                            }
                            else HTKKFile.RemoveValidate(sheetBCTK, 11, 3);
                        }
                        else HTKKFile.RemoveValidate(sheetBCTK, 11, 3);
                    }
                    else HTKKFile.RemoveValidate(sheetBCTK, 11, 3);

                    // Kiểm tra có bỏ trống phụ lục 03-2/4-1A/4-1B/4-1C
                    double tongT = ConvertHelpers.ConvertToDouble(sheetBCTK.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Value);
                    // The total in row 30, column O is the formula cell set by the ClearData
                    // methods. ColumnLettersToIndex is treated as 1-based, hence the "- 1". A
                    // total of zero needs no annex and clears the mark.
                    if (tongT != 0)
                    {
                        // The mark is cleared before re-evaluating. When exactly one annex exists,
                        // the cell ends unmarked, and a stale warning from an earlier run does not
                        // survive.
                        HTKKFile.RemoveValidate(sheetBCTK, 30, HTKKFile.ColumnLettersToIndex("O") - 1);
                        // A nonzero total with none of the annex sheets 1, 2 or 3 present is an
                        // error (0347).
                        if (ToKhaiInfo.SheetInfos[1] == null && ToKhaiInfo.SheetInfos[2] == null && ToKhaiInfo.SheetInfos[3] == null)           // phụ lục 03-2/4-1A/ 4-1B/ 4-1C
                        {
                            objfrm = new frmMessage("0347", "3");
                            HTKKFile.SetNodeBackGroundPink(sheetBCTK, 30, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage("0347"));
                            levelCheck = 2;
                            objfrm.ShowDialog();
                        }
                        else
                        {
                            // Counts how many of the three annexes exist. Example: sheets 1 and 3
                            // present gives countPL = 2, so warning 0511 is shown in yellow.
                            int countPL = 0;
                            if (ToKhaiInfo.SheetInfos[1] != null) countPL = countPL + 1;
                            if (ToKhaiInfo.SheetInfos[2] != null) countPL = countPL + 1;
                            if (ToKhaiInfo.SheetInfos[3] != null) countPL = countPL + 1;
                            if (countPL>1)
                            {
                                objfrm = new frmMessage("0511", "3");
                                HTKKFile.SetNodeBackGroundYellow(sheetBCTK, 30, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage("0511"));
                                // A warning must not downgrade an error already recorded, so level
                                // 1 is set only from 0.
                                if (levelCheck == 0) levelCheck = 1;
                                objfrm.ShowDialog();
                            }
                        }
                    }
                    else HTKKFile.RemoveValidate(sheetBCTK, 30, HTKKFile.ColumnLettersToIndex("O") - 1);
                }

                // Kiểm tra dòng 50, dòng 51
                double o_50 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "O_50"));
                double o_51 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "O_51"));
                double o_52 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "O_52"));
                double o_48 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "O_48"));
                double o_49 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "O_49"));
                // The condition holds when O_50 exceeds O_48 − O_49 and that difference is not
                // positive. Example: O_48 = 100, O_49 = 120 gives −20, and O_50 = 0 > −20, so any
                // positive O_51 or O_52 is marked pink. Column 14 is column O as a 0-based index.
                if (o_50 > (o_48 - o_49) && (o_48 - o_49) <= 0)
                {
                    if (o_51 > 0)
                    {
                        // The message text is read from the sheet's own cell E_120 through
                        // ArrayCellId, not from the message table used for the dialogs.
                        HTKKFile.SetNodeBackGroundPink(sheetBCTK, 50, 14, HTKKFile.GetMessage(sheetBCTK, GeneralFunctions.ArrayCellId("E_120")));
                        levelCheck = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetBCTK, 50, 14);
                    }

                    if (o_52 > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetBCTK, 51, 14, HTKKFile.GetMessage(sheetBCTK, GeneralFunctions.ArrayCellId("E_121")));
                        levelCheck = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetBCTK, 51, 14);
                    }
                }
                else
                {
                    // When the condition does not hold, neither row may keep a mark from a
                    // previous run, so both are cleared.
                    HTKKFile.RemoveValidate(sheetBCTK, 50, 14);
                    HTKKFile.RemoveValidate(sheetBCTK, 51, 14);
                }

                // Kiểm tra dòng 53
                double o_53 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "O_53"));
                // The ratio check runs only for a positive O_53. Zero or negative O_53 simply
                // clears the mark.
                if (o_53 > 0)
                {
                    double o_54 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "O_54"));
                    // Tests O_54 > 10% of O_53 without dividing. Example: O_53 = 1000 and O_54 =
                    // 150 gives 15000 > 10000, which is marked pink with message E_37.
                    if (100 * o_54 > o_53 * 10)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetBCTK, 53, 14, HTKKFile.GetMessage(sheetBCTK, GeneralFunctions.ArrayCellId("E_37")));
                        levelCheck = 2;
                    }
                    else HTKKFile.RemoveValidate(sheetBCTK, 53, 14);
                }
                else HTKKFile.RemoveValidate(sheetBCTK, 53, 14);

                // Kiểm tra dòng 59: Cột O
                double chiTietTyTrong = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "O_59"));
                // ArrayCellId returns the column at index 0 and the row at index 1, which is why
                // the calls below pass cell3[1] before cell3[0].
                int[] cell3 = GeneralFunctions.ArrayCellId("O_59");
                // Valid range is 0 to 100 inclusive, so 0 and 100 pass and 100.5 or −1 is an
                // error.
                if (chiTietTyTrong < 0 || chiTietTyTrong > 100)
                {
                    HTKKFile.SetNodeBackGroundPink(sheetBCTK, cell3[1], cell3[0], HTKKFile.GetMessage(sheetBCTK, GeneralFunctions.ArrayCellId("E_49")));
                    levelCheck = 2;
                }
                else HTKKFile.RemoveValidate(sheetBCTK, cell3[1], cell3[0]);

                // Kiểm tra dòng 61: Cột O
                double o_62 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "O_62"));
                double o_63 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "O_63"));
                double o_64 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "O_64"));
                // O_62 must be at least O_63 + O_64. Example: 50 < 30 + 30, so row 61 is marked
                // pink with E_51.
                if (o_62 < o_63 + o_64)
                {
                    HTKKFile.SetNodeBackGroundPink(sheetBCTK, 61, 14, HTKKFile.GetMessage(sheetBCTK, GeneralFunctions.ArrayCellId("E_51")));
                    levelCheck = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetBCTK, 61, 14);
                }
         
               // Check Cells Locked PL03_01A
                int row = 82;
                // Letters are converted to 0-based column indexes for direct Cells access.
                int colF = HTKKFile.ColumnLettersToIndex("F") - 1;
                int colI = HTKKFile.ColumnLettersToIndex("I") - 1;

                Boolean isLocked = false;
                if (sheetBCTK.Cells[row, colF] != null)
                {
                    isLocked = (bool)sheetBCTK.Cells[row, colF].Value;
                }
                // Rows 84, 86, 88 and 90 are always unlocked or locked together. Row 90 only has
                // its lock toggled and is excluded from the required-value check.
                int[] rs = new int[4] { 84, 86, 88, 90 };

                for (int i = 0; i < rs.Length; i++)
                {
                    sheetBCTK.Cells[rs[i], colI].Locked = !isLocked;
                    if (rs[i] != 90)
                    {
                        // A cell counts as empty when its text is empty, or when it is a number
                        // cell holding 0. Example: box ticked and I85 holds number 0, so it is
                        // marked pink with E_29. With the box unticked, the mark is always
                        // cleared.
                        if ((string.IsNullOrEmpty(ConvertHelpers.ConvertToString(sheetBCTK.Cells[rs[i], colI].Value))
                            || (sheetBCTK.Cells[rs[i], colI].CellType.ToString() == "NumberCellType" && ConvertHelpers.ConvertToDouble(sheetBCTK.Cells[rs[i], colI].Value) == 0)) && isLocked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetBCTK, rs[i], colI, HTKKFile.GetMessage(sheetBCTK, GeneralFunctions.ArrayCellId("E_29")));
                            levelCheck = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetBCTK, rs[i], colI);
                        }
                    }
                }

                ///Kiểm tra thời hạn gia hạn (Ngày nộp) > ngày hiện tại
                int[] day = GeneralFunctions.ArrayCellId("I_87");
                // The date in I87 is compared against the filing deadline. An empty cell skips the
                // whole check.
                string ngayCheck = sheetBCTK.Cells[day[1], day[0]].Text;
                bool isDate = false;
                if (!string.IsNullOrEmpty(ngayCheck))
                {
                    DateTime ngay = HTKKFormater.ConvertToDateTime(ngayCheck, out isDate);
                    // The deadline is computed from the period by GetHanNopToKhai.
                    DateTime nopChamNhat = GeneralFunctions.GetHanNopToKhai(PeriodInfo, null);
                    if (isDate)
                        if (DateTime.Compare(ngay, nopChamNhat) <= 0)
                        {
                            // A date on or before the deadline produces a yellow E_52 warning. A
                            // later date clears the mark.
                            HTKKFile.SetNodeBackGroundYellow(sheetBCTK, day[1], day[0], HTKKFile.GetMessage(sheetBCTK, GeneralFunctions.ArrayCellId("E_52")));
                            if (levelCheck == 0) levelCheck = 1;
                        }
                        else HTKKFile.RemoveValidate(sheetBCTK, day[1], day[0]);
                    else
                        if (!isDate)
                        {
                            // Unparsable text is shown in yellow but raises the level to 2, so the
                            // tab turns pink even though the cell itself is yellow.
                            HTKKFile.SetNodeBackGroundYellow(sheetBCTK, day[1], day[0], HTKKFile.GetMessage("0403"));
                            levelCheck = 2;
                        }

                }

                // N95 and J95 hold two dates on row 95 that must be in order. Each validity flag
                // stays false when its cell is empty, so the comparison runs only when both parse.
                int[] rows = GeneralFunctions.ArrayCellId("N_95");
                string NgayMinh = sheetBCTK.Cells[rows[1], rows[0]].Text;
                DateTime ngayMinh = DateTime.MinValue;
                Boolean ngayDung = false;
                Boolean ngayDungNam = false;
                if (!string.IsNullOrEmpty(NgayMinh))
                {
                    ngayMinh = HTKKFormater.ConvertToDateTime(NgayMinh, out ngayDung);
                }

                int[] rowMinh = GeneralFunctions.ArrayCellId("J_95");
                string NgayMinhNam = sheetBCTK.Cells[rowMinh[1], rowMinh[0]].Text;
                DateTime ngayMinhNam = new DateTime(1900, 01, 01);
                if (!string.IsNullOrEmpty(NgayMinhNam))
                {
                    ngayMinhNam = HTKKFormater.ConvertToDateTime(NgayMinhNam, out ngayDungNam);
                }

                // Both dates must parse. Otherwise no mark on N95 is changed.
                if (ngayDungNam && ngayDung)
                {
                    // J95 later than N95 is an error (E_92). Example: J95 = 10/05 and N95 = 01/05
                    // of the same year gives a pink N95.
                    if (DateTime.Compare(ngayMinhNam, ngayMinh) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetBCTK, rows[1], rows[0], HTKKFile.GetMessage(sheetBCTK, GeneralFunctions.ArrayCellId("E_92")));
                        levelCheck = 2;
                    }
                    else
                    {
                        // When the order is correct, N95 is also checked against a date derived
                        // from the fiscal-year start date and the period year. N95 later than that
                        // date gives a yellow E_91 warning. If that date fails to parse, N95 keeps
                        // whatever mark it had.
                        string denNgay = getDenNgayNC(HeaderInfo.NgayBatDauNamTaiChinh, ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0));
                        Boolean ngayUngDung = false;
                        DateTime ngayUng = HTKKFormater.ConvertToDateTime(denNgay, out ngayUngDung);
                        if (ngayUngDung)
                        {
                            if (DateTime.Compare(ngayUng, ngayMinh) < 0)
                            {
                                HTKKFile.SetNodeBackGroundYellow(sheetBCTK, rows[1], rows[0], HTKKFile.GetMessage(sheetBCTK, GeneralFunctions.ArrayCellId("E_91")));
                                if (levelCheck == 0) levelCheck = 1;
                            }
                            else HTKKFile.RemoveValidate(sheetBCTK, rows[1], rows[0]);
                        }
                    }
                }

                // Tab colour reflects the highest level reached: 2 is pink, 1 is yellow, and
                // anything else is white.
                if (levelCheck == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelCheck == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // The method name is logged with the exception. Cell marks set before the failure
                // remain, and the tab colour is not updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds the row 30, column O formula on sheet 0 as the sum of E41 on sheet 1, E38 on
        /// sheet 2 and E50 on sheet 3. Sheet names are wrapped in single quotes so names containing
        /// spaces still resolve. This is the total that checkTKChinh requires to be backed by an
        /// annex.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheets 1 to 3 must exist. If one is missing, the indexer throws and the exception is
        /// only logged.
        /// </summary>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Builds the same formula as ClearData_1.
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Builds the same formula as ClearData_1.
                winFpSpread.Sheets[0].Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates annex sheet 1, starting from levelWarning[1], and colours tab 1. The two rules
        /// compare each value against its invoice counterpart.
        /// </summary>
        private void checkPL3_1A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
           , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelCheck = 0;
                levelWarning.TryGetValue(1, out levelCheck);
                SheetView sheetBCTK = winFpSpread.Sheets[1];
                // Kiểm tra trị giá tính thuế = trị giá hóa đơn
                double e24 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "E_24"));
                double e23 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "E_23"));
                int[] cell1 = GeneralFunctions.ArrayCellId("E_24");
                // E24 larger than E23 is an error. Example: E23 = 500 and E24 = 600 gives a pink
                // E24 with message E_12.
                if (e24 > e23)
                {
                    HTKKFile.SetNodeBackGroundPink(sheetBCTK, cell1[1], cell1[0], HTKKFile.GetMessage(sheetBCTK, GeneralFunctions.ArrayCellId("E_12")));
                    levelCheck = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetBCTK, cell1[1], cell1[0]);
                }

                // Kiểm tra thuế = thuế hóa đơn
                double e36 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "E_36"));
                double e35 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "E_35"));
                // E36 larger than E35 is only a warning. The mark goes on the fixed coordinates
                // (35, 4), not on a cell found through ArrayCellId.
                if (e36 > e35)
                {
                    HTKKFile.SetNodeBackGroundYellow(sheetBCTK, 35, 4, HTKKFile.GetMessage(sheetBCTK, GeneralFunctions.ArrayCellId("E_13")));
                    if (levelCheck == 0) levelCheck = 1;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetBCTK, 35, 4);
                }

                // Same level-to-colour mapping as the main sheet, applied to tab 1.
                if (levelCheck == 2) winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (levelCheck == 1) winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Runs no cell rules. When sheet 2 is visible, it only colours tab 2 from the incoming
        /// levelWarning[2]. A hidden sheet keeps its existing tab colour.
        /// </summary>
        private void checkPL3_1B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
           , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelCheck = 0;
                levelWarning.TryGetValue(2, out levelCheck);
                SheetView sheetBCTK = winFpSpread.Sheets[2];
                if (sheetBCTK.Visible)
                {
                    if (levelCheck == 2) winFpSpread.TabStrip[2].BackColor = Color.Pink;
                    else if (levelCheck == 1) winFpSpread.TabStrip[2].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[2].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Checks sheet 3 only when it is visible, starting from levelWarning[3], and compares its
        /// E_50 total with O_31 on the main sheet.
        /// </summary>
        private void checkPL3_1C(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
           , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelCheck = 0;
                levelWarning.TryGetValue(3, out levelCheck);
                SheetView sheetBCTK = winFpSpread.Sheets[3];
                if (sheetBCTK.Visible)
                {
                    double e50 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(sheetBCTK, "E_50"));
                    double o31 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[0], "O_31"));
                    int[] cell5 = GeneralFunctions.ArrayCellId("E_50");
                    // Uses exact floating-point equality. When the values are equal, the mark on
                    // E_50 is removed. When they differ, nothing is set or cleared, so any
                    // existing mark stays as it was.
                    if (e50 == o31)
                    {
                        HTKKFile.RemoveValidate(sheetBCTK, cell5[1], cell5[0]);
                    }
                    // The tab colour depends only on the incoming level, because the comparison
                    // above never raises it.
                    if (levelCheck == 2) winFpSpread.TabStrip[3].BackColor = Color.Pink;
                    else if (levelCheck == 1) winFpSpread.TabStrip[3].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[3].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

    }
}
