/*
 * Handles a four-sheet FarPoint spread for a financial report: load-time defaults, clicks on flag
 * cells, sign checks on edited cells, and validation that colours cells and sheet tabs. A flag
 * cell on each sheet unlocks an input range when ticked, and another flag pulls prior-year figures
 * into the sheet from an earlier saved XML data file. That file's path is built by
 * getPathDataFileOld and used by both getSoKyTruoc (copying) and checkSoNamTruoc (comparing).
 * Sheets 0, 2 and 3 use columns R, W and AC, and sheet 1 uses J, K and M. Tab colours carry state
 * between calls (white 0, yellow 1, pink 2), so a tab is not moved from pink to yellow, and
 * checkSoNamTruoc sets a tab before the later checks read it.
 */
#region Tham chiếu

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Drawing;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

using TAX.HTKK.Utilities.Control;
using System.Reflection;

#endregion

namespace TAX.HTKK.Business
{
	/// <summary>
	/// Every public method takes the spread plus the declaration, common-info, period and header
	/// objects. Sheet-specific work is split into methods with suffixes _0 to _3, matching the
	/// sheet index each one touches.
	/// </summary>
	public class FinancialReportSheetBinder
	{
		// Kiểm tra kỳ
		public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
		{
			// Nếu ok return true, ngược lại return false
			bool isValidKy = true;
			try
			{
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				isValidKy = false;
			}

			return isValidKy;
		}

		/// <summary>
		/// Returns true when at most one of the cells at rows 1 and 2 of column 0 on the first
		/// sheet is true. When both are true, it returns the user's answer to message "0314".
		/// </summary>
		public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread)
		{
			// Nếu ok return true, ngược lại return false
			bool isValidVND = true;
			try
			{
				// thông báo đồng thời tích vào mục Phần phụ lục
				if ((bool)winFpSpread.Sheets[0].Cells[2, 0].Value == (bool)winFpSpread.Sheets[0].Cells[1, 0].Value && (bool)winFpSpread.Sheets[0].Cells[1, 0].Value)
				{
					// The dialog is modal, so frm.Yes is read only after the user closes it.
					frmMessage frm = new frmMessage("0314", "2", "", "Thông báo");
					frm.ShowDialog();
					return frm.Yes;
				}
			}
			catch (Exception ex)
			{
				// A cell whose value is not a bool, null included, makes the cast throw. The
				// exception is logged and the method returns false.
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				isValidVND = false;
			}

			return isValidVND;
		}

		/// <summary>
		/// Sets the first sheet's defaults when it is bound. Cell R12 is editable only while flag
		/// D_12 holds true, and flag D_20 is reset to false.
		/// </summary>
		public void AutoBindData_0(FpSpread winFpSpread,
			HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo,
			HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				SheetView winFpSheet = winFpSpread.Sheets[0];
				int[] arrayCellId = GeneralFunctions.ArrayCellId("D_12");
				string value = GeneralFunctions.GetValueCustom(winFpSheet, arrayCellId[1] + 1, arrayCellId[0] + 1, "2");
				// Convert.ToBoolean on a null string gives false, so an empty flag locks R12. Text
				// other than true or false throws and is rethrown below.
				winFpSheet.Cells[12 - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = Convert.ToBoolean(value) ? false : true;
				// Unlike the GetValueCustom calls, the ArrayCellId result is used here directly as
				// a zero-based column ([0]) and row ([1]).
				winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("D_20")[1], GeneralFunctions.ArrayCellId("D_20")[0]].Value = false;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		/// <summary>
		/// Resets flag D_12 on sheet 1 to false. ButtonClick_1 uses that flag to unlock column I.
		/// </summary>
		public void AutoBindData_1(FpSpread winFpSpread,
		   HTKKCMCToKhaiInfo ToKhaiInfo,
		   HTKKCMCTTinChungInfo TTinChung,
		   HTKKPeriodInfo PeriodInfo,
		   HTKKHeaderInfo HeaderInfo)
		{
			try
			{

				winFpSpread.Sheets[1].Cells[GeneralFunctions.ArrayCellId("D_12")[1], GeneralFunctions.ArrayCellId("D_12")[0]].Value = false;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		/// <summary>
		/// Resets flag D_35 on sheet 2 to false. ButtonClick_2 uses that flag to unlock column P.
		/// </summary>
		public void AutoBindData_2(FpSpread winFpSpread,
			HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo,
			HTKKHeaderInfo HeaderInfo)
		{
			try
			{

				winFpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		/// <summary>
		/// Resets flag D_35 on sheet 3 to false, as AutoBindData_2 does for sheet 2.
		/// </summary>
		public void AutoBindData_3(FpSpread winFpSpread,
		   HTKKCMCToKhaiInfo ToKhaiInfo,
		   HTKKCMCTTinChungInfo TTinChung,
		   HTKKPeriodInfo PeriodInfo,
		   HTKKHeaderInfo HeaderInfo)
		{
			try
			{

				winFpSpread.Sheets[3].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		/// <summary>
		/// idxRow and idxCol are zero-based, since they are compared straight to ArrayCellId
		/// results. Each of the three blocks acts only when the clicked cell is its own flag.
		/// </summary>
		public void ButtonClick_0(FpSpread winFpSpread,
			HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo,
			HTKKHeaderInfo HeaderInfo,
			long idxRow, long idxCol)
		{
			try
			{
				SheetView winFpSheet = winFpSpread.Sheets[0];
				int[] arrayCellId1 = GeneralFunctions.ArrayCellId("D_14");
				int[] arrayCellId2 = GeneralFunctions.ArrayCellId("D_20");
				int[] arrayCellId3 = GeneralFunctions.ArrayCellId("D_12");
				string value2 = GeneralFunctions.GetValueCustom(winFpSheet, arrayCellId3[1] + 1, arrayCellId3[0] + 1, "2");
				// Clicking D_12 locks or unlocks R12 to match the flag. Unticking also clears R12,
				// so no stale amount stays in a locked cell.
				if (idxCol == arrayCellId3[0] && idxRow == arrayCellId3[1])
				{

					winFpSheet.Cells[12 - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = Convert.ToBoolean(value2) ? false : true;
					if(!Convert.ToBoolean(value2))
					winFpSheet.Cells[12 - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "";
				}
				string value = GeneralFunctions.GetValueCustom(winFpSheet, arrayCellId1[1] + 1, arrayCellId1[0] + 1, "2");
				string value1 = GeneralFunctions.GetValueCustom(winFpSheet, arrayCellId2[1] + 1, arrayCellId2[0] + 1, "2");
				if (idxCol == arrayCellId2[0] && idxRow == arrayCellId2[1])
				{
					// Rows 39 to 77 zero-based are rows 40 to 78 on the sheet. Column P in that
					// range is locked or unlocked together with flag D_20.
					for (int i = 20 + 19; i < 77 + 1; i++)
					{
						// Zero-based row 57 (sheet row 58) is skipped, so its lock state never
						// follows D_20.
						if(i == 38 + 19)
						{

						}
						else
						winFpSheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") -1].Locked = Convert.ToBoolean(value1) ? false : true;
					}
				}
				// GiaTri la luu vao file - so truoc
				if (idxCol == arrayCellId1[0] && idxRow == arrayCellId1[1])
				{
					// Ticking D_14 copies prior-year values into the sheet. Unticking zeroes
					// column W for the template's R-column rows. The eighth argument, the flag
					// itself, selects between the two.
					getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(value), true);
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		/// <summary>
		/// Same pattern as ButtonClick_0 for sheet 1. D_12 controls the lock on column I, and D_10
		/// triggers the prior-year copy through columns J, K and M.
		/// </summary>
		public void ButtonClick_1(FpSpread winFpSpread,
			HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo,
			HTKKHeaderInfo HeaderInfo,
			long idxRow, long idxCol)
		{
			// GiaTri la luu vao file - so truoc
			try
			{
				SheetView winFpSheet = winFpSpread.Sheets[1];
				int[] arrayCellId1 = GeneralFunctions.ArrayCellId("D_10");
				int[] arrayCellId2 = GeneralFunctions.ArrayCellId("D_12");

				string value = GeneralFunctions.GetValueCustom(winFpSheet, arrayCellId1[1] + 1, arrayCellId1[0] + 1, "2");

				string value2 = GeneralFunctions.GetValueCustom(winFpSheet, arrayCellId2[1] + 1, arrayCellId2[0] + 1, "2");
				if (idxCol == arrayCellId2[0] && idxRow == arrayCellId2[1])
				{
					// i runs from 21 to 36 zero-based, which is sheet rows 22 to 37 of column I,
					// with no rows skipped.
					for (int i = 19 + 2; i < 35 + 2;i++)
					{
						winFpSheet.Cells[i, HTKKFile.ColumnLettersToIndex("I") -1].Locked = Convert.ToBoolean(value2) ? false : true;
					}
				}
				if (idxCol == arrayCellId1[0] && idxRow == arrayCellId1[1])
				{
					getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(value), true);
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		/// <summary>
		/// Sheet 2 version. D_35 controls column P and D_34 triggers the prior-year copy into
		/// columns W and AC.
		/// </summary>
		public void ButtonClick_2(FpSpread winFpSpread,
			HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo,
			HTKKHeaderInfo HeaderInfo,
			long idxRow, long idxCol)
		{
			// GiaTri la luu vao file - so truoc
			try
			{
				SheetView winFpSheet = winFpSpread.Sheets[2];
				int[] arrayCellId1 = GeneralFunctions.ArrayCellId("D_34");
				int[] arrayCellId2 = GeneralFunctions.ArrayCellId("D_35");

				string value = GeneralFunctions.GetValueCustom(winFpSheet, arrayCellId1[1] + 1, arrayCellId1[0] + 1, "2");

				string value3 = GeneralFunctions.GetValueCustom(winFpSheet, arrayCellId2[1] + 1, arrayCellId2[0] + 1, "2");
				if (idxCol == arrayCellId2[0] && idxRow == arrayCellId2[1])
				{

					// i runs from 39 to 64 zero-based (sheet rows 40 to 65), skipping 47 and 54
					// (sheet rows 48 and 55).
					for (int i = 41 - 2; i < 67 - 2; i++)
					{
						if (i == 49 - 2|| i == 56 - 2)
						{
						}
						else
							winFpSheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = Convert.ToBoolean(value3) ? false : true;
					}
				}
				if (idxCol == arrayCellId1[0] && idxRow == arrayCellId1[1])
				{
					getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(value), true);
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		/// <summary>
		/// Sheet 3 version, with the same flags as sheet 2 but a longer column-P range.
		/// </summary>
		public void ButtonClick_3(FpSpread winFpSpread,
		   HTKKCMCToKhaiInfo ToKhaiInfo,
		   HTKKCMCTTinChungInfo TTinChung,
		   HTKKPeriodInfo PeriodInfo,
		   HTKKHeaderInfo HeaderInfo,
		   long idxRow, long idxCol)
		{
			// GiaTri la luu vao file - so truoc
			try
			{
				SheetView winFpSheet = winFpSpread.Sheets[3];
				int[] arrayCellId1 = GeneralFunctions.ArrayCellId("D_34");
				int[] arrayCellId2 = GeneralFunctions.ArrayCellId("D_35");

				string value = GeneralFunctions.GetValueCustom(winFpSheet, arrayCellId1[1] + 1, arrayCellId1[0] + 1, "2");

				string value3 = GeneralFunctions.GetValueCustom(winFpSheet, arrayCellId2[1] + 1, arrayCellId2[0] + 1, "2");
				if (idxCol == arrayCellId2[0] && idxRow == arrayCellId2[1])
				{
					// i runs from 39 to 75 zero-based (sheet rows 40 to 76), skipping 58 and 65
					// (sheet rows 59 and 66).
					for (int i = 41 - 2; i < 78 - 2; i++)
					{
						if (i == 60 - 2 || i == 67 - 2)
						{
						}
						else
						winFpSheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = Convert.ToBoolean(value3) ? false : true;
					}
				}

				if (idxCol == arrayCellId1[0] && idxRow == arrayCellId1[1])
				{
					getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, false, Convert.ToBoolean(value), true);
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}

		/// <summary>
		/// iRow and iCol are one-based here, as the -1 on every Cells access shows. Only cells
		/// named in listValues on the active first sheet are touched.
		/// </summary>
		public static void CellChange_0(
			FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
			long iRow, long iCol)
		{
			try
			{
				string listValues = "R_74;W_74;";
				if (winFpSpread.ActiveSheetIndex == 0)// b01
				{
					// The key is column letters + "_" + 1-based row, for example "R_74". It is
					// matched against whole entries of the list.
					string currentColRow = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow;
					if ((";" + listValues).IndexOf(";" + currentColRow + ";") >= 0)
					{
						// A positive entry is replaced by its negative: 1500 becomes -1500. Zero
						// and negative values are left as they are, so the rule can run again
						// without flipping signs back.
						if (ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
						{
							winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value
								= ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
						}
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}

		public static void CellChange_1(
			FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
			long iRow, long iCol)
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
		/// Sheet 2 version of the sign rule: each listed R or W cell is forced to be non-positive.
		/// </summary>
		public static void CellChange_2(
			FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
			long iRow, long iCol)
		{
			try
			{
				string listValues = "R_41;W_41;R_42;W_42;R_43;W_43;R_44;W_44;R_46;W_46;R_49;W_49;R_51;W_51;R_57;W_57;R_59;W_59;R_60;W_60;";
				if (winFpSpread.ActiveSheetIndex == 2)// b03
				{
					string currentColRow = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow;
					// Adding ";" in front of the list means every entry, the first included, is
					// enclosed by semicolons. The search therefore matches whole entries only:
					// "R_4" would not match inside ";R_41;".
					if ((";" + listValues).IndexOf(";" + currentColRow + ";") >= 0)
					{
						if (ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
						{
							winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value
								= ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
						}
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}

		/// <summary>
		/// Sheet 3 version of the sign rule, with its own list of R and W cells.
		/// </summary>
		public static void CellChange_3(
	FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
	long iRow, long iCol)
		{
			try
			{
				string listValues = "R_42;W_42;R_43;W_43;R_46;W_46;R_60;W_60;R_62;W_62;R_68;W_68;R_70;W_70;R_71;W_71;";
				if (winFpSpread.ActiveSheetIndex == 3)
				{
					string currentColRow = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow;
					if ((";" + listValues).IndexOf(";" + currentColRow + ";") >= 0)
					{
						if (ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
						{
							winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value
								= ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
						}
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		/// <summary>
		/// Runs each sheet's validation for every sheet slot whose SheetInfo is non-null, then
		/// folds the caller's per-tab levels into the tab colours.
		/// </summary>
		public void isValidDuLieuTK(FpSpread winFpSpread,
			HTKKCMCToKhaiInfo ToKhaiInfo,
		   HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo,
		   HTKKHeaderInfo HeaderInfo,
		   Dictionary<int, int> levelWarning)
		{
			try
			{
				// Validate_0 to Validate_3 index Sheets[0..3] directly. A declaration with fewer
				// than four SheetInfos makes this indexing throw, which is logged and rethrown.
				if (ToKhaiInfo.SheetInfos[0] != null)
					Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
				if (ToKhaiInfo.SheetInfos[1] != null)
					Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
				if (ToKhaiInfo.SheetInfos[2] != null)
					Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
				if (ToKhaiInfo.SheetInfos[3] != null)
					Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

				int parentIndex;
				int childIndex;
				foreach (KeyValuePair<int, int> item in levelWarning)
				{
					parentIndex = item.Key;
					childIndex = item.Value;
					// levelWarning maps a tab index to a level: 2 is pink, 1 is yellow, 0 is
					// white. The same no-downgrade rules as the per-sheet checks apply, so these
					// run after Validate_0 to Validate_3 have set their own colours.
					if (childIndex == 2 && winFpSpread.TabStrip[parentIndex].BackColor == Color.Pink)
					{
						continue;
					}
					if (childIndex == 1 && winFpSpread.TabStrip[parentIndex].BackColor == Color.Yellow)
					{
						continue;
					}
					else
					{
						// Example: a yellow tab with level 2 turns pink. A pink tab with level 1
						// stays pink, because yellow is applied only to a white tab. Level 0 sets
						// white whatever the current colour.
						if (childIndex == 2 && winFpSpread.TabStrip[parentIndex].BackColor != Color.Pink)
							winFpSpread.TabStrip[parentIndex].BackColor = Color.Pink;
						else if (childIndex == 1 && winFpSpread.TabStrip[parentIndex].BackColor == Color.White)
						{
							winFpSpread.TabStrip[parentIndex].BackColor = Color.Yellow;
						}
						else if (childIndex == 0)
						{
							winFpSpread.TabStrip[parentIndex].BackColor = Color.White;
						}
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		/// <summary>
		/// Order matters here. checkSoNamTruoc runs first and may set the tab to white or yellow,
		/// and the starting level is then taken from that colour: 1 for any non-white tab, 0
		/// otherwise.
		/// </summary>
		public void Validate_0(FpSpread winFpSpread,
			HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo,
			HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				int parent = 0;
				SheetView winFpSheet = winFpSpread.Sheets[0];
				int[] arrayCellId1 = GeneralFunctions.ArrayCellId("D_14");
				string value1 = GeneralFunctions.GetValueCustom(winFpSheet, arrayCellId1[1] + 1, arrayCellId1[0] + 1, "2");
				// giá trị kiểm tra số năm trước
				checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, Convert.ToBoolean(value1));
				// validate ==========
				int level = winFpSpread.TabStrip[parent].BackColor != Color.White ? 1 : 0;
				// Passed to SetNodeBackGroundPink as the result code for the R12 error.
				int resultCodeSSS = 0;
				int nodeRow = 12;
				int indexTagHaveNodeRowB01 = HTKKFile.ColumnLettersToIndex("R");
				int indexTagHaveNodeCol = HTKKFile.ColumnLettersToIndex("D");
				// While flag D12 is ticked, an empty R12 is marked pink using the message text
				// found through cell id E_35. Otherwise any earlier mark on R12 is removed.
				if (ConvertHelpers.ConvertToBool(winFpSheet.Cells[nodeRow - 1, indexTagHaveNodeCol - 1].Value))
				{
					if (string.IsNullOrEmpty(winFpSheet.Cells[nodeRow - 1, indexTagHaveNodeRowB01 - 1].Text))
					{
						HTKKFile.SetNodeBackGroundPink(winFpSheet, nodeRow - 1, indexTagHaveNodeRowB01 - 1, HTKKFile.GetMessage(winFpSheet, GeneralFunctions.ArrayCellId("E_35")), resultCodeSSS);
						level = 2;
					}
					else
					{
						HTKKFile.RemoveValidate(winFpSheet, nodeRow - 1, indexTagHaveNodeRowB01 - 1);
					}
				}
				else
				{
					HTKKFile.RemoveValidate(winFpSheet, nodeRow - 1, indexTagHaveNodeRowB01 - 1);
				}

				// A hidden sheet 1 is reported through message "0486" and forces level 2, whatever
				// the cell checks found.
				if (!winFpSpread.Sheets[1].Visible)
				{
					winFpSpread.ResumeLayout();
					// Before the modal message is shown, every running process with this name is
					// ended.
					Process[] processes = Process.GetProcessesByName("ProgressIndicatorTest");
					for (int i = 0; i < processes.Length; i++)
					{
						var process = processes[i];
						process.Kill();
					}
					frmMessage frm = new frmMessage("0486", "3", "3", "Thông báo");
					frm.ShowDialog();
				    level=2;
				}
				
				// Same colour rules as in isValidDuLieuTK. Returning early keeps a tab already at
				// the target colour unchanged, and level 1 on a pink tab also leaves it pink.
				if (level == 2 && winFpSpread.TabStrip[parent].BackColor == Color.Pink) return;
				if (level == 1 && winFpSpread.TabStrip[parent].BackColor == Color.Yellow) return;
				if (level == 2 && winFpSpread.TabStrip[parent].BackColor != Color.Pink)
					winFpSpread.TabStrip[parent].BackColor = Color.Pink;
				else if (level == 1 && winFpSpread.TabStrip[parent].BackColor == Color.White)
					winFpSpread.TabStrip[parent].BackColor = Color.Yellow;
				else if (level == 0)
					winFpSpread.TabStrip[parent].BackColor = Color.White;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		/// <summary>
		/// Validation for sheet 1 is only the prior-year comparison, gated by flag D_10.
		/// </summary>
		public void Validate_1(FpSpread winFpSpread,
			HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo,
			HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				SheetView winFpSheet = winFpSpread.Sheets[1];
				int[] arrayCellId1 = GeneralFunctions.ArrayCellId("D_10");
				string value1 = GeneralFunctions.GetValueCustom(winFpSheet, arrayCellId1[1] + 1, arrayCellId1[0] + 1, "2");
				// giá trị kiểm tra số năm trước
				checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(value1));

			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		/// <summary>
		/// Validation for sheet 2 is only the prior-year comparison, gated by flag D_34.
		/// </summary>
		public void Validate_2(FpSpread winFpSpread,
			HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo,
			HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				SheetView winFpSheet = winFpSpread.Sheets[2];
				int[] arrayCellId1 = GeneralFunctions.ArrayCellId("D_34");
				string value1 = GeneralFunctions.GetValueCustom(winFpSheet, arrayCellId1[1] + 1, arrayCellId1[0] + 1, "2");
				// giá trị kiểm tra số năm trước
				checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(value1));

			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		/// <summary>
		/// Validation for sheet 3 is only the prior-year comparison, gated by flag D_34, as on
		/// sheet 2.
		/// </summary>
		public void Validate_3(FpSpread winFpSpread,
			HTKKCMCToKhaiInfo ToKhaiInfo,
		   HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo,
		   HTKKHeaderInfo HeaderInfo)
		{
			try
			{

				SheetView winFpSheet = winFpSpread.Sheets[3];
				int[] arrayCellId1 = GeneralFunctions.ArrayCellId("D_34");
				string value1 = GeneralFunctions.GetValueCustom(winFpSheet, arrayCellId1[1] + 1, arrayCellId1[0] + 1, "2");
				// giá trị kiểm tra số năm trước
				checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, Convert.ToBoolean(value1));

			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}



		// hàm kiểm  dữ liệu so truoc ====================
		private void getSoKyTruoc(FpSpread winFpSpread,
			HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo,
			HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
		{
			// Fills prior-year columns for one sheet. Errors are logged but not rethrown, so a bad
			// path or unreadable file leaves the sheet unchanged without stopping the click
			// handler.
			try
			{
				// getPathDataFileOld returns an empty list if building the path failed. pathOld[0]
				// then throws, and the catch below logs it.
				List<string> pathOld = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
				string pathDataFileOld = pathOld[0];
				SheetView winFpSheet = winFpSpread.Sheets[sheetIndex];

				// Cột "Số năm trước"
				int intCol1 = 0;
				// cột "Số năm nay"
				int intCol2 = 0;
				// Cột số data kiểm tra
				int intCol3 = 0;
				// intCol1 selects the template cells by column, intCol2 receives the copy, and
				// intCol3 keeps the copy used for comparison. All three are one-based and are
				// reduced by one for Cells.
				if (sheetIndex == 0)
				{
					intCol1 =  HTKKFile.ColumnLettersToIndex("R");
					intCol2 =  HTKKFile.ColumnLettersToIndex("W");
					intCol3 =  HTKKFile.ColumnLettersToIndex("AC");
				}
				else if (sheetIndex == 2 || sheetIndex == 3)
				{
					intCol1 = HTKKFile.ColumnLettersToIndex("R");
					intCol2 = HTKKFile.ColumnLettersToIndex("W");
					intCol3 = HTKKFile.ColumnLettersToIndex("AC");
				}
				else if (sheetIndex == 1)
				{
				    intCol1 = HTKKFile.ColumnLettersToIndex("J");
					intCol2 = HTKKFile.ColumnLettersToIndex("K");
					intCol3 = HTKKFile.ColumnLettersToIndex("M");
				}
				// The old file is read only when it exists and the flag is ticked. Otherwise the
				// else branch zeroes the target column.
				if (File.Exists(pathDataFileOld) && isCheckLayDl)
				{
					HTKKCMCSheetInfo sheetInfoOld = new HTKKCMCSheetInfo();
					sheetInfoOld.GetDetailSheetInfo(pathDataFileOld);
					// Index 0 of StaticCells is skipped by both loops here and in checkSoNamTruoc.
					for (int indexCell = 1; indexCell < sheetInfoOld.StaticCells.Count; indexCell++)
					{
						if (sheetInfoOld.StaticCells[indexCell].CellTemplate.ColIndex == intCol1)
						{
							// Each old value in column intCol1 goes to the same row in intCol3
							// and, unless isReadDataFile is set, also to intCol2. Non-numeric text
							// is passed through ConvertToDouble first.
							winFpSheet.Cells[sheetInfoOld.StaticCells[indexCell].CellTemplate.RowIndex - 1, intCol3 - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoOld.StaticCells[indexCell].Value);
							if (!isReadDataFile)
							{
								winFpSheet.Cells[sheetInfoOld.StaticCells[indexCell].CellTemplate.RowIndex - 1, intCol2 - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoOld.StaticCells[indexCell].Value);
							}
						}

					}
				}
				else
				{
					// Uses the current template's cell positions, so the same rows are reset to 0
					// whether or not an old file exists.
					for (int indexCell = 1; indexCell < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; indexCell++)
					{
						if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[indexCell].CellTemplate.ColIndex == intCol1)
						{
							if (!isReadDataFile)
							{
								winFpSheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[indexCell].CellTemplate.RowIndex - 1, intCol2 - 1].Value = 0;
							}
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
		/// Builds the path of the previous year's saved XML data file. It is one-element on
		/// success; if a step fails, the list is returned empty.
		/// </summary>
		private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo,
			HTKKHeaderInfo HeaderInfo, int sheetIndex)
		{
			List<string> lstPath = new List<string>();
			try
			{
				string pathDataFile, fromDate, dateTo, fullPathDataFile;
				pathDataFile = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;// file dat
				fromDate = "";
				dateTo = "";
				fullPathDataFile = "";
				// Without both period bounds, only the base data-file path, with no year or date
				// suffix, is returned. File.Exists on it then decides whether prior-year data is
				// used.
				if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
				{
					lstPath.Add(pathDataFile);
					return lstPath;
				}
				// data old
				string tuNgay = PeriodInfo.TuNgay;
				// The three slash-separated parts are joined with no separator, and the third is
				// reduced by one. A non-numeric third part converts to 0 and gives -1. Fewer than
				// three parts throws, which is caught below.
				fromDate = tuNgay.Split('/')[0] + tuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(tuNgay.Split('/')[2], 0) - 1).ToString();

				string denNgay = PeriodInfo.DenNgay;
				dateTo = denNgay.Split('/')[0] + denNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(denNgay.Split('/')[2], 0) - 1).ToString();

				// Final name: base path, then "_" with Nam minus one, then "_" with both shifted
				// bounds, then "_" with the declaration version stripped of dots and underscores,
				// then ".xml".
				fullPathDataFile = pathDataFile + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + fromDate + "_" + dateTo + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                lstPath.Add(fullPathDataFile);
			}
			catch (Exception ex)
			{
				// On failure the list is left empty and the error is only logged.
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
			return lstPath;
		}
		// hàm check cot số năm trước với cot số liệu kiểm tra
		private void checkSoNamTruoc(FpSpread winFpSpread,
			HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo,
			HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
		{
			// Compares each unlocked current-year cell with the stored prior-year figure and sets
			// the sheet's tab colour. This runs before Validate_0's own checks read that colour.
			try
			{
				int parent = 0;
				SheetView winFpSheet = winFpSpread.Sheets[sheetIndex];
				// As in getSoKyTruoc, an empty list makes pathOld[0] throw, and the catch at the
				// end logs it.
				List<string> pathOld = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
				int ocIdx1 = 0;
				int ocIdx2 = 0;
				int ocLangTri1 = 0;
				if (sheetIndex == 0)
				{
					ocIdx1 = HTKKFile.ColumnLettersToIndex("R");
					ocIdx2 = HTKKFile.ColumnLettersToIndex("W");
					ocLangTri1 = HTKKFile.ColumnLettersToIndex("AC");
				}
				else if (sheetIndex == 2 || sheetIndex == 3)
				{
					ocIdx1 = HTKKFile.ColumnLettersToIndex("R");
					ocIdx2 = HTKKFile.ColumnLettersToIndex("W");
					ocLangTri1 = HTKKFile.ColumnLettersToIndex("AC");
				}
				else if (sheetIndex == 1)
				{
					ocIdx1 = HTKKFile.ColumnLettersToIndex("J");
					ocIdx2 = HTKKFile.ColumnLettersToIndex("K");
					ocLangTri1 = HTKKFile.ColumnLettersToIndex("M");
				}
				
				// The warning text comes from the last sheet, row 26 of column E.
				string ketquaTimKiem = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
				for (int idxRow = 1; idxRow < sheetInfo.StaticCells.Count; idxRow++)
				{
					// With no old file, no cell is checked and parent stays 0, so the tab is set
					// to white at the end.
					if (File.Exists(pathOld[0]))
					{
						// Only cells in the current-year column that the user can edit are
						// compared. Locked cells keep any earlier mark.
						if (sheetInfo.StaticCells[idxRow].CellTemplate.ColIndex == ocIdx2 && winFpSheet.Cells[sheetInfo.StaticCells[idxRow].CellTemplate.RowIndex - 1, ocIdx2 - 1].Locked == false)
						{
							string value1 = GeneralFunctions.GetValueCustom(winFpSheet, sheetInfo.StaticCells[idxRow].CellTemplate.RowIndex, ocIdx2, "NumberCellType");
							object value2 = winFpSheet.Cells[sheetInfo.StaticCells[idxRow].CellTemplate.RowIndex - 1, ocLangTri1 - 1].Value;
							// Example: W40 holds 1200 and AC40 holds 1000 with the flag ticked, so
							// W40 turns yellow. If the flag is unticked, any mark on W40 is
							// removed.
							if (ConvertHelpers.ConvertToDouble(value1) != ConvertHelpers.ConvertToDouble(value2) && isCheck)
							{
								if (winFpSheet.Cells[sheetInfo.StaticCells[idxRow].CellTemplate.RowIndex - 1, ocIdx2 - 1].BackColor != Color.Pink)
								{
									parent = 1;
									HTKKFile.SetNodeBackGroundYellow(winFpSheet, sheetInfo.StaticCells[idxRow].CellTemplate.RowIndex - 1, ocIdx2 - 1, ketquaTimKiem);
								}
							}
							else
							{
								// Reached when the values match or the flag is unticked. A
								// mismatching cell that is already pink is left untouched, so a
								// pink mark is never downgraded to yellow.
								HTKKFile.RemoveValidate(winFpSheet, sheetInfo.StaticCells[idxRow].CellTemplate.RowIndex - 1, ocIdx2 - 1);
							}
						}
					}
				}
				// parent is only ever 0 or 1 here. A yellow result paints only a white tab, and a
				// clean result resets the tab to white.
				if (parent == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink) return;
				if (parent == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow) return;
				if (parent == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
					winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
				else if (parent == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
					winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
				else if (parent == 0)
					winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
		private HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();
	}
}
