/*
 * Handles binding and cell-change events for the PL03 appendix sheets of a FarPoint spreadsheet
 * declaration. Each AutoBindData_N method is run for one sheet: it fills default values or applies
 * lock and unlock rules through helpers of this partial class, picking the sheet and its
 * HTKKCMCSheetInfo with the idxPL03_* indexes. CellChange_21 recomputes the main sheet after a
 * specific row is edited, and SumChiTieuCellTable adds up one header cell across a sheet's tables.
 * AutoBindData_0 stores the declaration, common-info and period objects in the shared fields
 * _ToKhaiInfo, _TTinChung and _PeriodInfo. Every method catches its own exceptions and logs them
 * through HTKKFile.Log instead of rethrowing, so a failure part way through leaves earlier changes
 * on the sheet.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Data;
using System.Reflection;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Class nay xu ly su kien cua ToKhai AppendixPl03Binder, vi du: tinh toan, tao du lieu
    /// </summary>
    public partial class AppendixPl03Binder
    {
        public void CellChange_21(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewND92 = winFpSpread.Sheets[idxPL03_ND92];
                HTKKCMCSheetInfo sInfoND92 = ToKhaiInfo.SheetInfos[idxPL03_ND92];

                // ArrayCellId turns a cell id into an index pair; as used on the main sheet below,
                // element 1 is the row and element 0 the column.
                int[] c_23 = GeneralFunctions.ArrayCellId("E_23");
                // Reacts only when the edited row is the row just below E_23's. Any other row
                // leaves the sheet untouched.
                if (iRow == c_23[1] + 1)
                {
                    // The total is recomputed on sheet 0, not on the PL03 sheet that raised the
                    // event.
                    TongHopCtC15_TK(winFpSpread.Sheets[0]);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sums the cell at position cellIndex in each table header's StaticCells, reading the row
        /// and column from that cell's template. For example, three tables whose cells hold "10",
        /// "" and "2.5" give 12.5. If a table lacks that index, the exception is logged and the sum
        /// of the tables read so far is returned.
        /// </summary>
        public static double SumChiTieuCellTable(SheetView sView, HTKKCMCSheetInfo sInfo, int cellIndex)
        {
            double val = 0;
            try
            {
                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    // A cell that is empty or does not parse as a number adds nothing, and the
                    // remaining tables are still summed; with no tables the result is 0.
                    double cellVal;
                    if (double.TryParse(GeneralFunctions.GetValue(sView, sInfo.Tables[i].Header.StaticCells[cellIndex].CellTemplate.RowIndex, sInfo.Tables[i].Header.StaticCells[cellIndex].CellTemplate.ColIndex), out cellVal))
                        val += cellVal;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return val;
        }

        #region HandleButtonClick
        public void HandleButtonClick(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region AutoBindData_0
        /// <summary>
        /// Doi du lieu 
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Binds the main sheet (index 0), whose cells are addressed as Cells[row, column]
                // with the pairs from ArrayCellId.
                SheetView sView = winFpSpread.Sheets[0];
                // These fields are assigned before the helper calls below, so any of them that
                // reads the fields sees the declaration now being bound.
                _ToKhaiInfo = ToKhaiInfo;
                _TTinChung = TTinChung;
                _PeriodInfo = PeriodInfo;

                int[] F29 = GeneralFunctions.ArrayCellId("F_29");
                int[] E29 = GeneralFunctions.ArrayCellId("E_29");
                int[] Ngay_dau_nam_tai_chinh = GeneralFunctions.ArrayCellId("C_29");
                int[] Ngay_cuoi_nam_tai_chinh = GeneralFunctions.ArrayCellId("D_29");
                SetAllPhuLuc(winFpSpread);

                // The settlement name is written only when a settlement code exists. When the code
                // is empty, whatever E29 and F29 already hold is kept.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[F29[1], F29[0]].Text = PeriodInfo.TenQuyetToan;
                    sView.Cells[E29[1], E29[0]].Text = PeriodInfo.MaQuyetToan;
                }
                if (!string.IsNullOrEmpty(HeaderInfo.NgayBatDauNamTaiChinh))
                {
                    sView.Cells[Ngay_dau_nam_tai_chinh[1], Ngay_dau_nam_tai_chinh[0]].Text = HeaderInfo.NgayBatDauNamTaiChinh;
                    // The end of the financial year in D29 is derived from the start date, so it
                    // is written only together with C29.
                    sView.Cells[Ngay_cuoi_nam_tai_chinh[1], Ngay_cuoi_nam_tai_chinh[0]].Text = GeneralFunctions.GetNgayTaiChinhDen(HeaderInfo.NgayBatDauNamTaiChinh);
                }
                // Runs after the values above are set, so its lock state is applied to the sheet
                // as just filled.
                LockUnLockC3bTK(sView);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region AutoBindData_4
        public void AutoBindData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Year rows are filled only when the sheet's data was not read from a file, so
                // years loaded from a file are not overwritten.
                if (ToKhaiInfo.SheetInfos[idxPL03_2].IsReadDataFile == false)
                {
                    SheetView sView = winFpSpread.Sheets[idxPL03_2];
                    // A period year that is not an integer makes Parse throw. The exception is
                    // logged and the year rows stay unchanged.
                    int namFlag = Int32.Parse(PeriodInfo.Nam);
                    // Covers the five years before the period year, excluding that year. For
                    // example, Nam "2024" gives firstYear 2019, so rows 26 to 30 and rows 34 to 38
                    // of column 2 receive 2019 to 2023.
                    int firstYear = namFlag - 5;
                    for (int i = 0; i < 5; i++)
                    {
                        sView.Cells[26 + i, 2].Value = (firstYear + i);
                        // Each cell gets its own NumberCellType with zero decimals and no
                        // thousands separator, so a year shows as 2019 and not as 2.019.
                        NumberCellType yearCellType = new NumberCellType();
                        yearCellType.Separator = ".";
                        yearCellType.DecimalSeparator = ",";
                        yearCellType.DecimalPlaces = 0;
                        yearCellType.ShowSeparator = false;
                        sView.Cells[26 + i, 2].CellType = yearCellType;
                        sView.Cells[34 + i, 2].Value = (firstYear + i);
                        yearCellType = new NumberCellType();
                        yearCellType.Separator = ".";
                        yearCellType.DecimalSeparator = ",";
                        yearCellType.DecimalPlaces = 0;
                        yearCellType.ShowSeparator = false;
                        sView.Cells[34 + i, 2].CellType = yearCellType;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
        #region AutoBindData_5
        public void AutoBindData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheets 3a, 3b, 3c and 3d follow the same pattern: SetPhuLucND92 runs first, then
                // that sheet's LockUnlockMucBUuDaiCungTinh_ call is made with the sheet's own view
                // and sheet info.
                SetPhuLucND92(winFpSpread);
                LockUnlockMucBUuDaiCungTinh_PL03_3a(winFpSpread.Sheets[idxPL03_3a],
                           ToKhaiInfo.SheetInfos[idxPL03_3a]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region AutoBindData_6
        public void AutoBindData_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetPhuLucND92(winFpSpread);
                LockUnlockMucBUuDaiCungTinh_PL03_3b(winFpSpread.Sheets[idxPL03_3b],
                           ToKhaiInfo.SheetInfos[idxPL03_3b]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
        #region AutoBindData_7
        public void AutoBindData_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetPhuLucND92(winFpSpread);

                // This step runs before the lock and unlock call below. Where both change the same
                // cell, the state set by the later call is the one that stands.
                LockCt17Ct19Section3c(winFpSpread.Sheets[idxPL03_3c],
                                           ToKhaiInfo.SheetInfos[idxPL03_3c]);

                LockUnlockMucBUuDaiCungTinh_PL03_3c(winFpSpread.Sheets[idxPL03_3c],
                                           ToKhaiInfo.SheetInfos[idxPL03_3c]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region AutoBindData_8
        public void AutoBindData_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetPhuLucND92(winFpSpread);
                LockUnlockMucBUuDaiCungTinh_PL03_3d(winFpSpread.Sheets[idxPL03_3d],
                           ToKhaiInfo.SheetInfos[idxPL03_3d]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
        #region PrepareSection9Binding
        public void PrepareSection9Binding(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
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
        #region PreBindData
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
        #endregion
        #region AutoBindData_12
        /// <summary>
        /// Unlike the methods above, this one receives a single SheetView, while the sheet info is
        /// looked up here by index. The caller must therefore pass the view that matches idxPL03_8.
        /// </summary>
        public void AutoBindData_12(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Uses the same 8B helper as AutoBindData_14, but with the idxPL03_8 sheet info,
                // and passes both tax-office codes from the common info.
                SetLockUnlockBang_P_03_8B(sView, ToKhaiInfo.SheetInfos[idxPL03_8], TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region AutoBindData_13
        public void AutoBindData_13(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Applies the 8A lock rules with the idxPL03_8a sheet info, using the same two
                // tax-office codes.
                SetLockUnlockBang_P_03_8A(
              sView,
              ToKhaiInfo.SheetInfos[idxPL03_8a],
              TTinChung.maCQTCapCuc,
              TTinChung.maCQTQuanLy);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region AutoBindData_14
        public void AutoBindData_14(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Uses the same helper as AutoBindData_12, applied to the idxPL03_8b sheet info.
                SetLockUnlockBang_P_03_8B(sView, ToKhaiInfo.SheetInfos[idxPL03_8b], TTinChung.maCQTCapCuc, TTinChung.maCQTQuanLy);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region AutoBindData_15
        public void AutoBindData_15(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SetLockUnlockBang_P_03_8C(
                 sView,
                 ToKhaiInfo.SheetInfos[idxPL03_8c],
                 TTinChung.maCQTCapCuc,
                 TTinChung.maCQTQuanLy);
                // Runs after the lock step on the same sheet and sheet info. If the lock step
                // throws, this update is skipped and only the exception is logged.
                UpdateChoTongTheoTinhDuLieuCu_Pl03_8C(sView, ToKhaiInfo.SheetInfos[idxPL03_8c]);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
