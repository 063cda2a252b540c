/*
 * Writes the unit of currency into one declaration sheet, formats a band of numeric cells to match
 * it, and then colours the first tab from the level passed in. AutoBindData_0 copies the unit name
 * and code from the period info into both the static cell list and the grid. It then calls
 * formatTheoLoaiTien, which picks the number format from the unit code. Validate_0 runs no checks
 * of its own.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    public class Tt89DeclarationFormA
    {
        /// <summary>
        /// Tab colour level, as in levelWarning: 1 yellow, 2 pink.
        /// </summary>
        private enum eHTKKMessageLevel { WarningLevel = 1, BusinessLevel = 2 }
        /// <summary>
        /// Format passed to InsertNumberCell when the unit code is "USD"; every other code gets
        /// "0".
        /// </summary>
        private string DEFAULT_LOAI_TIEN_KHAC = "0,00";

        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                #region gán đơn vị tiền tệ và định dạng theo loại tiền
                // List.Find returns null when no static cell has this path, and the assignment
                // below then throws. The catch only logs, so the steps after the failure,
                // including the formatting, are skipped.
                HTKKCMCCellInfo cellInfo = sheetInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ten_DonVi");
                HTKKCMCCellInfo cellInfo2 = sheetInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ma_DonVi");

                cellInfo.Value = PeriodInfo.DonViTinhTen;
                cellInfo2.Value = PeriodInfo.DonViTinhMa;

                // Template indexes are one above the grid's zero-based indexes, so a template at
                // row 5, column 3 writes grid cell [4, 2].
                sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Text = PeriodInfo.DonViTinhTen;
                sView.Cells[cellInfo2.CellTemplate.RowIndex - 1, cellInfo2.CellTemplate.ColIndex - 1].Text = PeriodInfo.DonViTinhMa;

                // formatTheoLoaiTien reads the unit code from PeriodInfo directly, not from the
                // cell just written.
                formatTheoLoaiTien(winFpSpread.Sheets[0], ToKhaiInfo, PeriodInfo);

                #endregion
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);

            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so the caller gets no sign that the bind failed.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Returns false only when the call to Validate_0 throws, and Validate_0 catches
                // its own errors.
                return false;
            }

        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                #region Xu ly hien thi color tren tab
                // Key 0 holds the incoming level, and a missing key gives 0. For example, a stored
                // 2 turns the tab pink, and no entry turns it white.
                int highestLevel = 0; levelWarning.TryGetValue(0, out highestLevel);
                if (highestLevel == (int)eHTKKMessageLevel.BusinessLevel)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (highestLevel == (int)eHTKKMessageLevel.WarningLevel)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        public void formatTheoLoaiTien(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            // loại tiền khác hoặc loại tiền là USD

            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

            // There is no catch here, so a failure rises to AutoBindData_0, which logs it.
            foreach (HTKKCMCCellInfo cellInfo in sheetInfo.StaticCells)
            {
                // Only static cells whose template row is 61 to 66 inclusive are reformatted, with
                // their indexes passed as stored. The "USD" comparison is exact, so "usd" gets
                // "0", while a row-66 cell with code "USD" is inserted with "0,00".
                if (cellInfo.CellTemplate.RowIndex >= 61 && cellInfo.CellTemplate.RowIndex <= 66)
                    GeneralFunctions.InsertNumberCell(sView, cellInfo.CellTemplate.RowIndex, cellInfo.CellTemplate.ColIndex, cellInfo.Value, cellInfo.Validate, (PeriodInfo.DonViTinhMa == "USD") ? DEFAULT_LOAI_TIEN_KHAC : "0");
            }
        }
    }
}
