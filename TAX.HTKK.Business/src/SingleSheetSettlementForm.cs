/*
 * Handles a one-sheet settlement form. Binding stores the form info and writes MaHSDuAnDT from the
 * period info into cell I_11, and the cell-change handler does nothing. Validation reads the
 * current colour of tab 0 and then raises tab colours from the warning levels passed in.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class SingleSheetSettlementForm
    {

        #region Khai báo biến
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        /// <summary>
        /// This id is used as [column, row]: index 1 is the row and index 0 the column.
        /// </summary>
        int[] cellMst = GeneralFunctions.ArrayCellId("I_11");
        #endregion

        #region "Phương thức bind dữ liệu"
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                sView.Cells[cellMst[1], cellMst[0]].Value = PeriodInfo.MaHSDuAnDT;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Xử lý thay đổi trên từng sheet
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }
        #endregion

        #region Khoi tao du lieu
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // bRes is taken before the warning loop, so only a pink tab set before this call
                // makes it return false. Pink set by the loop itself does not change the result of
                // this call.
                bool bRes = true;
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink)
                    bRes = false;
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    var sheetIdx = item.Key;
                    var type = item.Value;
                    // Level 2 sets pink even over yellow or pink. Level 1 sets yellow only over
                    // white, so pink and yellow stay as they are.
                    if (type == 2)
                        winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Pink;
                    else if (type == 1)
                    {
                        if (winFpSpread.TabStrip[sheetIdx].BackColor == System.Drawing.Color.White)
                            winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Yellow;
                    }
                }
                return bRes;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the multi-sheet form, which returns false, this method logs the error and
                // then rethrows it to the caller.
                throw ex;
            }

        }
        #endregion

    }
}
