/*
 * Locks and unlocks input cells on the four sheets of a FarPoint spreadsheet tax form, and turns
 * positive entries in certain rows into negatives. The AutoBindData_n methods run against sheet n
 * and lock blocks of cells in column P or I; on sheet 0 they also set the lock on row 12 of column
 * R from the D_12 cell. The ButtonClick_n methods react to a click on a named checkbox cell and
 * lock or unlock the same blocks to match its ticked state, skipping fixed rows. The static
 * CellChange_n methods run NhapAmDuong only when sheet n is the active sheet. Cell names such as
 * D_12 are turned into column and row indexes by GeneralFunctions.ArrayCellId.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state: every method reads and writes the cells of the FpSpread it is given, and no
    /// method here reads the ToKhaiInfo, TTinChung, PeriodInfo or HeaderInfo arguments.
    /// </summary>
    public class TaxFormSheetHandler
    {
        /// <summary>
        /// Khoa cac o nhap lieu khi nap to khai
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView isv = winFpSpread.Sheets[0];
                // ArrayCellId gives the column at index 0 and the row at index 1, which are used
                // directly as Cells indexes; GetValueCustom takes each plus one, in
                // row-then-column order.
                int[] arrD12 = GeneralFunctions.ArrayCellId("D_12");
                string c1value = GeneralFunctions.GetValueCustom(isv, arrD12[1] + 1, arrD12[0] + 1, "2");
                // Cell R12 (row index 11) stays editable only when D_12 holds text that
                // Convert.ToBoolean reads as true; a null string reads as false and locks it,
                // while text other than True or False throws and is logged below.
                isv.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(c1value);
                // D_20 is reset to unticked on load, so column P is locked below to match that
                // state. ButtonClick_0 unlocks it when D_20 is ticked.
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("D_20")[1], GeneralFunctions.ArrayCellId("D_20")[0]].Value = false;
                // Zero-based rows 39 to 74 are sheet rows 40 to 75, and all of them are locked
                // here, including sheet row 59, which ButtonClick_0 never unlocks.
                for (int iRow = 39; iRow <= 74; iRow++)
                {
                    isv.Cells[iRow, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                }

                int[] arrD14 = GeneralFunctions.ArrayCellId("D_14");
                string c3value = GeneralFunctions.GetValueCustom(isv, arrD14[1] + 1, arrD14[0] + 1, "2");
                if (Convert.ToBoolean(c3value))
                {
                }
            }
            catch (Exception ex)
            {
                // A failure is logged under the method name and then thrown again, so the caller
                // still receives it.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView isv = winFpSpread.Sheets[1];
                for (int iRow = 39; iRow <= 48; iRow++)
                {
                    isv.Cells[iRow, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = true;
                }

                int[] arrD10 = GeneralFunctions.ArrayCellId("D_10");
                string c1value = GeneralFunctions.GetValueCustom(isv, arrD10[1] + 1, arrD10[0] + 1, "2");
                if (Convert.ToBoolean(c1value))
                {
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The rows locked here are the ones ButtonClick_2 later toggles through the D_35
                // cell.
                FarPoint.Win.Spread.SheetView isv = winFpSpread.Sheets[2];

                for (int iRow = 39; iRow <= 67; iRow++)
                {
                    isv.Cells[iRow, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                }

                int[] arrD34 = GeneralFunctions.ArrayCellId("D_34");
                string c1value = GeneralFunctions.GetValueCustom(isv, arrD34[1] + 1, arrD34[0] + 1, "2");
                if (Convert.ToBoolean(c1value))
                {
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheet 3 repeats the sheet 2 layout: zero-based rows 39 to 67 of column P,
                // toggled later by ButtonClick_3.
                FarPoint.Win.Spread.SheetView isv = winFpSpread.Sheets[3];

                for (int iRow = 39; iRow <= 67; iRow++)
                {
                    isv.Cells[iRow, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                }

                int[] arrD34 = GeneralFunctions.ArrayCellId("D_34");
                string c1value = GeneralFunctions.GetValueCustom(isv, arrD34[1] + 1, arrD34[0] + 1, "2");
                if (Convert.ToBoolean(c1value))
                {
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        #region Function Auto Cell Change

        /// <summary>
        /// The list holds one-based sheet row numbers as strings because NhapAmDuong matches them
        /// against iRow.ToString(). With sheet 0 active, a positive value entered in row 52 or 55
        /// is negated.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            List<string> Validate_062_Number_Summary = new List<string>
                    {
                        "52",
                        "55"
                    };

            //Tu Dong Nhap Am
            if (winFpSpread.ActiveSheetIndex == 0)
            {
                NhapAmDuong(Validate_062_Number_Summary, winFpSpread, iRow, iCol);
            }
        }

        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The list is empty, so NhapAmDuong matches no row and leaves every cell on sheet 1
            // unchanged.
            List<string> Validate_062_Number_Summary = new List<string>
                    {
 
                    };

            //Tu Dong Nhap Am
            if (winFpSpread.ActiveSheetIndex == 1)
            {
                NhapAmDuong(Validate_062_Number_Summary, winFpSpread, iRow, iCol);
            }
        }

        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // On sheet 2, positive entries in any column of one-based rows 47, 48, 49, 54, 55 and
            // 60 to 62 become negative.
            List<string> Validate_062_Number_Summary = new List<string>
                    {
                        "47",
                        "48",
                        "49",
                        "54",
                        "55",
                        "60",
                        "61",
                        "62"
                    };
            //Tu Dong Nhap Am
            if (winFpSpread.ActiveSheetIndex == 2)
            {
                NhapAmDuong(Validate_062_Number_Summary, winFpSpread, iRow, iCol);
            }
        }

        public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Sheet 3 uses a shorter list than sheet 2, so entries in rows 47 and 48 are not
            // negated here.
            List<string> Validate_062_Number_Summary = new List<string>
                    {
                        "49",
                        "54",
                        "55",
                        "60",
                        "61",
                        "62"
                    };
            //Tu Dong Nhap Am
            if (winFpSpread.ActiveSheetIndex == 3)
            {
                NhapAmDuong(Validate_062_Number_Summary, winFpSpread, iRow, iCol);
            }
        }

        /// <summary>
        /// iRow and iCol are one-based and are reduced by one to index the active sheet, whichever
        /// sheet that is; the column is not checked, so every column of a listed row is affected.
        /// Example: iRow 52 holding 1500 becomes -1500, while 0 or an already negative value is
        /// left as is, so a second call does not flip the sign back.
        /// </summary>
        public static void NhapAmDuong(List<string> cell, FpSpread winFpSpread, long iRow, long iCol)
        {
            string tempRow = iRow.ToString();

            if (cell.IndexOf(tempRow) >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
            {
                winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
            }
        }
        #endregion

        #region Function Click Button

        /// <summary>
        /// click vào input db sẽ action những cell khác của sheet
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            FarPoint.Win.Spread.SheetView isv = winFpSpread.Sheets[0];
            int[] D12 = GeneralFunctions.ArrayCellId("D_12");
            string cValue = GeneralFunctions.GetValueCustom(isv, D12[1] + 1, D12[0] + 1, "2");
            // idxRow and idxCol are compared directly with the ArrayCellId indexes, so this block
            // runs only for a click on D_12 itself.
            if (idxCol == D12[0] && idxRow == D12[1])
            {
                // Unticking D_12 locks R12 and clears the text of both R12 and AC12; ticking it
                // only unlocks R12 and does not change AC12.
                isv.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(cValue);
                if (!Convert.ToBoolean(cValue))
                    isv.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "";
                if (!Convert.ToBoolean(cValue))
                    isv.Cells[11, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = "";
            }
            int[] D20 = GeneralFunctions.ArrayCellId("D_20");
            string CValue = GeneralFunctions.GetValueCustom(isv, D20[1] + 1, D20[0] + 1, "2");
            // Ticking D_20 unlocks column P on zero-based rows 39 to 74, and unticking locks them
            // again, matching the state AutoBindData_0 sets at load.
            if (idxCol == D20[0] && idxRow == D20[1])
            {
                // j runs over zero-based rows 39 to 74.
                for (int j = 39; j <= 74; j++)
                {
                    // bosung holds one-based row numbers, hence the j + 1 test: sheet row 59 (j =
                    // 58) is skipped and keeps the lock AutoBindData_0 gave it.
                    List<int> bosung = new List<int>() { 59 };
                    if (bosung.Contains(j + 1)) { }
                    else
                        isv.Cells[j, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(CValue);
                }
            }
              
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            FarPoint.Win.Spread.SheetView isv = winFpSpread.Sheets[1];
            int[] D12 = GeneralFunctions.ArrayCellId("D_12");
            string cValue = GeneralFunctions.GetValueCustom(isv, D12[1] + 1, D12[0] + 1, "2");
            if (idxCol == D12[0] && idxRow == D12[1])
            {
                for (int j = 22; j <= 48; j++)
                {
                    // Sheet rows 32 and 40 (j = 31 and 39) are skipped; row 40 stays locked from
                    // AutoBindData_1, and no method here sets the lock on row 32.
                    List<int> bosung = new List<int>() { 32,40 };
                    if (bosung.Contains(j + 1)) { }
                    else isv.Cells[j, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(cValue);
                }
            }
        }

        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            FarPoint.Win.Spread.SheetView isv = winFpSpread.Sheets[2];
            int[] D35 = GeneralFunctions.ArrayCellId("D_35");
            string cValue = GeneralFunctions.GetValueCustom(isv, D35[1] + 1, D35[0] + 1, "2");
            // On sheet 2 the toggle cell is D_35, compared by its zero-based column and row like
            // D_12 on sheet 0.
            if (idxCol == D35[0] && idxRow == D35[1])
            {
                for (int j = 39; j <= 67; j++)
                {
                    // Sheet rows 51 and 57 (j = 50 and 56) are skipped, so they keep the lock
                    // AutoBindData_2 gave them.
                    List<int> bosung = new List<int>() { 51,57 };
                    if (bosung.Contains(j + 1)) { }
                    else isv.Cells[j, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(cValue);
                }
            }
        }

        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            FarPoint.Win.Spread.SheetView isv = winFpSpread.Sheets[3];
            int[] D35 = GeneralFunctions.ArrayCellId("D_35");
            string cValue = GeneralFunctions.GetValueCustom(isv, D35[1] + 1, D35[0] + 1, "2");
            if (idxCol == D35[0] && idxRow == D35[1])
            {
                for (int j = 39; j <= 67; j++)
                {
                    // Sheet 3 also skips sheet row 41 (j = 40), so rows 41, 51 and 57 stay locked
                    // after AutoBindData_3.
                    List<int> bosung = new List<int>() { 41,51,57 };
                    if (bosung.Contains(j + 1)) { }
                    else isv.Cells[j, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(cValue);
                }
            }
        }
        #endregion
    }
}
