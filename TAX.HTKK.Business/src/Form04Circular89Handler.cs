/*
 * Fills and recalculates a tax form spread whose summary cells AB_32 and AB_33 on sheet 0 are kept
 * as copied values rather than live formulas. capNhatLaiCt4_GtHD_Tk and capNhatLaiCt4_DoanhThu_Tk
 * each copy one cell on their own row. ClearData_0, UpdateFormula_0 and Refresh_0 call both, and
 * CellChange_0 calls one of them when the edited column matches. Validation only colours the main
 * sheet tab from the warning level. Every public entry point logs and swallows its exceptions.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class Form04Circular89Handler
    {
        #region Bind dữ liệu tờ khai
        /// <summary>
        /// Writes both values unconditionally, so an empty or null settlement code still overwrites
        /// the cells. The code goes to BD_10 and the name to BE_10.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int[] cellName = GeneralFunctions.ArrayCellId("BD_10");
                int[] cellCode = GeneralFunctions.ArrayCellId("BE_10");
                sView.Cells[cellName[1], cellName[0]].Text = PeriodInfo.MaQuyetToan;
                sView.Cells[cellCode[1], cellCode[0]].Text = PeriodInfo.TenQuyetToan;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Khởi tạo dữ liệu
        //Tờ khai: Dữ liệu mặc định
        public void ClearData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Both summary copies are refreshed, so sheet 0 starts out consistent with its
                // source cells.
                capNhatLaiCt4_GtHD_Tk(winFpSpread);
                capNhatLaiCt4_DoanhThu_Tk(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Tính toán công thức
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The copies are static values, so they must be redone after an edit. A change in
                // the column of BI refreshes AB_32, a change in the column of BX refreshes AB_33,
                // and iRow is ignored.
                if (iCol == HTKKFile.ColumnLettersToIndex("BI")) capNhatLaiCt4_GtHD_Tk(winFpSpread);
                if (iCol == HTKKFile.ColumnLettersToIndex("BX")) capNhatLaiCt4_DoanhThu_Tk(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);

            }
        }
        public void UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                capNhatLaiCt4_GtHD_Tk(winFpSpread);
                capNhatLaiCt4_DoanhThu_Tk(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// actionType is not used. Every refresh recopies both summary cells.
        /// </summary>
        public void Refresh_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int actionType)
        {
            try
            {
                capNhatLaiCt4_GtHD_Tk(winFpSpread);
                capNhatLaiCt4_DoanhThu_Tk(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Logic kiểm tra dữ liệu khi nhấn nút Kiểm tra (chỉ bôi nền thông báo lỗi)

        /// <summary>
        /// Kiểm tra hợp lệ dữ liệu tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning">[mức lỗi tại Tab thứ k]</param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Both checks catch and log their own exceptions. false is returned only when
            // something outside them throws, such as getting the sheets; otherwise the result is
            // true.
            try
            {
                checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                checkPL4_1(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Colours tab 0 from levelWarning[0]: 2 gives pink, 1 gives yellow, and any other value or
        /// a missing key gives white.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //Mức cảnh báo của Sheet thứ [0]
                int warningTab0;
                levelWarning.TryGetValue(0, out warningTab0);
                if (warningTab0 == 2) // lỗi nghiêm trọng
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (warningTab0 == 1) // cảnh báo
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);

            }
        }
        private void checkPL4_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Cập nhật giá trị còn lại hàng hóa dịch vụ của tab Tờ khai
        /// </summary>
        public void capNhatLaiCt4_GtHD_Tk(FpSpread winFpSpread)
        {
            // Copies the value, not a formula, from the cell on AB_32's row at column
            // ColumnLettersToIndex("BD") - 1. The result goes stale after that source changes
            // until this method runs again.
            int[] cellIdTKGiaTriHangHoaDichVu = GeneralFunctions.ArrayCellId("AB_32");
            int startColIndex = HTKKFile.ColumnLettersToIndex("BD");
            var sv = winFpSpread.Sheets[0];
            sv.Cells[cellIdTKGiaTriHangHoaDichVu[1], cellIdTKGiaTriHangHoaDichVu[0]].Value = sv.Cells[cellIdTKGiaTriHangHoaDichVu[1], startColIndex - 1].Value;
        }

        /// <summary>
        /// Cập nhật doanh thu tính thuế của tab Tờ khai
        /// </summary>
        public void capNhatLaiCt4_DoanhThu_Tk(FpSpread winFpSpread)
        {
            // Works the same way on AB_33's row, using the same BD-based source column.
            int[] cellIdTKDoanhThutinhThue = GeneralFunctions.ArrayCellId("AB_33");
            int startColIndex = HTKKFile.ColumnLettersToIndex("BD");
            var sv = winFpSpread.Sheets[0];
            sv.Cells[cellIdTKDoanhThutinhThue[1], cellIdTKDoanhThutinhThue[0]].Value = sv.Cells[cellIdTKDoanhThutinhThue[1], startColIndex - 1].Value;
        }
        #endregion
    }
}
