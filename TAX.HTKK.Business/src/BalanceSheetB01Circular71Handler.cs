/*
 * Keeps a multi-sheet FarPoint form in step with user input: a cell edit on sheet 3 recalculates a
 * derived column, and clicks on flag cells on sheets 0 to 3 either load prior-period values or
 * lock and unlock note cells. A prior-period load goes from a ButtonClick_N method to
 * GetSoKyTruoc, which asks getPathDataFileOld for a saved XML data file path and copies one column
 * of that file into a column of the current sheet, or zeroes that column when the file is absent
 * or the flag is cleared. Column indexes from ColumnLettersToIndex are treated as one-based, so
 * the code subtracts one before indexing Cells. Each method catches and logs its own exceptions,
 * so a failure can leave a sheet partly updated.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class BalanceSheetB01Circular71Handler
    {
        #region Cell Change

        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView_B01_DNDN_09 = winFpSpread.Sheets[3];
                HTKKCMCSheetInfo Ct_B01_DNDN_09_Info = ToKhaiInfo.SheetInfos[3];

                int colD = HTKKFile.ColumnLettersToIndex("J");
                int colE = HTKKFile.ColumnLettersToIndex("P");
                int colG = HTKKFile.ColumnLettersToIndex("S");
                int colF = HTKKFile.ColumnLettersToIndex("V");

                if (iCol == colD || iCol == colE || iCol == colG)
                {
                    sView_B01_DNDN_09.Cells[(int)iRow - 1, colF - 1].Value = Convert.ToDouble(sView_B01_DNDN_09.Cells[(int)iRow - 1, colD - 1].Value) + Convert.ToDouble(sView_B01_DNDN_09.Cells[(int)iRow - 1, colE - 1].Value) - Convert.ToDouble(sView_B01_DNDN_09.Cells[(int)iRow - 1, colG - 1].Value);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under the method name and not rethrown, so the caller
                // never sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion Cell Change

        #region Button Click

        /// <summary>
        /// Handles clicks on sheet 0. The values of D_22 and D_28 are read on every click, before
        /// the code checks which cell was clicked. ArrayCellId gives the column at [0] and the row
        /// at [1], matching idxCol and idxRow, while GetValueCustom is passed those indexes plus
        /// one. Convert.ToBoolean accepts "True" or "False" and returns false for a null string;
        /// any other text throws, and then the later steps are skipped.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                int indexSheet = 0;
                SheetView sView_B01_DNDN_09 = winFpSpread.Sheets[indexSheet];

                int[] D22 = GeneralFunctions.ArrayCellId("D_22");
                string value_D22 = GeneralFunctions.GetValueCustom(sView_B01_DNDN_09, D22[1] + 1, D22[0] + 1, "2");
                if (idxCol == D22[0] && idxRow == D22[1])
                {
                    // D_22 decides between copying the previous period's values from the file and
                    // zeroing the target column.
                    GetSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, indexSheet, Convert.ToBoolean(value_D22));
                }

                int[] D28 = GeneralFunctions.ArrayCellId("D_28");
                string value_D28 = GeneralFunctions.GetValueCustom(sView_B01_DNDN_09, D28[1] + 1, D28[0] + 1, "2");
                if (idxCol == D28[0] && idxRow == D28[1])
                {
                    // These row numbers are one-based and inclusive, matching what
                    // LockUnlockThuyetMinh expects; the excepted rows keep their current lock
                    // state.
                    List<int> exceptRows = new List<int>() { 61, 62, 63, 73 };
                    int startRow = 48;
                    int endRow = 77;
                    int col = HTKKFile.ColumnLettersToIndex("P") - 1;

                    // The flag is negated, so a checked D_28 unlocks column P for editing and an
                    // unchecked one locks it.
                    LockUnlockThuyetMinh(sView_B01_DNDN_09, col, startRow, endRow, exceptRows, !Convert.ToBoolean(value_D28));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets Locked to v for one column over the one-based, inclusive rows startRow to endRow,
        /// skipping any row listed in exceptRows. The loop index is zero-based, so row i + 1 is the
        /// one checked against the exceptions. For rows 48 to 77 with four exceptions, i runs from
        /// 47 to 76, and 26 of the 30 cells change.
        /// </summary>
        private void LockUnlockThuyetMinh(SheetView sView, int col, int startRow, int endRow, List<int> exceptRows, bool v)
        {
            for (int i = startRow - 1; i < endRow; i++)
            {
                if (exceptRows.Contains(i + 1)) continue;
                sView.Cells[i, col].Locked = v;
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                int indexSheet = 1;
                SheetView sView_B01_DNDN_09 = winFpSpread.Sheets[indexSheet];

                int[] D13 = GeneralFunctions.ArrayCellId("D_13");
                string value_D13 = GeneralFunctions.GetValueCustom(sView_B01_DNDN_09, D13[1] + 1, D13[0] + 1, "2");
                if (idxCol == D13[0] && idxRow == D13[1])
                {
                    GetSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, indexSheet, Convert.ToBoolean(value_D13));
                }

                int[] D15 = GeneralFunctions.ArrayCellId("D_15");
                string value_D15 = GeneralFunctions.GetValueCustom(sView_B01_DNDN_09, D15[1] + 1, D15[0] + 1, "2");
                if (idxCol == D15[0] && idxRow == D15[1])
                {
                    List<int> exceptRows = new List<int>() { 31, 40, 45, 46 };
                    int startRow = 25;
                    int endRow = 47;
                    int col = HTKKFile.ColumnLettersToIndex("I") - 1;

                    LockUnlockThuyetMinh(sView_B01_DNDN_09, col, startRow, endRow, exceptRows, !Convert.ToBoolean(value_D15));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet 2 has only the D_22 prior-period flag. GetSoKyTruoc gives this sheet two column
        /// pairs.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                int indexSheet = 2;
                SheetView sView_B01_DNDN_09 = winFpSpread.Sheets[indexSheet];

                int[] D22 = GeneralFunctions.ArrayCellId("D_22");
                string value_D22 = GeneralFunctions.GetValueCustom(sView_B01_DNDN_09, D22[1] + 1, D22[0] + 1, "2");
                if (idxCol == D22[0] && idxRow == D22[1])
                {
                    GetSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, indexSheet, Convert.ToBoolean(value_D22));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet 3 has only the D_22 prior-period flag, copying file column V into sheet column J.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                int indexSheet = 3;
                SheetView sView_B01_DNDN_09 = winFpSpread.Sheets[indexSheet];

                int[] D22 = GeneralFunctions.ArrayCellId("D_22");
                string value_D22 = GeneralFunctions.GetValueCustom(sView_B01_DNDN_09, D22[1] + 1, D22[0] + 1, "2");
                if (idxCol == D22[0] && idxRow == D22[1])
                {
                    GetSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, indexSheet, Convert.ToBoolean(value_D22));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion Button Click

        /// <summary>
        /// Fills the current-period column of a sheet from the previous period. Each sheet has its
        /// own pair of file column and target column: 0 uses R to W, 1 uses J to K, 2 uses V to J
        /// plus Y to M, and 3 uses V to J. A value from the file is written to the row number it
        /// has in the file, so the file's rows must line up with the sheet's rows. The columns use
        /// zero as the default, so a sheet index outside 0 to 3 matches no cells.
        /// </summary>
        private void GetSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheckLayDl)
        {
            try
            {
                List<string> listPathFileData = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                // When getPathDataFileOld fails before adding a path, the list is empty, and this
                // index throws into the catch below.
                string path = listPathFileData[0];

                SheetView sView = winFpSpread.Sheets[sheetIndex];

                int colFileData = 0;
                int colCurrent = 0;

                int _colFileData = 0;
                int _colCurrent = 0;

                if (sheetIndex == 0)
                {
                    colFileData = HTKKFile.ColumnLettersToIndex("R");
                    colCurrent = HTKKFile.ColumnLettersToIndex("W");
                }
                else if (sheetIndex == 1)
                {
                    colFileData = HTKKFile.ColumnLettersToIndex("J");
                    colCurrent = HTKKFile.ColumnLettersToIndex("K");
                }
                else if (sheetIndex == 2)
                {
                    colFileData = HTKKFile.ColumnLettersToIndex("V");
                    colCurrent = HTKKFile.ColumnLettersToIndex("J");

                    _colFileData = HTKKFile.ColumnLettersToIndex("Y");
                    _colCurrent = HTKKFile.ColumnLettersToIndex("M");
                }
                else if (sheetIndex == 3)
                {
                    colFileData = HTKKFile.ColumnLettersToIndex("V");
                    colCurrent = HTKKFile.ColumnLettersToIndex("J");
                }

                // The file is read only when it exists and the flag is set; in every other case
                // the target column is reset.
                if (File.Exists(path) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo syneVelSheet = new HTKKCMCSheetInfo();
                    syneVelSheet.GetDetailSheetInfo(path);

                    // The loop starts at 1, so StaticCells[0] is never copied.
                    for (int i = 1; i < syneVelSheet.StaticCells.Count; i++)
                    {
                        if (syneVelSheet.StaticCells[i].CellTemplate.ColIndex == colFileData)
                        {
                            sView.Cells[syneVelSheet.StaticCells[i].CellTemplate.RowIndex - 1, colCurrent - 1].Value = ConvertHelpers.ConvertToDouble(syneVelSheet.StaticCells[i].Value);
                        }
                    }

                    // For sheet 2, a second pass copies column Y into M, and also copies V into J
                    // again with the same values.
                    if (sheetIndex == 2)
                    {
                        for (int i = 1; i < syneVelSheet.StaticCells.Count; i++)
                        {
                            if (syneVelSheet.StaticCells[i].CellTemplate.ColIndex == colFileData)
                            {
                                sView.Cells[syneVelSheet.StaticCells[i].CellTemplate.RowIndex - 1, colCurrent - 1].Value = ConvertHelpers.ConvertToDouble(syneVelSheet.StaticCells[i].Value);
                            }

                            if (syneVelSheet.StaticCells[i].CellTemplate.ColIndex == _colFileData)
                            {
                                sView.Cells[syneVelSheet.StaticCells[i].CellTemplate.RowIndex - 1, _colCurrent - 1].Value = ConvertHelpers.ConvertToDouble(syneVelSheet.StaticCells[i].Value);
                            }
                        }
                    }
                }
                else
                {
                    // Without file data, the form's own template cells are used to find the rows
                    // in colFileData, and each matching row's target cell is set to zero.
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colFileData)
                        {
                            sView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colCurrent - 1].Value = 0;
                        }

                        // _colFileData stays 0 except on sheet 2, and this check keeps other
                        // sheets from matching it.
                        if (sheetIndex == 2 && ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == _colFileData)
                        {
                            sView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, _colCurrent - 1].Value = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds the previous period's data file path under DATAFILES, the taxpayer code folder
        /// and the sheet's DataFile name. When TuNgay or DenNgay is empty, the bare base path is
        /// returned with no suffix.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            var filePaths = new List<string>();
            try
            {
                string path
                    = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string NgayTruoc = "";
                string NgaySau = "";
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    filePaths.Add(path);
                    return filePaths;
                }

                // TuNgay is split on '/' as day/month/year; the day and month are kept and the
                // year is reduced by one, so a date dd/mm/Y becomes ddmm followed by Y - 1. If
                // there are fewer than three parts, an exception is thrown and caught below, and
                // the returned list stays empty.
                NgayTruoc = PeriodInfo.TuNgay.Split('/')[0] +
                            PeriodInfo.TuNgay.Split('/')[1] +
                            (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1);
                NgaySau = PeriodInfo.DenNgay.Split('/')[0] +
                            PeriodInfo.DenNgay.Split('/')[1] +
                            (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1);

                // Appends "_", Nam minus one, the two shifted dates and VersionXML with its dots
                // and underscores removed, then ".xml". For example, with Nam N and VersionXML
                // "1.2", the suffix is "_" + (N - 1) + "_" + NgayTruoc + "_" + NgaySau +
                // "_12.xml".
                path = path + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1) + "_" + NgayTruoc + "_" + NgaySau + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                filePaths.Add(path);
            }
            catch (Exception ex)
            {
                // The error is logged and whatever list has been built so far is returned.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return filePaths;
        }
    }
}
