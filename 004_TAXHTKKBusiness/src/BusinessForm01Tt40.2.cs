using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class BusinessForm01Tt40
    {
        #region PL_01-3_TNCN-KK, PL_01-4_TNCN-KK, PL_01-5_TNCN-KK

        #region Kê khai thuế thu nhập cá nhân (TT92/2015/TT-BTC)--Kê khai thuế thu nhập cá nhân (TT40/2021/TT-BTC)
        /// <summary>
        /// Recomputes one row of sheet 1 after an edit, then refreshes the summary sheets and the
        /// main return. Any exception is logged and swallowed, so the edit is kept even if
        /// recomputation fails.
        /// </summary>
        public void RecalculateTaxOnCellChange(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView mySheet = winFpSpread.Sheets[1];
                int F_COL = HTKKFile.ColumnLettersToIndex("F");
                int E_COL = HTKKFile.ColumnLettersToIndex("E");
                int C_COL = HTKKFile.ColumnLettersToIndex("C");
                int G_COL = HTKKFile.ColumnLettersToIndex("G");
                int AC_COL = HTKKFile.ColumnLettersToIndex("AC");
                int AB_COL = HTKKFile.ColumnLettersToIndex("AB");
                int K_COL = HTKKFile.ColumnLettersToIndex("K");
                int M_COL = HTKKFile.ColumnLettersToIndex("M");
                int U_COL = HTKKFile.ColumnLettersToIndex("U");
                int H_COL = HTKKFile.ColumnLettersToIndex("H");
                int J_COL = HTKKFile.ColumnLettersToIndex("J");
                int N_COL = HTKKFile.ColumnLettersToIndex("N");
                int O_COL = HTKKFile.ColumnLettersToIndex("O");
                int P_COL = HTKKFile.ColumnLettersToIndex("P");
                int R_COL = HTKKFile.ColumnLettersToIndex("R");
                int W_COL = HTKKFile.ColumnLettersToIndex("W");

                int[] Cell_X = GeneralFunctions.ArrayCellId("X_" + iRow);
                int[] Cell_Y = GeneralFunctions.ArrayCellId("Y_" + iRow);
                double myColX = ConvertHelpers.ConvertToDouble(mySheet.Cells[Cell_X[1], Cell_X[0]].Value);
                double myColY = ConvertHelpers.ConvertToDouble(mySheet.Cells[Cell_Y[1], Cell_Y[0]].Value);
                // The base amount is read from column N, not M. Both taxes below are computed from
                // this one value.
                double myCol_M = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(mySheet, (int)(iRow), N_COL, "NumberCellType"));
                // Only edits in K or N change the base, so only these columns trigger
                // recomputation of O and P.
                if (iCol == K_COL || iCol == N_COL)
                {
                    // X holds a percentage. For example, base 1,000,000 at X = 1.5 gives 15,000,
                    // rounded to whole units.
                    double myValue_O = Math.Round((myCol_M * (myColX / 100)), 0);
                    // The write subtracts 1 from both row and column. The read above passes iRow
                    // unadjusted, so indexes must be kept consistent when moving these cells.
                    mySheet.Cells[(int)(iRow) - 1, O_COL - 1].Value = myValue_O;
                }
                if (iCol == K_COL || iCol == N_COL)
                {
                    // Same rule using rate Y. The result goes to column P.
                    double myValue_Q = Math.Round((myCol_M * (myColY / 100)), 0);
                    mySheet.Cells[(int)(iRow) - 1, P_COL - 1].Value = myValue_Q;
                }

                // Tính số liệu cho những tờ to khai tổng hợp
                ThayDoiToKhai28Den31_a_c(winFpSpread, ToKhaiInfo);
                // Tính bên tờ khai
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void OnCellChangeReserved(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {

        }

        public void HandleCellClick(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Only the amount column of this appendix feeds the main return. Other columns change
        /// nothing there.
        /// </summary>
        public void RecalculateSection3OnChange(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Tính bên tờ khai
            if (iCol == col3_PL01_3) TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
        }
        public void RecalculateSection4OnChange(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Tính bên tờ khai
            if (iCol == col3_PL01_4 || iCol == col4_PL01_4) TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
        }
        public void RecalculateSection5OnChange(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Tính bên tờ khai
            if (iCol == col3_PL01_5 || iCol == col4_PL01_5) TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
        }
        #endregion
        #region Validate
        /// <summary>
        /// Rejects periods later than now, and quarters before the form took effect. Returns false
        /// on any parse error, for example a non-numeric year or month.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Periods are flattened to a running count so they compare as one number. For
                // example, March 2024 gives 2023*12+3 = 24279.
                int iThangHienTai = (DateTime.Now.Year - 1) * 12 + DateTime.Now.Month;
                // Integer division, so the quarter is computed as the month divided by 3.
                int iQuyHienTai = (DateTime.Now.Year - 1) * 4 + DateTime.Now.Month / 3;
                int iNam = int.Parse(PeriodInfo.Nam);
                if (PeriodInfo.KieuKy == "M")
                {
                    int iThang = ((iNam - 1) * 12) + int.Parse(PeriodInfo.Thang);
                    // A zero or negative count is rejected without showing a message.
                    if (iThang > 0)
                    {
                        if (iThang > iThangHienTai)
                        {
                            frmMessage frm = new frmMessage("0062", "3", "", "Thông báo");
                            frm.ShowDialog();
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
                    int iQuy = ((iNam - 1) * 4) + int.Parse(PeriodInfo.Quy);
                    if (iQuy > iQuyHienTai)
                    {
                        frmMessage frm = new frmMessage("0045", "3", "", "Thông báo");
                        frm.ShowDialog();
                        return false;
                    }

                    // Earliest accepted quarter is Q3 2015: 2014*4+3 = 8059.
                    int iQuyVatMoi = (2015 - 1) * 4 + 3;
                    if (iQuy < iQuyVatMoi)
                    {
                        frmMessage frm = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        frm.ShowDialog();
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
        /// Always returns true. The outcome of the checks is only carried through levelWarning.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                                                        HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // The checks run in this fixed order, each adding to the same levelWarning dictionary.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            return true;
        }
        #endregion
    }
}
