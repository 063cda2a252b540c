using System;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public class BctcQd16Nckt200
    {
        /// <summary>
        /// Check logic thời gian trên toàn tờ khai
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            // With an empty try block the period check always passes for this form.
            bool flag = true;
            try
            {
              
            }
            catch (Exception ex)
            {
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
                    // The user's answer to message 0314 decides whether the conflict is accepted.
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


    }
}
