/*
 * Spreadsheet events and period checks for the household business tax declaration form.
 * CellChange_1 recomputes two amounts from percentages on the edited row of the second sheet and
 * then runs the two shared recalculations. CellChange_3 and CellChange_4 run only the second
 * recalculation, and only for certain columns. ValidatePeriod_ALL turns the chosen month or
 * quarter into a running count and compares it with today's date. isValidDuLieuTK runs three
 * validators in a fixed order.
 */
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;


namespace TAX.HTKK.Business
{
    public partial class HouseholdBusinessTaxForm
    {
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // All reads and writes below use the second sheet, index 1.
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[1];
                int F = HTKKFile.ColumnLettersToIndex("F");
                int E = HTKKFile.ColumnLettersToIndex("E");
                int C = HTKKFile.ColumnLettersToIndex("C");
                int G = HTKKFile.ColumnLettersToIndex("G");
                int col_9_10_11_12 = HTKKFile.ColumnLettersToIndex("AC");
                int col_56_57_58_59 = HTKKFile.ColumnLettersToIndex("AB");
                int col_5 = HTKKFile.ColumnLettersToIndex("K");
                int col_7 = HTKKFile.ColumnLettersToIndex("M");
                int col_15 = HTKKFile.ColumnLettersToIndex("U");
                int colH = HTKKFile.ColumnLettersToIndex("H");
                int colJ = HTKKFile.ColumnLettersToIndex("J");

                int colN = HTKKFile.ColumnLettersToIndex("N");
                int colO = HTKKFile.ColumnLettersToIndex("O");
                int colP = HTKKFile.ColumnLettersToIndex("P");
                int colR = HTKKFile.ColumnLettersToIndex("R");
                int colW = HTKKFile.ColumnLettersToIndex("W");
                // ArrayCellId returns the column in element 0 and the row in element 1, so the
                // reads below index Cells[row, column] as [idx[1], idx[0]].
                int[] X_idx = GeneralFunctions.ArrayCellId("X_" + iRow);
                int[] Y_idx = GeneralFunctions.ArrayCellId("Y_" + iRow);
                // Each rate is read as a whole-number percentage from the X and Y cells of the
                // same row, and the base amount from column N. All three are read on every call,
                // whichever column changed.
                double phantramgtgthh = ConvertHelpers.ConvertToDouble(sheet.Cells[X_idx[1], X_idx[0]].Value),
                phantramtncn = ConvertHelpers.ConvertToDouble(sheet.Cells[Y_idx[1], Y_idx[0]].Value),
                gttruocthue = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, (int)iRow, colN, "NumberCellType"));
                if (iCol == col_5 || iCol == colN)
                {
                    // The result is rounded to whole units. For example, base 1,234,567 at 1.5
                    // percent gives 18,518.505, which rounds to 18,519. Math.Round rounds exact
                    // halves to the even neighbour, so 2.5 becomes 2.
                    double gtsaugthgtgt = System.Math.Round(gttruocthue * (phantramgtgthh / 100), 0);
                    // Subtracting one from the row and the column maps this method's one-based row
                    // and letter index onto the zero-based Cells indexer.
                    sheet.Cells[(int)iRow - 1, colO - 1].Value = gtsaugthgtgt;
                }

                if (iCol == col_5 || iCol == colN)
                {
                    // This uses the same base and rounding as the value above, but with the column
                    // Y rate, and writes the result to column P.
                    double gtsauthtndn = System.Math.Round(gttruocthue * (phantramtncn / 100), 0);
                    sheet.Cells[(int)iRow - 1, colP - 1].Value = gtsauthtndn;
                }

                // Both recalculations run after every change on this sheet. The a/c pass runs
                // before the b/d pass.
                ThayDoiToKhai28Den31_a_c(winFpSpread, ToKhaiInfo);
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }
        public void CellClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void CellChange_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The recalculation runs only when the edited column matches this field, and edits in
            // other columns are ignored.
            if (iCol == col3_PL01_3)
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);

        }

        public void CellChange_4(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {            
            if (iCol == col3_PL01_4 || iCol == col4_PL01_4)
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
        }
        /**
        * kiem tra ky Thg/Quy
        */
        public Boolean ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Each date is counted as a running number of months or quarters. For example, May
                // 2024 gives 2023*12+5 = 24281 months. For quarters, (5+2)/3 uses integer division
                // and gives quarter 2.
                int iDateMonthNow = (DateTime.Now.Year - 1) * 12 + DateTime.Now.Month;
                int iDateQuyNow = (DateTime.Now.Year - 1) * 4 + (DateTime.Now.Month + 2) / 3;
                // A Nam, Thang or Quy value that is not a number makes int.Parse throw. The catch
                // block then logs it and returns false.
                int iYearPeriod = int.Parse(PeriodInfo.Nam);

                // A KieuKy other than "M" or "Q" skips every check and returns true.
                if (PeriodInfo.KieuKy == "M")
                {
                    int iDatePeriod = (iYearPeriod - 1) * 12 + int.Parse(PeriodInfo.Thang);
                    if (iDatePeriod > 0)
                    {
                        if (iDatePeriod > iDateMonthNow)
                        {
                            frmMessage frmMessage = new frmMessage("0062", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return false;
                        }
                    }
                    else
                    {
                        // A month count of zero or less is rejected without showing a message.
                        return false;
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    int iDatePeriodQ = (iYearPeriod - 1) * 4 + int.Parse(PeriodInfo.Quy);

                    if (iDatePeriodQ > iDateQuyNow)
                    {
                        frmMessage frmMessage = new frmMessage("0045", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return false;
                    }
                    // This is the lower bound, the third quarter of 2015 (2014*4+3 = 8059).
                    // Earlier quarters are refused.
                    int iDateCompareQ = (2015 - 1) * 4 + 3;
                    if (iDatePeriodQ < iDateCompareQ)
                    {
                        frmMessage frmMessage = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Kiểm tra tính hợp lệ của các chỉ tiêu
        /// </summary>
        /// <returns></returns>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // The three validators record their findings in levelWarning. This method returns true
            // whenever they finish without throwing, so callers must read the results from
            // levelWarning.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

    }
}
