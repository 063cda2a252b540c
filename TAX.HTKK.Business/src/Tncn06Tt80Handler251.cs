/*
 * Handles events for a tax declaration form with one appendix sheet. It keeps a flag cell set to 1
 * or 0 depending on whether appendix sheet 1 exists, rechecks cell locking when one row is edited,
 * copies column AE into a companion column on the appendix, and opens a listing workbook from a
 * button. AutoBindData_0 stores the declaration that Refresh_1 later reads, so it must run first.
 * Every handler logs its exceptions, and only isValidDuLieuTK rethrows them.
 */
using System;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Collections.Generic;
namespace TAX.HTKK.Business
{
    public class Tncn06Tt80Handler251
    {
        #region local variable
        /// <summary>
        /// Cell holding the appendix flag. Element 1 is used as the row index and element 0 as the
        /// column index wherever it is written.
        /// </summary>
        private int[] cellTemPhuLuc = GeneralFunctions.ArrayCellId("AB_27");
        /// <summary>
        /// Only element 1, the row, is read, by CellChange_0.
        /// </summary>
        private int[] cellKhaiThay = GeneralFunctions.ArrayCellId("F_7");

        /// <summary>
        /// Captured by AutoBindData_0 because Refresh_1 receives no declaration of its own.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        #endregion

        #region interface

        /// <summary>
        /// Keeps ToKhaiInfo for Refresh_1 and writes 1 to the flag cell when appendix
        /// sheet 1 exists, 0 when it is null. Errors are logged, not rethrown.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                sView.Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs only for edits on the cellKhaiThay row. iRow is compared with that row plus one, so
        /// a stored row of 10 fires at iRow 11. The -1, -1 arguments go to checkLockUnLockCells
        /// unchanged.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                if (iRow == cellKhaiThay[1] + 1)
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// iRow and the ColumnLettersToIndex results are treated as 1-based, which is why each cell
        /// index subtracts 1.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int ColumPlan = HTKKFile.ColumnLettersToIndex("AE");
                int ColumMCKT = HTKKFile.ColumnLettersToIndex("S");
                int ColumMST = HTKKFile.ColumnLettersToIndex("W");
                int ColumMCKT1 = HTKKFile.ColumnLettersToIndex("M");
                int ColumMST1 = HTKKFile.ColumnLettersToIndex("P");
                SheetView sheetView = winFpSpread.Sheets[1];

                // When SheetInfos[1] is null, reading Tables throws, the catch logs the error, and
                // nothing is copied.
                HTKKCMCSheetInfo Sheet = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo Table1 = Sheet.Tables[0];
                HTKKCMCTableInfo Table2 = Sheet.Tables[1];
                int StartRow1 = Table1.Location.DataLocationTemplateRowStart;
                int StartRow2 = Table2.Location.DataLocationTemplateRowStart;

                // Example: with StartRow1 8 and StartRow2 20, an edit in S at iRow 12 copies AE
                // into W on 0-based row 11. The same edit at iRow 20 is ignored because that row
                // belongs to the second table.
                if (iCol == ColumMCKT && iRow >= StartRow1 && iRow < StartRow2)
                {
                    sheetView.Cells[(int)iRow - 1, ColumMST - 1].Value = sheetView.Cells[(int)iRow - 1, ColumPlan - 1].Value;
                }
                // The second table uses M as the edited column and P as the target, with no upper
                // row bound.
                if (iCol == ColumMCKT1 && iRow >= StartRow2)
                {
                    sheetView.Cells[(int)iRow - 1, ColumMST1 - 1].Value = sheetView.Cells[(int)iRow - 1, ColumPlan - 1].Value;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {

                // Uses the active cell, not idxRow/idxCol. Row 6, column 1 is 0-based.
                int col = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int row = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (row == 6 && col == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_06_1_TNCN_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Performs no checks and always returns true, leaving levelWarning untouched.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Reads the ToKhaiInfo argument rather than the stored field, so this works even
                // if AutoBindData_0 never ran.
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Depends on AutoBindData_0 having run first. Before that, _ToKhaiInfo is null and the
        /// error is only logged.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {

                // actionType is not read, so every refresh only recomputes the flag.
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
