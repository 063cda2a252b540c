/*
 * Part of Tndn03ViewNckt245. When PeriodInfo.NgayLapKHBS is set, AutoBindData_26 writes the value
 * from GeneralFunctions.SoNgayNopCham into a fixed cell. The file also holds two static colours
 * and a helper that maps a start day-month to an end date in the following year.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;


namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {
        public void AutoBindData_26(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Any value other than the empty string, null included, enables the write.
                if (PeriodInfo.NgayLapKHBS != "")
                {
                    // The target cell is at row index 4, in column BD reduced by one to a
                    // zero-based index.
                    var iRow = 4;
                    var iCol = HTKKFile.ColumnLettersToIndex("BD") - 1;
                    var ngayNopCham1_12 = 0.0;
                    // SoNgayNopCham is called with null as its second argument, and its result
                    // overwrites the initial 0.0.
                    ngayNopCham1_12 = GeneralFunctions.SoNgayNopCham(PeriodInfo, null);
                    sView.Cells[iRow, iCol].Value = ngayNopCham1_12;

                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// An opaque mid grey, and a fully transparent colour with alpha 0.
        /// </summary>
        private static Color lockCellBackColor = System.Drawing.Color.FromArgb(255, 192, 192, 192);
        private static Color editableCellBackColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);

        /// <summary>
        /// Maps 01/01, 01/04, 01/07 or 01/10 to the last day of the quarter that begins at that
        /// day-month, in year iNam+1. For example, 01/04 with iNam n gives 30/06/ followed by n+1.
        /// Any other input returns an empty string.
        /// </summary>
        private string getDenNgayNC(string ngayBdNamTc, int iNam)
        {
            string result = "";
            try
            {
                if (ngayBdNamTc.Equals("01/01"))
                    result = "31/03/" + ConvertHelpers.ConvertToString(iNam + 1);
                else if (ngayBdNamTc.Equals("01/04"))
                    result = "30/06/" + ConvertHelpers.ConvertToString(iNam + 1); ;
                if (ngayBdNamTc.Equals("01/07"))
                    result = "30/09/" + ConvertHelpers.ConvertToString(iNam + 1); ;
                if (ngayBdNamTc.Equals("01/10"))
                    result = "31/12/" + ConvertHelpers.ConvertToString(iNam + 1); ;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
            return result;

        }
    }
}
