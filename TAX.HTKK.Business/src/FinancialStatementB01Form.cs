/*
 * Handles the UI events of a multi-sheet FarPoint Spread statement form: tab colouring from
 * warning levels, sign flipping of entered cells, lock toggling and copying of prior-period
 * figures. ButtonClick_0 to ButtonClick_3 each serve one sheet index and check whether the clicked
 * cell is that sheet's "take prior data" checkbox or its "cumulative" checkbox. The first calls
 * GetSoKyTruoc. GetSoKyTruoc gets a prior-period file path from getPathDataFileOld and either
 * copies a source column from that file into a target column or zeroes the target column. The
 * second locks or unlocks a fixed row range of one input column.
 */
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public class FinancialStatementB01Form
    {
        /// <summary>
        /// Format string with {0} as the row number; it gives J+P-S-M when that is positive, else 0
        /// (J=100, P=50, S=30, M=20 gives 100).
        /// </summary>
        private static string formulaCol5 = "IF(J{0}+P{0}-S{0}-M{0}>0,J{0}+P{0}-S{0}-M{0},0)"; 
        /// <summary>
        /// Mirror of formulaCol5: it gives M+S-P-J when positive, else 0, so for any row at most
        /// one of the two is non-zero (the same numbers give 0 here).
        /// </summary>
        private static string formulaCol6 = "IF(M{0}+S{0}-P{0}-J{0}>0,M{0}+S{0}-P{0}-J{0},0)";

        /// <summary>
        /// Zero-based sheet column index: this class treats ColumnLettersToIndex as one-based and
        /// subtracts one wherever it indexes Cells.
        /// </summary>
        private static int idxCol_J { get { return HTKKFile.ColumnLettersToIndex("J") - 1; } }
        private static int idxCol_M { get { return HTKKFile.ColumnLettersToIndex("M") - 1; } }
        private static int idxCol_P { get { return HTKKFile.ColumnLettersToIndex("P") - 1; } }
        private static int idxCol_S { get { return HTKKFile.ColumnLettersToIndex("S") - 1; } }
        private static int idxCol_V { get { return HTKKFile.ColumnLettersToIndex("V") - 1; } }
        private static int idxCol_Y { get { return HTKKFile.ColumnLettersToIndex("Y") - 1; } }

        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        { 
            try
            {
            }
            catch (Exception ex)
            {
                // Logs under the running method's name and then rethrows, so the caller still sees
                // the failure.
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
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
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
        /// iRow and iCol are one-based; both are reduced by one before indexing the active sheet's
        /// Cells.
        /// </summary>
        public static void NhapAmDuong(string ctNhapAm, FpSpread winFpSpread, long iRow, long iCol)
        {
            // Builds the same letters-underscore-row shape as the "D_22" ids used elsewhere in
            // this class.
            var c = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
            // The lookarounds require a whole-token match, so a key "D_2" does not match inside
            // "D_22" or "AD_2" in the list of cells that must hold negative values.
            if (Regex.IsMatch(ctNhapAm, "(?<![A-Za-z0-9_])" + Regex.Escape(c) + "(?![A-Za-z0-9_])"))
            {
                // Only strictly positive values are negated (5 becomes -5); zero and values that
                // are already negative are left unchanged.
                if (ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                    winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value =
                        ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) *
                        (-1);
            }


        }

        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }
        /// <summary>
        /// levelWarning maps a sheet index to a warning level: 2 paints the tab pink, 1 paints it
        /// yellow and 0 resets it to white.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {

            try
            {
                int sheetIdx;
                int levelValue;
                foreach (KeyValuePair<int, int> infor in levelWarning)
                {
                    sheetIdx = infor.Key;
                    levelValue = infor.Value;

                    // Pink wins over yellow: level 2 repaints a yellow tab pink, but level 1 on a
                    // pink tab matches no branch and leaves it pink.
                    if (levelValue == 2 && winFpSpread.TabStrip[sheetIdx].BackColor == Color.Pink)
                    {
                        continue;
                    }
                    else if (levelValue == 1 && winFpSpread.TabStrip[sheetIdx].BackColor == Color.Yellow)
                    {
                        continue;
                    }
                    else if (levelValue == 2 && winFpSpread.TabStrip[sheetIdx].BackColor != Color.Pink)
                    {
                        winFpSpread.TabStrip[sheetIdx].BackColor = Color.Pink;
                    }

                    else if (levelValue == 1 && winFpSpread.TabStrip[sheetIdx].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[sheetIdx].BackColor = Color.Yellow;
                    }
                    else if (levelValue == 0)
                    {
                        winFpSpread.TabStrip[sheetIdx].BackColor = Color.White;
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
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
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
                var tabIndex = "0";
                var activeTab = winFpSpread.Sheets[Convert.ToInt32(tabIndex)];

                // Index 0 of the returned array is compared with the column and index 1 with the
                // row; GetValueCustom receives them as row+1, column+1.
                int[] cellIdInfo = GeneralFunctions.ArrayCellId("D_22");
                // Read before the click position is checked, so the checkbox's current value is
                // what gets passed to GetSoKyTruoc.
                var isCheckLayDl = GeneralFunctions.GetValueCustom(activeTab, cellIdInfo[1] + 1, cellIdInfo[0] + 1, "2");


                #region Lay so lieu ky truoc                
                // Runs only when the clicked cell is the checkbox itself.
                if (idxCol == cellIdInfo[0] && idxRow == cellIdInfo[1])
                {
                    GetSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, Convert.ToInt32(tabIndex), Convert.ToBoolean(isCheckLayDl));
                } 
                #endregion

                #region Tinh luy ke
                cellIdInfo = GeneralFunctions.ArrayCellId("D_28");
                var edtDisable = GeneralFunctions.GetValueCustom(activeTab, cellIdInfo[1] + 1, cellIdInfo[0] + 1, "2");
                if (idxCol == cellIdInfo[0] && idxRow == cellIdInfo[1])
                {
                    // Zero-based rows 46 to 147, that is sheet rows 47 to 148, of column P.
                    for (var i = 46; i < 148; i++)
                    {
                        // A checked box unlocks the cells so values can be typed; an unchecked box
                        // locks them.
                        activeTab.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(edtDisable);
                    }

                } 
                #endregion

            }
            catch (Exception ex)
            {
                // Logged without rethrowing, so the click handler always returns normally.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                var tabIndex = "1";
                var activeTab = winFpSpread.Sheets[Convert.ToInt32(tabIndex)];

                int[] cellIdInfo = GeneralFunctions.ArrayCellId("D_15");
                var isCheckLayDl = GeneralFunctions.GetValueCustom(activeTab, cellIdInfo[1] + 1, cellIdInfo[0] + 1, "2");


                #region Lay so lieu ky truoc                
                if (idxCol == cellIdInfo[0] && idxRow == cellIdInfo[1])
                {
                    GetSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, Convert.ToInt32(tabIndex), Convert.ToBoolean(isCheckLayDl));
                } 
                #endregion

                #region Tinh luy ke
                cellIdInfo = GeneralFunctions.ArrayCellId("D_17");
                var edtDisable = GeneralFunctions.GetValueCustom(activeTab, cellIdInfo[1] + 1, cellIdInfo[0] + 1, "2");
                if (idxCol == cellIdInfo[0] && idxRow == cellIdInfo[1])
                {
                    // Zero-based rows 26 to 51 of column K on sheet 1.
                    for (var i = 26; i < 52; i++)
                    {
                        activeTab.Cells[i, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = !Convert.ToBoolean(edtDisable);
                    }

                } 
                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                var tabIndex = "2";
                var activeTab = winFpSpread.Sheets[Convert.ToInt32(tabIndex)];

                var cellIdInfo = GeneralFunctions.ArrayCellId("D_16");
                var isCheckLayDl = GeneralFunctions.GetValueCustom(activeTab, cellIdInfo[1] + 1, cellIdInfo[0] + 1, "2");


                #region Lay so lieu ky truoc
                if (idxCol == cellIdInfo[0] && idxRow == cellIdInfo[1])
                {
                    GetSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, Convert.ToInt32(tabIndex), Convert.ToBoolean(isCheckLayDl));
                } 
                #endregion

                #region Tinh luy ke
                cellIdInfo = GeneralFunctions.ArrayCellId("D_18");
                var edtDisable = GeneralFunctions.GetValueCustom(activeTab, cellIdInfo[1] + 1, cellIdInfo[0] + 1, "2");
                if (idxCol == cellIdInfo[0] && idxRow == cellIdInfo[1])
                {
                    // One-based sheet row numbers that are left at their current lock state; the
                    // loop compares them against i+1.
                    var listRowTinhLuyKe = new List<int>() { 50, 57 };
                    // Zero-based rows 28 to 64 of column I; with the skips, for example, i=49
                    // (sheet row 50) is not touched.
                    for (var i = 28; i < 65; i++)
                    {
                        if (listRowTinhLuyKe.Contains(i+1))
                        {
                            continue;
                        }
                        activeTab.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(edtDisable);
                    }
                } 
                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                var tabIndex = "3";
                var activeTab = winFpSpread.Sheets[Convert.ToInt32(tabIndex)];

                var cellIdInfo = GeneralFunctions.ArrayCellId("D_16");
                var isCheckLayDl = GeneralFunctions.GetValueCustom(activeTab, cellIdInfo[1] + 1, cellIdInfo[0] + 1, "2");


                #region Lay so lieu ky truoc
                if (idxCol == cellIdInfo[0] && idxRow == cellIdInfo[1])
                {
                    GetSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, Convert.ToInt32(tabIndex), Convert.ToBoolean(isCheckLayDl));
                } 
                #endregion

                #region Tinh luy ke
                cellIdInfo = GeneralFunctions.ArrayCellId("D_18");
                var edtDisable = GeneralFunctions.GetValueCustom(activeTab, cellIdInfo[1] + 1, cellIdInfo[0] + 1, "2");
                if (idxCol == cellIdInfo[0] && idxRow == cellIdInfo[1])
                {
                    var listRowTinhLuyKe = new List<int>() { 30, 35, 36, 43, 56, 63 };
                    for (var i = 28; i < 71; i++)
                    {
                        if (listRowTinhLuyKe.Contains(i+1))
                        {
                            continue;
                        }
                        activeTab.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(edtDisable);
                    }
                } 
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #region Events

        /// <summary>
        /// colName is the one-based source column in the stored sheet and col5 is the one-based
        /// target column on the live sheet; both are chosen by sheetIndex.
        /// </summary>
        private void GetSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheckLayDl)
        {
            try
            {
                var listPathOld = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                // If getPathDataFileOld failed and returned an empty list, this index throws; the
                // catch below logs it before any cell has been written.
                var pathOld = listPathOld[0];
                var sheet = winFpSpread.Sheets[sheetIndex];
                var colName = 0;
                var col5 = 0;
                if (sheetIndex == 0)
                {
                    colName = HTKKFile.ColumnLettersToIndex("R");
                    col5 = HTKKFile.ColumnLettersToIndex("W");
                }
                else if (sheetIndex == 1)
                {
                    colName = HTKKFile.ColumnLettersToIndex("N");
                    col5 = HTKKFile.ColumnLettersToIndex("Q");
                }
                else
                {
                    colName = HTKKFile.ColumnLettersToIndex("K");
                    col5 = HTKKFile.ColumnLettersToIndex("M");
                }

                // Copying needs both an existing file and a ticked checkbox; if either is missing,
                // the target column is zeroed instead.
                if (File.Exists(pathOld) && isCheckLayDl) //Lay tu file
                {
                    var sheetOld = new HTKKCMCSheetInfo();
                    // Fills sheetOld's StaticCells from the prior-period file on disk.
                    sheetOld.GetDetailSheetInfo(pathOld);
                    // Starts at 1, so the entry at index 0 is never copied.
                    for (var i = 1; i < sheetOld.StaticCells.Count; i++)
                    {
                        if (sheetOld.StaticCells[i].CellTemplate.ColIndex == colName)
                        {
                            // The value goes to the same row as the source cell (RowIndex is
                            // one-based) in column col5, converted to double.
                            sheet.Cells[sheetOld.StaticCells[i].CellTemplate.RowIndex - 1, col5 - 1].Value = ConvertHelpers.ConvertToDouble(sheetOld.StaticCells[i].Value);
                        }
                    }
                }
                else //Lay do ngu phong
                {
                    // Uses the current form's own template cells to find the rows in colName, so
                    // each row that would receive a copied value is set to 0.
                    for (var i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colName)
                        {
                            sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, col5 - 1].Value = 0;
                        }
                    }
                }



            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Returns a single-element list holding the expected path of the prior-period data file;
        /// on an exception before the Add, the list comes back empty.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            var listPath = new List<string>();
            try
            {
                // Base path is DATAFILES\<tax id>\<sheet's DataFile>, with no suffix yet.
                var pathOld = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                var qsPLInfo = "";
                var qsMau = "";
                // Without both period bounds, the bare base path is returned unchanged.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    listPath.Add(pathOld);
                    return listPath;
                }

                // The suffix is the previous year: Nam "10" gives "_9".
                qsPLInfo = "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString();
                // Dots and underscores are removed from the version, so "2.1_0" becomes "_210";
                // with the previous line the file ends in "_9_210.xml".
                qsMau = "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "");
                pathOld += qsPLInfo + qsMau + ".xml";
                listPath.Add(pathOld);
                return listPath;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
            return listPath;
        }
        #endregion
    }
}
