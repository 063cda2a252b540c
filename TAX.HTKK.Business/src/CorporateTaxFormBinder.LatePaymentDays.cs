/*
 * Writes a late-payment day count into a fixed sheet cell, and turns a fiscal-year start day and
 * month into a deadline date string. AutoBindData_15 acts only when the period carries a
 * supplementary-declaration date. It gets the count from GeneralFunctions.SoNgayNopCham and logs
 * any failure without rethrowing. getDenNgayNC logs and rethrows instead.
 */
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using System;
using System.Reflection;
using System.Drawing;
using System.Xml.XPath;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxFormBinder
    {
        /// <summary>
        /// Opaque gray colour for locked cells.
        /// </summary>
        private static Color lockCellBackColor = Color.FromArgb(255, 192, 192, 192);
        /// <summary>
        /// Alpha 0 makes this colour fully transparent.
        /// </summary>
        private static Color editableCellBackColor = Color.FromArgb(0, 0, 0, 0);

        #region Số ngày nộp chậm

        /// <summary>
        /// Ghi số ngày nộp chậm vào ô BD5 khi có ngày lập khai bổ sung
        /// </summary>
        /// <param name="sView">sView sẽ xử lý</param>
        /// <param name="ToKhaiInfo">Tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Thông tin kỳ</param>
        /// <param name="HeaderInfo">Thông tin doanh nghiệp</param>
        public void AutoBindData_15(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // An empty supplementary-declaration date leaves the sheet untouched.
                if(PeriodInfo.NgayLapKHBS != "")
                {
                    // Zero-based row 4 is the fifth row, which matches BD5 in the summary.
                    var iRow = 4;
                    var iCol = HTKKFile.ColumnLettersToIndex("BD") - 1;

                    double intResult = 0;
                    // The second argument is passed as null. The count is taken from the period
                    // info alone.
                    intResult = GeneralFunctions.SoNgayNopCham(PeriodInfo, null);

                    sView.Cells[iRow, iCol].Value = intResult;
                }
            }
            catch (Exception ex)
            {

                // The exception is logged and swallowed, so the cell keeps its previous value.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Hàm chung để tính toán
        /// <summary>
        /// Maps the start of a quarter to the last day of that quarter in the following year. For
        /// example, "01/04" with 2023 gives "30/06/2024". Any other input returns "".
        /// </summary>
        private String getDenNgayNC(String ngayBdNamTc, Int32 iNam)
        {
            String dateResult = "";
            try
            {
                if (ngayBdNamTc.Equals("01/01"))
                {
                    dateResult = "31/03/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
                else if (ngayBdNamTc.Equals("01/04"))
                {
                    dateResult = "30/06/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
                else if (ngayBdNamTc.Equals("01/07"))
                {
                    dateResult = "30/09/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
                else if (ngayBdNamTc.Equals("01/10"))
                {
                    dateResult = "31/12/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

                // Unlike AutoBindData_15, this rethrows after logging.
                throw ex;
            }

            return dateResult;
        }
        #endregion

    }

}
