/*
 * Drives four sheets of a FarPoint spreadsheet form. One cell-change handler keeps column V of
 * sheet 3 equal to J plus P minus S. Four click handlers each read flag cells whose values convert
 * to booleans. A click on the sheet's designated flag (D_22 on sheets 0, 2 and 3, D_13 on sheet 1)
 * calls GetSoKyTruoc. That method gets an older data file path from getPathDataFileOld, built with
 * the year before PeriodInfo.Nam. It then either copies columns of that file's static cells into
 * the sheet or writes zeros there. On sheets 0 and 1 a second flag locks or unlocks a fixed block
 * of rows through LockUnlockThuyetMinh, and every method logs exceptions through HTKKFile.Log
 * instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using System.IO;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Has no fields, so each handler works only on the spreadsheet and info objects passed in, and
    /// the handlers can run in any order.
    /// </summary>
    public class BctcB01DnsdTt132Nckt297
    {
        #region - Event change Cells -

        /// <summary>
        /// Runs for edits on sheet 3. iRow and iCol use the same one-based numbering as the
        /// ColumnLettersToIndex results they are compared with, so both are reduced by 1 before
        /// indexing Cells.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[3];
                // ColumnLettersToIndex results are treated as one-based throughout this class:
                // they are compared directly with incoming column numbers but reduced by 1 for the
                // zero-based FarPoint Cells indexer.
                int colJ = HTKKFile.ColumnLettersToIndex("J");
                int colP = HTKKFile.ColumnLettersToIndex("P");
                int colS = HTKKFile.ColumnLettersToIndex("S");
                int colV = HTKKFile.ColumnLettersToIndex("V");
                // Edits to V itself or to any other column fall through, so V is refreshed only
                // when one of its three inputs changes.
                if (iCol == colJ || iCol == colP || iCol == colS)
                {
                    sView.Cells[(int)iRow - 1, colV - 1].Value = Convert.ToDouble(sView.Cells[(int)iRow - 1, colJ - 1].Value)
                        + Convert.ToDouble(sView.Cells[(int)iRow - 1, colP - 1].Value)
                        - Convert.ToDouble(sView.Cells[(int)iRow - 1, colS - 1].Value);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region - Button Click -

        /// <summary>
        /// Both flag values are read before checking which cell was clicked, so the lookups run on
        /// every click, and only the branch whose cell matches the click acts.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {

            try
            {
                int sheetIndex = 0;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                // Element 0 of the ArrayCellId result is matched against the clicked column and
                // element 1 against the clicked row; GetValueCustom receives both shifted up by
                // one, row first.
                int[] arrD_22IdCell = GeneralFunctions.ArrayCellId("D_22");
                var valueCheck = GeneralFunctions.GetValueCustom(sheet, arrD_22IdCell[1] + 1, arrD_22IdCell[0] + 1, "2");
                if (idxCol == arrD_22IdCell[0] && idxRow == arrD_22IdCell[1])
                {
                    // The flag's value decides the outcome: true copies from the older data file,
                    // false zeroes the target column.
                    GetSoKyTruoc(winFpSpread, ToKhaiInfo,
                 TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(valueCheck));
                }
                int[] arrD_28IdCell = GeneralFunctions.ArrayCellId("D_28");
                var valueCheckThuyetMinh = GeneralFunctions.GetValueCustom(sheet, arrD_28IdCell[1] + 1, arrD_28IdCell[0] + 1, "2");
                if (idxCol == arrD_28IdCell[0] && idxRow == arrD_28IdCell[1])
                {
                    // Column P is toggled over one-based rows 48 to 77, except the rows listed
                    // here, which keep their current lock state.
                    List<int> listException = new List<int> { 61, 62, 63, 73 };
                    int iStratIndexRow = 48;
                    int iEndIndexRow = 77;
                    int id_Col = HTKKFile.ColumnLettersToIndex("P") - 1;
                    // The flag is negated, so a true flag unlocks the rows for entry and a false
                    // one locks them.
                    LockUnlockThuyetMinh(sheet, id_Col, iStratIndexRow, iEndIndexRow, listException, !Convert.ToBoolean(valueCheckThuyetMinh));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// startRow, endRow and the numbers in exceptRows are all one-based and inclusive; the loop
        /// converts by starting at startRow - 1 and testing i + 1. Example for sheet 0: rows 48 to
        /// 77 are 30 rows, minus 4 exceptions, so 26 cells get Locked = v. A startRow above endRow
        /// changes nothing.
        /// </summary>
        private void LockUnlockThuyetMinh(SheetView sView, int col, int startRow, int endRow, List<int> exceptRows, bool v)
        {
            for (int i = startRow - 1; i < endRow; i++)
            {
                if (exceptRows.Contains(i + 1))
                    continue;
                sView.Cells[i, col].Locked = v;
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
           HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {

            try
            {
                int sheetIndex = 1;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int[] arrD_13IdCell = GeneralFunctions.ArrayCellId("D_13");
                var valueCheck = GeneralFunctions.GetValueCustom(sheet, arrD_13IdCell[1] + 1, arrD_13IdCell[0] + 1, "2");
                if (idxCol == arrD_13IdCell[0] && idxRow == arrD_13IdCell[1])
                {
                    GetSoKyTruoc(winFpSpread, ToKhaiInfo,
                 TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(valueCheck));
                }
                int[] arrD_15IdCell = GeneralFunctions.ArrayCellId("D_15");
                var valueCheckThuyetMinh = GeneralFunctions.GetValueCustom(sheet, arrD_15IdCell[1] + 1, arrD_15IdCell[0] + 1, "2");
                if (idxCol == arrD_15IdCell[0] && idxRow == arrD_15IdCell[1])
                {
                    // Same pattern as sheet 0 with its own range and column: 23 rows minus 4
                    // exceptions leaves 19 cells toggled.
                    List<int> listException = new List<int> { 31, 40, 45, 46 };
                    int iStratIndexRow = 25;
                    int iEndIndexRow = 47;
                    int id_Col = HTKKFile.ColumnLettersToIndex("I") - 1;
                    LockUnlockThuyetMinh(sheet, id_Col, iStratIndexRow, iEndIndexRow, listException, !Convert.ToBoolean(valueCheckThuyetMinh));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheets 2 and 3 react only to the D_22 flag and have no lockable block.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {

            try
            {
                int sheetIndex = 2;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int[] arrD_22IdCell = GeneralFunctions.ArrayCellId("D_22");
                var valueCheck = GeneralFunctions.GetValueCustom(sheet, arrD_22IdCell[1] + 1, arrD_22IdCell[0] + 1, "2");
                if (idxCol == arrD_22IdCell[0] && idxRow == arrD_22IdCell[1])
                {
                    GetSoKyTruoc(winFpSpread, ToKhaiInfo,
                 TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(valueCheck));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
          HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {

            try
            {
                int sheetIndex = 3;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int[] arrD_22IdCell = GeneralFunctions.ArrayCellId("D_22");
                var valueCheck = GeneralFunctions.GetValueCustom(sheet, arrD_22IdCell[1] + 1, arrD_22IdCell[0] + 1, "2");
                if (idxCol == arrD_22IdCell[0] && idxRow == arrD_22IdCell[1])
                {
                    GetSoKyTruoc(winFpSpread, ToKhaiInfo,
                 TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(valueCheck));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region - Method -
        /// <summary>
        /// colCheck is the column read from the older file's static cells, and colSet is the column
        /// written on the current sheet at the same row. The mapping is sheet 0 R to W, sheet 1 J
        /// to K, sheet 2 V to J plus Y to M, and sheet 3 V to J. When the flag is false or the file
        /// is missing, the same target cells, found through the current form's static cells, are
        /// set to 0.
        /// </summary>
        private void GetSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheckLayDl)
        {
            try
            {

                // If getPathDataFileOld failed, it returned an empty list, so this index throws;
                // the catch below logs it and no cell changes.
                List<string> result = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string path = result[0];
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int colCheck = 0;
                int colSet = 0;
                int colCheck01 = 0;
                int colSet01 = 0;
                if (sheetIndex == 0)
                {
                    colCheck = HTKKFile.ColumnLettersToIndex("R");
                    colSet = HTKKFile.ColumnLettersToIndex("W");
                }
                else if (sheetIndex == 1)
                {
                    colCheck = HTKKFile.ColumnLettersToIndex("J");
                    colSet = HTKKFile.ColumnLettersToIndex("K");
                }
                else if (sheetIndex == 2)
                {
                    colCheck = HTKKFile.ColumnLettersToIndex("V");
                    colSet = HTKKFile.ColumnLettersToIndex("J");
                    colCheck01 = HTKKFile.ColumnLettersToIndex("Y");
                    colSet01 = HTKKFile.ColumnLettersToIndex("M");
                }
                else if (sheetIndex == 3)
                {
                    colCheck = HTKKFile.ColumnLettersToIndex("V");
                    colSet = HTKKFile.ColumnLettersToIndex("J");
                }
                // Both conditions must hold: a true flag with no file on disk falls to the zeroing
                // branch.
                if (File.Exists(path) && isCheckLayDl)
                {
                    // The older file is parsed into a separate HTKKCMCSheetInfo, so
                    // ToKhaiInfo.SheetInfos is not modified.
                    HTKKCMCSheetInfo sheetPre = new HTKKCMCSheetInfo();
                    sheetPre.GetDetailSheetInfo(path);
                    // Indexing starts at 1, so the first static cell is never copied. RowIndex is
                    // one-based like the column numbers, hence the - 1, and values pass through
                    // ConvertHelpers.ConvertToDouble before being written.
                    for (int j = 1; j < sheetPre.StaticCells.Count; j++)
                    {
                        if (sheetPre.StaticCells[j].CellTemplate.ColIndex == colCheck)
                        {
                            sheet.Cells[sheetPre.StaticCells[j].CellTemplate.RowIndex - 1, colSet - 1].Value =
                                ConvertHelpers.ConvertToDouble(sheetPre.StaticCells[j].Value);
                        }
                    }
                    // Sheet 2 runs a second pass that also carries column Y into M; its colCheck
                    // branch writes the same J cells again with the same values.
                    if (sheetIndex == 2)
                    {
                        for (int j = 1; j < sheetPre.StaticCells.Count; j++)
                        {
                            if (sheetPre.StaticCells[j].CellTemplate.ColIndex == colCheck)
                            {
                                sheet.Cells[sheetPre.StaticCells[j].CellTemplate.RowIndex - 1, colSet - 1].Value =
                                    ConvertHelpers.ConvertToDouble(sheetPre.StaticCells[j].Value);
                            }
                            if (sheetPre.StaticCells[j].CellTemplate.ColIndex == colCheck01)
                            {
                                sheet.Cells[sheetPre.StaticCells[j].CellTemplate.RowIndex - 1, colSet01 - 1].Value =
                                    ConvertHelpers.ConvertToDouble(sheetPre.StaticCells[j].Value);
                            }
                        }
                    }
                }
                else
                {
                    // Rows are located through the current form's own static cells, so zeroing
                    // works even when no older file exists.
                    for (int j = 1; j < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; j++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.ColIndex == colCheck)
                        {
                            sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.RowIndex - 1, colSet - 1].Value = 0;
                        }
                        if (sheetIndex == 2)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.ColIndex == colCheck01)
                            {
                                sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.RowIndex - 1, colSet01 - 1].Value = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns a one-element list with the older data file path: HTKKConfig.DATAFILES, a folder
        /// named by TTinChung.mst, then the sheet's DataFile. When both period dates are present,
        /// the name gains '_' + (Nam - 1) + '_' + start date text + '_' + end date text + '_' +
        /// VersionXML without dots or underscores + '.xml'.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> lstResult = new List<string>();
            try
            {
                string filePath = string.Empty;
                filePath = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\"
                    + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string tuNgay = "";
                string denNgay = "";
                // With either date missing, the bare base path is returned without any period
                // suffix or extension.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    lstResult.Add(filePath);
                    return lstResult;
                }
                // Each date is split on '/'. Its first two parts are joined with no separator,
                // then the third part minus 1 is appended, so p0/p1/p2 becomes p0 + p1 + (p2 - 1).
                // A date with fewer than three parts throws, and the catch leaves the list empty.
                tuNgay = PeriodInfo.TuNgay.Split('/')[0]
                    + PeriodInfo.TuNgay.Split('/')[1]
                    + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                denNgay = PeriodInfo.DenNgay.Split('/')[0]
                    + PeriodInfo.DenNgay.Split('/')[1]
                    + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();
                // Example: Nam 10 and version text a.b_c give '_9_' + tuNgay + '_' + denNgay +
                // '_abc.xml' after the base path.
                filePath = filePath + "_"
                + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + tuNgay + "_" + denNgay + "_"
                + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                lstResult.Add(filePath);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return lstResult;
        }
        #endregion
    }
}
