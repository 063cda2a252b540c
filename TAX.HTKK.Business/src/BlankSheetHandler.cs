/*
 * Supplies the binding, cell-change and validity entry points for a sheet that needs no work of
 * its own. None of the three methods reads its arguments or changes the sheet, so adding logic
 * here starts from empty bodies.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Handler for a sheet with no binding, cell logic or validation; isValidDuLieuTK always
    /// reports valid.
    /// </summary>
    public class BlankSheetHandler
    {
        /// <summary>
        /// Leaves the sheet exactly as loaded; no period, header or general-information values are
        /// written into any cell.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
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
        /// iRow and iCol are ignored, so edits anywhere on this sheet cause no clearing, locking or
        /// mask changes.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
        /// Always true, so this sheet never blocks the declaration from being accepted.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
   
                // levelWarning is left untouched, so this sheet adds no entry that could raise a
                // warning level or colour its tab.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
    }
}
