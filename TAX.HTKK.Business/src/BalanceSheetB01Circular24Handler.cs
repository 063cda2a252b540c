/*
 * Handles clicks on checkbox cells in a three-sheet spreadsheet form. Each ButtonClick_n works
 * only on sheet n. It reads two checkbox cells that it finds by id, and it acts only when the
 * clicked row and column match one of them. One box calls getSoKyTruoc, which gets a prior-year
 * file path from getPathDataFileOld and then either copies one column from that file into the
 * sheet or zeroes the matching cells. The other box locks or unlocks a block of cells in one
 * column. Every method catches and logs its own exceptions, so nothing is rethrown to the caller,
 * and any cells written before a failure keep their new values.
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
    /// <summary>
    /// Click handlers for the three sheets of the balance-sheet form.
    /// </summary>
    public class BalanceSheetB01Circular24Handler
    {
        #region Button Click

        /// <summary>
        /// Index [0] of each ArrayCellId result is compared with the clicked column and index [1]
        /// with the clicked row. Both checkbox values are read on every click, even when the click
        /// hits neither box.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                int[] D22
                            = GeneralFunctions.ArrayCellId("D_22");
                // The value is converted with Convert.ToBoolean only inside a matching branch. A
                // string that does not parse as a boolean throws there, and the exception is
                // logged by the catch below.
                string Value_D22
                            = GeneralFunctions.GetValueCustom(sView, D22[1] + 1, D22[0] + 1, "2");
                if (idxCol == D22[0] && idxRow == D22[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, Convert.ToBoolean(Value_D22));
                }

                int[] D28
                            = GeneralFunctions.ArrayCellId("D_28");
                string Value_D28
                            = GeneralFunctions.GetValueCustom(sView, D28[1] + 1, D28[0] + 1, "2");
                // Locks or unlocks column P for 0-based rows 47 to 113, which are rows 48 to 114,
                // skipping row 92. A ticked box unlocks the cells.
                if (idxCol == D28[0] && idxRow == D28[1])
                {
                    // exceptRows holds 1-based row numbers, so row 92 is 0-based index 91 and
                    // keeps whatever lock state it already has.
                    List<int> exceptRows = new List<int>() { 92 };
                    int col = HTKKFile.ColumnLettersToIndex("P") - 1;
                    // The upper bound is exclusive, so the last index touched is 113. For example,
                    // i = 91 gives i + 1 = 92, which is skipped.
                    for (int i = 47; i < 114; i++)
                    {
                        if (exceptRows.Contains(i + 1)) continue;
                        sView.Cells[i, col].Locked = !Convert.ToBoolean(Value_D28);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet 1 uses D_15 for the prior-year figures and D_17 for locking. The same ids are used
        /// on sheet 2, but each handler reads them against its own sheet view.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                int[] D15
                            = GeneralFunctions.ArrayCellId("D_15");
                string Value_D15
                            = GeneralFunctions.GetValueCustom(sView, D15[1] + 1, D15[0] + 1, "2");
                if (idxCol == D15[0] && idxRow == D15[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(Value_D15));
                }

                int[] D17
                            = GeneralFunctions.ArrayCellId("D_17");
                string Value_D17
                            = GeneralFunctions.GetValueCustom(sView, D17[1] + 1, D17[0] + 1, "2");
                if (idxCol == D17[0] && idxRow == D17[1])
                {
                    // Column K for rows 27 to 52, with no exceptions. The column index is
                    // recomputed on every pass.
                    for (int i = 26; i < 52; i++)
                    {
                        sView.Cells[i, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = !Convert.ToBoolean(Value_D17);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                int[] D15
                            = GeneralFunctions.ArrayCellId("D_15");
                string Value_D15
                            = GeneralFunctions.GetValueCustom(sView, D15[1] + 1, D15[0] + 1, "2");
                if (idxCol == D15[0] && idxRow == D15[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(Value_D15));
                }

                int[] D17
                            = GeneralFunctions.ArrayCellId("D_17");
                string Value_D17
                            = GeneralFunctions.GetValueCustom(sView, D17[1] + 1, D17[0] + 1, "2");
                if (idxCol == D17[0] && idxRow == D17[1])
                {
                    List<int> exceptRows = new List<int>() { 45, 53 };
                    int col = HTKKFile.ColumnLettersToIndex("I") - 1;
                    // Indexes 27 to 62 cover 1-based rows 28 to 63. For example, i = 44 gives 45,
                    // which is in exceptRows, so that cell's lock state is left as it is.
                    for (int i = 27; i < 63; i++)
                    {
                        if (exceptRows.Contains(i + 1)) continue;
                        sView.Cells[i, col].Locked = !Convert.ToBoolean(Value_D17);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion Button Click

        /// <summary>
        /// Same fill-or-clear rule as above, with a single column pair per sheet. Any index other
        /// than 0 or 1 uses K onto M.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheckLayDl)
        {
            try
            {
                // If getPathDataFileOld threw, the list is empty, this index throws, and the
                // exception is logged below. In that case the sheet is left unchanged.
                List<string> listPathFileData = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string path = listPathFileData[0];

                SheetView sView = winFpSpread.Sheets[sheetIndex];

                int colFileData = 0;
                int colCurrent = 0;

                // colFileData is compared with template ColIndex values as they are, while
                // colCurrent is reduced by one before writing. The template indexes are therefore
                // expected to share ColumnLettersToIndex's numbering.
                if (sheetIndex == 0)
                {
                    colFileData = HTKKFile.ColumnLettersToIndex("R");
                    colCurrent = HTKKFile.ColumnLettersToIndex("W");
                }
                else if (sheetIndex == 1)
                {
                    colFileData = HTKKFile.ColumnLettersToIndex("N");
                    colCurrent = HTKKFile.ColumnLettersToIndex("Q");
                }
                else
                {
                    colFileData = HTKKFile.ColumnLettersToIndex("K");
                    colCurrent = HTKKFile.ColumnLettersToIndex("M");
                }



                // Both conditions must hold. A missing file and an unticked box both lead to the
                // zeroing branch, so unticking clears previously copied figures.
                if (File.Exists(path) && isCheckLayDl)
                {
                    // The loaded sheet is used only as a source. Each row index comes from its
                    // templates and is reused, minus one, as a row in the current sheet.
                    HTKKCMCSheetInfo syneVelSheet = new HTKKCMCSheetInfo();
                    syneVelSheet.GetDetailSheetInfo(path);

                    // Entry 0 of StaticCells is skipped. The rows come from the saved file and are
                    // written into the current sheet as doubles.
                    for (int i = 1; i < syneVelSheet.StaticCells.Count; i++)
                    {
                        if (syneVelSheet.StaticCells[i].CellTemplate.ColIndex == colFileData)
                        {
                            // Each matching saved value is converted with
                            // ConvertHelpers.ConvertToDouble before it is written, so the target
                            // cell receives the converted number.
                            sView.Cells[syneVelSheet.StaticCells[i].CellTemplate.RowIndex - 1, colCurrent - 1].Value = ConvertHelpers.ConvertToDouble(syneVelSheet.StaticCells[i].Value);
                        }
                    }
                }
                else
                {
                    // If the box is unticked or the file is missing, every cell mapped to the
                    // source column is zeroed.
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colFileData)
                        {
                            // The form's own templates supply the rows to clear, so zeroing works
                            // even when no prior-year file exists.
                            sView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colCurrent - 1].Value = 0;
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
        /// The prior-year path carries only the year minus one and the stripped version, with no
        /// dates, e.g. "_2022_201.xml". The dates are still checked, and if either is empty the
        /// bare path is returned.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            // The caller reads element 0, so this list must contain a path whenever no exception
            // occurs before the Add.
            var filePaths = new List<string>();
            try
            {
                string path
                    = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile; ;
                string NgayTruoc = "";
                string NgaySau = "";
                // If either period date is empty, the data-file path is returned with no year or
                // version suffix.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    filePaths.Add(path);
                    return filePaths;
                }
                // Example: Nam "2023" and VersionXML "2.0_1" give the suffix "_2022_201.xml".
                // ConvertToInt is passed 0 as its second argument, and one is subtracted from
                // whatever it returns.
                path = path + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1) + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                filePaths.Add(path);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            // The same list is returned on success and after a logged exception. In the second
            // case it may be empty.
            return filePaths;
        }
    }
}
