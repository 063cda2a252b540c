/*
 * Drives three sheets of a spreadsheet form through load, click, edit and validate hooks that all
 * read and write the same FpSpread. On load, AutoBindData_N clears a checkbox cell and locks a
 * block of cells. If the sheet's prior-period box is ticked, it also pulls prior-year figures
 * through getSoKyTruoc; ButtonClick_N later reacts to clicks on those same boxes. Prior-year data
 * lives in an XML file whose path getPathDataFileOld builds, and both getSoKyTruoc and
 * checkSoNamTruoc use that path. Sheets 0 and 2 use column R to pick rows, W for the current value
 * and AC for the prior-year value, while sheet 1 uses J, K and M. isValidDuLieuTK runs the
 * per-sheet validators, which mark cells and colour each tab white, yellow or pink, then applies
 * the caller's warning levels.
 */
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;

using System.Reflection;
using System.Windows.Forms;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// HCSN-B01A
    /// </summary>
    public class FinancialStatementSheetHandler
    {


        #region Bind Data Form

        /// <summary>
        /// Auto bindata SheetIndex 0
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // The body logs under this method's name and rethrows, so a checkbox value
            // Convert.ToBoolean cannot parse (text other than "True"/"False") still reaches the
            // caller.
            try
            {
                SheetView activesheet = winFpSpread.Sheets[0];
                // ArrayCellId returns a zero-based [column, row] pair, as the direct Cells[id[1],
                // id[0]] indexing below shows, so both are raised by 1 for GetValueCustom, which
                // takes 1-based row and column.
                int[] CellIdMaNgan = GeneralFunctions.ArrayCellId("D_14");
                string MaNganForm = GeneralFunctions.GetValueCustom(activesheet, CellIdMaNgan[1] + 1, CellIdMaNgan[0] + 1, "2");
                // Zero-based row 13 is form row 14, the same row Validate_0 requires when the
                // box is ticked.
                activesheet.Cells[13, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(MaNganForm);
                // The D_22 box starts unticked while the P block below starts locked;
                // ButtonClick_0 unlocks that block only when the box is ticked, so the two states
                // stay in step.
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("D_22")[1], GeneralFunctions.ArrayCellId("D_22")[0]].Value = false;

                // Rows 41 to 60 are locked except row 53, which stays editable. ButtonClick_0
                // skips the same row through the check i + 1 == 54.
                for (int i = 41; i <= 60; i++)
                {
                    if (i != 53)
                    {
                        // ColumnLettersToIndex gives a 1-based column, hence the - 1 before
                        // indexing Cells.
                        activesheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                    }
                }

                // D_16 is this sheet's prior-period box; GetValueCustom returns its state as a
                // string for Convert.ToBoolean.
                int[] CellId = GeneralFunctions.ArrayCellId("D_16");
                string ldldSTruoc = GeneralFunctions.GetValueCustom(activesheet, CellId[1] + 1, CellId[0] + 1, "2");

                if (Convert.ToBoolean(ldldSTruoc))
                {
                    // On load isReadDataFile is true, so getSoKyTruoc refills only the AC
                    // comparison column from the prior-year file and leaves user-entered W values
                    // as they are; with the box unticked nothing is loaded.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, true, true, true);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Auto bindata SheetIndex 1
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            { 
                winFpSpread.Sheets[1].Cells[GeneralFunctions.ArrayCellId("D_13")[1], GeneralFunctions.ArrayCellId("D_13")[0]].Value = false;               

                SheetView activesheet = winFpSpread.Sheets[1];
                // Zero-based row 25 (form row 26) stays editable; ButtonClick_1 skips the same row
                // through i + 1 == 26.
                for (int i = 22; i <= 33; i++)
                {
                    if (i != 25)
                    {
                        activesheet.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = true;
                    }
                }
                // D_11 is sheet 1's prior-period box; for this sheet getSoKyTruoc reads column J
                // and fills M.
                int[] CellId = GeneralFunctions.ArrayCellId("D_11");
                string ldldSTruoc = GeneralFunctions.GetValueCustom(activesheet, CellId[1] + 1, CellId[0] + 1, "2");
                if (Convert.ToBoolean(ldldSTruoc))
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, true, true, true);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Auto bindata SheetIndex 2
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {              
                // The D_35 box starts unticked while column P rows 38 to 48 start locked;
                // ButtonClick_2 toggles them together.
                winFpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;

                SheetView activesheet = winFpSpread.Sheets[2];
                // No row is exempt on this sheet; ButtonClick_2 uses an empty exemption list
                // to match.
                for (int i = 38; i <= 48; i++)
                {
                    activesheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                }
                // D_34 is sheet 2's prior-period box, handled with the same R/W/AC columns as
                // sheet 0.
                int[] CellId = GeneralFunctions.ArrayCellId("D_34");
                string ldldSTruoc = GeneralFunctions.GetValueCustom(activesheet, CellId[1] + 1, CellId[0] + 1, "2");
                if (Convert.ToBoolean(ldldSTruoc))
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, true, true, true);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        #endregion

        #region CellChange
        /// <summary>
        /// Forces the edited cell negative when its address appears in the comma-separated
        /// soAmDuong list. iRow and iCol are 1-based, as the - 1 on each Cells index shows. The
        /// address is the column letters, an underscore and the row, so column R, row 48 gives
        /// "R_48".
        /// </summary>
        public static void NhapAmDuong(string soAmDuong, FpSpread winFpSpread, long iRow, long iCol)
        {
            string Id = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
            // The lookarounds require the address to stand as a whole token, so "R_4" does not
            // match inside "R_48" and "AR_48" does not match "R_48". Only values above zero are
            // flipped: 250 becomes -250, while -250 and 0 are left alone.
            if (Regex.IsMatch(soAmDuong, "(?<![A-Za-z0-9_])" + Regex.Escape(Id) + "(?![A-Za-z0-9_])") && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, ((int)iCol) - 1].Value) > 0)
            {
                winFpSpread.ActiveSheet.Cells[(int)iRow - 1, ((int)iCol) - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, ((int)iCol) - 1].Value) * -1;
            }
        }
        /// <summary>
        /// Cell Change form sheet 0
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // On sheet 0 the R and W cells of form rows 48 and 51 are kept negative; the
            // ActiveSheetIndex check stops the same addresses on other sheets from being changed.
            string soaAmDuong = "R_48,W_48,R_51,W_51";
            if (winFpSpread.ActiveSheetIndex == 0)
            {
                NhapAmDuong(soaAmDuong, winFpSpread, iRow, iCol);
            }
        }

        /// <summary>
        /// Cell Change form sheet 1
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }

        /// <summary>
        /// Cell Change form sheet 2
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // On sheet 2 the R and W cells of form rows 43, 44 and 45 are kept negative.
            string soaAmDuong = "R_43,W_43,R_44,W_44,R_45,W_45";
            if (winFpSpread.ActiveSheetIndex == 2)
            {
                NhapAmDuong(soaAmDuong, winFpSpread, iRow, iCol);
            }
        }
        #endregion      


        #region ButtonClick

        /// <summary>
        /// Button Click form sheet 0
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            // idxRow and idxCol are compared with ArrayCellId's values directly, so here they are
            // zero-based, unlike the 1-based iRow and iCol of the CellChange methods.
            SheetView activesheet = winFpSpread.Sheets[0];
            
            int[] CellId1 = GeneralFunctions.ArrayCellId("D_14");
            string MaNganForm = GeneralFunctions.GetValueCustom(activesheet, CellId1[1] + 1, CellId1[0] + 1, "2");           

            if (idxCol == CellId1[0] && idxRow == CellId1[1])
            {
                // Clicking D_14 locks R14 when the box reads unticked and unlocks it when ticked,
                // the same rule AutoBindData_0 applies on load.
                activesheet.Cells[13, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(MaNganForm);
                // Unticking also empties R14 and AD14, so no value stays behind in cells
                // Validate_0 no longer requires.
                if (!Convert.ToBoolean(MaNganForm))
                    activesheet.Cells[13, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "";
                if (!Convert.ToBoolean(MaNganForm))
                    activesheet.Cells[13, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = "";
            }


            int[] CellId = GeneralFunctions.ArrayCellId("D_16");
            string ldldSTruoc = GeneralFunctions.GetValueCustom(activesheet, CellId[1] + 1, CellId[0] + 1, "2");

            if (idxCol == CellId[0] && idxRow == CellId[1])
            {
                // isReadDataFile is false here, so a ticked box with an existing file copies the
                // prior-year values into both AC and W. An unticked box, or a missing file, sets W
                // to 0 on every row that has a template cell in column R.
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(ldldSTruoc), true);
            }

            int[] CellId2 = GeneralFunctions.ArrayCellId("D_22");
            string isTM_XCK = GeneralFunctions.GetValueCustom(activesheet, CellId2[1] + 1, CellId2[0] + 1, "2");
            // Clicking D_22 unlocks the P block when the box is ticked and locks it when unticked.
            if (idxCol == CellId2[0] && idxRow == CellId2[1])
            {
                // Rows 41 to 60, the same rows AutoBindData_0 locks.
                for (int i = 41; i <= 60; i++)
                {
                    // notAtt holds 1-based form row numbers, hence i + 1; form row 54 is
                    // zero-based row 53, the row AutoBindData_0 also leaves editable.
                    List<int> notAtt = new List<int>() { 54 };
                    if (notAtt.Contains(i + 1))
                    {
                        continue;
                    }
                    // The exempt row is never touched here, so it keeps whatever lock state it
                    // already had.
                    activesheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(isTM_XCK);
                }
            }
        }

        /// <summary>
        /// Button Click form sheet 1
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            SheetView activesheet = winFpSpread.Sheets[1];
            int[] CellId = GeneralFunctions.ArrayCellId("D_11");
            string ldldSTruoc = GeneralFunctions.GetValueCustom(activesheet, CellId[1] + 1, CellId[0] + 1, "2");
            if (idxCol == CellId[0] && idxRow == CellId[1])
            {
                // Clicking D_11 behaves like D_16 on sheet 0, using sheet 1's columns J, K and M.
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(ldldSTruoc), true);
            }

            int[] CellId2 = GeneralFunctions.ArrayCellId("D_13");
            string isTM_XCK = GeneralFunctions.GetValueCustom(activesheet, CellId2[1] + 1, CellId2[0] + 1, "2");
            if (idxCol == CellId2[0] && idxRow == CellId2[1])
            {
                for (int i = 22; i <= 33; i++)
                {
                    // Form row 26 is zero-based row 25, the row AutoBindData_1 also leaves
                    // editable.
                    List<int> notAtt = new List<int>() { 26 };
                    if (notAtt.Contains(i + 1))
                    {
                        continue;
                    }
                    activesheet.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(isTM_XCK);
                }
            }
        }

        /// <summary>
        /// Button Click form sheet 2
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            SheetView activesheet = winFpSpread.Sheets[2];
            
            int[] CellId = GeneralFunctions.ArrayCellId("D_34");
            string ldldSTruoc = GeneralFunctions.GetValueCustom(activesheet, CellId[1] + 1, CellId[0] + 1, "2");

            if (idxCol == CellId[0] && idxRow == CellId[1])
            {
                // Clicking D_34 refills or zeroes sheet 2's W column exactly as D_16 does on sheet
                // 0.
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(ldldSTruoc), true);
            }

            int[] CellId2 = GeneralFunctions.ArrayCellId("D_35");
            string isTM_XCK = GeneralFunctions.GetValueCustom(activesheet, CellId2[1] + 1, CellId2[0] + 1, "2");
            // Clicking D_35 locks or unlocks column P rows 38 to 48 to follow the box.
            if (idxCol == CellId2[0] && idxRow == CellId2[1])
            {
                for (int i = 38; i <= 48; i++)
                {
                    List<int> notAtt = new List<int>();
                    if (notAtt.Contains(i + 1))
                    {
                        continue;
                    }
                    activesheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(isTM_XCK);
                }
            }

        }

        #endregion

        #region CheckTheSame
        /// <summary>
        /// lay so ky truoc
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="sheetIndex"></param>
        /// <param name="isReadDataFile"></param>
        /// <param name="isCheckLayDl"> check co lay du lieu tu so ky truoc</param>
        /// <param name="callIsCheck">check goi isCheck</param>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                // Only the first path entry is used; if getPathDataFileOld logged an error and
                // returned an empty list, this indexing throws and the catch below only logs it.
                List<string> getPathstring = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string directory = getPathstring[0];
                
                string directoryPath = directory;

                // Column roles: ActiveRow is the column whose template cells choose the rows (R or
                // J), ActiveRow1 the editable current value (W or K), and ActiveRow2 the
                // prior-year comparison (AC or M), all 1-based.
                SheetView activeSheetView = winFpSpread.Sheets[sheetIndex];
                
                int ActiveRow = 0;
                int ActiveRow1 = 0;
                int ActiveRow2 = 0;
                if (sheetIndex == 0 || sheetIndex == 2)
                {
                    ActiveRow = HTKKFile.ColumnLettersToIndex("R");
                    ActiveRow1 = HTKKFile.ColumnLettersToIndex("W");
                    ActiveRow2 = HTKKFile.ColumnLettersToIndex("AC");
                }
                if (sheetIndex == 1)
                {
                    directoryPath = directory;
                    ActiveRow = HTKKFile.ColumnLettersToIndex("J");
                    ActiveRow1 = HTKKFile.ColumnLettersToIndex("K");
                    ActiveRow2 = HTKKFile.ColumnLettersToIndex("M");
                }

                // The file is read only when it exists and isCheckLayDl is true; any other case
                // falls to the zeroing branch.
                if (System.IO.File.Exists(directoryPath) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo SheetInfos = new HTKKCMCSheetInfo();
                    // GetDetailSheetInfo fills StaticCells from the prior-year XML, and their
                    // RowIndex and ColIndex are 1-based, as the - 1 on each Cells index shows.
                    SheetInfos.GetDetailSheetInfo(directoryPath);

                    // Both loops here start at 1, so StaticCells[0] is never copied or zeroed.
                    for (int i = 1; i < SheetInfos.StaticCells.Count; i++)
                    {
                        if (SheetInfos.StaticCells[i].CellTemplate.ColIndex == ActiveRow)
                        {
                            // A value stored in the file's R (or J) cell lands on the same row of
                            // the current sheet's AC (or M) column, converted to a number.
                            activeSheetView.Cells[SheetInfos.StaticCells[i].CellTemplate.RowIndex - 1, ActiveRow2 - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfos.StaticCells[i].Value);
                            // On load (isReadDataFile true) W stays untouched; on a click it is
                            // overwritten with the same prior-year value.
                            if (!isReadDataFile)
                            {
                                activeSheetView.Cells[SheetInfos.StaticCells[i].CellTemplate.RowIndex - 1, ActiveRow1 - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfos.StaticCells[i].Value);
                            }
                        }
                    }
                }
                else
                {
                    // With no file read, row positions come from the in-memory template for this
                    // sheet instead.
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == ActiveRow)
                        {
                            if (!isReadDataFile)
                            {
                                // On load nothing is written in this branch; on a click the W (or
                                // K) cell of each such row is set to 0.
                                activeSheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, ActiveRow1 - 1].Value = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged but not rethrown, so a failed prior-year load can leave the
                // sheet partly filled while the caller carries on.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Kiem tra chi tieu 
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning"></param>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {


                // A sheet is validated only when its template SheetInfos entry is set; each
                // Validate_N colours its own tab before levelWarning is applied below.
                if (ToKhaiInfo.SheetInfos[0] != null) Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null) Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null) Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                int sheetIndex, levelNotice;
                // levelWarning maps sheet index to level: 2 means pink, 1 yellow, 0 white. Traced:
                // a white tab at level 1 turns yellow, a pink tab at level 1 stays pink, a yellow
                // tab at level 2 turns pink, and level 0 turns any tab white, even one Validate_N
                // coloured.
                foreach (KeyValuePair<int, int> kvp in levelWarning)
                {
                    sheetIndex = kvp.Key;
                    levelNotice = kvp.Value;
                    if (levelNotice == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    {
                        continue;
                    }
                    if (levelNotice == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    {
                        continue;
                    }
                    if (levelNotice == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (levelNotice == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    }
                    else if (levelNotice == 0)
                    {
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                    }
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // levelnotice uses 0 for none, 1 for a warning (yellow) and 2 for an error (pink);
                // this method only ever reaches 0 or 2.
                int sheetIndex = 0;
                int levelnotice = 0;
                SheetView activesheet = winFpSpread.Sheets[0];

                // Row1 is 1-based form row 14; Col2 is the D checkbox and Col1 the R cell that the
                // box makes required.
                int Row1 = 14;
                int Col1 = HTKKFile.ColumnLettersToIndex("R"); //indexCol
                int Col2 = HTKKFile.ColumnLettersToIndex("D"); //indexCol
                if (ConvertHelpers.ConvertToBool(activesheet.Cells[Row1 - 1, Col2 - 1].Value))
                {
                    if (string.IsNullOrEmpty(activesheet.Cells[Row1 - 1, Col1 - 1].Text))
                    {
                        // A ticked box with an empty R14 turns that cell pink with the message
                        // found at cell E_17 and raises the tab to the error level.
                        HTKKFile.SetNodeBackGroundPink(activesheet, Row1 - 1, Col1 - 1, HTKKFile.GetMessage(activesheet, GeneralFunctions.ArrayCellId("E_17")), 0);
                        levelnotice = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(activesheet, Row1 - 1, Col1 - 1);
                    }
                }
                else
                {
                    // When the box is unticked R14 is not required, so any earlier mark on it is
                    // removed.
                    HTKKFile.RemoveValidate(activesheet, Row1 - 1, Col1 - 1);
                }


                int[] CellId = GeneralFunctions.ArrayCellId("D_16");
                string ldldSTruoc = GeneralFunctions.GetValueCustom(activesheet, CellId[1] + 1, CellId[0] + 1, "2");
                // checkSoNamTruoc runs before this method's own tab colouring and may leave the
                // tab yellow or white; the lines below then raise it to pink on an error and keep
                // yellow when there is none.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(ldldSTruoc));

                if (levelnotice == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                {
                    return;
                }
                if (levelnotice == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                {
                    return;
                }
                // Traced: a prior-year mismatch leaves the tab yellow, and an empty R14 then makes
                // it pink; with no mismatch and R14 filled, checkSoNamTruoc sets white and this
                // line agrees.
                if (levelnotice == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (levelnotice == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (levelnotice == 0 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Yellow) winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // levelnotice is never raised in this method, so after checkSoNamTruoc only the
                // last branch can act: the tab turns white unless checkSoNamTruoc left it yellow.
                int sheetIndex = 1;
                int levelnotice = 0;
                SheetView activesheet = winFpSpread.Sheets[1];

                int[] CellId = GeneralFunctions.ArrayCellId("D_11");
                string ldldSTruoc = GeneralFunctions.GetValueCustom(activesheet, CellId[1] + 1, CellId[0] + 1, "2");

                // D_11's state decides whether prior-year mismatches on sheet 1 are flagged.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(ldldSTruoc));

                if (levelnotice == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                {
                    return;
                }
                if (levelnotice == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                {
                    return;
                }
                if (levelnotice == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (levelnotice == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (levelnotice == 0 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Yellow) winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 2;
                int levelnotice = 0;
                SheetView activesheet = winFpSpread.Sheets[2];

                int[] CellId = GeneralFunctions.ArrayCellId("D_34");
                string ldldSTruoc = GeneralFunctions.GetValueCustom(activesheet, CellId[1] + 1, CellId[0] + 1, "2");

                // As in Validate_1, levelnotice stays 0 here; D_34's state decides whether sheet
                // 2's mismatches are flagged.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(ldldSTruoc));

                if (levelnotice == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                {
                    return;
                }
                if (levelnotice == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                {
                    return;
                }
                if (levelnotice == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (levelnotice == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (levelnotice == 0 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Yellow) winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// getpath file
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="sheetIndex"></param>
        /// <returns></returns>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> result = new List<string>();
            try
            {
                // Base path: HTKKConfig.DATAFILES, then TTinChung.mst as a folder, then the sheet
                // template's DataFile name.
                string directory = HTKKConfig.DATAFILES + @"\" + TTinChung.mst + @"\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string TUNGAYKYTRUOC = "";
                string DENNGAYKYTRUOC = "";

                // When either period bound is missing, the base path is returned with no suffix or
                // extension, and callers rely on File.Exists for it.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    result.Add(directory);
                    return result;
                }
                else
                {

                    // Each bound is split on '/' and rebuilt with no separators as first part +
                    // second part + (third part - 1); parts "10", "20" and "30" give "1020" + "29"
                    // = "102029".
                    TUNGAYKYTRUOC = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                    DENNGAYKYTRUOC = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();


                    // Final name: base + "_" + (Nam - 1) + "_" + from + "_" + to + "_" +
                    // VersionXML without dots or underscores + ".xml"; a VersionXML of "2.1_0"
                    // contributes "210".
                    directory = directory + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + TUNGAYKYTRUOC + "_" + DENNGAYKYTRUOC + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                    result.Add(directory);
                }           
            }
            catch (Exception ex)
            {

                // Errors are only logged, so the returned list may be empty.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

            }
            return result;
        }
        /// <summary>
        /// Compares each unlocked current-value cell with the prior-year value on the same row and
        /// marks differences yellow when isCheck is set and the prior-year file exists, then
        /// colours the sheet tab.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                int levelnotice = 0;
                SheetView activesheet = winFpSpread.Sheets[sheetIndex];
                List<string> getPathstring = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                int ActiveRow = 0;
                int ActiveRow1 = 0;
                int ActiveRow2 = 0;
                if (sheetIndex == 0)
                {
                    ActiveRow = HTKKFile.ColumnLettersToIndex("R");
                    ActiveRow1 = HTKKFile.ColumnLettersToIndex("W");
                    ActiveRow2 = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 2)
                {
                    ActiveRow = HTKKFile.ColumnLettersToIndex("R");
                    ActiveRow1 = HTKKFile.ColumnLettersToIndex("W");
                    ActiveRow2 = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    ActiveRow = HTKKFile.ColumnLettersToIndex("J");
                    ActiveRow1 = HTKKFile.ColumnLettersToIndex("K");
                    ActiveRow2 = HTKKFile.ColumnLettersToIndex("M");
                }
                // Every yellow mark carries the display text of zero-based row 23, column E on the
                // last sheet.
                string testGhiChu = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[sheetIndex];
                // Rows are picked here by template cells in the W (or K) column itself, not by R
                // as in getSoKyTruoc.
                for (int i = 1; i < info.StaticCells.Count; i++)
                {
                    // The file check is made for each cell; with no file, no cell is touched and
                    // levelnotice stays 0, so the tab ends white.
                    if (System.IO.File.Exists(getPathstring[0]))
                    {
                        // Locked cells are skipped, keeping whatever mark they already carry.
                        if (info.StaticCells[i].CellTemplate.ColIndex == ActiveRow1 && !activesheet.Cells[info.StaticCells[i].CellTemplate.RowIndex - 1, ActiveRow1 - 1].Locked)
                        {
                            // The template's 1-based row and ActiveRow1 go straight to
                            // GetValueCustom, which takes 1-based positions.
                            string value = GeneralFunctions.GetValueCustom(activesheet, info.StaticCells[i].CellTemplate.RowIndex, ActiveRow1, "NumberCellType");
                            object value1 = activesheet.Cells[info.StaticCells[i].CellTemplate.RowIndex - 1, ActiveRow2 - 1].Value;
                            // Traced: W 100 with AC 90 and the box ticked is marked yellow; W 100
                            // with AC 100 has its mark removed; with the box unticked the mark is
                            // removed whatever the values.
                            if (ConvertHelpers.ConvertToDouble(value) != ConvertHelpers.ConvertToDouble(value1) && isCheck == true)
                            {

                                // A cell already pink keeps its error mark and does not raise
                                // levelnotice.
                                if (activesheet.Cells[info.StaticCells[i].CellTemplate.RowIndex - 1, ActiveRow1 - 1].BackColor != Color.Pink)
                                {
                                    levelnotice = 1;
                                    HTKKFile.SetNodeBackGroundYellow(activesheet, info.StaticCells[i].CellTemplate.RowIndex - 1, ActiveRow1 - 1, testGhiChu);
                                }

                            }
                            else
                            {
                                HTKKFile.RemoveValidate(activesheet, info.StaticCells[i].CellTemplate.RowIndex - 1, ActiveRow1 - 1);
                            }
                        }
                    }
                }
                // levelnotice only reaches 0 or 1 in this method, so the level 2 checks never act
                // here.
                if (levelnotice == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                {
                    return;
                }
                if (levelnotice == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                {
                    return;
                }
                if (levelnotice == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (levelnotice == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (levelnotice == 0) winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

            }
        }
        #endregion
    }
}
