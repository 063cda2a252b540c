/*
 * Reacts only to edits. When one of five listed input cells on the first sheet changes,
 * CellChange_0 copies the value of cell AO_161 into cell P_161. Loading does nothing, Validate_0
 * is empty, and isValidDuLieuTK returns true without calling it, so no cell on this sheet is ever
 * marked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    public class Sddnn03Nckt250
    {
        #region Fuction logic code
        #region Load Data
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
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

        #region Cell changevalue
        /// <summary>
        /// iRow and iCol are one-based here: each is compared with the id's index plus 1. Column
        /// and row are matched independently, so any listed column paired with any listed row
        /// triggers the copy, not only the five exact cells.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int[] thuong_kho_do_day = GeneralFunctions.ArrayCellId("P_149");
                int[] thuong_cot_du_du1 = GeneralFunctions.ArrayCellId("P_151");
                int[] thuong_cot_du_du2 = GeneralFunctions.ArrayCellId("P_153");
                int[] thuong_cot_du_du3 = GeneralFunctions.ArrayCellId("P_155");
                int[] thuong_cot_du_khonglltt = GeneralFunctions.ArrayCellId("P_159");
                int[] tongTien = GeneralFunctions.ArrayCellId("P_161");
                int[] diaChi = GeneralFunctions.ArrayCellId("AO_161");

                if ((iCol == thuong_kho_do_day[0] + 1 || iCol == thuong_cot_du_du1[0] + 1 || iCol == thuong_cot_du_du2[0] + 1 || iCol == thuong_cot_du_du3[0] + 1 || iCol == thuong_cot_du_khonglltt[0] + 1) && (iRow == thuong_kho_do_day[1] + 1 || iRow == thuong_cot_du_du1[1] + 1 || iRow == thuong_cot_du_du2[1] + 1 || iRow == thuong_cot_du_du3[1] + 1 || iRow == thuong_cot_du_khonglltt[1] + 1))
                {
                    // The target takes the source cell's current value; nothing is computed from
                    // the edited cells themselves.
                    sView.Cells[tongTien[1], tongTien[0]].Value = sView.Cells[diaChi[1], diaChi[0]].Value;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }


        }
        #endregion

        #region Validate Data
        /// <summary>
        /// Returns true without running Validate_0, so this sheet never blocks saving or marks
        /// anything.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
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
        #endregion

    }
}
