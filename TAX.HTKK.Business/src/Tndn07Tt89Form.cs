/*
 * Checks the rows of the table on sheet 0 of a spreadsheet declaration form and opens an Excel
 * list template on request. CellChange_0 copies a value between columns of one table row,
 * Validate_0 clears and re-marks per-row errors and then colors the first tab, and isValidDuLieuTK
 * wraps Validate_0 for the caller. ButtonClick_0 sends one button cell to ShowBangKe. The class
 * keeps no state between calls; all data comes in through the ToKhaiInfo model and the FpSpread
 * control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Control;
using System.Drawing;
using System.Diagnostics;
using System.IO;
namespace TAX.HTKK.Business
{
    #region 07/TNDN

    #region Nghị Định 132

    public class Tndn07Tt89Form
    {
        /// <summary>
        /// Severity codes compared with levelWarning values; a larger value is worse, and 0, which
        /// has no member, means no problem.
        /// </summary>
        private enum EValidateResult
        {
            WARNING = 1,
            ERROR = 2
        }

        public void AutoBindData_0(
       SheetView sView,
       HTKKCMCToKhaiInfo ToKhaiInfo,
       HTKKCMCTTinChungInfo TTinChung,
       HTKKPeriodInfo PeriodInfo)
        {
            try
            {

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
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // The helper's column numbers are used as 1-based here: every Cells access below
                // subtracts 1 from both column and row.
                int colTrigger = HTKKFile.ColumnLettersToIndex("AI");
                int colTarget = HTKKFile.ColumnLettersToIndex("AN");
                int colSource = HTKKFile.ColumnLettersToIndex("BH");
                int start = tableInfo.Location.DataLocationTemplateRowStart;
                // end is exclusive, so with a template start of 10 and 3 stored rows, iRow 10, 11
                // and 12 qualify while 13 is ignored.
                int end = start + tableInfo.RowsValues.Count;
                if (iRow >= start && iRow < end)
                {
                    if (iCol == colTrigger)
                    {
                        // An edit in column AI of a table row copies that row's current BH value
                        // into AN; edits in other columns or outside the table change nothing.
                        _sheet.Cells[(int)iRow - 1, colTarget - 1].Value = _sheet.Cells[(int)iRow - 1, colSource - 1].Value;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Returns true once Validate_0 returns; Validate_0 logs its own failures, so the result
        /// shows only in the tab color and the cell marks.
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
                PeriodInfo, levelWarning);

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// A failure anywhere is logged and ends the pass before the tab color is set.
        /// </summary>
        public void Validate_0(
            FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView _sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int currentLevelWarning = 0;
                // The run starts from the level already recorded for sheet 0, or 0 if there is
                // none; rows can only raise it to ERROR, so a stored WARNING with no row errors
                // still ends Yellow.
                levelWarning.TryGetValue(0, out currentLevelWarning);
                string msgMK1 = HTKKFile.GetMessage(_sheet, GeneralFunctions.ArrayCellId("E_22"));
                string msgMK2 = HTKKFile.GetMessage(_sheet, GeneralFunctions.ArrayCellId("E_23"));
                string msgMK3 = HTKKFile.GetMessage(_sheet, GeneralFunctions.ArrayCellId("E_24"));
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int dataTemplateRow1 = tableInfo.Location.DataLocationTemplateRowStart;
                List<HTKKCMCRowValue> rowListInfos = tableInfo.RowsValues;
                List<HTKKCMCTableCellInfo> cellOfRowInfos = tableInfo.RowsInfo.Cells;
                int col1 = HTKKFile.ColumnLettersToIndex("E");
                int col2 = HTKKFile.ColumnLettersToIndex("I");
                int col4 = HTKKFile.ColumnLettersToIndex("Q");
                int col9 = HTKKFile.ColumnLettersToIndex("AA");

                int start1 = tableInfo.Location.DataLocationTemplateRowStart;
                for (int row = 0; row < tableInfo.RowsValues.Count; row++)
                {
                    HTKKCMCRowValue rowInfo = rowListInfos[row];
                    // Trims each stored row in place to the template's cell count; a shorter row
                    // makes GetRange throw, and the catch ends the whole pass.
                    rowInfo.RowValue = rowInfo.RowValue.GetRange(0, cellOfRowInfos.Count);
                    var dataRows = rowInfo.RowValue.Take(tableInfo.RowsInfo.Cells.Count).ToList();
                    // Rows the helper reports as holding no new data are skipped before any marks
                    // are removed, so they keep whatever marks they already carry.
                    if (!GeneralFunctions.checkHaveNewDataOfTable(tableInfo.RowsInfo, rowInfo.RowValue))
                    {
                        continue;
                    }
                    var value1 = rowListInfos[row].RowValue[0];
                    var value2 = rowListInfos[row].RowValue[1];
                    var value3 = rowListInfos[row].RowValue[2];
                    var value4 = rowListInfos[row].RowValue[3];

                    // Old marks on the four checked cells are cleared first, so a value fixed
                    // since the last run no longer shows pink.
                    HTKKFile.RemoveValidate(_sheet, start1 + row - 1, col2 - 1);
                    HTKKFile.RemoveValidate(_sheet, start1 + row - 1, col4 - 1);
                    HTKKFile.RemoveValidate(_sheet, start1 + row - 1, col1 - 1);
                    HTKKFile.RemoveValidate(_sheet, start1 + row - 1, col9 - 1);

                    // An empty second value is an error only when the fourth value is "VN"; the
                    // E_22 message then goes on column I.
                    if (string.IsNullOrEmpty(value2))
                    {
                        if (ConvertHelpers.ToStringOrDefault(value4,"") =="VN")
                        {
                            HTKKFile.SetNodeBackGroundPink(_sheet, start1 + row - 1, col2 - 1, msgMK1);
                            currentLevelWarning = (int)EValidateResult.ERROR;
                        }
                    }
                    else
                    {
                        // When the second value is present it must pass CheckMaSoThue (otherwise
                        // E_23 on I), and the third value must be filled (otherwise E_22 on Q);
                        // both checks run, so one row can get two marks.
                        if (!ValidateBase.CheckMaSoThue(value2))
                        {
                            HTKKFile.SetNodeBackGroundPink(_sheet, start1 + row - 1, col2 - 1, msgMK2);
                            currentLevelWarning = (int)EValidateResult.ERROR;
                        }
                        if (string.IsNullOrEmpty(value3))
                        {
                            HTKKFile.SetNodeBackGroundPink(_sheet, start1 + row - 1, col4 - 1, msgMK1);
                            currentLevelWarning = (int)EValidateResult.ERROR;
                        }
                    }

                    if (rowListInfos.Where(x => x.RowValue[0] == value1 && x.RowValue[1] == value2 && x.RowValue[3] == value4).Count() > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(_sheet, start1 + row - 1, col2 - 1, msgMK3);
                        HTKKFile.SetNodeBackGroundPink(_sheet, start1 + row - 1, col1 - 1, msgMK3);
                        HTKKFile.SetNodeBackGroundPink(_sheet, start1 + row - 1, col9 - 1, msgMK3);
                        currentLevelWarning = (int)EValidateResult.ERROR;
                    }

                }

                // ERROR beats WARNING; with neither, the tab is reset to White, which clears pink
                // left by an earlier run.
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

        #region  button

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
        int idxRow, int idxCol)
        {
            try
            {
                // Only the cell at row index 8, column index 1 acts as a button.
                if (idxRow == 8 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_07_TNDN_TT89.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies the named template from the excel folder under HTKKConfig.INTERFACE_TEMPLATES
        /// into the temp folder, overwriting any earlier copy, and opens that copy with its
        /// associated program, so edits go to the copy. Any copy or launch failure is logged and
        /// shown through frmMessage with code 0433 and is not rethrown.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string sFileExcelTemp = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, sFileExcelTemp, true);
                Process.Start(sFileExcelTemp);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage frmMsg = new frmMessage("0433", "3", "", "Thông báo");
                frmMsg.ShowDialog();
            }
        }

        #endregion
    }
    #endregion  Nghị Định 132
    #endregion

}
