/*
 * Supplies the bind, button-click, validate and cell-edit hooks for one form; each try block holds
 * no statements, so a call leaves the sheet and the info objects it is given unchanged.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class TncnHoTroInBiaNckt200
    {
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , HTKKHeaderInfo HeaderInfo)
        {
            // Exceptions here are swallowed without logging, unlike Validate_0 and CellEditchange_0,
            // which log through HTKKFile.Log.
            try
            {

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Takes the whole FpSpread rather than a SheetView, like CellEditchange_0, while
        /// AutoBindData_0 and Validate_0 receive a single sheet.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
            }
        }

        public void Validate_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , HTKKHeaderInfo HeaderInfo)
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
        /// The edited position arrives as long row and column indexes, not int.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
             
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
