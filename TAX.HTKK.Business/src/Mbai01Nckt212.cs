/*
 * Fills in and checks one sheet of a declaration held in a FarPoint spreadsheet. A value in P45
 * sets a tier code (1 to 4) in U45, and that tier sets an amount in Y45. A table of detail rows
 * sets columns U and Y from whether column P is positive. AutoBindData_0 and CellChange_0
 * recompute these derived cells. Validate_0 marks wrong cells pink and colours the first tab.
 * isValidDuLieuTK reads that tab colour to give a pass or fail result.
 */
using System;
using FarPoint.Win.Spread;
using System.Drawing;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Collections.Generic;
using System.Reflection;

namespace TAX.HTKK.Business
{
	public class Mbai01Nckt212
	{
		/// <summary>
		/// Fixed cells of the summary block. GeneralFunctions.ArrayCellId turns them into arrays
		/// where index 1 is used as the row and index 0 as the column.
		/// </summary>
		string cellId_CT22_ct4 = "P_45";
		string cellId_CT22_ct5 = "U_45";
		string cellId_CT22_ct6 = "Y_45";

		int[] CellId_CT22_ct4
		{
			get { return GeneralFunctions.ArrayCellId(cellId_CT22_ct4); }
		}
		int[] CellId_CT22_ct5
		{
			get { return GeneralFunctions.ArrayCellId(cellId_CT22_ct5); }
		}
		int[] CellId_CT22_ct6
		{
			get { return GeneralFunctions.ArrayCellId(cellId_CT22_ct6); }
		}
		/// <summary>
		/// ColumnLettersToIndex gives a one-based column, so 1 is subtracted to get the zero-based
		/// index that SheetView.Cells expects.
		/// </summary>
		int idxCT23_ColC { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
		int idxCT23_ColP { get { return HTKKFile.ColumnLettersToIndex("P") - 1; } }
		int idxCT23_ColU { get { return HTKKFile.ColumnLettersToIndex("U") - 1; } }
		int idxCT23_ColY { get { return HTKKFile.ColumnLettersToIndex("Y") - 1; } }
		/// <summary>
		/// Runs when data is bound, so it recomputes only the tier in U45 from P45. It does not
		/// recompute the amount in Y45 and does not touch column Y of the detail rows.
		/// </summary>
		public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				SheetView sViewTK = winFpSpread.Sheets[0];
				HTKKCMCSheetInfo oSheetInfo = ToKhaiInfo.SheetInfos[0];

				XuLyCT22_ct5(sViewTK);

				// The template row start is one-based. The table covers RowsValues.Count rows, so
				// with a start of 20 and 3 rows, zero-based rows 19 to 21 are visited.
				int rowStart = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart - 1;
				int rowEnd = rowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
				for (int iRow = rowStart; iRow <= rowEnd; iRow++)
				{
					double ctt22P = Convert.ToDouble(sViewTK.Cells[iRow, idxCT23_ColP].Value);
					if (ctt22P > 0)
					{
						sViewTK.Cells[iRow, idxCT23_ColU].Value = 4;
					}
					else
					{
						sViewTK.Cells[iRow, idxCT23_ColU].Value = 0;
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// iRow and iCol come in one-based, which is why each comparison and cell access subtracts
		/// 1.
		/// </summary>
		public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				int activeSheet = winFpSpread.ActiveSheetIndex;
				HTKKCMCSheetInfo oSheetInfo = ToKhaiInfo.SheetInfos[0];

				#region Sheet 01

				if (activeSheet == 0)
				{
					SheetView sViewTK = winFpSpread.Sheets[0];

					// The tier must be recomputed before the amount, because XuLyCT22_ct6 reads
					// the U45 value that XuLyCT22_ct5 has just written.
					if (iRow - 1 == CellId_CT22_ct4[1] && iCol - 1 == CellId_CT22_ct4[0])
					{
						XuLyCT22_ct5(sViewTK);
						XuLyCT22_ct6(sViewTK);
					}

					int rowStart = oSheetInfo.Tables[0].Location.DataLocationTemplateRowStart - 1;
					int rowEnd = rowStart + oSheetInfo.Tables[0].RowsValues.Count - 1;
					// Only an edit in column P inside the detail table's row range resets that
					// row's U and Y. Edits anywhere else leave them as they are.
					if (iCol - 1 == idxCT23_ColP && iRow - 1 >= rowStart && iRow - 1 <= rowEnd)
					{
						double ctt24P = Convert.ToDouble(sViewTK.Cells[(int)iRow - 1, idxCT23_ColP].Value);
						if (ctt24P > 0)
						{
							sViewTK.Cells[(int)iRow - 1, idxCT23_ColU].Value = 4;
							sViewTK.Cells[(int)iRow - 1, idxCT23_ColY].Value = 1000000;
						}
						else
						{
							sViewTK.Cells[(int)iRow - 1, idxCT23_ColU].Value = 0;
							sViewTK.Cells[(int)iRow - 1, idxCT23_ColY].Value = 0;
						}
					}
				}

				#endregion
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
		{
			try
			{
				int iActiveColIdx = winFpSpread.ActiveSheet.ActiveColumnIndex;
				int iActiveRowIdx = winFpSpread.ActiveSheet.ActiveRowIndex;
				int iActiveSheet = winFpSpread.ActiveSheetIndex;
				SheetView sViewTK = winFpSpread.Sheets[0];
				HTKKCMCSheetInfo oSheetInfo = ToKhaiInfo.SheetInfos[0];
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
			// The tab colour set by Validate_0 is the only result passed back, so the check must
			// run first.
			Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
			// This relies on Validate_0 having just recoloured the tab. Any tab colour other
			// than white, including the yellow used for checkOut 1, counts as invalid.
			if (winFpSpread.TabStrip[0].BackColor != Color.White) return false;

			return true;
		}

		// Validate dữ liệu tờ khai
		public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				SheetView sViewTK = winFpSpread.Sheets[0];
				HTKKCMCSheetInfo oSheetInfo = ToKhaiInfo.SheetInfos[0];

				// 2 means at least one cell was marked pink. No code in this method sets 1, so the
				// yellow branch below is not reached from here.
				int checkOut = 0;
				// These are the two messages attached to pink cells: the E15 text for an empty
				// column C, and the E17 text for a wrong amount.
				string tKhai411 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_15"));
				string tKhai414 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_17"));

				#region Kiểm tra chi tiêu tờ khai

				#region Kiểm tra phạm vi sử dụng
				int ctt22ct5 = Convert.ToInt32(sViewTK.Cells[CellId_CT22_ct5[1], CellId_CT22_ct5[0]].Value);
				double ctt22ct6 = Convert.ToDouble(sViewTK.Cells[CellId_CT22_ct6[1], CellId_CT22_ct6[0]].Value);
				double ctt22ct6Value = 0;
				// The amount must match the tier or be half of it. For example, tier 2 accepts
				// only 2,000,000 or 1,000,000. Any other tier, including 0, leaves the expected
				// value at 0, so only 0 is accepted.
				if (ctt22ct5 == 1) ctt22ct6Value = 3000000;
				else if (ctt22ct5 == 2) ctt22ct6Value = 2000000;
				else if (ctt22ct5 == 3) ctt22ct6Value = 1500000;
				else if (ctt22ct5 == 4) ctt22ct6Value = 1000000;
				if (ctt22ct6 != ctt22ct6Value && ctt22ct6 != (ctt22ct6Value / 2))
				{
					HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_CT22_ct6[1], CellId_CT22_ct6[0], tKhai414);
					checkOut = 2;
				}
				else
				{
					HTKKFile.RemoveValidate(sViewTK, CellId_CT22_ct6[1], CellId_CT22_ct6[0]);
				}
				#endregion

				#region Kiểm tra chi tiết người phụ thuộc

				HTKKCMCTableInfo oTable = oSheetInfo.Tables[0];
				int rowStart = oTable.Location.DataLocationTemplateRowStart - 1;
				// One array is reused for every row and only slots 0, 1 and 3 are overwritten.
				// Slot 2 stays null, and the table's row layout must have at least four cells.
				string[] rowValues = new string[oTable.RowsInfo.Cells.Count];

				for (int j = 0; j < oTable.RowsValues.Count; j++)
				{
					rowValues[0] = sViewTK.Cells[rowStart + j, idxCT23_ColC].Text;
					rowValues[1] = sViewTK.Cells[rowStart + j, idxCT23_ColP].Text;
					rowValues[3] = Convert.ToString(sViewTK.Cells[rowStart + j, idxCT23_ColY].Value);

					// Rows the helper says need no checking have earlier pink marks cleared from
					// columns C and Y, so old errors do not stay after a row is emptied.
					bool isValidate = GeneralFunctions.HaveToValidateRow(oTable.RowsInfo, rowValues);
					if (!isValidate)
					{
						HTKKFile.RemoveValidate(sViewTK, rowStart + j, idxCT23_ColC);
						HTKKFile.RemoveValidate(sViewTK, rowStart + j, idxCT23_ColY);
						continue;
					}

					#region cttt23 cột C
					if (string.IsNullOrEmpty(rowValues[0]))
					{
						HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + j, idxCT23_ColC, tKhai411);
						checkOut = 2;
					}
					else HTKKFile.RemoveValidate(sViewTK, rowStart + j, idxCT23_ColC);
					#endregion

					#region cttt23 cột Y
					double ctt23Y = ConvertHelpers.ConvertToDouble(rowValues[3]);
					// Each detail amount must be exactly 1,000,000 or 500,000. A blank cell
					// converts to a value outside these and is marked.
					if (ctt23Y != 1000000 && ctt23Y != 500000)
					{
						HTKKFile.SetNodeBackGroundPink(sViewTK, rowStart + j, idxCT23_ColY, tKhai414);
						checkOut = 2;
					}
					else HTKKFile.RemoveValidate(sViewTK, rowStart + j, idxCT23_ColY);
					#endregion
				}
				#endregion

				#endregion

				#region Định dạng màu tab tờ khai

				if (checkOut == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
				else if (checkOut == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
				else winFpSpread.TabStrip[0].BackColor = Color.White;

				#endregion
			}
			catch (Exception ex)
			{
				// Any exception counts as a failure, so isValidDuLieuTK then returns false.
				winFpSpread.TabStrip[0].BackColor = Color.Pink;
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Tiers use strict greater-than checks. For example, 5,000,000,000 is not above the second
		/// limit but is above 2,000,000,000, so it gets tier 3. Zero or a negative value gives 0.
		/// If P45 cannot be converted, U45 is left unchanged and the error is logged.
		/// </summary>
		private void XuLyCT22_ct5(SheetView sViewTK)
		{
			try
			{
				double ctt22ct4 = Convert.ToDouble(sViewTK.Cells[CellId_CT22_ct4[1], CellId_CT22_ct4[0]].Value);
				double tt13QDNN2019063013 = 10000000000;
				double tt13QDNN2019063012 = 5000000000;
				double tt13QDNN4919051712 = 2000000000;
				if (ctt22ct4 > tt13QDNN2019063013) sViewTK.Cells[CellId_CT22_ct5[1], CellId_CT22_ct5[0]].Value = 1;
				else if (ctt22ct4 > tt13QDNN2019063012) sViewTK.Cells[CellId_CT22_ct5[1], CellId_CT22_ct5[0]].Value = 2;
				else if (ctt22ct4 > tt13QDNN4919051712) sViewTK.Cells[CellId_CT22_ct5[1], CellId_CT22_ct5[0]].Value = 3;
				else if (ctt22ct4 > 0) sViewTK.Cells[CellId_CT22_ct5[1], CellId_CT22_ct5[0]].Value = 4;
				else sViewTK.Cells[CellId_CT22_ct5[1], CellId_CT22_ct5[0]].Value = 0;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Turns the tier into its full amount (1 gives 3,000,000 and 4 gives 1,000,000), and any
		/// other code gives 0. These are the same amounts Validate_0 expects for Y45.
		/// </summary>
		private void XuLyCT22_ct6(SheetView sViewTK)
		{
			try
			{
				int ctt22ct5 = Convert.ToInt32(sViewTK.Cells[CellId_CT22_ct5[1], CellId_CT22_ct5[0]].Value);
				if (ctt22ct5 == 1) sViewTK.Cells[CellId_CT22_ct6[1], CellId_CT22_ct6[0]].Value = 3000000;
				else if (ctt22ct5 == 2) sViewTK.Cells[CellId_CT22_ct6[1], CellId_CT22_ct6[0]].Value = 2000000;
				else if (ctt22ct5 == 3) sViewTK.Cells[CellId_CT22_ct6[1], CellId_CT22_ct6[0]].Value = 1500000;
				else if (ctt22ct5 == 4) sViewTK.Cells[CellId_CT22_ct6[1], CellId_CT22_ct6[0]].Value = 1000000;
				else sViewTK.Cells[CellId_CT22_ct6[1], CellId_CT22_ct6[0]].Value = 0;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}
	}
}
