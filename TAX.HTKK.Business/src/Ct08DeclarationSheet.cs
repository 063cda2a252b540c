/*
 * Drives one worksheet of a FarPoint Spread declaration form through handlers the host framework
 * calls: binding, button clicks, cell changes, validation and key presses. All handlers work on
 * sheet 0 and its SheetInfos[0] metadata, which holds three data tables and a set of static cells
 * located by XML path. Checkbox cells decide which table rows can be edited, and unticking one
 * trims its table to a single blank row through RemoveDataRows. RemoveDataRows also shifts the
 * stored row positions of later tables and static cells, so each handler reads positions fresh
 * instead of caching them. Validate_0 colours bad cells and the sheet tab pink or yellow, and
 * isValidDuLieuTK turns the tab colour into its result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
	/// <summary>
	/// Each handler keeps its own locals and catches and logs its own exceptions; the only instance
	/// field is iflag.
	/// </summary>
	public class Ct08DeclarationSheet
	{
		#region ---- Begin Khoi tao cac cotID -----

		/// <summary>
		/// XML path of the static checkbox cell that controls Tables[1], the table named
		/// "Doanh_nghiep_nho" in validation.
		/// </summary>
		private string pathCtDoanhNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_a";
		/// <summary>
		/// XML path of the static checkbox cell that controls Tables[2], the table named
		/// "Doanh_nghiep_sieu_nho" in validation.
		/// </summary>
		private string pathCtDoanhSieuNghiepNho = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_I/ct_b";
		/// <summary>
		/// XML path of the static cell whose template row is used as the anchor for the list of
		/// column-D checkboxes checked in step 7 of Validate_0.
		/// </summary>
		private string pathCTII_a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CT08/CT_II/ct_1";
		/// <summary>
		/// Validation compares each row's AP text with this code and with maLinhVuCN; a match
		/// selects the first set of limits, any other value (empty included) selects the second
		/// set.
		/// </summary>
		private string maLinhVuNN = "II.1";
		/// <summary>
		/// Used together with maLinhVuNN when choosing the limits; maLinhVuTM below is never
		/// compared.
		/// </summary>
		private string maLinhVuCN = "I.a1";
		private string maLinhVuTM = "I.a2";

		

		/// <summary>
		/// Cell ids are "column_row" strings that GeneralFunctions.ArrayCellId turns into an int
		/// array; callers use element [1] as the row and [0] as the column, passing both straight
		/// to the zero-based SheetView.Cells indexer.
		/// </summary>
		static string cellId_ctLanDau = "G_2";
		private static int[] CellId_ctLanDau
		{
			get { return GeneralFunctions.ArrayCellId(cellId_ctLanDau); }
		}
		/// <summary>
		/// Replacement marker cell, the counterpart of the first-time marker at G_2: AutoBindData_0
		/// writes "X" into exactly one of the two.
		/// </summary>
		static string cellId_ctThayThe = "K_2";
		private static int[] CellId_ctThayThe
		{
			get { return GeneralFunctions.ArrayCellId(cellId_ctThayThe); }
		}
		/// <summary>
		/// Replacement count cell; it is locked for declaration type "C", validated as required for
		/// type "T", and limited by KeyPress.
		/// </summary>
		static string cellId_ctLanThayThe = "T_2";
		private static int[] CellId_ctLanThayThe
		{
			get { return GeneralFunctions.ArrayCellId(cellId_ctLanThayThe); }
		}
		/// <summary>
		/// Four checkbox cells in column D; Validate_0 requires at least one of them ticked, and
		/// D_53 (ct7d) also controls whether Tables[0] rows are editable and required.
		/// </summary>
		static string cellId_ct7a = "D_47";
		private static int[] CellId_ct7a
		{
			get { return GeneralFunctions.ArrayCellId(cellId_ct7a); }
		}
		static string cellId_ct7b = "D_49";
		private static int[] CellId_ct7b
		{
			get { return GeneralFunctions.ArrayCellId(cellId_ct7b); }
		}
		static string cellId_ct7c = "D_51";
		private static int[] CellId_ct7c
		{
			get { return GeneralFunctions.ArrayCellId(cellId_ct7c); }
		}
		static string cellId_ct7d = "D_53";
		private static int[] CellId_ct7d
		{
			get { return GeneralFunctions.ArrayCellId(cellId_ct7d); }
		}

		/// <summary>
		/// Each idxCol_ property recomputes the column from its letters on every read; subtracting
		/// one gives the zero-based index that SheetView.Cells takes, while CellChange_0 adds one
		/// back because its iCol is one-based.
		/// </summary>
		private int idxCol_C
		{
			get { return HTKKFile.ColumnLettersToIndex("C") - 1; }
		}

		private int idxCol_D
		{
			get { return HTKKFile.ColumnLettersToIndex("D") - 1; }
		}

		private int idxCol_G
		{
			get { return HTKKFile.ColumnLettersToIndex("G") - 1; }
		}

		private int idxCol_L
		{
			get { return HTKKFile.ColumnLettersToIndex("L") - 1; }
		}

		private int idxCol_P
		{
			get { return HTKKFile.ColumnLettersToIndex("P") - 1; }
		}

		private int idxCol_W
		{
			get { return HTKKFile.ColumnLettersToIndex("W") - 1; }
		}

		private int idxCol_AE
		{
			get { return HTKKFile.ColumnLettersToIndex("AE") - 1; }
		}

		private int idxCol_AL
		{
			get { return HTKKFile.ColumnLettersToIndex("AL") - 1; }
		}

		private int idxCol_AN
		{
			get { return HTKKFile.ColumnLettersToIndex("AN") - 1; }
		}

		private int idxCol_AO
		{
			get { return HTKKFile.ColumnLettersToIndex("AO") - 1; }
		}

		private int idxCol_AP
		{
			get { return HTKKFile.ColumnLettersToIndex("AP") - 1; }
		}

		private int idxCol_AQ
		{
			get { return HTKKFile.ColumnLettersToIndex("AQ") - 1; }
		}

		private int idxCol_AR
		{
			get { return HTKKFile.ColumnLettersToIndex("AR") - 1; }
		}

		private int idxCol_N
		{
			get { return HTKKFile.ColumnLettersToIndex("N") - 1; }
		}

		private int idxCol_T
		{
			get { return HTKKFile.ColumnLettersToIndex("T") - 1; }
		}

		private int idxCol_AS
		{
			get { return HTKKFile.ColumnLettersToIndex("AS") - 1; }
		}

		private int idxCol_AH
		{
			get { return HTKKFile.ColumnLettersToIndex("AH") - 1; }
		}

		private int idxCol_AT
		{
			get { return HTKKFile.ColumnLettersToIndex("AT") - 1; }
		}
		private int idxCol_AI
		{
			get { return HTKKFile.ColumnLettersToIndex("AI") - 1; }
		}
		private int idxCol_AK
		{
			get { return HTKKFile.ColumnLettersToIndex("AK") - 1; }
		}

		#endregion


		/// <summary>
		/// Starts false and is read through IFlag; no other member shown here assigns it.
		/// </summary>
		private bool iflag = false;
		public bool IFlag()
		{
			return iflag;
		}

		#region -------------------- [ HTKK Auto-Generated Methods ] --------------------


		/// <summary>
		/// The PreBindData method will be invoked by framework once before Biding data
		/// </summary>
		public void PreBindData(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			// The try block is empty, so PreBindData currently changes nothing.
			try
			{
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// The AutoBindData method will be invoked by framework for each SheetView in Type on FpSpread 
		/// </summary>
		public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				// Only the first sheet's metadata is used; Tables[0], [1] and [2] are the three
				// tables this sheet drives.
				HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

				// Type "C" ticks the first-time marker and locks the replacement count; any other
				// type ticks the replacement marker and unlocks the count so it can be typed.
				if (PeriodInfo.LoaiToKhai.Equals("C"))
				{
					sView.Cells[CellId_ctLanDau[1], CellId_ctLanDau[0]].Text = "X";
					sView.Cells[CellId_ctThayThe[1], CellId_ctThayThe[0]].Text = "";
					sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Locked = true;
				}
				else
				{
					sView.Cells[CellId_ctLanDau[1], CellId_ctLanDau[0]].Text = "";
					sView.Cells[CellId_ctThayThe[1], CellId_ctThayThe[0]].Text = "X";
					sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Locked = false;
				
				}

				// The cast assumes the checkbox holds a bool; a null value throws, the catch below
				// logs it, and every later lock in this method is skipped.
				bool flagDOANHNghiepNho = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

				HTKKCMCTableInfo table = sInfo.Tables[0];

				// DataLocationTemplateRowStart is one-based, so subtracting one gives the
				// zero-based sheet row of the first data row.
				int startRow = table.Location.DataLocationTemplateRowStart - 1;
				for (int i = 0; i < table.RowsValues.Count; i++)
				{
					sView.Cells[startRow + i, idxCol_D].Locked = !flagDOANHNghiepNho;
					sView.Cells[startRow + i, idxCol_G].Locked = !flagDOANHNghiepNho;

					// L and P are locked here only to be overwritten by the AT-code rule a few
					// lines below, so their final state does not depend on ct7d.
					sView.Cells[startRow + i, idxCol_L].Locked = !flagDOANHNghiepNho;
					sView.Cells[startRow + i, idxCol_P].Locked = !flagDOANHNghiepNho;
					sView.Cells[startRow + i, idxCol_AE].Locked = !flagDOANHNghiepNho;
					sView.Cells[startRow + i, idxCol_AL].Locked = !flagDOANHNghiepNho;

					sView.Cells[startRow + i, idxCol_AI].Locked = !flagDOANHNghiepNho;
					sView.Cells[startRow + i, idxCol_AK].Locked = !flagDOANHNghiepNho;
					sView.Cells[startRow + i, idxCol_AN].Locked = !flagDOANHNghiepNho;
					sView.Cells[startRow + i, idxCol_AO].Locked = !flagDOANHNghiepNho;

					//-------------------------
					string cpc_xa_id = sView.Cells[startRow + i, idxCol_AT].Text;
					// Both cells start unlocked; a code of five or more characters then locks L,
					// and also P unless characters 3–4 are "00". For example, "01200" locks only
					// L, "01234" locks both, and a shorter code leaves both editable.
					sView.Cells[startRow + i, idxCol_L].Locked = false;
					sView.Cells[startRow + i, idxCol_P].Locked = false;

					if (cpc_xa_id.Length >= 5 && !cpc_xa_id.Substring(3, 2).Equals("00"))
					{
						sView.Cells[startRow + i, idxCol_L].Locked = true;
						sView.Cells[startRow + i, idxCol_P].Locked = true;
					}
					else if (cpc_xa_id.Length >= 5 && cpc_xa_id.Substring(3, 2).Equals("00"))
					{
						sView.Cells[startRow + i, idxCol_L].Locked = true;
					}

				}



				// List.Find returns null when no static cell has the path, which makes the next
				// lines throw and ends binding through the catch.
				HTKKCMCCellInfo cquan_huyen_id_a = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
				HTKKCMCCellInfo cquan_huyen_id_b = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);

				// CellTemplate indices are one-based, hence the -1 on both row and column.
				bool flagDNN = (bool)sView.Cells[cquan_huyen_id_a.CellTemplate.RowIndex - 1, cquan_huyen_id_a.CellTemplate.ColIndex - 1].Value;
				bool flagDSN = (bool)sView.Cells[cquan_huyen_id_b.CellTemplate.RowIndex - 1, cquan_huyen_id_b.CellTemplate.ColIndex - 1].Value;

				HTKKCMCTableInfo cdnn = sInfo.Tables[1];

				// Rows of Tables[1] are editable only while the ct_a checkbox is ticked; Tables[2]
				// below follows the ct_b checkbox the same way.
				int startRow_a = cdnn.Location.DataLocationTemplateRowStart - 1;
				for (int i = 0; i < cdnn.RowsValues.Count; i++)
				{
					sView.Cells[startRow_a + i, idxCol_C].Locked = !flagDNN;
					sView.Cells[startRow_a + i, idxCol_N].Locked = !flagDNN;
					sView.Cells[startRow_a + i, idxCol_T].Locked = !flagDNN;
					sView.Cells[startRow_a + i, idxCol_AH].Locked = !flagDNN;
				}

				HTKKCMCTableInfo cdsn = sInfo.Tables[2];

				int startRow_b = cdsn.Location.DataLocationTemplateRowStart - 1;
				for (int i = 0; i < cdsn.RowsValues.Count; i++)
				{
					sView.Cells[startRow_b + i, idxCol_C].Locked = !flagDSN;
					sView.Cells[startRow_b + i, idxCol_N].Locked = !flagDSN;
					sView.Cells[startRow_b + i, idxCol_T].Locked = !flagDSN;
					sView.Cells[startRow_b + i, idxCol_AH].Locked = !flagDSN;
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// The ButtonClick method will be invoked by framework when the user clicks a button within sheetview
		/// NOTE & WARNING: if multi button in single cell, or using ButtonCellType, or using CustomerButton, double check this method  
		/// </summary>
		public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
		{
			try
			{
				// Clicks on any other sheet are ignored, since every cell id used below refers to
				// sheet 0.
				if (winFpSpread.ActiveSheetIndex != 0)
					return;
				HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
				SheetView sView = winFpSpread.Sheets[0];

				// Read after the click, so this is the checkbox's new state.
				bool flagDOANHNghiepNho = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

				if (idxRow == CellId_ct7d[1] && idxCol == CellId_ct7d[0])
				{
					HTKKCMCTableInfo table = sInfo.Tables[0];
					int startRow = table.Location.DataLocationTemplateRowStart - 1;
					int rowValuesCount = table.RowsValues.Count;


					// Unticking ct7d trims Tables[0] to its first row. Each pass removes index 1
					// from RowsValues and the matching sheet row, so with 3 rows the loop runs
					// twice and leaves one; with 0 rows it does not run, but the first row's cells
					// are still cleared below.
					if (!flagDOANHNghiepNho)
					{

						for (int i = 1; i < rowValuesCount; i++)
						{
							sInfo.Tables[0].RowsValues.RemoveAt(1);
							// Removes one sheet row just below the first data row and shifts the
							// stored positions of later tables and static cells.
							RemoveDataRows(sView,
								startRow + 1,
								1,
								sInfo);
						}

						// Clears every data column of the remaining row, including the code
						// columns AP, AQ, AS and AT that are filled from the location lookup in
						// CellChange_0.
						sView.Cells[startRow, idxCol_D].Text = "";
						sView.Cells[startRow, idxCol_G].Text = "";


						sView.Cells[startRow, idxCol_L].Value = "";
						sView.Cells[startRow, idxCol_P].Value = "";
						sView.Cells[startRow, idxCol_W].Value = "";
						sView.Cells[startRow, idxCol_AE].Value = "";
						sView.Cells[startRow, idxCol_AL].Value = "";
						sView.Cells[startRow, idxCol_AN].Value = "";
						sView.Cells[startRow, idxCol_AO].Value = "";
						sView.Cells[startRow, idxCol_AP].Value = "";
						sView.Cells[startRow, idxCol_AQ].Value = "";
						sView.Cells[startRow, idxCol_AR].Value = "";

						sView.Cells[startRow, idxCol_AS].Value = "";
						sView.Cells[startRow, idxCol_AT].Value = "";

						sView.Cells[startRow, idxCol_AI].Value = "";
						sView.Cells[startRow, idxCol_AK].Value = "";
					}



					// Uses the live row count, so after trimming only the one surviving row is
					// relocked.
					for (int i = 0; i < table.RowsValues.Count; i++)
					{
						sView.Cells[startRow + i, idxCol_D].Locked = !flagDOANHNghiepNho;
						sView.Cells[startRow + i, idxCol_G].Locked = !flagDOANHNghiepNho;

						sView.Cells[startRow + i, idxCol_L].Locked = !flagDOANHNghiepNho;
						sView.Cells[startRow + i, idxCol_P].Locked = !flagDOANHNghiepNho;
						sView.Cells[startRow + i, idxCol_AE].Locked = !flagDOANHNghiepNho;
						sView.Cells[startRow + i, idxCol_AL].Locked = !flagDOANHNghiepNho;

						sView.Cells[startRow + i, idxCol_AI].Locked = !flagDOANHNghiepNho;
						sView.Cells[startRow + i, idxCol_AK].Locked = !flagDOANHNghiepNho;
						sView.Cells[startRow + i, idxCol_AN].Locked = !flagDOANHNghiepNho;
						sView.Cells[startRow + i, idxCol_AO].Locked = !flagDOANHNghiepNho;
					}
				}

				#region [Xử lý DNN]
				// Located after any trimming above, so the checkbox positions reflect rows already
				// removed.
				HTKKCMCCellInfo cquan_huyen_id_a = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
				HTKKCMCCellInfo cquan_huyen_id_b = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);


				bool flagDNN = (bool)winFpSpread.Sheets[0].Cells[cquan_huyen_id_a.CellTemplate.RowIndex - 1, cquan_huyen_id_a.CellTemplate.ColIndex - 1].Value;
				bool flagDSN = (bool)winFpSpread.Sheets[0].Cells[cquan_huyen_id_b.CellTemplate.RowIndex - 1, cquan_huyen_id_b.CellTemplate.ColIndex - 1].Value;

				//CT_I - ct_a - Doanh nghiep nho
				if (idxRow == cquan_huyen_id_a.CellTemplate.RowIndex - 1 && idxCol == cquan_huyen_id_a.CellTemplate.ColIndex - 1)
				{
					// Ticking ct_a unticks ct_b, so at most one of the two stays ticked through
					// the buttons; flagDSN keeps the value read before this change.
					if (flagDNN)
					{
						//Uncheck combobox b
						winFpSpread.Sheets[0].Cells[cquan_huyen_id_b.CellTemplate.RowIndex - 1, cquan_huyen_id_b.CellTemplate.ColIndex - 1].Value = false;
					}

					HTKKCMCTableInfo table = sInfo.Tables[1];
					int startRow = table.Location.DataLocationTemplateRowStart - 1;
					int rowValuesCount = table.RowsValues.Count;
					if (!flagDNN)
					{
						for (int i = 1; i < rowValuesCount; i++)
						{
							sInfo.Tables[1].RowsValues.RemoveAt(1);
							RemoveDataRows(sView,
								startRow + 1,
								1,
								sInfo);
						}

						sView.Cells[startRow, idxCol_C].Text = "";
						sView.Cells[startRow, idxCol_N].Value = "0";
						sView.Cells[startRow, idxCol_T].Value = "0";
						sView.Cells[startRow, idxCol_AH].Value = "0";

						sView.Cells[startRow, idxCol_AP].Value = "";

					}

					// Locks or unlocks C, N, T and AH of every remaining row to match the ct_a
					// checkbox.
					for (int i = 0; i < table.RowsValues.Count; i++)
					{
						sView.Cells[startRow + i, idxCol_C].Locked = !flagDNN;
						sView.Cells[startRow + i, idxCol_N].Locked = !flagDNN;
						sView.Cells[startRow + i, idxCol_T].Locked = !flagDNN;
						sView.Cells[startRow + i, idxCol_AH].Locked = !flagDNN;
					}

				}
				#endregion

				#region [Xử lý DSN]
				//CT_I - ct_b - Doanh nghiep sieu nho
				if (idxRow == cquan_huyen_id_b.CellTemplate.RowIndex - 1 && idxCol == cquan_huyen_id_b.CellTemplate.ColIndex - 1)
				{
					// Mirror of the ct_a branch: ticking ct_b unticks ct_a, and unticking it trims
					// and resets Tables[2].
					if (flagDSN)
					{
						//Uncheck combobox a
						winFpSpread.Sheets[0].Cells[cquan_huyen_id_a.CellTemplate.RowIndex - 1, cquan_huyen_id_a.CellTemplate.ColIndex - 1].Value = false;
					}

					HTKKCMCTableInfo table = sInfo.Tables[2];
					int startRow = table.Location.DataLocationTemplateRowStart - 1;
					int rowValuesCount = table.RowsValues.Count;

					if (!flagDSN)
					{
						for (int i = 1; i < rowValuesCount; i++)
						{
							// Always removes index 1 and the sheet row right below startRow, so
							// the table's first row is kept.
							sInfo.Tables[2].RowsValues.RemoveAt(1);
							RemoveDataRows(sView,
								startRow + 1,
								1,
								sInfo);
						}

						sView.Cells[startRow, idxCol_C].Text = "";
						sView.Cells[startRow, idxCol_N].Value = "0";
						sView.Cells[startRow, idxCol_T].Value = "0";
						sView.Cells[startRow, idxCol_AH].Value = "0";

						sView.Cells[startRow, idxCol_AP].Value = "";

					}

					// Locks or unlocks C, N, T and AH of every remaining row to match the ct_b
					// checkbox.
					for (int i = 0; i < table.RowsValues.Count; i++)
					{
						sView.Cells[startRow + i, idxCol_C].Locked = !flagDSN;
						sView.Cells[startRow + i, idxCol_N].Locked = !flagDSN;
						sView.Cells[startRow + i, idxCol_T].Locked = !flagDSN;
						sView.Cells[startRow + i, idxCol_AH].Locked = !flagDSN;
					}
				}
				#endregion
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}


		/// <summary>
		/// The CellChange method will be invoked by framework when the value in a cell changes     
		/// </summary>
		public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				// Changes on other sheets are ignored.
				if (winFpSpread.ActiveSheetIndex != 0)
					return;


				HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
				SheetView sView = winFpSpread.Sheets[0];

				HTKKCMCCellInfo cquan_huyen_id_a = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
				HTKKCMCCellInfo cquan_huyen_id_b = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);


				// Both checkbox values are read even when the change happened elsewhere, so a
				// missing path or a non-bool value throws here and skips every later rule through
				// the catch.
				bool flagDNN = (bool)winFpSpread.Sheets[0].Cells[cquan_huyen_id_a.CellTemplate.RowIndex - 1, cquan_huyen_id_a.CellTemplate.ColIndex - 1].Value;
				bool flagDSN = (bool)winFpSpread.Sheets[0].Cells[cquan_huyen_id_b.CellTemplate.RowIndex - 1, cquan_huyen_id_b.CellTemplate.ColIndex - 1].Value;

				//CT_I - ct_a - Doanh nghiep nho
				if ((iRow == cquan_huyen_id_a.CellTemplate.RowIndex && iCol == cquan_huyen_id_a.CellTemplate.ColIndex)
					|| (iRow == cquan_huyen_id_b.CellTemplate.RowIndex && iCol == cquan_huyen_id_b.CellTemplate.ColIndex))
				{
					// A change to either checkbox re-evaluates both tables, so a value set in code
					// (such as the untick done by ButtonClick_0) also trims and relocks the other
					// table.
					HTKKCMCTableInfo table = sInfo.Tables[1];
					int startRow = table.Location.DataLocationTemplateRowStart - 1;
					int rowValuesCount = table.RowsValues.Count;
					if (!flagDNN)
					{
						for (int i = 1; i < rowValuesCount; i++)
						{
							sInfo.Tables[1].RowsValues.RemoveAt(1);
							RemoveDataRows(sView,
								startRow + 1,
								1,
								sInfo);
						}

						sView.Cells[startRow, idxCol_C].Text = "";
						sView.Cells[startRow, idxCol_N].Value = "0";
						sView.Cells[startRow, idxCol_T].Value = "0";
						sView.Cells[startRow, idxCol_AH].Value = "0";

						sView.Cells[startRow, idxCol_AP].Value = "";

					}

					for (int i = 0; i < table.RowsValues.Count; i++)
					{
						sView.Cells[startRow + i, idxCol_C].Locked = !flagDNN;
						sView.Cells[startRow + i, idxCol_N].Locked = !flagDNN;
						sView.Cells[startRow + i, idxCol_T].Locked = !flagDNN;
						sView.Cells[startRow + i, idxCol_AH].Locked = !flagDNN;
					}


					HTKKCMCTableInfo table_b = sInfo.Tables[2];
					int startRow_b = table_b.Location.DataLocationTemplateRowStart - 1;
					int rowValuesCount_b = table_b.RowsValues.Count;

					// Same trim, reset and lock sequence for Tables[2], driven by ct_b.
					if (!flagDSN)
					{
						for (int i = 1; i < rowValuesCount_b; i++)
						{
							sInfo.Tables[2].RowsValues.RemoveAt(1);
							RemoveDataRows(sView,
								startRow_b + 1,
								1,
								sInfo);
						}

						sView.Cells[startRow_b, idxCol_C].Text = "";
						sView.Cells[startRow_b, idxCol_N].Value = "0";
						sView.Cells[startRow_b, idxCol_T].Value = "0";
						sView.Cells[startRow_b, idxCol_AH].Value = "0";

						sView.Cells[startRow_b, idxCol_AP].Value = "";

					}

					for (int i = 0; i < table_b.RowsValues.Count; i++)
					{
						sView.Cells[startRow_b + i, idxCol_C].Locked = !flagDSN;
						sView.Cells[startRow_b + i, idxCol_N].Locked = !flagDSN;
						sView.Cells[startRow_b + i, idxCol_T].Locked = !flagDSN;
						sView.Cells[startRow_b + i, idxCol_AH].Locked = !flagDSN;
					}
				}

				// With DataLocationTemplateRowStart 20 and 2 rows, the bounds are 19 and 21, and
				// the one-based iRow is accepted from 19 to 21.
				HTKKCMCTableInfo table_0 = sInfo.Tables[0];
				int startRow_the_hien = table_0.Location.DataLocationTemplateRowStart - 1;
				int endRow_the_hien = table_0.Location.DataLocationTemplateRowStart - 1 + table_0.RowsValues.Count;

				if (iRow >= startRow_the_hien && iRow <= endRow_the_hien)
				{
					#region [XỬ LÝ CƠ QUAN THUẾ]
					// Changing D clears the location name and code pairs L/AP and P/AQ.
					if (iCol == idxCol_D + 1)
					{
						sView.Cells[(int)iRow - 1, idxCol_L].Text = "";
						sView.Cells[(int)iRow - 1, idxCol_AP].Text = "";
						sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
						sView.Cells[(int)iRow - 1, idxCol_AQ].Text = "";
					}
					#endregion

					#region [ TINH -- HUYEN -- XA ]
					// Changing G clears and unlocks L and P, then refills them from the code in
					// AT, reading its first three characters as the key into the location
					// dictionaries.
					if (iCol == idxCol_G + 1)
					{
						//cpc_xa_id
						string cpc_xa_id = sView.Cells[(int)iRow - 1, idxCol_AT].Text;
						string cpc_tinh_tp_id = "";

						sView.Cells[(int)iRow - 1, idxCol_L].Locked = false;
						sView.Cells[(int)iRow - 1, idxCol_P].Locked = false;
						sView.Cells[(int)iRow - 1, idxCol_L].Text = "";
						sView.Cells[(int)iRow - 1, idxCol_AP].Text = "";
						sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
						sView.Cells[(int)iRow - 1, idxCol_AQ].Text = "";

						// Characters 3–4 equal to "00": only the L/AP pair is filled, from the
						// dicTinhTP entry whose Value equals the three-character prefix; L is
						// locked when a match is found.
						if (cpc_xa_id.Length >= 5 && cpc_xa_id.Substring(3, 2).Equals("00"))
						{
							cpc_tinh_tp_id = cpc_xa_id.Substring(0, 3);

							// A linear search by Value; with no match L stays empty and unlocked.
							foreach (KeyValuePair<String, String> element in HTKKWinDictionaryDiaDanh.dicTinhTP)
							{
								if (element.Value.Equals(cpc_tinh_tp_id))
								{
									sView.Cells[(int)iRow - 1, idxCol_L].Text = element.Key;
									sView.Cells[(int)iRow - 1, idxCol_L].Locked = true;
									sView.Cells[(int)iRow - 1, idxCol_AP].Text = element.Value;
									break;
								}
							}
						}
						else if (cpc_xa_id.Length >= 5 && !cpc_xa_id.Substring(3, 2).Equals("00"))
						{
							cpc_tinh_tp_id = cpc_xa_id.Substring(0, 3);

							String msg = cpc_xa_id;

							//Load ma Tinh
							foreach (KeyValuePair<String, String> element in HTKKWinDictionaryDiaDanh.dicTinhTP)
							{
								if (element.Value.Equals(cpc_tinh_tp_id))
								{
									sView.Cells[(int)iRow - 1, idxCol_L].Text = element.Key;
									sView.Cells[(int)iRow - 1, idxCol_L].Locked = true;
									sView.Cells[(int)iRow - 1, idxCol_AP].Text = element.Value;
									break;
								}
							}


							//Load ma Huyen
							Dictionary<String, String[]> dicQuanHuyen = HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP;
							// P becomes a combo box listing dicQuanHuyenByTinhTP[prefix]; the
							// Dictionary indexer throws KeyNotFoundException for an unknown
							// prefix, and the catch then leaves P cleared and unlocked.
							ComboBoxCellType cbo = new ComboBoxCellType();
							cbo.Items = HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP[cpc_tinh_tp_id];
							sView.Cells[(int)iRow - 1, idxCol_P].CellType = cbo;
							sView.Cells[(int)iRow - 1, idxCol_P].Text = "";



							// Matches the whole AT code against dicQuanHuyen keys; a match writes
							// the Value into P, locks P and stores the key in AQ.
							foreach (KeyValuePair<String, String> element in HTKKWinDictionaryDiaDanh.dicQuanHuyen)
							{
								if (element.Key.Equals(msg))
								{
									sView.Cells[(int)iRow - 1, idxCol_P].Text = element.Value;
									sView.Cells[(int)iRow - 1, idxCol_P].Locked = true;
									sView.Cells[(int)iRow - 1, idxCol_AQ].Text = element.Key;
									break;
								}
							}
						}
					}


					// Changing L clears P and its code AQ.
					if (iCol == idxCol_L + 1)
					{
						sView.Cells[(int)iRow - 1, idxCol_P].Text = "";
						sView.Cells[(int)iRow - 1, idxCol_AQ].Text = "";
					}

					#endregion

					#region [Check Problem AL LĐ tham gia BHXH]
					// Text in AL that HTKKFormater.IsNumber rejects is wiped instead of reported.
					if (iCol == idxCol_AL + 1)
					{
						string val = sView.Cells[(int)iRow - 1, idxCol_AL].Text;
						if (!HTKKFormater.IsNumber(val))
						{
							sView.Cells[(int)iRow - 1, idxCol_AL].Text = "";
						}

					}
					#endregion
				}

				#region [Xử lý Lần thay thế - Chú ý tham số tăng dần, phải làm sau cùng]

				if (iRow == (CellId_ctLanThayThe[1] + 1) && iCol == (CellId_ctLanThayThe[0] + 1))
				{
					// Only replacement declarations (type "T") normalise the count: a result of 0
					// from ConvertToInt, whether parsed or the fallback argument, empties the
					// cell, and any other result is written back as its integer text.
					if (PeriodInfo.LoaiToKhai.Equals("T"))
					{
						string lanThayThe = sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text;

						if (ConvertHelpers.ConvertToInt(lanThayThe, 0) == 0)
						{
							sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text = "";
						}
						else
						{
							sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text = (ConvertHelpers.ConvertToString(ConvertHelpers.ConvertToInt(lanThayThe, 0)));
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

		/// <summary>
		/// The CheckValidate method will be invoked by framework when User request to validate
		/// </summary>
		public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
		{

			// The result comes only from tab 0's colour after Validate_0; the levelWarning loop
			// below runs afterwards and cannot change it.
			bool vlbCheck = true;

			Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

			// Validate_0 paints tab 0 pink for any error and also when it throws, so either case
			// returns false.
			if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
				vlbCheck = false;
			// For each sheet index: level 2 forces pink, level 1 turns only a white tab yellow (a
			// pink tab stays pink), and any other level resets the tab to white, which can also
			// overwrite the colour Validate_0 just set on tab 0.
			foreach (KeyValuePair<int, int> idx in levelWarning)
			{
				int sheet = idx.Key;
				int level = idx.Value;
				if (level == 2)
				{
					if (winFpSpread.TabStrip[sheet].BackColor != Color.Pink)
						winFpSpread.TabStrip[sheet].BackColor = Color.Pink;
				}
				else if (level == 1)
				{
					if (winFpSpread.TabStrip[sheet].BackColor == Color.White)
						winFpSpread.TabStrip[sheet].BackColor = Color.Yellow;
				}
				else
					winFpSpread.TabStrip[sheet].BackColor = Color.White;
			}
			return vlbCheck;
		}


		//------------------------------------------------------

		private void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				SheetView sView = winFpSpread.Sheets[0];
				HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

				// Grows with the worst problem found: pink checks set 2, yellow checks raise it to
				// 1 only if it is not already 2, and the tab colour is chosen from it at the end.
				int errorLevel = 0;
				//0: White --Sheetview - TabStrip
				//1: Yellow
				//2: Pink

				string msgTitle = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15"));
				string msgWarning = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16"));
				string msgNotEmpty = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));
				string msgDNN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18"));
				string msgDSN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19"));
				string msgDN1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
				string msgDN2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"));
				string msgDN3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
				string msgDN4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
				string msgDN5 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));

				string msgDN6 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
				string msgDN7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
				string msgDN8 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));
				string msgDN9 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));


				string msgNGH = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
				string msgTN = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29"));
				string msgTN1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
				string msgTN2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31"));
				string msgTN3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32"));
				string msgTN4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33"));
				string msgW1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35"));

				#region [Check lan thay the]
				if (PeriodInfo.LoaiToKhai.Equals("T"))
				{
					string ltThayThe = sView.Cells[CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]].Text;
					// Each check first removes the cell's previous mark, so an input that is now
					// correct loses its old colour.
					HTKKFile.RemoveValidate(sView, CellId_ctLanThayThe[1], CellId_ctLanThayThe[0]);
					if (ltThayThe.Equals(""))
					{
						HTKKFile.SetNodeBackGroundPink(sView,
							CellId_ctLanThayThe[1], CellId_ctLanThayThe[0],
							msgTN, 0);
						errorLevel = 2;
					}
				}

				#endregion

				#region [Check 7 line]
				bool flag7a = (bool)sView.Cells[CellId_ct7a[1], CellId_ct7a[0]].Value;
				bool flag7b = (bool)sView.Cells[CellId_ct7b[1], CellId_ct7b[0]].Value;
				bool flag7c = (bool)sView.Cells[CellId_ct7c[1], CellId_ct7c[0]].Value;
				bool flag7d = (bool)sView.Cells[CellId_ct7d[1], CellId_ct7d[0]].Value;

				HTKKFile.RemoveValidate(sView, CellId_ct7a[1], CellId_ct7a[0]);
				HTKKFile.RemoveValidate(sView, CellId_ct7b[1], CellId_ct7b[0]);
				HTKKFile.RemoveValidate(sView, CellId_ct7c[1], CellId_ct7c[0]);
				HTKKFile.RemoveValidate(sView, CellId_ct7d[1], CellId_ct7d[0]);

				// None of the four ticked marks all four pink. Otherwise, ct7a and ct7b ticked
				// differently marks both yellow, but errorLevel is not raised, so that alone
				// leaves the tab white.
				if (!flag7a & !flag7b & !flag7c & !flag7d)
				{
					HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7a[1], CellId_ct7a[0], msgTitle, 0);
					HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7b[1], CellId_ct7b[0], msgTitle, 0);
					HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7c[1], CellId_ct7c[0], msgTitle, 0);
					HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7d[1], CellId_ct7d[0], msgTitle, 0);
					errorLevel = 2;
				}
				else if (flag7a != flag7b)
				{
					HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct7a[1], CellId_ct7a[0], msgNotEmpty);
					HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct7b[1], CellId_ct7b[0], msgNotEmpty);
				}
				#endregion

				#region [Check Thang 1-11] Formula End
				// With ct7d ticked, every Tables[0] row must be filled in.
				if (flag7d)
				{
					HTKKCMCTableInfo CTIII_Table = sInfo.Tables[0];
					int startRowData = CTIII_Table.Location.DataLocationTemplateRowStart - 1;
					int rowValuesCount = CTIII_Table.RowsValues.Count;

					for (int i = 0; i < rowValuesCount; i++)
					{
						string ctD = sView.Cells[startRowData + i, idxCol_D].Text;
						string ctG = sView.Cells[startRowData + i, idxCol_G].Text;
						string ctL = sView.Cells[startRowData + i, idxCol_L].Text;
						string ctP = sView.Cells[startRowData + i, idxCol_P].Text;
						string ctAE = sView.Cells[startRowData + i, idxCol_AE].Text;
						string ctAL = sView.Cells[startRowData + i, idxCol_AL].Text;
						string ctAN = sView.Cells[startRowData + i, idxCol_AN].Text;
						string ctAO = sView.Cells[startRowData + i, idxCol_AO].Text;
						string ctAI = sView.Cells[startRowData + i, idxCol_AI].Text;
						string ctAK = sView.Cells[startRowData + i, idxCol_AK].Text;

						HTKKFile.RemoveValidate(sView, startRowData + i, idxCol_D);
						HTKKFile.RemoveValidate(sView, startRowData + i, idxCol_G);
						HTKKFile.RemoveValidate(sView, startRowData + i, idxCol_L);
						HTKKFile.RemoveValidate(sView, startRowData + i, idxCol_P);
						HTKKFile.RemoveValidate(sView, startRowData + i, idxCol_AE);
						HTKKFile.RemoveValidate(sView, startRowData + i, idxCol_AL);
						HTKKFile.RemoveValidate(sView, startRowData + i, idxCol_AN);
						HTKKFile.RemoveValidate(sView, startRowData + i, idxCol_AO);
						HTKKFile.RemoveValidate(sView, startRowData + i, idxCol_AI);
						HTKKFile.RemoveValidate(sView, startRowData + i, idxCol_AK);

						#region [Not Empty]
						if (ctD.Equals(""))
						{
							HTKKFile.SetNodeBackGroundPink(sView, startRowData + i, idxCol_D, msgTN, 0);
							errorLevel = 2;
						}
						if (ctG.Equals(""))
						{
							HTKKFile.SetNodeBackGroundPink(sView, startRowData + i, idxCol_G, msgTN, 0);
							errorLevel = 2;
						}

						if (ctL.Equals(""))
						{
							HTKKFile.SetNodeBackGroundPink(sView, startRowData + i, idxCol_L, msgTN, 0);
							errorLevel = 2;
						}
						if (ctP.Equals(""))
						{
							HTKKFile.SetNodeBackGroundPink(sView, startRowData + i, idxCol_P, msgTN, 0);
							errorLevel = 2;
						}
						if (ctAE.Equals(""))
						{
							HTKKFile.SetNodeBackGroundPink(sView, startRowData + i, idxCol_AE, msgTN, 0);
							errorLevel = 2;
						}


						#region [LĐ tham gia BHXH]
						// AL is checked in order: empty uses msgTN, not a number uses msgTN1, and
						// zero uses msgTN2, so only the first failing rule is reported.
						if (ctAL.Equals(""))
						{
							HTKKFile.SetNodeBackGroundPink(sView, startRowData + i, idxCol_AL, msgTN, 0);
							errorLevel = 2;
						}
						else
						{
							if (!HTKKFormater.IsNumber(ctAL))
							{
								HTKKFile.SetNodeBackGroundPink(sView, startRowData + i, idxCol_AL, msgTN1, 0);
								errorLevel = 2;
							}
							else if (ConvertHelpers.ConvertToDouble(ctAL) == 0)
							{
								HTKKFile.SetNodeBackGroundPink(sView, startRowData + i, idxCol_AL, msgTN2, 0);
								errorLevel = 2;
							}
						}

						#endregion


						if (ctAN.Equals(""))
						{
							HTKKFile.SetNodeBackGroundPink(sView, startRowData + i, idxCol_AN, msgTN, 0);
							errorLevel = 2;
						}

						// Empty AI or AK gives only a yellow warning and never makes the
						// declaration invalid on its own.
						if (ctAI.Equals(""))
						{
							HTKKFile.SetNodeBackGroundYellow(sView, startRowData + i, idxCol_AI, msgW1);
							if (errorLevel != 2)
								errorLevel = 1;
						}

						if (ctAK.Equals(""))
						{
							HTKKFile.SetNodeBackGroundYellow(sView, startRowData + i, idxCol_AK, msgW1);
							if (errorLevel != 2)
								errorLevel = 1;
						}
						#endregion

						#region [Not Empty && Check Date]
						if (ctAO.Equals(""))
						{
							HTKKFile.SetNodeBackGroundPink(sView, startRowData + i, idxCol_AO, msgTN, 0);
							errorLevel = 2;
						}
						else
						{
							DateTime dt;
							// AO must parse as dd/MM/yyyy and be no earlier than 01/01/1900,
							// otherwise msgTN3; a date that passes is then compared with today's
							// date at midnight, so today is allowed and any later day gets msgTN4.
							if (HTKKFormater.IsDateTime(ctAO, "dd/MM/yyyy", out dt) && dt >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture))
							{
								DateTime dn = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day); ;

								if (dt > dn)
								{
									HTKKFile.SetNodeBackGroundPink(sView, startRowData + i, idxCol_AO, msgTN4, 0);
									errorLevel = 2;
								}
							}
							else
							{
								HTKKFile.SetNodeBackGroundPink(sView, startRowData + i, idxCol_AO, msgTN3, 0);
								errorLevel = 2;
							}

						}

						#endregion
					}


				}
				else
				{
					// With ct7d unticked, only the first row's marks are cleared; ButtonClick_0
					// trims the table to that one row when ct7d is unticked.
					HTKKCMCTableInfo CTIII_Table = sInfo.Tables[0];
					int startRowData = CTIII_Table.Location.DataLocationTemplateRowStart - 1;

					HTKKFile.RemoveValidate(sView, startRowData, idxCol_D);
					HTKKFile.RemoveValidate(sView, startRowData, idxCol_G);
					HTKKFile.RemoveValidate(sView, startRowData, idxCol_L);
					HTKKFile.RemoveValidate(sView, startRowData, idxCol_P);
					HTKKFile.RemoveValidate(sView, startRowData, idxCol_AE);
					HTKKFile.RemoveValidate(sView, startRowData, idxCol_AL);
					HTKKFile.RemoveValidate(sView, startRowData, idxCol_AN);
					HTKKFile.RemoveValidate(sView, startRowData, idxCol_AO);
					HTKKFile.RemoveValidate(sView, startRowData, idxCol_AI);
					HTKKFile.RemoveValidate(sView, startRowData, idxCol_AK);
				}
				#endregion

				#region [Check và động DNN và DSN]
				HTKKCMCCellInfo cquan_huyen_id_a = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhNghiepNho);
				HTKKCMCCellInfo cquan_huyen_id_b = sInfo.StaticCells.Find(cell => cell.Path == pathCtDoanhSieuNghiepNho);

				bool flagDNN = (bool)sView.Cells[cquan_huyen_id_a.CellTemplate.RowIndex - 1, cquan_huyen_id_a.CellTemplate.ColIndex - 1].Value;
				bool flagDSN = (bool)sView.Cells[cquan_huyen_id_b.CellTemplate.RowIndex - 1, cquan_huyen_id_b.CellTemplate.ColIndex - 1].Value;


				HTKKFile.RemoveValidate(sView, cquan_huyen_id_a.CellTemplate.RowIndex - 1, cquan_huyen_id_a.CellTemplate.ColIndex - 1);
				HTKKFile.RemoveValidate(sView, cquan_huyen_id_b.CellTemplate.RowIndex - 1, cquan_huyen_id_b.CellTemplate.ColIndex - 1);
				// Both checkboxes ticked at once is an error on both cells.
				if (flagDNN && flagDSN)
				{
					HTKKFile.SetNodeBackGroundPink(sView, cquan_huyen_id_a.CellTemplate.RowIndex - 1, cquan_huyen_id_a.CellTemplate.ColIndex - 1, msgWarning, 0);
					HTKKFile.SetNodeBackGroundPink(sView, cquan_huyen_id_b.CellTemplate.RowIndex - 1, cquan_huyen_id_b.CellTemplate.ColIndex - 1, msgWarning, 0);
					errorLevel = 2;
				}

				// Tables from index 1 onward are matched by TableName, so a table with any other
				// name is skipped without checks.
				for (int i = 1; i < sInfo.Tables.Count; i++)
				{
					HTKKCMCTableInfo CTII_Table = sInfo.Tables[i];
					int startRowData = CTII_Table.Location.DataLocationTemplateRowStart - 1;
					int rowValuesCount = CTII_Table.RowsValues.Count;

					for (int j = 0; j < rowValuesCount; j++)
					{
						string ctC = sView.Cells[startRowData + j, idxCol_C].Text;
						string ctAP = sView.Cells[startRowData + j, idxCol_AP].Text;
						double ctN = System.Convert.ToDouble(sView.Cells[startRowData + j, idxCol_N].Value);
						double ctT = System.Convert.ToDouble(sView.Cells[startRowData + j, idxCol_T].Value);
						double ctAH = System.Convert.ToDouble(sView.Cells[startRowData + j, idxCol_AH].Value);

						

						bool check9_AH = false; ;

						HTKKFile.RemoveValidate(sView, startRowData + j, idxCol_C);
						HTKKFile.RemoveValidate(sView, startRowData + j, idxCol_N);
						HTKKFile.RemoveValidate(sView, startRowData + j, idxCol_T);
						HTKKFile.RemoveValidate(sView, startRowData + j, idxCol_AH);

						// The required-field checks apply only while the ct_a checkbox is ticked;
						// the limit checks below run either way, and a row reset to zeros by
						// unticking passes them.
						if (CTII_Table.TableName.Equals("Doanh_nghiep_nho"))
						{
							if (flagDNN)
							{
								if (ctC.Equals(""))
								{
									HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_C, msgTN, 0);
									errorLevel = 2;
								}

								

								if (ctN == 0)
								{
									HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_N, msgTN, 0);
									errorLevel = 2;
								}

								
								if (ctAH == 0)
								{
									HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_AH, msgTN, 0);
									errorLevel = 2;
								}
							}

							
							// The revenue limit (T) and the AH limit count as one test: a row
							// fails only when both are exceeded, and then each value over its
							// limit is marked. For example, T = 60e9 with AH = 10e9 passes because
							// AH is within 20e9, while T = 60e9 with AH = 25e9 marks both.
							if (ctAP.Equals(maLinhVuNN) || ctAP.Equals(maLinhVuCN))
							{
								if (ctN > 100)
								{
									HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_N, msgDNN, 0);
									errorLevel = 2;
								}

								if (ctT <= 50000000000)
									check9_AH = true;

								if (ctAH <= 20000000000)
									check9_AH = true;

								if (!check9_AH)
								{
									if (ctT > 50000000000 )
									{
										HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_T, msgDN1, 0);
										errorLevel = 2;
									}

									if (ctAH > 20000000000)
									{
										HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_AH, msgDN3, 0);
										errorLevel = 2;
									}
								}
								

							}
							else
							{
								// Any AP value other than the two codes, empty included, uses the
								// larger limits: at most 50 for N, with T over 100e9 and AH over
								// 50e9 failing only together.
								if (ctN > 50)
								{
									HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_N, msgDSN, 0);
									errorLevel = 2;
								}

								if (ctT <= 100000000000)
									check9_AH = true;

								if (ctAH <= 50000000000)
									check9_AH = true;

								if (!check9_AH)
								{
									if (ctT > 100000000000)
									{
										HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_T, msgDN2, 0);
										errorLevel = 2;
									}

									if (ctAH > 50000000000)
									{
										HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_AH, msgDN4, 0);
										errorLevel = 2;
									}
								}
							}

						}
						else if (CTII_Table.TableName.Equals("Doanh_nghiep_sieu_nho"))
						{
							if (flagDSN)
							{
								if (ctC.Equals(""))
								{
									HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_C, msgTN, 0);
									errorLevel = 2;
								}

								if (ctN == 0)
								{
									HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_N, msgTN, 0);
									errorLevel = 2;
								}

								if (ctAH == 0)
								{
									HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_AH, msgTN, 0);
									errorLevel = 2;
								}
							}

							// The limit of 10 on N applies whatever the AP code and whether or not
							// ct_b is ticked.
							if (ctN > 10)
							{
								HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_N, msgDN5, 0);
								errorLevel = 2;
							}

							// Same both-must-exceed rule as Tables[1] with lower limits: 3e9 for T
							// and 3e9 for AH here, and 10e9 for T and 3e9 for AH for other codes;
							// msgDN8 is used for AH in both cases.
							if (ctAP.Equals(maLinhVuNN) || ctAP.Equals(maLinhVuCN))
							{
								if (ctT <= 3000000000)
									check9_AH = true;

								if (ctAH <= 3000000000)
									check9_AH = true;

								if (!check9_AH)
								{
									if (ctT > 3000000000 )
									{
										HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_T, msgDN6, 0);
										errorLevel = 2;
									}

									if (ctAH > 3000000000)
									{
										HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_AH, msgDN8, 0);
										errorLevel = 2;
									}
								}
								

							}
							else
							{
								if (ctT <= 10000000000)
									check9_AH = true;

								if (ctAH <= 3000000000)
									check9_AH = true;

								if (!check9_AH)
								{
									if (ctT > 10000000000)
									{
										HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_T, msgDN7, 0);
										errorLevel = 2;
									}

									if (ctAH > 3000000000)
									{
										HTKKFile.SetNodeBackGroundPink(sView, startRowData + j, idxCol_AH, msgDN8, 0);
										errorLevel = 2;
									}
								}

							}
						}
					}
				}
				#endregion

				#region [ Bước 7 : check ngành NH Tai chinh, ngành nghề SXKD]
				HTKKCMCCellInfo ctII_c_idx = sInfo.StaticCells.Find(cell => cell.Path == pathCTII_a);
				// Offset of that cell's current template row from 82. Adding it to each listed row
				// keeps the checks aligned when the cell has moved; for example, a RowIndex of 82
				// maps listed row 84 to zero-based row 83.
				int rowIndexNNT = ctII_c_idx.CellTemplate.RowIndex - 82;

				bool bankCTI = false;
				bool bankCTII = false;

				// At least one of the two checkboxes ticked counts as the second group being
				// chosen.
				if (flagDNN || flagDSN)
				{
					bankCTII = true;
				}


				string listRow = "82~84~86~88~90~92~94~96~98~100~102~104~106~108~110~112~114~116~118~120~122~124~126~128~130~132~134~136~140~142~144~146~148~150~152~154~156~158~160~162~164~166~168";
				string[] arrRow = listRow.Split('~');
				for (int i = 0; i < arrRow.Length; i++)
				{
					// Each listed row's column-D cell is cast to bool; the first ticked one sets
					// bankCTI and ends the scan.
					bool checkCTII_d = (bool)sView.Cells[ConvertHelpers.ConvertToInt(arrRow[i], 0) - 1 + rowIndexNNT, idxCol_D].Value;
					if (checkCTII_d)
					{
						bankCTI = true;
						break;
					}
				}

				// Exactly one group must be chosen: both groups chosen uses msgNGH and neither
				// uses msgDN9, each marking both checkboxes and every listed D cell pink; exactly
				// one group only clears the listed D cells.
				if (bankCTI && bankCTII)
				{
					HTKKFile.SetNodeBackGroundPink(sView, cquan_huyen_id_a.CellTemplate.RowIndex - 1, cquan_huyen_id_a.CellTemplate.ColIndex - 1, msgNGH, 0);
					HTKKFile.SetNodeBackGroundPink(sView, cquan_huyen_id_b.CellTemplate.RowIndex - 1, cquan_huyen_id_b.CellTemplate.ColIndex - 1, msgNGH, 0);

					for (int i = 0; i < arrRow.Length; i++)
					{
						HTKKFile.SetNodeBackGroundPink(sView, ConvertHelpers.ConvertToInt(arrRow[i], 0) - 1 + rowIndexNNT, idxCol_D, msgNGH, 0);
					}

					errorLevel = 2;
				}
					
				else if (bankCTI || bankCTII)
				{
					for (int i = 0; i < arrRow.Length; i++)
					{
						HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(arrRow[i], 0) - 1 + rowIndexNNT, idxCol_D);
					}
				}

				else
				{
					HTKKFile.SetNodeBackGroundPink(sView, cquan_huyen_id_a.CellTemplate.RowIndex - 1, cquan_huyen_id_a.CellTemplate.ColIndex - 1, msgDN9, 0);
					HTKKFile.SetNodeBackGroundPink(sView, cquan_huyen_id_b.CellTemplate.RowIndex - 1, cquan_huyen_id_b.CellTemplate.ColIndex - 1, msgDN9, 0);

					for (int i = 0; i < arrRow.Length; i++)
					{
						HTKKFile.SetNodeBackGroundPink(sView, ConvertHelpers.ConvertToInt(arrRow[i], 0) - 1 + rowIndexNNT, idxCol_D, msgDN9, 0);
					}

					errorLevel = 2;
				}
				#endregion

				#region [Tpye color sheetview - TabStrip]
				// The tab colour is the outcome isValidDuLieuTK reads back.
				if (errorLevel == 2)
					winFpSpread.TabStrip[0].BackColor = Color.Pink;
				else if (errorLevel == 1)
					winFpSpread.TabStrip[0].BackColor = Color.Yellow;
				else
					winFpSpread.TabStrip[0].BackColor = Color.White;
				#endregion
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				// Any exception during validation counts as an error, so the declaration is never
				// reported valid after a failure.
				winFpSpread.TabStrip[0].BackColor = Color.Pink;
			}
		}



		//------------------------------------------------------

		/// <summary>
		/// Remove a range of rows in sheet view
		/// </summary>
		public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
		{
			try
			{
				// Zero or negative counts change nothing.
				if (rowCount <= 0)
					return;

				sView.Rows.Remove(frRow, rowCount);

				// frRow is zero-based and DataLocationTemplateRowStart one-based, so only tables
				// starting below the first removed row move up by rowCount. A table whose second
				// row is removed (frRow = its start) keeps its own start; one starting at 60 when
				// frRow is 40 is shifted.
				foreach (HTKKCMCTableInfo table_Temp in sInfo.Tables)
				{
					if (table_Temp.Location.DataLocationTemplateRowStart > (frRow + 1))
					{
						table_Temp.Increment(rowCount * -1);
					}
				}

				// Static cells are shifted too, which keeps the checkbox and anchor cells found by
				// path in Tables-independent lookups pointing at the right rows.
				sInfo.IncrementStaticCell(frRow, rowCount * -1);

			}
			catch (System.Exception)
			{
			}
		}



		/// <summary>
		/// The FinishImportXML method will be invoked by framework once after importing XML data 
		/// </summary>
		public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
		{
			// The try block is empty, so nothing runs after an XML import.
			try
			{
			}
			catch (System.Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}


		/// <summary>
		/// The KeyPress method will be invoked by framework once after user key press within sheet view
		/// </summary>
		public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
		{
			try
			{
				// Here idxRow and idxCol are zero-based, unlike CellChange_0, so they are compared
				// with startRow and the cell id directly.
				if (idxSheet == 0)
				{
					SheetView sView = winFpSpread.Sheets[0];
					HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
					HTKKCMCTableInfo table = sInfo.Tables[0];

					int startRow = table.Location.DataLocationTemplateRowStart - 1;
					// The last data row of Tables[0]; with no rows endRow is below startRow and no
					// row matches.
					int endRow = startRow + table.RowsValues.Count - 1;

					if (idxRow >= startRow && idxRow <= endRow)
					{
						// Key presses in the AL column of data rows and in the replacement count
						// cell are both passed to GeneralFunctions.CompareKeycode with the same
						// argument 1.
						if (idxCol == idxCol_AL)
						{
							GeneralFunctions.CompareKeycode(e, 1);
						}
					}

					if (idxRow == CellId_ctLanThayThe[1] && idxCol == CellId_ctLanThayThe[0])
					{
						GeneralFunctions.CompareKeycode(e, 1);
					}

				}

			}
			catch (System.Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}

		#endregion -------------- [ HTKK Auto-Generated Methods ] --------------------

	}
}
