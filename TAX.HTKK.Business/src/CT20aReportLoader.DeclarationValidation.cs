/*
 * Validates a fee declaration held in a FarPoint spreadsheet, and its reporting period, before the
 * declaration is accepted. Failed checks turn cells and tabs pink or yellow. ValidatePeriod_ALL
 * compares a monthly or quarterly period with today and shows a message box on failure.
 * isValidDuLieuTK runs the per-sheet validators and then folds the tab colours and a tab-to-code
 * map into one pass or fail result. Validate_0 clears old marks on sheet 0, re-marks every failed
 * cell and sets tab 0's colour last. CellClick_0 and the validators catch and log their own
 * exceptions through HTKKFile.Log.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using Newtonsoft.Json;

using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Drawing;


namespace TAX.HTKK.Business
{
    public partial class CT20aReportLoader
    {



        /// <summary>
        /// Tests the clicked position against column B and row 47, the same pair Validate_0 uses
        /// for its second check box (iRowCheckALLMonth, iCol).
        /// </summary>
        public void CellClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];

                int iColBD = HTKKFile.ColumnLettersToIndex("B");
                int iRowBD = 47;
                
                if (iCol == iColBD && iRow == iRowBD) { }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        #region validate data
        /// <summary>
        /// Turns the year and month or quarter into one running count, so a period and today
        /// compare as plain integers. Returns false after showing a message, or silently for a
        /// non-positive month count.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Same formula as the user's month period below. May 2024 gives 2023 * 12 + 5 =
                // 24281.
                int _currentKyThang = (DateTime.Now.Year - 1) * 12 + DateTime.Now.Month;

                // The current quarter is the month plus 2, divided by 3 in integer division, so May gives
                // 7 / 3 = 2 and in 2024 the value is 2023 * 4 + 2 = 8094.
                int _currentKyQuy = (DateTime.Now.Year - 1) * 4 + (DateTime.Now.Month + 2) / 3;
                // Parsed before KieuKy is looked at. A non-numeric year throws into the catch and
                // returns false for every period type, yearly included.
                int iNam = int.Parse(PeriodInfo.Nam);
                if (PeriodInfo.KieuKy == "M")
                {
                    // A month of 0 in year 1 gives 0, and a negative month gives less. Either case
                    // fails the positive test below and returns false without a message box.
                    int iKyThang = (iNam - 1) * 12 + int.Parse(PeriodInfo.Thang);
                    // kiem tra du lieu ky thang
                    if (iKyThang > 0)
                    {
                        if (iKyThang > _currentKyThang)
                        {
                            frmMessage frm = new frmMessage("0062", "3", "", "Thông báo");
                            frm.ShowDialog();
                            return false;
                        }
                    }
                    else { return false; }
                }
                else
                {
                    // Period types other than "M" and "Q" skip every check and reach return true.
                    if (PeriodInfo.KieuKy == "Q")
                    {
                        int iKyQuy = (iNam - 1) * 4 + int.Parse(PeriodInfo.Quy);
                        // kiem tra du lieu ky quy
                        if (iKyQuy > _currentKyQuy)
                        {
                            frmMessage frm = new frmMessage("0045", "3", "", "Thông báo");
                            frm.ShowDialog();
                            return false;
                        }
                        // Fixed lower bound on the quarter count. Older quarters are refused with
                        // their own message, after the future check has passed.
                        int kyquychayngay = 8059;
                        if (iKyQuy < kyquychayngay)
                        {
                            frmMessage frm = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                            frm.ShowDialog();
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any parse or dialog failure counts as an invalid period.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// levelWarning maps a tab index to a code that the loop below applies after the sheet
        /// validators run. There is no try/catch here, so an exception from an index or tab access
        /// reaches the caller. SheetInfos and TabStrip are both read at indexes 0 and 1.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
                               Dictionary<int, int> levelWarning)
        {
            // The declaration sheet is validated before the main sheet. Validate_0 sets tab
            // 0's colour last and reads whether sheet 1 is visible.
            if (ToKhaiInfo.SheetInfos[1] != null)
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            if (ToKhaiInfo.SheetInfos[0] != null)
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            bool bResult = true;
            // This runs before the loop recolours tabs. A tab that code 2 turns pink below does
            // not fail the call by itself, but any tab already non-white from validation does.
            if (winFpSpread.TabStrip[0].BackColor != Color.White || winFpSpread.TabStrip[1].BackColor != Color.White) bResult = false;
            foreach (var item in levelWarning)
            {
                int iIndexTab = item.Key;
                int iErrorCode = item.Value;
                // Code 2 always turns the tab pink but leaves the result alone. Code 1 turns only
                // a white tab yellow. Code 1 on a coloured tab keeps its colour, and both code 1
                // branches make the result false.
                if (iErrorCode == 2) winFpSpread.TabStrip[iIndexTab].BackColor = Color.Pink;
                else
                {
                    if (iErrorCode == 1 && winFpSpread.TabStrip[iIndexTab].BackColor == Color.White)
                    {
                        bResult = false;
                        winFpSpread.TabStrip[iIndexTab].BackColor = Color.Yellow;
                    }
                    else if (iErrorCode == 1)
                    {
                        bResult = false;
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Every check in the method follows one pattern: clear the old mark on a cell, read the
        /// current value, and on failure turn the cell pink and set iLevelWarning to 2. Nothing
        /// sets it to 1 here, so tab 0 ends pink or white.
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // These three texts from the last sheet are not validated. They serve as the
                // message text attached to pink cells further down.
                string strTen = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text?.ToString();
                string strMST = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text?.ToString();
                string sheetName = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[33, HTKKFile.ColumnLettersToIndex("E") - 1].Text?.ToString();
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                int iCol = HTKKFile.ColumnLettersToIndex("B");
                int iRowCK = 45;
                int iRowCheckALLMonth = 47;
                int iLevelWarning = 0;


                #region CHI_NGOAI_TRU_NO_XOA_NO

                // Marks are cleared first so a cell the user has corrected loses its old pink. The
                // clear and pink calls take row and column one lower than GetValueCustom takes for
                // the same cell, as the pairs in this method show (22 and J-1 against 23 and J).
                HTKKFile.RemoveValidate(sheet, 22, HTKKFile.ColumnLettersToIndex("J") - 1);
                HTKKFile.RemoveValidate(sheet, 24, HTKKFile.ColumnLettersToIndex("J") - 1);
                HTKKFile.RemoveValidate(sheet, 26, HTKKFile.ColumnLettersToIndex("K") - 1);

                string strMaCoQuanTK = GeneralFunctions.GetValueCustom(sheet, 23, HTKKFile.ColumnLettersToIndex("J"), "0");
                string strMstTongCT = GeneralFunctions.GetValueCustom(sheet, 25, HTKKFile.ColumnLettersToIndex("J"), "0");
                string strMaNganhCapTren = GeneralFunctions.GetValueCustom(sheet, 27, HTKKFile.ColumnLettersToIndex("F"), "0");
                string strMaDiaDiem = GeneralFunctions.GetValueCustom(sheet, 29, HTKKFile.ColumnLettersToIndex("F"), "0");

                // The three values strMaCoQuanTK, strMstTongCT and strMaNganhCapTren must all be
                // filled or all be empty. Filling only strMstTongCT, for example, marks the cells
                // of the other two.
                if (!HTKKFormater.isNullString(strMaCoQuanTK))
                {
                    if (HTKKFormater.isNullString(strMstTongCT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 24, HTKKFile.ColumnLettersToIndex("J") - 1, sheetName);
                        iLevelWarning = 2;
                    }
                    if (HTKKFormater.isNullString(strMaNganhCapTren))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 26, HTKKFile.ColumnLettersToIndex("F") - 1, sheetName);
                        iLevelWarning = 2;
                    }
                }
                else if (!HTKKFormater.isNullString(strMstTongCT))
                {
                    if (HTKKFormater.isNullString(strMaCoQuanTK))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 22, HTKKFile.ColumnLettersToIndex("J") - 1, sheetName);
                        iLevelWarning = 2;
                    }
                    if (HTKKFormater.isNullString(strMaNganhCapTren))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 26, HTKKFile.ColumnLettersToIndex("F") - 1, sheetName);
                        iLevelWarning = 2;
                    }
                }
                else if (!HTKKFormater.isNullString(strMaNganhCapTren))
                {
                    if (HTKKFormater.isNullString(strMaCoQuanTK))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 22, HTKKFile.ColumnLettersToIndex("J") - 1, sheetName);
                        iLevelWarning = 2;
                    }
                    if (HTKKFormater.isNullString(strMstTongCT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 24, HTKKFile.ColumnLettersToIndex("J") - 1, sheetName);
                        iLevelWarning = 2;
                    }
                }
                // A filled strMaDiaDiem makes all three fields above required, whatever their own
                // branch decided.
                if (strMaDiaDiem.Length > 0)
                {
                    if (HTKKFormater.isNullString(strMaCoQuanTK))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 22, HTKKFile.ColumnLettersToIndex("J") - 1, sheetName);
                        iLevelWarning = 2;
                    }
                    if (HTKKFormater.isNullString(strMstTongCT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 24, HTKKFile.ColumnLettersToIndex("J") - 1, sheetName);
                        iLevelWarning = 2;
                    }
                    if (HTKKFormater.isNullString(strMaNganhCapTren))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 26, HTKKFile.ColumnLettersToIndex("F") - 1, sheetName);
                        iLevelWarning = 2;
                    }
                }

                // Even when filled, the value must pass ValidateBase.CheckMaSoThue. A failure
                // carries strMST as its message, not sheetName.
                if (strMstTongCT.Length > 0
                    && !ValidateBase.CheckMaSoThue(strMstTongCT))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, 24, HTKKFile.ColumnLettersToIndex("J") - 1, strMST);
                    iLevelWarning = 2;
                }
                #endregion
                #region Tính phi luỹ tiến

                // The fee checks compare values read from column U after rounding each to a whole
                // number.
                HTKKFile.RemoveValidate(sheet, 53, HTKKFile.ColumnLettersToIndex("U") - 1);
                HTKKFile.RemoveValidate(sheet, 54, HTKKFile.ColumnLettersToIndex("U") - 1);
                HTKKFile.RemoveValidate(sheet, 57, HTKKFile.ColumnLettersToIndex("U") - 1);
                string tongTien = GeneralFunctions.GetValueCustom(sheet, 54, HTKKFile.ColumnLettersToIndex("U"), "NumberCellType");
                string mucMienTru = GeneralFunctions.GetValueCustom(sheet, 55, HTKKFile.ColumnLettersToIndex("U"), "NumberCellType");
                string soPhiGiam = GeneralFunctions.GetValueCustom(sheet, 58, HTKKFile.ColumnLettersToIndex("U"), "NumberCellType");
                string phi = GeneralFunctions.GetValueCustom(sheet, 59, HTKKFile.ColumnLettersToIndex("U"), "NumberCellType");

                // With tongTien 1000.4 and mucMienTru 1000.6, the rounded values are 1000 and
                // 1001, so the cell is flagged. Math.Round defaults to round-half-to-even, so
                // 1000.5 rounds to 1000.
                if (Math.Round(ConvertHelpers.ConvertToDouble(mucMienTru),0) > Math.Round(ConvertHelpers.ConvertToDouble(tongTien),0))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, 54, HTKKFile.ColumnLettersToIndex("U") - 1,
                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_28")));
                    iLevelWarning = 2;
                }

                // The reduction may not exceed the exemption amount. Both are compared after the
                // same rounding.
                if (Math.Round(ConvertHelpers.ConvertToDouble(soPhiGiam), 0) > Math.Round(ConvertHelpers.ConvertToDouble(mucMienTru),0))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, 57, HTKKFile.ColumnLettersToIndex("U") - 1,
                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")));
                    iLevelWarning = 2;
                }

                #endregion

                #region Kiem tra check box kỳ/tháng

                HTKKFile.RemoveValidate(sheet, iRowCK - 1, iCol - 1);
                HTKKFile.RemoveValidate(sheet, iRowCheckALLMonth - 1, iCol - 1);

                string _p1 = GeneralFunctions.GetValueCustom(sheet, iRowCK, iCol, "2");
                string _p2 = GeneralFunctions.GetValueCustom(sheet, iRowCheckALLMonth, iCol, "2");

                // Convert.ToBoolean(string) accepts only "True" or "False" text, ignoring case and
                // surrounding spaces. Any other text throws into the catch, which also skips the
                // tab colouring at the end. A ticked box is an error only while sheet 1 is hidden.
                if (Convert.ToBoolean(_p1) && !winFpSpread.Sheets[1].Visible)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, iRowCK - 1, iCol - 1, strTen);
                    iLevelWarning = 2;
                }
                if (Convert.ToBoolean(_p2) && !winFpSpread.Sheets[1].Visible)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, iRowCheckALLMonth - 1, iCol - 1, strTen);
                    iLevelWarning = 2;
                }
                #endregion

                #region Year payset
                // ArrayCellId's result is used as [column, row] at the indexes the clear and pink
                // calls take. The read adds one to each.
                int[] maNhanhNop = GeneralFunctions.ArrayCellId("E_49");
                HTKKFile.RemoveValidate(sheet, maNhanhNop[1], maNhanhNop[0]);
                string nhanhNop = GeneralFunctions.GetValueCustom(sheet, maNhanhNop[1] + 1, maNhanhNop[0] + 1, "0");
                if (!HTKKFormater.isNullString(nhanhNop))
                {
                    // IndexOf > 0 also fails when the only underscore is the first character. That
                    // value goes to the else branch and is flagged like one with no underscore.
                    if (nhanhNop.IndexOf("_") > 0)
                    {
                        string[] maPass = nhanhNop.Split('_');
                        // The code must split into exactly four parts. Every failure below marks
                        // the same cell with the E_23 message, so several failures still show one
                        // pink cell.
                        if (maPass.Length != 4)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, maNhanhNop[1], maNhanhNop[0],
                            HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                            iLevelWarning = 2;
                        }
                        else
                        {
                            // Part 0 must equal TTinChung.maCQTNoiNop exactly. An empty part fails
                            // too.
                            if (HTKKFormater.isNullString(maPass[0]) || (!HTKKFormater.isNullString(maPass[0]) && !maPass[0].Equals(TTinChung.maCQTNoiNop)))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, maNhanhNop[1], maNhanhNop[0],
                                HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                                iLevelWarning = 2;
                            }

                            if (HTKKFormater.isNullString(maPass[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, maNhanhNop[1], maNhanhNop[0],
                                HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                                iLevelWarning = 2;
                            }
                            else
                            {
                                // Part 1 must equal mst when it is no longer than mst, or start
                                // with mst when longer. With mst "123", the part "123-001" passes,
                                // while "12" and "124-001" fail.
                                if ((TTinChung.mst.Length >= maPass[1].Length && !maPass[1].Equals(TTinChung.mst))
                                    || (TTinChung.mst.Length < maPass[1].Length && !maPass[1].Substring(0, TTinChung.mst.Length).Equals(TTinChung.mst))
                                )
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, maNhanhNop[1], maNhanhNop[0],
                                    HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                                    iLevelWarning = 2;
                                }
                            }

                            if (HTKKFormater.isNullString(maPass[2]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, maNhanhNop[1], maNhanhNop[0],
                                HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                                iLevelWarning = 2;
                            }
                            else
                            {
                                // Part 2 is normalised by toDateDDMMYYYY and must then parse as
                                // dd/MM/yyyy. The parsed date itself is not used.
                                DateTime dtFormartValue = DateTime.Now;
                                string tmpVal = HTKKFormater.toDateDDMMYYYY(maPass[2], false);
                                if (!HTKKFormater.IsDateTime(tmpVal, "dd/MM/yyyy", out dtFormartValue))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, maNhanhNop[1], maNhanhNop[0],
                                    HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                                    iLevelWarning = 2;
                                }
                            }

                            // Part 3 must be filled and must not convert to 0.
                            if (HTKKFormater.isNullString(maPass[3]) || (!HTKKFormater.isNullString(maPass[3]) && ConvertHelpers.ConvertToInt(maPass[3]) == 0))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, maNhanhNop[1], maNhanhNop[0],
                                HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                                iLevelWarning = 2;
                            }
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, maNhanhNop[1], maNhanhNop[0],
                                HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")));
                        iLevelWarning = 2;
                    }
                }
                #endregion


                #region validate truong nganh
                // Any positive soPhiGiam is refused for recent periods. The flag uses the E_36
                // message on the cell that may already carry the E_29 mark.
                string strNam = PeriodInfo.Nam;
                string strTuNgay = PeriodInfo.TuNgay;
                DateTime dtFormatTuNgay = ConvertHelpers.ConvertToDateTime(strTuNgay, "dd/MM/yyyy");
                DateTime dtFormatKhaiGiaHan = new DateTime(2018, 08, 01);
                string kieuKy = PeriodInfo.KieuKy;

                if (kieuKy.Equals("Y"))
                {
                    // For yearly periods only the year counts: any year after the fixed one is
                    // checked.
                    if (ConvertHelpers.ConvertToInt(strNam) > 2018)
                    {
                        if (ConvertHelpers.ConvertToDouble(soPhiGiam) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, 57, HTKKFile.ColumnLettersToIndex("U") - 1,
                                HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_36")));
                            iLevelWarning = 2;
                        }
                    }
                }
                else
                {
                    // Other period types are also checked in the fixed year itself when TuNgay
                    // falls on or after the fixed cutoff date.
                    if (ConvertHelpers.ConvertToInt(strNam) > 2018 
                        || (ConvertHelpers.ConvertToInt(strNam) == 2018 && dtFormatTuNgay >= dtFormatKhaiGiaHan))
                    {
                        if (ConvertHelpers.ConvertToDouble(soPhiGiam) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, 57, HTKKFile.ColumnLettersToIndex("U") - 1,
                                HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_36")));
                            iLevelWarning = 2;
                        }
                    }
                }

                #endregion



                // Tab 0's colour is decided only here, so an exception earlier leaves the tab with
                // whatever colour it had before. isValidDuLieuTK reads that colour afterwards.
                if (iLevelWarning == 2) sheet.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (iLevelWarning == 1) sheet.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else sheet.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. Cells marked before the failure stay
                // marked.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
