/*
 * Validates and wires up cells of the first sheet of a personal income tax declaration held in a
 * FarPoint spreadsheet. Cell addresses are kept as letter_row strings and turned into index pairs
 * by GeneralFunctions.ArrayCellId on each property read, with element 1 used as the row and
 * element 0 as the column. The validation path checks two text cells for spaces, marks offending
 * cells pink and colours the first tab by warning level. The binding methods lock or unlock three
 * column-O cells depending on whether sheet info 1 exists. The cell-change handler gives those
 * cells formulas taking 5% of the matching column-K amount.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public class PersonalIncomeTaxDeclaration01
    {
        /// <summary>
        /// Addresses of the two text cells that checkTKChinh inspects for spaces.
        /// </summary>
        private string cellId_ct10 = "N_11";
        private string cellId_ct11 = "N_13";
        private string cellId_ct22d = "V_57";
        private string cellId_ct23d = "V_58";
        private string cellId_ct24d = "V_59";
        private string cellId_ct25d = "V_60";
        /// <summary>
        /// Column-K cells of rows 57 to 59 hold the amounts that the CellChange_0 formulas
        /// reference by literal address.
        /// </summary>
        private string cellId_ct22a = "K_57";
        private string cellId_ct23a = "K_58";
        private string cellId_ct24a = "K_59";
        /// <summary>
        /// Column-O cells that PreBindData and AutoBindData_1 lock or unlock and that CellChange_0
        /// fills with formulas.
        /// </summary>
        private string cellId_ct22b = "O_57";
        private string cellId_ct23b = "O_58";
        private string cellId_ct24b = "O_59";
        private string cellId_ct26b = "O_61";
        /// <summary>
        /// Each getter parses its address again on every access, and every Cells lookup below
        /// passes element 1 as the row and element 0 as the column.
        /// </summary>
        private int[] CellId_ct10
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct10);
            }
        }
        private int[] CellId_ct11
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct11);
            }
        }
        private int[] CellId_ct22d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct22d);
            }
        }
        private int[] CellId_ct23d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct23d);
            }
        }
        private int[] CellId_ct24d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct24d);
            }
        }
        private int[] CellId_ct25d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct25d);
            }
        }
        private int[] CellId_ct22a
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct22a);
            }
        }
        private int[] CellId_ct23a
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct23a);
            }
        }
        private int[] CellId_ct24a
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct24a);
            }
        }
        private int[] CellId_ct22b
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct22b);
            }
        }
        private int[] CellId_ct23b
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct23b);
            }
        }
        private int[] CellId_ct24b
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct24b);
            }
        }
        private int[] CellId_ct26b
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct26b);
            }
        }

        #region Kiểm tra dữ liệu bắt buộc và dữ liệu tiêu chí trên tờ khai
        /// <summary>
        /// Runs only the main-sheet check and always returns true, so the outcome shows only as
        /// cell highlights and the tab colour.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // The starting level is the value under key 0 when the dictionary has any entry,
            // otherwise 0, and it seeds the tab colour decision in checkTKChinh.
            int mCurrentLevelWarning = (levelWarning.Count > 0) ? levelWarning[0] : 0;
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, mCurrentLevelWarning);
            return true;
        }

        /// <summary>
        /// Marks a text cell pink when its value contains a space and clears the mark otherwise,
        /// then colours the first tab: 2 gives pink, 1 yellow, anything else white.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int levelWarning)
        {
            try
            {
                // Starting from the caller's level means an incoming 1 still yields a yellow tab
                // when both cells pass, while any space found raises it to 2.
                int mCurrentLevelWarning = levelWarning;

                // The direct string cast throws if the cell holds a non-string value; the catch
                // below logs it and the tab colour is left as it was.
                string sHoTen = (string)sView.Cells[CellId_ct10[1], CellId_ct10[0]].Value;
                string sMST = (string)sView.Cells[CellId_ct11[1], CellId_ct11[0]].Value;

                if (!string.IsNullOrEmpty(sHoTen))
                {
                    // Any single space counts, including a leading or trailing one; for example "A
                    // B" is flagged and "AB" is not.
                    if (sHoTen.Contains(" "))
                    {
                        // The message shown with the pink mark is read from cell E_18 of the same
                        // sheet rather than written here.
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct10[1], CellId_ct10[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")), 0);

                        mCurrentLevelWarning = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, CellId_ct10[1], CellId_ct10[0], false);
                }
                else
                {
                    // An empty or null value clears any earlier mark, so a cell flagged on a
                    // previous run does not stay pink after it is emptied.
                    HTKKFile.RemoveValidate(sView, CellId_ct10[1], CellId_ct10[0], false);
                }

                if (!string.IsNullOrEmpty(sMST))
                {
                    if (sMST.Contains(" "))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct11[1], CellId_ct11[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")), 0);

                        mCurrentLevelWarning = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, CellId_ct11[1], CellId_ct11[0], false);
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct11[1], CellId_ct11[0], false);
                }

                // Only the first tab is recoloured, whichever sheet sView is.
                if (mCurrentLevelWarning == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (mCurrentLevelWarning == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so isValidDuLieuTK still returns true.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Does nothing; its try block is empty.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {

            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Unlocks the three column-O cells when sheet info 1 is present; unlike PreBindData it
        /// never locks them again.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo tSheetInfo = ToKhaiInfo.SheetInfos[1];
                if (tSheetInfo != null)
                {
                    SheetView sView = null;

                    // The cells changed are on sheet 0 even though the condition looks at sheet
                    // info 1.
                    sView = winFpSpread.Sheets[0];

                    sView.Cells[CellId_ct22b[1], CellId_ct22b[0]].Locked = false;
                    sView.Cells[CellId_ct23b[1], CellId_ct23b[0]].Locked = false;
                    sView.Cells[CellId_ct24b[1], CellId_ct24b[0]].Locked = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the locked state of the three column-O cells from whether sheet info 1 exists, so
        /// they are editable only when it does.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sView = null;

                sView = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo tSheetInfo = ToKhaiInfo.SheetInfos[1];
                if (tSheetInfo != null)
                {
                    sView.Cells[CellId_ct22b[1], CellId_ct22b[0]].Locked = false;
                    sView.Cells[CellId_ct23b[1], CellId_ct23b[0]].Locked = false;
                    sView.Cells[CellId_ct24b[1], CellId_ct24b[0]].Locked = false;
                }
                else
                {
                    sView.Cells[CellId_ct22b[1], CellId_ct22b[0]].Locked = true;
                    sView.Cells[CellId_ct23b[1], CellId_ct23b[0]].Locked = true;
                    sView.Cells[CellId_ct24b[1], CellId_ct24b[0]].Locked = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reacts to an edit in column K, rows 57 to 59, by giving the column-O cell on the same
        /// row a new formula.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = null;

                sView = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo tSheetInfo = ToKhaiInfo.SheetInfos[1];
                if (tSheetInfo != null)
                {
                    // Column K is turned into an index once per call and compared with iCol, while
                    // rows are compared with the literal numbers 57, 58 and 59.
                    int iColIndex = HTKKFile.ColumnLettersToIndex("K");

                    if (iCol == iColIndex && iRow == 57)
                    {
                        // The O cell gets 5% of K57 rounded to a whole number; for example K57 =
                        // 1,234,567 gives 61,728.35, shown as 61,728.
                        sView.Cells[CellId_ct22b[1], CellId_ct22b[0]].Formula = "ROUND(K57*0.05,0)";
                    }
                    if (iCol == iColIndex && iRow == 58)
                    {
                        sView.Cells[CellId_ct23b[1], CellId_ct23b[0]].Formula = "ROUND(K58*0.05,0)";
                    }
                    if (iCol == iColIndex && iRow == 59)
                    {
                        sView.Cells[CellId_ct24b[1], CellId_ct24b[0]].Formula = "ROUND(K59*0.05,0)";
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller sees no error.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
