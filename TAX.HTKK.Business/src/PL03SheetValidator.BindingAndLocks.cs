/*
 * Binds period and fiscal-year header values into the PL03 appendix sheets of a spread workbook,
 * fills year labels, and sets cell locks on several sub-appendix sheets. Most methods take the
 * FpSpread and declaration info objects, pick a sheet and its sheet info by a stored index, and
 * pass the work to helpers elsewhere in the partial class. BindReportHeaderAndPeriod also keeps
 * the declaration, common-info and period objects in instance fields. Each method catches
 * exceptions, and most log them under the method name, so no method here throws to its caller.
 * SumChiTieuCellTable is static and adds one header cell across the tables of a sheet.
 */
using FarPoint.Win.Spread.CellType;
using System;
using FarPoint.Win.Spread;
using FarPoint.Win;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class PL03SheetValidator
    {
        /// <summary>
        /// Takes the changed cell's row and recomputes the totals on the first sheet only when that
        /// row equals the row index ArrayCellId gives for E_23, plus one; any other row does
        /// nothing.
        /// </summary>
        public void HandleCell23Change(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView_PL_03_ND92 = winFpSpread.Sheets[idxPL03_ND92];
                HTKKCMCSheetInfo sInfo_PL_03_ND92 = ToKhaiInfo.SheetInfos[idxPL03_ND92];
                int[] soChung2 = GeneralFunctions.ArrayCellId("E_23");
                if (iRow == soChung2[1] + 1)
                    TongHopCtC15_TK(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Adds up the value of one static header cell, chosen by cellIndex, across the tables in
        /// sInfo, reading each cell's row and column from its template. If an exception is thrown,
        /// such as cellIndex out of range for a table's header, it is logged and the sum gathered
        /// so far is returned.
        /// </summary>
        public static double SumChiTieuCellTable(SheetView sView, HTKKCMCSheetInfo sInfo, int cellIndex)
        {
            double d = 0;
            try
            {
                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    // A value that is empty or does not parse adds nothing, and the other tables
                    // are still summed. With no tables it returns 0.
                    double cellVal;
                    if (double.TryParse(GeneralFunctions.GetValue(sView, sInfo.Tables[i].Header.StaticCells[cellIndex].CellTemplate.RowIndex, sInfo.Tables[i].Header.StaticCells[cellIndex].CellTemplate.ColIndex), out cellVal))
                        d += cellVal;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return d;
        }

        public void ButtonClickNoop(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Fills the report header on the first sheet. Cell positions come from ArrayCellId, whose
        /// second element is used as the row and first as the column.
        /// </summary>
        public void BindReportHeaderAndPeriod(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sView_PL_03 = winFpSpread.Sheets[0];
                _ToKhaiInfo = ToKhaiInfo;
                _TTinChung = TTinChung;
                _PeriodInfo = PeriodInfo;

                int[] fromPeriod = GeneralFunctions.ArrayCellId("F_29");
                int[] toPeriod = GeneralFunctions.ArrayCellId("E_29");

                int[] fromPeriodID = GeneralFunctions.ArrayCellId("C_29");
                int[] toPeriodID = GeneralFunctions.ArrayCellId("D_29");

                SetAllPhuLuc(winFpSpread);
                // The settlement name and code are written only when the code is non-empty, so an
                // empty code leaves whatever the F_29 and E_29 cells already hold.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView_PL_03.Cells[fromPeriod[1], fromPeriod[0]].Text = PeriodInfo.TenQuyetToan;
                    sView_PL_03.Cells[toPeriod[1], toPeriod[0]].Text = PeriodInfo.MaQuyetToan;
                }
                // The fiscal year start goes into C_29 and the end date derived from it by
                // GetNgayTaiChinhDen into D_29; with no start date both cells are left untouched.
                if (!string.IsNullOrEmpty(HeaderInfo.NgayBatDauNamTaiChinh))
                {
                    sView_PL_03.Cells[fromPeriodID[1], fromPeriodID[0]].Text = HeaderInfo.NgayBatDauNamTaiChinh;
                    sView_PL_03.Cells[toPeriodID[1], toPeriodID[0]].Text = GeneralFunctions.GetNgayTaiChinhDen(HeaderInfo.NgayBatDauNamTaiChinh);
                }
                #region Thiet lap lock c3b
                // Runs after the header values are written; an exception earlier in the method is
                // logged and this lock step is skipped.
                LockUnLockC3bTK(sView_PL_03);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes the five years before the period year into column 2 of the PL03_2 sheet, in two
        /// blocks: rows 26 to 30 and rows 34 to 38. For Nam = "2023", namBatDau is 2018 and each
        /// block receives 2018, 2019, 2020, 2021, 2022.
        /// </summary>
        public void BindPL032YearColumns(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Skipped when the sheet's data was read from a file, so loaded values are not
                // overwritten.
                if (!ToKhaiInfo.SheetInfos[idxPL03_2].IsReadDataFile)
                {
                    SheetView sView_PL_03_2a = winFpSpread.Sheets[idxPL03_2];
                    // int.Parse throws on a non-numeric year; the exception is logged and no year
                    // is written.
                    int nam = int.Parse(PeriodInfo.Nam);
                    int namBatDau = nam - 5;
                    for (int i = 0; i < 5; i++)
                    {

                        sView_PL_03_2a.Cells[26 + i, 2].Value = namBatDau + i;
                        // Zero decimals and no group separator make the year display as 2018
                        // rather than 2.018 or with a decimal part.
                        NumberCellType ct1 = new NumberCellType();
                        ct1.Separator = ".";
                        ct1.DecimalSeparator = ",";
                        ct1.DecimalPlaces = 0;
                        ct1.ShowSeparator = false;
                        sView_PL_03_2a.Cells[26 + i, 2].CellType = ct1;

                        // The second block gets its own NumberCellType instance rather than
                        // sharing the one set on the first block.
                        sView_PL_03_2a.Cells[34 + i, 2].Value = namBatDau + i;
                        ct1 = new NumberCellType();
                        ct1.Separator = ".";
                        ct1.DecimalSeparator = ",";
                        ct1.DecimalPlaces = 0;
                        ct1.ShowSeparator = false;
                        sView_PL_03_2a.Cells[34 + i, 2].CellType = ct1;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// SetPhuLucND92 runs before the section B lock on PL03_3a; the 3b, 3c and 3d variants
        /// below keep the same order.
        /// </summary>
        public void LockPL033aMucB(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetPhuLucND92(winFpSpread);
                LockUnlockMucBUuDaiCungTinh_PL03_3a(winFpSpread.Sheets[idxPL03_3a], ToKhaiInfo.SheetInfos[idxPL03_3a]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void LockPL033bMucB(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetPhuLucND92(winFpSpread);
                LockUnlockMucBUuDaiCungTinh_PL03_3b(winFpSpread.Sheets[idxPL03_3b], ToKhaiInfo.SheetInfos[idxPL03_3b]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void LockPL033cSections(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetPhuLucND92(winFpSpread);
                // On PL03_3c, KhoaCt17Ct19PL_03_3c runs before the section B lock, so both apply
                // to this sheet in that order; if the first throws, the second is skipped.
                KhoaCt17Ct19PL_03_3c(winFpSpread.Sheets[idxPL03_3c], ToKhaiInfo.SheetInfos[idxPL03_3c]);
                LockUnlockMucBUuDaiCungTinh_PL03_3c(winFpSpread.Sheets[idxPL03_3c], ToKhaiInfo.SheetInfos[idxPL03_3c]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void LockPL033dMucB(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetPhuLucND92(winFpSpread);
                LockUnlockMucBUuDaiCungTinh_PL03_3d(winFpSpread.Sheets[idxPL03_3d], ToKhaiInfo.SheetInfos[idxPL03_3d]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void BindPeriodEmpty(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void PreBindData(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the lock state of PL03_8B cells using TTinChung.maCQTCapCuc and
        /// TTinChung.maCQTQuanLy; the sheet is passed in directly rather than taken from the
        /// workbook.
        /// </summary>
        public void LockBang8B(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetLockUnlockBang_P_03_8B(sView, ToKhaiInfo.SheetInfos[idxPL03_8], TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same pattern as LockBang8B, but with the 8A routine and the sheet info at idxPL03_8a.
        /// </summary>
        public void LockBang8A(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetLockUnlockBang_P_03_8A(sView, ToKhaiInfo.SheetInfos[idxPL03_8a], TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Uses the same 8B routine as LockBang8B but with the sheet info at idxPL03_8b instead of
        /// idxPL03_8.
        /// </summary>
        public void LockBang8BAlt(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetLockUnlockBang_P_03_8B(sView, ToKhaiInfo.SheetInfos[idxPL03_8b], TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The lock state is set first, then UpdateChoTongTheoTinhDuLieuCu_Pl03_8C runs on the same
        /// sheet and sheet info; if the lock step throws, the update is skipped and the exception
        /// is logged.
        /// </summary>
        public void LockBang8CAndUpdate(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetLockUnlockBang_P_03_8C(sView, ToKhaiInfo.SheetInfos[idxPL03_8c], TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
                UpdateChoTongTheoTinhDuLieuCu_Pl03_8C(sView, ToKhaiInfo.SheetInfos[idxPL03_8c]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
