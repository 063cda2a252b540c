using System;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using System.Reflection;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Business rules for this form's period checks; the main-sheet data check always reports
    /// invalid.
    /// </summary>
    public class BctcQd15Nckt200
    {
        /// <summary>
        /// Check logic thời gian trên toàn tờ khai
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            bool flag = true;
            try
            {
                // Any year after 2014 is refused before the future-year check runs, so for such
                // years message 0440 is shown, never 0063. int.Parse throws on a non-numeric year,
                // which the catch turns into false.
                if (int.Parse(PeriodInfo.Nam) > 2014)
                {
                    frmMessage f = new frmMessage("0440", "3", "", "Thông báo");
                    f.ShowDialog();
                    return false;
                }
                // Only reached for years up to 2014, so this rejects a year later than the clock's
                // year.
                if (int.Parse(PeriodInfo.Nam) > System.DateTime.Now.Year)
                {
                    frmMessage f = new frmMessage("0063", "3", "", "Thông báo");
                    f.ShowDialog();
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A parse failure or other error is logged and treated as a failed period check.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Check Logic Thời gian trên mỗi tờ Phụ lục
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <returns></returns>
        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread)
        {
            bool flag = true;
            try
            {
                //2.?(khi đánh dấu sửa, thêm hoặc thay thế) Nếu (D10=true và D11=true) thì báo lỗi D10_1 
                if ((bool)winFpSpread.Sheets[0].Cells[2, 0].Value == (bool)winFpSpread.Sheets[0].Cells[1, 0].Value
                    && (bool)winFpSpread.Sheets[0].Cells[1, 0].Value)
                {
                    frmMessage f = new frmMessage("0314", "2", "", "Thông báo");
                    f.ShowDialog();
                    // The result follows the user's answer to the dialog rather than plainly
                    // failing.
                    return f.Yes;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Kiểm tra chỉ tiêu bên tờ khai chính
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Always false, so any caller relying on this check treats the data as invalid.
            return false;
        }
    }
}
