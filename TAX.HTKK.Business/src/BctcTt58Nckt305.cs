/*
 * Drives a two-sheet FarPoint Spread form. A click on the cell with id D_17 on either sheet reads
 * that cell's custom value as a boolean and passes it to getSoKyTruoc. When the value is true and
 * a matching prior-year data file exists, getSoKyTruoc copies that file's values into the sheet;
 * otherwise it zeroes the input column. getPathDataFileOld builds the file's path from the tax
 * code, the sheet's data file name and the current period shifted back one year. Validation marks
 * tab 0 pink when sheet 1 is hidden, then recolours tabs from a caller-supplied warning map using
 * one rule throughout: 2 means pink, 1 means yellow only over white, and 0 means white.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class BctcTt58Nckt305
    {
        private HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();

        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            bool result = true;
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                result = false;
            }
            return result;
        }

        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread)
        {
            bool result = true;
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                result = false;
            }
            return result;
        }

        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                // ArrayCellId gives the column at [0] and the row at [1]. These are compared
                // directly with the clicked idxCol and idxRow, while GetValueCustom receives them
                // plus one, in row then column order.
                int[] cell = GeneralFunctions.ArrayCellId("D_17");
                // Convert.ToBoolean below accepts only "True" or "False" text, ignoring case, and
                // returns false for null. Any other text throws FormatException, which the catch
                // logs and rethrows.
                string valueCustom = GeneralFunctions.GetValueCustom(sheetView, cell[1] + 1, cell[0] + 1, "2");
                if (idxCol == cell[0] && idxRow == cell[1])
                {
                    // When ticked, the prior-year values go into columns W and AC. When unticked,
                    // or when no old file exists, W is set to 0 on every row that has a template
                    // cell in column R, and AC is left as it was.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, isReadDataFile: false, Convert.ToBoolean(valueCustom), callIsCheck: true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                // Same flow as ButtonClick_0 but on sheet 1, so getSoKyTruoc receives sheet index
                // 1 and works on columns J, K and M instead.
                SheetView sheetView = winFpSpread.Sheets[1];
                int[] cell = GeneralFunctions.ArrayCellId("D_17");
                string valueCustom = GeneralFunctions.GetValueCustom(sheetView, cell[1] + 1, cell[0] + 1, "2");
                if (idxCol == cell[0] && idxRow == cell[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, isReadDataFile: false, Convert.ToBoolean(valueCustom), callIsCheck: true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Each sheet is validated only when its SheetInfos entry exists. Validate_0 sets
                // tab 0's colour before the levelWarning loop runs, so a key 0 entry there can
                // change it again; for example, level 0 turns a tab that Validate_0 made pink back
                // to white.
                if (ToKhaiInfo.SheetInfos[0] != null)
                {
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                }
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                }
                // levelWarning maps a tab index to a level. Level 2 forces pink, and level 1 turns
                // only a white tab yellow, so a pink tab is never downgraded. Level 0 resets the
                // tab to white, and any other value leaves it unchanged.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int key = item.Key;
                    int value = item.Value;
                    // Skips tabs that already show the colour their level asks for.
                    if ((value == 2 && winFpSpread.TabStrip[key].BackColor == System.Drawing.Color.Pink) || (value == 1 && winFpSpread.TabStrip[key].BackColor == System.Drawing.Color.Yellow))
                    {
                        continue;
                    }
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor != System.Drawing.Color.Pink)
                    {
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Pink;
                    }
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == System.Drawing.Color.White)
                    {
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Yellow;
                    }
                    else if (value == 0)
                    {
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int tabIndex = 0;
                SheetView sheetView = winFpSpread.Sheets[0];
                int warningLevel = 0;
                // A hidden sheet 1 is the only condition checked here and raises level 2.
                // Otherwise the level stays 0 and tab 0 is set white, which clears any earlier
                // pink.
                if (!winFpSpread.Sheets[1].Visible)
                {
                    // Layout is resumed and every process named ProgressIndicatorTest is ended
                    // before ShowDialog blocks on message 0484.
                    winFpSpread.ResumeLayout();
                    System.Diagnostics.Process[] processesByName = System.Diagnostics.Process.GetProcessesByName("ProgressIndicatorTest");
                    foreach (System.Diagnostics.Process process in processesByName)
                    {
                        process.Kill();
                    }
                    new frmMessage("0484", "3", "3", "Thông báo").ShowDialog();
                    warningLevel = 2;
                }
                // Returns early when tab 0 already carries the colour for its level, leaving it
                // untouched.
                if ((warningLevel == 2 && winFpSpread.TabStrip[tabIndex].BackColor == System.Drawing.Color.Pink) || (warningLevel == 1 && winFpSpread.TabStrip[tabIndex].BackColor == System.Drawing.Color.Yellow))
                {
                    return;
                }
                if (warningLevel == 2 && winFpSpread.TabStrip[tabIndex].BackColor != System.Drawing.Color.Pink)
                {
                    winFpSpread.TabStrip[tabIndex].BackColor = System.Drawing.Color.Pink;
                }
                else if (warningLevel == 1 && winFpSpread.TabStrip[tabIndex].BackColor == System.Drawing.Color.White)
                {
                    winFpSpread.TabStrip[tabIndex].BackColor = System.Drawing.Color.Yellow;
                }
                else if (warningLevel == 0)
                {
                    winFpSpread.TabStrip[tabIndex].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies the prior year's values into this sheet, or clears them. sourceColumn is the source
        /// column in the old file. referenceColumn always receives the copied value. inputColumn receives it only
        /// when the call is not a data-file read. The column letters are per sheet: R/W/AC for
        /// sheet 0 and J/K/M for sheet 1. Exceptions are logged and swallowed here, unlike the
        /// public handlers.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                // The list holds one path, or none when getPathDataFileOld failed. Indexing an
                // empty list throws, and the catch below logs it, leaving the sheet unchanged.
                List<string> pathDataFileOld = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string oldDataFilePath = pathDataFileOld[0];
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int sourceColumn = 0;
                int inputColumn = 0;
                int referenceColumn = 0;
                // Sheet indexes other than 0 and 1 leave all three columns at 0.
                if (sheetIndex == 0)
                {
                    sourceColumn = HTKKFile.ColumnLettersToIndex("R");
                    inputColumn = HTKKFile.ColumnLettersToIndex("W");
                    referenceColumn = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    sourceColumn = HTKKFile.ColumnLettersToIndex("J");
                    inputColumn = HTKKFile.ColumnLettersToIndex("K");
                    referenceColumn = HTKKFile.ColumnLettersToIndex("M");
                }
                // Copying needs both an existing old file and a true isCheckLayDl. If either is
                // missing, the zeroing branch runs instead.
                if (File.Exists(oldDataFilePath) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo oldSheetInfo = new HTKKCMCSheetInfo();
                    oldSheetInfo.GetDetailSheetInfo(oldDataFilePath);
                    // Iteration starts at index 1, so StaticCells[0] is never copied. Only
                    // template cells in the source column are used, and each value lands in the
                    // same row number in this sheet after ConvertToDouble. The -1 turns the
                    // template's row and column numbers into the zero-based indexes of the Cells
                    // indexer.
                    for (int i = 1; i < oldSheetInfo.StaticCells.Count; i++)
                    {
                        if (oldSheetInfo.StaticCells[i].CellTemplate.ColIndex == sourceColumn)
                        {
                            sheetView.Cells[oldSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, referenceColumn - 1].Value = ConvertHelpers.ConvertToDouble(oldSheetInfo.StaticCells[i].Value);
                            // During a data-file read only the reference column is filled, so
                            // values already loaded into the input column are kept.
                            if (!isReadDataFile)
                            {
                                sheetView.Cells[oldSheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, inputColumn - 1].Value = ConvertHelpers.ConvertToDouble(oldSheetInfo.StaticCells[i].Value);
                            }
                        }
                    }
                }
                else
                {
                    // Rows come from this sheet's own templates. Only the input column is reset to
                    // 0, never the reference column, and nothing is written during a data-file
                    // read.
                    for (int j = 1; j < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; j++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.ColIndex == sourceColumn && !isReadDataFile)
                        {
                            sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.RowIndex - 1, inputColumn - 1].Value = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here. A failure midway leaves the sheet partly written,
                // and the click handlers still return normally.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns a one-element list holding the prior-year data file path, or an empty list if
        /// building the path threw.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> list = new List<string>();
            try
            {
                // The base path joins DATAFILES, the tax code (mst) and the sheet's DataFile name
                // with backslashes.
                string dataFilePath = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string fromDate = "";
                string toDate = "";
                // If either period date is missing, the bare base path is returned with no year,
                // date or version suffix.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    list.Add(dataFilePath);
                    return list;
                }
                // Dates are split on '/' into day, month and year text. Day and month are kept as
                // written, leading zeros included, and only the year is parsed and reduced by one,
                // so dd/MM/yyyy becomes ddMM followed by yyyy - 1. A date with fewer than three
                // parts throws, which leaves the list empty.
                string fromDay = PeriodInfo.TuNgay.Split('/')[0];
                string fromMonth = PeriodInfo.TuNgay.Split('/')[1];
                fromDate = fromDay + fromMonth + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2]) - 1);
                string toDay = PeriodInfo.DenNgay.Split('/')[0];
                string toMonth = PeriodInfo.DenNgay.Split('/')[1];
                toDate = toDay + toMonth + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2]) - 1);
                // The name appends _(Nam - 1)_fromDate_toDate_, then VersionXML with dots and
                // underscores removed, then .xml; for example, version 1.2_3 becomes 123.
                dataFilePath = dataFilePath + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam) - 1) + "_" + fromDate + "_" + toDate + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                list.Add(dataFilePath);
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so callers get an empty list.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
            return list;
        }
    }
}
