/*
 * Manages two cells on the first sheet. AW72 is locked while AW69 is zero or less, and AW73 gets a
 * formula that depends on whether the declaration has a second sheet. AutoBindData_0 sets both
 * when the form is bound, and CellChange_0 sets them again after edits reported in AW69's column
 * at listed rows, zeroing AW72 when it locks it. CellChange_1 restores the computed AW73 formula
 * on every call while the second sheet is absent. With no second sheet, AW73 is computed from AW69
 * and AW72 on this sheet; with one, it copies BF73. The handlers log exceptions and carry on,
 * while isValidDuLieuTK recolours tabs and rethrows.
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
    //***** Thông tư 200 - Catch null vì chỉ có Thông tư 200 mới có Sheet này *****
    public class Tndn02Nckt239
    {
        /// <summary>
        /// Addresses are stored as a column letter plus an underscore and a row number. Each
        /// property below parses them again with GeneralFunctions.ArrayCellId on every read.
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
                foreach (HTKKCMCCellInfo staticCell in lstStaticCells1)
                {
                    // Template indices are one-based, which is why 1 is subtracted before
                    // comparing them with the parsed column and row. The break stops at the first
                    // match, so any later duplicate is ignored.
                    if (staticCell.CellTemplate.ColIndex - 1 == CellId_ct33[0] && staticCell.CellTemplate.RowIndex - 1 == CellId_ct33[1])
                    {
                        // A null value converts to 0 and locks AW72. Binding does not zero AW72
                        // the way CellChange_0 does.
                        if (Convert.ToDouble(staticCell.Value) <= 0)
                            sView.Cells[CellId_ct34[1], CellId_ct34[0]].Locked = true;
                        else
                            sView.Cells[CellId_ct34[1], CellId_ct34[0]].Locked = false;
                        break;
                    }
                }

                //AW73: Tổng số thuế TNDN phải nộp
                HTKKCMCSheetInfo sh2 = ToKhaiInfo.SheetInfos[1];
                // The lock step above runs first, so an exception in this formula step leaves
                // AW72's lock in place. A null entry at index 1 selects the formula computed on
                // this sheet.
                if (sh2 == null)
                {
                    // AW72 is divided by 100 and the product is rounded to a whole number. The
                    // result is 0 when AW69 is not positive or the product is negative. For
                    // example, AW69 = 1,000,000 with AW72 = 20 gives 200000, AW69 = 0 gives 0, and
                    // AW69 = 1,000,000 with AW72 = -5 gives -50000, which becomes 0.
                    sView.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = "IF(AW69<=0,0,IF(ROUND(AW69*AW72/100,0)<0,0,ROUND(AW69*AW72/100,0)))";
                }
                else
                {
                    // When the second sheet is present, AW73 simply mirrors BF73 on this sheet,
                    // replacing any formula the cell held before.
                    sView.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = "BF73";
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
                // The handler acts only when the first sheet is active, the column minus 1 equals
                // AW69's column, and iRow, taken as given, is listed here.
                List<int> lstNonRequiredRows = new List<int>() { 61, 63, 64, 65, 66, 67, 68 };
                if (winFpSpread.ActiveSheetIndex == 0 &&
                    (iCol - 1) == CellId_ct33[0] && lstNonRequiredRows.Contains(Convert.ToInt32(iRow)))
                {
                    double value = Convert.ToDouble(winFpSpread.Sheets[0].Cells[CellId_ct33[1], CellId_ct33[0]].Value);
                    if (value <= 0)
                    {
                        // AW72 is set to 0 before it is locked, so an earlier entry cannot remain
                        // in a cell the user can no longer edit.
                        winFpSpread.Sheets[0].Cells[CellId_ct34[1], CellId_ct34[0]].Value = 0;
                        winFpSpread.Sheets[0].Cells[CellId_ct34[1], CellId_ct34[0]].Locked = true;
                    }
                    else
                        winFpSpread.Sheets[0].Cells[CellId_ct34[1], CellId_ct34[0]].Locked = false;
                }

                //AW73: Tổng số thuế TNDN phải nộp
                HTKKCMCSheetInfo sh2 = ToKhaiInfo.SheetInfos[1];
                // This second list adds 72. A report at row 72 in AW69's column therefore
                // refreshes AW73's formula without touching AW72's lock, because the two blocks
                // are tested independently.
                List<int> lstNonRequiredRows1 = new List<int>() { 61, 63, 64, 65, 66, 67, 68, 72 };
                if (winFpSpread.ActiveSheetIndex == 0 &&
                   (iCol - 1) == CellId_ct33[0] && lstNonRequiredRows1.Contains(Convert.ToInt32(iRow)))
                {
                    // The formula choice uses the same sheet test as binding, so an edit restores
                    // whichever formula binding would have set.
                    if (sh2 == null)
                    { winFpSpread.Sheets[0].Cells[CellId_ct35[1], CellId_ct35[0]].Formula = "IF(AW69<=0,0,IF(ROUND(AW69*AW72/100,0)<0,0,ROUND(AW69*AW72/100,0)))"; }
                    else
                    { winFpSpread.Sheets[0].Cells[CellId_ct35[1], CellId_ct35[0]].Formula = "BF73"; }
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
                // This handler ignores iRow, iCol and the active sheet, so every call rewrites
                // AW73's computed formula while the second sheet is absent. When that sheet is
                // present, the existing formula, BF73 from binding, is left untouched.
                HTKKCMCSheetInfo sh2 = ToKhaiInfo.SheetInfos[1];
                if (sh2 == null)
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

                    // Level 2 sets the tab to pink outright. Level 1 turns only a white tab
                    // yellow, leaving a pink or yellow tab as it is. Every other level resets the
                    // tab to white.
                    if (iTabLevel == 2)
                        winFpSpread.TabStrip[iTabIndex].BackColor = Color.Pink;
                    else if (iTabLevel == 1 && winFpSpread.TabStrip[iTabIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[iTabIndex].BackColor = Color.Yellow;
                    else if (iTabLevel != 1)
                        winFpSpread.TabStrip[iTabIndex].BackColor = Color.White;
                }

                // The method returns true whenever the loop finishes; an empty dictionary
                // recolours nothing.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // The failure is logged and then rethrown, unlike in the handlers above, which
                // only log it.
                throw ex;
            }
        }
        #endregion
    }
}
