/*
 * Drives a tax declaration form with one appendix sheet. A flag cell is kept at 1 when appendix
 * sheet 1 is present and at 0 when it is not. Edits to one row recheck cell locking, edits to key
 * columns on the appendix copy column AE beside them, and a button opens a listing workbook.
 * AutoBindData_0 must run before Refresh_1 because it stores the declaration that Refresh_1 reads.
 * ExportXML_0 adds a step to XML export, and it and isValidDuLieuTK are the only handlers that
 * rethrow after logging.
 */
using System;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Collections.Generic;
using System.Xml;
namespace TAX.HTKK.Business
{
    public class Tncn06Tt80Handler283
    {
        #region local variable
        /// <summary>
        /// Flag cell address. Element 1 serves as the row index and element 0 as the column index.
        /// </summary>
        private int[] cellTemPhuLuc = GeneralFunctions.ArrayCellId("AB_27");
        /// <summary>
        /// CellChange_0 reads only element 1, the row, from this address.
        /// </summary>
        private int[] cellKhaiThay = GeneralFunctions.ArrayCellId("F_7");

        /// <summary>
        /// Set by AutoBindData_0, so Refresh_1 can reach the appendix state without a declaration
        /// parameter.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        #endregion

        #region interface

        /// <summary>
        /// Keeps ToKhaiInfo for Refresh_1 and sets the flag cell to 1 when appendix sheet
        /// 1 exists, 0 when it is null. Failures are logged and swallowed.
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
        /// Fires only when iRow equals the cellKhaiThay row plus one, so a stored row of 4 matches
        /// iRow 5. checkLockUnLockCells then gets -1 for both position arguments.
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
        /// Column numbers from ColumnLettersToIndex and iRow are both treated as 1-based, so 1 is
        /// subtracted before each cell access.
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

                // With no appendix sheet 1 this is null, the Tables access throws, and the catch
                // only logs the error.
                HTKKCMCSheetInfo Sheet = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo Table1 = Sheet.Tables[0];
                HTKKCMCTableInfo Table2 = Sheet.Tables[1];
                int StartRow1 = Table1.Location.DataLocationTemplateRowStart;
                int StartRow2 = Table2.Location.DataLocationTemplateRowStart;

                // Rows in the first table run from StartRow1 up to but not including StartRow2.
                // With StartRow1 5 and StartRow2 15, an edit in S at iRow 9 writes AE into W on
                // 0-based row 8.
                if (iCol == ColumMCKT && iRow >= StartRow1 && iRow < StartRow2)
                {
                    sheetView.Cells[(int)iRow - 1, ColumMST - 1].Value = sheetView.Cells[(int)iRow - 1, ColumPlan - 1].Value;
                }
                // Any row from StartRow2 down counts as the second table, where an edit in M
                // copies AE into P.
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

                // Ignores idxRow/idxCol and reads the active cell instead. Only 0-based row 6, column
                // 1 opens the listing.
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
        /// Always returns true without inspecting the sheet, so no warnings are added to
        /// levelWarning.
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
                // Takes the appendix state from the ToKhaiInfo passed in, so this does not depend
                // on AutoBindData_0 having run.
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Relies on _ToKhaiInfo set by AutoBindData_0. If binding never ran, the null error is
        /// logged and the flag is left unchanged.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {

                // actionType is ignored, so each refresh only rewrites the flag.
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Passes the XML node to GeneralFunctions.FillDataMstCu during export. A failure is logged
        /// and then rethrown, so the caller sees it.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                GeneralFunctions.FillDataMstCu(xmlNode);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
