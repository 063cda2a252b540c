/*
 * Binds, recalculates and validates a one-sheet declaration held in a FarPoint spread with two
 * tables: a detail table (Tables[0]) and a totals table (Tables[1]) filled from it. PreBindData
 * formats number cells from the stored row values. AutoBindData_0 keeps the declaration in
 * _ToKhaiInfo, reapplies cell types from what the sheet shows, and fills header cells. After
 * edits, clears and refreshes, TongTheoLoaiTien copies the detail rows into the totals table, and
 * CapNhatLaiCellType reformats both tables so that blank or VND rows get format "0" and other
 * currencies get "0,00". Validate_0 marks duplicate or incomplete detail rows pink and colours the
 * first tab; most methods log exceptions through HTKKFile.Log and carry on instead of throwing.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
	public class DeclarationSheetBinder5
	{
		/// <summary>
		/// Format argument handed to InsertNumberCell for rows whose currency code is neither blank
		/// nor "VND"; other rows get "0". Example: code "USD" gives "0,00", while "VND" or "" gives
		/// "0".
		/// </summary>
		private string DEFAULT_LOAI_TIEN_KHAC = "0,00";

		/// <summary>
		/// Column positions as returned by ColumnLettersToIndex. They are passed unchanged to the
		/// GeneralFunctions helpers and are lowered by one before indexing sView.Cells directly.
		/// </summary>
		private int col2_Tb1 = HTKKFile.ColumnLettersToIndex("C");

		private int col3_Tb1 = HTKKFile.ColumnLettersToIndex("J");

		private int col4_Tb1 = HTKKFile.ColumnLettersToIndex("L");

		private int col5_Tb1 = HTKKFile.ColumnLettersToIndex("M");

		private int col6_Tb1 = HTKKFile.ColumnLettersToIndex("P");

		private int col7_Tb1 = HTKKFile.ColumnLettersToIndex("S");

		private int col8_Tb1 = HTKKFile.ColumnLettersToIndex("V");

		private int col9_Tb1 = HTKKFile.ColumnLettersToIndex("AB");

		/// <summary>
		/// col3Ma_Tb1 and colMaTien_Tb2 both resolve to column AH, so the currency code sits in the
		/// same sheet column for both tables. CapNhatLaiCellType relies on this when it reads the
		/// totals' code through col3Ma_Tb1.
		/// </summary>
		private int col3Ma_Tb1 = HTKKFile.ColumnLettersToIndex("AH");

		// thiết lập giá trị cho các cột có công thức 
		private int col7Formula_Tb1 = HTKKFile.ColumnLettersToIndex("AE");


		private int colMaTien_Tb2 = HTKKFile.ColumnLettersToIndex("AH");

		/// <summary>
		/// colTien_Tb2 resolves to C, the same column as col2_Tb1.
		/// </summary>
		private int colTien_Tb2 = HTKKFile.ColumnLettersToIndex("C");

		/// <summary>
		/// Set only by AutoBindData_0. CellChange_0, ClearData_0 and Refresh_0 rebuild totals from
		/// it, so AutoBindData_0 must run first; otherwise TongTheoLoaiTien meets a null
		/// declaration and only logs the exception.
		/// </summary>
		private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
		/// <summary>
		/// Sets the number cells of both tables from the stored row values rather than from the
		/// sheet. For detail row j, RowValue positions 4, 6, 7, 8 and 9 go to columns L, P, S, V
		/// and AB, each with the validation of the same cell position, and RowValue[11] is the
		/// currency code that picks the format.
		/// </summary>
		public void PreBindData(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

				#region Table 2
				HTKKCMCTableInfo Table = ToKhaiInfo.SheetInfos[0].Tables[0];
				int dataStartRow = Table.Location.DataLocationTemplateRowStart;
				for (int j = 0; j < Table.RowsValues.Count; j++)
				{
					string Col_4 = Table.RowsValues[j].RowValue[4];
					string Col_6 = Table.RowsValues[j].RowValue[6];
					string Col_7 = Table.RowsValues[j].RowValue[7];
					string Col_8 = Table.RowsValues[j].RowValue[8];
					string Col_9 = Table.RowsValues[j].RowValue[9];
					string col_3_Ma = Table.RowsValues[j].RowValue[11];

					HTKKCMCValidate ctrv12 = Table.RowsInfo.Cells[4].Validate;
					HTKKCMCValidate ctrv13 = Table.RowsInfo.Cells[6].Validate;
					HTKKCMCValidate ctrv14 = Table.RowsInfo.Cells[7].Validate;
					HTKKCMCValidate ctrv15 = Table.RowsInfo.Cells[8].Validate;
					HTKKCMCValidate ctrv16 = Table.RowsInfo.Cells[9].Validate;
					GeneralFunctions.InsertNumberCell(sView, dataStartRow + j, col4_Tb1, Col_4, ctrv12, col_3_Ma != "" && col_3_Ma != "VND" ? DEFAULT_LOAI_TIEN_KHAC : "0");
					GeneralFunctions.InsertNumberCell(sView, dataStartRow + j, col6_Tb1, Col_6, ctrv13, col_3_Ma != "" && col_3_Ma != "VND" ? DEFAULT_LOAI_TIEN_KHAC : "0");
					GeneralFunctions.InsertNumberCell(sView, dataStartRow + j, col7_Tb1, Col_7, ctrv14, col_3_Ma != "" && col_3_Ma != "VND" ? DEFAULT_LOAI_TIEN_KHAC : "0");
					GeneralFunctions.InsertNumberCell(sView, dataStartRow + j, col8_Tb1, Col_8, ctrv15, col_3_Ma != "" && col_3_Ma != "VND" ? DEFAULT_LOAI_TIEN_KHAC : "0");
					GeneralFunctions.InsertNumberCell(sView, dataStartRow + j, col9_Tb1, Col_9, ctrv16, col_3_Ma != "" && col_3_Ma != "VND" ? DEFAULT_LOAI_TIEN_KHAC : "0");
				}
				#endregion

				#region table 3
				HTKKCMCTableInfo Table2 = ToKhaiInfo.SheetInfos[0].Tables[1];
				int dataStartRow_t3 = Table2.Location.DataLocationTemplateRowStart;
				for (int j = 0; j < Table2.RowsValues.Count; j++)
				{
					// For totals row j, RowValue[2] is written to column AB with the validation of
					// cell position 2.
					string Col_9 = Table2.RowsValues[j].RowValue[2];
					// Row j of this loop reads the totals table's own row j and uses its field 3
					// as the currency code.
					string col_t3_Ma = Table2.RowsValues[j].RowValue[3];

					HTKKCMCValidate ctrv26 = Table2.RowsInfo.Cells[2].Validate;
					GeneralFunctions.InsertNumberCell(sView, dataStartRow_t3 + j, col9_Tb1, Col_9, ctrv26, col_t3_Ma != "" && col_t3_Ma != "VND" ? DEFAULT_LOAI_TIEN_KHAC : "0");
				}
				#endregion

			}
			catch (Exception ex)
			{
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Stores ToKhaiInfo for later calls and reapplies cell types from the current sheet
		/// contents before writing the header cells.
		/// </summary>
		public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				_ToKhaiInfo = ToKhaiInfo;
				CapNhatLaiCellType(sView, ToKhaiInfo);
				// ArrayCellId returns the column at index 0 and the row at index 1, which is why
				// the Cells indexers below take [1] before [0].
				var settlementNameCell = GeneralFunctions.ArrayCellId("D_36");
				var settlementCodeCell = GeneralFunctions.ArrayCellId("E_36");
				var yearStartCell = GeneralFunctions.ArrayCellId("AG_8");
				var yearEndCell = GeneralFunctions.ArrayCellId("AH_8");

				// Name and code are written only when a settlement code exists; an empty code
				// leaves both cells as they were.
				if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
				{
					sView.Cells[settlementNameCell[1], settlementNameCell[0]].Text = PeriodInfo.TenQuyetToan;
					sView.Cells[settlementCodeCell[1], settlementCodeCell[0]].Text = PeriodInfo.MaQuyetToan;
				}

				// The fiscal year end is derived from its start by GetNgayTaiChinhDen; without a
				// start date neither cell changes.
				if (!string.IsNullOrEmpty(HeaderInfo.NgayBatDauNamTaiChinh))
				{
					sView.Cells[yearStartCell[1], yearStartCell[0]].Text = HeaderInfo.NgayBatDauNamTaiChinh;
					sView.Cells[yearEndCell[1], yearEndCell[0]].Text = GeneralFunctions.GetNgayTaiChinhDen(HeaderInfo.NgayBatDauNamTaiChinh);
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
			}
		}
		/// <summary>
		/// iCol is compared with the column fields unadjusted, while iRow is lowered by one before
		/// indexing, so both arrive on the same scale as the fields. After any edit the totals are
		/// rebuilt, cell types are reapplied, the detail table is reindexed and all cell types are
		/// saved, in that order.
		/// </summary>
		public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				#region Table 2
				HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
				FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

				// An edit in column L or M copies the current value of the AE cell into S on the
				// same row.
				if (iCol == col4_Tb1 || iCol == col5_Tb1)
				{
					sView.Cells[(int)iRow - 1, col7_Tb1 - 1].Value = sView.Cells[(int)iRow - 1, col7Formula_Tb1 - 1].Value;
				}
				// The totals are rebuilt from _ToKhaiInfo, which is the one stored by
				// AutoBindData_0, not from the parameter. Cell types are then reapplied so
				// that new currency rows get the right format.
				TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
				CapNhatLaiCellType(winFpSpread.Sheets[0], ToKhaiInfo);
				#endregion
				// The final save runs after reindexing, so the saved cell types match the
				// reindexed table even though CapNhatLaiCellType already saved once.
				GeneralFunctions.fpSpReindexingTableTemplate(sView, SheetInfo.Tables[0]);
				GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);

			}
			catch (Exception ex)
			{
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
			}
		}


		/// <summary>
		/// Always returns true. A failure inside Validate_0 is logged there and never reaches
		/// this catch.
		/// </summary>
		public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
		{
			try
			{
				// levelWarning is passed through unchanged; Validate_0 reads its key 0 but does
				// not write back to it.
				Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
				return true;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		/// <summary>
		/// Checks each detail row on the sheet and colours the first tab by the level reached. The
		/// level starts at levelWarning[0] when that key exists, else 0, and any failing check
		/// raises it to 2, so yellow can only come from the value the caller passed in. Messages
		/// for failing cells are read from sheet cells E22, E24 and E25.
		/// </summary>
		public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
			Dictionary<int, int> levelWarning)
		{
			try
			{
				int level = 0;
				levelWarning.TryGetValue(0, out level);
				FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
				HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];

				#region Table 1
				HTKKCMCTableInfo Table = SheetInfo.Tables[0];
				// Lowered by one here, once, so the loop can index sView.Cells directly.
				int dataStartRow = Table.Location.DataLocationTemplateRowStart - 1;
				int[] msa10107Mtg = GeneralFunctions.ArrayCellId("E_22");
				string msa10108P = HTKKFile.GetMessage(sView, msa10107Mtg);
				string msa10109Tktr = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
				string msa10110Tktrtr = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
				List<string> lstTest = new List<string>();

				for (int i = 0; i < Table.RowsValues.Count; i++)
				{
					// Marks from an earlier run on columns C, J and M are removed before the row
					// is checked again.
					HTKKFile.RemoveValidate(sView, dataStartRow + i, col2_Tb1 - 1, false);
					HTKKFile.RemoveValidate(sView, dataStartRow + i, col3_Tb1 - 1, false);
					HTKKFile.RemoveValidate(sView, dataStartRow + i, col5_Tb1 - 1, false);

					string valA = sView.Cells[dataStartRow + i, col2_Tb1 - 1].Text;
					string valB = sView.Cells[dataStartRow + i, col3_Tb1 - 1].Text;
					string valC = sView.Cells[dataStartRow + i, col5_Tb1 - 1].Text;
					string col3ma = sView.Cells[dataStartRow + i, col3Ma_Tb1 - 1].Text;

					// Rows are keyed by the joined text of C, J and M. The first occurrence is
					// kept and later ones are marked. Example: two rows with C "A", J "X" and M
					// "1" both give "AX1", and only the second gets the E24 message.
					string ofR = valA + valB + valC;
					if (!lstTest.Contains(ofR))
						lstTest.Add(ofR);
					else
					{
						HTKKFile.SetNodeBackGroundPink(sView, dataStartRow + i, col2_Tb1 - 1, msa10109Tktr, 0);
						HTKKFile.SetNodeBackGroundPink(sView, dataStartRow + i, col3_Tb1 - 1, msa10109Tktr, 0);
						HTKKFile.SetNodeBackGroundPink(sView, dataStartRow + i, col5_Tb1 - 1, msa10109Tktr, 0);
						level = 2;
					}
					// A blank C or J gets the E22 message, and a filled J whose AH currency code
					// is blank gets the E25 message.
					if (string.IsNullOrEmpty(valA))
					{
						HTKKFile.SetNodeBackGroundPink(sView, dataStartRow + i, col2_Tb1 - 1, msa10108P, 0);
						level = 2;
					}
					if (string.IsNullOrEmpty(valB))
					{
						HTKKFile.SetNodeBackGroundPink(sView, dataStartRow + i, col3_Tb1 - 1, msa10108P, 0);
						level = 2;
					}
					if (!string.IsNullOrEmpty(valB) && string.IsNullOrEmpty(col3ma))
					{
						HTKKFile.SetNodeBackGroundPink(sView, dataStartRow + i, col3_Tb1 - 1, msa10110Tktrtr, 0);
						level = 2;
					}
				}



				if (level == 2)
					winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
				else if (level == 1)
					winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
				else
					winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
				#endregion
			}
			catch (Exception ex)
			{
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Rebuilds the totals from the ToKhaiInfo passed in, not from _ToKhaiInfo, and returns
		/// true in every case because TongTheoLoaiTien logs its own failures.
		/// </summary>
		public bool UpdateFormula_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo)
		{
			TongTheoLoaiTien(winFpSpread, ToKhaiInfo);
			return true;

		}

		/// <summary>
		/// Ignores its ToKhaiInfo argument and rebuilds the totals from _ToKhaiInfo.
		/// </summary>
		public void ClearData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
		{
			try
			{
				TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
			}
			catch (Exception ex)
			{
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// actionType is not read; every call rebuilds the totals from _ToKhaiInfo.
		/// </summary>
		public void Refresh_0(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
		{
			try
			{
				TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
			}
			catch (Exception ex)
			{
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
			}
		}


		/// <summary>
		/// Only reapplies number formats after an import, reading the currency codes from the sheet
		/// as it now stands.
		/// </summary>
		public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            CapNhatLaiCellType(winFpSpread.Sheets[0], ToKhaiInfo);
        }

		//cap nhat du lieu cho bang 3
		public void TongTheoLoaiTien(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
		{
			try
			{
				HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
				FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

				#region TongTheoLoaiTien
				Dictionary<int, int> colSum = new Dictionary<int, int>();
				//column: tong cac loai tien khac
				colSum.Add(col9_Tb1, col9_Tb1);
				//copy du lieu insert vao bang tong hop
				GeneralFunctions.CopyPaseTableToTable(SheetInfo.Tables[0], SheetInfo.Tables[1], sView, sView, colSum, col3Ma_Tb1, colMaTien_Tb2,
					col3_Tb1, colTien_Tb2, string.Empty, SheetInfo, -1, string.Empty, true);
				#endregion
			}
			catch (Exception ex)
			{
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Reformats the number cells of both tables from what the sheet now holds, then saves all
		/// cell types of the sheet. Rows are read at DataLocationTemplateRowStart + j - 1 but
		/// passed to InsertNumberCell as DataLocationTemplateRowStart + j.
		/// </summary>
		public void CapNhatLaiCellType(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
		{
			try
			{
				#region Table 2
				HTKKCMCTableInfo Table = ToKhaiInfo.SheetInfos[0].Tables[0];
				int dataStartRow = Table.Location.DataLocationTemplateRowStart;
				for (int j = 0; j < Table.RowsValues.Count; j++)
				{
					// The cell Value is read and the currency is taken from the sheet rather than
					// from the stored row values. That way a user's currency edit changes the
					// number format. A cell with a null Value is read as an empty string.
					string Col_4 = Convert.ToString(sView.Cells[dataStartRow + j - 1, col4_Tb1 - 1].Value).Trim();
					string Col_6 = Convert.ToString(sView.Cells[dataStartRow + j - 1, col6_Tb1 - 1].Value).Trim();
					string Col_7 = Convert.ToString(sView.Cells[dataStartRow + j - 1, col7_Tb1 - 1].Value).Trim();
					string Col_8 = Convert.ToString(sView.Cells[dataStartRow + j - 1, col8_Tb1 - 1].Value).Trim();
					string Col_9 = Convert.ToString(sView.Cells[dataStartRow + j - 1, col9_Tb1 - 1].Value).Trim();
					string col_3_Ma = Convert.ToString(sView.Cells[dataStartRow + j - 1, col3Ma_Tb1 - 1].Value).Trim();

					HTKKCMCValidate ctrv12 = Table.RowsInfo.Cells[4].Validate;
					HTKKCMCValidate ctrv13 = Table.RowsInfo.Cells[6].Validate;
					HTKKCMCValidate ctrv14 = Table.RowsInfo.Cells[7].Validate;
					HTKKCMCValidate ctrv15 = Table.RowsInfo.Cells[8].Validate;
					HTKKCMCValidate ctrv16 = Table.RowsInfo.Cells[9].Validate;
					GeneralFunctions.InsertNumberCell(sView, dataStartRow + j, col4_Tb1, Col_4, ctrv12, col_3_Ma != "" && col_3_Ma != "VND" ? DEFAULT_LOAI_TIEN_KHAC : "0");
					GeneralFunctions.InsertNumberCell(sView, dataStartRow + j, col6_Tb1, Col_6, ctrv13, col_3_Ma != "" && col_3_Ma != "VND" ? DEFAULT_LOAI_TIEN_KHAC : "0");
					GeneralFunctions.InsertNumberCell(sView, dataStartRow + j, col7_Tb1, Col_7, ctrv14, col_3_Ma != "" && col_3_Ma != "VND" ? DEFAULT_LOAI_TIEN_KHAC : "0");
					GeneralFunctions.InsertNumberCell(sView, dataStartRow + j, col8_Tb1, Col_8, ctrv15, col_3_Ma != "" && col_3_Ma != "VND" ? DEFAULT_LOAI_TIEN_KHAC : "0");
					GeneralFunctions.InsertNumberCell(sView, dataStartRow + j, col9_Tb1, Col_9, ctrv16, col_3_Ma != "" && col_3_Ma != "VND" ? DEFAULT_LOAI_TIEN_KHAC : "0");
				}
				#endregion

				#region Table 3
				HTKKCMCTableInfo Table2 = ToKhaiInfo.SheetInfos[0].Tables[1];
				int dataStartRow_t3 = Table2.Location.DataLocationTemplateRowStart;
				for (int j = 0; j < Table2.RowsValues.Count; j++)
				{
					// This reads the totals table's own row j from dataStartRow_t3.
					string Col_9 = sView.Cells[dataStartRow_t3 + j - 1, col9_Tb1 - 1].Value.ToString().Trim();
					object col_t2_Ma = sView.Cells[dataStartRow_t3 + j - 1, col3Ma_Tb1 - 1].Value;

					// Totals rows whose AH cell has no value are left without a number format.
					if (col_t2_Ma != null)
					{
						HTKKCMCValidate ctrv26 = Table2.RowsInfo.Cells[2].Validate;
						GeneralFunctions.InsertNumberCell(sView, dataStartRow_t3 + j, col9_Tb1, Col_9, ctrv26, col_t2_Ma.ToString().Trim() != "" && col_t2_Ma.ToString().Trim() != "VND" ? DEFAULT_LOAI_TIEN_KHAC : "0");
					}
				}
				#endregion

				GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);

			}
			catch (Exception ex)
			{
				HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
			}
		}
	}
}
