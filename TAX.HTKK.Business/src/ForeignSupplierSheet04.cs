/*
 * Runs a second sheet of the same form the same way as Sheet03: a cell change rewrites S_33 in
 * words from BF_33, and validation signals its result through the first tab's colour. A button
 * click on a fixed cell opens the BangKe_04_NCCNN_TT80.xls list through
 * GeneralFunctions.ShowBangKe. Errors are logged by method name and then rethrown or swallowed,
 * depending on the handler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
	public class ForeignSupplierSheet04
	{
		public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{

			}
			catch (Exception exception)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
			}
		}

		public void UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{

			}
			catch (Exception exception)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
			}
		}

        private void ShowBangKe(string sFileName)
        {
            try
            {

            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                frmMessage frmMessage = new frmMessage("0433", "3", "", "Thông báo");
                frmMessage.ShowDialog();
            }
        }

        /// <summary>
        /// Works like the Sheet03 handler: the cell arguments are ignored and S_33 on Sheets[0] is
        /// overwritten after every edit. ArrayCellId gives the column first and the row second,
        /// hence the swapped indexing.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				string value2 = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "BF_33");
				int[] amountInWordsCell = GeneralFunctions.ArrayCellId("S_33");
				string value3 = MoneyHelpers.MoneyToText(value2);
				winFpSpread.Sheets[0].Cells[amountInWordsCell[1], amountInWordsCell[0]].Text = value3;
			}
			catch (Exception exception)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
				// The error is rethrown after logging so the spreadsheet event's caller can react
				// to it.
				throw exception;
			}
		}

		/// <summary>
		/// Returns false only when checkTKChinh has left the first tab Pink. A Yellow tab still
		/// passes. HeaderInfo is not used.
		/// </summary>
		public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
		{
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// Turns the level in num into a tab colour: 2 gives Pink, which isValidDuLieuTK treats as
		/// failure, 1 gives Yellow, and anything else gives White.
		/// </summary>
		private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			try
			{
				int num = 0;
				if (num == 2)
				{
					sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
				}
				else if (num == 1)
				{
					sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
				}
				else
				{
					sView.FpSpread.TabStrip[0].BackColor = Color.White;
				}
			}
			catch (Exception exception)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
				throw exception;
			}
		}

		public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{

			}
			catch (Exception exception)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
			}
		}

		/// <summary>
		/// This handler does not take the clicked cell as arguments, as Sheet03's does. It reads
		/// the position from the active sheet's active cell, and DicSheet is accepted but not read.
		/// Errors are logged and not rethrown.
		/// </summary>
		public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
		{
			try
			{
				int activeColumnIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
				int activeRowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;
				int activeSheetIndex = winFpSpread.ActiveSheetIndex;
				SheetView activeSheet = winFpSpread.Sheets[0];
				HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
				// FarPoint indices are zero-based, so row 10, column 1 is the eleventh row, second
				// column. A click on any other cell falls through and does nothing.
				if (activeRowIndex == 10 && activeColumnIndex == 1)
				{
                    // This calls the shared GeneralFunctions helper with the list's file name. The
                    // method returns straight after opening it.
                    GeneralFunctions.ShowBangKe("BangKe_04_NCCNN_TT80.xls");
					return;
				}
			}
			catch (Exception exception)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
			}
		}
	}
}
