/*
 * Keeps the written-out amount in cell S_33 in step with the numeric value in BF_33 on the first
 * sheet: it recomputes S_33 after every cell change and again after an XML import. Validation
 * reports its result through the first tab's colour, and the caller reads that colour back to
 * decide pass or fail. Every handler logs errors through HTKKFile.Log with the method's name. Some
 * handlers then rethrow the error to the spreadsheet's caller, while others swallow it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
	public class ForeignSupplierSheet03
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

		public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
		{
            try
            {

            }
			catch (Exception exception)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                // Unlike AutoBindData_0, the error is rethrown after logging, so the caller's own
                // handling still runs.
                throw exception;
			}
		}

		/// <summary>
		/// If this fails, the error is logged and a modal message dialog is shown instead of being
		/// rethrown, so the caller never receives the exception.
		/// </summary>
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
		/// The iRow and iCol arguments are not read, so an edit to any cell recomputes S_33 from
		/// BF_33. Both cells are on Sheets[0], whichever sheet is active.
		/// </summary>
		public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
            try
            {
                string value2 = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "BF_33");
                // ArrayCellId returns the column at index 0 and the row at index 1, so Cells is
                // indexed [amountInWordsCell[1], amountInWordsCell[0]] below.
                int[] amountInWordsCell = GeneralFunctions.ArrayCellId("S_33");
                // MoneyToText turns the raw text read from BF_33 into words. The result overwrites
                // whatever S_33 held, so a hand edit to S_33 is lost on the next cell change.
                string value3 = MoneyHelpers.MoneyToText(value2);
                winFpSpread.Sheets[0].Cells[amountInWordsCell[1], amountInWordsCell[0]].Text = value3;
            }
            catch (Exception exception)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
			}
		}

		/// <summary>
		/// The result comes only from the first tab's colour after checkTKChinh has run. Pink gives
		/// false, while Yellow and White both give true. HeaderInfo is not read here.
		/// </summary>
		public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
		{
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
			// This check must come after the checkTKChinh call, because that call sets the colour.
			// Read earlier, it would still show the colour left by the previous validation.
			if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Maps a severity level in num to the first tab's colour: 2 gives Pink, 1 gives Yellow,
		/// and any other value gives White. The info objects and levelWarning are accepted but not
		/// read in this body.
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
                // The error is rethrown so that isValidDuLieuTK, which has no try block, passes
                // the failure on instead of returning a result based on a stale colour.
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
		/// Repeats the CellChange_0 step because imported XML does not raise cell-change events.
		/// Errors are logged and swallowed so the import still completes.
		/// </summary>
		public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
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
			}
		}
	}
}
