/*
 * Handles the events of a form whose main sheet shows a money amount in words. CellChange_0 reads
 * the value at cell id BF_33, converts it with MoneyHelpers.MoneyToText and writes the text at
 * cell id S_33. isValidDuLieuTK first calls checkTKChinh, which colours the first sheet tab, and
 * then reads that colour back, with Pink meaning invalid. The binding, formula, button, import and
 * ShowBangKe hooks have empty bodies, so only their error handling can run.
 */
using System;
using System.Drawing;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using System.Collections.Generic;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Tờ khai Nhà cung cấp nước ngoài T3/TT80
    /// </summary>
    public class Nccnn03Nckt250
    {
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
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
        /// Hàm xử lý sự kiện click button trên tờ khai chính
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // This empty hook rethrows after logging, while the binding, formula and import
                // hooks only log.
                throw ex;
            }
        }

        private void ShowBangKe(string sFileName)
        {
            try
            {
                                
            }
            catch (Exception ex)
            {
                // On failure the error is logged and a modal frmMessage dialog is shown with the
                // arguments below; nothing is rethrown.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Runs on every cell change, whatever iRow and iCol are, so the text at S_33 is recomputed
        /// each time. ArrayCellId's result is used as column at index 0 and row at index 1, because
        /// the Cells indexer takes the row first.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string money = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "BF_33");
                int[] viTriCell = GeneralFunctions.ArrayCellId("S_33");
                string valueMonToText = MoneyHelpers.MoneyToText(money);
                winFpSpread.Sheets[0].Cells[viTriCell[1], viTriCell[0]].Text = valueMonToText;
            } catch (Exception ex)
            {
                // The error is rethrown after logging, so a failing read or conversion reaches the
                // caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {

            // checkTKChinh must run first, because the result is read from the tab colour it sets
            // rather than returned.
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            if (winFpSpread.TabStrip[0].BackColor == Color.Pink) return false;
            else return true;
        }

        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // With nLevel at 0 the last branch runs and the tab is set to White, so
                // isValidDuLieuTK returns true. A level of 2 would give Pink and a false result,
                // and a level of 1 would give Yellow and still a true result.
                int nLevel = 0;

                if (nLevel == 2) sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (nLevel == 1) sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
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
