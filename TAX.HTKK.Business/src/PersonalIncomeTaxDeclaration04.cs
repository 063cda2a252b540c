/*
 * Handles the main sheet of a personal income tax declaration in a FarPoint spreadsheet. An edit
 * on the row just below either of two amount cells writes that amount in words into a paired text
 * cell. The binding and validation methods do nothing beyond returning or logging.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public class PersonalIncomeTaxDeclaration04
    {
        #region Auto Bind Data
        /// <summary>
        /// Does nothing; its try block is empty.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Cell Change
        /// <summary>
        /// Both amounts are read on every call, whichever cell changed, and each is put into words
        /// only when iRow equals its cell's row index plus one.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // F_124 supplies the number written to AB_126, and F_130 the number written to
                // AB_132.
                int[] cellIdc89T = GeneralFunctions.ArrayCellId("F_124");
                int[] cellIdc89D = GeneralFunctions.ArrayCellId("AB_126");
                int[] cellIdMuc9 = GeneralFunctions.ArrayCellId("F_130");
                int[] cellIdMucG = GeneralFunctions.ArrayCellId("AB_132");
                SheetView sView = winFpSpread.Sheets[0];
                double value = Convert.ToDouble(sView.Cells[cellIdc89T[1], cellIdc89T[0]].Value);
                if (iRow == cellIdc89T[1] + 1)
                {
                    // The double is formatted with ToString before MoneyToText, so its text
                    // follows the current culture.
                    string sMoneyChu = MoneyHelpers.MoneyToText(value.ToString());
                    sView.Cells[cellIdc89D[1], cellIdc89D[0]].Value = sMoneyChu;
                }
                double value1 = Convert.ToDouble(sView.Cells[cellIdMuc9[1], cellIdMuc9[0]].Value);
                if (iRow == cellIdMuc9[1] + 1)
                {
                    string sMoneyChu = MoneyHelpers.MoneyToText(value1.ToString());
                    sView.Cells[cellIdMucG[1], cellIdMucG[0]].Value = sMoneyChu;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Kiểm tra dữ liệu bắt buộc và dữ liệu tiêu chí trên tờ khai
        /// <summary>
        /// Always returns true; no cell is checked.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                // Unlike the other handlers here, the error is logged and then rethrown to the
                // caller.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw;
            }
        }
        #endregion        
    }
}
