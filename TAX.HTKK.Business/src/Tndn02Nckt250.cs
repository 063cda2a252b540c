/*
 * Manages AW72 and AW73 on the first sheet, choosing AW73's formula according to which of two
 * optional further sheets the declaration holds. AutoBindData_0 sets AW72's lock from the stored
 * AW69 value and then picks AW73's formula. CellChange_0 redoes both after edits reported in
 * AW69's column at listed rows, zeroing AW72 whenever it locks it. CellChange_1 and CellChange_2
 * share the same body: with neither further sheet present they restore the locally computed AW73
 * formula, and otherwise they change nothing. The sheet at index 1 takes precedence over the one
 * at index 2. The handlers log exceptions and carry on, while isValidDuLieuTK recolours tabs and
 * rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class Tndn02Nckt250
    {
        /// <summary>
        /// Each address is a column letter, an underscore and a row number. The properties below
        /// parse it through GeneralFunctions.ArrayCellId on every access instead of keeping the
        /// result.
        /// </summary>
        string cellId_ct26 = "AW_62";
        string cellId_ct33 = "AW_69";
        string cellId_ct34 = "AW_72";
        string cellId_ct35 = "AW_73";

        //            [  AW     ,   62]
        private int[] CellId_ct26 { get { return GeneralFunctions.ArrayCellId(cellId_ct26); } }
        //            [  AW     ,   69]
        private int[] CellId_ct33 { get { return GeneralFunctions.ArrayCellId(cellId_ct33); } }
        //            [  AW     ,   72]
        private int[] CellId_ct34 { get { return GeneralFunctions.ArrayCellId(cellId_ct34); } }
        //            [  AW     ,   73]
        private int[] CellId_ct35 { get { return GeneralFunctions.ArrayCellId(cellId_ct35); } }


        #region Autobind
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region Sheet 1

                #region So Sheet 1
                HTKKCMCSheetInfo sh1 = ToKhaiInfo.SheetInfos[0];
                //Bo sung
                List<HTKKCMCCellInfo> lstStaticCells1 = sh1.StaticCells;
                // If no static cell matches AW69, AW72's lock is left unchanged. If several match,
                // only the first is used because of the break.
                foreach (HTKKCMCCellInfo staticCell in lstStaticCells1)
                {
                    // ColIndex and RowIndex are reduced by 1 before the comparison, so the parsed
                    // id's element 0 (column) and element 1 (row) are zero-based positions.
                    if (staticCell.CellTemplate.ColIndex - 1 == CellId_ct33[0] && staticCell.CellTemplate.RowIndex - 1 == CellId_ct33[1])
                    {
                        if (Convert.ToDouble(staticCell.Value) <= 0)
                            sView.Cells[CellId_ct34[1], CellId_ct34[0]].Locked = true;
                        else
                            sView.Cells[CellId_ct34[1], CellId_ct34[0]].Locked = false;
                        break;
                    }
                }

                //AW73: Tổng số thuế TNDN phải nộp
                HTKKCMCSheetInfo sh2 = ToKhaiInfo.SheetInfos[1];
                // Both sheet entries are read before the test. The AW72 lock above is already
                // applied, so a failure from here on does not undo it.
                HTKKCMCSheetInfo sh3 = ToKhaiInfo.SheetInfos[2];
                // Only when both further sheets are null is AW73 computed on this sheet. For
                // example, AW69 = 250,000 with AW72 = 22 gives 55000. AW69 = 333 with AW72 = 15
                // gives 49.95, which is rounded to 50. AW69 at or below 0 gives 0.
                if (sh2 == null && sh3 == null)
                {
                    sView.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = "IF(AW69<=0,0,IF(ROUND(AW69*AW72/100,0)<0,0,ROUND(AW69*AW72/100,0)))";
                }
                else
                {
                    // The order of these tests matters. When both sheets exist, BF73 wins, and
                    // BF82 is used only when the entry at index 1 is null.
                    if (sh2 != null) { sView.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = "BF73"; }
                    else if (sh3 != null) { sView.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = "BF82"; }
                }

                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindDataExtra(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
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

        #region Cell change
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The handler acts only when the first sheet is active, iCol minus 1 is AW69's
                // column, and iRow, unadjusted, is in this list.
                List<int> lstNonRequiredRows = new List<int>() { 61, 63, 64, 65, 66, 67, 68 };
                if (winFpSpread.ActiveSheetIndex == 0 &&
                    (iCol - 1) == CellId_ct33[0] && lstNonRequiredRows.Contains(Convert.ToInt32(iRow)))
                {
                    double value = Convert.ToDouble(winFpSpread.Sheets[0].Cells[CellId_ct33[1], CellId_ct33[0]].Value);
                    if (value <= 0)
                    {
                        // AW72 is zeroed before it is locked. Without this, a value typed earlier
                        // would stay in a cell the user can no longer change.
                        winFpSpread.Sheets[0].Cells[CellId_ct34[1], CellId_ct34[0]].Value = 0;
                        winFpSpread.Sheets[0].Cells[CellId_ct34[1], CellId_ct34[0]].Locked = true;
                    }
                    else
                        winFpSpread.Sheets[0].Cells[CellId_ct34[1], CellId_ct34[0]].Locked = false;
                }

                //AW73: Tổng số thuế TNDN phải nộp
                HTKKCMCSheetInfo sh2 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCSheetInfo sh3 = ToKhaiInfo.SheetInfos[2];
                // This list also contains 72. A report at that row in AW69's column re-chooses
                // AW73's formula but leaves AW72's lock alone.
                List<int> lstNonRequiredRows1 = new List<int>() { 61, 63, 64, 65, 66, 67, 68, 72 };
                if (winFpSpread.ActiveSheetIndex == 0 &&
                   (iCol - 1) == CellId_ct33[0] && lstNonRequiredRows1.Contains(Convert.ToInt32(iRow)))
                {
                    // The choice matches binding: both sheets null gives the computed formula, the
                    // sheet at index 1 gives BF73, and otherwise the sheet at index 2 gives BF82.
                    if (sh2 == null && sh3 == null)
                    { winFpSpread.Sheets[0].Cells[CellId_ct35[1], CellId_ct35[0]].Formula = "IF(AW69<=0,0,IF(ROUND(AW69*AW72/100,0)<0,0,ROUND(AW69*AW72/100,0)))"; }
                    else
                    {
                        if (sh2 != null)
                        {
                            winFpSpread.Sheets[0].Cells[CellId_ct35[1], CellId_ct35[0]].Formula = "BF73";
                        }
                        else if (sh3 != null)
                        {
                            winFpSpread.Sheets[0].Cells[CellId_ct35[1], CellId_ct35[0]].Formula = "BF82";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        
        //AW73: Tổng số thuế TNDN phải nộp
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // This handler does not look at iRow, iCol or the active sheet. Each call restores
                // the computed formula only when both further sheets are null; otherwise it leaves
                // AW73's formula as it is.
                HTKKCMCSheetInfo sh2 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCSheetInfo sh3 = ToKhaiInfo.SheetInfos[2];
                if (sh2 == null && sh3 == null)
                {
                    winFpSpread.Sheets[0].Cells[CellId_ct35[1], CellId_ct35[0]].Formula = "IF(AW69<=0,0,IF(ROUND(AW69*AW72/100,0)<0,0,ROUND(AW69*AW72/100,0)))";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The body is the same as CellChange_1, so either handler restores the computed
                // AW73 formula under the same condition.
                HTKKCMCSheetInfo sh2 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCSheetInfo sh3 = ToKhaiInfo.SheetInfos[2];
                if (sh2 == null && sh3 == null)
                {
                    winFpSpread.Sheets[0].Cells[CellId_ct35[1], CellId_ct35[0]].Formula = "IF(AW69<=0,0,IF(ROUND(AW69*AW72/100,0)<0,0,ROUND(AW69*AW72/100,0)))";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Check data
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iTabIndex;
                int iTabLevel;
                foreach (KeyValuePair<int, int> kvpTabLevel in levelWarning)
                {
                    iTabIndex = kvpTabLevel.Key;
                    iTabLevel = kvpTabLevel.Value;

                    // Level 2 sets pink outright; level 1 turns only a white tab yellow, and every
                    // other level resets to white.
                    if (iTabLevel == 2)
                        winFpSpread.TabStrip[iTabIndex].BackColor = Color.Pink;
                    else if (iTabLevel == 1 && winFpSpread.TabStrip[iTabIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[iTabIndex].BackColor = Color.Yellow;
                    else if (iTabLevel != 1)
                        winFpSpread.TabStrip[iTabIndex].BackColor = Color.White;
                }

                // The method returns true whenever the tab loop completes.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // The exception is rethrown after logging, so the caller, unlike with the handlers
                // above, sees the failure.
                throw ex;
            }
        }
        #endregion
    }
}
