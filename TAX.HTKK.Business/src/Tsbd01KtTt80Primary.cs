/*
 * Supplies the per-sheet hooks of a two-sheet declaration form: binding, cell-change and button
 * handlers, and validation. AutoBindData_0 keeps the declaration model and writes into cell AI_3
 * of sheet 0 a 0/1 flag that tells whether a second sheet model exists. isValidDuLieuTK first lets
 * Validate_0 and Validate_1 reset tabs 0 and 1. It then applies the caller's levelWarning map on
 * top and reports failure when either tab ends Pink.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using System.Drawing;
namespace TAX.HTKK.Business
{
    #region TSB/TT80

    #region Nghị Định 132

    public class Tsbd01KtTt80Primary
    {
        /// <summary>
        /// Severity codes compared with levelWarning values; any other value, including 0, counts
        /// as no problem.
        /// </summary>
        private enum EValidateResult
        {
            WARNING = 1,
            ERROR = 2
        }

        /// <summary>
        /// Cell position resolved once per instance; AutoBindData_0 uses element 1 as the row and
        /// element 0 as the column.
        /// </summary>
        int[] cellPhuLuc = GeneralFunctions.ArrayCellId("AI_3");
        /// <summary>
        /// Holds the model last passed to AutoBindData_0; it stays null until that call.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        public void AutoBindData_0(
            FpSpread winFpSpread,
        HTKKCMCToKhaiInfo ToKhaiInfo,
        HTKKCMCTTinChungInfo TTinChung,
        HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Writes 1 when the second sheet entry is non-null and 0 when it is null; if the
                // entry can't be read, the exception is logged and the cell keeps its value.
                sView.Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(
            FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            long iRow,
            long iCol)
        {
            try
            {
                SheetView _sheet = winFpSpread.Sheets[0];
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_1(
            FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            long iRow,
            long iCol)
        {
            try
            {
                SheetView _sheet = winFpSpread.Sheets[1];
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #region  button

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
        int idxRow, int idxCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        #endregion
        /// <summary>
        /// Order matters here. The validators first set tabs 0 and 1 from their own level, and only
        /// then does levelWarning adjust the tabs; in the reverse order the validators would
        /// overwrite the map's colors.
        /// </summary>
        public bool isValidDuLieuTK(
           FpSpread winFpSpread,
         HTKKCMCToKhaiInfo ToKhaiInfo,
         HTKKCMCTTinChungInfo TTinChung,
         HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(
                  winFpSpread,
                  ToKhaiInfo,
                  TTinChung,
                  PeriodInfo);

                Validate_1(
                    winFpSpread,
                    ToKhaiInfo,
                    TTinChung,
                    PeriodInfo);


                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    var sheetIndex = item.Key;
                    var level = item.Value;
                    // ERROR makes the tab Pink whatever color it had before.
                    if (level == (int)EValidateResult.ERROR)
                    {
                        if (winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                            winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    }
                    else if (level == (int)EValidateResult.WARNING)
                    {
                        // WARNING turns only a White tab Yellow, so it never lowers a Pink tab.
                        if (winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                            winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    }
                    else
                    {
                        // Any other level sets White, which also clears Pink set by a validator.
                        // Example: {0: 2, 1: 1} over two White tabs gives tab 0 Pink and tab 1
                        // Yellow, so the method returns false.
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                    }
                }

                // Only Pink fails the check; Yellow tabs still give true. A levelWarning key that
                // names no tab throws, and the catch also returns false.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Maps its local level to the color of tab 0: 2 gives Pink, 1 gives Yellow and anything
        /// else White.
        /// </summary>
        public void Validate_0(
           FpSpread winFpSpread,
           HTKKCMCToKhaiInfo ToKhaiInfo,
           HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView _sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                int currentLevelWarning = 0;

                if (currentLevelWarning == (int)EValidateResult.ERROR)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (currentLevelWarning == (int)EValidateResult.WARNING)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Uses the same color mapping as Validate_0, applied to tab 1 and sheet model 1.
        /// </summary>
        public void Validate_1(
          FpSpread winFpSpread,
          HTKKCMCToKhaiInfo ToKhaiInfo,
          HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Row indexes 12 and 14 are zero-based, so these read column E of the 13th and
                // 15th rows of whichever sheet is last.
                var mssuathem_value = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                var mssuathem_value1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                SheetView _sheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];

                int currentLevelWarning = 0;

                if (currentLevelWarning == (int)EValidateResult.ERROR)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (currentLevelWarning == (int)EValidateResult.WARNING)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
    #endregion  Nghị Định 132
    #endregion
}
