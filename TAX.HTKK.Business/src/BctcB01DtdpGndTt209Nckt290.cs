/*
 * Handles clicks on four sheets of a FarPoint spreadsheet form, each watching two flag cells whose
 * values convert to booleans. A click on D_15 calls getSoKyTruoc. That method gets a data file
 * path from getPathDataFileOld, built from PeriodInfo.Quy and the year before PeriodInfo.Nam. It
 * then copies columns of that file's static cells into the sheet, or writes zeros there when the
 * file is missing or the flag is false. A click on D_17 locks or unlocks a fixed run of rows in
 * one column. The two helper methods log and swallow exceptions, while the click handlers have no
 * catch.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using System.IO;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps no fields, so each call depends only on its arguments and the spreadsheet's current
    /// contents.
    /// </summary>
    public class BctcB01DtdpGndTt209Nckt290
    {
        #region - AutoBindData/Click Button -

        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Both flags are read on every click, and only the one whose cell was clicked acts. There
        /// is no try/catch here, so an exception from a lookup or conversion reaches the caller.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            SheetView sheet = winFpSpread.Sheets[0];
            // Element 0 of the ArrayCellId result is compared with the clicked column and element
            // 1 with the clicked row; GetValueCustom gets both one higher, row first.
            int[] arrD_15IdCell = GeneralFunctions.ArrayCellId("D_15");
            var valueCheck = GeneralFunctions.GetValueCustom(sheet, arrD_15IdCell[1] + 1, arrD_15IdCell[0] + 1, "2");
            if (idxCol == arrD_15IdCell[0] && idxRow == arrD_15IdCell[1])
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo,
             TTinChung, PeriodInfo, HeaderInfo, 0, Convert.ToBoolean(valueCheck));
            }
            int[] arrD_17IdCell = GeneralFunctions.ArrayCellId("D_17");
            var valueCheckThuyetMinh = GeneralFunctions.GetValueCustom(sheet, arrD_17IdCell[1] + 1, arrD_17IdCell[0] + 1, "2");
            if (idxCol == arrD_17IdCell[0] && idxRow == arrD_17IdCell[1])
            {
                // i is used directly as a zero-based row index, so one-based rows 47 to 149 (103
                // cells) of column P follow the negated flag, with none skipped; a true flag
                // unlocks them.
                for (int i = 46; i <= 148; i++)
                {
                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(valueCheckThuyetMinh);
                }
            }
        }
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {

            SheetView sheet = winFpSpread.Sheets[1];
            int[] arrD_15IdCell = GeneralFunctions.ArrayCellId("D_15");
            var valueCheck = GeneralFunctions.GetValueCustom(sheet, arrD_15IdCell[1] + 1, arrD_15IdCell[0] + 1, "2");
            if (idxCol == arrD_15IdCell[0] && idxRow == arrD_15IdCell[1])
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo,
             TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(valueCheck));
            }
            int[] arrD_17IdCell = GeneralFunctions.ArrayCellId("D_17");
            var valueCheckThuyetMinh = GeneralFunctions.GetValueCustom(sheet, arrD_17IdCell[1] + 1, arrD_17IdCell[0] + 1, "2");
            if (idxCol == arrD_17IdCell[0] && idxRow == arrD_17IdCell[1])
            {
                // Zero-based rows 26 to 52 of column K, 27 cells, follow the negated flag.
                for (int i = 26; i <= 52; i++)
                {
                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = !Convert.ToBoolean(valueCheckThuyetMinh);
                }
            }
        }
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {

            SheetView sheet = winFpSpread.Sheets[2];
            int[] arrD_15IdCell = GeneralFunctions.ArrayCellId("D_15");
            var valueCheck = GeneralFunctions.GetValueCustom(sheet, arrD_15IdCell[1] + 1, arrD_15IdCell[0] + 1, "2");
            if (idxCol == arrD_15IdCell[0] && idxRow == arrD_15IdCell[1])
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo,
             TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(valueCheck));
            }
            int[] arrD_17IdCell = GeneralFunctions.ArrayCellId("D_17");
            var valueCheckThuyetMinh = GeneralFunctions.GetValueCustom(sheet, arrD_17IdCell[1] + 1, arrD_17IdCell[0] + 1, "2");
            if (idxCol == arrD_17IdCell[0] && idxRow == arrD_17IdCell[1])
            {
                // Zero-based rows 28 to 65 of column I, 38 cells, follow the negated flag.
                for (int i = 28; i <= 65; i++)
                {
                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(valueCheckThuyetMinh);
                }
            }
        }
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {

            SheetView sheet = winFpSpread.Sheets[3];
            int[] arrD_15IdCell = GeneralFunctions.ArrayCellId("D_15");
            var valueCheck = GeneralFunctions.GetValueCustom(sheet, arrD_15IdCell[1] + 1, arrD_15IdCell[0] + 1, "2");
            if (idxCol == arrD_15IdCell[0] && idxRow == arrD_15IdCell[1])
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo,
                TTinChung, PeriodInfo, HeaderInfo, 3, Convert.ToBoolean(valueCheck));
            }
            int[] arrD_17IdCell = GeneralFunctions.ArrayCellId("D_17");
            var valueCheckThuyetMinh = GeneralFunctions.GetValueCustom(sheet, arrD_17IdCell[1] + 1, arrD_17IdCell[0] + 1, "2");
            if (idxCol == arrD_17IdCell[0] && idxRow == arrD_17IdCell[1])
            {
                // Zero-based rows 27 to 71 of column I, 45 cells, follow the negated flag.
                for (int i = 27; i <= 71; i++)
                {
                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(valueCheckThuyetMinh);
                }
            }
        }
        #endregion

        #region - Method -
        /// <summary>
        /// The older file's column maps to the sheet's column as follows: sheet 0 R to W, sheet 1 L
        /// to M and N to Q, and every other index J to K and L to M. Rows come from each static
        /// cell's one-based RowIndex, and StaticCells index 0 is skipped.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
           , HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheckLayDl)
        {
            try
            {
                // If the path builder failed, it returned an empty list, so result[0] throws and
                // the catch logs it without touching the sheet.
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
                    colCheck = HTKKFile.ColumnLettersToIndex("L");
                    colSet = HTKKFile.ColumnLettersToIndex("M");
                    colCheck01 = HTKKFile.ColumnLettersToIndex("N");
                    colSet01 = HTKKFile.ColumnLettersToIndex("Q");
                }
                else
                {
                    colCheck = HTKKFile.ColumnLettersToIndex("J");
                    colSet = HTKKFile.ColumnLettersToIndex("K");
                    colCheck01 = HTKKFile.ColumnLettersToIndex("L");
                    colSet01 = HTKKFile.ColumnLettersToIndex("M");
                }
                // Copying needs both a file on disk and a true flag; otherwise the target cells,
                // found through the current form's own static cells, are set to 0.
                if (File.Exists(path) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo sheetPre = new HTKKCMCSheetInfo();
                    sheetPre.GetDetailSheetInfo(path);
                    for (int j = 1; j < sheetPre.StaticCells.Count; j++)
                    {
                        // Matching uses else-if, so a static cell that hits colCheck is not also
                        // tested against colCheck01.
                        if (sheetPre.StaticCells[j].CellTemplate.ColIndex == colCheck)
                        {
                            sheet.Cells[sheetPre.StaticCells[j].CellTemplate.RowIndex - 1, colSet - 1].Value =
                                ConvertHelpers.ConvertToDouble(sheetPre.StaticCells[j].Value);
                        }
                        else if (sheetPre.StaticCells[j].CellTemplate.ColIndex == colCheck01)
                        {
                            sheet.Cells[sheetPre.StaticCells[j].CellTemplate.RowIndex - 1, colSet01 - 1].Value =
                                ConvertHelpers.ConvertToDouble(sheetPre.StaticCells[j].Value);
                        }
                    }
                }
                else
                {
                    for (int j = 1; j < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; j++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.ColIndex == colCheck)
                        {
                            sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.RowIndex - 1, colSet - 1].Value = 0;
                        }
                        else if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.ColIndex == colCheck01)
                        {
                            sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.RowIndex - 1, colSet01 - 1].Value = 0;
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
        /// Builds HTKKConfig.DATAFILES, a folder named by TTinChung.mst and the sheet's DataFile.
        /// With both dates present it appends '_Q0', PeriodInfo.Quy and Nam - 1 with no separator,
        /// then '_', VersionXML stripped of dots and underscores, and '.xml'. Example: Quy 2, Nam
        /// 10 and version a.b_c give '_Q029_abc.xml'. The date values only gate the suffix and
        /// never appear in the name.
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
                // With either date missing, the bare path is returned with no Quy, year or
                // extension.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    lstResult.Add(filePath);
                    return lstResult;
                }
                filePath = filePath + "_Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_"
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
