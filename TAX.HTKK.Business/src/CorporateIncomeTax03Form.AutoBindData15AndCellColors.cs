/*
 * Fills one late-payment figure into a FarPoint sheet and maps a fiscal-year start day to a
 * quarter-end date string in the following year. AutoBindData_15 reads the period info and writes
 * to the sheet, while getDenNgayNC is a pure string mapping. Two shared static colours are kept
 * for locked and editable cells.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using FarPoint.Win;

namespace TAX.HTKK.Business
{
    public partial class CorporateIncomeTax03Form
    {
        /// <summary>
        /// Acts only when a supplementary-declaration date is present, writing the late-payment day
        /// count to row 4, one column left of the index returned for "BD". Any exception is logged
        /// and swallowed, so the caller is not told of a failure.
        /// </summary>
        public void AutoBindData_15(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int startRow, col2;
                if (PeriodInfo.NgayLapKHBS != "")
                {
                    startRow = 4;
                    col2 = HTKKFile.ColumnLettersToIndex("BD") - 1;
                    double iSoNgayNopCham = 0;
                    iSoNgayNopCham = GeneralFunctions.SoNgayNopCham(PeriodInfo, null);
                    sView.Cells[startRow, col2].Value = iSoNgayNopCham;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only four start days are recognised; any other value, including a differently formatted
        /// one, returns an empty string. For example, "01/04" with 2023 gives "30/06/2024".
        /// </summary>
        private string getDenNgayNC(string ngayBdNamTc, int iNam)
        {
            string dayRet = "";
            try
            {
                if (ngayBdNamTc.Equals("01/01"))
                {
                    dayRet = "31/03/" + ConvertHelpers.ConvertToString(iNam + 1);
                }
                else
                    if (ngayBdNamTc.Equals("01/04"))
                    {
                        dayRet = "30/06/" + ConvertHelpers.ConvertToString(iNam + 1);
                    }
                    else
                        if (ngayBdNamTc.Equals("01/07"))
                        {
                            dayRet = "30/09/" + ConvertHelpers.ConvertToString(iNam + 1);
                        }
                        else
                            if (ngayBdNamTc.Equals("01/10"))
                            {
                                dayRet = "31/12/" + ConvertHelpers.ConvertToString(iNam + 1);
                            }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Unlike AutoBindData_15, the error is logged and rethrown to the caller.
                throw ex;
            }
            return dayRet;
        }

        /// <summary>
        /// Locked cells get opaque gray.
        /// </summary>
        private static System.Drawing.Color lockCellBackColor = System.Drawing.Color.FromArgb(255, 192, 192, 192);
        /// <summary>
        /// Alpha 0 makes editable cells fully transparent, so the sheet's own background shows
        /// through.
        /// </summary>
        private static System.Drawing.Color editableCellBackColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
    }
}
