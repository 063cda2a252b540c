/*
 * Reacts to edits on the declaration spreadsheet by recomputing dependent totals and refreshing
 * cell locks. Each CellChange_n method gets the edited row and column as 1-based numbers and
 * compares them with positions from GeneralFunctions.ArrayCellId or from column letters. It then
 * calls the matching recalculation or locking helpers of this partial class. CellChange_0 to
 * CellChange_4 work on the first sheet. CellChange_5 works through every table of the sheet at
 * idxPL03_3a and then refreshes the totals on the main form. Two private helpers hide, show or
 * reset the rows that carry "x" in column AS.
 */
using System;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
		#region ReCalculateValue

		/// <summary>
		/// Handles an edit on the first sheet. ArrayCellId returns a pair read as [column, row]
		/// with 0-based values, so each id is matched by comparing iRow with its row element plus
		/// one. One edit can match several rows and run several of the steps below, in the order
		/// written.
		/// </summary>
		public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				SheetView sheet1 = winFpSpread.Sheets[0];

				// tờ khai chính
				int[] idx1 = GeneralFunctions.ArrayCellId("O_50");
				int[] idx2 = GeneralFunctions.ArrayCellId("O_51");
				int[] idxCell3 = GeneralFunctions.ArrayCellId("O_53");
				int[] idxCell4 = GeneralFunctions.ArrayCellId("O_54");
				int[] idxCell5 = GeneralFunctions.ArrayCellId("O_58");
				int[] idxCell6 = GeneralFunctions.ArrayCellId("O_60");
				int[] idxCell7 = GeneralFunctions.ArrayCellId("O_61");

				int[] idxCell7a = GeneralFunctions.ArrayCellId("O_62");
				int[] idxCell7b = GeneralFunctions.ArrayCellId("O_64");
				int[] idxCell8 = GeneralFunctions.ArrayCellId("O_66");
				int[] idxCell9 = GeneralFunctions.ArrayCellId("O_67");
				int[] idxCell10 = GeneralFunctions.ArrayCellId("O_68");
				int[] idxCell11 = GeneralFunctions.ArrayCellId("O_73");
				int[] idxCell12 = GeneralFunctions.ArrayCellId("O_74");
				int[] idxCell13 = GeneralFunctions.ArrayCellId("O_75");
				int[] idxcp = GeneralFunctions.ArrayCellId("P_53");

				int[] idxCell7ca = GeneralFunctions.ArrayCellId("O_63");

				// An edit in the row of O_66, O_67, O_68, O_73, O_74 or O_75 triggers the E1
				// recalculation.
				if (iRow == idxCell11[1] + 1
					|| iRow == idxCell12[1] + 1
					|| iRow == idxCell13[1] + 1
					|| iRow == idxCell8[1] + 1
					|| iRow == idxCell9[1] + 1
					|| iRow == idxCell10[1] + 1)
					TinhCtE1_TK(winFpSpread);
				// An edit in the O_50 row copies P_53 into O_53. This copy does not reach the
				// zeroing block below, because that block tests only the O_53 and O_54 rows.
				if (iRow == idx1[1] + 1)
				{

					sheet1.Cells[idxCell3[1], idxCell3[0]].Value = sheet1.Cells[idxcp[1], idxcp[0]].Value;

				}
				// The lock state is refreshed after the copy above, so it already sees the new
				// O_53 value.
				if (iRow == idxCell7ca[1] + 1 || iRow == idxCell3[1] + 1 || iRow == idxCell4[1] + 1 ||
					iRow == idx1[1] + 1 || iRow == idx2[1] + 1)
					GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread);


				// LockUnLockC3bTK runs after checkLockUnLockCells, so its locking of C3b is
				// applied last.
				if (iRow == idxCell3[1] + 1 || iRow == idxCell4[1] + 1) LockUnLockC3bTK(sheet1);

				if (iRow == idxCell3[1] + 1 || iRow == idxCell4[1] + 1)
				{
					double a1 = System.Convert.ToDouble(sheet1.Cells[idxCell3[1], idxCell3[0]].Value);
					double a2 = System.Convert.ToDouble(sheet1.Cells[idxCell4[1], idxCell4[0]].Value);
					if (a1 - a2 <= 0)
					{
						sheet1.Cells[idxCell5[1], idxCell5[0]].Value = 0;
						sheet1.Cells[idxCell6[1], idxCell6[0]].Value = 0;
						sheet1.Cells[idxCell7[1], idxCell7[0]].Value = 0;
						sheet1.Cells[idxCell7a[1], idxCell7a[0]].Value = 0;
						sheet1.Cells[idxCell7ca[1], idxCell7ca[0]].Value = 0;
						sheet1.Cells[idxCell7b[1], idxCell7b[0]].Value = 0;
					}
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and not rethrown, so any cells already written in this
				// call keep their new values.
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Only an edit in column E has an effect: it rebuilds total A1 on the first sheet. The row
		/// does not matter.
		/// </summary>
		public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				// Tờ khai chính							
				int colChange = HTKKFile.ColumnLettersToIndex("E");

				// Tờ khai chính							
				// Tổng hợp chỉ tiêu A										

				if (iCol == colChange)
				{
					TongHopCtA1_TK(winFpSpread.Sheets[0]);
				}

			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}

		public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				// Tờ khai chính							
				int colChange = HTKKFile.ColumnLettersToIndex("E");
				// Tờ khai chính							
				// Tổng hợp chỉ tiêu A										
				if (iCol == colChange)
				{
					TongHopCtA1_TK(winFpSpread.Sheets[0]);
				}
			}
			catch (Exception ex)
			{
				// This method does the same as CellChange_1: an edit in column E
				// recomputes total A1.
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Same as CellChange_1: an edit anywhere in column E rebuilds total A1.
		/// </summary>
		public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				// Tờ khai chính							
				int colChange = HTKKFile.ColumnLettersToIndex("E");
				// Tờ khai chính							
				// Tổng hợp chỉ tiêu A										
				if (iCol == colChange)
				{
					TongHopCtA1_TK(winFpSpread.Sheets[0]);
				}

			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Handles column M edits in two overlapping row bands. If the edited row is the M_33 row,
		/// both blocks run: first the locks are refreshed, then D2 is recomputed.
		/// </summary>
		public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
			HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				int colChange = HTKKFile.ColumnLettersToIndex("M");

				// Tờ khai chính							
				// Tổng hợp chỉ tiêu D		

				int[] idx1 = GeneralFunctions.ArrayCellId("M_33");
				int[] idx2 = GeneralFunctions.ArrayCellId("M_41");

				// Every row up to and including M_33 refreshes the general locks and then the C3b
				// locks.
				if (iCol == colChange && iRow <= idx1[1] + 1)
				{
					GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread);
					LockUnLockC3bTK(winFpSpread.Sheets[0]);
				}

				// Rows from M_33 through M_41 feed total D2.
				if (iCol == colChange && iRow <= idx2[1] + 1 && iRow >= idx1[1] + 1)
				{
					TongHopCtD2_TK(winFpSpread.Sheets[0]);
				}

			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Handles edits on the sheet at idxPL03_3a. The grid sheet and the sheet metadata are
		/// taken at the same index and must stay aligned. Column letters resolve to 1-based
		/// indexes, which is why cells are read with "- 1" on both the row and the column.
		/// </summary>
		public void CellChange_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				SheetView sheet = winFpSpread.Sheets[idxPL03_3a];

				HTKKCMCSheetInfo Sheet = ToKhaiInfo.SheetInfos[idxPL03_3a];
				int colTB19_A = HTKKFile.ColumnLettersToIndex("K");
				int colAtax = HTKKFile.ColumnLettersToIndex("X");
				int colCap = HTKKFile.ColumnLettersToIndex("Y");
				int colAmount = HTKKFile.ColumnLettersToIndex("Z");
				int colRate = HTKKFile.ColumnLettersToIndex("AA");
				int colLicense = HTKKFile.ColumnLettersToIndex("AE");
				int colC1 = HTKKFile.ColumnLettersToIndex("BD");
				int colC2 = HTKKFile.ColumnLettersToIndex("AF");
				int colC3 = HTKKFile.ColumnLettersToIndex("AK");
				int colC16 = HTKKFile.ColumnLettersToIndex("I");
				int colB3_Ma_cucthue = HTKKFile.ColumnLettersToIndex("AX");
				int colB19_Ma_Cucthue = HTKKFile.ColumnLettersToIndex("K");
				int colB3_KyHanNop = HTKKFile.ColumnLettersToIndex("AY");
				int colB3_Ngay = HTKKFile.ColumnLettersToIndex("AG");
				int colB3_LyDonoptre = HTKKFile.ColumnLettersToIndex("AN");
				int colB19_KyHanNop = HTKKFile.ColumnLettersToIndex("K");
				int colB19_Ngay = HTKKFile.ColumnLettersToIndex("AW");
				int colC16a = HTKKFile.ColumnLettersToIndex("C");
				int colTNDN = HTKKFile.ColumnLettersToIndex("BE");
				int colCTNDN = HTKKFile.ColumnLettersToIndex("BF");

				if (iCol == colAtax || iCol == colCap || iCol == colAmount || iCol == colRate)
				{
					// A change in column X, Y, Z or AA copies the value from column BD into column
					// AE of the same row. Because iCol is not AE here, the checks on colLicense
					// inside the loop do not fire for this copy.
					sheet.Cells[(int)iRow - 1, colLicense - 1].Value = sheet.Cells[(int)iRow - 1, colC1 - 1].Value;
				}

				for (int i = 0; i < Sheet.Tables.Count; i++)
				{
					HTKKCMCTableInfo Table = Sheet.Tables[i];
					int RowStart = Table.Location.DataLocationTemplateRowStart - 1;
					// List.Find returns null when no header cell has the given path. Dereferencing
					// that null throws, and the catch at the end logs it, so the rest of the
					// handler is skipped.
					HTKKCMCCellInfo uudai_ten = Table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
					HTKKCMCCellInfo uudai_ma = Table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
					HTKKCMCCellInfo duan = Table.Header.StaticCells.Find(cell => cell.Path.Equals("duAn"));
					HTKKCMCCellInfo ten_cuc = Table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
					HTKKCMCCellInfo ma_cuc = Table.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
					HTKKCMCCellInfo ten_dkth = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
					HTKKCMCCellInfo ma_dkth = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));
					HTKKCMCCellInfo c9c_ten_cqt = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
					HTKKCMCCellInfo c9c_ma_cqt = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));
					HTKKCMCCellInfo c9b_ten_cqt = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
					HTKKCMCCellInfo c9b_ma_cqt = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));
					HTKKCMCCellInfo c9a_ten_cqt = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
					HTKKCMCCellInfo c9a_ma_cqt = Table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));
					HTKKCMCCellInfo c16 = Table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct16"));
					bool bDAU_TU_UU_DAI = ConvertHelpers.ConvertToBool(sheet.Cells[duan.CellTemplate.RowIndex - 1, duan.CellTemplate.ColIndex - 1].Value);
					string sNamNhapSua = sheet.Cells[uudai_ma.CellTemplate.RowIndex - 1, uudai_ma.CellTemplate.ColIndex - 1].Text;
					string sTenCQT = sheet.Cells[ten_cuc.CellTemplate.RowIndex - 1, ten_cuc.CellTemplate.ColIndex - 1].Text.Trim();
					string sMASO_CQT = sheet.Cells[ma_cuc.CellTemplate.RowIndex - 1, ma_cuc.CellTemplate.ColIndex - 1].Text.Trim();
					string sTenTinhThanhPho = sheet.Cells[ten_dkth.CellTemplate.RowIndex - 1, ten_dkth.CellTemplate.ColIndex - 1].Text.Trim();
					string sMa_TinhThanhPho = sheet.Cells[ma_dkth.CellTemplate.RowIndex - 1, ma_dkth.CellTemplate.ColIndex - 1].Text.Trim();

					// CellTemplate.RowIndex is 1-based, like iRow, so it is compared with no
					// offset. An edit in the duAn row, or in column AE or AF, triggers C11 and D7.
					if (iRow == duan.CellTemplate.RowIndex || iCol == colLicense || iCol == colC2)
					{
						TinhCtC11_TK(winFpSpread);
						TinhCtD7_TK(winFpSpread);
					}
					// Column AK also affects C12 and C13, in addition to the triggers above.
					if (iRow == duan.CellTemplate.RowIndex || iCol == colLicense || iCol == colC2 || iCol == colC3)
					{
						TinhCtC12_TK(winFpSpread);
						TinhCtC13_TK(winFpSpread);
					}

					if (iRow == uudai_ten.CellTemplate.RowIndex || iRow == ten_cuc.CellTemplate.RowIndex)
					{
						// The first argument is true only when the text in the uuDai_ma cell
						// equals UU_DAI_KHAC_TINH.
						LockTinhCQT(sNamNhapSua == UU_DAI_KHAC_TINH ? true : false, sheet, c9c_ten_cqt, c9c_ma_cqt,
									c9b_ten_cqt, c9b_ma_cqt, c9a_ten_cqt, c9a_ma_cqt, null,
									ten_cuc, ten_dkth);
						LockUnlockMucBUuDaiCungTinh_PL03_3a(sheet, Sheet);
					}
					if (iRow == ten_cuc.CellTemplate.RowIndex)
					{
						if (iCol == ten_cuc.CellTemplate.ColIndex)
						{
							/*Lock cell ma tỉnh thành phố di chuyển KK*/
							GeneralFunctions.LockUnLockCol(sheet, ten_dkth.CellTemplate.RowIndex, ten_dkth.CellTemplate.ColIndex, false, true);
							// Clearing the province-code cell and reading it back again makes
							// ThayDoiTinhTheoCQT receive the cleared value instead of the one read
							// before the loop.
							sheet.Cells[ma_dkth.CellTemplate.RowIndex - 1, ma_dkth.CellTemplate.ColIndex - 1].Text = "";
							sMa_TinhThanhPho = sheet.Cells[ma_dkth.CellTemplate.RowIndex - 1, ma_dkth.CellTemplate.ColIndex - 1].Text.Trim();
						}
						ThayDoiTinhTheoCQT(sMASO_CQT, sMa_TinhThanhPho, sheet, c9c_ten_cqt, c9c_ma_cqt,
									c9b_ten_cqt, c9b_ma_cqt, c9a_ten_cqt, c9a_ma_cqt, null);
						// Rows are copied forward here, and again after
						// TinhLaiCQTTheoUuDai_PL03_3A below, so the later rows also pick up the
						// values it recalculates.
						UpdateCacHangSauLuonGiongHangTruoc_PL03_3a(winFpSpread, ToKhaiInfo);
					}

					// Runs for every table on every edit, whatever the edited row or column.
					TinhLaiCQTTheoUuDai_PL03_3A(sheet, TTinChung, PeriodInfo, Table);
					if (iRow == uudai_ten.CellTemplate.RowIndex || iRow == ten_cuc.CellTemplate.RowIndex)
					{
						UpdateCacHangSauLuonGiongHangTruoc_PL03_3a(winFpSpread, ToKhaiInfo);
					}
				}

				// Xử lý tính lại cột 16 và các hàng liên quan.
				if(iCol == colTB19_A || iCol == colAmount || iCol == colCap || iCol == colRate || iCol == colAtax || iCol == colC2 || iCol == colC3)
					TinhCt16PL03_3a(sheet, Sheet);
				#region Xu ly sự kiện thay đổi dữ liệu của PL03-3-A
				// These main-form totals are recomputed once after the table loop. For columns X,
				// Y, Z, AA, AF and AK, this repeats the recalculation already done per table when
				// the edit also matched those checks.
				if (iCol == colAmount || iCol == colCap || iCol == colRate || iCol == colAtax || iCol == colC2)
					TinhCtC11_TK(winFpSpread);

				if (iCol == colAmount || iCol == colCap || iCol == colRate || iCol == colAtax || iCol == colC2 ||
					iCol == colC3)
					TinhCtC12_TK(winFpSpread);

				if (iCol == colAmount || iCol == colCap || iCol == colRate || iCol == colAtax || iCol == colC2 ||
					iCol == colC3)
					TinhCtC13_TK(winFpSpread);

				if (iCol == colAmount || iCol == colCap || iCol == colRate || iCol == colAtax || iCol == colC2 )
					TinhCtD7_TK(winFpSpread);

				// The range from X to AN is inclusive and covers Y, Z, AA, AE, AF, AG and AK.
				// Together with columns C and K, an edit in any of these recomputes E1.
				if (iCol == colC16a || iCol == colTB19_A ||
					(iCol >= colAtax && iCol <= colB3_LyDonoptre))
				{	// Tính chỉ tiêu E1
					TinhCtE1_TK(winFpSpread);
				}
				#endregion
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}

		public static void HandleUnusedCellChange(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
		#endregion

		/// <summary>
		/// When the checkbox at (idxRow, idxCol) is true, each row flagged "x" in column AS is
		/// cleared and hidden. When it is false, those rows are shown again and their values are
		/// left as they are.
		/// </summary>
		private static void ToggleSectionIIIIVRows(int idxRow, int idxCol, SheetView sView, int rowCountTable1)
		{
			try
			{
				if (ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value))
				{
					// The scan starts after the rows of table 1 and stops at NonEmptyRowCount, so
					// flagged rows below the last non-empty row are not visited.
					for (int i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
					{
						if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
						{
							for (int j = 0; j < sView.NonEmptyColumnCount; j++)
							{
								Cell c = sView.Cells[i, j];
								// Locked cells and cells without a cell type keep their values.
								// The reset value is chosen from the type text: 0 for numbers,
								// false for checkboxes, an empty string otherwise.
								if (c.Locked == false && c.CellType != null)
								{
									if (c.CellType.ToString() == "NumberCellType")
										c.Value = 0;
									else if (c.CellType.ToString() == "CheckBoxCellType")
										c.Value = false;
									else
										c.Value = "";
								}
							}
							sView.Rows[i].Visible = false;
						}
					}
				}
				else
				{
					for (int i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
					{
						if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
						{
							sView.Rows[i].Visible = true;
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
		/// Clears the same flagged rows as ToggleSectionIIIIVRows without changing their
		/// visibility. It first removes any validation marks on each cell, then resets the values.
		/// </summary>
		private static void ClearSectionIIIIVData(int idxRow, int idxCol, SheetView sView, int rowCountTable1, HTKKCMCToKhaiInfo ToKhaiInfo)
		{
			try
			{
				for (int i = 51 + rowCountTable1; i < sView.NonEmptyRowCount; i++)
				{
					if (sView.Cells[i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text == "x")
					{
						for (int j = 0; j < sView.NonEmptyColumnCount; j++)
						{
							Cell c = sView.Cells[i, j];
							// A noted locked cell only has its validation background removed. A
							// noted unlocked cell goes through RemoveValidate.
							if (c.Locked == true && !ConvertHelpers.IsNulOrEmpty(c.Note))
							{
								HTKKFile.RemoveValidateBackGround(sView, i, j);
							}
							else if (c.Locked == false && !ConvertHelpers.IsNulOrEmpty(c.Note))
							{
								HTKKFile.RemoveValidate(sView, i, j, false);
							}
							// Values are reset by the same type rule used in
							// ToggleSectionIIIIVRows.
							if (c.Locked == false && c.CellType != null)
							{
								if (c.CellType.ToString() == "NumberCellType")
									c.Value = 0;
								else if (c.CellType.ToString() == "CheckBoxCellType")
									c.Value = false;
								else
									c.Value = "";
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
    }
}
