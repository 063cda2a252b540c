/*
 * Responds to user actions on a FarPoint spread form by recalculating, locking or filling cells on
 * sheets 0 to 4. CellChange_4 keeps two computed columns on sheet 4 in step with their inputs and
 * turns a computed cell yellow when its value disagrees with the formula. Each ButtonClick_n
 * checks whether the clicked cell is one of two checkbox cells on its sheet. One of them calls
 * getSoKyTruoc, which uses getPathDataFileOld to find the prior-year data file and copies one
 * column of it into another column of the current sheet, or sets that column to zero. The other
 * locks or unlocks an input column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.IO;
using System.Xml;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Has no fields, so each method works only on the spread and declaration objects passed in,
    /// and calls can come in any order.
    /// </summary>
    public class BalanceSheetFormBinder
    {
        #region AutoBindData
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
            }
            catch (Exception ex)
            {
                // Logs the error under the method's own name and then rethrows it, so the caller
                // still sees the failure.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Event

        #region Column 4

        /// <summary>
        /// iRow and iCol are 1-based here: iCol is compared with ColumnLettersToIndex results, and
        /// both are reduced by 1 before cells are read.
        /// </summary>
        public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
           long iRow, long iCol)
        {
            try
            {
                int iTempRow = (int)iRow;
                int colA = HTKKFile.ColumnLettersToIndex("K");
                int colB = HTKKFile.ColumnLettersToIndex("M");
                int colC = HTKKFile.ColumnLettersToIndex("O");
                int colD = HTKKFile.ColumnLettersToIndex("Q");
                int colE = HTKKFile.ColumnLettersToIndex("S");
                int colF = HTKKFile.ColumnLettersToIndex("U");
                int colG = HTKKFile.ColumnLettersToIndex("W");
                int colH = HTKKFile.ColumnLettersToIndex("Y");
                int intSheetA = winFpSpread.ActiveSheetIndex;

                SheetView sheet4 = winFpSpread.Sheets[4];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[4];

                // W is rebuilt as K + O − Q only when one of its three inputs was edited. For
                // example, K=100, O=50, Q=30 gives W=120. Convert.ToInt64 turns an empty (null)
                // cell into 0, and non-numeric text throws, which the catch below logs.
                if (iCol == colA || iCol == colC || iCol == colD)
                {
                    sheet4.Cells[(int)iRow - 1, colG - 1].Value = (Convert.ToInt64(sheet4.Cells[(int)iRow - 1, colA - 1].Value) +
                     Convert.ToInt64(sheet4.Cells[(int)iRow - 1, colC - 1].Value) - Convert.ToInt64(sheet4.Cells[(int)iRow - 1, colD - 1].Value));
                }
                // Y is rebuilt the same way from M + S − U, but only when M, S or U was the edited
                // column.
                if (iCol == colB || iCol == colE || iCol == colF)
                {
                    sheet4.Cells[(int)iRow - 1, colH - 1].Value = (Convert.ToInt64(sheet4.Cells[(int)iRow - 1, colB - 1].Value) +
                       Convert.ToInt64(sheet4.Cells[(int)iRow - 1, colE - 1].Value) - Convert.ToInt64(sheet4.Cells[(int)iRow - 1, colF - 1].Value));
                }

                //Xóa màu mặc định
                HTKKFile.RemoveValidate(sheet4, (int)iRow - 1, colG - 1, false);
                // Earlier highlighting on both result cells is cleared before the check below, so
                // a cell that is now correct loses its old yellow mark.
                HTKKFile.RemoveValidate(sheet4, (int)iRow - 1, colH - 1, false);

                //Check tính toán để tô màu
                if (Convert.ToInt64(sheet4.Cells[(int)iRow - 1, colG - 1].Value) !=
                      Convert.ToInt64(sheet4.Cells[(int)iRow - 1, colA - 1].Value) + Convert.ToInt64(sheet4.Cells[(int)iRow - 1, colC - 1].Value)
                      - Convert.ToInt64(sheet4.Cells[(int)iRow - 1, colD - 1].Value))
                {
                    // A mismatch can remain here when W itself was edited: no recalculation runs
                    // for that column, so a typed value that differs from K + O − Q is flagged.
                    HTKKFile.SetNodeBackGroundYellow(sheet4, (int)iRow - 1, colG - 1, "");
                }
                if (Convert.ToInt64(sheet4.Cells[(int)iRow - 1, colH - 1].Value) !=
                   Convert.ToInt64(sheet4.Cells[(int)iRow - 1, colB - 1].Value) + Convert.ToInt64(sheet4.Cells[(int)iRow - 1, colE - 1].Value)
                   - Convert.ToInt64(sheet4.Cells[(int)iRow - 1, colF - 1].Value))
                {
                    // Same check for Y against M + S − U. Editing Y directly leaves it flagged
                    // until one of its inputs changes.
                    HTKKFile.SetNodeBackGroundYellow(sheet4, (int)iRow - 1, colH - 1, "");
                }
            }
            catch (Exception ex)
            {
                // The error is only logged and not rethrown, so a bad cell value stops the
                // recalculation without interrupting the edit.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }


        #endregion
        #endregion

        #region Utility Function

        #region ButtonClick
        #region  Sheet A
        /// <summary>
        /// idxRow and idxCol are compared directly with the values from ArrayCellId, while
        /// GetValueCustom is given those values plus 1.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            int idxRow, int idxCol)
        {
            try
            {
                SheetView sheet0 = winFpSpread.Sheets[0];
                int[] arrId = GeneralFunctions.ArrayCellId("D_34");
                // The checkbox value is read before the code checks which cell was clicked.
                // Convert.ToBoolean below accepts only "True" or "False" text, and anything else
                // throws into the catch.
                string Val = GeneralFunctions.GetValueCustom(sheet0, arrId[1] + 1, arrId[0] + 1, "2");
                if (idxCol == arrId[0] && idxRow == arrId[1])
                {
                    // Passing the checkbox state means that ticking it loads prior-period figures
                    // and unticking it sets the target column to zero.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, sheetIndex: 0, isCheckLayDl: Convert.ToBoolean(Val));
                }
                arrId = GeneralFunctions.ArrayCellId("D_36");
                Val = GeneralFunctions.GetValueCustom(sheet0, arrId[1] + 1, arrId[0] + 1, "2");
                // Clicking the second checkbox locks column P when it is unticked and unlocks it
                // when it is ticked.
                if (idxCol == arrId[0] && idxRow == arrId[1])
                {
                    // Holds 1-based sheet row numbers, compared against i + 1, that keep their
                    // lock state. Here that is sheet row 97, which is loop index 96.
                    List<int> ListToggleCol1 = new List<int>() { 97 };
                    // Zero-based rows 47 to 134 are sheet rows 48 to 135.
                    for (int i = 47; i <= 134; i++)
                    {
                        if (ListToggleCol1.Contains(i + 1))
                        {
                            continue;
                        }
                        sheet0.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(Val);
                    }
                    // A second block, zero-based rows 145 to 170, is toggled in column N with no
                    // exceptions.
                    for (int i = 145; i <= 170; i++)
                    {
                        sheet0.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = !Convert.ToBoolean(Val);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region  Sheet B
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            int idxRow, int idxCol)
        {
            try
            {
                int sheetIndex = 1;
                SheetView sheet1 = winFpSpread.Sheets[sheetIndex];
                int[] arrId = GeneralFunctions.ArrayCellId("D_15");
                string Val = GeneralFunctions.GetValueCustom(sheet1, arrId[1] + 1, arrId[0] + 1, "2");
                // Same pattern as sheet 0, with the checkboxes at D_15 and D_17.
                if (idxCol == arrId[0] && idxRow == arrId[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, sheetIndex: sheetIndex, isCheckLayDl: Convert.ToBoolean(Val));
                }
                arrId = GeneralFunctions.ArrayCellId("D_17");
                Val = GeneralFunctions.GetValueCustom(sheet1, arrId[1] + 1, arrId[0] + 1, "2");
                if (idxCol == arrId[0] && idxRow == arrId[1])
                {
                    // Unlocks or locks column K for zero-based rows 26 to 43 with no skipped rows.
                    for (int i = 26; i <= 43; i++)
                    {
                        sheet1.Cells[i, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = !Convert.ToBoolean(Val);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region  Sheet C
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
             int idxRow, int idxCol)
        {
            try
            {
                int sheetIndex = 2;
                SheetView sheet2 = winFpSpread.Sheets[sheetIndex];
                int[] arrId = GeneralFunctions.ArrayCellId("D_16");
                string Val = GeneralFunctions.GetValueCustom(sheet2, arrId[1] + 1, arrId[0] + 1, "2");
                // The checkboxes on sheet 2 are D_16 and D_18.
                if (idxCol == arrId[0] && idxRow == arrId[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, sheetIndex: sheetIndex, isCheckLayDl: Convert.ToBoolean(Val));
                }
                arrId = GeneralFunctions.ArrayCellId("D_18");
                Val = GeneralFunctions.GetValueCustom(sheet2, arrId[1] + 1, arrId[0] + 1, "2");
                if (idxCol == arrId[0] && idxRow == arrId[1])
                {
                    List<int> ListToggleCol1 = new List<int>() { 37, 46 };
                    for (int i = 28; i <= 57; i++)
                    {
                        if (ListToggleCol1.Contains(i + 1))
                        {
                            continue;
                        }
                        sheet2.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(Val);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region  Sheet Chi tiết
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int sheetIndex = 3;
                SheetView sheet3 = winFpSpread.Sheets[sheetIndex];
                int[] arrId = GeneralFunctions.ArrayCellId("D_16");
                string Val = GeneralFunctions.GetValueCustom(sheet3, arrId[1] + 1, arrId[0] + 1, "2");
                if (idxCol == arrId[0] && idxRow == arrId[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, sheetIndex: sheetIndex, isCheckLayDl: Convert.ToBoolean(Val));

                }
                arrId = GeneralFunctions.ArrayCellId("D_18");
                Val = GeneralFunctions.GetValueCustom(sheet3, arrId[1] + 1, arrId[0] + 1, "2");
                if (idxCol == arrId[0] && idxRow == arrId[1])
                {
                    // Uses the same cells and row range as sheet 2, but rows 30, 46 and 55 are
                    // skipped.
                    List<int> ListToggleCol1 = new List<int>() { 30, 46, 55 };
                    for (int i = 28; i <= 57; i++)
                    {
                        if (ListToggleCol1.Contains(i + 1))
                        {
                            continue;
                        }
                        sheet3.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(Val);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        } 
        #endregion
        #endregion
        #region getSoKyTruoc
        /// <summary>
        /// Fills a sheet's data column either from the prior-year file or with zeros. Whichever is
        /// used, the rows come from static cells whose template column equals the sheet's check
        /// column.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex, bool isCheckLayDl)
        {
            try
            {
                List<string> LstPath = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, sheetIndex: sheetIndex);
                // If getPathDataFileOld failed, the list is empty, this index throws, and the
                // catch below logs the error.
                string dataFile = LstPath[0];
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int colIdxCheck = 0;
                int colIdxData = 0;
                // Each sheet uses its own column pair: sheet 0 reads R and writes W, sheet 1 reads
                // N and writes Q, and every other index reads K and writes M.
                if (sheetIndex == 0)
                {
                    colIdxCheck = HTKKFile.ColumnLettersToIndex("R");
                    colIdxData = HTKKFile.ColumnLettersToIndex("W");
                }
                else if (sheetIndex == 1)
                {
                    colIdxCheck = HTKKFile.ColumnLettersToIndex("N");
                    colIdxData = HTKKFile.ColumnLettersToIndex("Q");
                }
                else
                {
                    colIdxCheck = HTKKFile.ColumnLettersToIndex("K");
                    colIdxData = HTKKFile.ColumnLettersToIndex("M");
                }
                // The prior-year values are copied only when the checkbox is ticked and the file
                // exists. Otherwise the same target cells are set to 0, so unticking clears
                // earlier loaded figures.
                if (File.Exists(dataFile) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo sheetInfoOld = new HTKKCMCSheetInfo();

                    sheetInfoOld.GetDetailSheetInfo(dataFile);

                    // The loop starts at 1, so the first static cell in the list is never copied.
                    for (int i = 1; i < sheetInfoOld.StaticCells.Count; i++)
                    {
                        if (sheetInfoOld.StaticCells[i].CellTemplate.ColIndex == colIdxCheck)
                        {

                            // RowIndex is reduced by 1 to get the zero-based row. Each matching
                            // value is written as a double into the same row of the data column.
                            sheet.Cells[sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1, colIdxData - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoOld.StaticCells[i].Value);
                        }
                    }
                }
                else
                {
                    // For zeroing, the rows are taken from the current declaration's sheet info
                    // rather than from a file.
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colIdxCheck)
                        {
                            sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colIdxData - 1].Value = 0;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Errors are logged but not rethrown, so the button handler that called this
                // carries on.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region getPathDataFileOld
        /// <summary>
        /// Builds the path under the data folder for the taxpayer ID (mst), using the sheet's
        /// DataFile name. The list always holds one entry, unless an exception stops it first.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex)
        {
            List<string> ListPath = new List<string>();
            try
            {
                string dataFile = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                // If either period date is blank, the bare data-file path is returned with no year
                // or version suffix.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    ListPath.Add(dataFile);
                    return ListPath;
                }
                //Hiện kỳ trước của sheet hiện tại (đang bc quý|tháng|năm nào thì lấy quý|tháng|năm đó của năm V-1)
                dataFile += "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1) + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                ListPath.Add(dataFile);
            }
            catch (Exception ex)
            {
                // After an exception the list may be empty, and getSoKyTruoc must handle that
                // case.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
            return ListPath;
        } 
        #endregion

        #region ExportXml
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode,
            HTKKCMCToKhaiInfo ToKhaiInfo)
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

        #region FinishImportXML
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {

        } 
        #endregion
        #endregion

    }
}
