/*
 * Handles another declaration sheet. It maps ct21 to ct34 to column U, rows 38 to 51, and colours
 * the spreadsheet tabs during validation. isValidDuLieuTK first runs Validate, then reads tab 0's
 * colour to decide the result, and only after that applies the caller's per-tab warning levels.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Business;
using FarPoint.Win.Spread;
using System.Reflection;
using FarPoint.Win.Spread.CellType;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public class PersonalIncomeTaxForm05
    {

        /// <summary>
        /// Vung modify
        /// </summary>
        #region Khai báo cell
        private static string cellId_ct21 = "U_38";
        /// <summary>
        /// Cell ids are written as a column letter and a row number, joined by an underscore.
        /// </summary>
        private static string cellId_ct22 = "U_39";
        private static string cellId_ct23 = "U_40";
        private static string cellId_ct24 = "U_41";
        private static string cellId_ct25 = "U_42";
        private static string cellId_ct27 = "U_44";
        private static string cellId_ct28 = "U_45";
        private static string cellId_ct29 = "U_46";
        private static string cellId_ct30 = "U_47";
        private static string cellId_ct31 = "U_48";
        private static string cellId_ct32 = "U_49";
        private static string cellId_ct33 = "U_50";
        private static string cellId_ct34 = "U_51";
        #endregion

        #region Khai báo CellId Array
        /// <summary>
        /// Each getter parses its id string again on every access; index 1 of the result is the row
        /// and index 0 is the column.
        /// </summary>
        private static int[] CellId_ct21
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct21); }
        }
        private static int[] CellId_ct22
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct22); }
        }
        private static int[] CellId_ct23
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct23); }
        }
        private static int[] CellId_ct24
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct24); }
        }
        private static int[] CellId_ct25
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct25); }
        }
        private static int[] CellId_ct27
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct27); }
        }
        private static int[] CellId_ct28
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct28); }
        }
        private static int[] CellId_ct29
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct29); }
        }
        private static int[] CellId_ct30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct30); }
        }
        private static int[] CellId_ct31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct31); }
        }
        private static int[] CellId_ct32
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct32); }
        }
        private static int[] CellId_ct33
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct33); }
        }
        private static int[] CellId_ct34
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct34); }
        }
        #endregion
        /// <summary>
        /// Hàm tự động hiển thị dữ liệu (khi mở file hoặc nhập dữ liệu )
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                
            }
            catch (Exception ex)
            {
                // Binding errors are logged and swallowed, so opening the sheet does not fail.
                // Validation instead logs the error and rethrows it.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }



        #region Hàm kiểm tra hợp lệ dũ liệu

        /// <summary>
        /// Hàm kiểm tra dữ liệu trước khi đưa ra tờ khai XML 
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                bool result = true;
                Validate(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                // The result depends only on tab 0 being pink at this point. The loop below can
                // turn tabs pink, but it does not change the value returned.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink) result = false;

                // Each key is a tab index. Level 2 always sets pink; level 1 sets yellow only over
                // a white tab, so a pink tab is never downgraded; any other level leaves the
                // colour as it is.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int key = item.Key;
                    int level = item.Value;
                    if (level == 2)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                }

                return result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Rethrowing means a validation error reaches the caller instead of being reported
                // as a valid or invalid result.
                throw ex;
            }
        }
        private void Validate(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion
    }
}
